/*
 * Installs the client in one of two modes, and Install chooses between them from its last
 * argument. The interactive mode asks for connection settings in a dialog. The unattended mode
 * first imports a registry file. Both modes then follow the same order: close running client
 * processes, write installation and profile values under the application's registry root in HKLM
 * and HKCU, reset the managed connection, register a dependency executable through the framework
 * installation utility, start a profile updater, and set or clear a RunOnce entry. Install turns
 * any exception from either mode into a message box and the result -42, and 0 means the sequence
 * ran to its end.
 */
using Microsoft.Win32;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.DPController;
using ALVORIA.CrmDataProvider.Helper;
using ALVORIA.CrmDataProvider.InstallFramework;
using ALVORIA.CrmDataProvider.PerfectCoding;
using ALVORIA.CrmDataProvider.Titan.Settings;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Debugger = ALVORIA.CrmDataProvider.PerfectCoding.Debugger;

namespace TIInst
{
    /// <summary>
    /// Has no fields of its own. Each install method reads its settings from its arguments, the
    /// registry and the shared debugger and connection objects, and calls EnsureCallInfo4CRMClosed
    /// and Register as steps within its sequence.
    /// </summary>
    public class InstallClass
    {
        /// <summary>
        /// Kills every process that the process helper finds by this name, then looks again and
        /// returns true only when the second lookup finds none. With inAllowInteraction set to
        /// true, the user sees a message for each kill that fails and once more if any process is
        /// still there afterwards. With false, nothing is shown. Both installers pass false and
        /// carry on whatever the result.
        /// </summary>
        public bool EnsureCallInfo4CRMClosed(bool inAllowInteraction)
        {
            Process currentW;
            List<Process> processes;
            currentW = Process.GetCurrentProcess();
            processes = ProcessWin32.GetMyProcessesByName("CallInfo4CRM");
            if (processes.Count > 0)
            {
                foreach (Process process in processes)
                {
                    // Kill takes the process id as an unsigned value. A false result only raises a
                    // message, and the loop goes on with the remaining processes.
                    if (!ProcessWin32.Kill((uint)process.Id))
                    {
                        if (inAllowInteraction)
                            IAMessageBox.Show("One of the instances of CompuTAPI is still being run on a user's machine even though we tried to forcibly terminate it. This is because this process was not run by you or the current logged in Windows user (it was run by someone else) or it is running under a different Windows user elevated admin account than the one you are currently using.\n" +
                                "Please ask all your Windows users to first exit the running CompuTAPI process (by selecting the context menu of the CompuTAPI icon from the taskbar and selecting the \"Exit\" or \"Shut Down\" menuitem).");
                    }
                }
            }

            currentW = Process.GetCurrentProcess();
            // The second lookup decides the result, not the count of failed kills. A process that
            // exits on its own after its kill failed still counts as closed here.
            processes = ProcessWin32.GetMyProcessesByName("CallInfo4CRM");
            if (processes.Count > 0)
            {
                if (inAllowInteraction)
                    IAMessageBox.Show("One of the instances of CompuTAPI is still being run on a user's machine even though we tried to forcibly terminate it. This is because this process was not run by you or the current logged in Windows user (it was run by someone else) or it is running under a different Windows user elevated admin account than the one you are currently using.\n" +
                        "Please ask all your Windows users to first exit the running CompuTAPI process (by selecting the context menu of the CompuTAPI icon from the taskbar and selecting the \"Exit\" or \"Shut Down\" menuitem).");
            }

            // Example: two matches, one killed and one refused, leave one process in the second
            // lookup, so the method returns false.
            return (processes.Count == 0);
        }

        /// <summary>
        /// Chooses the install mode from regPath and returns 0 on success or -42 on failure. Any
        /// exception from either mode is caught here, so callers only ever see the integer result.
        /// </summary>
        public int Install(string strAssemblyPath, string autostart, string startAfterInstall, string regPath = "", string isMUI = "false")
        {
            try
            {
                Debugger.StaticDebugger.Information("Enter @regPath:" + regPath);
                // Example: null, "" or the marker "*none*" run Install2. A value such as
                // C:\setup\client.reg is passed to Install2Unattended as the path of the registry
                // file to import.
                if (string.IsNullOrEmpty(regPath) || regPath == "*none*")
                    return Install2(strAssemblyPath, autostart, startAfterInstall);
                else
                    return Install2Unattended(strAssemblyPath, autostart, startAfterInstall, regPath);
            }
            catch (Exception ec)
            {
                // Both install methods wrap their own failures in a new exception whose message
                // starts with "Some error occured:", so the text shown here is the wrapper's
                // message and stack trace.
                IAMessageBox.Show("Install stopped with exception : " + ec.Message + ec.StackTrace);
                // This is the same code Install2 returns when the user declines the offline retry
                // or the dialog yields no parameters. A caller can't tell an error from a cancel
                // by the result alone.
                return -42;
            }
        }

        /// <summary>
        /// Interactive install. The connection dialog must produce parameters before anything
        /// beyond InstallationPath and the cleared ProfilePath is written. The chosen profile is
        /// then written to HKLM, and the connection is reset with it before plugin registration,
        /// Register and the profile updater run. Returns -42 if the user stops at the offline
        /// prompt or the dialog gives no parameters, and 0 after the remaining steps. It throws a
        /// wrapped exception if a step fails outside its own handler.
        /// </summary>
        public int Install2(string strAssemblyPath, string inAutoStartCTIClient, string inStartCTIAfterInstall)
        {
            Debugger.StaticDebugger.Information("Enter Install2: " + strAssemblyPath);
            // Sets the debugger's folder to the installation path and its file name before the
            // parameter messages below are written.
            Debugger.DebugFolderLocation = strAssemblyPath;
            Debugger.UserDebugger.DebugFileName = "Setup-whole-sessions.txt";
            InitParameters initParameters = null;
            // This connection shows the settings dialog and later receives the chosen parameters
            // and is reset with them.
            ManagedConnection titanConn =
                ManagedConnection.GetManagedConnection(eProduct.TAPICTIClient, eProductType.Free, false, true);
            ManagedConnection.Instance.DebugMsg("1");
            ManagedConnection.Instance.DebugMsg("Param #1: " + strAssemblyPath);            
            ManagedConnection.Instance.DebugMsg("Param #3: " + inAutoStartCTIClient);
            ManagedConnection.Instance.DebugMsg("Param #4: " + inStartCTIAfterInstall);
            bool CheckForCI4CRMRunning = false;
            // Check set standard values after parameters have been processed
            if (inAutoStartCTIClient == null) inAutoStartCTIClient = string.Empty;
            // Accepts "1" exactly, and "true" or "yes" in any case. Example: "Yes" lowers to "yes"
            // and sets the flag, while "2", "on" or a null value (turned into an empty string
            // above) leave it false. The null check comes first because ToLower on null would
            // throw.
            if (inAutoStartCTIClient == "1" || inAutoStartCTIClient.ToLower() == "true" || inAutoStartCTIClient.ToLower() == "yes")
                CheckForCI4CRMRunning = true;
            bool startCi4CrmAfterInstall = false;
            if (inStartCTIAfterInstall == null) inStartCTIAfterInstall = string.Empty;
            // Same parsing for the start-after flag: for example, "TRUE" turns it on and an empty
            // string leaves it off.
            if (inStartCTIAfterInstall == "1" || inStartCTIAfterInstall.ToLower() == "true" || inStartCTIAfterInstall.ToLower() == "yes")
                startCi4CrmAfterInstall = true;

            DialogResult dlgRes;
            RegistryKey rkehlm;
            string exefile;
            bool showdialog = false;

            // HKLM and HKCU both use this same subkey path for every value written below.
            string regpath = DPRegistryController.ApplicationRegistryRoot;
            string regbackup = DPRegistryController.ApplicationBackupRegistryRoot;

            ManagedConnection.Instance.DebugMsg("Determine installation parameters.");
            if (InitParameters.IsCrmOffline)
            {
                dlgRes = DialogResult.Yes;
                // The prompt repeats while the offline state lasts and the user keeps answering
                // Yes. The loop ends on No, or with Yes once IsCrmOffline turns false. Example:
                // Yes, then Yes again after the endpoint comes back, exits with Yes and the
                // install continues. No at any point returns -42 before anything is written.
                while ((InitParameters.IsCrmOffline) && (dlgRes == DialogResult.Yes)) // Retry
                {
                    dlgRes = IAMessageBox.Show("CRM Odata endpoint is cuttently not available and Titan is configured to load data from CRM Offline. Do you want to retry?", "Attention!", MessageBoxButtons.YesNo);
                }
                if (dlgRes == DialogResult.No) return (-42);
            }
            try
            {
                    ManagedConnection.Instance.DebugMsg("EnsureCallInfo4CRMClosed().");
                    // Running client processes are closed before any registry value is touched.
                    // The result is not checked, so the install continues even if some processes
                    // are still running.
                    EnsureCallInfo4CRMClosed(false);
                
            }
            catch
            {
                // Any exception from the close step is only logged, and the install goes on.
                ManagedConnection.Instance.DebugMsg("Failed EnsureCallInfo4CRMClosed() - it was not running, but now it's closed.");
            }
            try
            {
                ManagedConnection.Instance.DebugMsg("Writing to HKLM.");
                // CreateSubKey opens the key if it exists and creates it otherwise, so a first
                // install and a reinstall take the same path. Writing to HKLM normally needs
                // elevated rights, and a failure here leaves the outer try, ending the install
                // with a wrapped exception.
                rkehlm = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(regpath);
                // InstallationPath is written only for a non-empty path, so an empty argument leaves
                // any earlier value in place.
                if ((rkehlm != null) && (strAssemblyPath.Length > 0)) rkehlm.SetValue("InstallationPath", strAssemblyPath);
                ManagedConnection.Instance.DebugMsg("Writing to HKCU.");
                try
                {
                    RegistryKey rkeUser = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regpath);
                    if (rkeUser != null)
                    {
                        // Sets ProfilePath to an empty string in a nested subkey under the HKCU
                        // application root. A failure is only logged, and the dialog still
                        // follows.
                        rkeUser.CreateSubKey(@"Software\Artelis\Call Manager").SetValue("ProfilePath", string.Empty, RegistryValueKind.String);
                    }
                }
                catch
                {
                    ManagedConnection.Instance.DebugMsg("Failed to set HKCU ProfilePath to ''.");
                }
                try
                {
                    ManagedConnection.Instance.DebugMsg("Show connection settings.");
                    // A throwing dialog is treated the same as a cancelled one: initParameters stays null and
                    // the install returns -42 below.
                    initParameters = titanConn.ShowConnectionDialog(true);
                }
                catch (Exception)
                {
                    // No messages
                }

                // A null result ends the install with -42 at this point, after only
                // InstallationPath and the cleared ProfilePath have been written.
                if (initParameters == null)
                {
                    return (-42);
                }
                else
                {
                    ManagedConnection.Instance.DebugMsg("Writing data.");
                    // SuspendRootCreate is switched on only for this profile write and switched
                    // off again before the connection receives the new parameters.
                    DPRegistryController.Instance.SuspendRootCreate = true;
                    initParameters.WriteToRegistryLocalMachine(initParameters.ActiveProfile);
                    DPRegistryController.Instance.SuspendRootCreate = false;
                    ManagedConnection.Instance.DebugMsg("copy PREEA HLM data to HKCU.");
                    // The connection takes the dialog's parameters and is reset, so later steps
                    // work with the profile just chosen rather than the one it held before.
                    titanConn.InitParameters = initParameters;
                    titanConn.ResetConnection();
                    ManagedConnection.Instance.DebugMsg("remove PREEA from HKLM.");
                    // HKCU receives the ActiveProfile name and, again only for a non-empty path,
                    // the InstallationPath.
                    RegistryKey rkeuser = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regpath);
                    if (rkeuser != null)
                    {
                        // The chosen profile is written to both HKCU and HKLM under the same
                        // ActiveProfile name, so both hives name the same active profile.
                        rkeuser.SetValue("ActiveProfile", initParameters.ActiveProfile);
                        if (strAssemblyPath.Length > 0) rkeuser.SetValue("InstallationPath", strAssemblyPath);
                    }
                    rkehlm = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(regpath);
                    if (rkehlm != null) rkehlm.SetValue("ActiveProfile",  initParameters.ActiveProfile);
                }
                ManagedConnection.Instance.DebugMsg("Determine path to installed plug-in.");
                exefile = @"TAPICallManager";
                // An existing CallManagerFileName in HKLM is read and written back unchanged, and
                // the default "TAPICallManager" is stored only when the value is absent. Example:
                // an existing "MyManager" stays "MyManager", and a first install stores
                // "TAPICallManager".
                if (rkehlm != null)
                    exefile = rkehlm.GetValue("CallManagerFileName", exefile).ToString();
                rkehlm.SetValue("CallManagerFileName", exefile);
                ManagedConnection.Instance.DebugMsg("Done with HKLM address.");
                // Register plugin
                try
                {
                    // The second argument is true on this interactive path and false on the
                    // unattended one. A failure is logged and the install continues.
                    CommonMethods.CommonCode.GetPluginRegistrationInformation(strAssemblyPath, true);
                }
                catch (Exception exReg)
                {
                    ManagedConnection.Instance.DebugMsg("Error in registering plugin information in GetPluginRegistrationInformation:" + exReg.Message);
                }
                try
                {
                    ManagedConnection.Instance.DebugMsg("Calling Register function to verify dependencies.");
                    // Register reports failure as false rather than by throwing, so its result is
                    // only logged and never stops the install.
                    bool ret = Register(strAssemblyPath);
                    ManagedConnection.Instance.DebugMsg("Register function return value:" + ret.ToString());
                }
                catch (Exception exSetup)
                {
                    ManagedConnection.Instance.DebugMsg("Exception is:" + exSetup.Message + Environment.NewLine + "Stack trace:" + exSetup.StackTrace);
                }
                try
                {
                    Debugger.StaticDebugger.Information(Path.Combine(strAssemblyPath, "ProfileUpdator.exe") + " -Automatic");
                    // Starts the profile updater from the installation folder with -Automatic and
                    // does not wait for it to finish. A missing file or a start failure is only
                    // logged.
                    Process.Start(Path.Combine(strAssemblyPath, "ProfileUpdator.exe"), "-Automatic");
                }
                catch (Exception exProfileUpdator)
                {
                    Debugger.StaticDebugger.Information("Exception in Profile Updator RUN: " + exProfileUpdator.Message);
                    Debugger.StaticDebugger.Information("    StackTrace of RUN: " + exProfileUpdator.StackTrace);
                }
                ManagedConnection.Instance.DebugMsg("Handling 'Startup-settings' section.");

                // The autostart choice either writes the RunOnce value or removes an earlier one,
                // so running the installer again with the opposite choice undoes the previous
                // setting.
                if (CheckForCI4CRMRunning)
                {
                    ManagedConnection.Instance.DebugMsg("Running CCheck for CallInfo4CRM, RunOnce-method.");
                    try
                    {
                        // Windows runs a command stored under the HKCU RunOnce key once, at the
                        // current user's next logon. The key is opened writable so the value can
                        // be set.
                        RegistryKey runOnceKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce", true);
                        // The command is quoted so a path with spaces stays a single command.
                        // Example: C:\Program Files\App gives "C:\Program
                        // Files\App\TAPIAgent.exe".
                        exefile = @"""" + Path.Combine(strAssemblyPath, @"TAPIAgent.exe") + @"""";
                        // Collapses a doubled quote into one. For example, an installation path
                        // that already starts with a quote would otherwise produce two quotes in a
                        // row at the front.
                        exefile = exefile.Replace(@"""""", @"""");
                        ManagedConnection.Instance.DebugMsg("Set RunOnce string to '" + exefile);
                        // If the RunOnce key could not be opened, runOnceKey is null, and the
                        // exception from this call is caught and logged below.
                        runOnceKey.SetValue("CompuTAPICheck", exefile);
                    }
                    catch (Exception rote)
                    {
                        ManagedConnection.Instance.DebugMsg("Error in running CCheck: " + rote.Message);
                    }
                }
                else
                {
                    try
                    {
                        ManagedConnection.Instance.DebugMsg("Running CCheck for CallInfo4CRM, Delete RunOnce-method.");
                        try
                        {
                            RegistryKey runOnceKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce", true);
                            string oldvalue = "CompuTAPICheck";
                            // The value is deleted only when it exists, because DeleteValue throws
                            // when asked to remove a missing value.
                            if (runOnceKey.GetValue(oldvalue) != null)
                            {
                                ManagedConnection.Instance.DebugMsg("Running Delete of RunOnce value '" + oldvalue);
                                runOnceKey.DeleteValue(oldvalue);
                            }
                            else
                            {
                                ManagedConnection.Instance.DebugMsg("Running Delete of RunOnce value '" + oldvalue + "' - Did not exist.");
                            }
                        }
                        catch (Exception rote)
                        {
                            ManagedConnection.Instance.DebugMsg("Error in running CCheck - on deleting: " + rote.Message);
                        }
                    }
                    catch (Exception outerEx)
                    {
                        ManagedConnection.Instance.DebugMsg("Error in running CCheck: " + outerEx.Message);
                    }
                }

                // The start-after step runs only when the install manager is not in silent mode.
                // The inner test repeats the silent check together with the user's start-after
                // flag.
                if ((!showdialog) && (!InstallManager.RunSilent))
                {                    
                    if ((startCi4CrmAfterInstall) && (!InstallManager.RunSilent))
                    {
                        try
                        {
                            ManagedConnection.Instance.DebugMsg("Running StartAfter.");
                            Process myprocess = new Process();
                            string progpath = Path.Combine(strAssemblyPath, @"TAPIAgent.exe");
                            ManagedConnection.Instance.DebugMsg("progpath is '" + progpath);
                            myprocess.StartInfo.FileName = progpath;
                            myprocess.StartInfo.Arguments = string.Empty;
                            myprocess.StartInfo.CreateNoWindow = false;
                            // UseShellExecute launches the agent through the shell as a separate
                            // process, and the installer does not wait for it.
                            myprocess.StartInfo.UseShellExecute = true;
                            myprocess.Start();
                        }
                        catch (Exception stae)
                        {
                            // Unlike the other steps, a failure to start the agent is shown to the
                            // user instead of only being logged.
                            IAMessageBox.Show("Error in running StartAfter: " + stae.Message, "CompuTAPI Client");
                        }
                    }
                }

                // Reopens the HKLM application key after all earlier writes, and only a log line
                // follows.
                rkehlm = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(regpath);
                try
                {
                    ManagedConnection.Instance.DebugMsg("Done RegPath:" + regpath);
                }
                catch (Exception er)
                {
                    ManagedConnection.Instance.DebugMsg("Error in : " + er.Message);
                }
            }
            catch (Exception ec)
            {
                // Wraps every exception from the steps above that was not caught by its own
                // handler. Only the message is carried into the new exception, and Install shows
                // it and returns -42.
                throw new Exception("Some error occured: " + ec.Message);
            }

            // Reached after all steps have run, even if some of them logged failures along the
            // way.
            return 0;
        }
        /// <summary>
        /// Unattended install. It imports the given registry file, then runs the same sequence as
        /// Install2 without the offline prompt, the connection dialog or any write of
        /// ActiveProfile. The connection is built from DPRegistryController.ActiveProfile, so it
        /// uses whatever profile the registry names after the import. Returns 0, or throws a
        /// wrapped exception that Install turns into -42.
        /// </summary>
        public int Install2Unattended(string strAssemblyPath, string inAutoStartCTIClient, string inStartCTIAfterInstall, string registryFilePath)
        {
            Debugger.StaticDebugger.Information("Enter Install2Unattended with path: " + strAssemblyPath);

            RegistryKey rkehlm;
            string exefile;

            ManagedConnection titanConn =
                ManagedConnection.GetManagedConnection(eProduct.TAPICTIClient, eProductType.Free, false, true);
            if(!string.IsNullOrEmpty(registryFilePath))
            {
                Debugger.StaticDebugger.Information("RegistrypPath for unattended installation is :" + registryFilePath);
                // A file that does not exist is skipped without a message beyond the log line
                // above, and the install continues with the registry as it stands.
                if (System.IO.File.Exists(registryFilePath))
                {
                    Debugger.StaticDebugger.Information("RegistrypPath for unattended installation found.");
                    // The import happens before any other registry write in this method. Values
                    // written later, such as InstallationPath and the cleared ProfilePath,
                    // therefore replace the same values from the file.
                    ALVORIA.CrmDataProvider.DPController.DPRegistryController.ImportRegeditFile(registryFilePath);
                    Debugger.StaticDebugger.Information("RegistrypPath for unattended installation completed.");
                }
            }
            Debugger.StaticDebugger.Information("Enter Install2: " + strAssemblyPath);
            // Directs the debugger's folder and file name to the installation path, as in the
            // interactive path, before the parameter messages are written.
            Debugger.DebugFolderLocation = strAssemblyPath;
            Debugger.UserDebugger.DebugFileName = "Setup-whole-sessions.txt";
            ManagedConnection.Instance.DebugMsg("1");
            ManagedConnection.Instance.DebugMsg("Param #1: " + strAssemblyPath);            
            ManagedConnection.Instance.DebugMsg("Param #3: " + inAutoStartCTIClient);
            ManagedConnection.Instance.DebugMsg("Param #4: " + inStartCTIAfterInstall);
            bool CheckForCI4CRMRunning = false;
            // Check set standard values after parameters have been processed
            if (inAutoStartCTIClient == null) inAutoStartCTIClient = string.Empty;
            // Same flag parsing as the interactive path: "1" exactly, or "true" or "yes" in any
            // case, with null treated as an empty string.
            if (inAutoStartCTIClient == "1" || inAutoStartCTIClient.ToLower() == "true" || inAutoStartCTIClient.ToLower() == "yes")
                CheckForCI4CRMRunning = true;
            bool startCi4CrmAfterInstall = false;
            if (inStartCTIAfterInstall == null) inStartCTIAfterInstall = string.Empty;
            if (inStartCTIAfterInstall == "1" || inStartCTIAfterInstall.ToLower() == "true" || inStartCTIAfterInstall.ToLower() == "yes")
                startCi4CrmAfterInstall = true;

            bool showmessages = true;
            string regpath = DPRegistryController.ApplicationRegistryRoot;
            string regbackup = DPRegistryController.ApplicationBackupRegistryRoot;
            
            ManagedConnection.Instance.DebugMsg("Determine installation parameters.");
            try
            {
                    ManagedConnection.Instance.DebugMsg("EnsureCallInfo4CRMClosed().");
                    // As in Install2, running client processes are closed first and the outcome is
                    // not checked.
                    EnsureCallInfo4CRMClosed(false);
                
            }
            catch
            {
                ManagedConnection.Instance.DebugMsg("Failed EnsureCallInfo4CRMClosed() - it was not running, but now it's closed.");
            }
            try
            {
                ManagedConnection.Instance.DebugMsg("Writing to HKLM.");
                // Any failure opening or writing HKLM here is caught by the outer handler and
                // rethrown in wrapped form.
                rkehlm = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(regpath);
                if ((rkehlm != null) && (strAssemblyPath.Length > 0)) rkehlm.SetValue("InstallationPath", strAssemblyPath);
                ManagedConnection.Instance.DebugMsg("Writing to HKCU.");
                try
                {
                    RegistryKey rkeUser = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regpath);
                    if (rkeUser != null)
                    {
                        rkeUser.CreateSubKey(@"Software\Artelis\Call Manager").SetValue("ProfilePath", string.Empty, RegistryValueKind.String);
                    }
                }
                catch
                {
                    ManagedConnection.Instance.DebugMsg("Failed to set HKCU ProfilePath to ''.");
                }
                ManagedConnection.Instance.DebugMsg("copy PREEA HLM data to HKCU.");
                // Unlike the interactive path, this path never writes ActiveProfile to HKCU or HKLM.
                // It only loads the active profile into the connection.
                titanConn.InitParameters = new InitParameters(DPRegistryController.ActiveProfile);
                // Resetting makes the connection use the profile just loaded from the registry.
                titanConn.ResetConnection();
                ManagedConnection.Instance.DebugMsg("remove PREEA from HKLM.");
                ManagedConnection.Instance.DebugMsg("Determine path to installed plug-in.");
                exefile = @"TAPICallManager";
                if (rkehlm != null)
                    exefile = rkehlm.GetValue("CallManagerFileName", exefile).ToString();
                // Same keep-or-default rule for CallManagerFileName as in the interactive path.
                rkehlm.SetValue("CallManagerFileName", exefile);
                ManagedConnection.Instance.DebugMsg("Done with HKLM address.");               
                // Register plugin
                try
                {
                    // Passes false where the interactive path passes true, and a failure is only
                    // logged.
                    CommonMethods.CommonCode.GetPluginRegistrationInformation(strAssemblyPath, false);
                }
                catch (Exception exReg)
                {
                    ManagedConnection.Instance.DebugMsg("Error in registering plugin information in GetPluginRegistrationInformation:" + exReg.Message);
                }
                try
                {
                    ManagedConnection.Instance.DebugMsg("Calling Register function to verify dependencies.");
                    // Same dependency registration as the interactive path, and a false result is
                    // only logged.
                    bool ret = Register(strAssemblyPath);
                    ManagedConnection.Instance.DebugMsg("Register function return value:" + ret.ToString());
                }
                catch (Exception exSetup)
                {
                    ManagedConnection.Instance.DebugMsg("Exception is:" + exSetup.Message + Environment.NewLine + "Stack trace:" + exSetup.StackTrace);
                }
                try
                {
                    Debugger.StaticDebugger.Information(Path.Combine(strAssemblyPath, "ProfileUpdator.exe") + " -Automatic");
                    // The profile updater is started without waiting, exactly as in the
                    // interactive path.
                    Process.Start(Path.Combine(strAssemblyPath, "ProfileUpdator.exe"), "-Automatic");
                }
                catch (Exception exProfileUpdator)
                {
                    Debugger.StaticDebugger.Information("Exception in Profile Updator RUN: " + exProfileUpdator.Message);
                    Debugger.StaticDebugger.Information("    StackTrace of RUN: " + exProfileUpdator.StackTrace);
                }
                ManagedConnection.Instance.DebugMsg("Handling 'Startup-settings' section.");

                if (CheckForCI4CRMRunning)
                {
                    ManagedConnection.Instance.DebugMsg("Running CCheck for CallInfo4CRM, RunOnce-method.");
                    try
                    {
                        RegistryKey runOnceKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce", true);
                        exefile = @"""" + Path.Combine(strAssemblyPath, @"TAPIAgent.exe") + @"""";
                        exefile = exefile.Replace(@"""""", @"""");
                        ManagedConnection.Instance.DebugMsg("Set RunOnce string to '" + exefile);
                        // Writes the same quoted agent command to RunOnce as the interactive path
                        // does.
                        runOnceKey.SetValue("CompuTAPICheck", exefile);
                    }
                    catch (Exception rote)
                    {
                        ManagedConnection.Instance.DebugMsg("Error in running CCheck: " + rote.Message);
                    }
                }
                else
                {
                    try
                    {
                        ManagedConnection.Instance.DebugMsg("Running CCheck for CallInfo4CRM, Delete RunOnce-method.");
                        try
                        {
                            RegistryKey runOnceKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce", true);
                            string oldvalue = "CompuTAPICheck";
                            // As in Install2, the value is removed only if present, so a previous
                            // autostart choice is cleared.
                            if (runOnceKey.GetValue(oldvalue) != null)
                            {
                                ManagedConnection.Instance.DebugMsg("Running Delete of RunOnce value '" + oldvalue);
                                runOnceKey.DeleteValue(oldvalue);
                            }
                            else
                            {
                                ManagedConnection.Instance.DebugMsg("Running Delete of RunOnce value '" + oldvalue + "' - Did not exist.");
                            }
                        }
                        catch (Exception rote)
                        {
                            ManagedConnection.Instance.DebugMsg("Error in running CCheck - on deleting: " + rote.Message);
                        }
                    }
                    catch (Exception outerEx)
                    {
                        ManagedConnection.Instance.DebugMsg("Error in running CCheck: " + outerEx.Message);
                    }
                }

                if (!showmessages)
                {                    
                    if (startCi4CrmAfterInstall)
                    {
                        try
                        {
                            ManagedConnection.Instance.DebugMsg("Running StartAfter.");
                            Process myprocess = new Process();
                            string progpath = Path.Combine(strAssemblyPath, @"TAPIAgent.exe");
                            ManagedConnection.Instance.DebugMsg("progpath is '" + progpath);
                            myprocess.StartInfo.FileName = progpath;
                            myprocess.StartInfo.Arguments = string.Empty;
                            myprocess.StartInfo.CreateNoWindow = false;
                            myprocess.StartInfo.UseShellExecute = true;
                            myprocess.Start();
                        }
                        catch (Exception stae)
                        {
                            IAMessageBox.Show("Error in running StartAfter: " + stae.Message, "CompuTAPI Client");
                        }
                    }
                }               
            }
            catch (Exception ec)
            {
                // Only the message of the caught exception is kept in the new one, which Install
                // then reports with -42.
                throw new Exception("Some error occured: " + ec.Message);
            }

            // Returned once the sequence completes, whatever the individual steps logged along the
            // way.
            return 0;
        }

        /// <summary>
        /// Runs the framework installation utility on our dependency EXE (32-bit and, where needed, 64-bit),
        /// waits for each run to exit, and returns false if any run does not exit with an exit code of zero.
        /// </summary>
        public bool Register(string assemblyPath)
        {
            // Every failure inside this block ends in the catch below and returns false. This
            // covers a non-zero exit code and a process that can't be started, and the detailed
            // text is only in the log.
            try
            {
                Process registerProcess;
                string registerLocation;
                int exitcode;
                string assPath;
                string DependencyExeName = "DependencyRef.exe";                
                // A folder path gets the dependency file name appended, while a path that already
                // ends in that name, in any case, is used as it is. Example: C:\App becomes
                // C:\App\DependencyRef.exe, and C:\App\dependencyref.EXE stays unchanged.
                if (!assemblyPath.EndsWith(DependencyExeName, StringComparison.OrdinalIgnoreCase))
                {
                    assemblyPath = Path.Combine(assemblyPath, DependencyExeName);
                }
                assPath = assemblyPath;
                // first we need to find the registration tool in the current framework runtime directory
                registerLocation = RuntimeEnvironment.GetRuntimeDirectory()
                    .Replace(@"connects2\v4.0.30319", @"V4.0.30319")
                    .Replace(@"connects2\Framework64", @"V4.0.30319")
                    .Replace(@"Framework64", @"V4.0.30319");
                // String.Replace here is case-sensitive. For an ordinary runtime directory such as
                // ...\Framework\v4.0.30319\, none of the replacements above or on these lines
                // match, so the utility is looked up in that same folder.
                registerLocation = registerLocation.Replace(@"V4.0.30319", @"connects2\v4.0.30319");
                registerLocation = registerLocation.Replace(@"connects2\v4.0.30319", @"connects2");
                Debugger.StaticDebugger.Information("Reg before assembly Loc: " + registerLocation);
                // One Process object is reused for all passes, and each Start launches a new run
                // with whatever StartInfo holds at that moment.
                registerProcess = new Process();
                // Before invoking the framework installation utilities, we make sure we dont carry any old file from previous installations.
                try
                {
                    // Example: ...\DependencyRef.exe gives ...\DependencyRef.InstallState.
                    // File.Delete does not throw for an absent file, so this catch only sees
                    // errors such as access being denied.
                    System.IO.File.Delete(assPath.Replace(".exe", ".InstallState"));                    
                }
                catch (Exception exDel)
                {
                    Debugger.StaticDebugger.Information("Exception in deleting file is:" + exDel.Message);
                }
                // The utility path is built by plain concatenation, which relies on the runtime
                // directory ending with a separator, as the result of GetRuntimeDirectory does.
                registerProcess.StartInfo.FileName = registerLocation + @"InstallUtil.exe";
                Debugger.StaticDebugger.Information("RegPCommandPath_32Bit_Exe: " + registerProcess.StartInfo.FileName);
                // The dependency path is quoted so a folder with spaces stays a single argument.
                registerProcess.StartInfo.Arguments = @"/i """ + assPath + @"""";
                Debugger.StaticDebugger.Information("RegPCommandParams_32Bit_Exe: " + registerProcess.StartInfo.Arguments);
                registerProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                registerProcess.StartInfo.WorkingDirectory = registerLocation;
                registerProcess.Start();
                // The process has to exit before ExitCode can be read, and each pass must finish
                // before the next one reuses the same object.
                registerProcess.WaitForExit();
                // A non-zero exit code throws, which skips all remaining passes and makes the
                // method return false.
                if (registerProcess.ExitCode != 0)
                {
                    Debugger.StaticDebugger.Information("Reg Error Code: " + registerProcess.ExitCode + @"""" + registerProcess.StartInfo.FileName + @"""" + registerProcess.StartInfo.Arguments);
                    throw new Exception("Reg Error Code: " + registerProcess.ExitCode + @"""" + registerProcess.StartInfo.FileName + @"""" + registerProcess.StartInfo.Arguments);
                }
                registerProcess.StartInfo.FileName = registerLocation + @"InstallUtil.exe";
                Debugger.StaticDebugger.Information("RegPCommandPath_32Bit_Reg: " + registerProcess.StartInfo.FileName);
                // The second pass on the same file uses /codebase in place of /i, and it runs only
                // after the first pass has exited with zero.
                registerProcess.StartInfo.Arguments = @"/codebase """ + assPath + @"""";
                Debugger.StaticDebugger.Information("RegPCommandParams_32Bit_Reg: " + registerProcess.StartInfo.Arguments);
                registerProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                registerProcess.StartInfo.WorkingDirectory = registerLocation;
                registerProcess.Start();
                registerProcess.WaitForExit();
                if (registerProcess.ExitCode != 0)
                {
                    Debugger.StaticDebugger.Information("Reg Error Code: " + registerProcess.ExitCode + @"""" + registerProcess.StartInfo.FileName + @"""" + registerProcess.StartInfo.Arguments );
                    // This exception carries only the exit code, and the full command line is in
                    // the log line just before it.
                    throw new Exception("Reg Error Code: " + registerProcess.ExitCode);
                }
                
                // When the first location is not already a 64-bit folder, the same two passes are
                // repeated against a second location. That location is built by lowercasing the
                // path and replacing the framework folder with framework64. From here on, a failure
                // in either repeat pass also returns false.
                if (!registerLocation.ToLower().Contains("framework64"))
                {
                    // Example: c:\windows\microsoft.net\framework\v4.0.30319\ becomes
                    // c:\windows\microsoft.net\framework64\v4.0.30319\. If the lowered path has no
                    // \framework\ segment, the location stays the same and the two passes run
                    // again in the same folder.
                    registerLocation = registerLocation.ToLower().Replace(@"\framework\", @"\framework64\");
                    // for 64 bit OS        
                    registerProcess.StartInfo.FileName = registerLocation + @"InstallUtil.exe";
                    Debugger.StaticDebugger.Information("RegPCommandPath_32Bit_Exe: " + registerProcess.StartInfo.FileName);
                    registerProcess.StartInfo.Arguments = @"/i """ + assPath + @"""";
                    Debugger.StaticDebugger.Information("RegPCommandParams_32Bit_Exe: " + registerProcess.StartInfo.Arguments);
                    registerProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    registerProcess.StartInfo.WorkingDirectory = registerLocation;
                    // The repeat passes reuse the same Process object and must each exit with
                    // zero, just like the first two.
                    registerProcess.Start();
                    registerProcess.WaitForExit();

                    if (registerProcess.ExitCode != 0)
                    {
                        Debugger.StaticDebugger.Information("Reg Error Code: " + registerProcess.ExitCode + @"""" + registerProcess.StartInfo.FileName + @"""" + registerProcess.StartInfo.Arguments);
                        throw new Exception("Reg Error Code: " + registerProcess.ExitCode + @"""" + registerProcess.StartInfo.FileName + @"""" + registerProcess.StartInfo.Arguments);
                    }
                    registerProcess.StartInfo.FileName = registerLocation + @"InstallUtil.exe";
                    Debugger.StaticDebugger.Information("RegPCommandPath_32Bit_Reg: " + registerProcess.StartInfo.FileName);
                    // Same /codebase pass against the second location, run only after the /i pass
                    // there succeeded.
                    registerProcess.StartInfo.Arguments = @"/codebase """ + assPath + @"""";
                    Debugger.StaticDebugger.Information("RegPCommandParams_32Bit_Reg: " + registerProcess.StartInfo.Arguments);
                    registerProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    registerProcess.StartInfo.WorkingDirectory = registerLocation;
                    registerProcess.Start();
                    registerProcess.WaitForExit();
                    if (registerProcess.ExitCode != 0)
                    {
                        Debugger.StaticDebugger.Information("Reg Error Code: " + registerProcess.ExitCode + @"""" + registerProcess.StartInfo.FileName + @"""" + registerProcess.StartInfo.Arguments);
                        throw new Exception("Reg Error Code: " + registerProcess.ExitCode);
                    }
                }
            }
            catch(Exception)
            {
                // Any exception from inside the block lands here, including a start error when the
                // utility file does not exist at the built path.
                return false;
            }
            // Returns true only if every pass that ran exited with zero. That is two passes when
            // the first location already contains framework64, and four otherwise.
            return true;
        }
    }
}
