using System.Windows;
using CTIWPFControls.ViewModel;

namespace CTIWPFControls.Views
{
    public partial class PDPreviewWindow
    {
        /// <summary>
        /// A list's call button was clicked; the clicked element's DataContext is its PDPreviewItem.
        /// </summary>
        public event RoutedEventHandler AnswerButtonClicked;

        public event RoutedEventHandler SendPersonalNotificationButtonClicked;

        public PDPreviewWindow(PDPreview model) : this()
        {
            DataContext = model;
        }

        private void AnswerButton_Click(object sender, RoutedEventArgs e)
        {
            AnswerButtonClicked?.Invoke(sender, e);
        }

        private void SendPersonalNotificationButton_Click(object sender, RoutedEventArgs e)
        {
            SendPersonalNotificationButtonClicked?.Invoke(sender, e);
        }

        /// <summary>
        /// Back from the attached dialer to the lists, as the close message does: the list grid
        /// takes input again and the dialer window closes.
        /// </summary>
        private void ReturnButton_Click(object sender, RoutedEventArgs e)
        {
            CreatePDWindowHandler(Constants.CLOSE_PREVIEW_WINDOW);
        }

        /// <summary>
        /// The attached dialer window may close: the list grid takes input again.
        /// </summary>
        private bool MainPDLWindowClosed()
        {
            PreviewGrid.IsEnabled = true;
            AttachButton.IsEnabled = true;
            DetachButton.IsEnabled = false;
            TransientPDL = null;
            return true;
        }
    }

    /// <summary>
    /// Names of the messages the preview window listens to.
    /// </summary>
    internal static class Constants
    {
        public const string SWITCH_TO_ADAPTIVE_CONTEXT = "SWITCH_TO_ADAPTIVE_CONTEXT";
        public const string CLOSE_PREVIEW_WINDOW = "CLOSE_PREVIEW_WINDOW";
    }
}
