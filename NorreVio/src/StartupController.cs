/*
 * Starts the client: it loads an external notification user interface, checks the CRM connection
 * and, once connected with a valid license, registers plugins and starts dial-out, incoming-call
 * and predictive-dialer handling. The constructor drives everything. If it can connect it calls
 * RegistryWorkerTimer_Tick directly; if connecting fails it shows the error, starts a periodic
 * connection-check timer and runs RegistryWorkerTimer_Tick through JobRun when the CRM connection
 * reports connected. An enforced ADAL logon instead shows the connection dialog, saves the chosen
 * profile and restarts the application. ManagedConnection_OnConnectionErrorNoRetry is hooked at
 * the end so some security faults reset the connection and turn on retries.
 */
using Microsoft.Win32;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.ADAL.Server2Server;
using ALVORIA.CrmDataProvider.DPController;
using ALVORIA.CrmDataProvider.Helper;
using ALVORIA.CrmDataProvider.IEHelper;
using ALVORIA.CrmDataProvider.Licensing;
using ALVORIA.CrmDataProvider.PerfectCoding;
using ALVORIA.PluginInterfaces.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.ServiceModel.Security;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using NorreVio.Balloon;
using NorreVio.Classes;
using NorreVio.Controller;
using NorreVio.DAL;
using NorreVio.ViewModel;

internal sealed partial class StartupController
{
    #region CodeStyler

    /// <summary>
    /// Set to true only at the end of a RegistryWorkerTimer_Tick run that had a valid license and
    /// got past country-code checking and plugin loading.
    /// </summary>
    public bool IsApplicationReady;

    /// <summary>
    /// Static, so the count is shared by all instances; ConnectionCheckTimer_Tick raises it on each
    /// failed check but only while it is at most 2, so it stops at 3.
    /// </summary>
    public static int RetryCount;

    /// <summary>
    /// Holds the recent call history read in RegistryWorkerTimer_Tick; each item is turned into a
    /// call list entry there.
    /// </summary>
    private List<CTICallItem> cachedCallItems;
    #endregion

    #region Methods

    /// <summary>
    /// Initializes a new instance of the <see cref="StartupController" /> class.
    /// </summary>
    public StartupController()
    {
        // The external user interface is loaded first because later steps report errors through
        // ViewModelLocator.MainStatic, and LoadUserInterface shuts the application down when that
        // interface cannot be set up.
        UIController.Instance.DebugMsgForce("start ViewModelLocator");
        this.LoadUserInterface();

        NetworkInterface.GetIsNetworkAvailable();

        UIController.Instance.UserNotify += this.Instance_UserNotify;
        // Runs before any CRM work so the AppData shell folder is filled in before the connection
        // and plugins are set up.
        this.CheckUserProfile();
        // The timer is only started in the general failure path below; its tick handler stops it
        // as soon as the CRM connection works.
        var registryWorkerTimer = new DispatcherTimer();
        registryWorkerTimer.Tick += this.ConnectionCheckTimer_Tick;

        // The registry value is used as minutes: a ConnectionCheckInterval of 5 gives a TimeSpan
        // of 0 hours, 5 minutes, 0 seconds between connection checks.
        var interval = NorreVio.Controller.RegistryController.Instance.ConnectionCheckInterval;
        registryWorkerTimer.Interval = new TimeSpan(0, interval, 0);
        // Starts out false and is set to true only after CanConnect succeeds here or in
        // ConnectionCheckTimer_Tick.
        UIController.Instance.CanConnectCRM = false;
        var con = UIController.Instance.ManagedConnection.InitParameters.CrmConnectionType;
        try
        {
            var disablePersonalPhoneBook = UIController.Instance.DisablePersonalPhoneBook;
            var canConnect = UIController.Instance.CrmConnection.CanConnect();
            if (canConnect)
            {
                UIController.Instance.CanConnectCRM = true;
                try
                {
                    if (registryWorkerTimer.IsEnabled)
                    {
                        registryWorkerTimer.Stop();
                    }
                }
                catch
                {
                }

                // Runs the license check and the rest of the startup right away. It is inside the
                // try block, so a missing country code or any other exception it throws lands in
                // the general catch below, which shows the error and then waits for the
                // connection-changed event.
                this.RegistryWorkerTimer_Tick();
                ThreadPool.QueueUserWorkItem(delegate (object _)
                {
                    var getIsNetworkAvailable = NetworkInterface.GetIsNetworkAvailable();
                });
                // Subscribed only once the connection works, so power mode changes are handled
                // only for a running session.
                SystemEvents.PowerModeChanged += this.SystemEvents_PowerModeChanged;
                // Registers the logon page structure from the connection parameters that actually
                // connected.
                LogonPageStructure.Register(UIController.Instance.ManagedConnection.InitParameters);
            }
            else
            {
                // Turns a failed CanConnect into a 404 CustomException so it goes through the same
                // general catch as real connection errors.
                throw new CustomException(404, LocalizeMessages.CrmConnectionNotAvailable);
            }
        }
        catch (AdalLogonEnforcedException)
        {
            // An enforced ADAL logon is handled apart from other errors: the user picks connection
            // parameters in a dialog instead of the timer retrying the same settings.
            var initParameters = UIController.Instance.ManagedConnection.InitParameters;

            var chosenInitParameters = ManagedConnection.Instance.ShowConnectionDialog(true, initParameters, false);
            // A null result means the dialog was closed without a choice; nothing is saved and
            // startup goes on to the final steps with CRM marked as not connectable.
            if (chosenInitParameters != null)
            {
                // The chosen parameters are saved under their own profile, and the profile name is
                // also stored as ActiveProfile under the application root key so the next start
                // uses it.
                chosenInitParameters.WriteToRegistry(chosenInitParameters.ActiveProfile);
                var registryKey = Registry.CurrentUser.CreateSubKey(DPRegistryController.ApplicationRegistryRoot);
                if (registryKey != null && chosenInitParameters.ActiveProfile != null)
                {
                    registryKey.SetValue("ActiveProfile", chosenInitParameters.ActiveProfile);
                }

                // The singleton's parameters are swapped and the connection and cached server
                // settings are reset before the restart, so no state built on the old profile is
                // reused.
                ManagedConnection.Instance.InitParameters = chosenInitParameters;
                ManagedConnection.Instance.ResetConnection();
                ServerSettingsController.Instance.Reset();
                var text = UIController.Instance.Translator.TranslateString("InfoRestartApplication", "Application Re-Start");
                var caption = UIController.Instance.Translator.TranslateString("MessageRestartApplication", "Application must be restarted to take effect!");
                System.Windows.Forms.MessageBox.Show(text, caption, System.Windows.Forms.MessageBoxButtons.OK);
                // The new profile only takes effect after the restart command runs.
                ViewModelLocator.MainStatic.ApplicationRestartCommand.Execute(null);
            }
        }
        catch (Exception e)
        {
            // Any other failure, including the 404 CustomException thrown above, is shown to the
            // user. Startup then waits: JobRun reruns the initialization when the connection
            // reports connected, and the timer checks the connection periodically.
            ViewModelLocator.MainStatic.ShowException(e);
            UIController.Instance.CRMConnectionChanged += this.JobRun;
            registryWorkerTimer.Start();
        }
        // Runs on every path that leaves the try/catch normally, whether or not CRM could be
        // reached.
        ViewModelLocator.MainStatic.SetUserStateCommandInVisible.Execute(false);
        // Hooked last, so the recovery handler is only active after the first connection attempt.
        ManagedConnection.OnConnectionErrorNoRetry += this.ManagedConnection_OnConnectionErrorNoRetry;
    }

    [MethodName("ManagedConnection_OnConnectionErrorNoRetry")]
    private bool ManagedConnection_OnConnectionErrorNoRetry(Exception error)
    {
        IDebugger debug = null;
        if (Debugger.DebuggingIsActive)
        {
            // A fresh debugger with a new Guid is made for each call, and only when debugging is
            // active; every debug call below is guarded by the same check plus a null test.
            debug = Debugger.PluginDebugger(Guid.NewGuid())
                .StartMemberDebugging(nameof(ManagedConnection_OnConnectionErrorNoRetry), null);
        }

        try
        {
            try
            {
                if (Debugger.DebuggingIsActive
                    && debug != null)
                {
                    debug.Parameters(error);
                }

                if (error == null)
                {
                    return false;
                }

                if (Debugger.DebuggingIsActive
                    && debug != null)
                {
                    debug.Error(error);
                }

                // Only the error itself or its direct inner exception is tested for the type;
                // deeper inner exceptions count only through the message walk below.
                if (error is MessageSecurityException
                    || (error.InnerException != null
                        && error.InnerException is MessageSecurityException))
                {
                    if (Debugger.DebuggingIsActive
                        && debug != null)
                    {
                        debug.Information(
                            $"MessageSecurityException detected: {error.GetType().FullName}, {error.Message}");
                    }

                    // The three texts are matched with Contains, which is case-sensitive, so a
                    // message that differs only in letter case is not handled.
                    if (error.Message.Contains("An existing connection was forcibly closed by the remote host") ||
                        error.Message.Contains("undefined namespace prefix") || error.Message.Contains("Not Acceptable"))
                    {
                        // Retries are switched on before the reset, so the reset connection is
                        // used with retrying enabled.
                        UIController.Instance.ManagedConnection.RetryOnConnectionError = true;
                        if (Debugger.DebuggingIsActive
                            && debug != null)
                        {
                            debug.Information("IMPORTANT! Set retry on connection error to TRUE!");
                        }

                        UIController.Instance.ManagedConnection.ResetConnection();
                        if (Debugger.DebuggingIsActive
                            && debug != null)
                        {
                            debug.Information(
                                $"MessageSecurityException: CRM-Connection has been reset. Can CRM-Connection retrieve data now: {UIController.Instance.CrmConnection.CanRetrieveData()}");
                        }

                        error = null;
                        return true;
                    }

                    // When the outer message matched none of the texts, each inner exception is
                    // checked in turn, from the direct inner one downwards. The first match resets
                    // the connection the same way; if none matches, the method falls through and
                    // returns false.
                    for (Exception ex = error.InnerException; ex != null; ex = ex.InnerException)
                    {
                        if (Debugger.DebuggingIsActive
                            && debug != null)
                        {
                            debug.Information(
                                $"MessageSecurityException INNER: {ex.GetType().FullName}, {ex.Message}");
                        }

                        if (ex.Message.Contains("An existing connection was forcibly closed by the remote host") ||
                            ex.Message.Contains("undefined namespace prefix") || ex.Message.Contains("Not Acceptable"))
                        {
                            UIController.Instance.ManagedConnection.RetryOnConnectionError = true;
                            UIController.Instance.ManagedConnection.ResetConnection();
                            if (Debugger.DebuggingIsActive
                                && debug != null)
                            {
                                debug.Information($"MessageSecurityException is INNER cause! {ex.Message}");
                            }

                            error = null;
                            return true;
                        }
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                if (Debugger.DebuggingIsActive
                    && debug != null)
                {
                    debug.Error(ex);
                    for (var innerEx = ex.InnerException; innerEx != null; innerEx = innerEx.InnerException)
                    {
                        debug.InnerError(innerEx);
                    }

                    debug.LastException = ex;
                }

                if (Debugger.DebuggingIsActive
                    && debug != null)
                {
                    debug.Information("-");
                }

                return false;
            }
        }
        finally
        {
            // Runs on every return path, so each started member debug session is stopped.
            if (Debugger.DebuggingIsActive
                && debug != null)
            {
                debug.StopMemberDebugging();
            }
        }
    }

    /// <summary>
    ///     Restarts the initialization once the CRM connection is available.
    /// </summary>
    private void JobRun(bool connected)
    {
        if (connected)
        {
            this.RegistryWorkerTimer_Tick();
        }
    }

    /// <summary>
    ///     Checks whether the CRM connection can be established.
    /// </summary>
    private void ConnectionCheckTimer_Tick(object sender, EventArgs e)
    {
        if (UIController.Instance.CrmConnection.CanConnect())
        {
            (sender as DispatcherTimer).Stop();
            UIController.Instance.CanConnectCRM = true;
            return;
        }

        ViewModelLocator.MainStatic.ShowException(new CustomException(404, LocalizeMessages.CrmConnectionNotAvailable));
        if (RetryCount <= 2)
        {
            RetryCount++;
        }
    }

    /// <summary>
    ///     Registries the worker timer tick.
    /// </summary>
    private void RegistryWorkerTimer_Tick()
    {
        // StartLicenseCheck must run first because both IsLicenseValid checks below read the state
        // it produces; with an invalid license none of the steps run and IsApplicationReady stays
        // false.
        UIController.Instance.LicenseInfo.StartLicenseCheck();
        if (UIController.Instance.LicenseInfo.IsLicenseValid)
        {
            // Throws a CustomException when no country code is set, which ends the method before
            // the attributes, plugins and listeners are set up.
            this.CheckCountryCode();
            this.LoadAttributes();
            // Plugins are registered before the dial-out and incoming watchers start, and before
            // call history is turned into call items through the PluginManager.
            LoadPluginsToRegistry();
        }

        if (UIController.Instance.LicenseInfo.IsLicenseValid)
        {
            try
            {
                // The dial-out watch, the incoming watch and the registry-API inbound file base
                // start in this order; if one throws, the ones after it are skipped and the error
                // is shown as a plugin notification.
                UIController.Instance.PerformDialOut.StartDialRequestWatch();
                UIController.Instance.PerformIncomHandler.StartIncomingWatch();
                UIController.Instance.PerformRegAPIIncomHandler.InitializeRegInBoundFileBase();
            }
            catch (Exception ex)
            {
                UIController.Instance.DebugMsgForce("ERROR DID NOT START SERVERS! " + ex.Message);
                UIController.Instance.OnPluginNotify(null, "Error initializing listening interface: " + ex.Message, true);
            }

            try
            {
                // The predictive dialer is turned on only by the registry setting; it then becomes
                // visible, its lists are freed and the dialer events are hooked.
                if (RegistryController.Instance.UsePredictiveDialing)
                {
                    UIController.Instance.UsePredictiveDialing = true;
                    ViewModelLocator.MainStatic.IsPowerDialerVisible = Visibility.Visible;
                    UIController.Instance.FreePredictiveDialerListsAsync();
                    UIController.Instance.HookToPredictiveDialer();
                }
            }
            catch (Exception ex)
            {
                UIController.Instance.OnPluginNotify(null,
                    "Error initializing PowerDialer Feature: " + Environment.NewLine + ex.Message, true);
            }

            // App module data is only read from CRM major version 9 on: a 9.1 server loads it, an
            // 8.2 server skips it.
            if (UIController.Instance.ManagedConnection.CrmVersion.Major >= 9)
            {
                LoadAppModuleData();
            }

            try
            {
                this.cachedCallItems = UIController.Instance.GetRecentCallHistory();
                using (List<CTICallItem>.Enumerator enumerator = this.cachedCallItems.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        var ctiCallItem = enumerator.Current;
                        var callModelPluginData = HelperMethods.CreateCallModelItem(ctiCallItem, UIController.Instance.PluginManager);
                        if (callModelPluginData != null)
                        {
                            // Each item is inserted at index 0, so the history order is reversed
                            // at the top of the list: items A, B, C are shown as C, B, A, above
                            // any entries already there. Items for which CreateCallModelItem
                            // returns null are left out.
                            ViewModelLocator.MainStatic.CachedCallList.Insert(0, callModelPluginData);
                            // Each shown item is wired to the delete handler so it can be removed
                            // from the list later.
                            callModelPluginData.OnDeleteOrder += this.CallModelPluginData_OnDeleteOrder;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                UIController.Instance.DebugMsgForce("Error initializing cached calls: " + ex.Message);
                UIController.Instance.OnPluginNotify(null,
                    "Error initializing cached calls: " + Environment.NewLine + ex.Message, true);
            }

            // The loaded flag and the title are updated only after all the feature steps above
            // have run, whether or not they failed.
            ViewModelLocator.MainStatic.IsApplicationLoaded = true;
            ViewModelLocator.MainStatic.UpdateTitle();
            // The trial window is shown only for the Trialing license state, after the main window
            // is marked as loaded.
            if (UIController.Instance.LicenseInfo.LicenseInformation.LicenseState ==
                LicenseResult.eLicenseStates.Trialing)
            {
                UIController.Instance.LicenseInfo.ShowTrialWindow();
            }

            this.IsApplicationReady = true;
        }
    }

    /// <summary>
    ///     load app module data from crm
    /// </summary>
    private static void LoadAppModuleData()
    {
        try
        {
            var fetchExpression = new FetchExpression(@"<fetch><entity name=""appmodule""><attribute name=""name"" />
                    <attribute name=""appmoduleid"" /></entity></fetch>");

            var appModuleData = UIController.Instance.ManagedConnection.CrmCommunicator.RetrieveMultiple(fetchExpression);
            if (appModuleData != null && appModuleData.Entities != null && appModuleData.Entities.Count > 0)
            {
                foreach (var entity in appModuleData.Entities)
                {
                    // The name and id are both taken from the appmoduleid attribute read as an
                    // EntityReference; rows where that value is missing or not an EntityReference
                    // are skipped.
                    var attrOrgId = entity.GetAttributeValue<EntityReference>("appmoduleid");
                    if (attrOrgId != null)
                    {
                        var appId = attrOrgId.Id;
                        var appName = attrOrgId.Name;
                        UIController.Instance.AppModuleDictionary.Add(appId, appName);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            UIController.Instance.DebugMsgForce("Error initializing cached calls: " + ex.Message + "\r\nStacktrace: " + ex.StackTrace);
        }
    }

    /// <summary>
    ///     load attributes from crm
    /// </summary>
    private void LoadAttributes()
    {
        var searchAttributes = EntitySearch.Instance.EntitySearchSettingsList.Select(s => s.Attributes);
        var phoneCallAttributes = EntitySearch.Instance.EntitySearchSettingsList.Where(s => s.IsOopConversationLogEnabled == true).Select(s => s.PhoneCallAttributes);
        Cache.LoadAttributeCache(searchAttributes.Concat(phoneCallAttributes).ToArray());
    }

    /// <summary>
    ///     Tests the CTI Internet connection.
    /// </summary>
    /// <returns></returns>
    public static bool IsInternetReachable()
    {
        try
        {
            using (var webClient = new WebClient())
            {
                using (var stream = webClient.OpenRead("http://google.com/generate_204"))
                {
                    return true;
                }
            }
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    ///     Loads the user interface.
    /// </summary>
    [MethodName("LoadUserInterface")]
    private void LoadUserInterface()
    {
        string text = default; string path = default;
        Assembly assembly = default;


        IDebugger member = null;
        if (Debugger.DebuggingIsActive)
        {
            member = Debugger.UserDebugger.StartMemberDebugging(nameof(LoadUserInterface), null);
        }

        try
        {
            path = Path.Combine(UIController.Instance.ApplicationPath, "ALVORIA.UIAutomation.Notification.dll");

            if (Debugger.DebuggingIsActive)
            {
                member?.Information("Access Path: " + path);
            }

            // The file is checked before LoadFile so a missing DLL gets its own message showing
            // the full path that was searched.
            if (!File.Exists(path))
            {
                if (Debugger.DebuggingIsActive
                    && member != null)
                {
                    member.Error("NotificationUiInterface.dll wasn't found! Exit Application!");
                }

                MessageBox.Show("External user interface 'ALVORIA.UIAutomation.Notification.dll' can not be found at:" + path + " " + Environment.NewLine + "Application must be restarted.",
                    "Failure initializing User Interface");
                // Shutdown does not end the current method, so each shutdown is followed by a
                // return to stop the remaining steps.
                Application.Current.Shutdown(-1);
                return;
            }

            if (Debugger.DebuggingIsActive
                && member != null)
            {
                member.Information("Loading 'ALVORIA.UIAutomation.Notification.dll' from file ...");
            }

            assembly = null;
            try
            {
                // LoadFile loads the assembly from this exact path.
                assembly = Assembly.LoadFile(path);
            }
            catch (Exception ex)
            {
                if (Debugger.DebuggingIsActive
                    && member != null)
                {
                    member.Error("Can not access 'ALVORIA.UIAutomation.Notification.dll'. Exit Application!", ex);
                }

                text = "External user interface 'ALVORIA.UIAutomation.Notification.dll' can not be loaded: " + path + " " + Environment.NewLine + "Application must be restarted.";
                text = text + Environment.NewLine + "Error details:";
                text = text + Environment.NewLine + Environment.NewLine + ex.Message;
                // The inner exception message is added because load failures often hold their real
                // cause there.
                if (ex.InnerException != null)
                {
                    text = text + Environment.NewLine + Environment.NewLine + ex.InnerException.Message;
                }

                MessageBox.Show(text, "Failure initializing User Interface");
                Application.Current.Shutdown(-1);
                return;
            }

            if (assembly != null)
            {
                if (Debugger.DebuggingIsActive
                    && member != null)
                {
                    member.Information("Search type 'ALVORIA.UIAutomation.CTIUserInterface' in loaded assembly ...");
                }

                var type = assembly.GetType("ALVORIA.UIAutomation.CTIUserInterface");
                if (type != null)
                {
                    try
                    {
                        if (Debugger.DebuggingIsActive
                            && member != null)
                        {
                            member.Information("Instanciate user interface ...");
                        }

                        var userInterface = Activator.CreateInstance(type);
                        if (Debugger.DebuggingIsActive
                            && member != null)
                        {
                            member.Information("Searching initialization method 'Initialize' ...");
                        }

                        // Only a public instance method named Initialize is looked up, and it is
                        // called with no arguments.
                        var method = type.GetMethod("Initialize", BindingFlags.Instance | BindingFlags.Public);
                        if (method != null)
                        {
                            if (Debugger.DebuggingIsActive
                                && member != null)
                            {
                                member.Information(
                                    "Initialization method found! Invoking notification user interface initialization ...");
                            }

                            method.Invoke(userInterface, null);
                        }
                        else
                        {
                            if (Debugger.DebuggingIsActive
                                && member != null)
                            {
                                member.Error(
                                    "Can not find user interface initialization method 'Initialize' to initialize external user interface.");
                            }

                            MessageBox.Show(
                                "Can not find user interface initialization method 'Initialize' to initialize external user interface." +
                                Environment.NewLine +
                                "Application must be restarted.", "Failure initializing User Interface");
                            Application.Current.Shutdown(-1);
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions thrown inside the constructor or Initialize reach here
                        // wrapped by reflection, so the message box shows the inner message; a
                        // failure with no inner exception shuts down without a message box.
                        if (ex != null && ex.InnerException != null)
                        {
                            MessageBox.Show("Initialization of external user interface failed: " + ex.InnerException.Message, "Failure initializing User Interface");
                        }

                        if (Debugger.DebuggingIsActive
                            && member != null)
                        {
                            member.Error("Can not initialize user interface! Exit Application!", ex);
                        }

                        Application.Current.Shutdown(-2);
                    }

                    // Initialize is expected to fill in
                    // ViewModelLocator.MainStatic.UserInterfaceCommunication; without it the later
                    // error reporting in the constructor has nothing to go through, so the
                    // application exits.
                    if (ViewModelLocator.MainStatic.UserInterfaceCommunication == null)
                    {
                        MessageBox.Show("Initialization of User Interface failed!" + Environment.NewLine +
                                        "Application must be restarted.",
                            "Failure initializing User Interface");
                        Application.Current.Shutdown(-3);
                        return;
                    }
                }
                else
                {
                    if (Debugger.DebuggingIsActive
                        && member != null)
                    {
                        member.Error("Type 'ALVORIA.UIAutomation.CTIUserInterface' can not be found in assembly!");
                        member.Information("Found the following types in the assembly: ");
                        try
                        {
                            // Lists the types that were found to help find a wrong type name;
                            // GetTypes can throw when some types cannot be loaded, and that is
                            // ignored here.
                            foreach (var assemblyType in assembly.GetTypes())
                            {
                                member.Information("Type=" + assemblyType.FullName);
                            }
                        }
                        catch
                        {
                        }

                        member.Information("");
                    }

                    MessageBox.Show(
                        "Invalid external user interface! Type 'ALVORIA.UIAutomation.CTIUserInterface' can not be found in assembly!" +
                        Environment.NewLine + "Application must be restarted.", "Failure initializing User Interface");
                    Application.Current.Shutdown(-4);
                    return;
                }
            }

            if (Debugger.DebuggingIsActive && member != null)
            {
                member.Information("Loaded assembly is empty! Exit Application!");
            }
        }
        catch (Exception ex)
        {
            if (Debugger.DebuggingIsActive
                && member != null)
            {
                member.Error(ex);
                for (var innerEx = ex.InnerException; innerEx != null; innerEx = innerEx.InnerException)
                {
                    member.InnerError(innerEx);
                }

                member.LastException = ex;
            }

            // Rethrowing with "throw ex" resets the stack trace.
            if (Debugger.ThrowOnException)
            {
                throw ex;
            }

            if (Debugger.DebuggingIsActive
                && member != null)
            {
                member.Information("-");
            }
        }
        finally
        {
            if (Debugger.DebuggingIsActive
                && member != null)
            {
                member.StopMemberDebugging();
            }
        }
    }

    /// <summary>
    ///     Checks the user profile.
    /// </summary>
    private void CheckUserProfile()
    {
        var appDataPath = default(string);
        var userProfileDirectory = RegistryController.Instance.ReadRegistryKey("UserProfileDirectory");
        if (string.IsNullOrEmpty(userProfileDirectory) || userProfileDirectory.ToLower() == "false")
        {
            RegistryController.Instance.WriteCurrentUserKey("UserProfileDirectory", "True");
            var value = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\User Shell Folders").GetValue("AppData", string.Empty).ToString();
            if (string.IsNullOrEmpty(value))
            {
                var registryKey =
                    Registry.CurrentUser.OpenSubKey(
                        "Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\User Shell Folders", true);
                // The path is built from %USERPROFILE%, the installation path and UserData.
                // Replace is case-sensitive, so the uppercase %USERPROFILE% is not changed; only a
                // literal "Users" in the installation path is replaced. An installation path of
                // "Product" therefore stays "%USERPROFILE%\Product\UserData".
                var userDataPath = "%USERPROFILE%\\" +
                            DPRegistryController.ApplicationInstallationPath + "\\UserData";

                appDataPath = userDataPath.Replace("Users", "Documents and Settings");
                ManagedConnection.Instance.DebugMsg(
                    "User profile directory is empty: set user profile directory to '" + appDataPath + "'");
                registryKey.SetValue("AppData", appDataPath);
            }
        }
    }

    /// <summary>
    ///     check if country code was selected
    /// </summary>
    /// <exception cref="CustomException"></exception>
    private void CheckCountryCode()
    {
        if (RegistryController.Instance.CountryCode == null)
        {
            throw new CustomException(9841125, "Search country codes can not be searched! Country code missing!");
        }
    }

    /// <summary>
    ///     Loads the plugins to registry.
    /// </summary>
    /// <returns></returns>
    private static bool LoadPluginsToRegistry()
    {
        ILinePlugin pluginLine = default;
        bool foundActiveVoip = false;
        try
        {
            UIController.Instance.DebugMsgForce("LoadPluginsToRegistry ...");
            // A new PluginDataManager is made on each call and stored on UIController before
            // RegisterAllPlugins, because registration receives it as a parameter.
            UIController.Instance.LinkedPluginDataManager = new PluginDataManager(UIController.Instance.BalloonCommunicator);

            UIController.Instance.DebugMsgForce("RegisterAllPlugins ...");
            // Subscribed before registration so notifications raised while the plugins register
            // are already passed on to OnPluginNotify.
            UIController.Instance.PluginManager.OnUserNotify += UIController.Instance.OnPluginNotify;
            UIController.Instance.PluginManager.RegisterAllPlugins(UIController.Instance.LinkedPluginDataManager,
                RegistryController.Instance.AreaCode);

            // Plugin events are registered after RegisterAllPlugins so the data manager hooks the
            // plugins that were just registered; chat events follow.
            UIController.Instance.LinkedPluginDataManager.RegisterPluginEvents();

            UIController.Instance.LinkedPluginDataManager.RegisterChatPluginEvent();
            if (UIController.Instance.PluginManager.AreChatsEnabled)
            {
                ViewModelLocator.MainStatic.AreChatsEnabled = true;
            }

            UIController.Instance.DebugMsgForce("LoadPluginsToRegistry: SET DEFAULT PLUGINLINE ...");
            // The first registered plugin becomes the default only when none is set yet and at
            // least one plugin is registered, so an existing default is kept.
            if (UIController.Instance.PluginManager.DefaultPlugin == null
                && UIController.Instance.PluginManager.RegisteredPlugins != null
                && UIController.Instance.PluginManager.RegisteredPlugins.Count > 0)
            {
                UIController.Instance.PluginManager.DefaultPlugin =
                    UIController.Instance.PluginManager.RegisteredPlugins[0];
            }

            UIController.Instance.DebugMsgForce("LoadPluginsToRegistry: DONE!");

            using (var enumerator = UIController.Instance.PluginManager.RegisteredPlugins.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    var pluginInterface = enumerator.Current;

                    pluginLine = pluginInterface;
                    if (pluginLine != null)
                    {
                        // Plugins that are not ready are skipped; one ready plugin is enough to
                        // set the result to true, and the loop still goes through the rest.
                        if (!pluginLine.PluginReady)
                        {
                            continue;
                        }

                        foundActiveVoip = true;
                    }
                }
            }

            UIController.Instance.DebugMsgForce("REGISTER PLUGIN HAS BEEN FINISHED!");
        }
        catch (Exception e)
        {
            UIController.Instance.DebugMsgForce("ERROR LOADING PLUGINS: REGISTER CALL EVENT METHODS" + e.Message);
            UIController.Instance.DebugMsgForce("OCCURRED AT: " + e.StackTrace);
            var ex = new Exception("Error initializing VoIP login", e);
            ViewModelLocator.MainStatic.ShowException(ex);
        }

        return foundActiveVoip;
    }
    #endregion
}
