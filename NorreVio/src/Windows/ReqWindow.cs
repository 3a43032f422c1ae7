using System.Text;
using System.Windows.Forms;
using NorreVio.Controller;

namespace NorreVio.Windows
{
    /// <summary>
    /// Browser window that opens a CRM page with form data posted to it. It is shown modally from
    /// its constructor, so the thread that builds it keeps it open.
    /// </summary>
    public class ReqWindow : Form
    {
        public ReqWindow(string postData, string url, RegistryController.PositionDirection positionDirection)
        {
            var browser = new WebBrowser { Dock = DockStyle.Fill, ScriptErrorsSuppressed = true };
            Controls.Add(browser);
            var area = Screen.PrimaryScreen.WorkingArea;
            // A direction puts the window on that half of the screen, as OpenURLinBrowser does.
            switch (positionDirection)
            {
                case RegistryController.PositionDirection.left: area.Width /= 2; break;
                case RegistryController.PositionDirection.right: area.Width /= 2; area.X += area.Width; break;
                case RegistryController.PositionDirection.top: area.Height /= 2; break;
                case RegistryController.PositionDirection.bottom: area.Height /= 2; area.Y += area.Height; break;
            }
            StartPosition = FormStartPosition.Manual;
            Bounds = area;
            browser.Navigate(url, null, Encoding.UTF8.GetBytes(postData ?? string.Empty), "Content-Type: application/x-www-form-urlencoded\r\n");
            ShowDialog();
        }
    }
}
