using System;

namespace CTIWPFControls.Classes
{
    /// <summary>
    /// A call requested by a click in a window (history call back): which number, through which plug-in.
    /// </summary>
    public class CallBtnClickEventArgs : EventArgs
    {
        public string CallPluginName { get; set; }

        public string TargedIdenitfier { get; set; }
    }
}
