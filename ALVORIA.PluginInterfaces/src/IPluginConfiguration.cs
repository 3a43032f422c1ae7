using System.Windows.Forms;

namespace ALVORIA.PluginInterfaces.Interfaces
{
    /// <summary>
    /// Defines type for actions against the GUI plugin configuration implementation.
    /// </summary>
    public interface IPluginConfiguration
    {
        #region Methods
        /// <summary>
        /// trigger a settings save
        /// </summary>
        void Save();
        #endregion Methods

        #region events
        /// <summary>
        /// is raised when the default plugin changed and the change has been confirmed.
        /// </summary>
        event PluginUpdateEvent PluginUpdated;

        /// <summary>
        /// an event that is raised when the default plugin needs to be swapped.
        /// </summary>
        event PluginDefaultEvent PluginDefault;

        /// <summary>
        /// event that is being raised where the plugin has had changed properties on the innder UI. IT is to be used to enable
        /// the save button in outside UIs.
        /// </summary>
        event PluginChangedEvent OnConfigurationChanged;

        /// <summary>
        /// Is requested to be translated from the Plugin via here. Be aware that name and calling string is cases sensitive
        /// </summary>
        event LocalizedStringRequest OnTranslationRequest;
        #endregion events

        #region public properties
        /// <summary>
        /// True after settings were edited and before Save.
        /// </summary>
        bool Changed { get; }

        /// <summary>
        /// Read write property that defines whether this plugin is the default plugin
        /// </summary>
        bool DefaultPlugin { get; set; }

        /// <summary>
        /// Read write property that defines whether this plugins should be used for calling out.
        /// </summary>
        bool PluginEnabled { get; set; }

        /// <summary>
        /// Read write property that defines whether this plugins should be used for calling out has been changed in this configuration.
        /// </summary>
        bool PluginEnabledChanged { get; }

        /// <summary>
        /// return the checkbox for default plugin
        /// </summary>
        CheckBox DefaultPluginCheckbox { get; }

        /// <summary>
        /// return the checkbox for enabled/disabled plugin
        /// </summary>
        CheckBox PluginEnabledCheckbox { get; }
        #endregion public properties

        #region public methods
        /// <summary>
        /// Validates the contents of the UI elements
        /// </summary>
        /// <returns></returns>
        bool Validate();

        /// <summary>
        /// Query for the settable plugin name
        /// </summary>
        string PluginName { get; }
        #endregion public methods
    }
}
