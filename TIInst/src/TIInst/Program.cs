/*
 * Parses the installer's command line and runs one of three actions, install, backup or upgrade,
 * chosen by the first argument. The action's integer result becomes the process exit code. Main
 * only wraps Application_ApplicationExit, which does all the work. Silent mode lives in the static
 * InstallManager.RunSilent flag, which the argument loop and the install branch set and later
 * steps read. Environment.ExitCode is set to -42 first and overwritten only after an action
 * returns, so any exception before that point leaves -42 as the exit code.
 */
using ALVORIA.CrmDataProvider.Helper;
using ALVORIA.CrmDataProvider.PerfectCoding;
using ALVORIA.CrmDataProvider.InstallFramework;
using System;
using System.Windows.Forms;

namespace TIInst
{
    /// <summary>
    /// Titan Installer
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Holds the action result so the ApplicationExit handler can write it back to
        /// Environment.ExitCode.
        /// </summary>
        private static int CurrentExitCode;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main(string[] _args)
        {
            try
            {
                Application_ApplicationExit(_args);
            }
            catch (System.Exception ex)
            {
                // Last-resort handler for exceptions that escape Application_ApplicationExit,
                // including ones thrown from its catch or finally blocks; it shows the message and
                // stack trace and leaves the exit code unchanged.
                IAMessageBox.Show(
                    ex.Message + Environment.NewLine + ex.StackTrace,
                    @"Fehler bei Starten der Installationsanwendung");
            }
        }

        private static void Application_ApplicationExit(String[] _args)
        {
            try
            {
                // Setup default returncode for helping debugging errors when installers fails
                Environment.ExitCode = -42;

                // Enable debugging
                Debugger.DebuggingIsActive = true;
                Debugger.StaticDebugFileName = @"InstallerDebug.txt";
                Debugger.StaticDebugger.StartMemberDebugging(nameof(Program), nameof(Application_ApplicationExit));
                Debugger.StaticDebugger.Information(@"Startup..."); // General Debug Information
                Debugger.StaticDebugger.Information(@"RunSilent: " + InstallManager.RunSilent.ToString());

                // Process incoming args
                int _parameternr = 0;
                foreach (string _parameter in _args)
                {
                    // Question marks become spaces before matching. The array element is
                    // rewritten, but _parameter still holds the value read at the start of this
                    // iteration, so the log line below shows the unchanged text.
                    _args[_parameternr] = _args[_parameternr].Replace('?', ' ');
                    Debugger.StaticDebugger.Information(@"Parameternumber " + _parameternr + @": " + _parameter);

                    // Act on a incoming parameter
                    if (_args[_parameternr].Like(@"/silent"))
                    {
                        InstallManager.RunSilent = true;
                        Debugger.StaticDebugger.Information(@"Silent mode activated");
                    }

                    if (_args[_parameternr].Like(@"/start"))
                    {
                        Debugger.StaticDebugger.Information(@"Start - brauchen wir wohl nicht");
                    }

                    _parameternr = _parameternr + 1;
                }

                Debugger.StaticDebugger.Information("forsetup..."); // General Debug Information
                Debugger.StaticDebugger.Information("RunSilent: " + InstallManager.RunSilent.ToString());

                int _result = 0;

                // Matching is case-insensitive because the first argument is lowercased. With no
                // arguments this indexing throws, and the catch below reports it while the exit
                // code stays -42. An unknown command runs no action and leaves _result at 0.
                switch (_args[0].ToLower())
                {
                    case "install":
                        // The install branch needs at least four arguments. _args[1] and _args[2]
                        // are passed through, _args[3] has every double quote removed, and a fifth
                        // argument is passed when present; fewer than four arguments throw here.
                        Debugger.StaticDebugger.Information(@"Parameternumber [3]: " + _args[3]);
                        var _installClass = new InstallClass();

                        //Starten im silent mode, d.h. wenn noch ein Argument angegeben wurde.
                        if (_args.Length > 4)
                        {
                            // Five or more arguments force silent mode even without /silent. With
                            // exactly four, an empty string takes the fifth argument's place and
                            // RunSilent keeps whatever the loop set.
                            InstallManager.RunSilent = true;
                            Debugger.StaticDebugger.Information(@"Arguments Length > 4");

                            _result = _installClass.Install(
                                _args[3].Replace("\"", string.Empty),
                                _args[1], _args[2],
                                _args[4],
                                @"ti_inst.exe");
                        }
                        // Starten ohne eine Serveradresse mitzugeben.
                        else
                        {
                            Debugger.StaticDebugger.Information(@"Starting install silently, plugin only...");

                            _result = _installClass.Install(
                                _args[3].Replace("\"", string.Empty),
                                _args[1], _args[2],
                                string.Empty,
                                @"ti_inst.exe");
                        }

                        break;

                    case "backup":
                        {
                            // Backup and upgrade both take a path from _args[1] with double quotes
                            // removed, so they need at least two arguments.
                            Debugger.StaticDebugger.Information(@"[BACKUP] CalledFrom: " + _args[1]);
                            var backup = new Backup(_args[1].Replace("\"", string.Empty));

                            _result = backup.StartBackup();
                        }
                        break;

                    case "upgrade":
                        {
                            Debugger.StaticDebugger.Information(@"[UPGRADE] CalledFrom: " + _args[1]);
                            var upgrade = new Upgrade();
                            _result = upgrade.StartUpgrade(_args[1].Replace("\"", string.Empty));
                        }
                        break;
                }

                // Debug Information
                Debugger.StaticDebugger.StopMemberDebugging(nameof(Application_ApplicationExit));

                // Set the process exit code to install return value
                Environment.ExitCode = _result;
                CurrentExitCode = _result;
                // The handler writes CurrentExitCode back when the ApplicationExit event is
                // raised, replacing any exit code set in between.
                Application.ApplicationExit += Application_ApplicationExit_ExitCodeSet;
            }
            catch (System.Exception ex)
            {
                // The stack trace, the message and, when present, the inner message appear in
                // separate boxes. The exit code is not touched here, so it stays at -42.
                IAMessageBox.Show(ex.StackTrace);
                IAMessageBox.Show(ex.Message);

                if (ex.InnerException != null)
                {
                    IAMessageBox.Show(ex.InnerException.Message);
                }
            }
            finally
            {
                // Debug Information
                Debugger.StaticDebugger.StopMemberDebugging(nameof(Application_ApplicationExit));
            }
        }

        private static void Application_ApplicationExit_ExitCodeSet(object _sender, EventArgs _e)
        {
            Debugger.StaticDebugger.Information(@"Application Exit Code: " + Environment.ExitCode);
            Environment.ExitCode = CurrentExitCode;
            Debugger.StaticDebugger.Information(@"Application Exit Code overwritten with: " + Environment.ExitCode);
        }
    }
}
