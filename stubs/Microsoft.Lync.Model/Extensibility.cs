// Stand-in for the automation part of the Lync client SDK (namespace Microsoft.Lync.Model.Extensibility):
// the conversation windows of the client. Their handles are numbers the stand-in hands out, not
// windows of the desktop; docking and resizing are only kept as state.
using System;

namespace Microsoft.Lync.Model.Extensibility
{
    public enum ConversationWindowState { Initialized, Created, Destroyed }

    public class ConversationWindowStateChangedEventArgs : EventArgs
    {
        public ConversationWindowState OldState { get; }
        public ConversationWindowState NewState { get; }
    }

    public class ConversationWindowNeedsSizeChangeEventArgs : EventArgs
    {
    }

    public class ConversationWindowNeedsAttentionEventArgs : EventArgs
    {
    }

    public class Automation
    {
        public ConversationWindow GetConversationWindow(Conversation.Conversation conversation) => conversation.Window;
    }

    public class ConversationWindow
    {
        private static int lastHandle = 0x10000;

        internal ConversationWindow(Conversation.Conversation conversation)
        {
            Conversation = conversation;
            Handle = new IntPtr(System.Threading.Interlocked.Increment(ref lastHandle));
        }

        public Conversation.Conversation Conversation { get; }
        public IntPtr Handle { get; }
        public bool IsDocked { get; private set; }
        public int Width { get; private set; } = 400;
        public int Height { get; private set; } = 300;

        public event EventHandler<ConversationWindowStateChangedEventArgs> StateChanged;
        public event EventHandler<ConversationWindowNeedsSizeChangeEventArgs> NeedsSizeChange;
        public event EventHandler<ConversationWindowNeedsAttentionEventArgs> NeedsAttention;

        public void Dock(IntPtr parent) => IsDocked = true;

        public void UndockConversationWindow() => IsDocked = false;

        /// <summary>
        /// Closing the conversation window ends its conversation.
        /// </summary>
        public void Close() => Conversation.End();

        public void Resize(int width, int height)
        {
            Width = width;
            Height = height;
        }
    }
}
