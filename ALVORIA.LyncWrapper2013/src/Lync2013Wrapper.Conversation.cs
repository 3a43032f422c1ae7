/*
 * Wraps a Lync client conversation and turns its audio/video events into call-state reports for
 * subscribers. LyncConversation hooks the conversation and its AV modality. Modality Connected
 * marks the call active and reports Connected plus the remote URIs. Modality Disconnected, or
 * conversation Terminated while active, reports Deallocated keyed by CallID. It also mirrors
 * available actions into lists and retrieves the held call when a consultative transfer returns to
 * Active. MyLyncConv is a linked record that tracks whether its bound conversation is Active and
 * keeps per-participant message logs in MyLyncParticipant.
 */
using Microsoft.Lync.Model.Conversation.AudioVideo;
using System;
using System.ComponentModel;
using Microsoft.Lync.Model.Conversation;
using System.Collections.Generic;
using Microsoft.Lync.Model.Extensibility;
using System.Linq;
using Microsoft.Lync.Model;
using System.Reflection;
using ALVORIA.PluginInterfaces.Interfaces;
using eCallDirection = ALVORIA.LyncWrapper2013.LyncConversation.enumCallDirection;
using ALVORIA.CrmDataProvider.PerfectCoding;
namespace ALVORIA.LyncWrapper2013
{


    #region Lync2013Wrapper_LyncConversation

    /// <summary>
    /// Subscribers attach through the event properties below, and RegisterConversationEvents must
    /// be called before any handler fires. IsActiveConversation gates the conversation-state and
    /// participant reports, and it becomes true only once the AV modality reaches Connected.
    /// </summary>
    public class LyncConversation : INotifyPropertyChanged
    {

        /// <summary>
        /// Backing field for relatedLMyLyncConv. When it holds a MyLyncConv with a
        /// BoundConversation, avModality reads the AV modality from that conversation instead of
        /// MyConversation.
        /// </summary>
        private MyLyncConv relatedMyLyncConv = null;

        public MyLyncConv relatedLMyLyncConv
        {
            get
            {
                return relatedMyLyncConv;
            }
            // Only code in the same assembly can link a MyLyncConv.
            internal set
            {
                relatedMyLyncConv = value;
            }
        }

        /// <summary>
        /// Leaves MyConversation and both action lists null; only the other constructor creates the
        /// lists that the availability handlers add to.
        /// </summary>
        public LyncConversation()
            : base()
        {
        }

        /// <summary>
        /// Stores the conversation but does not subscribe to it; RegisterConversationEvents does
        /// that as a separate step.
        /// </summary>
        public LyncConversation(Conversation inConversation)
        {
            this.MyConversation = inConversation;

            // Both lists start empty and are filled and pruned only by the availability-changed
            // handlers.
            this.AvailableModalityActions = new List<ModalityAction>();
            this.AvailableConversationActions = new List<ConversationAction>();

            this.TransferInProgress = false;
        }






        ///////////////////////////////////////////////////////////////////////////
        #region event dropCallEventHandler handling

        public delegate Boolean LyncDropCallEventHandler();

        /// <summary>
        /// Multicast chain built by the custom add and remove accessors. Invoking a
        /// Boolean-returning chain yields only the last subscriber's result.
        /// </summary>
        LyncDropCallEventHandler dropCallEventHandler = null;

        public event LyncDropCallEventHandler RequestDropCallEvent
        {
            add 
            {
                // Delegate.Combine with a null chain returns the added delegate, so the first
                // subscription needs no special case.
                this.dropCallEventHandler = (LyncDropCallEventHandler)Delegate.Combine(this.dropCallEventHandler, value);
            }

            remove
            {
                // Delegate.Remove returns null once the last subscriber is gone, and the null
                // checks before each invoke rely on that.
                this.dropCallEventHandler = (LyncDropCallEventHandler)Delegate.Remove(this.dropCallEventHandler, value);
            }
        }

        #endregion
        ///////////////////////////////////////////////////////////////////////////

        ///////////////////////////////////////////////////////////////////////////
        #region callStateEventHandler handling

        public delegate void LyncCallStateEventHandler(int uniqueCallIdentifier, LineCallState state);

        /// <summary>
        /// Invoked by the state handlers below with CallID and either Connected or Deallocated.
        /// </summary>
        LyncCallStateEventHandler callStateEventHandler = null;

        public event LyncCallStateEventHandler ConvOnCallStateEvent
        {
            add 
            {
                this.callStateEventHandler = (LyncCallStateEventHandler)Delegate.Combine(this.callStateEventHandler, value);
            }

            remove
            {
                this.callStateEventHandler = (LyncCallStateEventHandler)Delegate.Remove(this.callStateEventHandler, value);
            }
        }

        #endregion
        ///////////////////////////////////////////////////////////////////////////

        ///////////////////////////////////////////////////////////////////////////
        #region callStateInfoEventHandler handling

        public delegate void LyncCallStateInfoEventHandler(
            int uniqueCallIdentifier,
            String inCallerID,
            String inCallerIDName,
            String inCalledID,
            String inCalledIDName,
            String inConnectedID,
            String inRedirectedID);

        /// <summary>
        /// Invoked once per Connected modality transition. The cleaned remote URI fills the caller,
        /// caller-name and connected slots, and the other slots get null.
        /// </summary>
        LyncCallStateInfoEventHandler callStateInfoEventHandler = null;

        public event LyncCallStateInfoEventHandler ConvOnCallStateInfoEvent
        {
            add 
            {
                this.callStateInfoEventHandler = (LyncCallStateInfoEventHandler)Delegate.Combine(this.callStateInfoEventHandler, value);
            }

            remove
            {
                this.callStateInfoEventHandler = (LyncCallStateInfoEventHandler)Delegate.Remove(this.callStateInfoEventHandler, value);
            }
        }
        #endregion
        ///////////////////////////////////////////////////////////////////////////

        ///////////////////////////////////////////////////////////////////////////
        #region signalParticipantAdded handling

        public delegate void SignalParticipantInfoEventHandler(Participant participant);

        /// <summary>
        /// Receives each non-self participant that is added while the conversation is active.
        /// </summary>
        SignalParticipantInfoEventHandler signalParticipantInfoEventHandler = null;

        public event SignalParticipantInfoEventHandler SignalParticipantInfoEvent
        {
            add 
            {
                this.signalParticipantInfoEventHandler = (SignalParticipantInfoEventHandler)Delegate.Combine(this.signalParticipantInfoEventHandler, value);
            }

            remove
            {
                this.signalParticipantInfoEventHandler = (SignalParticipantInfoEventHandler)Delegate.Remove(this.signalParticipantInfoEventHandler, value);
            }
        }
        #endregion
        ///////////////////////////////////////////////////////////////////////////

        private Conversation conv;

        /// <summary>
        /// Conversation whose participants the URI helpers read; avModality falls back to its AV
        /// modality.
        /// </summary>
        public Conversation MyConversation
        {
            get
            {
                return conv;
            }
            set
            {
                this.conv = value;
            }
        }

        

        /// <summary>
        /// Incoming is set when a Connect action becomes available; nothing in this class sets
        /// Outgoing or Unknown.
        /// </summary>
        public enum enumCallDirection
        {
            Incoming,
            Outgoing,
            Unknown
        }

        /// <summary>
        /// Not initialised, so it starts as Incoming, the enum's first value (0), until something
        /// assigns it.
        /// </summary>
        private enumCallDirection direction;

        public enumCallDirection Direction
        {
            get
            {
                return direction;
            }
            set
            {
                direction = value;
            }
        }

        /// <summary>
        /// Set of modality actions currently available on the AV modality;
        /// AvModality_ActionAvailabilityChanged keeps it free of duplicates.
        /// </summary>
        private List<ModalityAction> availableModalityActions;
        public  List<ModalityAction> AvailableModalityActions
        {
            get
            {
                return availableModalityActions;
            }
            private set
            {
                availableModalityActions = value;
            }
        }

        /// <summary>
        /// Set of conversation actions currently available; Conversation_ActionAvailabilityChanged
        /// keeps it free of duplicates.
        /// </summary>
        private List<ConversationAction> availableConversationActions;
        public List<ConversationAction> AvailableConversationActions
        {
            get
            {
                return availableConversationActions;
            }
            private set
            {
                availableConversationActions = value;
            }
        }

        /// <summary>
        /// Caller-assigned identifier, passed as the first argument of every call-state and
        /// call-state-info report.
        /// </summary>
        private int uniqueCallIdentifier;

        public int CallID
        {
            get { return uniqueCallIdentifier; }
            set { uniqueCallIdentifier = value; }
        }


        

        private bool conversationAddedHandlerIsCompleted = false;

        public bool ConversationAddedHandlerIsCompleted
        {
            get
            {
                return conversationAddedHandlerIsCompleted;
            }
            set
            {
                // Raises PropertyChanged only on an actual change, so setting the same value twice
                // notifies once.
                if (conversationAddedHandlerIsCompleted != value)
                {
                    conversationAddedHandlerIsCompleted = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("ConversationAddedHandlerIsCompleted"));
                    }
                }
            }
        }



        /// <summary>
        /// Returns true when every participant of conv is also among MyConversation's participants.
        /// A conv with no participants yields true, and a null conv or a null participant
        /// collection yields false. Containment is checked one way only, so extra participants in
        /// MyConversation do not affect the result.
        /// </summary>
        public bool IsEqual(Conversation conv)
        {
            if (conv != null)
            {
                if (conv.Participants != null)
                {
                    {
                        if (conv.Participants != null)
                        {
                            bool isEqual = true;
                            foreach (Participant part in conv.Participants)
                            {
                                // The &= keeps looping past the first miss; the result is the same
                                // as stopping early.
                                isEqual &= this.MyConversation.Participants.Contains(part);
                            }
                            return isEqual;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Set true on AV Connected and false on Disconnected. While it is false, conversation
        /// state changes and participant additions are not reported.
        /// </summary>
        public bool IsActiveConversation = false;
        /// <summary>
        /// The local cast reads source's AV modality. The two modality handlers, however, are
        /// attached to avModality, which is source's modality only when no linked MyLyncConv
        /// supplies a bound conversation.
        /// </summary>
        public void RegisterConversationEvents(Conversation source)
        {
            AVModality conversation = ((AVModality)(source.Modalities[ModalityTypes.AudioVideo]));
            
            conversation.AudioChannel.ToString();
            conversation.VideoChannel.ToString();

            // Each handler is wrapped in a new delegate. UnregisterConversationEvents can remove
            // it with an equal delegate built the same way, because delegate equality compares the
            // target and the method.
            source.StateChanged +=
                new EventHandler<ConversationStateChangedEventArgs>(Conversation_StateChanged);

            source.ParticipantAdded +=
                new EventHandler<ParticipantCollectionChangedEventArgs>(Conversation_ParticipantAdded);

            source.ParticipantRemoved +=
                new EventHandler<ParticipantCollectionChangedEventArgs>(Conversation_ParticipantRemoved);

            source.ActionAvailabilityChanged +=
                new EventHandler<ConversationActionAvailabilityEventArgs>(Conversation_ActionAvailabilityChanged);

            avModality.ActionAvailabilityChanged +=
                new EventHandler<ModalityActionAvailabilityChangedEventArgs>(AvModality_ActionAvailabilityChanged);

            avModality.ModalityStateChanged +=
                new EventHandler<ModalityStateChangedEventArgs>(AvModality_ModalityStateChanged);
        }

        /// <summary>
        /// Must be called with the same conversation that was registered. The modality handlers are
        /// removed from source's AV modality, so they are detached only if that is the modality
        /// avModality returned at registration.
        /// </summary>
        public void UnregisterConversationEvents(Conversation source)
        {
            AVModality aVmodality = ((AVModality)(source.Modalities[ModalityTypes.AudioVideo]));

            aVmodality.AudioChannel.ToString();
            aVmodality.VideoChannel.ToString();

            source.StateChanged -=
                new EventHandler<ConversationStateChangedEventArgs>(Conversation_StateChanged);

            source.ParticipantAdded -=
                new EventHandler<ParticipantCollectionChangedEventArgs>(Conversation_ParticipantAdded);

            source.ParticipantRemoved -=
                new EventHandler<ParticipantCollectionChangedEventArgs>(Conversation_ParticipantRemoved);

            source.ActionAvailabilityChanged -=
                new EventHandler<ConversationActionAvailabilityEventArgs>(Conversation_ActionAvailabilityChanged);

            aVmodality.ActionAvailabilityChanged -=
                new EventHandler<ModalityActionAvailabilityChangedEventArgs>(AvModality_ActionAvailabilityChanged);

            aVmodality.ModalityStateChanged -=
                new EventHandler<ModalityStateChangedEventArgs>(AvModality_ModalityStateChanged);
        }

        /// <summary>
        /// Ignores every state change until the AV modality has connected. With a transfer in
        /// progress, reaching Active retrieves the held call and reaching Terminated reports
        /// Deallocated. Without a transfer, only Terminated is reported, also as Deallocated.
        /// </summary>
        private void Conversation_StateChanged(object sender, ConversationStateChangedEventArgs state)
        {
            if (this.IsActiveConversation == true)
            {
                if (TransferInProgress == true)
                {
                    #region handle transfer
                    if (state.NewState == ConversationState.Active)
                    {
                        #region isActive
                        // The retrieve starts when either Retrieve or HoldAndConsultationTransfer
                        // can be invoked. If neither can, TransferInProgress stays true and a
                        // later Active state tries again.
                        if (avModality.CanInvoke(ModalityAction.Retrieve) == true || avModality.CanInvoke(ModalityAction.HoldAndConsultationTransfer) == true)
                        {
                            // EndRetrieve completes the asynchronous call inside the callback. The
                            // result is not waited on here, so the flag is cleared before the
                            // retrieve finishes.
                            AsyncCallback callback = (ar1) => avModality.EndRetrieve(ar1);
                            IAsyncResult ar = avModality.BeginRetrieve(callback, null);

                            TransferInProgress = false;
                        }
                        #endregion
                    }
                    else if (state.NewState == ConversationState.Terminated)
                    {
                        #region isTerminated
                        if (this.callStateEventHandler != null)
                        {
                            this.callStateEventHandler(CallID, LineCallState.Deallocated);
                        }
                        #endregion
                    }
                    #endregion
                }
                else
                {
                    if (state.NewState == ConversationState.Terminated)
                    {
                        if (this.callStateEventHandler != null)
                        {
                            this.callStateEventHandler(CallID, LineCallState.Deallocated);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Forwards a newly added remote participant only when the add succeeded (a non-negative
        /// status code) and the call has connected. Participants added before Connected are not
        /// forwarded by this handler.
        /// </summary>
        private void Conversation_ParticipantAdded(object sender, ParticipantCollectionChangedEventArgs state)
        {
            if (state.StatusCode >= 0)
            {
                if (state.Participant.IsSelf == false)
                {
                    if (IsActiveConversation == true)
                    {
                        if (this.signalParticipantInfoEventHandler != null)
                        {
                            this.signalParticipantInfoEventHandler(state.Participant);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Participant removals are subscribed to but produce no report.
        /// </summary>
        private void Conversation_ParticipantRemoved(object sender, ParticipantCollectionChangedEventArgs state)
        {
        }

        /// <summary>
        /// Mirrors conversation action availability into AvailableConversationActions. The Contains
        /// checks keep each action at most once and make a repeated removal a no-op.
        /// </summary>
        private void Conversation_ActionAvailabilityChanged(object sender, ConversationActionAvailabilityEventArgs actionArgs)
        {
            if (actionArgs.IsAvailable == true)
            {
                if (this.AvailableConversationActions.Contains(actionArgs.Action) == false)
                {
                    this.AvailableConversationActions.Add(actionArgs.Action);
                }
            }
            else
            {
                if (this.AvailableConversationActions.Contains(actionArgs.Action) == true)
                {
                    this.AvailableConversationActions.Remove(actionArgs.Action);
                }
            }
        }

        /// <summary>
        /// Applies the same mirroring to AV modality actions. A Connect action becoming available
        /// marks the call Incoming, and its later removal leaves Direction unchanged.
        /// </summary>
        private void AvModality_ActionAvailabilityChanged(object modality, ModalityActionAvailabilityChangedEventArgs actionArgs)
        {
            if (actionArgs.IsAvailable == true)
            {
                if (this.AvailableModalityActions.Contains(actionArgs.Action) == false)
                {
                    this.AvailableModalityActions.Add(actionArgs.Action);
                }

                if (actionArgs.Action == ModalityAction.Connect)
                {
                    this.Direction = enumCallDirection.Incoming;
                }
            }
            else
            {
                if (this.AvailableModalityActions.Contains(actionArgs.Action) == true)
                {
                    this.AvailableModalityActions.Remove(actionArgs.Action);
                }
            }
        }

        /// <summary>
        /// Only Connected and Disconnected are handled; other modality states, such as Connecting,
        /// fall through the switch with no effect.
        /// </summary>
        private void AvModality_ModalityStateChanged(object modality, ModalityStateChangedEventArgs actionArgs)
        {
            switch (actionArgs.NewState)
            {
                case ModalityState.Connected:
                    // Set before reporting, so conversation and participant events that arrive
                    // from here on are forwarded.
                    this.IsActiveConversation = true;
                    {
                        if (this.callStateEventHandler != null)
                        {
                            this.callStateEventHandler(CallID, LineCallState.Connected);
                        }
                        // GetParticipantURI returns the URIs with any sip: or tel: prefix removed,
                        // while GetParticipantURINative keeps them as given.
                        string remoteId = this.GetParticipantURI();
                        string participantUri = this.GetParticipantURINative();
                        if (remoteId != null)
                        {
                            // Cuts parameters from each comma-separated entry; for example
                            // 'a@x;user=phone,b@y' becomes 'a@x,b@y'.
                            if(remoteId.Contains(",") == true)
                            {
                                remoteId = string.Join(",", remoteId.Split(new char[] {','}).Select(p => p.Split(new char[] {';'})[0]));
                            }
                            // After the comma step no ';' is left, so this branch only applies to
                            // a single entry; for example '+123;ext=4' becomes '+123'.
                            if(remoteId.Contains(";") == true)
                            {
                                remoteId = remoteId.Split(new char[] {';'})[0];
                            }
                        }
                        if (this.callStateInfoEventHandler != null)
                        {

                            // The arguments map to caller ID, caller name, called ID, called name,
                            // connected ID and redirected ID. A null remoteId, returned when
                            // MyConversation is null, is passed through unchanged.
                            this.callStateInfoEventHandler(CallID, remoteId, remoteId, null, null, remoteId, null);

                        }
                    }
                    break;
                case ModalityState.Disconnected:
                    {
                        // A drop straight from Connecting, such as an unanswered or rejected
                        // call, and the end of a call that had connected are reported here as
                        // Deallocated.
                        if (actionArgs.OldState == ModalityState.Connecting || this.IsActiveConversation == true)
                        {
                            if (this.callStateEventHandler != null)
                                this.callStateEventHandler(CallID, LineCallState.Deallocated);
                        }
                        // Cleared after reporting, so a later conversation Terminated event is
                        // ignored by Conversation_StateChanged and Deallocated is not raised again
                        // from there.
                        this.IsActiveConversation = false;
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns the first self participant's URI unchanged, or null when there is no
        /// conversation or no self participant.
        /// </summary>
        public string GetSelfURINative()
        {
            if (MyConversation != null)
            {

                foreach (Participant participant in MyConversation.Participants)
                {
                    if (participant.IsSelf == true)
                    {
                        return participant.Contact.Uri;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Joins the URIs of all non-self participants with
        /// Lync2013Wrapper.ConstParticipantSeperator. Returns an empty string when only self is
        /// present, and null when MyConversation is null.
        /// </summary>
        public string GetParticipantURINative()
        {
            if (MyConversation != null)
            {
                string participantUrls = string.Empty;
                foreach (Participant participant in MyConversation.Participants)
                {
                    if (participant.IsSelf != true)
                    {
                        // The first URI is appended without a separator, so the result never
                        // starts with one.
                        if (participantUrls != string.Empty)
                        {
                            participantUrls += Lync2013Wrapper.ConstParticipantSeperator + participant.Contact.Uri;
                        }
                        else
                        {
                            participantUrls += participant.Contact.Uri;
                        }
                    }
                }
                return participantUrls;
            }
            return null;
        }

        /// <summary>
        /// Held for callers; the state handlers in this class use only TransferInProgress.
        /// </summary>
        private Conversation consultTransferTargetConversation = null;

        public Conversation ConsultTransferTargetConversation
        {
            get
            {
                return this.consultTransferTargetConversation;
            }
            set
            {
                this.consultTransferTargetConversation = value;
            }
        }

        /// <summary>
        /// When true, Conversation_StateChanged treats a return to Active as the end of a
        /// consultative transfer and retrieves the held call. It is cleared only once that retrieve
        /// has been started.
        /// </summary>
        bool transferInProgress = false;

        public bool TransferInProgress
        {
            get
            {
                return this.transferInProgress;
            }
            set
            {
                this.transferInProgress = value;
            }
        }

        /// <summary>
        /// Prefers the linked MyLyncConv's bound conversation over MyConversation. Any exception,
        /// for example from a null MyConversation or a failed cast, is caught, and null is returned
        /// instead.
        /// </summary>
        public AVModality avModality
        {
            get
            {
                try
                {
                    if (relatedLMyLyncConv != null &&
                        relatedLMyLyncConv.BoundConversation != null)
                    {
                        return (AVModality)relatedLMyLyncConv.BoundConversation.Modalities[ModalityTypes.AudioVideo];
                    }
                    return (AVModality)MyConversation.Modalities[ModalityTypes.AudioVideo];
                }
                catch
                {
                    
                }
                return null;
            }
        }



        public string GetSelfURI()
        {
            if (MyConversation != null)
            {

                foreach (Participant participant in MyConversation.Participants)
                {
                    if (participant.IsSelf == true)
                    {
                        //remove sip:
                        if (
                            participant.Contact.Uri.ToLower().StartsWith("sip:")
                            ||
                            participant.Contact.Uri.ToLower().StartsWith("tel:")
                            )
                        {
                            return participant.Contact.Uri.Substring(4);
                        }
                        else
                        {
                            return participant.Contact.Uri;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Builds the same join as GetParticipantURINative, with each URI's sip: or tel: prefix
        /// removed. For example, 'sip:a@x' and 'tel:+123' give 'a@x', then the separator, then
        /// '+123'.
        /// </summary>
        public string GetParticipantURI()
        {
            if (MyConversation != null)
            {
                string participantUrls = string.Empty;
                foreach (Participant participant in MyConversation.Participants)
                {
                    if (participant.IsSelf != true)
                    {
                        // The two branches differ only in that the second and later participants
                        // get the separator prepended.
                        if (participantUrls != string.Empty)
                        {
                            if (
                                participant.Contact.Uri.ToLower().StartsWith("sip:")
                                ||
                                participant.Contact.Uri.ToLower().StartsWith("tel:")
                                )
                            {
                                participantUrls +=
                                    Lync2013Wrapper.ConstParticipantSeperator +
                                    participant.Contact.Uri.Substring(4);
                            }
                            else
                            {
                                participantUrls +=
                                    Lync2013Wrapper.ConstParticipantSeperator +
                                    participant.Contact.Uri;
                            }
                        }
                        else
                        {
                            if (
                                participant.Contact.Uri.ToLower().StartsWith("sip:")
                                ||
                                participant.Contact.Uri.ToLower().StartsWith("tel:")
                                )
                            {
                                participantUrls += participant.Contact.Uri.Substring(4);
                            }
                            else
                            {
                                participantUrls += participant.Contact.Uri;
                            }
                        }
                    }
                }
                return participantUrls;
            }
            return null;
        }








        /// <summary>
        /// Implements the INotifyPropertyChanged.PropertyChanged event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;





    }

    #endregion


       /// <summary>
       /// Holds a conversation's identifiers, window handle and title, participant message logs,
       /// and an IsConvActive flag. A StateChanged subscription keeps the flag current, and only
       /// the two constructors that take a conversation make that subscription.
       /// </summary>
       public class MyLyncConv
    {
        private List<MyLyncParticipant> lyncParticipantList = new List<MyLyncParticipant>();
        bool isAudioActive = false;
        bool isConvActive = false;

        private string conversationId = null;
        string conversationIdold = null;

        IntPtr hWnd = IntPtr.Zero;

        /// <summary>
        /// Starts as Unknown, unlike LyncConversation.Direction, which defaults to Incoming.
        /// </summary>
        private eCallDirection audioCallDirection = eCallDirection.Unknown;

        private List<Microsoft.Lync.Model.Conversation.ModalityAction> availableModalityActions = new List<ModalityAction>();
        private List<Microsoft.Lync.Model.Conversation.ConversationAction> availableConversationActions = new List<ConversationAction>();

        public MyLyncConv()
            : base()
        {
        }

        /// <summary>
        /// BoundConversation is assigned before registerEvents runs, because that method subscribes
        /// through the property and not through its parameter.
        /// </summary>
        public MyLyncConv(Microsoft.Lync.Model.Conversation.Conversation conversation)
            : base()
        {
            this.BoundConversation = conversation;
            this.registerEvents(conversation);
        }

        /// <summary>
        /// Also copies the in-meeting conversation ID when the conversation exposes it. A
        /// non-string value leaves ConversationID null because of the as cast.
        /// </summary>
        public MyLyncConv(Microsoft.Lync.Model.Conversation.Conversation conversation, Lync2013Wrapper parent)
            : base()
        {
            this.BoundConversation = conversation;
            this.registerEvents(conversation);

            object conversationId = null;
            if (conversation.Properties.TryGetValue(ConversationProperty.InMeetingConversationID, out conversationId) == true)
            {
                this.ConversationID = conversationId as string;
            }
        }

        public List<MyLyncParticipant> LyncParticipantList 
        {
            get
            {
                return this.lyncParticipantList;
            }
            set
            {
                this.lyncParticipantList = value;
            }
        }


        public bool IsAudioActive 
        {
            get
            {
                return this.isAudioActive;
            }
            set
            {
                this.isAudioActive = value;
            }
        }

        /// <summary>
        /// True only while the bound conversation's last zero-status state change was to Active.
        /// </summary>
        public bool IsConvActive
        {
            get
            {
                return this.isConvActive;
            }
            set
            {
                this.isConvActive = value;
            }
        }

        public string ConversationID
        {
            get
            {
                return this.conversationId;
            }
            set
            {
                this.conversationId = value;
            }
        }

        public string ConversationIDold
        {
            get
            {
                return this.conversationIdold;
            }
            set
            {
                this.conversationIdold = value;
            }
        }

        public IntPtr ConversationWindowHandle
        {
            get
            {
                return this.hWnd;
            }
            set
            {
                if (this.hWnd != value)
                {
                    this.hWnd = value;
                }
            }
        }


        string conversationTitle;
        public string ConversationTitle
        {
            get
            {
                return this.conversationTitle;
            }
            set
            {
                if (this.conversationTitle != value)
                {
                    this.conversationTitle = value;
                }
            }
        }


        public eCallDirection AudioCallDirection
        {
            get
            {
                return audioCallDirection;
            }
            set
            {
                audioCallDirection = value;
            }
        }

        private Microsoft.Lync.Model.Conversation.Conversation conversation;

        public Microsoft.Lync.Model.Conversation.Conversation BoundConversation
        {
            get
            {
                return conversation;
            }
            set
            {
                conversation = value;
            }
        }

        public List<ModalityAction> AvailableModalityActions
        {
            get
            {
                return availableModalityActions;
            }
        }

        private void SetAvailableModalityActions(List<ModalityAction> value)
        {
            availableModalityActions = value;
        }

        public List<ConversationAction> AvailableConversationActions
        {
            get
            {
                return availableConversationActions;
            }
        }

        private void SetAvailableConversationActions(List<ConversationAction> value)
        {
            availableConversationActions = value;
        }

        string primaryRemoteName = null;

        public string PrimaryRemoteName
        {
            get
            {
                return primaryRemoteName;
            }
            set
            {
                primaryRemoteName = value;
            }
        }


        string primaryRemoteUri = null;

        public string PrimaryRemoteUri
        {
            get
            {
                return primaryRemoteUri;
            }
            set
            {
                primaryRemoteUri = value;
            }
        }




        private bool isProperlyRegisterred = false;

        public bool IsProperlyRegisterred
        {
            get
            {
                return isProperlyRegisterred;
            }
            set
            {
                isProperlyRegisterred = value;
            }
        }





        private ConversationWindow conversationWindowRef;
        public ConversationWindow ConversationWindowRef
        {
            get
            {
                return conversationWindowRef;
            }
            set
            {
                conversationWindowRef = value;
            }
        }



        /// <summary>
        /// Subscribes through BoundConversation and does not read its parameter, so
        /// BoundConversation must already be set.
        /// </summary>
        void registerEvents(Microsoft.Lync.Model.Conversation.Conversation conversation)
        {
            BoundConversation.StateChanged += BindedConversation_StateChanged;
        }

        /// <summary>
        /// Does nothing when no conversation is bound; otherwise removes the single StateChanged
        /// handler that registerEvents added.
        /// </summary>
        public void UnregisterConversationEvents()
        {
            if(BoundConversation != null)
            {
                BoundConversation.StateChanged -= BindedConversation_StateChanged;
            }
        }

        /// <summary>
        /// Tracks whether the bound conversation is Active, with optional debug logging around the
        /// work. An event with a non-zero StatusCode leaves IsConvActive unchanged. Otherwise, any
        /// new state other than Active, such as Terminated, sets it false.
        /// </summary>
        [MethodName("BindedConversation_StateChanged")]
        void BindedConversation_StateChanged(object sender, ConversationStateChangedEventArgs e)
        {
            IDebugger debugger = null;
            #region log activation
            if (Debugger.DebuggingIsActive == true)
            {
                // A debugger session is opened only while debugging is active, and every later log
                // call also checks debugger for null.
                debugger = Debugger.PluginDebugger(System.Guid.NewGuid()).StartMemberDebugging(MethodInfo.GetCurrentMethod().Name);   
            }
            #endregion
            try
            {
                if (e.StatusCode == 0)
                {

                    #region log entry
                    if (Debugger.DebuggingIsActive == true && debugger != null)
                    {
                        debugger.Information(@"In-Process: Conversation state changed to: '" + e.OldState.ToString() + @"' from '" + e.NewState.ToString());
                    }
                    #endregion

                    if(e.NewState == Microsoft.Lync.Model.Conversation.ConversationState.Active)
                    {
                        IsConvActive = true;
                    }else
                    {
                        IsConvActive = false;
                    }
                }

                #region log exit
                if (Debugger.DebuggingIsActive == true && debugger != null)
                {
                    debugger.Information(@"In-Process: Process completed");
                }
                #endregion
            }
            catch (Exception x)
            {
                #region log error
                if (Debugger.DebuggingIsActive == true && debugger != null)
                {
                    debugger.Error(x);
                    
                    // Walks the whole InnerException chain so that each nested cause is logged
                    // separately.
                    Exception inEx = x.InnerException;
                    while(inEx != null)
                    {
                        debugger.InnerError(inEx);
                        inEx = inEx.InnerException;
                    }

                    if(debugger != null)
                    {
                        debugger.LastException = x;
                    }
                }
                #endregion

                #region err: throw
                // The exception is rethrown only when Debugger.ThrowOnException is set; otherwise
                // it is swallowed after logging. In both cases the finally block stops the debug
                // session.
                if (Debugger.ThrowOnException == true)
                {
                    throw;
                }
                #endregion

                #region log exit --> on err
                if (Debugger.DebuggingIsActive == true && debugger != null)
                {
                    debugger.Information(@"In-Process: Process abnormal completion");
                }
                #endregion
            }
            #region log exit
            finally
            {
                if (Debugger.DebuggingIsActive == true && debugger != null)
                {
                    debugger.StopMemberDebugging();
                }
            }
            #endregion
        }




        /// <summary>
        /// Appends content to the first participant whose URL contains puri as a substring, keyed
        /// by the current UTC tick count. If no participant matches, the message is dropped.
        /// Dictionary.Add throws ArgumentException when two messages for one participant get the
        /// same tick.
        /// </summary>
        internal void addMessageToParticipant(string puri, string content)
        {
            if (this.LyncParticipantList != null)
            {
                MyLyncParticipant p
                    = this.LyncParticipantList.Where(aVariable => aVariable.ParticipantURL.Contains(puri)).FirstOrDefault();
                if (p != null)
                {
                    p.MessagesDict.Add(System.DateTime.Now.ToUniversalTime().Ticks, content);
                }
            }
        }
    }

    /// <summary>
    /// Holds one conversation participant's URL, name and self flag, plus its messages keyed by
    /// time.
    /// </summary>
    public class MyLyncParticipant
    {
        private string id;
        private string name;
        private bool isSelf_;

        /// <summary>
        /// Keys are UTC tick counts set by addMessageToParticipant, and values are the message
        /// texts.
        /// </summary>
        private Dictionary<long, string> messages = new Dictionary<long, string>();
        public MyLyncParticipant()
            : base()
        { }

        /// <summary>
        /// isSelf defaults to false, so remote participants can leave it out.
        /// </summary>
        public MyLyncParticipant(string name, string url, bool isSelf = false)
            : base()
        {
            this.ParticipantName = name;
            this.ParticipantURL = url;
            this.IsSelf = isSelf;
        }

        public string ParticipantURL 
        {
            get
            {
                return this.id;
            }
            set
            {
                this.id = value;
            }
        }

        public string ParticipantName
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }

        public bool IsSelf
        {
            get
            {
                return this.isSelf_;
            }
            set
            {
                this.isSelf_ = value;
            }
        }



        public Dictionary<long, string> MessagesDict
        {
            get
            {
                return this.messages;
            }
            set
            {
                this.messages = value;
            }
        }

        /// <summary>
        /// Builds one 'ticks=&gt;text' line per message, each ending in Environment.NewLine, in the
        /// dictionary's enumeration order. It returns an empty string when there are no messages.
        /// For example, key 100 with text 'hi' yields '100=&gt;hi' followed by a newline.
        /// </summary>
        public string Messages
        {
            get
            {
                string messages = string.Empty;
                foreach(KeyValuePair<long, string> kvPair in this.messages)
                {
                    messages += kvPair.Key + @"=>" + kvPair.Value + Environment.NewLine;
                }
                return messages;
            }
        }
    }
}
