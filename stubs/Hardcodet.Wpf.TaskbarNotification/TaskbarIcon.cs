// Stand-in for Hardcodet.Wpf.TaskbarNotification.TaskbarIcon (WPF tray icon): only the members the
// main program and its UI use. It draws no tray icon; custom balloons open as a plain Popup.
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://www.hardcodet.net/taskbar", "Hardcodet.Wpf.TaskbarNotification")]

namespace Hardcodet.Wpf.TaskbarNotification
{
    public enum BalloonIcon { None, Info, Warning, Error }

    public class TaskbarIcon : FrameworkElement
    {
        public event RoutedEventHandler TrayLeftMouseUp;

        public TaskbarIcon()
        {
            // As the library does, the context menu gets the icon's data context.
            DataContextChanged += (s, e) => { if (ContextMenu != null) ContextMenu.DataContext = e.NewValue; };
        }

        public System.Drawing.Icon Icon { get; set; }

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
        }
    }
}
