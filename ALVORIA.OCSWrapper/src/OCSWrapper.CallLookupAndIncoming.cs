/*
 * Handles call teardown and call arrival for the OCS line plugin. The dictionary returned by
 * GetSessions().GetCallSessions() is the shared state: FindOCSCallKey, FindLastActiveCallKey and
 * IsCallActive read it, and ParticipantDropCall removes entries from it. ParticipantDropCall finds
 * a call by participant, then rejects or terminates it. Once the collection held by callLayer is
 * empty, it reports the handle as disconnected and publishes Available presence. IncomingCall
 * reports an already stored call key as offering under handleOffset plus key, binds the session
 * from its incoming event, derives display strings for the callback and drops calls with fewer
 * than two participants. The traced members start member debugging only when debugging is active,
 * log only when a debugger object exists, and stop it in finally.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Drawing;
using System.Windows.Forms;
using System.Security.Cryptography;

using Microsoft.Office.Interop.UccApi;
using ALVORIA.PluginInterfaces.Interfaces;
using ALVORIA.CrmDataProvider.DPController;

using ALVORIA.CrmDataProvider.PerfectCoding;

using Microsoft.Win32;

namespace ALVORIA.OCSWrapper
{
    /// ------------------------------------------------------------------------
    /// <summary>
    /// OCS Wrapper-Controller class 
    /// </summary>
    /// ------------------------------------------------------------------------
    public partial class OCSWrapper : ALVORIA.PluginInterfaces.Interfaces.ILinePlugin
    {
        #region Member-Variables

        /// <summary>
        /// Reason code passed to each Reject and Terminate call below, so every drop path in this
        /// file reports the same reason.
        /// </summary>
        private const UCC_REJECT_OR_TERMINATE_REASON DropCallReason = (UCC_REJECT_OR_TERMINATE_REASON)605;

        #endregion

        #region ILinePlugin Members

        /// <summary>
        /// Drops the call that belongs to a participant. It returns false when no session matches
        /// the participant or when the stored session's CallId disagrees with its key. It returns
        /// true once the drop steps finish, even when Reject or Terminate failed; those failures
        /// only raise the ErrorsPresent notification. An exception outside those guarded steps
        /// returns false, or is rethrown when Debugger.ThrowOnException is set.
        /// </summary>
        [MethodName("ParticipantDropCall")]
        public bool ParticipantDropCall(IUccSessionParticipant pParticipant)
        {
          
            // Stays null when debugging is inactive, and every logging call below checks for that.
            IDebugger ciDebug = null;

            int call_key = -1;

            bool bOpStatus = false;
            bool bResult = false;

            if (Debugger.DebuggingIsActive == true)
            {
                ciDebug = Debugger.UserDebugger.StartMemberDebugging("MethodName");
            }

            // Label handed to StopMemberDebugging in finally; it is replaced with the result once
            // the method completes.
            string strDebugCallLevel = "MethodName";

            try
            {
                try
                {
                    // This inner try guards only the logging of the participant URI. If
                    // pParticipant or its Uri is null, the catch logs which part was present, and
                    // execution continues to the key lookup.
                    try
                    {

                        if (Debugger.DebuggingIsActive == true && ciDebug != null)
                        {
                            ciDebug.Information("Participant Uri for Drop Call = " + pParticipant.Uri.Value);
                        }
                    }
                    catch (Exception e)
                    {
                        if (pParticipant != null)
                        {
                            if ((IUccUri)pParticipant.Uri != null)
                            {
                                if (Debugger.DebuggingIsActive == true && ciDebug != null)
                                {
                                    ciDebug.Error("(pParticipant != null) -> (pParticipant.Uri != null)", e);
                                }
                            }
                            else
                            {
                                if (Debugger.DebuggingIsActive == true && ciDebug != null)
                                {
                                    ciDebug.Error("(pParticipant != null)", e);
                                }
                            }
                        }
                        else
                        {
                            if (Debugger.DebuggingIsActive == true && ciDebug != null)
                            {
                                ciDebug.Error("(pParticipant == null)", e);
                            }
                        }
                    }

                    //Get call handle from participant uri
                    call_key = FindOCSCallKey(pParticipant);

                    // FindOCSCallKey returns -1 for no match and for any lookup exception, so both
                    // end the drop here with false.
                    if (call_key < 0)
                    {
                        //Unable to find requested call
                        if (Debugger.DebuggingIsActive == true && ciDebug != null)
                        {
                            ciDebug.Information("*AMG* Unable to find requested call!!!!");
                        }
                        return false;
                    }

                    // Cleared as soon as a matching key is found. This happens before the session
                    // checks, so a later early return of false still leaves the flag cleared.
                    this.IsConsultiveTransferCallActive = false;

                    if (Debugger.DebuggingIsActive == true && ciDebug != null)
                    {
                        ciDebug.Information("** Informational: Call Key Found 00= ->> " + call_key + " Checking Session Pointer <<--");
                    }

                    // This branch runs only while the key is still in the dictionary. If it is
                    // missing, the else branch logs it and control still reaches the
                    // empty-collection check below.
                    if (GetSessions().GetCallSessions().ContainsKey(call_key))
                    {
                        OcsCallSession callSession = GetSessions().GetCallSessions()[call_key];

                        // Guards against a session stored under a key that differs from its own
                        // CallId; such an entry is not touched and false is returned.
                        if (callSession.CallId() != call_key)
                        {
                            if (Debugger.DebuggingIsActive == true && ciDebug != null)
                            {
                                ciDebug.Information("**** Attempting Drop Call on a non existing key: " + callSession.CallId() + " ****");
                            }

                            return false;
                        }
                
                        // When AreParticipantsTerminated reports true, the session is terminated
                        // directly without looking at any incoming event. The log text calls this
                        // the on-hold case.
                        if (callSession.AreParticipantsTerminated() == true)
                        {                        
                            if (Debugger.DebuggingIsActive == true && ciDebug != null)
                            {
                                ciDebug.Information("Call Has been determined to be on Hold!!!!");
                            }                        

                            callSession.Session().Terminate(DropCallReason, null);

                            if (Debugger.DebuggingIsActive == true && ciDebug != null)
                            {
                                ciDebug.Information("for key = " + call_key + ", we will remove key from dictionary.");
                            }
                            // Remove returns false when the key is absent. Each remaining key and
                            // its session's CallId are then logged so the mismatch can be
                            // inspected.
                            if (!GetSessions().GetCallSessions().Remove(call_key))
                            {
                                ciDebug.Information("for key = " + call_key + ", THIS IS FALSE THIS IS AN ERROR: REMOVING AN INVALID KEY....");
                                foreach (KeyValuePair<int, OcsCallSession> kvp in GetSessions().GetCallSessions())
                                {
                                    ciDebug.Information("[ INSPECTING: " + kvp.Key + "][ " + (kvp.Value != null ? kvp.Value.CallId().ToString() : string.Empty) + "]");
                                }

                                ciDebug.Information("");
                            }
                        
                        }
                        else
                        {                        
                            if (Debugger.DebuggingIsActive == true && ciDebug != null)
                            {
                                ciDebug.Information("DropCall() - Call has NOT been determined to be on Hold.");
                            }

                            // With no incoming event there is nothing to reject, so the session
                            // itself is terminated. A failure raises ErrorsPresent, and the key is
                            // removed either way.
                            if (callSession.IncomingEvent() == null)
                            {
                                try
                                {
                                    if (Debugger.DebuggingIsActive == true && ciDebug != null)
                                    {
                                        ciDebug.Information("DropCall() - C9.m209() == null: THIS IS AN ERROR....");
                                    }
                                    callSession.Session().Terminate(DropCallReason, null);
                                }
                                catch (Exception e)
                                {
                                    if (Debugger.DebuggingIsActive == true && ciDebug != null)
                                    {
                                        ciDebug.Error("...catching exception rethrowing...", e);
                                    }
                                    RaiseNotify("ErrorsPresent", true);
                                }
                                GetSessions().GetCallSessions().Remove(call_key);
                            }
                            else
                            {
                                try
                                {
                                    if (Debugger.DebuggingIsActive == true && ciDebug != null)
                                    {
                                        ciDebug.Information("DropCall() - ((IUccSessionAudioVideo)C9.m209()).Reject()");
                                    }
                                    // An incoming event that still exists is rejected first. If
                                    // Reject throws, the session is terminated instead, and only a
                                    // second failure raises ErrorsPresent. The key is removed
                                    // after both outcomes.
                                    callSession.IncomingEvent().Reject(DropCallReason);
                                }
                                catch (Exception e)
                                {
                                    try
                                    {
                                        if (Debugger.DebuggingIsActive == true && ciDebug != null)
                                        {
                                            ciDebug.Error("...catching exception: ((IUccSession)C9.m208()).Terminate()...", e);
                                        }

                                        callSession.Session().Terminate(DropCallReason, null);
                                    }
                                    catch (Exception ex)
                                    {
                                        if (Debugger.DebuggingIsActive == true && ciDebug != null)
                                        {
                                            ciDebug.Error("...catching exception>> rethrowing...", ex);
                                        }
                                        RaiseNotify("ErrorsPresent", true);
                                    }

                                }
                                GetSessions().GetCallSessions().Remove(call_key);
                            }

                        }
                        //Call has now been dropped
                    }
                    else
                    {
                        if (Debugger.DebuggingIsActive == true && ciDebug != null)
                        {
                            ciDebug.Information("*AMG* Unable to find requested call!!!!");
                        }
                        bOpStatus = false;
                    }
                    // Only when no sessions remain is the line reported as disconnected and
                    // presence reset. While other calls are still tracked, their line state is
                    // left as is.
                    if (callLayer.GetCallSessions().Count == 0)
                    {
                    
                        if (Debugger.DebuggingIsActive == true && ciDebug != null)
                        {
                            ciDebug.Information("AMG -- When Participant Left the Session -- Calling delegateLineStateHandler");
                        }
                        // Reports the handle in the same offset form IncomingCall uses. For
                        // example, with a handleOffset of 100 and call_key 3, handle 103 is
                        // reported as disconnected.
                        callStateHandler(call_key + handleOffset, LineCallState.LINECALLSTATE_DISCONNECTED);
                    
                        // Clears the last offered handle that IncomingCall stored in callId.
                        callId = 0;
                    
                        if (Debugger.DebuggingIsActive == true && ciDebug != null)
                        {
                            ciDebug.Information("--Fire Event to delegateLineStateHandler with call handle of 0 to test Endcall functionality--");
                        }
                        GetSessions().PublishAvailability(OcsManager.PresenceAvailability.Available);
                    }
                    if (Debugger.DebuggingIsActive == true && ciDebug != null)
                    {
                        ciDebug.Information("** Point Reached with success = true **");
                    }
                    // Reached on every path that did not return early or throw, including the
                    // branch where the key had vanished from the dictionary.
                    bOpStatus = true;

                }
                catch (Exception e)
                {
                    if (Debugger.DebuggingIsActive == true && ciDebug != null)
                    {
                        ciDebug.Error(e);
                    }

                    bOpStatus = false;
                }

                // The outer try adds handling for exceptions from the logging and result code
                // around the inner block.
                bResult = bOpStatus;

                if (Debugger.DebuggingIsActive == true && ciDebug != null)
                {
                    strDebugCallLevel = "bDropCallDebugLevel::" + bResult.ToString();
                }

                return bResult;
            }
            catch (Exception e)
            {
                if (Debugger.DebuggingIsActive == true && ciDebug != null)
                {
                    ciDebug.Error(e);
                    // Walks the whole InnerException chain so each nested cause is logged, not
                    // just the outermost one.
                    for (Exception inner = e.InnerException; inner != null; inner = inner.InnerException)
                    {
                        ciDebug.InnerError(inner);
                    }
                    ciDebug.LastException = e;
                }

                // Debugger.ThrowOnException decides whether an unexpected exception propagates to
                // the caller or becomes a false result.
                if (Debugger.ThrowOnException)
                {
                    throw e;
                }

                if (Debugger.DebuggingIsActive == true && ciDebug != null)
                {
                    strDebugCallLevel = "ExceptionDebugLevel::" + bResult.ToString();
                }

                return false;
            }
            finally
            {
                if (Debugger.DebuggingIsActive == true && ciDebug != null)
                {
                    ciDebug.StopMemberDebugging(strDebugCallLevel);
                }
            }
        }

        /// <summary>
        /// Returns the largest key in the session dictionary, or -1 when it is empty. For example,
        /// keys {2, 5, 3} give 5. If enumeration throws, the inner catch logs it and the largest
        /// key seen so far is still returned.
        /// </summary>
        [MethodName("FindLastActiveCallKey")]
        internal int FindLastActiveCallKey()
        {
            IDebugger ciDebug = null;

            int nCallKey = -1;
            int nResult = -1;

            if (Debugger.DebuggingIsActive == true)
            {
                ciDebug = Debugger.UserDebugger.StartMemberDebugging("MethodName");
            }

            string strDebugCallLevel = "MethodName";

            try
            {
                try
                {
                    if (Debugger.DebuggingIsActive == true && ciDebug != null)
                    {
                        ciDebug.Information("Handling call termination, Call key to be removed -->> Getting The Last Call Key");
                    }
                
                    // Keys are compared numerically, not by insertion order, so the most recently
                    // added call is not necessarily the one returned.
                    foreach (KeyValuePair<int, OcsCallSession> value in GetSessions().GetCallSessions())
                    {
                        if (nCallKey < value.Key)
                        {
                            nCallKey = value.Key;
                        }
                    }

                    if (Debugger.DebuggingIsActive == true && ciDebug != null)
                    {
                        ciDebug.Information("*AMG**  -- callSessions hash table count != 0, Key to be Dropped is ->>" + nCallKey + "<<--");
                    }

                }
                catch (Exception e)
                {
                    if (Debugger.DebuggingIsActive == true && ciDebug != null)
                    {
                        ciDebug.Error("catching exception: Call key not found..." , e);
                    }
                }

                // nCallKey keeps whatever maximum was reached before any inner exception, so a
                // partial scan still yields a key.
                nResult = nCallKey;

                if (Debugger.DebuggingIsActive == true && ciDebug != null)
                {
                    strDebugCallLevel = "nCallKeyDebugLevel::" + nResult;
                }

                return nResult;
            }
            catch (Exception e)
            {
                if (Debugger.DebuggingIsActive == true && ciDebug != null)
                {
                    ciDebug.Error(e);
                    for (Exception inner = e.InnerException; inner != null; inner = inner.InnerException)
                    {
                        ciDebug.InnerError(inner);
                    }
                    ciDebug.LastException = e;
                }

                if (Debugger.ThrowOnException)
                {
                    throw e;
                }

                if (Debugger.DebuggingIsActive == true && ciDebug != null)
                {
                    strDebugCallLevel = "ExceptionDebugLevel::" + nResult;
                }

                return -1;
            }
            finally
            {
                if (Debugger.DebuggingIsActive == true && ciDebug != null)
                {
                    ciDebug.StopMemberDebugging(strDebugCallLevel);
                }
            }
        }

        /// <summary>
        /// Finds the key of the first session that matches the participant. A match is either the
        /// same local participant object (reference equality) or a remote participant whose
        /// Uri.Value string equals the given participant's. It returns -1 when nothing matches or
        /// when the scan throws.
        /// </summary>
        [MethodName("FindOCSCallKey")]
        internal int FindOCSCallKey(IUccSessionParticipant pCurrentParticipant)
        {
            IDebugger ciDebug = null;

            int nCallKey = -1;

            if (Debugger.DebuggingIsActive == true)
            {
                ciDebug = Debugger.UserDebugger.StartMemberDebugging("MethodName");
            }

            string strDebugCallLevel = "MethodName";

            try
            {
                try
                {
                    if (Debugger.DebuggingIsActive == true && ciDebug != null)
                    {
                        ciDebug.Information("*AMG* Entering FindOCSCallKey Debug Mode ");
                    }

                    foreach (KeyValuePair<int, OcsCallSession> value in GetSessions().GetCallSessions())
                    {                    
                        // Built for every entry while debugging is active or inactive; only the
                        // logging call below depends on the debugger.
                        string arg = "\t(" + value.Key + ") Looking in hashtable\n\titem:" + value.Value + "\n\tsession = " + (value.Value.LocalParticipant() != null ? value.Value.LocalParticipant().Uri.Value : string.Empty) + "\n\tparticipant = " + (value.Value.RemoteParticipant() != null ? value.Value.RemoteParticipant().Uri.Value : string.Empty) + "\n\n";
                        if (Debugger.DebuggingIsActive == true && ciDebug != null)
                        {
                            ciDebug.Information(arg);
                        }

                        // The local side is matched by object identity. The remote side is matched
                        // by URI text, so a different participant object with the same URI still
                        // matches. The first match in dictionary enumeration order wins.
                        if (value.Value.LocalParticipant() == pCurrentParticipant || (value.Value.RemoteParticipant() != null && value.Value.RemoteParticipant().Uri.Value == pCurrentParticipant.Uri.Value))
                        {
                            nCallKey = value.Key;
                            return nCallKey;
                        }                    
                    }

                    if (Debugger.DebuggingIsActive == true && ciDebug != null)
                    {
                        ciDebug.Information("Unable to Find Call Key for Participant..");
                    }
                    nCallKey = -1;
                    return nCallKey;
                }
                catch(Exception e)
                {
                    if (Debugger.DebuggingIsActive == true && ciDebug != null)
                    {
                        ciDebug.Error("Can't Find Key in Table 103 ...", e);
                    }
                    nCallKey = -1;
                    return nCallKey;
                }
            }
            catch (Exception e)
            {
                if (Debugger.DebuggingIsActive == true && ciDebug != null)
                {
                    ciDebug.Error(e);
                    for (Exception inner = e.InnerException; inner != null; inner = inner.InnerException)
                    {
                        ciDebug.InnerError(inner);
                    }
                    ciDebug.LastException = e;
                }

                if (Debugger.ThrowOnException)
                {
                    throw e;
                }

                if (Debugger.DebuggingIsActive == true && ciDebug != null)
                {
                    strDebugCallLevel = "ExceptionDebugLevel::" + nCallKey;
                }

                return -1;
            }
            finally
            {
                if (Debugger.DebuggingIsActive == true && ciDebug != null)
                {
                    ciDebug.StopMemberDebugging(strDebugCallLevel);
                }
            }
        }      

        /// <summary>
        /// Both bounds are inclusive: a handle equal to MinimumCallHandleValue or
        /// MaximumCallHandleValue is valid.
        /// </summary>
        public bool CallHandleIsValid(int handle)
        {
            if(handle >= MinimumCallHandleValue && handle <= MaximumCallHandleValue)
            {
                return true;
            }

            return false;
        }

        public bool LineBusy()
        {
            // Every call to LineBusy throws NotSupportedException, so callers must not rely on it.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Creates the configuration control bound to this wrapper and routes its translation
        /// requests to LocalizeString. The refresh timer is stopped while the control is handed
        /// out; it is not restarted here.
        /// </summary>
        public IPluginConfiguration GetConfigControl()
        {
            ucOCSConfigGUI OCSWrapper_ucGUI = new ucOCSConfigGUI(this);

            OCSWrapper_ucGUI.OnTranslationRequest += new LocalizedStringRequest(LocalizeString);

            if (refreshTimer != null) refreshTimer.Stop();
           
            return OCSWrapper_ucGUI;
        }

        public ISetupPlugin GetSetupPlugin()
        {
            ISetupPlugin OCSWrapper_Setup_ucGUI = null;

            // The setup control reads settings from the application registry root when the call
            // controller supplies one. When that root is null or empty, it falls back to the data
            // provider's registry root.
            if (string.IsNullOrEmpty(GetCallController().ApplicationRegistryRoot()))
            {
                OCSWrapper_Setup_ucGUI = new ucOCSConfigGUI(this.PluginLocation, this.PluginTypeName, DPRegistryController.Instance.RegistryRoot);
            }
            else
            {
                OCSWrapper_Setup_ucGUI = new ucOCSConfigGUI(this.PluginLocation, this.PluginTypeName, GetCallController().ApplicationRegistryRoot());
            }
            OCSWrapper_Setup_ucGUI.OnTranslationRequest += new LocalizedStringRequest(LocalizeString);
            return OCSWrapper_Setup_ucGUI;
        }

        #endregion

        /// <summary>
        /// Returns null on every read; no call object is exposed through this property.
        /// </summary>
        public object CurrentCall
        {
            get { return null; }
        }

        /// <summary>
        /// True whenever at least one session is in the dictionary, including sessions that are on
        /// hold or not yet connected.
        /// </summary>
        public bool IsCallActive
        {
            get
            {
                if (GetSessions().GetCallSessions().Count > 0)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Backed by consultativeTransferActive; ParticipantDropCall sets it false once it finds
        /// the call.
        /// </summary>
        public bool IsConsultiveTransferCallActive
        {
            get
            {
                return consultativeTransferActive;
            }
            set
            {
                consultativeTransferActive = value;
            }
        }

        public bool IsReadyToExecuteConsultativeTransfer
        {
            get
            {
                return readyToExecuteConsultativeTransfer;
            }
            set
            {
                readyToExecuteConsultativeTransfer = value;
            }
        }

        public bool IsChat2013Enabled
        {
            get
            {
                return chat2013Enabled;
            }
            set
            {
                chat2013Enabled = value;
            }
        }

        public bool IsChat2010Enabled
        {
            get
            {
                return chat2010Enabled;
            }
            set
            {
                chat2010Enabled = value;
            }
        }

        /// <summary>
        /// Announces an incoming call for an existing dictionary key. It stores handleOffset plus
        /// call_key in callId and reports that handle as offering. It then binds and starts the
        /// session, derives inbound and outbound display strings, passes them to
        /// callStateInfoHandler, and finally drops the call when the session has fewer than two
        /// participants. Exceptions are logged and swallowed unless Debugger.ThrowOnException is
        /// set.
        /// </summary>
        [MethodName("IncomingCall")]
        internal void IncomingCall(int call_key)
        {
            IDebugger ciDebug = null;
            
            if (Debugger.DebuggingIsActive == true)
            {
                ciDebug = Debugger.UserDebugger.StartMemberDebugging("MethodName");
            }

            try
            {
                try
                {
                    if (Debugger.DebuggingIsActive == true && ciDebug != null)
                    {
                        ciDebug.Information("*AMG* Object - InlineIncomingCallChanged +++++ ");
                    }
                
                    // callId holds the last offered handle. ParticipantDropCall resets it to 0
                    // when the last session is gone.
                    callId = handleOffset + call_key;
                    if (Debugger.DebuggingIsActive == true && ciDebug != null)
                    {
                        ciDebug.Information("AMG -- last_call_key = line_index + call_key = " + callId + ", " + handleOffset); 
                    }

                    // The offering state is reported before the key is checked, so the handle is
                    // announced even when the dictionary lacks the key.
                    callStateHandler((handleOffset + call_key), LineCallState.LINECALLSTATE_OFFERING);
                
                    if (Debugger.DebuggingIsActive == true && ciDebug != null)
                    {
                        ciDebug.Information("** Informational: Call Still Active after delegateLineStateHandler() :: Key ->>" + call_key); 
                    }
                
                    // Without a stored session the display-name callback is skipped entirely, and
                    // the participant check below is skipped too.
                    if(GetSessions().GetCallSessions().ContainsKey(call_key))
                    {
                        OcsCallSession callSession = GetSessions().GetCallSessions()[call_key];
                    
                        // The session object is copied from the incoming event before StartSession
                        // runs. With no event, the session is left as it was and only a log line
                        // is written.
                        if (callSession.IncomingEvent() != null)
                        {
                            callSession.Session(callSession.IncomingEvent().Session);
                        }
                        else
                        {
                            if (Debugger.DebuggingIsActive == true && ciDebug != null)
                            {
                                ciDebug.Information("...call session null...");
                            }                        
                        }

                        if (Debugger.DebuggingIsActive == true && ciDebug != null)
                        {
                            ciDebug.Information("... Marking Session As InComing ...");
                        }

                        callSession.StartSession(string.Empty);

                        if (Debugger.DebuggingIsActive == true && ciDebug != null)
                        {
                            ciDebug.Information(".... Getting Caller Handle  ...");
                        }                    

                        // The inbound name starts from the local URI. The outbound name is the
                        // remote user@host, or empty when there is no remote participant. An empty
                        // outbound name fails the StartsWith test unless ServerPort() is itself empty.
                        string sInboundDisplayName = callSession.LocalUri();
                        string sOutboundDisplayName = string.Empty;

                        // Outbound text is the remote participant's user@host form, or empty when
                        // there is no remote participant.
                        if (callSession.RemoteParticipant() != null)
                        {
                            sOutboundDisplayName = callSession.RemoteParticipant().Uri.UserAtHost;
                        }
                    
                        // Only when both sides begin with the ServerPort() prefix is the call marked
                        // Internal and the leading prefix stripped.
                        if (sInboundDisplayName.StartsWith(GetPresence().ServerPort()) && sOutboundDisplayName.StartsWith(GetPresence().ServerPort()))
                        {
                            if (Debugger.DebuggingIsActive == true && ciDebug != null)
                            {
                                ciDebug.Information("Internal Call Type Marking");
                            }

                            // The prefix is escaped so it matches literally, and anchored with ^
                            // so only a leading occurrence is removed from each string.
                            sInboundDisplayName = System.Text.RegularExpressions.Regex.Replace(sInboundDisplayName, "^" + System.Text.RegularExpressions.Regex.Escape(GetPresence().ServerPort()), string.Empty);
                            sOutboundDisplayName = System.Text.RegularExpressions.Regex.Replace(sOutboundDisplayName, "^" + System.Text.RegularExpressions.Regex.Escape(GetPresence().ServerPort()), string.Empty);
                            callSession.Domain(CallDomain.Internal);
                        }
                

                        // Keeps only the text before the first @. For example,
                        // "tel:+15550100@host" becomes "tel:+15550100".
                        if (sInboundDisplayName.Contains(@"@"))
                        {
                            if (Debugger.DebuggingIsActive == true && ciDebug != null)
                            {
                                ciDebug.Information("... Removing @*.* ...");
                            }
                            try
                            {
                                sInboundDisplayName = sInboundDisplayName.Split(@"@".ToCharArray())[0];
                            }
                            catch(Exception) { }
                            if (Debugger.DebuggingIsActive == true && ciDebug != null)
                            {
                                ciDebug.Information("*AMG*  ->> Caller Handle: " + sInboundDisplayName);
                            }
                        }

                        // Continuing that example, the split finds no @, and removing "tel:"
                        // leaves "+15550100".
                        if (sInboundDisplayName.Contains(@"tel:"))
                        {
                            if (Debugger.DebuggingIsActive == true && ciDebug != null)
                            {
                                ciDebug.Information("... Removing tel:+*.* ...");
                            }
                        
                            try
                            {
                                sInboundDisplayName = sInboundDisplayName.Split(@"@".ToCharArray())[0];
                                sInboundDisplayName = sInboundDisplayName.Replace("tel:", string.Empty);
                            }
                            catch(Exception) { }

                        
                            if (Debugger.DebuggingIsActive == true && ciDebug != null)
                            {
                                ciDebug.Information("** Informational: Caller Handle: " + sInboundDisplayName);
                            }
                        }                

                        // Replace removes every plus sign in the string, not only the leading one.
                        // The example then ends as "15550100".
                        if (sInboundDisplayName != null && sInboundDisplayName.StartsWith(@"+"))
                        {
                            sInboundDisplayName = sInboundDisplayName.Replace(@"+", string.Empty);
                        }

                        if (sInboundDisplayName != null && sInboundDisplayName.StartsWith("tel:"))
                        {
                            sInboundDisplayName = sInboundDisplayName.Replace("tel:", string.Empty);
                        }

                        if (Debugger.DebuggingIsActive == true && ciDebug != null)
                        {
                            ciDebug.Information("** Informational: Cdr Name = " + sInboundDisplayName);
                            ciDebug.Information("** Informational: Cdr Id Number = " + sOutboundDisplayName);
                        }                
                        if (Debugger.DebuggingIsActive == true && ciDebug != null)
                        {
                            ciDebug.Information("** Informational: Raising of Delegate Event ***"); 
                        }
                        // The inbound string is passed in two argument positions and the outbound
                        // string in two more, with null for the last two parameters.
                        callStateInfoHandler(callId, sInboundDisplayName, sInboundDisplayName, sOutboundDisplayName, sOutboundDisplayName, null, null);
                    }
                    else
                    {
                        if (Debugger.DebuggingIsActive == true && ciDebug != null)
                        {
                            ciDebug.Information("...Collection does not contain key...");
                        }
                    }
                
                    // The dictionary is checked again because the earlier block may have failed
                    // partway, and the participant check needs a live entry.
                    if(GetSessions().GetCallSessions().ContainsKey(call_key))
                    {
                        // A session with fewer than two participants is treated as invalid, and
                        // DropCall is called on it.
                        if(callLayer.GetCallSessions()[call_key].Session().Participants.Count < 2)
                        {
                            if (Debugger.DebuggingIsActive == true && ciDebug != null)
                            {
                                ciDebug.Information("...Droping call as its determined to be an invalid call...");
                            }                        
                            DropCall();
                        }
                    }
                
                    if (Debugger.DebuggingIsActive == true && ciDebug != null)
                    {
                        ciDebug.Information("Object - InlineIncomingCallChanged-2 +++++ "); 
                    }

                }
                catch(Exception e)
                {
                    if (Debugger.DebuggingIsActive == true && ciDebug != null)
                    {
                        ciDebug.Error("Exception" , e); 
                    }
                }            

                if (Debugger.DebuggingIsActive == true && ciDebug != null)
                {
                    ciDebug.Information("Object - InlineIncomingCallChanged-3 +++++ ");
                }
            }
            catch (Exception e)
            {
                if (Debugger.DebuggingIsActive == true && ciDebug != null)
                {
                    ciDebug.Error(e);
                    for (Exception inner = e.InnerException; inner != null; inner = inner.InnerException)
                    {
                        ciDebug.InnerError(inner);
                    }
                    ciDebug.LastException = e;
                }

                // Debugger.ThrowOnException decides whether the exception propagates. Otherwise
                // the error is only logged, and the caller sees a normal return.
                if (Debugger.ThrowOnException)
                {
                    throw e;
                }

                if (Debugger.DebuggingIsActive == true && ciDebug != null)
                {
                    ciDebug.Information("Object - InlineIncomingCallChanged-Error +++++ ");
                }
            }
            finally
            {
                if (Debugger.DebuggingIsActive == true && ciDebug != null)
                {
                    // This is the only traced member here that stops member debugging without a
                    // result label.
                    ciDebug.StopMemberDebugging();
                }
            }
        }

    }
}
