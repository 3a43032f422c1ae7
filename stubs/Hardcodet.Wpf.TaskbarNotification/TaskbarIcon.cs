// Stand-in for Hardcodet.Wpf.TaskbarNotification.TaskbarIcon (WPF tray icon): only the members the
// main program and its UI use. The tray icon is a System.Windows.Forms.NotifyIcon: it shows Icon with
// the ToolTip text, raises TrayLeftMouseUp on a left click, opens the WPF ContextMenu on a right click,
// shows ShowBalloonTip's tip and is removed on Dispose or when the application exits. Custom balloons
// open as a plain Popup.
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://www.hardcodet.net/taskbar", "Hardcodet.Wpf.TaskbarNotification")]

namespace Hardcodet.Wpf.TaskbarNotification
{
    public enum BalloonIcon { None, Info, Warning, Error }

    public class TaskbarIcon : FrameworkElement, IDisposable
    {
        public event RoutedEventHandler TrayLeftMouseUp;

        private System.Windows.Forms.NotifyIcon notifyIcon;

        public TaskbarIcon()
        {
            // As the library does, the context menu gets the icon's data context.
            DataContextChanged += (s, e) => { if (ContextMenu != null) ContextMenu.DataContext = e.NewValue; };
            // As the library does, the icon leaves the tray when the application ends.
            if (Application.Current != null) Application.Current.Exit += (s, e) => Dispose();
        }

        /// <summary>The tray icon, created when first needed.</summary>
        private System.Windows.Forms.NotifyIcon NotifyIcon
        {
            get
            {
                if (notifyIcon == null)
                {
                    notifyIcon = new System.Windows.Forms.NotifyIcon();
                    notifyIcon.MouseUp += OnTrayMouseUp;
                }
                return notifyIcon;
            }
        }

        public System.Drawing.Icon Icon
        {
            get { return NotifyIcon.Icon; }
            set { NotifyIcon.Icon = value; NotifyIcon.Visible = value != null; }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // The tray shows at most 63 characters of tool tip.
            if (e.Property == ToolTipProperty)
            {
                string text = Convert.ToString(e.NewValue);
                NotifyIcon.Text = text.Length > 63 ? text.Substring(0, 63) : text;
            }
        }

        private void OnTrayMouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                TrayLeftMouseUp?.Invoke(this, new RoutedEventArgs());
            }
            else if (e.Button == System.Windows.Forms.MouseButtons.Right && ContextMenu != null)
            {
                ContextMenu.DataContext = DataContext;
                ContextMenu.Placement = PlacementMode.MousePoint;
                ContextMenu.IsOpen = true;
                // The menu's window comes to the front, so that a click elsewhere closes it.
                var source = PresentationSource.FromVisual(ContextMenu) as HwndSource;
                if (source != null) SetForegroundWindow(source.Handle);
            }
        }

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        public Popup CustomBalloon { get; private set; }

        public void ShowCustomBalloon(UIElement balloon, PopupAnimation animation, int? timeout, int? xoffset = null, int? yoffset = null)
        {
            CloseBalloon();
            Point p = GetPopupTrayPosition();
            CustomBalloon = new Popup { Child = balloon, PopupAnimation = animation, Placement = PlacementMode.AbsolutePoint,
                HorizontalOffset = p.X - (xoffset ?? 0), VerticalOffset = p.Y - (yoffset ?? 0), StaysOpen = true, IsOpen = true };
        }

        public void CloseBalloon()
        {
            if (CustomBalloon == null) return;
            CustomBalloon.IsOpen = false;
            CustomBalloon.Child = null;
            CustomBalloon = null;
        }

        /// <summary>Bottom right corner of the work area, where the tray sits.</summary>
        public Point GetPopupTrayPosition()
        {
            return SystemParameters.WorkArea.BottomRight;
        }

        public void ShowBalloonTip(string title, string message, BalloonIcon symbol)
        {
            // BalloonIcon's values are those of ToolTipIcon, in the same order.
            NotifyIcon.ShowBalloonTip(10000, title, message, (System.Windows.Forms.ToolTipIcon)symbol);
        }

        public void Dispose()
        {
            if (notifyIcon == null) return;
            notifyIcon.Visible = false;
            notifyIcon.Dispose();
            notifyIcon = null;
        }
    }
}
