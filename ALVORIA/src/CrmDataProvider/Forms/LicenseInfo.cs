/*
 * A fixed-size dialog that shows a licence check's state and message joined by a colon, or a fixed
 * text when no result is given.
 */
using System.Drawing;
using System.Windows.Forms;
using ALVORIA.CrmDataProvider.Licensing;

namespace ALVORIA.CrmDataProvider.Forms
{
    /// <summary>
    /// Shows the user the outcome of a licence check.
    /// </summary>
    public class LicenseInfo : Form
    {
        public LicenseInfo(LicenseResult result)
        {
            Text = "Licence";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(420, 140);
            var close = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            var text = new Label { Dock = DockStyle.Fill, Padding = new Padding(10), Text = result == null ? "No licence found." : result.LicenseState + ": " + result.LicenseMessage };
            // The label is added before the button, so docking places the button at the bottom
            // first and the label fills only the space that remains.
            Controls.Add(text);
            Controls.Add(close);
            AcceptButton = close;
        }
    }
}
