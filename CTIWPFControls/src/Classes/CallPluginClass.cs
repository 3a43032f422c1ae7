namespace CTIWPFControls.Classes
{
    /// <summary>
    /// A registered line plug-in as the balloon's plug-in chooser lists it.
    /// </summary>
    public class CallPluginClass
    {
        public string PluginName { get; set; }

        public bool IsDefault { get; set; }
    }
}
