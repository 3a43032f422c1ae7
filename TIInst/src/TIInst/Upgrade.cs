/*
 * Runs an upgrade through the install framework and does the follow-up work once the framework
 * reports the upgrade finished. The constructor subscribes to
 * InstallManager.Instance.OnUpgradeFinished. StartUpgrade restores missing registry roots, stores
 * the installation path and hands this object to InstallManager.Instance.Upgrade, whose result it
 * returns. OnApplicationUpgradeStart overrides the framework hook to supply an install container
 * built from that path. OnUpgradeFinished registers the add-in executable with IDPU.exe, starts
 * it, rolls back old program files under a date condition and opens the readme unless running
 * silently; ApplicationInstallationPath is the state all these steps share.
 */
using Microsoft.Win32;
using ALVORIA.CrmDataProvider.DPController;
using ALVORIA.CrmDataProvider.Helper;
using ALVORIA.CrmDataProvider.InstallFramework;
using ALVORIA.CrmDataProvider.InstallFramework.InfoContainer;
using ALVORIA.CrmDataProvider.InstallFramework.TemplateClasses;
using ALVORIA.CrmDataProvider.PerfectCoding;
using ALVORIA.CrmDataProvider.Titan.Settings;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Debugger = ALVORIA.CrmDataProvider.PerfectCoding.Debugger;

namespace TIInst
{
    public class Upgrade
        : DefaultUpgrade

    {
        /// <summary>
        /// Set by StartUpgrade before the framework call, then read by the container hook and every
        /// post-upgrade step.
        /// </summary>
        private string applicationInstallationPath;

        public Upgrade()
        {
            // The handler is added to the shared InstallManager.Instance, so each instance created
            // adds another subscription and another OnUpgradeFinished run.
            InstallManager.Instance.OnUpgradeFinished += OnUpgradeFinishedHandler;
        }

        public string ApplicationInstallationPath
        {
            get { return applicationInstallationPath; }
            set { applicationInstallationPath = value; }
        }

        private void OnUpgradeFinishedHandler()
        {
            OnUpgradeFinished();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="inApplicationInstallationPath"></param>
        public int StartUpgrade(string inApplicationInstallationPath)
        {
            // Changes the static debug file name set by Program before the first upgrade message
            // is logged.
            Debugger.StaticDebugFileName = @"PreviousUpgradeDebug.txt";
            Debugger.StaticDebugger.Information(@"Upgrade Application Path: " + inApplicationInstallationPath);

            try
            {
                DPRegistryController.Product = eProduct.Outlook;
                DPRegistryController.ProductType = eProductType.TitanPortal;
                Debugger.StaticDebugger.Information(@"BeforeChecking: ");
                // Each hive is checked separately. When the application root key cannot be opened
                // for writing, that hive's registry backup is restored, and any exception here is
                // swallowed so the upgrade still proceeds.
                if (Registry.LocalMachine.OpenSubKey(DPRegistryController.ApplicationRegistryRoot, true) == null)
                {
                    Debugger.StaticDebugger.Information(@"LocalMachine: ");
                    DPRegistryController.RestoreRegistryBackup(DPRegistryController.eRegHives.LocalMachine);
                }

                if (Registry.CurrentUser.OpenSubKey(DPRegistryController.ApplicationRegistryRoot, true) == null)
                {
                    Debugger.StaticDebugger.Information(@"CurrentUser: ");
                    DPRegistryController.RestoreRegistryBackup(DPRegistryController.eRegHives.CurrentUser);
                }
            }
            catch
            {
            }

            // Install Path from Installer
            ApplicationInstallationPath = inApplicationInstallationPath;

            // Return
            return InstallManager.Instance.Upgrade(this);
        }

        public override DefaultInstallContainer OnApplicationUpgradeStart()
        {
            var _installationPath = ApplicationInstallationPath;
            // The container comes from the stored path and has RequiresCRMConnection turned off
            // before it is returned.
            DefaultInstallContainer container = CommonMethods.CommonCode.GetInstallationInfoContainer(_installationPath);
            container.RequiresCRMConnection = false;
            return container;
        }

        /// <summary>
        /// Register TIAddin assembly
        /// </summary>
        /// <param name="assemblyPath"></param>
        public bool Register(string assemblyPath)
        {
            try
            {
                Debugger.StaticDebugger.Information(@"Register Addin");
                // Accepts either a folder or the executable path. The file name is appended only
                // when the path does not already end with it, compared case-insensitively, so
                // C:\App becomes C:\App\TAPI_Addin.exe.
                var _exeName = @"TAPI_Addin.exe";
                if (!assemblyPath.EndsWith(_exeName, StringComparison.OrdinalIgnoreCase))
                {
                    assemblyPath = Path.Combine(assemblyPath, _exeName);
                }

                string _assemblyPath = assemblyPath;

                // Together the two replacements always leave a v4.0.30319 segment.
                // C:\Windows\Microsoft.NET\Framework\v2.0.50727 becomes ...\Framework\v4.0.30319\,
                // with exactly one trailing backslash so file names can be appended.
                string _registerPath = RuntimeEnvironment.GetRuntimeDirectory()
                    .Replace(@"v4.0.30319", "v2.0.50727");
                _registerPath = _registerPath.Replace("v2.0.50727", "v4.0.30319");
                _registerPath = _registerPath.TrimEnd('\\') + @"\";

                Debugger.StaticDebugger.Information(@"Found .NET 4 at " + _registerPath);

                // One Process object is reused for every run, with StartInfo set again in full
                // before each Start.
                var _p = new Process();

                // A config file beside the executable is deleted first; delete failures are only
                // logged, so registration goes on.
                try
                {
                    var _filetodelete = _assemblyPath.Replace(@".exe", @".exe.config");
                    File.Delete(_filetodelete);
                }
                catch (Exception exf)
                {
                    Debugger.StaticDebugger.Information(@"delete exception: " + exf.Message);
                }

                // IDPU.exe runs hidden from the runtime folder, first with /u and the quoted path,
                // then with the path alone. Each run is awaited, and a nonzero exit code throws;
                // the outer catch turns that into a false return, so no later run happens.
                _p.StartInfo.FileName = _registerPath + "IDPU.exe";
                Debugger.StaticDebugger.Information("STEP1 _p.StartInfo.FileName: " + _p.StartInfo.FileName);
                _p.StartInfo.Arguments = "/u \"" + _assemblyPath + "\"";
                Debugger.StaticDebugger.Information("STEP1 _p.StartInfo.Arguments: " + _p.StartInfo.Arguments);
                _p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                _p.StartInfo.WorkingDirectory = _registerPath;
                _p.Start();
                _p.WaitForExit();

                if (_p.ExitCode != 0)
                {
                    Debugger.StaticDebugger.Information("IDPU: " + _p.ExitCode + @" " + _p.StartInfo.FileName + @" " + _p.StartInfo.Arguments);
                    throw new System.Exception(@"IDPU: " + _p.ExitCode + @" " + _p.StartInfo.FileName + @" " + _p.StartInfo.Arguments);
                }

                //INSTALL
                _p.StartInfo.FileName = _registerPath + "IDPU.exe";
                Debugger.StaticDebugger.Information("STEP2 _p.StartInfo.FileName: " + _p.StartInfo.FileName);
                _p.StartInfo.Arguments = "\"" + _assemblyPath + "\"";
                Debugger.StaticDebugger.Information("STEP2 _p.StartInfo.Arguments: " + _p.StartInfo.Arguments);
                _p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                _p.StartInfo.WorkingDirectory = _registerPath;
                _p.Start();
                _p.WaitForExit();

                if (_p.ExitCode != 0)
                {
                    Debugger.StaticDebugger.Information("IDPU: " + _p.ExitCode + @" " + _p.StartInfo.FileName + @" " + _p.StartInfo.Arguments);
                    throw new System.Exception(@"exe installation failed with: " + _p.ExitCode);
                }

                // When the folder is not already the 64-bit one, both runs repeat against the
                // framework64 sibling, e.g. ...\framework\v4.0.30319\ becomes
                // ...\framework64\v4.0.30319\. When the runtime folder is already framework64,
                // only one pair of runs happens.
                if (!_registerPath.ToLower().Contains(@"framework64\"))
                {
                    _registerPath = _registerPath.ToLower().Replace(@"framework\", @"framework64\");
                    _p.StartInfo.FileName = _registerPath + "IDPU.exe";
                    Debugger.StaticDebugger.Information("STEP1 _p.StartInfo.FileName: " + _p.StartInfo.FileName);
                    _p.StartInfo.Arguments = "/u \"" + _assemblyPath + "\"";
                    Debugger.StaticDebugger.Information("STEP1 _p.StartInfo.Arguments: " + _p.StartInfo.Arguments);
                    _p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    _p.StartInfo.WorkingDirectory = _registerPath;
                    _p.Start();
                    _p.WaitForExit();

                    if (_p.ExitCode != 0)
                    {
                        Debugger.StaticDebugger.Information("IDPU: " + _p.ExitCode + @" " + _p.StartInfo.FileName + @" " +
                                                            _p.StartInfo.Arguments);
                        throw new System.Exception(@"IDPU: " + _p.ExitCode + @" " + _p.StartInfo.FileName + @" " +
                                                   _p.StartInfo.Arguments);
                    }

                    _p.StartInfo.FileName = _registerPath + "IDPU.exe";
                    Debugger.StaticDebugger.Information("test4: " + _p.StartInfo.FileName);
                    _p.StartInfo.Arguments = "\"" + _assemblyPath + "\"";
                    Debugger.StaticDebugger.Information("test5: " + _p.StartInfo.Arguments);
                    _p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    _p.StartInfo.WorkingDirectory = _registerPath;
                    _p.Start();
                    _p.WaitForExit();

                    if (_p.ExitCode != 0)
                    {
                        Debugger.StaticDebugger.Information("IDPU: " + _p.ExitCode + @" " + _p.StartInfo.FileName + @" " +
                                                            _p.StartInfo.Arguments);
                        throw new System.Exception(@"exe installation failed with: " + _p.ExitCode);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Debugger.StaticDebugger.Information(@"IDPU Callout Folder Failure: " + ex.Message);
                return false;
            }

            return true;
        }

        public void OnUpgradeFinished()
        {
            // Each step has its own try block, so a failure in registration, start or file
            // rollback does not stop the steps after it.
            Debugger.StaticDebugger.Information(@"START UPGRADED PLUGINS");

            //register Titan Addin and Plugin
            try
            {
                Debugger.StaticDebugger.Information(@"REGISTER ADDIN");
                // Register returns false instead of throwing on IDPU failures; the result is only
                // logged.
                var register = Register(ApplicationInstallationPath);
                Debugger.StaticDebugger.Information(@"REGISTER ADDIN: " + register.ToString());
            }
            catch (Exception ex)
            {
                Debugger.StaticDebugger.Information(@"REGISTER ADDIN Exception: " + ex.Message + Environment.NewLine + @"REGISTER ADDIN Exception: " + ex.StackTrace);
            }


            //start Application
            try
            {
                Debugger.StaticDebugger.Information(Path.Combine(ApplicationInstallationPath, @"TAPI_Addin.exe") + @" /Run");
                // Starts the installed executable with /Run without waiting for it to exit.
                Process.Start(Path.Combine(ApplicationInstallationPath, @"TAPI_Addin.exe"), @"/Run");
            }
            catch (System.Exception ex)
            {
                Debugger.StaticDebugger.Information(@"START PLUGIN: " + ex.Message);
                Debugger.StaticDebugger.Information(@"START PLUGIN: " + ex.StackTrace);
            }


            // Copy-Over alter Server Config Datei
            try
            {
                // Sets the same product and type as StartUpgrade before the stored installation
                // path is read.
                DPRegistryController.Product = eProduct.Outlook;
                DPRegistryController.ProductType = eProductType.TitanPortal;
                var _v = DPRegistryController.ApplicationInstallationPath;
                var _a = DPRegistryController.ApplicationRegistryRoot;
                var _old_path = DPRegistryController.ApplicationInstallationPath;
                // When the controller yields no path, the InstallationPath value under the HKLM
                // application root is used. If that key cannot be opened, the exception lands in
                // the empty catch below and the rollback is skipped.
                if (String.IsNullOrEmpty(_old_path))
                {
                    object _val = Registry.LocalMachine.OpenSubKey(DPRegistryController.ApplicationRegistryRoot, true)
                        .GetValue(@"InstallationPath");
                    if (_val != null)
                    {
                        _old_path = _val.ToString();
                    }
                }

                // File names are appended directly, so the stored path must end with a separator:
                // C:\App\ gives C:\App\Titan.exe, while C:\App gives C:\AppTitan.exe and the check
                // fails. The rollback runs only when both Readme.html and Titan.exe exist.
                if (File.Exists(_old_path + @"Readme.html") &&
                    File.Exists(_old_path + @"Titan.exe"))
                {
                    var _titanCreated = File.GetCreationTime(_old_path + @"Titan.exe");
                    var _cutoffDate = new DateTime(2017, 4, 1, 0, 0, 0, 0);
                    // The old files are replaced only when Titan.exe was created before the fixed
                    // cutoff in _cutoffDate.
                    if (_titanCreated.CompareTo(_cutoffDate) < 0)
                    {
                        // The read-only flag is cleared before each delete because File.Delete
                        // throws on read-only files.
                        FileIO.RemoveReadOnlyFlag(_old_path + @"Titan.exe");
                        File.Delete(_old_path + @"Titan.exe");
                        if (File.Exists(_old_path + @"Titan.exe.config"))
                        {
                            FileIO.RemoveReadOnlyFlag(_old_path + @"Titan.exe.config");
                            File.Delete(_old_path + @"Titan.exe.config");
                        }

                        if (File.Exists(_old_path + @"TAPI_AddIn.exe.config"))
                        {
                            FileIO.RemoveReadOnlyFlag(_old_path + @"TAPI_AddIn.exe.config");
                            File.Delete(_old_path + @"TAPI_AddIn.exe.config");
                        }

                        // The current files were deleted first because File.Copy without overwrite
                        // throws when the target exists. Each backup is restored only if present:
                        // Titan.exe from .previous, TAPI_AddIn.exe.config from .current, and
                        // Titan.exe.config from .previous.
                        if (File.Exists(_old_path + @"Titan.exe.previous"))
                        {
                            File.Copy(_old_path + @"Titan.exe.previous", _old_path + @"Titan.exe");
                        }

                        if (File.Exists(_old_path + @"TAPI_AddIn.exe.config.current"))
                        {
                            File.Copy(_old_path + @"TAPI_AddIn.exe.config.current",
                                _old_path + @"TAPI_AddIn.exe.config");
                        }

                        if (File.Exists(_old_path + @"Titan.exe.config.previous"))
                        {
                            File.Copy(_old_path + @"Titan.exe.config.previous",
                                _old_path + @"Titan.exe.config");
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // In silent mode the plugin registration information and the readme are skipped.
            // Otherwise the readme opens through shell execution in whatever program is associated
            // with .html files, and failures are only logged.
            if (!InstallManager.RunSilent)
            {
                CommonMethods.CommonCode.GetPluginRegistrationInformation(ApplicationInstallationPath, true);
                Debugger.StaticDebugger.Information(@"Display Readme-Information within a browser window.");
                try
                {
                    var p = new Process();

                    var _installationfile = Path.Combine(ApplicationInstallationPath, @"Readme.html");
                    Debugger.StaticDebugger.Information(@"havetoseeit: _fullfile: " + _installationfile);
                    p.StartInfo.FileName = _installationfile;
                    p.StartInfo.Arguments = string.Empty;
                    p.StartInfo.CreateNoWindow = false;
                    p.StartInfo.UseShellExecute = true;
                    p.Start();
                }
                catch (System.Exception ex)
                {
                    Debugger.StaticDebugger.Information(@"has to be installed after every Internet Explorer update: " + ex.Message);
                }
            }

            Debugger.StaticDebugger.Information(@"END UPGRADED PLUGINS");
        }
    }
}
