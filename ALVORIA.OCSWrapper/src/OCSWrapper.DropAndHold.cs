/*
 * Drops calls held in the session table returned by GetSessions().GetCallSessions(), a dictionary
 * from int key to OcsCallSession, and puts the line back to idle. DropCall picks its key with
 * FindLastActiveCallKey, while OCSDropCall is given one. Both end a session by one of three paths:
 * terminate when AreParticipantsTerminated is true, terminate when there is no IncomingEvent, or
 * reject the IncomingEvent and fall back to terminate; the entry is then removed. When the table
 * ends up empty they send an Idle state through callStateHandler, zero callId and publish
 * Available presence. DropAllCalls runs DropCall once per session counted at the start and then
 * calls ResetLayer, which clears the table outright and shuts the plugin down if sessions are not
 * enabled.
 */
using Microsoft.Office.Interop.UccApi;
using ALVORIA.CrmDataProvider.BrimeZa;
using ALVORIA.PluginInterfaces.Interfaces;
using System;
using System.Collections.Generic;

namespace ALVORIA.OCSWrapper
{
    public partial class OCSWrapper : ILinePlugin
    {
        /// <summary>
        /// Every Terminate and Reject call in this file passes this single reason value, cast from
        /// an integer to the UCC enum type.
        /// </summary>
        private const UCC_REJECT_OR_TERMINATE_REASON TerminateReason = (UCC_REJECT_OR_TERMINATE_REASON)605;

        [MethodName("DropCall")]
        public bool DropCall()
        {
            // The debugger is created only while debugging is active, so every log line below
            // checks both DebuggingIsActive and debugger != null, and dbgMemberName stays null
            // when there is no debugger.
            IDebugger debugger = null;
            if (Debugger.DebuggingIsActive)
                debugger = Debugger.UserDebugger.StartMemberDebugging();

            string dbgMemberName = debugger?.MemberName;
            // The body runs as a local function so that it can return from several places while
            // the debugger, and the member name passed to StopMemberDebugging in its finally
            // block, stay shared with this outer method.
            bool functionReturnValue = false;
            bool localDropCall()
            {
                // CallHandle first holds the session count and is then reused for the key chosen
                // to drop.
                var CallHandle = default(int);
                bool Flag = default(bool);

                // Exceptions raised inside the inner try are swallowed there and give a false
                // result. The outer catch mostly sees failures from the lines before the inner
                // try, and only that catch can rethrow when Debugger.ThrowOnException is set.
                try
                {
                    if (Debugger.DebuggingIsActive && debugger != null )
                        debugger.Information("Entered Function");

                    // Both consultative-transfer flags are cleared before anything is dropped, so
                    // they stay cleared even when the drop fails or there is nothing to drop.
                    consultativeTransferActive = false;
                    IsReadyToExecuteConsultativeTransfer = false;
                    try
                    {
                       
                        // With no sessions there is nothing to end. The method still sends an Idle
                        // state and returns true.
                        CallHandle = GetSessions().GetCallSessions().Count;
                        if (CallHandle < 1)
                        {
                            // nothing to drop, we are done.
                            consultativeTransferActive = false;                  
                            // CallHandle still holds the count here, so the idle notification
                            // below uses 0 + MinimumCallHandleValue, which is
                            // MinimumCallHandleValue itself. No presence is published on this
                            // path.
                            if (Debugger.DebuggingIsActive && debugger != null)
                                debugger.Information("Call Handle < 1");
                            // Notify TSM and the sofphone that we are now idle..
                            callStateHandler(CallHandle + MinimumCallHandleValue, LineCallState.Idle);
                            Flag = true;
                            return Flag;
                        }
                        else
                        {
                            // Process to "drop" call here..
                            CallHandle = FindLastActiveCallKey();
                            // The key from FindLastActiveCallKey is used only if the table holds
                            // it. Otherwise the else branch below logs every entry and raises a
                            // notification, and the method still goes on to the empty-table check
                            // and returns true.
                            if (GetSessions().GetCallSessions().ContainsKey(CallHandle))
                            {
                                if (Debugger.DebuggingIsActive && debugger != null)
                                    debugger.Information("Found CallHandle: \"" + CallHandle);
                                OcsCallSession call = GetSessions().GetCallSessions()[CallHandle];

                                // A mismatch between the dictionary key and the session's own
                                // CallId is only logged; processing continues. Each removal below
                                // passes call.CallId().
                                if (call.CallId() != CallHandle)
                                    if (Debugger.DebuggingIsActive && debugger != null)
                                        debugger.Information("Call Handle \"" + call.CallId() + "\" mismatches the CallHandle \"" + CallHandle + "\"");


                                // When AreParticipantsTerminated is true, the session is
                                // terminated without a local try. A failure here lands in the
                                // inner catch and the method returns false without removing the
                                // entry.
                                if ( call.AreParticipantsTerminated())
                                {
                                    if (Debugger.DebuggingIsActive && debugger != null)
                                        debugger.Information("Call is CONFERENCE type call");
                                    call.Session().Terminate(TerminateReason, null);
                                    if (Debugger.DebuggingIsActive && debugger != null)
                                        debugger.Information("Conversation Terminated");
                                    // The Remove result is ignored on this path. The listing that
                                    // follows is written only to the debug log.
                                    GetSessions().GetCallSessions().Remove(call.CallId());
                                    if (Debugger.DebuggingIsActive && debugger != null)
                                    {
                                        debugger.Information("Removed from queue - Remainder:" + GetSessions().GetCallSessions().Count);
                                        var sKey = "";
                                        // Walks callLayer's table and logs each remaining key with
                                        // its local and remote participant URIs, using an empty
                                        // text where a participant is null.
                                        foreach (KeyValuePair<int, OcsCallSession> item in callLayer.GetCallSessions())
                                        {
                                            var line = "CallKey: " + item.Key + "-" + item.Value + " - To/from:" + (item.Value.LocalParticipant() != null ? ((IUccUri)item.Value.LocalParticipant().Uri).Value : sKey) + " To:" + (item.Value.RemoteParticipant() != null ? ((IUccUri)item.Value.RemoteParticipant().Uri).Value : sKey) + " Uuname: ";
                                            debugger.Information(line);
                                        }
                                        debugger.Information("------------------------------------------------------------------");
                                    }
                                }
                                else
                                {
                                    if (Debugger.DebuggingIsActive && debugger != null)
                                    {
                                        debugger.Information("Call is established");
                                        debugger.Information("Calling \"call.ChatRequest.Terminate\"");

                                    }
                                    // With no IncomingEvent, the session is ended with Terminate.
                                    // A failure is reported through RaiseNotify, and the entry is
                                    // removed from the table either way.
                                    if (call.IncomingEvent() == null)
                                    {
                                        if (Debugger.DebuggingIsActive && debugger != null)
                                            debugger.Information("call.ChatRequest is null");
                      
                                        try
                                        {
                                            if (Debugger.DebuggingIsActive && debugger != null)
                                                debugger.Information("Conversation Count is:" + call.Session().Participants.Count);
                                            call.Session().Terminate(TerminateReason, null);
                                        }
                                        catch
                                        {
                                            RaiseNotify("Error Dropping Call #", true);
                                        }
                                        if (Debugger.DebuggingIsActive && debugger != null)
                                            debugger.Information("Removing callhandle #" + call.CallId() + " from VBtoOCS.ActiveCalls");
                                        // Remove returns false when the key is not in the table.
                                        // The entries still present are then dumped to the debug
                                        // log for diagnosis.
                                        if (!GetSessions().GetCallSessions().Remove(call.CallId()))
                                        {
                                            if (Debugger.DebuggingIsActive && debugger != null)
                                                debugger.Information("Unable to Remove callhandle #" + call.CallId() + " from VBtoOCS.ActiveCalls");
                                            if (Debugger.DebuggingIsActive && debugger != null)
                                            {
                                                var sKey = "";
                                                foreach (KeyValuePair<int, OcsCallSession> item in callLayer.GetCallSessions())
                                                {
                                                    var line = "CallKey: " + item.Key + "-" + item.Value + " - To/from:" + (item.Value.LocalParticipant() != null ? ((IUccUri)item.Value.LocalParticipant().Uri).Value : sKey) + " To:" + (item.Value.RemoteParticipant() != null ? ((IUccUri)item.Value.RemoteParticipant().Uri).Value : sKey) + " Uuname: ";
                                                    debugger.Information(line);
                                                }
                                                debugger.Information("------------------------------------------------------------------");
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // With an IncomingEvent present, the request is rejected
                                        // first. If Reject throws, the code falls back to
                                        // terminating the session, and if that also throws it
                                        // raises a notification and carries on.
                                        if (Debugger.DebuggingIsActive && debugger != null)
                                            debugger.Information("call.ChatRequest is not null");
                                        try
                                        {
                                            call.IncomingEvent().Reject(TerminateReason);
                                        }
                                        catch
                                        {
                                            // what the hell, now we reject
                                            // we'll cancel...
                                            try
                                            {
                                                if (Debugger.DebuggingIsActive && debugger != null)
                                                    debugger.Information("Exception NOM NOM NOM NOM NOM =======>  Rejecting Request");
                                                call.Session().Terminate(TerminateReason, null);
                                                if (Debugger.DebuggingIsActive && debugger != null)
                                                    debugger.Information("Conversation Terminated");
                                            }
                                            catch (Exception e)
                                            {
                                                if (Debugger.DebuggingIsActive && debugger != null)
                                                    debugger.Error("Unable to terminate conversation object:" + e.Message, e);
                                                // Doesn't Matter, just keep going..
                                                RaiseNotify("Error Dropping Call #", true);
                                            }

                                        }
                                        // The entry is removed whatever the outcome of the reject
                                        // or terminate above, so a session that could not be ended
                                        // on the wire still leaves the table.
                                        if (Debugger.DebuggingIsActive && debugger != null)
                                            debugger.Information("Removing callhandle #" + call.CallId() + " from VBtoOCS.ActiveCalls");
                                        // A failed removal is only logged here. It does not change
                                        // the result.
                                        if (!GetSessions().GetCallSessions().Remove(call.CallId()))
                                        {
                                            if (Debugger.DebuggingIsActive && debugger != null)
                                                debugger.Information("Unable to Remove callhandle #" + call.CallId() + " from VBtoOCS.ActiveCalls");
                                            if (Debugger.DebuggingIsActive && debugger != null)
                                            {
                                                foreach (KeyValuePair<int, OcsCallSession> item in GetSessions().GetCallSessions())
                                                {
                                                    debugger.Information("CallKey1: " + item.Key + "-" + item.Value + " Uuname: ");
                                                }
                                                debugger.Information("------------------------------------------------------------------");
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // This path is reached when the chosen key is not in the table.
                                // RaiseNotify carries the key so the request can be traced.
                                if (Debugger.DebuggingIsActive && debugger != null)
                                    debugger.Information("CallHandle: \"" + CallHandle);
                                if (Debugger.DebuggingIsActive && debugger != null)
                                {
                                    foreach (KeyValuePair<int, OcsCallSession> item in GetSessions().GetCallSessions())
                                    {
                                        debugger.Information("CallKey1: " + item.Key + "-" + item.Value + " Uuname: ");
                                    }
                                    debugger.Information("------------------------------------------------------------------");
                                }
                                RaiseNotify("Received DropCall Request for Non Existent CallHandle:" + CallHandle, true);
                            }
                            // Only when the table is empty afterwards does the line go idle. The
                            // notification uses CallHandle + MinimumCallHandleValue, so key 4
                            // would give 4 + MinimumCallHandleValue. callId is then zeroed and
                            // presence set to Available. If other sessions remain, none of this
                            // happens.
                            if (GetSessions().GetCallSessions().Count == 0)
                            {
                                if (Debugger.DebuggingIsActive && debugger != null)
                                    debugger.Information("Active calls = 0");
                                // if we hit here -- the call is done!
                                // Notify TSM and the softphone that we are now idle..
                                callStateHandler(CallHandle + MinimumCallHandleValue, LineCallState.Idle);
                                callId = 0;
                                if (Debugger.DebuggingIsActive && debugger != null)
                                    debugger.Information("Setting Presence to \"Available\"");
                                GetSessions().PublishAvailability(OcsManager.PresenceAvailability.Available);
                            }
                            // Flag is true on every path that reaches this line, including the one
                            // where the key was not found.
                            Flag = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception from the drop steps is logged and turned into a false
                        // result. It is not rethrown, even when ThrowOnException is set.
                        if (Debugger.DebuggingIsActive && debugger != null)
                            debugger.Error("End Function Returned:" + Flag, ex);
                        Flag = false;
                    }
                    // The result is written into the member name, so StopMemberDebugging in the
                    // finally block records it.
                    if (Debugger.DebuggingIsActive && debugger != null)
                        dbgMemberName = "End Function Returned:" + Flag;
                    return Flag;
                }
                catch (Exception ex)
                {
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Error(ex);
                        // Logs each nested InnerException in turn, outermost first, until the
                        // chain ends.
                        for (Exception innerEx = ex.InnerException; innerEx != null; innerEx = innerEx.InnerException)
                            debugger.InnerError(innerEx);
                        debugger.LastException = ex;
                    }
                    // With ThrowOnException set, the exception leaves the method after logging.
                    // The finally block still stops member debugging.
                    if (Debugger.ThrowOnException)
                        throw;
                    if (Debugger.DebuggingIsActive && debugger != null)
                        dbgMemberName = "End Function Returned:False" ;

                    return false;
                }
                finally
                {
                    // Runs on every exit, including a rethrow, so each StartMemberDebugging above
                    // is paired with a stop.
                    if (Debugger.DebuggingIsActive && debugger != null)
                        debugger.StopMemberDebugging(dbgMemberName);
                }
            } // end of local-private function localDropCall

            functionReturnValue = localDropCall();
            return functionReturnValue;
        }

        [MethodName("DropAllCalls")]
        public bool DropAllCalls()
        {
            var Index = default(int);
            IDebugger debugger = null;
            if (Debugger.DebuggingIsActive)
                debugger = Debugger.UserDebugger.StartMemberDebugging();

            string dbgMemberName = debugger?.MemberName;
            bool functionReturnValue = false;
            // Same debugger and local-function layout as DropCall. Flag starts true and only a
            // throwing round clears it.
            bool localDropAll()
            {
                int CallCount = default(int);
                bool Flag = true;
                try
                {
                    if (Debugger.DebuggingIsActive && debugger != null)
                        debugger.Information("Entered Function");
                        
                    // If the table is null the drop loop is skipped, but the state reset below
                    // still runs.
                    if (GetSessions().GetCallSessions() != null)
                    {
                        // CallCount is read once, so the loop runs a fixed number of rounds. For
                        // example, 3 sessions give 3 DropCall calls, each removing at most the one
                        // session it picks. A round whose key is missing removes nothing, and a
                        // session can then be left over.
                        CallCount = GetSessions().GetCallSessions().Count;

                        if (Debugger.DebuggingIsActive && debugger != null)
                            debugger.Information("Found \"" + CallCount + "\" Active Calls.");

                        // Loop through ALL the calls..
                        for (Index = 0; Index < CallCount; Index++)
                        {
                            try
                            {

                                // For some reason OCS Seems to gum up here alot..
                                if (Debugger.DebuggingIsActive && debugger != null)
                                    debugger.Information("Call Round: \" " + (Index + 1) + "\"");

                                // DropCall's return value is discarded. A drop that fails inside
                                // DropCall without throwing leaves Flag true.
                                DropCall();
                            }
                            catch (Exception ex)
                            {
                                // DropCall rethrows only from its own outer catch when
                                // Debugger.ThrowOnException is set, so this catch is reached
                                // mainly in that mode.
                                if (Debugger.DebuggingIsActive && debugger != null)
                                    debugger.Error("Error Dropping calls:" + ex.Message, ex);
                                // Flag starts true, and a round that throws makes this method
                                // return false.
                                Flag = false;
                            }
                        }

                        // Leftover sessions are only reported here. ResetLayer below clears the
                        // table anyway.
                        if ((callLayer.GetCallSessions().Count != 0))
                        {
                            if (Debugger.DebuggingIsActive && debugger != null)
                                debugger.Information("WARN : Active Calls :" + callLayer.GetCallSessions().Count + " - Calls Remaining");
                        }
                    }

                    // Both transfer flags are reset here, after the loop. These are different
                    // members from the consultativeTransferActive field that DropCall clears.
                    if (IsConsultiveTransferCallActive)
                    {
                        IsConsultiveTransferCallActive = false;
                    }

                    if (IsReadyToExecuteConsultativeTransfer)
                    {
                        IsReadyToExecuteConsultativeTransfer = false;
                    }

                    // callId is zeroed before ResetLayer, which zeroes it again after clearing the
                    // table.
                    callId = 0;
                    ResetLayer();

                    // initialized is cleared before CheckConnectionIsUp is called, with this
                    // method's name passed as the caller.
                    initialized = false;
                    CheckConnectionIsUp(false, true, nameof(DropAllCalls));

                    // The return reports only whether any DropCall round threw. The reset steps
                    // above do not affect it.
                    return Flag;
                }
                catch (Exception ex)
                {
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Error(ex);
                        for (Exception innerEx = ex.InnerException; innerEx != null; innerEx = innerEx.InnerException)
                            debugger.InnerError(innerEx);
                        debugger.LastException = ex;
                    }
                    if (Debugger.ThrowOnException)
                        throw;
                    if (Debugger.DebuggingIsActive && debugger != null)
                        dbgMemberName = "End Function Returned:False";

                    return false;
                }
                finally
                {
                    if (Debugger.DebuggingIsActive && debugger != null)
                        debugger.StopMemberDebugging(dbgMemberName);
                }
            } // end localDropAll

            functionReturnValue = localDropAll(); 
            return functionReturnValue;
        }


        /// <summary>
        /// Hold always reports failure by returning false and does nothing else.
        /// </summary>
        public bool HoldCall()
        {
            return false;
        }
        

        /// <summary>
        /// Unhold likewise always returns false.
        /// </summary>
        public bool UnHoldCall() 
        {
            return false;
        }

        /// <summary>
        /// Recording is accepted but ignored. The filename is not used.
        /// </summary>
        public void RecordCall(string filename)
        {
        }
      

        [MethodName("ResetLayer")]
        private void ResetLayer()
        {

            IDebugger debugger = null;
            if (Debugger.DebuggingIsActive)
                debugger = Debugger.UserDebugger.StartMemberDebugging();

            string dbgMemberName = debugger?.MemberName;
            // The inner catch logs and swallows any failure in the reset steps, so the outer
            // catch, and with it the ThrowOnException rethrow, is reached only when that logging
            // itself throws.
            try
            {
                try
                {
                    if (Debugger.DebuggingIsActive && debugger != null)
                        debugger.Information("Entered Function");

                    // Both session flags are cleared before the table is emptied, so the layer
                    // starts the next call from a known state.
                    GetSessions().SetCallCapped(false);
                    GetSessions().SetTelDeferred(false);
                    consultativeTransferActive = false;

                    // The table is cleared in place rather than dropped session by session.
                    // Nothing is terminated or rejected here.
                    if (GetSessions().GetCallSessions() != null)
                        GetSessions().GetCallSessions().Clear();

                    callId = 0;

                    // autoReconnect is switched back on as part of the reset.
                    autoReconnect = true;

                    if (Debugger.DebuggingIsActive && debugger != null)
                        debugger.Information("Notifying OCSLineCallUpdate");
                    // The sessions are already gone, so the idle notification uses a fixed handle
                    // one below MaximumCallHandleValue rather than one derived from a session key.
                    callStateHandler(MaximumCallHandleValue - 1, LineCallState.Idle);

                    if (Debugger.DebuggingIsActive && debugger != null)
                        debugger.Information("Setting Presence to \"Available\"");
                    GetSessions().PublishAvailability(OcsManager.PresenceAvailability.Available);
                   
                    // ShutDown is called last, only when the session layer is not enabled, and
                    // only after the table, callId and presence have been reset.
                    if (!GetSessions().IsEnabled())
                    {
                        if (Debugger.DebuggingIsActive && debugger != null)
                            debugger.Information("Shutting down plugin");
                        ShutDown();
                    }

                }
                catch (Exception ex)
                {
                    if (Debugger.DebuggingIsActive && debugger != null)
                        debugger.Error("Failed to reset OCS layer.", ex);
                }
            }
            catch (Exception ex)
            {
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error(ex);
                    for (Exception innerEx = ex.InnerException; innerEx != null; innerEx = innerEx.InnerException)
                        debugger.InnerError(innerEx);
                    debugger.LastException = ex;
                }
                if (Debugger.ThrowOnException)
                    throw;
            }
            finally
            {
                if (Debugger.DebuggingIsActive && debugger != null)
                    debugger.StopMemberDebugging(dbgMemberName);
            }
        }

        [MethodName("OCSDropCall")]
        public bool OCSDropCall(int key)
        {
            // LClientCall is declared outside the local function and assigned only when the key
            // exists.
            OcsCallSession LClientCall = default;

            IDebugger debugger = null;
            if (Debugger.DebuggingIsActive)
                debugger = Debugger.UserDebugger.StartMemberDebugging();

            string dbgMemberName = debugger?.MemberName;
            bool functionReturnValue = false;
            bool localOCSDropCall()
            {
                bool Flag = default;

                try
                {

                    // The consultative-transfer field is cleared even when the key is missing and
                    // the method returns false.
                    consultativeTransferActive = false;

                    // Unlike DropCall, a missing key is only logged and gives false. No
                    // notification is raised.
                    if (!GetSessions().GetCallSessions().ContainsKey(key))
                    {
                        if (Debugger.DebuggingIsActive && debugger != null)
                            debugger.Information("Warn: Attempted to drop Key #" + key + ", but that key wasn't there");
                        Flag = false;
                    }
                    else
                    {
                        LClientCall = GetSessions().GetCallSessions()[key];
                        // Same three paths as DropCall, but every removal here uses the passed key
                        // rather than the session's CallId.
                        if (LClientCall.AreParticipantsTerminated())
                        {
                            if (Debugger.DebuggingIsActive && debugger != null)
                                debugger.Information("Call is CONFERENCE type call");
                            // On the AreParticipantsTerminated path a failed Terminate is only
                            // logged. The other paths also raise a notification.
                            try
                            {
                                LClientCall.Session().Terminate(TerminateReason, null);
                            }
                            catch (Exception lException)
                            {
                                if (Debugger.DebuggingIsActive && debugger != null)
                                    debugger.Error("Error:", lException);
                            }

                            // The key is removed whether or not Terminate succeeded.
                            GetSessions().GetCallSessions().Remove(key);
                        }
                        else
                        {
                            if (Debugger.DebuggingIsActive && debugger != null)
                                debugger.Information("Call is established.");
                            // With no IncomingEvent the session is terminated. A failure is logged
                            // and reported through RaiseNotify before the key is removed.
                            if (LClientCall.IncomingEvent() == null)
                            {
                                try
                                {
                                    if (Debugger.DebuggingIsActive && debugger != null)
                                        debugger.Information("chatRequest is null.");
                                    LClientCall.Session().Terminate(TerminateReason, null);
                                }
                                catch (Exception lException)
                                {
                                    if (Debugger.DebuggingIsActive && debugger != null)
                                        debugger.Error("Error:", lException);
                                    RaiseNotify("Error Dropping Call #", true);
                                }

                                GetSessions().GetCallSessions().Remove(key);
                            }
                            else
                            {
                                try
                                {
                                    if (Debugger.DebuggingIsActive && debugger != null)
                                        debugger.Information("Calling chatRequest.Terminate");
                                    // Reject is tried first. If it throws, the session is
                                    // terminated instead, and only when both fail is RaiseNotify
                                    // called.
                                    LClientCall.IncomingEvent().Reject(TerminateReason);
                                }
                                catch (Exception lException)
                                {
                                    try
                                    {
                                        if (Debugger.DebuggingIsActive && debugger != null)
                                            debugger.Error("Error:", lException);
                                        LClientCall.Session().Terminate(TerminateReason, null);
                                        if (Debugger.DebuggingIsActive && debugger != null)
                                            debugger.Information("chatRequest.Reject Success");
                                    }
                                    catch (Exception lexception)
                                    {
                                        if (Debugger.DebuggingIsActive && debugger != null)
                                            debugger.Error("Error:", lexception);
                                        RaiseNotify("Error Dropping Call #", true);
                                    }
                                }

                                // Removal happens after both the reject and the terminate
                                // fallback, whichever of them succeeded.
                                GetSessions().GetCallSessions().Remove(key);
                            }
                        }

                        // The empty-table check reads callLayer's table. The drop steps above used
                        // GetSessions().
                        if (callLayer.GetCallSessions().Count == 0)
                        {
                            if (Debugger.DebuggingIsActive && debugger != null)
                                debugger.Information("Active calls is 0.");
                            // The idle handle here is key + handleOffset, so key 2 gives 2 +
                            // handleOffset. DropCall adds MinimumCallHandleValue instead.
                            callStateHandler(key + handleOffset, LineCallState.Idle);
                            callId = 0;

                            if (Debugger.DebuggingIsActive && debugger != null)
                                debugger.Information("Set Presence to \"Available\"");

                            GetSessions().PublishAvailability(OcsManager.PresenceAvailability.Available);
                        }
                        // Once the key was found, the result is true regardless of whether Reject
                        // or Terminate failed.
                        Flag = true;
                    }
                    if (Debugger.DebuggingIsActive && debugger != null)
                        dbgMemberName = "End Function Returned:" + Flag;
                    return Flag;
                }
                catch (Exception ex)
                {
                    // Same logging as DropCall: the exception and each InnerException are logged,
                    // and LastException is recorded before the optional rethrow.
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Error(ex);
                        for (Exception innerEx = ex.InnerException; innerEx != null; innerEx = innerEx.InnerException)
                            debugger.InnerError(innerEx);
                        debugger.LastException = ex;
                    }
                    if (Debugger.ThrowOnException)
                        throw;
                    if (Debugger.DebuggingIsActive && debugger != null)
                        dbgMemberName = "End Function Returned:False" ;

                    return false;
                }
                finally
                {
                    // Stops member debugging on every exit, passing the result text set above when
                    // there is one.
                    if (Debugger.DebuggingIsActive && debugger != null)
                        debugger.StopMemberDebugging(dbgMemberName);
                }
            } // end OCSDropCall

            functionReturnValue = localOCSDropCall();
            return functionReturnValue;
        }
    }
}
