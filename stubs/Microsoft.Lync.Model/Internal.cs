// Stand-in for the base of the Lync client SDK's model objects (Microsoft.Lync.Model.Internal.UCWBase):
// the communicator object behind a model object, and the context data a conversation receives.
using System;

namespace Microsoft.Lync.Model.Internal
{
    public class UCWBase
    {
        /// <summary>
        /// The client's own object behind this one; the stand-in client has none.
        /// </summary>
        public object InnerObject { get; set; }
    }
}

namespace Microsoft.Lync.Model.Conversation
{
    public class InitialContextEventArgs : EventArgs
    {
        public string ApplicationId { get; set; }

        public string ApplicationData { get; set; }
    }
}
