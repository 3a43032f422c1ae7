using NorreVio.Classes;

namespace NorreVio.Models
{
    /// <summary>
    /// The state the balloon of the user interface keeps on a call model.
    /// </summary>
    public partial class CallModelPluginData
    {
        public CTICallItem OriginalCTICallItem { get; set; }

        public int IsAlerting { get; set; }

        public int IsConnected { get; set; }

        public int State { get; set; }

        public bool IsActive { get; set; }

        public bool IsSelected { get; set; }

        /// <summary>
        /// A call that is connected or still being set up.
        /// </summary>
        public bool IsCallActive()
        {
            return ActualCallState == ActualCallStateEnum.IsActive || ActualCallState == ActualCallStateEnum.IsConnecting;
        }
    }

    public partial class ChatModelBase
    {
        /// <summary>
        /// The chat state the balloon of the user interface keeps.
        /// </summary>
        public int State { get; set; }
    }
}
