// Stand-in for the audio/video part of the Lync client SDK (namespace
// Microsoft.Lync.Model.Conversation.AudioVideo): a conversation's audio modality, which is answered,
// placed, rejected, hung up, transferred and retrieved, and its audio channel, which sends DTMF.
using System;
using System.Collections.Generic;

namespace Microsoft.Lync.Model.Conversation.AudioVideo
{
    public enum TransferOptions { None }

    public enum ChannelAction { SendDtmf }

    public enum ChannelState { None, SendReceive }

    public class ChannelActionAvailabilityEventArgs : EventArgs
    {
    }

    public class ChannelStateChangedEventArgs : EventArgs
    {
        public ChannelState OldState { get; }
        public ChannelState NewState { get; }
    }

    public class AVModality : Modality
    {
        internal AVModality(Conversation conversation, ModalityState state) : base(conversation, null, state)
        {
            AudioChannel = new AudioChannel(this);
            // Every contact can be reached by audio: the capability flags are set.
            foreach (ModalityProperty property in new[] { ModalityProperty.IsActive, ModalityProperty.Ringing, ModalityProperty.Active, ModalityProperty.Held })
            {
                Properties[property] = true;
            }
        }

        public AudioChannel AudioChannel { get; }
        public VideoChannel VideoChannel { get; } = new VideoChannel();

        /// <summary>
        /// The contact the call was last handed to.
        /// </summary>
        public string TransferredTo { get; private set; }

        internal override ModalityAction[] ActionsIn(ModalityState state)
        {
            switch (state)
            {
                case ModalityState.Disconnected: return new[] { ModalityAction.Connect };
                case ModalityState.Notified: return new[] { ModalityAction.Connect, ModalityAction.Accept, ModalityAction.Reject };
                case ModalityState.Connecting:
                case ModalityState.Connected: return new[] { ModalityAction.Disconnect };
                default: return new ModalityAction[0];
            }
        }

        /// <summary>
        /// Answers a ringing call, or places the call to the participants, which then rings there
        /// (Connecting) until the remote party answers.
        /// </summary>
        public IAsyncResult BeginConnect(AsyncCallback callback, object state)
        {
            Require(ModalityAction.Connect);
            ChangeState(State == ModalityState.Notified ? ModalityState.Connected : ModalityState.Connecting);
            return CompletedResult.Complete(callback, state);
        }

        public void EndConnect(IAsyncResult result) { }

        /// <summary>
        /// The remote party answers the call placed to it; returns when the client has raised the
        /// notifications.
        /// </summary>
        public void RemoteAnswer()
        {
            if (State != ModalityState.Connecting)
            {
                throw new LyncClientException("No call is ringing at the remote party.");
            }
            ChangeState(ModalityState.Connected);
            ClientEvents.Wait();
        }

        public IAsyncResult BeginDisconnect(ModalityDisconnectReason reason, AsyncCallback callback, object state)
        {
            Require(ModalityAction.Disconnect);
            ChangeState(ModalityState.Disconnected);
            return CompletedResult.Complete(callback, state);
        }

        public void EndDisconnect(IAsyncResult result) { }

        public void Reject(ModalityDisconnectReason reason)
        {
            Require(ModalityAction.Reject);
            ChangeState(ModalityState.Disconnected);
        }

        /// <summary>
        /// Hands the connected call to target; this side's audio then disconnects.
        /// </summary>
        public IAsyncResult BeginTransfer(Contact target, TransferOptions options, AsyncCallback callback, object state)
        {
            if (State != ModalityState.Connected)
            {
                throw new LyncClientException("Only a connected call can be transferred.");
            }
            TransferredTo = target.Uri;
            ChangeState(ModalityState.Transferring);
            ChangeState(ModalityState.Disconnected);
            return CompletedResult.Complete(callback, state);
        }

        public void EndTransfer(out ModalityState state, out IList<string> members, IAsyncResult result)
        {
            state = State;
            members = new List<string> { TransferredTo };
        }

        public IAsyncResult BeginRetrieve(AsyncCallback callback, object state)
        {
            Require(ModalityAction.Retrieve);
            ChangeState(ModalityState.Connected);
            return CompletedResult.Complete(callback, state);
        }

        public void EndRetrieve(IAsyncResult result) { }

        private void Require(ModalityAction action)
        {
            if (!CanInvoke(action))
            {
                throw new LyncClientException(action + " is not possible while the audio is " + State + ".");
            }
        }
    }

    public class AudioChannel
    {
        internal AudioChannel(AVModality modality) { Modality = modality; }

        public AVModality Modality { get; }

        /// <summary>
        /// The tone digits sent on this channel so far.
        /// </summary>
        public string SentDtmf { get; private set; } = "";

        public event EventHandler<ChannelActionAvailabilityEventArgs> ActionAvailabilityChanged;
        public event EventHandler<ChannelStateChangedEventArgs> StateChanged;

        public bool CanInvoke(ChannelAction action) => Modality.State == ModalityState.Connected;

        public IAsyncResult BeginSendDtmf(string digits, AsyncCallback callback, object state)
        {
            SentDtmf += digits;
            return CompletedResult.Complete(callback, state);
        }

        public void EndSendDtmf(IAsyncResult result) { }
    }

    public class VideoChannel
    {
    }
}
