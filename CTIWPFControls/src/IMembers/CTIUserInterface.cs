using CTIWPFControls.ViewModel;

namespace ALVORIA.UIAutomation
{
    /// <summary>
    /// Entry of the user interface: the main program loads this assembly, creates this type and
    /// calls Initialize, which hands the interface's communication to the main view model.
    /// </summary>
    public class CTIUserInterface
    {
        /// <summary>
        /// The user interface's own main view model, which opens its windows.
        /// </summary>
        public static MainViewModel MainStatic { get; private set; }

        public void Initialize()
        {
            MainStatic = new MainViewModel();
            MainStatic.SetInterfaces();
        }
    }
}
