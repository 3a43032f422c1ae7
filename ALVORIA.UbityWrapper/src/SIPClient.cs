/*
 * Wraps an Ozeki VoIP softphone so that one SIP account can be registered from this machine, and
 * turns its registration and incoming-call notices into plain .NET events. InitializeSipAgent
 * builds the softphone on the host's first IPv4 address and hands a SIPAccount to RegisterAccount,
 * which creates the phone line, hooks both handlers and asks for registration. From then on,
 * line_RegStateChanged raises RegFailedEvent or RegSuccedEvent and softphone_IncomingCall raises
 * IncomingCallEvent. The softphone, line and call are held in static fields, so all instances
 * share one set of them, and InitializeSipAgent has to run before RegisterAccount. Each method
 * marked with MethodName runs inside the same debugger wrapper, which logs an exception with its
 * inner chain and rethrows it only when Debugger.ThrowOnException is set.
 */
using System;
using Ozeki.VoIP;
using Ozeki.Common;
using Ozeki.Media;
using System.Net;
using System.Net.Sockets;
using ALVORIA.CrmDataProvider.PerfectCoding;

namespace ALVORIA.UbityWrapper
{
    /// <summary>
    /// Because the three fields below are static, a second SIPClient uses and replaces the
    /// softphone and line of the first, and the unregister methods act on whichever line was
    /// registered last.
    /// </summary>
    public class SIPClient
    {
        //This object is the softphone. We will use it to create the phoneline object.
        static ISoftPhone _softphone;
        //The phone line is our endpoint in the call. We can make calls through this phoneline.
        static IPhoneLine _phoneLine;
        //The phone call is established when we dial or someone calls us.
        static IPhoneCall _call;

        /// <summary>
        /// The constructor only sets the Ozeki license process-wide; a LicenseException is
        /// swallowed, so construction always continues even when the license is not accepted.
        /// </summary>
        [MethodName("Ubity_SIPClient")]
        public SIPClient()
        {
            // deb exists only while debugging is active; otherwise it stays null and every later
            // logging step is skipped by the deb != null checks.
            var deb =
                            Debugger.DebuggingIsActive
                            ? Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging("Ubity_SIPClient")
                            : null;
            try
            {
                try
                {
                    LicenseManager.Instance.SetLicense(
                                       "YOUR_OZEKI_LICENSE_USER",
                                       "YOUR_OZEKI_LICENSE_KEY");
                }
                catch (LicenseException)
                {
                }
                // Returning inside try still runs the finally block, so member debugging is
                // stopped on every path out of the constructor.
                return;
            }
            catch (Exception ex)
            {
                if (Debugger.DebuggingIsActive && deb != null)
                {
                    deb.Error(ex);
                    // Walks the whole InnerException chain, logging each level in turn, so wrapped
                    // errors from the VoIP library stay visible.
                    var inev = ex.InnerException;
                    while (inev != null)
                    {
                        deb.InnerError(inev);
                        inev = inev.InnerException;
                    }
                    deb.LastException = ex;
                }
                // When ThrowOnException is off, the exception ends here and the caller receives no
                // signal that the call failed.
                if (Debugger.ThrowOnException)
                {
                    throw ex;
                }
                if (Debugger.DebuggingIsActive && deb != null)
                {
                    deb.Information("ExceptionHandling returning");
                }
            }
            finally
            {
                if (Debugger.DebuggingIsActive && deb != null)
                {
                    deb.StopMemberDebugging();
                }
            }
        }

        public event EventHandler IncomingCallEvent;
        public event EventHandler RegFailedEvent;
        public event EventHandler RegSuccedEvent;
        public event EventHandler UnregisterEvent;

        /// <summary>
        /// Full teardown: it removes both handlers, unregisters the line, raises UnregisterEvent
        /// and drops the softphone, so InitializeSipAgent is needed before registering again.
        /// </summary>
        [MethodName("Ubity_UnregisterSipAgent")]
        public void UnregisterSipAgent()
        {
            var deb =
                            Debugger.DebuggingIsActive
                            ? Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging("Ubity_UnregisterSipAgent")
                            : null;
            try
            {
                // Only runs when a softphone exists, so calling this a second time does nothing
                // apart from logging.
                if (_softphone != null)
                {
                    //deregister phoneline state changed event
                    _phoneLine.RegistrationStateChanged -= line_RegStateChanged;
                    //Deregister from the call incoming event
                    _softphone.IncomingCall -= softphone_IncomingCall;
                    //unregister
                    _softphone.UnregisterPhoneLine(_phoneLine);
                    // Listeners are notified while _softphone is still set; the event carries no
                    // sender data beyond this and null arguments.
                    if (UnregisterEvent != null)
                    {
                        UnregisterEvent(this, null);
                    }
                    // Clearing _softphone is what makes a repeated call a no-op, and it forces a
                    // fresh softphone on the next initialization.
                    _softphone = null;
                    IsRunningRegisterred = false;
                }
                if (Debugger.DebuggingIsActive && deb != null) deb.Information("finished");
            }
            catch (Exception ex)
            {
                if (Debugger.DebuggingIsActive && deb != null)
                {
                    deb.Error(ex);
                    var inev = ex.InnerException;
                    while (inev != null)
                    {
                        deb.InnerError(inev);
                        inev = inev.InnerException;
                    }
                    deb.LastException = ex;
                }
                if (Debugger.ThrowOnException)
                {
                    throw ex;
                }
                if (Debugger.DebuggingIsActive && deb != null)
                {
                    deb.Information("ExceptionHandling returning");
                }
            }
            finally
            {
                if (Debugger.DebuggingIsActive && deb != null)
                {
                    deb.StopMemberDebugging();
                }
            }
        }

        /// <summary>
        /// Each call creates a new softphone that replaces any earlier one in the static field,
        /// using the port range 5000 to 10000 for media. The username fills the display, user and
        /// register names. For example, user 1001 with server S registers as 1001 on S at port
        /// 5060. If GetLocalIPAddress throws, the previous softphone stays in place and
        /// RegisterAccount is never reached.
        /// </summary>
        [MethodName("Ubity_InitializeSipAgent")]
        public void InitializeSipAgent(string pUsername, string pPassword, string pServer)
        {
            var deb =
                                Debugger.DebuggingIsActive
                                ? Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging("Ubity_InitializeSipAgent")
                                : null;
            try
            {
                _softphone = SoftPhoneFactory.CreateSoftPhone(GetLocalIPAddress(), 5000, 10000);
                SIPAccount sipAccount =
                new SIPAccount(true, pUsername, pUsername, pUsername,
                pPassword, pServer, 5060);
                RegisterAccount(sipAccount);
                if (Debugger.DebuggingIsActive && deb != null) deb.Information("finished");
            }
            catch (Exception ex)
            {
                if (Debugger.DebuggingIsActive && deb != null)
                {
                    deb.Error(ex);
                    var inev = ex.InnerException;
                    while (inev != null)
                    {
                        deb.InnerError(inev);
                        inev = inev.InnerException;
                    }
                    deb.LastException = ex;
                }
                if (Debugger.ThrowOnException)
                {
                    throw ex;
                }
                if (Debugger.DebuggingIsActive && deb != null)
                {
                    deb.Information("ExceptionHandling returning");
                }
            }
            finally
            {
                if (Debugger.DebuggingIsActive && deb != null)
                {
                    deb.StopMemberDebugging();
                }
            }
        }

        /// <summary>
        /// Unlike UnregisterSipAgent, this removes and disposes only the line: it keeps the
        /// softphone for a later RegisterAccount and raises no UnregisterEvent.
        /// </summary>
        [MethodName("Ubity_UnRegisterAccount")]
        public void UnRegisterAccount()
        {
            var deb =
                            Debugger.DebuggingIsActive
                            ? Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging("Ubity_UnRegisterAccount")
                            : null;
            try
            {
                if (_phoneLine != null)
                {
                    //deregister phoneline state changed event
                    _phoneLine.RegistrationStateChanged -= line_RegStateChanged;
                    //Deregister from the call incoming event
                    if (_softphone != null)
                        _softphone.IncomingCall -= softphone_IncomingCall;
                    _softphone.UnregisterPhoneLine(_phoneLine);
                    _phoneLine.Dispose();
                }
                // This is set to false even when no line existed, so the flag always reads false
                // after this call.
                IsRunningRegisterred = false;
                if (Debugger.DebuggingIsActive && deb != null) deb.Information("finished");
            }
            catch (Exception ex)
            {
                if (Debugger.DebuggingIsActive && deb != null)
                {
                    deb.Error(ex);
                    var inev = ex.InnerException;
                    while (inev != null)
                    {
                        deb.InnerError(inev);
                        inev = inev.InnerException;
                    }
                    deb.LastException = ex;
                }
                if (Debugger.ThrowOnException)
                {
                    throw ex;
                }
                if (Debugger.DebuggingIsActive && deb != null)
                {
                    deb.Information("ExceptionHandling returning");
                }
            }
            finally
            {
                if (Debugger.DebuggingIsActive && deb != null)
                {
                    deb.StopMemberDebugging();
                }
            }
        }

        /// <summary>
        /// Requires _softphone from InitializeSipAgent. Each call adds another IncomingCall
        /// subscription, so pair it with UnRegisterAccount or UnregisterSipAgent, which remove the
        /// subscriptions again.
        /// </summary>
        [MethodName("Ubity_RegisterAccount")]
        public void RegisterAccount(SIPAccount account)
        {
            var deb =
                            Debugger.DebuggingIsActive
                            ? Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging("Ubity_RegisterAccount")
                            : null;
            try
            {
                //create phoneline from the softphone
                _phoneLine = _softphone.CreatePhoneLine(account);
                // Both handlers are attached before RegisterPhoneLine, so the first state change
                // the registration produces is not missed.
                _phoneLine.RegistrationStateChanged += line_RegStateChanged;
                _softphone.IncomingCall += softphone_IncomingCall;
                _softphone.RegisterPhoneLine(_phoneLine);
                // The flag only records that registration was requested; whether the server
                // accepted it is reported later through line_RegStateChanged.
                IsRunningRegisterred = true;
                if (Debugger.DebuggingIsActive && deb != null) deb.Information("finished");
            }
            catch (Exception ex)
            {
                if (Debugger.DebuggingIsActive && deb != null)
                {
                    deb.Error(ex);
                    var inev = ex.InnerException;
                    while (inev != null)
                    {
                        deb.InnerError(inev);
                        inev = inev.InnerException;
                    }
                    deb.LastException = ex;
                }
                if (Debugger.ThrowOnException)
                {
                    throw ex;
                }
                if (Debugger.DebuggingIsActive && deb != null)
                {
                    deb.Information("ExceptionHandling returning");
                }
            }
            finally
            {
                if (Debugger.DebuggingIsActive && deb != null)
                {
                    deb.StopMemberDebugging();
                }
            }
        }

        /// <summary>
        /// Maps line states to events: NotRegistered and Error raise RegFailedEvent with this as
        /// sender, and RegistrationSucceeded raises RegSuccedEvent with a null sender. Any other
        /// state is only logged.
        /// </summary>
        [MethodName("Ubity_line_RegStateChanged")]
        public void line_RegStateChanged(object sender, RegistrationStateChangedArgs e)
        {
            var deb =
                            Debugger.DebuggingIsActive
                            ? Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging("Ubity_line_RegStateChanged")
                            : null;
            try
            {
                // State and reason phrase are written only to the debugger; listeners of the
                // events below never receive the reason.
                if (Debugger.DebuggingIsActive && deb != null)
                    deb.Information(e.State + " / " + e.ReasonPhrase);
                if (e.State == RegState.NotRegistered ||
                    e.State == RegState.Error)
                {
                    if (RegFailedEvent != null)
                    {
                        RegFailedEvent(this, null);
                    }
                }
                if (e.State == RegState.RegistrationSucceeded)
                {
                    if (RegSuccedEvent != null)
                    {
                        RegSuccedEvent(null, null);
                    }
                }
                if (Debugger.DebuggingIsActive && deb != null) deb.Information("finished");
            }
            catch (Exception ex)
            {
                if (Debugger.DebuggingIsActive && deb != null)
                {
                    deb.Error(ex);
                    var inev = ex.InnerException;
                    while (inev != null)
                    {
                        deb.InnerError(inev);
                        inev = inev.InnerException;
                    }
                    deb.LastException = ex;
                }
                if (Debugger.ThrowOnException)
                {
                    throw ex;
                }
                if (Debugger.DebuggingIsActive && deb != null)
                {
                    deb.Information("ExceptionHandling returning");
                }
            }
            finally
            {
                if (Debugger.DebuggingIsActive && deb != null)
                {
                    deb.StopMemberDebugging();
                }
            }
        }

        /// <summary>
        /// Raises IncomingCallEvent with a null sender and null arguments. e is not read, so
        /// listeners learn only that a call arrived, not who is calling, and they get no call
        /// object to answer.
        /// </summary>
        [MethodName("Ubity_softphone_IncomingCall")]
        public void softphone_IncomingCall(object sender, VoIPEventArgs<IPhoneCall> e)
        {
            var deb =
                            Debugger.DebuggingIsActive
                            ? Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging("Ubity_softphone_IncomingCall")
                            : null;
            try
            {
                if (IncomingCallEvent != null) IncomingCallEvent(null, null);
                if (Debugger.DebuggingIsActive && deb != null) deb.Information("finished");
            }
            catch (Exception ex)
            {
                if (Debugger.DebuggingIsActive && deb != null)
                {
                    deb.Error(ex);
                    var inev = ex.InnerException;
                    while (inev != null)
                    {
                        deb.InnerError(inev);
                        inev = inev.InnerException;
                    }
                    deb.LastException = ex;
                }
                if (Debugger.ThrowOnException)
                {
                    throw ex;
                }
                if (Debugger.DebuggingIsActive && deb != null)
                {
                    deb.Information("ExceptionHandling returning");
                }
            }
            finally
            {
                if (Debugger.DebuggingIsActive && deb != null)
                {
                    deb.StopMemberDebugging();
                }
            }
        }

        public static string GetLocalIPAddress()
        {
            var host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (var ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    return ip.ToString();
                }
            }
            throw new Exception("Local IP Address Not Found!");
        }

        /// <summary>
        /// True once RegisterAccount has requested registration, and false after either unregister
        /// method; it says nothing about the server's actual registration state.
        /// </summary>
        public Boolean IsRunningRegisterred { get; set; }
    }
}
