/*
 * Holds the plugin's telephony line settings: the detected line names, the chosen line and a
 * lazily read local extension. The chosen line is kept in a value under a current-user registry
 * key whose path comes from the call controller. The wrapper must therefore be assigned before
 * loading or saving. Both registry methods swallow every exception and leave values unchanged.
 */
using ALVORIA.PluginInterfaces.Interfaces;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ALVORIA.ATAPIWrapper
{
    class ATAPIConfigClass
    {

        ATAPIWrapper _iATAPIluginInterface;
        List<string> _detectedTAPILines = new List<string>();
        string _selectedATAPILine;
        string _localTAPIextension;

        #region Properties

        public ATAPIConfigClass()
        {

        }

        /// <summary>
        /// Assigns the wrapper first because LoadConfigFromRegistry reaches the registry path
        /// through it; the parameterless constructor loads nothing.
        /// </summary>
        public ATAPIConfigClass(ATAPIWrapper atapiWrapper)
        {
            ATAPIPluginIterfaceProp = atapiWrapper;
            LoadConfigFromRegistry();
        }

        public ATAPIWrapper ATAPIPluginIterfaceProp
        {
            get { return _iATAPIluginInterface; }
            set { _iATAPIluginInterface = value; }
        }

        public IKDTeleHandler CallController
        {
            get { return ATAPIPluginIterfaceProp.CallController; }
        }

        public List<string> DetectedTAPILines
        {
            get { return _detectedTAPILines; }
            set { _detectedTAPILines = value; }
        }

        public string SelectedATAPILine
        {
            get { return _selectedATAPILine; }
            set { _selectedATAPILine = value; }
        }

        public string localTAPIextension
        {
            get
            {
                // The first read is cached, and a null result or an exception stores an empty
                // string, so the setting is queried at most once per instance and this getter
                // never returns null.
                if (_localTAPIextension != null)
                    return _localTAPIextension;
                try
                {
                    _localTAPIextension = ATAPIPluginIterfaceProp.CallController.GetLocalSettingValue("localTAPIextension");
                    if (_localTAPIextension == null)
                        _localTAPIextension = String.Empty;
                    return _localTAPIextension;
                }
                catch
                {
                    _localTAPIextension = String.Empty;
                    return _localTAPIextension;
                }
            }
        }

        #endregion

        #region Registry Storage Methods

        /// <summary>
        /// read the selected line from registry
        /// </summary>
        internal void LoadConfigFromRegistry()
        {
            try
            {
                //  read data from registry
                Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(CallController.ApplicationRegistryRoot());

                if (rk != null)
                {
                    // A missing value yields the literal "undefined"; a missing key leaves
                    // SelectedATAPILine unchanged, which is null for a new instance.
                    SelectedATAPILine = rk.GetValue("SelectedATAPILine", "undefined").ToString();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// store the selected line in registry
        /// </summary>
        internal void SaveConfigToRegistry()
        {
            //  store config in registry
            try
            {
                // Opens only an existing key for writing; if the key is absent, nothing is created
                // and the selection is not stored.
                Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(CallController.ApplicationRegistryRoot(), true);

                if (rk != null)
                {
                    rk.SetValue("SelectedATAPILine", SelectedATAPILine);
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion
    }
}
