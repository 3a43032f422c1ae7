using System.Windows.Forms;

namespace ALVORIA.PluginInterfaces.Interfaces
{
    /// <summary>
    /// defines type for setup unit
    /// </summary>
    public interface ISetupPlugin
    {
        #region internal events

        /// <summary>
        /// Text is looked up by name, and names are case sensitive.
        /// </summary>
        event LocalizedStringRequest OnTranslationRequest;

        #endregion

        #region registry root
        /// <summary>
        /// set the registry root value
        /// </summary>
        /// <param name="regRoot">the registry root value</param>
        void StoreSelection(string regRoot);
        /// <summary>
        /// Returns the setup choices as text for the host to store.
        /// </summary>
        string GetConfigString();
        #endregion registry root

        #region internal properties
        /// <summary>
        /// Returns the state of this plugin. Defaul or Not
        /// </summary>
        bool IsDefault { get; }

        /// <summary>
        /// Returns the state of this plugin. Enabled or not.
        /// </summary>
        bool IsEnabled { get; }

        #endregion internal properties

        /// <summary>
        /// Queries if the settings are valid.
        /// </summary>
        bool IsValid { get; }

        #region methods
        /// <summary>
        /// Sets this plugin to the derelicted state (No registered lines)
        /// </summary>
        void SetUnregistered();

        /// <summary>
        /// queries the generates user interface for display
        /// </summary>
        UserControl UserCtrl();
        #endregion methods

        #region properties
        /// <summary>
        /// Gets and sets the registry root
        /// </summary>
        string RegistryRoot { get; set; }

        /// <summary>
        /// to run in maintainance mode
        /// </summary>
        void SetMaintainanceMode();
        #endregion

        #region Properties
        /// <summary>
        /// Read write property to determine if plugin enabled state has been changed.
        /// </summary>
        bool PluginEnabledChanged { get; set; }
        #endregion
    }
}
