/*
 * Turns registry values into telephony actions. PerformDial watches a registry key for a dial
 * request, clears it, and parses its query string into a record id, an entity type code and an
 * autocall number. It resolves the type code to an entity name through the CRM metadata, then
 * loads the record with DialOut and hands it to the call balloon. PerformIncoming watches the same
 * key for an incoming command of semicolon-separated fields. It replays that command as a sequence
 * of call state and call info events on a line plugin. Both classes queue their registry
 * notifications onto the WPF application dispatcher, so parsing and UI work run there.
 */
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.DPController;
using ALVORIA.CrmDataProvider.Helper;
using ALVORIA.CrmDataProvider.MetaData;
using ALVORIA.CrmDataProvider.PerfectCoding;
using System;
using System.Threading;
using System.Web;
using System.Windows;
using NorreVio.Controller;
using NorreVio.DAL;
using NorreVio.Models;

namespace NorreVio.Classes
{
    public partial class PerformDial
    {
        /// <summary>
        /// Created and assigned only in StartDialRequestWatch, and kept as a field so the monitor
        /// and its subscription outlive that method.
        /// </summary>
        RegistryMonitor Monitor;

        /// <summary>
        /// The handler is attached and the request value is cleared before Start, so a request left
        /// over from an earlier session is discarded rather than dialed.
        /// </summary>
        internal void StartDialRequestWatch()
        {
            UIController.Instance.DebugMsgForce("[@D@l] Starting dial monitor");
            // The registry value name comes from the enum member's ToString, so renaming the
            // CallOut member also renames the value that is read and written.
            RegistryController.eRegKeys eRegKey = RegistryController.eRegKeys.CallOut;

            // The watched path is SubKeyPath prefixed to the same relative path that the read and
            // write calls below use for the CallOut value.
            Monitor = new RegistryMonitor(RegistryController.Instance.SubKeyPath +
                DPRegistryController.ApplicationRegistryRootAppDataLow +
                DPRegistryController.AdToolsSubKeyPath);
            Monitor.RegistryChanged += new RegistryMonitor.RegistryEventHandler(_eventHandler_OnDialOut);

            // This write happens while the monitor is not yet started, so clearing the stale value
            // does not itself trigger a dial pass.
            RegistryController.Instance.WriteCurrentUserSubKey(eRegKey.ToString(), string.Empty,
                DPRegistryController.ApplicationRegistryRootAppDataLow +
                DPRegistryController.AdToolsSubKeyPath);

            // From here on, every change under the watched key raises _eventHandler_OnDialOut, not
            // only changes to the CallOut value.
            Monitor.Start();
            UIController.Instance.DebugMsgForce("[@D@l] Dial monitor started");
        }



        /// <summary>
        /// BeginInvoke queues the work and returns at once, so this handler never waits for the
        /// dial to finish; OnDialOut then runs on the thread of Application.Current's dispatcher.
        /// </summary>
        private void _eventHandler_OnDialOut(RegistryMonitor sender)
        {
            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(delegate
            {
                if (UIController.Instance.DebugMode)
                {
                    UIController.Instance.DebugMsg("Registry change detected, dispatching handler.");
                }
                OnDialOut();
            }));
        }

        /// <summary>
        /// Runs on the dispatcher for each change notification and dials only when the CallOut
        /// value holds text, so notifications about other values are harmless no-ops.
        /// </summary>
        private void OnDialOut()
        {
            RegistryController.eRegKeys eRegKey = RegistryController.eRegKeys.CallOut;

            if (UIController.Instance.DebugMode)
            {
                UIController.Instance.DebugMsg("*START DIALOUT PROGRESS*");
            }

            // The value is the raw, still encoded request string that PerformDialOut parses.
            string dialRequest = RegistryController.Instance.ReadRegistryKey(eRegKey.ToString(),
                DPRegistryController.ApplicationRegistryRootAppDataLow + DPRegistryController.AdToolsSubKeyPath);
            // A null or empty value means there is no pending request, for example after this
            // method has already cleared it.
            if (!string.IsNullOrEmpty(dialRequest))
            {
                // The value is cleared before dialing. If this write raises another notification,
                // that pass reads an empty value and stops, so one request dials at most once even
                // if PerformDialOut fails.
                RegistryController.Instance.WriteCurrentUserSubKey(eRegKey.ToString(), string.Empty,
                    DPRegistryController.ApplicationRegistryRootAppDataLow + DPRegistryController.AdToolsSubKeyPath);

                PerformDialOut(dialRequest);
            }
        }

        /// <summary>
        /// A loaded record goes to the call balloon, which dials the request's autocall number at
        /// once or lets the user pick one of the record's numbers. Without a record, DialOut dials
        /// the autocall number itself right after this event.
        /// </summary>
        private void DialOut_OnDataLoaded(object sender, EventArgs e)
        {
            // The sender must be a DialOut; a different sender makes the cast throw.
            CallModelCrmData loaded = ((DialOut)sender).CallModelCrmData;
            if (UIController.Instance.DebugMode)
            {
                UIController.Instance.DebugMsg("Dial-out record loaded: " + (loaded.CallDataOut != null));
            }
            // A null CallDataOut leaves the call to DialOut's own autocall handling, and nothing
            // is shown here.
            if (loaded.CallDataOut == null)
            {
                return;
            }

            // A fresh call model is built from the loaded entity and its search definition, not
            // reused from the DialOut.
            CallModelCrmData record = EntityHelper.SetEntityToCallModelCrmData(loaded.CallDataOut, loaded.SearchDef);
            // A number carried by the request overrides the record's numbers and is flagged as
            // preselected, so the balloon dials it rather than asking the user to pick one.
            if (!string.IsNullOrEmpty(loaded.PhoneNumber))
            {
                record.PhoneNumber = loaded.PhoneNumber;
                record.HasPreselectedPhoneNumber = true;
            }
            // The balloon is shown before the call starts, so StartCrmEntityCall works on a
            // visible balloon.
            UIController.Instance.BalloonCommunicator.Show(null);
            UIController.Instance.BalloonCommunicator.StartCrmEntityCall(record);
        }

        /// <summary>
        /// Parses the dial request, resolves its type, stores the call-out context on UIController
        /// and starts loading the record. Every failure ends in the outer catch, which logs it and
        /// swallows it, so the caller never sees an exception and the request, already cleared, is
        /// dropped.
        /// </summary>
        [MethodName("PerformDialOut")]
        private void PerformDialOut(string url)
        {
            // The debugger stays null unless debugging is active, which is why every log call
            // below checks both conditions.
            IDebugger debugger = null;
            if (Debugger.DebuggingIsActive)
            {
                debugger = Debugger.UserDebugger.StartMemberDebugging("PerformDialOut", null);
            }

            try
            {

                if (Debugger.DebuggingIsActive)
                {
                    if (debugger != null)
                    {
                        debugger.Information("Entering PerformDialOut (former OnDialOut): With parameter: " + url);
                    }
                }

                // The untouched input is kept for the error messages, because url is overwritten
                // with the record id further down.
                string originalUrl = url;

                string id = null;
                string typeCode = null;
                // Starts as an empty string rather than null, so Load receives "" when the request
                // carries no autocall parameter.
                string autoCall = string.Empty;
                string appId = null;

                // TrimEnd removes every trailing semicolon, not just one, before the decoding
                // starts.
                string doubleEncodedInput = url.TrimEnd(';');

                #region Decode twice.
                // Decode once.
                url = HttpUtility.HtmlDecode(doubleEncodedInput);

                string query = null;
                string appcode = string.Empty;
                string typeName = null;

                try
                {
                    if (Debugger.DebuggingIsActive)
                    {
                        if (debugger != null)
                        {
                            debugger.Information("After 1st html decode: " + url);
                        }
                    }

                    // The longer "&amp;" patterns are removed before the bare "amp;" on the next
                    // lines. Removing "amp;" first would break them so they no longer match.
                    url = url.Replace("&amp;quot", "");
                    url = url.Replace("&amp;apos;", "");
                    url = url.Replace("amp;", "");
                    url = url.Replace("&amp;apos", "");
                    url = url.Replace("&amp;timed=true", "");
                    url = url.Replace("&amp;timed=false", "");
                    // These percent-encoded fragments are deleted outright, not decoded, so any
                    // character they stand for disappears from the parameter values.
                    url = url.Replace("%2520", "");
                    url = url.Replace("%253A", "");
                    url = url.Replace("%257B", "");
                    url = url.Replace("%257D", "");
                    url = url.Replace("%7b", "");

                    if (Debugger.DebuggingIsActive)
                    {
                        if (debugger != null)
                        {
                            debugger.Information("After 2nd html decode: " + url);
                        }
                    }

                    // Empty segments from doubled or trailing ampersands are dropped. Pairs
                    // without a known key are ignored, and a repeated key keeps its last value.
                    string[] parms = url.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);

                    foreach (string nvPair in parms)
                    {
                        // Keys match case-insensitively, but the value is taken from the
                        // lowercased pair, so every parsed value, including id and autocall, ends
                        // up in lowercase.
                        string lower = nvPair.ToLower();

                        // The keys are tested by prefix. For "id=abc&otc=2&autocall=555", id
                        // becomes "abc", typeCode "2" and autoCall "555". "appid=" does not start
                        // with "id=", so it falls through to its own branch.
                        if (lower.StartsWith("id="))
                        {
                            id = lower.Substring("id=".Length);
                        }
                        else if (lower.StartsWith("oth="))
                        {
                            query = lower.Substring("oth=".Length);
                        }
                        else if (lower.StartsWith("otc="))
                        {
                            typeCode = lower.Substring("otc=".Length);
                        }
                        else if (lower.StartsWith("autocall="))
                        {
                            autoCall = lower.Substring("autocall=".Length);
                        }
                        else if (lower.StartsWith("appcode="))
                        {
                            appcode = lower.Substring("appcode=".Length);
                        }
                        else if (lower.StartsWith("appid="))
                        {
                            appId = lower.Substring("appid=".Length);
                        }

                    }

                    // From here on url holds the record id, which is null when no id pair was
                    // present; later log lines and CallOutName use it as the id.
                    url = id;


                    #endregion Decode twice.


                    #region Auto.call mode suppression
                    // Suppress AutoCall assistance mode for a specific customization.
                    UIController.Instance.SuppressNumberMode = false;
                    // The flag is reset to false on every request, so suppression applies only to
                    // a request with this app code, and only while the customization flag is set.
                    // The comparison works because appcode was lowercased.
                    if (!string.IsNullOrEmpty(appcode))
                    {
                        if ((appcode == "custom_9901") && (UIController.Instance.IsBelsarioAndAssociateCustomization))
                        {
                            UIController.Instance.SuppressNumberMode = true;
                        }
                    }
                    #endregion


                    // The otc value is preferred. When it is missing or empty, the oth value is
                    // used, so "oth=2" alone still yields type code 2.
                    if (string.IsNullOrEmpty(typeCode))
                    {
                        typeCode = query;
                    }


                    // Both otc and oth were absent. Throwing here sends control to the inner catch
                    // and then to the outer one, where it is logged and swallowed.
                    if (typeCode == null)
                    {
                        string message = "Please check the button code TAPI integration rule in the CRM application." + Environment.NewLine +
                "The code must comply to the following syntax:" + Environment.NewLine +
                "javascript:;Mscrm.TAPIHelper.dialOut(\'{\"id\":\"{phone field value}\",\"oth\":\"{type code}\"}\')\r\n" +
                "For more information, contact your Administrator.\r\n" + originalUrl;

                        if (Debugger.DebuggingIsActive)
                        {
                            if (debugger != null)
                            {
                                debugger.Error("ERROR: Malformed URL -> invalid parameter value in 'oth'.");
                                debugger.Error(message);
                            }
                        }

                        throw new ArgumentNullException("oth", message);
                    }


                    string invalidTypeCodeMessage;

                    int objOTH = 0;

                    // A type code that is present but not numeric is reported to the user through
                    // the default plugin, and the method returns quietly without throwing or
                    // dialing.
                    if (!int.TryParse(typeCode, out objOTH))
                    {
                        if (Debugger.DebuggingIsActive)
                        {
                            if (debugger != null)
                            {
                                debugger.Error("ERROR: The 'oth' parameter cannot be converted to numeric value: " + typeCode);
                            }
                        }

                        invalidTypeCodeMessage = "Please check the button code TAPI integration rule in the CRM application." + Environment.NewLine +
                "The code must comply to the following syntax:\r\n" +
                "javascript:;Mscrm.TAPIHelper.dialOut(\'{\"id\":\"{phone field value}\",\"oth\":\"{type code}\"}\')\r\n" +
                "For more information, contact your Administrator.\r\n";

                        UIController.Instance.OnPluginNotify(UIController.Instance.PluginManager.DefaultPlugin, invalidTypeCodeMessage, true);
                        return;
                    }

                    if (typeCode != null)
                    {
                        // The numeric type code is mapped to an entity name through the CRM
                        // metadata of the managed connection; an unknown code yields null.
                        typeName = MetaDataManager.Instance.GetMetaData(UIController.Instance.ManagedConnection, false, false, null).GetEntityNameByTypeCode(int.Parse(typeCode));

                    }



                    // An unknown type code aborts the dial through the same throw, catch and
                    // swallow path as a missing one.
                    if (typeName == null)
                    {
                        string message = "Please check the button code TAPI integration rule in the CRM application." + Environment.NewLine +
                "The code must comply to the following syntax:" + Environment.NewLine +
                "javascript:;Mscrm.TAPIHelper.dialOut(\'{\"id\":\"{phone field value}\",\"oth\":\"{type code}\"}\')\r\n" +
                "For more information, contact your Administrator.\r\n" + originalUrl;

                        if (Debugger.DebuggingIsActive)
                        {
                            if (debugger != null)
                            {
                                debugger.Error("ERROR: Type code not recognized.");

                                debugger.Error(message);
                            }
                        }

                        throw new ArgumentNullException("type", message);
                    }
                    else
                    {
                        if (Debugger.DebuggingIsActive)
                        {
                            if (debugger != null)
                            {
                                debugger.Information("Type code " + url + " corresponds to type name: " +
                                    (typeName == null ? "abort" : typeName));
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // The inner catch only logs the conversion failure and rethrows, so the outer
                    // catch still decides the outcome.
                    if (Debugger.DebuggingIsActive)
                    {
                        if (debugger != null)
                        {
                            debugger.Error("Exception thrown while converting type code to type name: " + e.Message, e);
                        }
                    }

                    throw e;


                }


                #region store selected typecode?
                // Only a resolved typeName reaches this point, because every null case threw
                // earlier. Both the current and the original call-out fields receive the same type
                // and id, and appId may be null.
                if (typeName != null)
                {
                    UIController.Instance.CallOutType = typeName;
                    UIController.Instance.CallOutName = url;

                    UIController.Instance.CallOutOriginalType = typeName;
                    UIController.Instance.CallOutOriginalName = url;

                    UIController.Instance.CallOutAppID = appId;
                }
                #endregion

                // Loading is asynchronous from this method's view: DialOut_OnDataLoaded receives
                // the result once DialOut raises OnDataLoaded.
                DialOut dialOut = new DialOut();
                // The handler is stored on the DialOut as well as subscribed, so the same delegate
                // instance is available there for later use.
                dialOut._OnDataLoaded = new EventHandler(DialOut_OnDataLoaded);
                dialOut.OnDataLoaded += dialOut._OnDataLoaded;
                if (Debugger.DebuggingIsActive)
                {
                    if (debugger != null)
                    {
                        debugger.Information("Loading the CRM popup window billdesk.aspx with ID: " + url + ", of type: " + typeName + ", and autoCall=" + autoCall);
                    }
                }
                // Guid.Parse throws when the id is null or not a GUID, for example "abc". The
                // outer catch logs and swallows that like the other failures, so no record is
                // loaded.
                dialOut.Load(Guid.Parse(url), typeName, autoCall);

                if (Debugger.DebuggingIsActive)
                {
                    if (debugger != null)
                    {
                        debugger.Information("Load call complete. Exiting OnDialOut.");
                    }
                }


            }
            catch (Exception exc)
            {

                // The top-level exception and then each nested InnerException are logged in order,
                // and the top one is kept as LastException for later inspection.
                if (Debugger.DebuggingIsActive)
                {
                    if (debugger != null)
                    {

                            debugger.Error(exc);
                            Exception innerEx = exc.InnerException;
                            while (innerEx != null)
                            {
                                debugger.InnerError(innerEx);
                                innerEx = innerEx.InnerException;
                            }

                            debugger.LastException = exc;

                    }
                }


                if (Debugger.DebuggingIsActive)
                {
                    if (debugger != null)
                    {
                        debugger.Information("Aborting the dialing-out process.");
                    }
                }
            }
            finally
            {
                // The member debugging session opened at the top is closed on every path,
                // including the early return for a non-numeric type code.
                if (Debugger.DebuggingIsActive)
                {
                    if (debugger != null)
                    {
                        debugger.StopMemberDebugging();
                    }
                }
            }
        }



    }

    /// <summary>
    /// Watches the registry for incoming-call commands and turns each one into line plugin events;
    /// it holds no state apart from the monitor.
    /// </summary>
    public class PerformIncoming
    {

        /// <summary>
        /// Created and assigned only in StartIncomingWatch, and kept as a field so the monitor
        /// outlives that method.
        /// </summary>
        RegistryMonitor Monitor;

        /// <summary>
        /// Makes sure a key exists to be watched, then subscribes, clears any pending command and
        /// starts the monitor, in that order.
        /// </summary>
        internal void StartIncomingWatch()
        {
            UIController.Instance.DebugMsgForce("[@I@] Starting incoming monitor");
            RegistryController.eRegKeys eRegKey = RegistryController.eRegKeys.incoming;

            // This is the current location of the key. The legacy sub key path is only used when
            // this one cannot be opened.
            var appDataLowPath = DPRegistryController.ApplicationRegistryRootAppDataLow + DPRegistryController.AdToolsSubKeyPath;
            //check if key exists
            Microsoft.Win32.RegistryKey key = null;
            // The key is opened read-only, only to test that it exists.
            key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(appDataLowPath, false);
            if (key == null)
            {
                //now try legacy path...
                key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(DPRegistryController.ApplicationRegistryRootAppDataLow, true);
                if (key != null)
                {
                    //create subkey...fresh install
                    key = key.CreateSubKey(DPRegistryController.AdToolsLegacySubKeyPath);
                }
            }

            #region Monitor and clear key, if at previous login some incomings were pending.
            // The monitor is started whether or not a key was found or created above.
            Monitor = new RegistryMonitor(RegistryController.Instance.SubKeyPath +
                DPRegistryController.ApplicationRegistryRootAppDataLow +
                DPRegistryController.AdToolsSubKeyPath);
            Monitor.RegistryChanged += opeInIncoming;

            // A command still pending from the previous login is discarded before monitoring
            // starts, so it is never replayed as a call.
            RegistryController.Instance.WriteCurrentUserSubKey(eRegKey.ToString(), string.Empty,
                DPRegistryController.ApplicationRegistryRootAppDataLow + DPRegistryController.AdToolsSubKeyPath);
            Monitor.Start();
            #endregion
            UIController.Instance.DebugMsgForce("[@I@] Incoming monitor started");
        }

        /// <summary>
        /// Queues OnIncoming onto the dispatcher with BeginInvoke and returns without waiting, like
        /// the dial-out handler.
        /// </summary>
        private void opeInIncoming(RegistryMonitor sender)
        {
            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(delegate
            {
                if (UIController.Instance.DebugMode)
                {
                    UIController.Instance.DebugMsg("Registry change detected, dispatching handler.");
                }
                OnIncoming();
            }));
        }



        /// <summary>
        /// Performs an incoming call.
        /// </summary>
        private void OnIncoming()
        {
            // A pass reads the incoming value, clears it and, if it held a command, parses the
            // command and replays it on the line plugin. An empty value ends the pass after a log
            // line.
            UIController.Instance.DebugMsgForce("[@I@] OnIncoming called...");

            RegistryController.eRegKeys eRegKey = RegistryController.eRegKeys.incoming;


            // The value is read and cleared under the legacy sub key path, which differs from the
            // path the monitor watches.
            string appDataLowPath = DPRegistryController.ApplicationRegistryRootAppDataLow + DPRegistryController.AdToolsLegacySubKeyPath;

            // The command format is "code;number;name parts…", with the name optional.
            string incomingCommand = RegistryController.Instance.ReadRegistryKey(eRegKey.ToString(),
                appDataLowPath);

            UIController.Instance.DebugMsgForce("[@I@] str1 == " + incomingCommand);

            if (!string.IsNullOrEmpty(incomingCommand))
            {

                // The command is cleared before the plugin lookup, so it is consumed even when no
                // plugin is found below.
                RegistryController.Instance.WriteCurrentUserSubKey(eRegKey.ToString(), string.Empty,
                    appDataLowPath);


                // The plugin is looked up by its fixed name. Without it the command is dropped
                // after being cleared.
                ALVORIA.PluginInterfaces.Interfaces.ILinePlugin soft = UIController.Instance.PluginManager.GetPlugin("Axtel");
                if (soft == null)
                {
                    UIController.Instance.DebugMsgForce("[@I@] Soft pointer error.");
                    return;
                }


                #region Parse command, raise callbacks, callback targets are GenesysMovements
                // For "ri;tel:12345;Front;Desk" the parts are "ri", "tel:12345", "Front" and
                // "Desk".
                string[] commandParts = incomingCommand.Split(';');

                string phoneNumber = "Unknown";
                string contactName = string.Empty;

                // When only a code is present, the number stays "Unknown" and the contact name
                // stays empty.
                if (commandParts.Length > 1)
                {
                    phoneNumber = commandParts[1];

                    // The "tel:" prefix match is case-sensitive, so "TEL:12345" is passed on
                    // unchanged; "tel:12345" becomes "12345".
                    if (phoneNumber.StartsWith("tel:"))
                    {
                        phoneNumber = phoneNumber.Remove(0, 4);
                    }
                }
                // Every part after the number is joined with a space, so a name split by
                // semicolons comes back as one string; the example gives "Front Desk ".
                if (commandParts.Length > 2)
                {
                    for (int i = 2; i < commandParts.Length; i++)
                    {
                        contactName += commandParts[i] + " ";
                    }
                }

                // Only the single separator added after the last part is removed, so "Front Desk "
                // becomes "Front Desk".
                if (contactName.EndsWith(" "))
                {
                    contactName = contactName.Remove(contactName.Length - 1);
                }



                // The first part always exists, because Split returns at least one element and the
                // command is non-empty here.
                string command = commandParts[0];


                #region Debug strings
                UIController.Instance.DebugMsgForce("[@I@] Command = " + command);
                UIController.Instance.DebugMsgForce("[@I@] phoneNumber = " + phoneNumber);
                UIController.Instance.DebugMsgForce("[@I@] contactName = " + contactName);
                #endregion






                #region callback target actual code.

                // The match is exact and case-sensitive, so "RI" hits the default case and does
                // nothing. The number and name go in the first two RaiseCallInfoEvent arguments
                // next to ring or release events, and in the last two next to connected events.
                switch (command)
                {
                    // This code drops the call on the plugin and raises no events here.
                    case GenesysMovements.He:
                        soft.DropCall();
                        break;
                    // A ring event followed by the call info, with the number and name in the
                    // first two arguments.
                    case GenesysMovements.Ri:
                        UIController.Instance.DebugMsgForce("[@I@] string is ri, raising OnRing ILinePluginEvents...");
                        soft.RaiseCallEvent(ALVORIA.PluginInterfaces.Interfaces.LineCallState.OnRing);
                        soft.RaiseCallInfoEvent(phoneNumber, contactName, null, null);
                        break;
                    case GenesysMovements.Su:
                        UIController.Instance.DebugMsgForce("[@I@] string is su...");
                        soft.RaiseCallEvent(ALVORIA.PluginInterfaces.Interfaces.LineCallState.OnConnected);
                        soft.RaiseCallInfoEvent(null, null, phoneNumber, contactName);
                        break;
                    // A full sequence in one command: connected, call info, release, then idle.
                    case GenesysMovements.Ho:
                        UIController.Instance.DebugMsgForce("[@I@] string is ho...");
                        soft.RaiseCallEvent(ALVORIA.PluginInterfaces.Interfaces.LineCallState.OnConnected);
                        soft.RaiseCallInfoEvent(null, null, phoneNumber, contactName);
                        soft.RaiseCallEvent(ALVORIA.PluginInterfaces.Interfaces.LineCallState.OnRelease);
                        soft.RaiseCallEvent(ALVORIA.PluginInterfaces.Interfaces.LineCallState.OnIdle);
                        break;
                    case GenesysMovements.Re:
                        UIController.Instance.DebugMsgForce("[@I@] string is re...");
                        soft.RaiseCallEvent(ALVORIA.PluginInterfaces.Interfaces.LineCallState.OnRelease);
                        soft.RaiseCallInfoEvent(phoneNumber, contactName, null, null);
                        break;
                    case GenesysMovements.Pr:
                        UIController.Instance.DebugMsgForce("[@I@] string is pr...");
                        soft.RaiseCallEvent(ALVORIA.PluginInterfaces.Interfaces.LineCallState.OnConnected);
                        soft.RaiseCallInfoEvent(null, null, phoneNumber, contactName);
                        soft.RaiseCallEvent(ALVORIA.PluginInterfaces.Interfaces.LineCallState.OnRelease);
                        break;
                    // The sequence depends on IsCallingOut. When not calling out it plays ring,
                    // info, release and idle; when calling out it plays connected, info, release
                    // and idle.
                    case GenesysMovements.Nt:
                        UIController.Instance.DebugMsgForce("[@I@] string is Nt...");
                        if (soft.IsCallingOut == false)
                        {
                            soft.RaiseCallEvent(ALVORIA.PluginInterfaces.Interfaces.LineCallState.OnRing);
                            soft.RaiseCallInfoEvent(phoneNumber, contactName, null, null);
                            soft.RaiseCallEvent(ALVORIA.PluginInterfaces.Interfaces.LineCallState.OnRelease);
                            soft.RaiseCallEvent(ALVORIA.PluginInterfaces.Interfaces.LineCallState.OnIdle);
                        }
                        else
                        {
                            soft.RaiseCallEvent(ALVORIA.PluginInterfaces.Interfaces.LineCallState.OnConnected);
                            soft.RaiseCallInfoEvent(null, null, phoneNumber, contactName);
                            soft.RaiseCallEvent(ALVORIA.PluginInterfaces.Interfaces.LineCallState.OnRelease);
                            soft.RaiseCallEvent(ALVORIA.PluginInterfaces.Interfaces.LineCallState.OnIdle);
                        }
                        break;
                    // Like Nt, but it ends at release without the final idle event.
                    case GenesysMovements.Sn:
                        UIController.Instance.DebugMsgForce("[@I@] string is sn...");
                        if (soft.IsCallingOut == false)
                        {
                            soft.RaiseCallEvent(ALVORIA.PluginInterfaces.Interfaces.LineCallState.OnRing);
                            soft.RaiseCallInfoEvent(phoneNumber, contactName, null, null);
                            soft.RaiseCallEvent(ALVORIA.PluginInterfaces.Interfaces.LineCallState.OnRelease);
                        }
                        else
                        {
                            soft.RaiseCallEvent(ALVORIA.PluginInterfaces.Interfaces.LineCallState.OnConnected);
                            soft.RaiseCallInfoEvent(null, null, phoneNumber, contactName);
                            soft.RaiseCallEvent(ALVORIA.PluginInterfaces.Interfaces.LineCallState.OnRelease);
                        }
                        break;
                    // Ring and call info followed straight by idle, with no connected or release
                    // event.
                    case GenesysMovements.Nh:
                        UIController.Instance.DebugMsgForce("[@I@] string is nh...");
                        soft.RaiseCallEvent(ALVORIA.PluginInterfaces.Interfaces.LineCallState.OnRing);
                        soft.RaiseCallInfoEvent(phoneNumber, contactName, null, null);
                        soft.RaiseCallEvent(ALVORIA.PluginInterfaces.Interfaces.LineCallState.OnIdle);
                        break;
                    case GenesysMovements.Sy:
                        UIController.Instance.DebugMsgForce("[@I@] string is sy...");
                        soft.RaiseCallEvent(ALVORIA.PluginInterfaces.Interfaces.LineCallState.OnConnected);
                        soft.RaiseCallInfoEvent(null, null, phoneNumber, contactName);
                        soft.RaiseCallEvent(ALVORIA.PluginInterfaces.Interfaces.LineCallState.OnIdle);
                        break;
                    // An unknown code raises nothing, but the pass still logs it as processed.
                    default:
                        break;
                }
                #endregion




                #endregion

                UIController.Instance.DebugMsgForce("[@I@] OnIncoming has ended, processed: " + incomingCommand);
                return;
            }


            UIController.Instance.DebugMsgForce("[@I@] OnIncoming has ended");
        }





        /// <summary>
        /// The command codes matched against the first field of an incoming command. They are
        /// lowercase and compared case-sensitively by the switch in OnIncoming.
        /// </summary>
        private class GenesysMovements
        {
            public const string Ri = "ri";

            public const string Su = "su";

            public const string Ho = "ho";

            public const string Re = "re";

            public const string Pr = "pr";

            public const string He = "he";

            public const string Nt = "nt";

            public const string Sn = "sn";

            public const string Nh = "nh";

            public const string Sy = "sy";
        }

    }
}
