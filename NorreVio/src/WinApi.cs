using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;

namespace NorreVio
{
    public static class WinApi
    {
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Brings the window of an open popup to the foreground, so it takes the keyboard focus.
        /// </summary>
        public static void ActivatePopup(Popup popup)
        {
            var source = popup.Child == null ? null : PresentationSource.FromVisual(popup.Child) as HwndSource;
            if (source != null)
            {
                SetForegroundWindow(source.Handle);
            }
        }
    }
}
