/*
 * Wraps one Lync client conversation as a numbered line call and turns the client's events into
 * notifications for subscribers. A caller builds the object from a Conversation, sets CallID, and
 * calls RegisterConversationEvents, which attaches the private handlers to the conversation, its
 * audio/video modality and that modality's audio channel. The modality handler sets
 * IsActiveConversation when the modality connects and clears it when it disconnects. The
 * conversation and participant handlers act only while that flag is set, so the flag and
 * TransferInProgress are the state these handlers share. Call state, caller details and new
 * participants go out through delegate-backed events. Two lists track which conversation and
 * modality actions the client currently allows, and the URI helpers build the caller text from the
 * participant list.
 */
namespace ALVORIA.LyncWrapper
{
    using Microsoft.Lync.Model.Conversation;
    using Microsoft.Lync.Model.Conversation.AudioVideo;
    using ALVORIA.CrmDataProvider.BrimeZa;
    using ALVORIA.PluginInterfaces.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Binds one Conversation to a call number. The handlers read MyConversation and CallID when an
    /// event arrives, so both must be set before the client raises events for this call.
    /// </summary>
    public class LyncConversation
    {
        /// <summary>
        /// Backing field for RequestDropCallEvent. It is null while no handler is attached.
        /// </summary>
        private LyncConversation.LyncDropCallEventHandler requestDropCallHandler;
        /// <summary>
        /// Backing field for ConvOnCallStateEvent. The handlers invoke this field directly rather
        /// than through a null-checked raise, so a subscriber has to be attached before the call
        /// connects or terminates. Otherwise the invocation throws, and the exception goes through
        /// the handler's catch block.
        /// </summary>
        private LyncConversation.LyncCallStateEventHandler callStateHandler;
        /// <summary>
        /// Backing field for ConvOnCallStateInfoEvent. It is invoked directly, and only by the
        /// modality handler when the modality reaches Connected.
        /// </summary>
        private LyncConversation.LyncCallStateInfoEventHandler callStateInfoHandler;
        /// <summary>
        /// Backing field for SignalParticipantInfoEvent. It is invoked directly for each remote
        /// participant added while IsActiveConversation is true.
        /// </summary>
        private LyncConversation.SignalParticipantInfoEventHandler participantInfoHandler;
        /// <summary>
        /// Thread-safe event built by hand. Each accessor below uses the same compare-and-swap loop
        /// over its backing field instead of a lock.
        /// </summary>
        public event LyncConversation.LyncDropCallEventHandler RequestDropCallEvent
        {
            // Lock-free add. Take a snapshot of the field, combine it with the new handler, and
            // let CompareExchange store the result only if the field still holds the snapshot. If
            // another thread changed the field in between, CompareExchange returns the newer value
            // and the loop retries with it, so no concurrent subscription is lost. Combining with
            // a null field simply yields value.
            add {
                LyncConversation.LyncDropCallEventHandler expected;
                LyncConversation.LyncDropCallEventHandler current = this.requestDropCallHandler;
                do
                {
                    expected = current;
                    LyncConversation.LyncDropCallEventHandler combined = (LyncConversation.LyncDropCallEventHandler) Delegate.Combine(expected, value);
                    current = System.Threading.Interlocked.CompareExchange<LyncConversation.LyncDropCallEventHandler>(ref this.requestDropCallHandler, combined, expected);
                }
                while (current != expected);
            }
            // Same retry loop for removal. Delegate.Remove drops the last matching occurrence from
            // the invocation list. Removing a handler that was never added leaves the field
            // unchanged, and removing the only handler sets the field back to null.
            remove {
                LyncConversation.LyncDropCallEventHandler expected;
                LyncConversation.LyncDropCallEventHandler current = this.requestDropCallHandler;
                do
                {
                    expected = current;
                    LyncConversation.LyncDropCallEventHandler remaining = (LyncConversation.LyncDropCallEventHandler) Delegate.Remove(expected, value);
                    current = System.Threading.Interlocked.CompareExchange<LyncConversation.LyncDropCallEventHandler>(ref this.requestDropCallHandler, remaining, expected);
                }
                while (current != expected);
            }
        }

        /// <summary>
        /// Same compare-and-swap accessors, over callStateHandler. Subscribers receive the CallID
        /// and a LineCallState.
        /// </summary>
        public event LyncConversation.LyncCallStateEventHandler ConvOnCallStateEvent
        {
            add {
                LyncConversation.LyncCallStateEventHandler expected;
                LyncConversation.LyncCallStateEventHandler current = this.callStateHandler;
                do
                {
                    expected = current;
                    LyncConversation.LyncCallStateEventHandler combined = (LyncConversation.LyncCallStateEventHandler) Delegate.Combine(expected, value);
                    current = System.Threading.Interlocked.CompareExchange<LyncConversation.LyncCallStateEventHandler>(ref this.callStateHandler, combined, expected);
                }
                while (current != expected);
            }
            remove {
                LyncConversation.LyncCallStateEventHandler expected;
                LyncConversation.LyncCallStateEventHandler current = this.callStateHandler;
                do
                {
                    expected = current;
                    LyncConversation.LyncCallStateEventHandler remaining = (LyncConversation.LyncCallStateEventHandler) Delegate.Remove(expected, value);
                    current = System.Threading.Interlocked.CompareExchange<LyncConversation.LyncCallStateEventHandler>(ref this.callStateHandler, remaining, expected);
                }
                while (current != expected);
            }
        }

        /// <summary>
        /// Same compare-and-swap accessors, over callStateInfoHandler.
        /// </summary>
        public event LyncConversation.LyncCallStateInfoEventHandler ConvOnCallStateInfoEvent
        {
            add {
                LyncConversation.LyncCallStateInfoEventHandler expected;
                LyncConversation.LyncCallStateInfoEventHandler current = this.callStateInfoHandler;
                do
                {
                    expected = current;
                    LyncConversation.LyncCallStateInfoEventHandler combined = (LyncConversation.LyncCallStateInfoEventHandler) Delegate.Combine(expected, value);
                    current = System.Threading.Interlocked.CompareExchange<LyncConversation.LyncCallStateInfoEventHandler>(ref this.callStateInfoHandler, combined, expected);
                }
                while (current != expected);
            }
            remove {
                LyncConversation.LyncCallStateInfoEventHandler expected;
                LyncConversation.LyncCallStateInfoEventHandler current = this.callStateInfoHandler;
                do
                {
                    expected = current;
                    LyncConversation.LyncCallStateInfoEventHandler remaining = (LyncConversation.LyncCallStateInfoEventHandler) Delegate.Remove(expected, value);
                    current = System.Threading.Interlocked.CompareExchange<LyncConversation.LyncCallStateInfoEventHandler>(ref this.callStateInfoHandler, remaining, expected);
                }
                while (current != expected);
            }
        }

        /// <summary>
        /// Same compare-and-swap accessors, over participantInfoHandler. Subscribers receive the
        /// Participant object itself.
        /// </summary>
        public event LyncConversation.SignalParticipantInfoEventHandler SignalParticipantInfoEvent
        {
            add {
                LyncConversation.SignalParticipantInfoEventHandler expected;
                LyncConversation.SignalParticipantInfoEventHandler current = this.participantInfoHandler;
                do
                {
                    expected = current;
                    LyncConversation.SignalParticipantInfoEventHandler combined = (LyncConversation.SignalParticipantInfoEventHandler) Delegate.Combine(expected, value);
                    current = System.Threading.Interlocked.CompareExchange<LyncConversation.SignalParticipantInfoEventHandler>(ref this.participantInfoHandler, combined, expected);
                }
                while (current != expected);
            }
            remove {
                LyncConversation.SignalParticipantInfoEventHandler expected;
                LyncConversation.SignalParticipantInfoEventHandler current = this.participantInfoHandler;
                do
                {
                    expected = current;
                    LyncConversation.SignalParticipantInfoEventHandler remaining = (LyncConversation.SignalParticipantInfoEventHandler) Delegate.Remove(expected, value);
                    current = System.Threading.Interlocked.CompareExchange<LyncConversation.SignalParticipantInfoEventHandler>(ref this.participantInfoHandler, remaining, expected);
                }
                while (current != expected);
            }
        }

        /// <summary>
        /// Leaves MyConversation unset and does not create the two action lists; only the other
        /// constructor creates them.
        /// </summary>
        public LyncConversation()
        {
        }

        /// <summary>
        /// Stores the conversation, starts with empty action lists, and clears the transfer flag,
        /// so the availability handlers can add to the lists from the first event on. It subscribes
        /// to nothing; RegisterConversationEvents does that.
        /// </summary>
        [MethodName("LyncConversation")]
        public LyncConversation(Conversation inConversation)
        {
            // Debugging pattern used by most members here. A debug session opens only when
            // debugging is globally active, and each log call checks the global flag and the
            // session again.
            IDebugger debug = null;
            if (Debugger.DebuggingIsActive)
            {
                debug = Debugger.UserDebugger.StartMemberDebugging("LyncConversation", null);
            }
            try
            {
                this.MyConversation = inConversation;
                if (Debugger.DebuggingIsActive && (debug != null))
                {
                    debug.Information("Entry");
                }
                this.SetAvailableModalityActions(new List<ModalityAction>());
                this.SetAvailableConversationActions(new List<ConversationAction>());
                this.TransferInProgress = false;
                if (Debugger.DebuggingIsActive && (debug != null))
                {
                    debug.Information("Exit");
                }
            }
            catch (Exception exception)
            {
                // Logs the exception and its whole InnerException chain, then keeps it as
                // LastException for later inspection.
                if (Debugger.DebuggingIsActive && (debug != null))
                {
                    debug.Error(exception);
                    for (Exception innerException = exception.InnerException; innerException != null; innerException = innerException.InnerException)
                    {
                        debug.InnerError(innerException);
                    }
                    debug.LastException = exception;
                }
                // When ThrowOnException is false, the exception is swallowed, "Rethrow: False" is
                // logged, and the method returns normally.
                if (Debugger.ThrowOnException)
                {
                    throw exception;
                }
                if (Debugger.DebuggingIsActive && (debug != null))
                {
                    debug.Information("Rethrow: False");
                }
            }
            finally
            {
                // The finally block closes the debug session on every path, including the rethrow.
                if (Debugger.DebuggingIsActive && (debug != null))
                {
                    debug.StopMemberDebugging();
                }
            }
        }

        #region Enums

        /// <summary>
        /// Direction of the call relative to the local user.
        /// </summary>
        public enum eCallDirection
        {
            Incoming,
            Outgoing
        }

        #endregion Enums

        /// <summary>
        /// Only the constructor calls these setters. The public properties have no setter, but they
        /// hand out the live List, so callers can still change its contents.
        /// </summary>
        private void SetAvailableModalityActions(List<ModalityAction> inValue)
        {
            this.availableModalityActions = inValue;
        }

        private void SetAvailableConversationActions(List<ConversationAction> inValue)
        {
            this.availableConversationActions = inValue;
        }

        /// <summary>
        /// Returns true when every participant of conv is also in this conversation's participant
        /// list. It is a containment test, not a two-way comparison. Extra participants on this
        /// side don't change the result, and a conv with an empty participant list gives true. It
        /// returns false at once for a null conv or a null participant collection.
        /// </summary>
        public bool IsEqual(Conversation conv)
        {
            if ((conv == null) || (conv.Participants == null))
            {
                return false;
            }
            bool allContained = true;
            foreach (Participant participant in conv.Participants)
            {
                // Because of the && short-circuit, Contains is no longer called after the first
                // miss, but the loop still walks every participant. Example: if conv holds A and B
                // and this conversation holds A, B and C, the result is true; if conv holds A and
                // D, it is false.
                allContained = allContained && this.MyConversation.Participants.Contains(participant);
            }
            return allContained;
        }

        /// <summary>
        /// Attaches this object's handlers to the given conversation. The handlers then work on
        /// MyConversation, not on the sender, so source should be the same conversation passed to
        /// the constructor.
        /// </summary>
        [MethodName("RegisterConversationEvents")]
        public void RegisterConversationEvents(Conversation source)
        {
            IDebugger debug = null;
            if (Debugger.DebuggingIsActive)
            {
                debug = Debugger.UserDebugger.StartMemberDebugging("RegisterConversationEvents", null);
            }
            try
            {
                // Assumes the AudioVideo entry is an AVModality. A failed cast, or a failure while
                // reading AudioChannel, reaches the catch block before any handler has been
                // attached.
                AVModality modality = (AVModality) source.Modalities[ModalityTypes.AudioVideo];
                AudioChannel audioChannel = modality.AudioChannel;
                if (Debugger.DebuggingIsActive && (debug != null))
                {
                    // Diagnostic only. Lists the remote participants, skipping the local user,
                    // with the conversation and modality states at the time of registration.
                    IEnumerable<Participant> enumerable = from p in source.Participants
                                                          where !p.IsSelf
                                                          select p;
                    string participantUris = string.Empty;
                    foreach (Participant participant in enumerable)
                    {
                        // Each URI is followed by "; ", so two remote participants log as "sip:a;
                        // sip:b; ", trailing separator included.
                        participantUris = participantUris + participant.Contact.Uri + "; ";
                    }
                    debug.Information("Participants: " + participantUris);
                    debug.Information("Conversation state: " + source.State.ToString());
                    debug.Information("Modality state: " + modality.State.ToString());
                }
                if (Debugger.DebuggingIsActive && (debug != null))
                {
                    debug.Information("entry");
                }
                // Eight subscriptions: four on the conversation, two on the AV modality and two on
                // its audio channel. Calling this twice for the same source attaches each handler
                // twice, and each event would then run its handler twice.
                source.StateChanged += new EventHandler<ConversationStateChangedEventArgs>(this.conversation_StateChanged);
                source.ParticipantAdded += new EventHandler<ParticipantCollectionChangedEventArgs>(this.conversation_ParticipantAdded);
                source.ParticipantRemoved += new EventHandler<ParticipantCollectionChangedEventArgs>(this.conversation_ParticipantRemoved);
                source.ActionAvailabilityChanged += new EventHandler<ConversationActionAvailabilityEventArgs>(this.conversation_ActionAvailabilityChanged);
                modality.ActionAvailabilityChanged += new EventHandler<ModalityActionAvailabilityChangedEventArgs>(this.avModality_ActionAvailabilityChanged);
                modality.ModalityStateChanged += new EventHandler<ModalityStateChangedEventArgs>(this.avModality_ModalityStateChanged);
                audioChannel.ActionAvailabilityChanged += new EventHandler<ChannelActionAvailabilityEventArgs>(this.audioChannel_ActionAvailabilityChanged);
                audioChannel.StateChanged += new EventHandler<ChannelStateChangedEventArgs>(this.audioChannel_StateChanged);
                if (Debugger.DebuggingIsActive && (debug != null))
                {
                    debug.Information("Exit");
                }
            }
            catch (Exception exception)
            {
                if (Debugger.DebuggingIsActive && (debug != null))
                {
                    debug.Error(exception);
                    for (Exception innerException = exception.InnerException; innerException != null; innerException = innerException.InnerException)
                    {
                        debug.InnerError(innerException);
                    }
                    debug.LastException = exception;
                }
                if (Debugger.ThrowOnException)
                {
                    throw exception;
                }
                if (Debugger.DebuggingIsActive && (debug != null))
                {
                    debug.Information("Rethrow: False");
                }
            }
            finally
            {
                if (Debugger.DebuggingIsActive && (debug != null))
                {
                    debug.StopMemberDebugging();
                }
            }
        }

        /// <summary>
        /// Detaches the eight handlers that RegisterConversationEvents attached to the same source.
        /// </summary>
        [MethodName("UnregisterConversationEvents")]
        public void UnregisterConversationEvents(Conversation source)
        {
            IDebugger debug = null;
            if (Debugger.DebuggingIsActive)
            {
                debug = Debugger.UserDebugger.StartMemberDebugging("UnregisterConversationEvents", null);
            }
            try
            {
                // The modality and audio channel are looked up again rather than remembered, so
                // the removals act on whatever objects the conversation returns at this moment.
                AVModality modality = (AVModality) source.Modalities[ModalityTypes.AudioVideo];
                AudioChannel audioChannel = modality.AudioChannel;
                if (Debugger.DebuggingIsActive && (debug != null))
                {
                    debug.Information("Conversation state: " + source.State.ToString());
                    debug.Information("Modality state: " + modality.State.ToString());
                }
                if (Debugger.DebuggingIsActive && (debug != null))
                {
                    debug.Information("Entry");
                }
                // Removal works with fresh delegate instances because delegates with the same
                // target and method compare equal. Removing a handler that is not attached has no
                // effect.
                source.StateChanged -= new EventHandler<ConversationStateChangedEventArgs>(this.conversation_StateChanged);
                source.ParticipantAdded -= new EventHandler<ParticipantCollectionChangedEventArgs>(this.conversation_ParticipantAdded);
                source.ParticipantRemoved -= new EventHandler<ParticipantCollectionChangedEventArgs>(this.conversation_ParticipantRemoved);
                source.ActionAvailabilityChanged -= new EventHandler<ConversationActionAvailabilityEventArgs>(this.conversation_ActionAvailabilityChanged);
                modality.ActionAvailabilityChanged -= new EventHandler<ModalityActionAvailabilityChangedEventArgs>(this.avModality_ActionAvailabilityChanged);
                modality.ModalityStateChanged -= new EventHandler<ModalityStateChangedEventArgs>(this.avModality_ModalityStateChanged);
                audioChannel.ActionAvailabilityChanged -= new EventHandler<ChannelActionAvailabilityEventArgs>(this.audioChannel_ActionAvailabilityChanged);
                audioChannel.StateChanged -= new EventHandler<ChannelStateChangedEventArgs>(this.audioChannel_StateChanged);
                if (Debugger.DebuggingIsActive && (debug != null))
                {
                    debug.Information("Exit");
                }
            }
            catch (Exception exception)
            {
                if (Debugger.DebuggingIsActive && (debug != null))
                {
                    debug.Error(exception);
                    for (Exception innerException = exception.InnerException; innerException != null; innerException = innerException.InnerException)
                    {
                        debug.InnerError(innerException);
                    }
                    debug.LastException = exception;
                }
                if (Debugger.ThrowOnException)
                {
                    throw exception;
                }
                if (Debugger.DebuggingIsActive && (debug != null))
                {
                    debug.Information("Rethrow: False");
                }
            }
            finally
            {
                if (Debugger.DebuggingIsActive && (debug != null))
                {
                    debug.StopMemberDebugging();
                }
            }
        }

        /// <summary>
        /// Reports the end of the call and finishes a consultation transfer, based on the
        /// conversation's own state. It does nothing until the modality handler has marked the
        /// conversation active.
        /// </summary>
        [MethodName("conversation_StateChanged")]
        private void conversation_StateChanged(object sender, ConversationStateChangedEventArgs e)
        {
            IDebugger debug = null;
            if (Debugger.DebuggingIsActive)
            {
                debug = Debugger.UserDebugger.StartMemberDebugging("conversation_StateChanged", null);
            }
            try
            {
                if (Debugger.DebuggingIsActive && (debug != null))
                {
                    debug.Information("Event: ConversationStateChanged; CallID: " + this.CallID.ToString() + "; Old state: " + e.OldState.ToString() + "; New state: " + e.NewState.ToString());
                }
                // A conversation that never connected is ignored here. Its drop from Connecting is
                // reported by avModality_ModalityStateChanged instead.
                if (this.IsActiveConversation)
                {
                    // While a transfer is in progress, three states are handled: Inactive is only
                    // logged, Active may resume the held call, and Terminated ends the line call.
                    if (this.TransferInProgress)
                    {
                        if (Debugger.DebuggingIsActive && (debug != null))
                        {
                            debug.Information("Event: ConversationStateChanged; Transfer ConvState...");
                        }
                        if (e.NewState == ConversationState.Inactive)
                        {
                            if (Debugger.DebuggingIsActive && (debug != null))
                            {
                                debug.Information("Event: ConversationStateChanged; ... transfer completed");
                            }
                        }
                        else if (e.NewState == ConversationState.Active)
                        {
                            // Resumes the held call once the conversation is active again and the
                            // AV modality offers Retrieve or Resume. BeginRetrieve is used in both
                            // cases, with EndRetrieve as its completion callback. The transfer
                            // flag is cleared only on this path, so an Active state that offers
                            // neither action keeps the transfer branch in effect for the next
                            // change.
                            if (this.avModality.CanInvoke(ModalityAction.Retrieve) || this.avModality.CanInvoke(ModalityAction.Resume))
                            {
                                if (Debugger.DebuggingIsActive && (debug != null))
                                {
                                    debug.Information("Event: ConversationStateChanged; ... consultation active;");
                                }
                                this.avModality.BeginRetrieve(new AsyncCallback(this.avModality.EndRetrieve), null);
                                this.TransferInProgress = false;
                            }
                        }
                        else if (e.NewState == ConversationState.Terminated)
                        {
                            if (Debugger.DebuggingIsActive && (debug != null))
                            {
                                debug.Information("Event: ConversationStateChanged; ... conversation is terminated.");
                            }
                            // Termination during a transfer still reports Disconnected for this
                            // CallID, but TransferInProgress stays set.
                            this.callStateHandler(this.CallID, LineCallState.Disconnected);
                        }
                    }
                    else
                    {
                        if (Debugger.DebuggingIsActive && (debug != null))
                        {
                            debug.Information("Event: ConversationStateChanged; Normal ConvState");
                        }
                        // Outside a transfer, only Terminated matters. It maps to
                        // LineCallState.Disconnected; every other conversation state is only
                        // logged.
                        if (e.NewState == ConversationState.Terminated)
                        {
                            if (Debugger.DebuggingIsActive && (debug != null))
                            {
                                debug.Information("Event: ConversationStateChanged; ... disconnecting line call.");
                            }
                            this.callStateHandler(this.CallID, LineCallState.Disconnected);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                if (Debugger.DebuggingIsActive && (debug != null))
                {
                    debug.Error(exception);
                    for (Exception innerException = exception.InnerException; innerException != null; innerException = innerException.InnerException)
                    {
                        debug.InnerError(innerException);
                    }
                    debug.LastException = exception;
                }
                if (Debugger.ThrowOnException)
                {
                    throw exception;
                }
                if (Debugger.DebuggingIsActive && (debug != null))
                {
                    debug.Information("Rethrow: False");
                }
            }
            finally
            {
                if (Debugger.DebuggingIsActive && (debug != null))
                {
                    debug.StopMemberDebugging();
                }
            }
        }

        /// <summary>
        /// Passes each remote participant that joins a connected call on to
        /// SignalParticipantInfoEvent subscribers.
        /// </summary>
        [MethodName("conversation_ParticipantAdded")]
        private void conversation_ParticipantAdded(object sender, ParticipantCollectionChangedEventArgs e)
        {
            IDebugger debug = null;
            if (Debugger.DebuggingIsActive)
            {
                debug = Debugger.UserDebugger.StartMemberDebugging("conversation_ParticipantAdded", null);
            }
            try
            {
                // A negative status code means the addition is not acted on. It is logged and the
                // method returns, skipping the "Exit" log, while the finally block still closes
                // the debug session.
                if (e.StatusCode < 0)
                {
                    if (Debugger.DebuggingIsActive && (debug != null))
                    {
                        debug.Information("Event: Participant added, e.StatusCode=" + e.StatusCode);
                    }
                    return;
                }
                else if (!e.Participant.IsSelf)
                {
                    if (Debugger.DebuggingIsActive && (debug != null))
                    {
                        debug.Information("Event: Participant added; " + (e.Participant.Contact != null ? e.Participant.Contact.Uri.ToString() : ""));
                    }
                    // Participants that join before the modality connects are not signalled. Only
                    // additions made while IsActiveConversation is true reach
                    // participantInfoHandler.
                    if (this.IsActiveConversation)
                    {
                        if (Debugger.DebuggingIsActive && (debug != null))
                        {
                            debug.Information("After active conversation; " + e.Participant.Contact.Uri);
                        }
                        this.participantInfoHandler(e.Participant);
                    }
                }
                if (Debugger.DebuggingIsActive && (debug != null))
                {
                    debug.Information("Exit");
                }
            }
            catch (Exception exception)
            {
                if (Debugger.DebuggingIsActive && (debug != null))
                {
                    debug.Error(exception);
                    for (Exception innerException = exception.InnerException; innerException != null; innerException = innerException.InnerException)
                    {
                        debug.InnerError(innerException);
                    }
                    debug.LastException = exception;
                }
                if (Debugger.ThrowOnException)
                {
                    throw exception;
                }
                if (Debugger.DebuggingIsActive && (debug != null))
                {
                    debug.Information("Rethrow: False");
                }
            }
            finally
            {
                if (Debugger.DebuggingIsActive && (debug != null))
                {
                    debug.StopMemberDebugging();
                }
            }
        }

        [MethodName("conversation_ParticipantRemoved")]
        private void conversation_ParticipantRemoved(object sender, ParticipantCollectionChangedEventArgs e)
        {
            IDebugger debug = null;
            if (Debugger.DebuggingIsActive)
            {
                debug = Debugger.UserDebugger.StartMemberDebugging("conversation_ParticipantRemoved", null);
            }
            try
            {
            }
            catch (Exception exception)
            {
                if (Debugger.DebuggingIsActive && (debug != null))
                {
                    debug.Error(exception);
                    for (Exception innerException = exception.InnerException; innerException != null; innerException = innerException.InnerException)
                    {
                        debug.InnerError(innerException);
                    }
                    debug.LastException = exception;
                }
                if (Debugger.ThrowOnException)
                {
                    throw exception;
                }
                if (Debugger.DebuggingIsActive && (debug != null))
                {
                    debug.Information("Rethrow: False");
                }
            }
            finally
            {
                if (Debugger.DebuggingIsActive && (debug != null))
                {
                    debug.StopMemberDebugging();
                }
            }
        }

        /// <summary>
        /// Mirrors the client's conversation action availability into AvailableConversationActions.
        /// </summary>
        [MethodName("conversation_ActionAvailabilityChanged")]
        private void conversation_ActionAvailabilityChanged(object sender, ConversationActionAvailabilityEventArgs e)
        {
            // This handler never starts member debugging, so debug stays null and the logging
            // branches in the catch never run. Only the ThrowOnException check has any effect.
            IDebugger debug = null;
            try
            {
                // Keeps the list duplicate-free, as a set. An action is added at most once when it
                // becomes available and removed when it stops being available, so repeated events
                // don't pile up entries.
                if (e.IsAvailable)
                {
                    if (!this.AvailableConversationActions.Contains(e.Action))
                    {
                        this.AvailableConversationActions.Add(e.Action);
                    }
                }
                else if (this.AvailableConversationActions.Contains(e.Action))
                {
                    this.AvailableConversationActions.Remove(e.Action);
                }
            }
            catch (Exception exception)
            {
                if (Debugger.DebuggingIsActive && (debug != null))
                {
                    debug.Error(exception);
                    for (Exception innerException = exception.InnerException; innerException != null; innerException = innerException.InnerException)
                    {
                        debug.InnerError(innerException);
                    }
                    debug.LastException = exception;
                }
                if (Debugger.ThrowOnException)
                {
                    throw exception;
                }
            }
        }

        /// <summary>
        /// Mirrors the AV modality's action availability into AvailableModalityActions, using the
        /// same set logic as the conversation handler.
        /// </summary>
        [MethodName("avModality_ActionAvailabilityChanged")]
        private void avModality_ActionAvailabilityChanged(object sender, ModalityActionAvailabilityChangedEventArgs e)
        {
            IDebugger debug = null;
            try
            {
                // Example: Retrieve becomes available, giving [Retrieve]; it is reported available
                // again and the list stays [Retrieve]; it becomes unavailable and the list is [].
                if (e.IsAvailable)
                {
                    if (!this.AvailableModalityActions.Contains(e.Action))
                    {
                        this.AvailableModalityActions.Add(e.Action);
                    }
                }
                else if (this.AvailableModalityActions.Contains(e.Action))
                {
                    this.AvailableModalityActions.Remove(e.Action);
                }
            }
            catch (Exception exception)
            {
                if (Debugger.DebuggingIsActive && (debug != null))
                {
                    debug.Error(exception);
                    for (Exception innerException = exception.InnerException; innerException != null; innerException = innerException.InnerException)
                    {
                        debug.InnerError(innerException);
                    }
                    debug.LastException = exception;
                }
                if (Debugger.ThrowOnException)
                {
                    throw exception;
                }
            }
        }

        /// <summary>
        /// Drives the line call from the AV modality. Connected marks the conversation active and
        /// sends call state plus caller details; Disconnected clears the active flag.
        /// </summary>
        [MethodName("avModality_ModalityStateChanged")]
        private void avModality_ModalityStateChanged(object sender, ModalityStateChangedEventArgs e)
        {
            IDebugger debug = null;
            if (Debugger.DebuggingIsActive)
            {
                debug = Debugger.UserDebugger.StartMemberDebugging("avModality_ModalityStateChanged", null);
            }
            try
            {
                if (Debugger.DebuggingIsActive && (debug != null))
                {
                    debug.Information("Event: ModalityStateChanged; CallID: " + this.CallID.ToString() + "; Old state: " + e.OldState.ToString() + "; New state: " + e.NewState.ToString());
                }
                switch (e.NewState)
                {
                    case ModalityState.Connected:
                        // Set first, so the conversation and participant handlers act on every
                        // event from this point on.
                        this.IsActiveConversation = true;
                        if (Debugger.DebuggingIsActive && (debug != null))
                        {
                            debug.Information("State for CallID " + this.CallID.ToString() + " = Connected");
                        }
                        // The plain call state is raised before the caller details, so subscribers
                        // see Connected before the call-info event.
                        this.callStateHandler(this.CallID, LineCallState.Connected);
                        string callerId = this.GetParticipantURI();
                        // The raw URIs still carry their scheme, which GetParticipantURI strips.
                        string nativeUris = this.GetParticipantURINative();
                        // GetParticipantURI returns null only when MyConversation is null. In that
                        // case the tel: check and the ';' split are skipped.
                        if (callerId != null)
                        {
                            // Any caller with a "tel:" URI is replaced with a fixed resource
                            // text, so the CRM gets that text instead of the number. Both the
                            // Contains test and the replacement apply to the whole joined string,
                            // so one "tel:" participant among several replaces all of them.
                            if (nativeUris.Contains("tel:"))
                            {
                                callerId = ResourceTextLookup.LookupText(-444486120);
                            }
                            // Keeps only the first remote participant. Example: participants
                            // "sip:+111" and "sip:userA" give "+111;sip:userA", and the split
                            // leaves "+111". The resource text substituted above is split the same
                            // way if it contains ';'.
                            if (callerId.Contains(";"))
                            {
                                callerId = callerId.Split(new char[] { ';' })[0];
                            }
                        }
                        if (Debugger.DebuggingIsActive && (debug != null))
                        {
                            debug.Information("Event: ModalityStateChanged; Raise LyncCallStateInfoEvent for CallID " + this.CallID.ToString() + "; CallerID= " + callerId);
                        }
                        // The same value goes in as caller ID, caller name and connected ID, and
                        // the called and redirected IDs are passed as null. If callerId is still null
                        // here, all three string arguments are null.
                        this.callStateInfoHandler(this.CallID, callerId, callerId, null, null, callerId, null);
                        break;

                    case ModalityState.Disconnected:
                        // Only a drop straight from Connecting, a call that never connected,
                        // raises Disconnected here. A Disconnected arriving from any other state
                        // raises no call-state event in this handler.
                        if (e.OldState == ModalityState.Connecting)
                        {
                            if (Debugger.DebuggingIsActive && (debug != null))
                            {
                                debug.Information("State for CallID " + this.CallID.ToString() + " = Disconnected");
                            }
                            this.callStateHandler(this.CallID, LineCallState.Disconnected);
                        }
                        // Cleared in both cases. Conversation state changes after this point,
                        // Terminated included, are then no longer reported by
                        // conversation_StateChanged.
                        this.IsActiveConversation = false;
                        break;

                    // Other modality states, such as Connecting, change nothing.
                    default:
                        break;
                }
            }
            catch (Exception exception)
            {
                if (Debugger.DebuggingIsActive && (debug != null))
                {
                    debug.Error(exception);
                    for (Exception innerException = exception.InnerException; innerException != null; innerException = innerException.InnerException)
                    {
                        debug.InnerError(innerException);
                    }
                    debug.LastException = exception;
                }
                if (Debugger.ThrowOnException)
                {
                    throw exception;
                }
                if (Debugger.DebuggingIsActive && (debug != null))
                {
                    debug.Information("Rethrow: False");
                }
            }
            finally
            {
                if (Debugger.DebuggingIsActive && (debug != null))
                {
                    debug.StopMemberDebugging();
                }
            }
        }

        [MethodName("audioChannel_ActionAvailabilityChanged")]
        private void audioChannel_ActionAvailabilityChanged(object sender, ChannelActionAvailabilityEventArgs e)
        {
            IDebugger debug = null;
            try
            {
            }
            finally
            {
                if (Debugger.DebuggingIsActive && (debug != null))
                {
                    debug.StopMemberDebugging();
                }
            }
        }

        /// <summary>
        /// Only logs the audio channel's old and new state. It changes no field and raises no
        /// event.
        /// </summary>
        [MethodName("audioChannel_StateChanged")]
        private void audioChannel_StateChanged(object sender, ChannelStateChangedEventArgs e)
        {
            IDebugger debug = null;
            if (Debugger.DebuggingIsActive)
            {
                debug = Debugger.UserDebugger.StartMemberDebugging("audioChannel_StateChanged", null);
            }
            try
            {
                if (Debugger.DebuggingIsActive && (debug != null))
                {
                    debug.Information("Event: AudioChannelStateChanged;  Old state: " + e.OldState.ToString() + "; New state: " + e.NewState.ToString());
                }
            }
            catch (Exception exception)
            {
                if (Debugger.DebuggingIsActive && (debug != null))
                {
                    debug.Error(exception);
                    for (Exception innerException = exception.InnerException; innerException != null; innerException = innerException.InnerException)
                    {
                        debug.InnerError(innerException);
                    }
                    debug.LastException = exception;
                }
                if (Debugger.ThrowOnException)
                {
                    throw exception;
                }
                if (Debugger.DebuggingIsActive && (debug != null))
                {
                    debug.Information("Rethrow: False");
                }
            }
            finally
            {
                if (Debugger.DebuggingIsActive && (debug != null))
                {
                    debug.StopMemberDebugging();
                }
            }
        }

        #region Public Fields

        /// <summary>
        /// Set true by the modality handler on Connected and false on Disconnected. It gates what
        /// the conversation and participant handlers do.
        /// </summary>
        public bool IsActiveConversation;

        #endregion Public Fields

        #region Public Properties

        /// <summary>
        /// Plain accessor. Changing it after registration does not move the event subscriptions;
        /// they stay on the conversation passed to RegisterConversationEvents, while the handlers
        /// and URI helpers switch to the new value.
        /// </summary>
        public Microsoft.Lync.Model.Conversation.Conversation MyConversation
        {
            get
            {
                return this.myConversation;
            }
            set
            {
                this.myConversation = value;
            }
        }

        public eCallDirection Direction
        {
            get
            {
                return this.direction;
            }
            set
            {
                this.direction = value;
            }
        }

        /// <summary>
        /// Actions the AV modality currently allows, kept up to date by
        /// avModality_ActionAvailabilityChanged. It is null on an instance built with the
        /// parameterless constructor.
        /// </summary>
        public List<ModalityAction> AvailableModalityActions
        {
            get
            {
                return this.availableModalityActions;
            }
        }

        /// <summary>
        /// Actions the conversation currently allows, kept up to date by
        /// conversation_ActionAvailabilityChanged. It is null on an instance built with the
        /// parameterless constructor.
        /// </summary>
        public List<ConversationAction> AvailableConversationActions
        {
            get
            {
                return this.availableConversationActions;
            }
        }

        /// <summary>
        /// Identifier passed with every call-state and call-info notification. The handlers read it
        /// when the event fires, so it must be assigned before the modality connects.
        /// </summary>
        public int CallID
        {
            get
            {
                return this.callID;
            }
            set
            {
                this.callID = value;
            }
        }

        /// <summary>
        /// Returns the raw URI of the first participant marked as the local user. It returns null
        /// when there is no conversation or no such participant.
        /// </summary>
        public string GetSelfURINative()
        {
            if (this.MyConversation != null)
            {
                foreach (Participant participant in this.MyConversation.Participants)
                {
                    if (participant.IsSelf)
                    {
                        return participant.Contact.Uri;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Joins the raw URIs of all non-self participants with ";". Example: "tel:+111" and
        /// "sip:userA" give "tel:+111;sip:userA". It returns an empty string when only the local
        /// user is present and null when there is no conversation.
        /// </summary>
        public string GetParticipantURINative()
        {
            if (this.MyConversation != null)
            {
                string uris = string.Empty;
                foreach (Participant participant in this.MyConversation.Participants)
                {
                    if (!participant.IsSelf)
                    {
                        if (uris != string.Empty)
                        {
                            uris = uris + ";" + participant.Contact.Uri;
                        }
                        else
                        {
                            uris += participant.Contact.Uri;
                        }
                    }
                }
                return uris;
            }
            return null;
        }

        public Microsoft.Lync.Model.Conversation.Conversation ConsultTransferTargetConversation { get; set; }

        /// <summary>
        /// Read by conversation_StateChanged to choose the transfer branch. The constructor clears
        /// it, and that branch clears it again after starting a retrieve.
        /// </summary>
        public bool TransferInProgress { get; set; }

        /// <summary>
        /// Any exception while reading the modality yields null instead of propagating, for example
        /// when MyConversation is unset. A caller that dereferences the result without checking
        /// then fails in its own code.
        /// </summary>
        public AVModality avModality
        {
            get
            {
                try
                {
                    return (AVModality)this.MyConversation.Modalities[ModalityTypes.AudioVideo];
                }
                catch
                {
                }
                return null;
            }
        }

        /// <summary>
        /// Returns the local user's URI with a "tel:" or "sip:+" scheme prefix removed. It returns
        /// null when there is no conversation or no self participant.
        /// </summary>
        public string GetSelfURI()
        {
            if (this.MyConversation != null)
            {
                foreach (Participant participant in this.MyConversation.Participants)
                {
                    if (participant.IsSelf)
                    {
                        // Four characters are cut in both cases: "tel:+123" becomes "+123", and
                        // "sip:+123" also becomes "+123" because the '+' is kept. "sip:userA" is
                        // returned unchanged. The prefix test ignores case, but the returned text
                        // keeps its original casing.
                        if (participant.Contact.Uri.ToLower().StartsWith("tel:") || participant.Contact.Uri.ToLower().StartsWith("sip:+"))
                        {
                            return participant.Contact.Uri.Substring(4);
                        }
                        return participant.Contact.Uri;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same prefix stripping as GetSelfURI, applied to each non-self participant and joined
        /// with ";". This is the text the modality handler uses as caller ID.
        /// </summary>
        public string GetParticipantURI()
        {
            if (this.MyConversation != null)
            {
                string uris = string.Empty;
                foreach (Participant participant in this.MyConversation.Participants)
                {
                    if (!participant.IsSelf)
                    {
                        // The first remote URI is appended without a separator and each later one
                        // is preceded by ";". The result therefore has no leading or trailing
                        // separator, and it is empty when only the local user is present.
                        if (uris != string.Empty)
                        {
                            if (participant.Contact.Uri.ToLower().StartsWith("tel:") || participant.Contact.Uri.ToLower().StartsWith("sip:+"))
                            {
                                uris = uris + ";" + participant.Contact.Uri.Substring(4);
                            }
                            else
                            {
                                uris = uris + ";" + participant.Contact.Uri;
                            }
                        }
                        else if (participant.Contact.Uri.ToLower().StartsWith("tel:") || participant.Contact.Uri.ToLower().StartsWith("sip:+"))
                        {
                            uris += participant.Contact.Uri.Substring(4);
                        }
                        else
                        {
                            uris += participant.Contact.Uri;
                        }
                    }
                }
                return uris;
            }
            return null;
        }

        #endregion Public Properties

        #region Private Fields

        private Microsoft.Lync.Model.Conversation.Conversation myConversation;
        private eCallDirection direction;
        private List<ModalityAction> availableModalityActions;
        private List<ConversationAction> availableConversationActions;
        private int callID;

        /// <summary>
        /// Signature of the call-state notification: the call's identifier and its new
        /// LineCallState.
        /// </summary>
        public delegate void LyncCallStateEventHandler(int uniqueCallIdentifier, LineCallState state);

        /// <summary>
        /// Call-info notification. Arguments follow the order caller, caller name, called, called
        /// name, connected, and redirected identifiers.
        /// </summary>
        public delegate void LyncCallStateInfoEventHandler(int uniqueCallIdentifier, string inCallerID, string inCallerIDName, string inCalledID, string inCalledIDName, string inConnectedID, string inRedirectedID);

        /// <summary>
        /// Returns bool. When several handlers are combined, a direct invocation yields only the
        /// last handler's result.
        /// </summary>
        public delegate bool LyncDropCallEventHandler();

        /// <summary>
        /// Receives the Participant object that was added to the conversation.
        /// </summary>
        public delegate void SignalParticipantInfoEventHandler(Participant participant);

        #endregion Private Fields
    }
}
