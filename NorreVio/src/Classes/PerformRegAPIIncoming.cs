/*
 * Watches a per-user registry value and turns each string written to it into call-state events on
 * the plugin named "IP Plugin Sip". InitializeRegInBoundFileBase makes sure the key exists, clears
 * the value and starts a RegistryMonitor on that key. Each RegistryChanged notification queues
 * PerformRegAPIInboundCall on the WPF dispatcher. That method reads the value, clears it, splits
 * it on ';' into a state name, a caller number and a caller name, and maps the state to a fixed
 * sequence of RaiseCallEvent and RaiseCallInfoEvent calls.
 */
using Microsoft.Win32;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.DPController;
using ALVORIA.CrmDataProvider.Helper;
using ALVORIA.CrmDataProvider.PerfectCoding;
using ALVORIA.PluginInterfaces.Interfaces;
using System;
using System.Windows;
using NorreVio.Controller;

namespace NorreVio.Classes
{
    /// <summary>
    /// Holds the monitor in a field, so InitializeRegInBoundFileBase must run before any
    /// notification can reach the handler.
    /// </summary>
    public class PerformRegAPIIncoming
    {

        private RegistryMonitor regAPIMonitorInboud;

        [MethodName("InitializeRegInBoundFileBase")]
        internal void InitializeRegInBoundFileBase() {
            IDebugger __Debugger = null;
            if (Debugger.DebuggingIsActive) __Debugger = Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging("InitializeRegInBoundFileBase, Execute Plugin", null);
            try {
                // The key is opened read-only just to test that it exists.
                var key = Registry.CurrentUser.OpenSubKey(DPRegistryController.ApplicationRegistryRootAppDataLow + @"\TIRegAPIFile", false);
                if (key == null) {
                    // If the parent key itself is missing, no subkey is created here, but the
                    // monitor below is still built on the full path.
                    key = Registry.CurrentUser.OpenSubKey(DPRegistryController.ApplicationRegistryRootAppDataLow, true);
                    if (key != null)
                        key = key.CreateSubKey("TIRegAPIFile");
                }
                // The monitor path carries the HKEY_CURRENT_USER prefix, while the
                // RegistryController calls take the bare subkey path.
                regAPIMonitorInboud = new RegistryMonitor(@"HKEY_CURRENT_USER\" + DPRegistryController.ApplicationRegistryRootAppDataLow + @"\TIRegAPIFile");
                regAPIMonitorInboud.RegistryChanged += RegAPIMonitorInboud_RegistryChanged;
                // Clearing the value before Start means a value left over from an earlier session
                // is never handled as a fresh call event.
                RegistryController.Instance.WriteCurrentUserSubKey("valueInbound", string.Empty, DPRegistryController.ApplicationRegistryRootAppDataLow + @"\TIRegAPIFile");
                if (Debugger.DebuggingIsActive && __Debugger != null) __Debugger.Information("Start regAPIMonitorInboud");
                regAPIMonitorInboud.Start();
                if (Debugger.DebuggingIsActive && __Debugger != null) __Debugger.Information("End");
            }
            catch (Exception ex) {
                // Logs the exception and then each nested InnerException in turn, outermost first.
                if (Debugger.DebuggingIsActive && __Debugger != null) {
                    __Debugger.Error(ex);
                    var innerEx = ex.InnerException;
                    while (innerEx != null) {
                        __Debugger.InnerError(innerEx);
                        innerEx = innerEx.InnerException;
                    }
                    __Debugger.LastException = ex;
                }
                // Rethrows only when ThrowOnException is set; otherwise the failure is logged and
                // the method returns normally.
                if (Debugger.ThrowOnException)
                    throw ex;
                else
                if (Debugger.DebuggingIsActive && __Debugger != null) __Debugger.Information("Return with Exception");
            }
            finally { if (Debugger.DebuggingIsActive && __Debugger != null) __Debugger.StopMemberDebugging(); }
        }

        [MethodName("regAPIMonitorInboud_RegistryChanged")]
        private void RegAPIMonitorInboud_RegistryChanged( RegistryMonitor obj) {
            Exception ex;
            IDebugger __Debugger = null;
            if (Debugger.DebuggingIsActive) __Debugger = Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging("regAPIMonitorInboud_RegistryChanged", null);
            try {
                // BeginInvoke queues the work on the WPF dispatcher without waiting for it, so the
                // plugin events are raised from the UI thread.
                Application.Current.Dispatcher.BeginInvoke((Action)RunPerformRegAPIInboundCall );
                if (Debugger.DebuggingIsActive && __Debugger != null) __Debugger.Information("End");
            }
            catch (Exception exception) {
                ex = exception;
                if (Debugger.DebuggingIsActive && __Debugger != null) {
                    __Debugger.Error(ex);
                    var innerEx = ex.InnerException;
                    while (innerEx != null) {
                        __Debugger.InnerError(innerEx);
                        innerEx = innerEx.InnerException;
                    }
                    __Debugger.LastException = ex;
                }
                if (Debugger.ThrowOnException)
                    throw ex;
                else
                if (Debugger.DebuggingIsActive && __Debugger != null) __Debugger.Information("Return with Exception");
            }
            finally { if (Debugger.DebuggingIsActive && __Debugger != null) __Debugger.StopMemberDebugging(); }
        }

        [MethodName("PerformRegAPIInboundCall")]
        private void PerformRegAPIInboundCall() {
            string remoteID = null;
            string cli = null;
            IDebugger __Debugger = null;
            if (Debugger.DebuggingIsActive) __Debugger = Debugger.UserDebugger.StartMemberDebugging("PerformRegAPIInboundCall", null);
            try {
                var keyNameInboud = DPRegistryController.ApplicationRegistryRootAppDataLow + @"\TIRegAPIFile";
                // The value is read fresh on each call, so if several notifications queue up, only
                // the first one after a write sees the data.
                var regInboundValue = RegistryController.Instance.ReadRegistryKey("valueInbound", keyNameInboud);
                if (Debugger.DebuggingIsActive && __Debugger != null) __Debugger.Information("RegInboundAPI = " + regInboundValue);
                if (!string.IsNullOrEmpty(regInboundValue)) {
                    // Clears the value before parsing, so any later notification, including one
                    // caused by this write, finds it empty and returns early.
                    RegistryController.Instance.WriteCurrentUserSubKey("valueInbound", string.Empty, keyNameInboud);
                    // When the plugin is not loaded, the value has already been cleared above, so
                    // that event is dropped.
                    var IpPluginSip = UIController.Instance.PluginManager.GetPlugin("IP Plugin Sip");
                    if (IpPluginSip != null) {

                        // Expected layout is state;cli;name, where the name may itself contain
                        // ';'. For example, acti_id\\RegAPI_Call_Answered;cli:\\100;Ann;B gives
                        // remoteID RegAPI_Call_Answered, cli 100 and cliname Ann;B.
                        string[] infoArray = regInboundValue.Split(';');
                        // With only one field, cli stays "No_State" and cliname stays empty.
                        cli = "No_State";
                        string cliname = string.Empty;
                        if (infoArray.Length > 1) {
                            var phone = infoArray[1];
                            // The verbatim prefix cli:\\ is six characters, so Remove(0, 6) leaves
                            // just the number.
                            if (phone.StartsWith(@"cli:\\")) {
                                phone = phone.Remove(0, 6);
                            }
                            cli = phone;
                        }
               
                        // Fields from index 2 onward are joined back together with ';', which
                        // restores any separators inside the caller name.
                        if (infoArray.Length > 2) {
                            for (int infoIdx = 2; infoIdx < infoArray.Length; infoIdx++) {
                                cliname += infoArray[infoIdx] + ";";
                            }
                        }
                        // Drops the trailing ';' added by the loop; for example, Ann;B; becomes
                        // Ann;B.
                        if (cliname.EndsWith(";")) {
                            cliname = cliname.Remove(cliname.Length - 1);
                        }

                        // The first field always exists because Split returns at least one
                        // element, so this index is never out of range.
                        remoteID = infoArray[0];
                        // The verbatim prefix acti_id\\ is nine characters long, matching
                        // Remove(0, 9).
                        if (remoteID.StartsWith(@"acti_id\\")) {
                            remoteID = remoteID.Remove(0, 9);
                        }
                  
                        if (Debugger.DebuggingIsActive && __Debugger != null) __Debugger.Information("Call State = " + remoteID + " CLI Name = " + cli);

                        // An unknown state name matches no case, so no plugin event is raised,
                        // although the log below still reports the event as triggered.
                        switch (remoteID) {
                            case "RegAPI_Start_Ringing":
                                IpPluginSip.RaiseCallEvent(LineCallState.Dialing);
                                break;
                            // From here on, cli and cliname go into the first two
                            // RaiseCallInfoEvent arguments after Accepted or Releasing, and into
                            // the last two after Connected.
                            case "RegAPI_Start_Accepting":
                                IpPluginSip.RaiseCallEvent(LineCallState.Accepted);
                                IpPluginSip.RaiseCallInfoEvent(cli, cliname, null, null);
                                break;
                            case "RegAPI_Call_Answered":
                                IpPluginSip.RaiseCallEvent(LineCallState.Connected);
                                IpPluginSip.RaiseCallInfoEvent(null, null, cli, cliname);
                                break;
                            case "RegAPI_Remote_Hangup":
                                IpPluginSip.RaiseCallEvent(LineCallState.Releasing);
                                IpPluginSip.RaiseCallInfoEvent(cli, cliname, null,null);
                                break;
                            // Both branches end with Accepted then Dialing. Only the first two
                            // events depend on IsCallingOut: Releasing with the first info pair,
                            // or Connected with the second pair.
                            case "RegAPI_Local_Hangup":
                                if (!IpPluginSip.IsCallingOut) {
                                    IpPluginSip.RaiseCallEvent(LineCallState.Releasing);
                                    IpPluginSip.RaiseCallInfoEvent(cli, cliname, null, null);
                                    IpPluginSip.RaiseCallEvent(LineCallState.Accepted);
                                    IpPluginSip.RaiseCallEvent(LineCallState.Dialing);
                                }
                                else {
                                    IpPluginSip.RaiseCallEvent(LineCallState.Connected);
                                    IpPluginSip.RaiseCallInfoEvent(null, null, cli, cliname);
                                    IpPluginSip.RaiseCallEvent(LineCallState.Accepted);
                                    IpPluginSip.RaiseCallEvent(LineCallState.Dialing);
                                }
                                break;
                            // Same as RegAPI_Local_Hangup, but it stops after Accepted and does
                            // not raise Dialing.
                            case "RegAPI_CallerHangsUp":
                                if (!IpPluginSip.IsCallingOut) {
                                    IpPluginSip.RaiseCallEvent(LineCallState.Releasing);
                                    IpPluginSip.RaiseCallInfoEvent(cli, cliname, null,null);
                                    IpPluginSip.RaiseCallEvent(LineCallState.Accepted);
                                }
                                else {
                                    IpPluginSip.RaiseCallEvent(LineCallState.Connected);
                                    IpPluginSip.RaiseCallInfoEvent(null, null, cli, cliname);
                                    IpPluginSip.RaiseCallEvent(LineCallState.Accepted);
                                }
                                break;
                            // Raises Releasing with caller info, then goes straight to Dialing
                            // without Accepted.
                            case "RegAPI_OffHook":
                                IpPluginSip.RaiseCallEvent(LineCallState.Releasing);
                                IpPluginSip.RaiseCallInfoEvent(cli, cliname, null,null);
                                IpPluginSip.RaiseCallEvent(LineCallState.Dialing);
                                break;
                            // Raises the same four-step sequence as the outgoing branch of
                            // RegAPI_Local_Hangup.
                            case "RegAPI_Accept_Rejected":
                                IpPluginSip.RaiseCallEvent(LineCallState.Connected);
                                IpPluginSip.RaiseCallInfoEvent(null, null, cli, cliname);
                                IpPluginSip.RaiseCallEvent(LineCallState.Accepted);
                                IpPluginSip.RaiseCallEvent(LineCallState.Dialing);
                                break;
                            // Raises the same sequence as RegAPI_Accept_Rejected but stops before
                            // Dialing.
                            case "RegAPI_OffHook_Rejected":
                                IpPluginSip.RaiseCallEvent(LineCallState.Connected);
                                IpPluginSip.RaiseCallInfoEvent(null, null, cli, cliname);
                                IpPluginSip.RaiseCallEvent(LineCallState.Accepted);
                                break;
                            // Raises Connected with caller info, then Dialing, skipping Accepted.
                            case "RegAPI_MissCall":
                                IpPluginSip.RaiseCallEvent(LineCallState.Connected);
                                IpPluginSip.RaiseCallInfoEvent(null, null, cli, cliname);
                                IpPluginSip.RaiseCallEvent(LineCallState.Dialing);
                                break;
                        }

                        // Logs the raw value that was read, not the parsed state.
                        if (Debugger.DebuggingIsActive && __Debugger != null) __Debugger.Information("Event triggered = " + regInboundValue);
                    }
                    else {
                        if (Debugger.DebuggingIsActive && __Debugger != null) __Debugger.Error("IP Plugin not loaded");
                    }
                }
                else
                    if (Debugger.DebuggingIsActive && __Debugger != null) __Debugger.Information("key is empty");
                if (Debugger.DebuggingIsActive && __Debugger != null) __Debugger.Information("End");
            }
            catch (Exception ex) {
                if (Debugger.DebuggingIsActive && __Debugger != null) {
                    __Debugger.Error(ex);
                    var innerEx = ex.InnerException;
                    while (innerEx != null) {
                        __Debugger.InnerError(innerEx);
                        innerEx = innerEx.InnerException;
                    }
                    __Debugger.LastException = ex;
                }
                if (Debugger.ThrowOnException)
                    throw ex;
                else
                if (Debugger.DebuggingIsActive && __Debugger != null) __Debugger.Information("Return with Exception");
            }
            finally { if (Debugger.DebuggingIsActive && __Debugger != null) __Debugger.StopMemberDebugging(); }
        }

        /// <summary>
        /// The method group the dispatcher queues; it only forwards to PerformRegAPIInboundCall.
        /// </summary>
        private void RunPerformRegAPIInboundCall() {
            PerformRegAPIInboundCall();
        }
    }
}
