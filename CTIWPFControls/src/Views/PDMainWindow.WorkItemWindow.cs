using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace CTIWPFControls.Views
{
    public partial class PDMainWindow
    {
        /// <summary>
        /// Shows the work item's text in a small window of its own; runs on its own STA thread,
        /// whose dispatcher ends when the window is closed.
        /// </summary>
        private void ShowWorkItemImage(string text)
        {
            Window window = new Window { Content = new TextBlock { Text = text, Margin = new Thickness(8) }, SizeToContent = SizeToContent.WidthAndHeight, Topmost = true };
            window.Closed += (sender, e) => Dispatcher.CurrentDispatcher.BeginInvokeShutdown(DispatcherPriority.Background);
            window.Show();
            Dispatcher.Run();
        }
    }
}
