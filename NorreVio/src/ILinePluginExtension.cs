namespace NorreVio
{
    public static class ILinePluginExtension
    {
        /// <summary>
        /// Name prefix of the vendor's own line plug-ins, the ones that offer do-not-disturb.
        /// </summary>
        public const string PluginOEMPrefix = "ALVORIA";
    }
}
