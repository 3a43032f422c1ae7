/*
 * Records in the local-machine registry, under the application's registry root, which connector
 * plug-ins are set up and how each is configured. GetPluginRegistrationInformation takes one of
 * two paths. When no "Plugins" value exists and interaction is allowed, it fills an
 * FrmRegisterPlugins dialog with one setup control per connector and shows it modally. It then
 * writes each chosen plug-in's value, plus a "|"-joined list of their keys into "Plugins".
 * Otherwise it walks a fixed table of connector keys, resets keys missing from the stored list to
 * a default "path|class|False|False" value, repairs listed keys whose dll path is gone or has no
 * "|" part, and writes "Plugins" again. writeLogMessage forwards log events from some connector
 * controls to the same debug output the method uses.
 */
using System;
using System.Windows.Forms;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using ALVORIA.PluginInterfaces.Interfaces;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.Titan.Settings;
using ALVORIA.CrmDataProvider.DPController;
using ALVORIA.CrmDataProvider.InstallFramework.InfoContainer;
using Microsoft.Win32;

namespace CommonMethods
{
    /// <summary>
    /// Has no fields; each method works only from its arguments, the registry and
    /// ManagedConnection.Instance.
    /// </summary>
    public static class CommonCode
    {
        /// <summary>
        /// Builds a fresh container for the install console with no config path, no plug-ins
        /// required and interactive mode. Only InstallLocation varies, and it is copied as given,
        /// so a null or empty path passes through unchanged. Each call returns a new object.
        /// </summary>
        public static DefaultInstallContainer GetInstallationInfoContainer(string inApplicationInstallationPath)
        {
            DefaultInstallContainer infocontainer = new DefaultInstallContainer
            {
                ConfigPath = null,
                InstallLocation = inApplicationInstallationPath,
                InstallProduct = eProduct.InstallConsole,
                InstallProductType = eProductType.Undefined,
                RequiresPlugins = false,
                SilentInstall = false
            };
            return infocontainer;
        }

        /// <summary>
        /// Every dll path it stores is built from strAssemblyPath with Path.Combine. With
        /// allowInteraction false the dialog is never shown, and the stored list counts as empty,
        /// so every connector entry is reset to its default value. Most failures are logged and
        /// swallowed. Opening the registry key, reading the stored list, building the tables and
        /// the final "Plugins" write in the second path are not inside a try and can throw to the
        /// caller.
        /// </summary>
        public static void GetPluginRegistrationInformation(string strAssemblyPath, bool allowInteraction = true)
        {
            ManagedConnection.Instance.DebugMsg("path = " + strAssemblyPath);
            ManagedConnection.Instance.DebugMsg("allowInteraction = " + allowInteraction.ToString());
            ManagedConnection.Instance.DebugMsg("NEW CODE ---------------------");
            // CreateSubKey opens the key if it exists or creates it, with write access, so
            // "Plugins" can be read and later written through this same handle. Writing under the
            // local-machine hive normally needs administrator rights.
            RegistryKey hklm = Registry.LocalMachine.CreateSubKey(DPRegistryController.ApplicationRegistryRoot);
            if (hklm != null)
            {
                // A missing "Plugins" value marks a first configuration. The dialog path runs only
                // when that holds and interaction is allowed; both operands are plain bools, so &
                // gives the same result as && here. Every later run, and every noninteractive run,
                // takes the else branch.
                if (hklm.GetValue("Plugins") == null & allowInteraction)
                {
                    ManagedConnection.Instance.DebugMsg("if hklm.getValue");
                    // The empty collection is only a placeholder; it is replaced by the dialog's
                    // Plugins once the dialog closes.
                    NameValueCollection pluginlist = new NameValueCollection();
                    // The dialog must exist before any AddPlugin call, since every connector block
                    // below adds its entry to this instance.
                    TIInst.FrmRegisterPlugins regControl = new TIInst.FrmRegisterPlugins();
                    ManagedConnection.Instance.DebugMsg("new FrmRegisterPlugins");
                    #region Add plugins for selection
                    #region DorroNo
                    // add DorroNo item
                    try
                    {
                        // Each connector has its own try, so a failure while building one setup
                        // control, for example when its wrapper assembly cannot be loaded, is
                        // logged and the dialog still appears with the other connectors. Each
                        // AddPlugin call receives the same dll path its setup control is
                        // constructed with.
                        ManagedConnection.Instance.DebugMsg("DorroNo item");
                        // These events are static, so the handlers attach to the types rather than
                        // to an instance. They are attached before the control is constructed, so
                        // messages raised from the constructor on already reach writeLogMessage.
                        // Each call of this method attaches one more handler.
                        ALVORIA.DorroNoWrapper.SetupControl.ucTapiSelector.OnLogMessage += new LogEventHandler(writeLogMessage);
                        ALVORIA.DorroNoWrapper.DorroNoCtrl.OnLogMessage += new LogEventHandler(writeLogMessage);
                        regControl.AddPlugin("DorroNoWrapper", Path.Combine(strAssemblyPath, "DorroNoWrapper.dll"),
                            "DorroNo",
                            new ALVORIA.DorroNoWrapper.SetupControl.ucTapiSelector(Path.Combine(strAssemblyPath, "DorroNoWrapper.dll"), "ALVORIA.DorroNoWrapper.DorroNoCtrl", DPRegistryController.ApplicationRegistryRoot));
                    }
                    catch (Exception ex)
                    {
                        ManagedConnection.Instance.DebugMsg("Error: " + ex.Message);
                        ManagedConnection.Instance.DebugMsg("STACK Trace" + ex.StackTrace);
                    }
                    #endregion

                    #region ATapi
                    // add ATAPI item
                    try
                    {
                        ManagedConnection.Instance.DebugMsg("ATAPI Item");
                        regControl.AddPlugin("ATAPIWrapper",
                        Path.Combine(strAssemblyPath, "ATAPIWrapper.dll"),
                        "ATAPI",
                        new ALVORIA.ATAPIWrapper.SetupControl.ucATapiSelector(Path.Combine(strAssemblyPath, "ATAPIWrapper.dll"), "ALVORIA.ATAPIWrapper.ATAPIWrapper", DPRegistryController.ApplicationRegistryRoot));
                    }
                    catch (Exception ex)
                    {
                        ManagedConnection.Instance.DebugMsg("Error: " + ex.Message);
                        ManagedConnection.Instance.DebugMsg("STACK Trace" + ex.StackTrace);
                    }
                    #endregion

                    #region SIPClient
                    // add SIPClient item
                    try
                    {
                        ManagedConnection.Instance.DebugMsg("SIP client item");
                        regControl.AddPlugin("SIPClientWrapper",
                        Path.Combine(strAssemblyPath, "SIPClientWrapper.dll"),
                        "SIPClient",
                        new ALVORIA.SIPClientWrapper.ucSIPClientSelector(Path.Combine(strAssemblyPath, "SIPClientWrapper.dll"), "ALVORIA.SIPClientWrapper.SIPClientWrapper", DPRegistryController.ApplicationRegistryRoot));
                    }
                    catch (Exception ex)
                    {
                        ManagedConnection.Instance.DebugMsg("Error: " + ex.Message);
                        ManagedConnection.Instance.DebugMsg("STACK Trace" + ex.StackTrace);
                    }
                    #endregion

                    #region LYNC2013
                    // add LYNC2013 item
                    try
                    {
                        ManagedConnection.Instance.DebugMsg("Lync2013 item");
                        // This selector gets only a dll path and a class name; unlike the blocks
                        // that pass DPRegistryController.ApplicationRegistryRoot, no registry root
                        // is given.
                        regControl.AddPlugin("Lync2013",
                            Path.Combine(strAssemblyPath, "LyncWrapper.dll"),
                            "Lync2013",
                            new ALVORIA.LyncWrapper.ucLyncSelector(Path.Combine(strAssemblyPath, "LyncWrapper.dll"), "ALVORIA.LyncWrapper.LyncWrapper"));
                    }
                    catch (Exception ex)
                    {
                        ManagedConnection.Instance.DebugMsg("Error: " + ex.Message);
                        ManagedConnection.Instance.DebugMsg("STACK Trace" + ex.StackTrace);
                    }
                    #endregion

                    #region LYNCOIP
                    // add LYNCOIP item
                    try
                    {
                        ManagedConnection.Instance.DebugMsg("LyncOIP item");
                        // Here the second constructor argument is the key itself rather than a
                        // full type name, as in several blocks below.
                        regControl.AddPlugin("LyncOIP",
                           Path.Combine(strAssemblyPath, "LyncOIPWrapper.dll"),
                           "LyncOIP",
                           new ALVORIA.LyncWrapper.ucLyncSelector(Path.Combine(strAssemblyPath, "LyncOIPWrapper.dll"), "LyncOIP"));
                    }
                    catch (Exception ex)
                    {
                        ManagedConnection.Instance.DebugMsg("Error: " + ex.Message);
                        ManagedConnection.Instance.DebugMsg("STACK Trace" + ex.StackTrace);
                    }
                    #endregion

                    #region Skype
                    // add SKYPE item
                    try
                    {
                        ManagedConnection.Instance.DebugMsg("Skype item");
                        regControl.AddPlugin("SKYPE",
                           Path.Combine(strAssemblyPath, "SKYPEWrapper.dll"),
                           "SKYPE",
                           new ALVORIA.SkypeWrapper.ucSkypeSelector(Path.Combine(strAssemblyPath, "SKYPEWrapper.dll"), "ALVORIA.SkypeWrapper.SkypeWrapper"));
                    }
                    catch (Exception ex)
                    {
                        ManagedConnection.Instance.DebugMsg("Error: " + ex.Message);
                        ManagedConnection.Instance.DebugMsg("STACK Trace" + ex.StackTrace);
                    }
                    #endregion

                    #region OCS
                    // add OCS item
                    try
                    {
                        ManagedConnection.Instance.DebugMsg("OCS item");
                        regControl.AddPlugin("OCS",
                        Path.Combine(strAssemblyPath, "OCSClient.dll"),
                        "OCS",
                        new ALVORIA.OCSWrapper.ucOCSConfigGUI(Path.Combine(strAssemblyPath, "OCSClient.dll"),
                        "ALVORIA.OCSWrapper.OCSWrapper", DPRegistryController.ApplicationRegistryRoot));
                    }
                    catch (Exception ex)
                    {
                        ManagedConnection.Instance.DebugMsg("Error: " + ex.Message);
                        ManagedConnection.Instance.DebugMsg("STACK Trace" + ex.StackTrace);
                    }
                    #endregion

                    #region LYNC2010
                    // add LYNC2010 item
                    try
                    {
                        ManagedConnection.Instance.DebugMsg("Lync2010 item");
                        regControl.AddPlugin("Lync2010",
                            Path.Combine(strAssemblyPath, "Lync2010WrapperSDK.dll"),
                            "Lync2010",
                            new ALVORIA.LyncWrapper.ucLyncSelector(Path.Combine(strAssemblyPath, "Lync2010WrapperSDK.dll"),
                            "Lync2010"));
                    }
                    catch (Exception ex)
                    {
                        ManagedConnection.Instance.DebugMsg("Error: " + ex.Message);
                        ManagedConnection.Instance.DebugMsg("STACK Trace" + ex.StackTrace);
                    }
                    #endregion

                    #region Lync
                    // add Lync item
                    try
                    {
                        ManagedConnection.Instance.DebugMsg("Lync item");
                        regControl.AddPlugin("Lync",
                        Path.Combine(strAssemblyPath, "LyncWrapperSDK.dll"),
                        "Lync",
                        new ALVORIA.LyncWrapper.ucLyncSelector(Path.Combine(strAssemblyPath, "LyncWrapperSDK.dll"), "ALVORIA.LyncWrapper2013.Lync2013Wrapper"));
                    }
                    catch (Exception ex)
                    {
                        ManagedConnection.Instance.DebugMsg("Error: " + ex.Message);
                        ManagedConnection.Instance.DebugMsg("STACK Trace" + ex.StackTrace);
                    }
                    #endregion

                    #region Lync2010ext
                    // add Lync2010ext item
                    try
                    {
                        ManagedConnection.Instance.DebugMsg("Lync2010ext item");
                        regControl.AddPlugin("Lync2010ext",
                           Path.Combine(strAssemblyPath, "Lync2010ExtWrapper.dll"),
                           "Lync2010ext",
                           new ALVORIA.LyncWrapper.ucLyncSelector(Path.Combine(strAssemblyPath, "Lync2010ExtWrapper.dll"), "Lync2010ext"));
                    }
                    catch (Exception ex)
                    {
                        ManagedConnection.Instance.DebugMsg("Error: " + ex.Message);
                        ManagedConnection.Instance.DebugMsg("STACK Trace" + ex.StackTrace);
                    }
                    #endregion

                    #region Lync2015
                    // add Lync2015 item
                    try
                    {
                        ManagedConnection.Instance.DebugMsg("Lync2015 item");
                        regControl.AddPlugin("Lync2015",
                           Path.Combine(strAssemblyPath, "Lync2015WrapperSDK.dll"),
                           "Lync2015",
                           new ALVORIA.LyncWrapper.ucLyncSelector(Path.Combine(strAssemblyPath, "Lync2015WrapperSDK.dll"), "Lync2015"));
                    }
                    catch (Exception ex)
                    {
                        ManagedConnection.Instance.DebugMsg("Error: " + ex.Message);
                        ManagedConnection.Instance.DebugMsg("STACK Trace" + ex.StackTrace);
                    }
                    #endregion

                    #region UBITY
                    // add UBITY item
                    try
                    {
                        ManagedConnection.Instance.DebugMsg("Ubity item");
                        regControl.AddPlugin("UBITY",
                        Path.Combine(strAssemblyPath, "UbityWrapper.dll"),
                        "UBITY",
                        new ALVORIA.UbityWrapper.ucUbitySelector(Path.Combine(strAssemblyPath, "UbityWrapper.dll"), "ALVORIA.UbityWrapper.UbityWrapper", DPRegistryController.ApplicationRegistryRoot));
                    }
                    catch (Exception ex)
                    {
                        ManagedConnection.Instance.DebugMsg("Error: " + ex.Message);
                        ManagedConnection.Instance.DebugMsg("STACK Trace" + ex.StackTrace);
                    }
                    #endregion

                    #region DorroNo2
                    // add DorroNo2 item
                    try
                    {
                        ManagedConnection.Instance.DebugMsg("DorroNo2 item");
                        // Same static-event wiring as the first block, applied to the second
                        // wrapper's setup control and control types.
                        ALVORIA.DorroNoWrapper2.SetupControl.ucTapiSelector.OnLogMessage += new LogEventHandler(writeLogMessage);
                        ALVORIA.DorroNoWrapper2.DorroNoCtrl2.OnLogMessage += new LogEventHandler(writeLogMessage);
                        regControl.AddPlugin("DorroNoWrapper2",
                        Path.Combine(strAssemblyPath, "DorroNo2Wrapper.dll"),
                        "DorroNo2",
                        new ALVORIA.DorroNoWrapper2.SetupControl.ucTapiSelector(
                            Path.Combine(strAssemblyPath, "DorroNo2Wrapper.dll"),
                            "ALVORIA.DorroNoWrapper2.DorroNoCtrl2",
                            DPRegistryController.ApplicationRegistryRoot));
                    }
                    catch (Exception ex)
                    {
                        ManagedConnection.Instance.DebugMsg("Error: " + ex.Message);
                        ManagedConnection.Instance.DebugMsg("STACK Trace" + ex.StackTrace);
                    }
                    #endregion

                    #region Lync2016
                    // add Lync2016 item
                    try
                    {
                        ManagedConnection.Instance.DebugMsg("Lync2016 item");
                        regControl.AddPlugin("Lync2016",
                          Path.Combine(strAssemblyPath,"Lync2016WrapperSDK.dll"),
                           "Lync2016",
                           new ALVORIA.LyncWrapper.ucLyncSelector(Path.Combine(strAssemblyPath, "Lync2016WrapperSDK.dll"), "Lync2016"));
                    }
                    catch (Exception ex)
                    {
                        ManagedConnection.Instance.DebugMsg("Error: " + ex.Message);
                        ManagedConnection.Instance.DebugMsg("STACK Trace" + ex.StackTrace);
                    }
                    #endregion

                    #endregion
                    // Selects the first entry before the modal ShowDialog. Code below runs only
                    // after the user closes the dialog, and its result is not examined, so
                    // whatever regControl.Plugins then holds gets written.
                    regControl.SelectLine(0);
                    regControl.ShowDialog();
                    ManagedConnection.Instance.DebugMsg("Show dialog");
                    pluginlist = regControl.Plugins;

                    #region set to registry
                    try
                    {
                        // Builds the "|"-separated list of selected keys, skipping the separator
                        // after the last key: keys A, B and C give "A|B|C", and an empty selection
                        // gives an empty string.
                        string strKeys = string.Empty;
                        for (int intCount = 0; intCount < pluginlist.Count; intCount++)
                        {
                            if (intCount == pluginlist.Count - 1)
                            {
                                strKeys = strKeys + pluginlist.Keys[intCount];
                            }
                            else
                            {
                                strKeys = strKeys + pluginlist.Keys[intCount] + "|";
                            }

                            ManagedConnection.Instance.DebugMsg("strKeys: " + strKeys);

                            // The key is reopened for each selected plug-in, and each plug-in's
                            // value is stored under its own key name. NameValueCollection.Get(int)
                            // returns all values of that entry joined by commas.
                            RegistryKey hklm2 = Registry.LocalMachine.CreateSubKey(DPRegistryController.ApplicationRegistryRoot);
                            if (hklm2 != null)
                            {
                                //Store the selected plugin into the registry
                                hklm2.SetValue(pluginlist.Keys[intCount], pluginlist.Get(intCount));
                            }
                            ManagedConnection.Instance.DebugMsg("setValue");
                        }
                        ManagedConnection.Instance.DebugMsg("Before setValue");
                        // "Plugins" is written last, after every per-plug-in value. If any write
                        // above throws, the catch below logs it and "Plugins" stays missing, so
                        // the next run shows the dialog again. An empty selection still writes a
                        // value, so the next run skips the dialog and the else branch splits it
                        // into no keys, resetting every connector to defaults.
                        hklm.SetValue("Plugins", strKeys);
                        ManagedConnection.Instance.DebugMsg("Plugins is set with: " + strKeys);
                    }
                    catch (Exception excatch)
                    {
                        ManagedConnection.Instance.DebugMsg("Error with: " + excatch.Message);
                    }
                    #endregion
                }
                else
                {
                    ManagedConnection.Instance.DebugMsg("Noninteractive install of plugins");

                    // Holds the previously chosen keys; a connector counts as selected only if its
                    // key appears here.
                    string[] result;
                    if (!allowInteraction) // if the operation is noninteractive
                    {
                        result = new string[0]; // select no plugins
                    }
                    else
                    {   // select all previous selected plugin
                        // With interaction allowed this branch is only reached when "Plugins"
                        // exists, so GetValue is not null here. RemoveEmptyEntries turns "A||B"
                        // into A and B, and an empty value into no keys.
                        result = hklm.GetValue("Plugins")
                            .ToString().Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                    }
                    // Maps each connector key, as stored in "Plugins", to its dll file name inside
                    // strAssemblyPath. Only keys in this table are visited below. A key in
                    // "Plugins" that is missing here stays in the rewritten list, but its value is
                    // not touched. Dictionary.Add throws on a duplicate key, so each key may
                    // appear only once.
                    Dictionary<string, string> pluginlist = new Dictionary<string, string>();
                    pluginlist.Add("DorroNo", @"DorroNoWrapper.dll");
                    pluginlist.Add("SKYPE", @"SKYPEWrapper.dll");
                    pluginlist.Add("OCS", @"OCSClient.dll");
                    pluginlist.Add("LyncOIP", @"LyncOIPWrapper.dll");
                    pluginlist.Add("Lync2013", @"LyncWrapper.dll");
                    pluginlist.Add("Lync2016", @"Lync2016WrapperSDK.dll");
                    pluginlist.Add("DorroNo2", @"DorroNo2Wrapper.dll");
                    pluginlist.Add("Lync2010", @"Lync2010WrapperSDK.dll");
                    pluginlist.Add("Lync", @"LyncWrapperSDK.dll");
                    pluginlist.Add("Lync2010ext", @"Lync2010ExtWrapper.dll");
                    pluginlist.Add("Lync2015", @"Lync2015WrapperSDK.dll");
                    pluginlist.Add("ATAPI", @"ATAPIWrapper.dll");
                    pluginlist.Add("UBITY", @"UbityWrapper.dll");
                    pluginlist.Add("SIPClient", @"SIPClientWrapper.dll");
                    // After the dll: the plug-in class PluginManager creates (connectors whose dll is
                    // not part of this build keep "<key>.dll" there), then the disabled and default
                    // flags every plug-in reads from its value: enabled, not the default.
                    Dictionary<string, string> plugintypes = new Dictionary<string, string>
                    {
                        { "DorroNo", "ALVORIA.DorroNoWrapper.DorroNoCtrl" }, { "DorroNo2", "ALVORIA.DorroNoWrapper2.DorroNoCtrl2" },
                        { "SKYPE", "ALVORIA.SkypeWrapper.SkypeWrapper" }, { "OCS", "ALVORIA.OCSWrapper.OCSWrapper" },
                        { "Lync2013", "ALVORIA.LyncWrapper.LyncWrapper" }, { "Lync", "ALVORIA.LyncWrapper2013.Lync2013Wrapper" },
                        { "ATAPI", "ALVORIA.ATAPIWrapper.ATAPIWrapper" }, { "UBITY", "ALVORIA.UbityWrapper.UbityWrapper" },
                        { "SIPClient", "ALVORIA.SIPClientWrapper.SIPClientWrapper" }
                    };
                    // The text has no leading "|"; every caller inserts one between the dll path
                    // and this suffix.
                    Func<string, string> defaultvalue = k => (plugintypes.TryGetValue(k, out string t) ? t : k + ".dll") + "|False|False";

                    if (result != null)
                    {
                        // One handle serves the whole loop. If it is null no entry is written, but
                        // "Plugins" is still set at the end.
                        RegistryKey hklm2 = Registry.LocalMachine.CreateSubKey(DPRegistryController.ApplicationRegistryRoot);
                        foreach (string key in pluginlist.Keys)
                        {
                            ManagedConnection.Instance.DebugMsg("Key: " + key);
                            // An exception for one key is caught at the bottom of the loop and
                            // logged, so the remaining keys are still processed.
                            try
                            {
                                // Connectors not in the previous selection get a default value of
                                // "<path>|<class>|False|False". For example, with path C:\P and key OCS
                                // the value is "C:\P\OCSClient.dll|ALVORIA.OCSWrapper.OCSWrapper|False|False".
                                // In the noninteractive case result is empty, so every connector is
                                // reset this way.
                                if (!result.Contains(key))
                                {
                                    ManagedConnection.Instance.DebugMsg("if (!result.Contains(" + key + "))");
                                    if (hklm2 != null)
                                    {
                                        hklm2.SetValue(key, Path.Combine(strAssemblyPath, pluginlist[key]) + "|" + defaultvalue(key));
                                        ManagedConnection.Instance.DebugMsg("if (!result.Contains(" + key +
                                                                            ")) hklm2.SetValue() { OK }");
                                    }
                                }
                                else
                                {
                                    ManagedConnection.Instance.DebugMsg("if (!result.Contains(" + key +
                                                                        ")) hklm2.SetValue() { not OK }");
                                    if (hklm2 != null)
                                    {
                                        //(value) data is a "|" with path + location 
                                        string storedvalue = hklm2.GetValue(key, string.Empty).ToString();
                                        #region  check file
                                        // GetValue with an empty-string default turns a missing
                                        // value into "", which takes the else branch below and
                                        // gets a fresh default.
                                        if (!string.IsNullOrEmpty(storedvalue))
                                        {
                                            // The first "|" field is taken as the dll path. A
                                            // value made only of "|" characters splits into
                                            // nothing, so [0] throws before the inner try; the
                                            // outer catch logs it and leaves that entry unchanged.
                                            string pluginpath = storedvalue.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries)[0];
                                            ManagedConnection.Instance.DebugMsg("data is a '|' with path + location = " + pluginpath);
                                            try
                                            {
                                                // File.Exists returns false rather than throwing for
                                                // a malformed or inaccessible path, so such a path
                                                // is handled like a missing file.
                                                if (!File.Exists(pluginpath))
                                                {
                                                    ManagedConnection.Instance.DebugMsg("   if (!File.Exists(" + pluginpath + "))");
                                                    string dllpath = Path.Combine(strAssemblyPath, pluginlist[key]);
                                                    // Keeps everything from the first "|" onward, so
                                                    // class and flags survive. With strAssemblyPath C:\P
                                                    // and key DorroNo, "D:\Old\X.dll|C|True|False"
                                                    // becomes "C:\P\DorroNoWrapper.dll|C|True|False". If
                                                    // the value has no "|", IndexOf gives -1 and
                                                    // Substring throws, which sends control to the catch
                                                    // below.
                                                    storedvalue = dllpath + (storedvalue.Substring(storedvalue.IndexOf("|")));
                                                    if (storedvalue.IndexOf("|") < 0)
                                                    { storedvalue = dllpath + "|" + defaultvalue(key); }
                                                    hklm2.SetValue(key, storedvalue);
                                                    ManagedConnection.Instance.DebugMsg("   hklm2.SetValue(" + key + "," + storedvalue);
                                                    try
                                                    {
                                                        // The current user's copy is updated only when it
                                                        // already holds a non-empty value for this key, so
                                                        // no per-user entries are created. The machine value
                                                        // is already written even if this step fails.
                                                        RegistryKey hkcu = Registry.CurrentUser.CreateSubKey(DPRegistryController.ApplicationRegistryRoot);
                                                        if (hkcu != null)
                                                        {
                                                            if (!string.IsNullOrEmpty(hkcu.GetValue(key, string.Empty).ToString()))
                                                            { hkcu.SetValue(key, storedvalue); }
                                                        }
                                                    }
                                                    catch (Exception exce)
                                                    {
                                                        // Unlike the other failures in this method, this one
                                                        // is shown to the user in a message box as well as
                                                        // logged.
                                                        IAMessageBox.Show(exce.Message + " - " + exce.StackTrace, "Exception-1");
                                                        ManagedConnection.Instance.DebugMsg("*-----* " + exce.Message + " - " + exce.StackTrace);
                                                    }
                                                }
                                                else
                                                {
                                                    ManagedConnection.Instance.DebugMsg("   NOT (!File.Exists())");
                                                    // The file exists, but the value has no "|" part, so
                                                    // the default "|<class>|False|False" suffix is appended.
                                                    if (storedvalue.IndexOf("|") < 0)
                                                    {
                                                        ManagedConnection.Instance.DebugMsg("   (tmp1.IndexOf(\"|\") < 0)");
                                                        storedvalue = pluginpath + "|" + defaultvalue(key);
                                                        hklm2.SetValue(key, storedvalue);
                                                    }
                                                }
                                            }
                                            catch
                                            {
                                                // Any exception from the file check or its repair,
                                                // such as Substring on a value without "|", lands
                                                // here. The entry is then replaced by the pluginlist
                                                // dll plus the default suffix, dropping the stored
                                                // class and flags. If this write fails too, the
                                                // outer catch logs it.
                                                string dllpath = Path.Combine(strAssemblyPath, pluginlist[key]);
                                                storedvalue = dllpath + "|" + defaultvalue(key);
                                                hklm2.SetValue(key, storedvalue);
                                                ManagedConnection.Instance.DebugMsg("   catch: hklm2.SetValue(" + key + ")");
                                            }
                                        }
                                        else
                                        {
                                            // An empty value is rebuilt from the key itself: the
                                            // text after its last "." plus ".dll". A key without
                                            // ".", such as DorroNo, gives C:\P\DorroNo.dll rather
                                            // than the DorroNoWrapper.dll name in pluginlist.
                                            string dllpath = Path.Combine(strAssemblyPath,
                                                key.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries).Last() + ".dll");
                                            dllpath = dllpath + "|" + defaultvalue(key);
                                            hklm2.SetValue(key, dllpath);
                                            ManagedConnection.Instance.DebugMsg("   hklm2.SetValue(" + key + ")");
                                        }

                                        #endregion
                                    }
                                }
                            }
                            catch (Exception exc)
                            {
                                ManagedConnection.Instance.DebugMsg("key: " + key + " - error: " + exc.Message);
                            }
                        }
                    }

                    ManagedConnection.Instance.DebugMsg("Noninteractive install of plugins");
                    // Stores the previous selection again, or an empty string when noninteractive.
                    // The next run therefore still counts as having a
                    // "Plugins" value and skips the dialog.
                    hklm.SetValue("Plugins", string.Join("|", result));
                    ManagedConnection.Instance.DebugMsg("Noninteractive install erverything done!");
                }
            }
        }

        /// <summary>
        /// To  write a log message
        /// </summary>
        private static void writeLogMessage(ILinePlugin cti, string inMsg)
        { ManagedConnection.Instance.DebugMsg("Log: " + inMsg); }
    }
}
