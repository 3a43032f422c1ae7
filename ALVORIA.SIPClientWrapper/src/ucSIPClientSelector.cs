using System;
using System.Windows.Forms;
using ALVORIA.PluginInterfaces.Interfaces;

namespace ALVORIA.SIPClientWrapper
{
    /// <summary>
    /// The installer's page for the SIP client plug-in: enable it, make it the default, and hand
    /// back the registry entry "dllPath|TypeName|Disabled|Default" the host loads it from.
    /// </summary>
    public class ucSIPClientSelector : UserControl, ISetupPlugin
    {
        private readonly string dllLocation;
        private readonly string typeName;
        private readonly CheckBox cbEnable = new CheckBox { Text = "Enable the plugin at systemstart", Checked = true, AutoSize = true, Location = new System.Drawing.Point(18, 50) };
        private readonly CheckBox cbDefault = new CheckBox { Text = "Select this plugin as defaultplugin", AutoSize = true, Location = new System.Drawing.Point(18, 82) };

        public ucSIPClientSelector(string inDllLocation, string inTypeName, string regRoot)
        {
            dllLocation = inDllLocation;
            typeName = inTypeName;
            RegistryRoot = regRoot;
            Controls.Add(cbEnable);
            Controls.Add(cbDefault);
            // A default plugin is always enabled: clearing enable clears default, checking
            // default checks enable.
            cbEnable.CheckedChanged += (s, e) => { PluginEnabledChanged = true; if (!cbEnable.Checked) cbDefault.Checked = false; };
            cbDefault.CheckedChanged += (s, e) => { if (cbDefault.Checked) cbEnable.Checked = true; };
        }

        public event LocalizedStringRequest OnTranslationRequest;

        public void StoreSelection(string regRoot) { }

        public string GetConfigString()
        {
            return dllLocation + "|" + typeName + "|" + (!cbEnable.Checked).ToString() + "|" + cbDefault.Checked.ToString();
        }

        public bool IsDefault => cbDefault.Checked;
        public bool IsEnabled => cbEnable.Checked;
        public bool IsValid => true;

        public void SetUnregistered()
        {
            cbDefault.Checked = false;
            cbEnable.Checked = false;
        }

        public UserControl UserCtrl() => this;
        public string RegistryRoot { get; set; }
        public void SetMaintainanceMode() { }
        public bool PluginEnabledChanged { get; set; }
    }
}
