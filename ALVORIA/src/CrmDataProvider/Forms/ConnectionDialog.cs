/*
 * A Windows Forms dialog that builds its layout in code and fills its fields from an
 * InitParameters. On OK it turns the fields back into a new InitParameters. The constructor lays
 * out caption-control pairs in a two-column table, wires the buttons and the integrated-security
 * box, then copies the given values in. Accept reads the controls back and, if asked, checks the
 * connection. Only after that does it publish Parameters and close the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ALVORIA.CrmDataProvider.Helper;
using ALVORIA.CrmDataProvider.WebService;
using Microsoft.Crm.Sdk.Messages;

namespace ALVORIA.CrmDataProvider.Forms
{
    /// <summary>
    /// Edits a connection profile: profile name, server address, organisation, sign-in type and
    /// account. OK gives the edited copy in Parameters; with testConnection OK first asks the CRM
    /// who the user is and stays open with the error if it cannot.
    /// </summary>
    public class ConnectionDialog : Form
    {
        private readonly bool testConnection;
        private readonly TextBox profile = new TextBox(), server = new TextBox(), organisation = new TextBox(), friendlyName = new TextBox(),
            domain = new TextBox(), user = new TextBox(), password = new TextBox { UseSystemPasswordChar = true };
        private readonly ComboBox connectionType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly CheckBox integrated = new CheckBox { Text = "Integrated security", AutoSize = true };
        /// <summary>
        /// Shows the last test error. A zero MaximumSize height lets long messages wrap at 420
        /// pixels while the label grows downward.
        /// </summary>
        private readonly Label status = new Label { AutoSize = true, ForeColor = Color.DarkRed, MaximumSize = new Size(420, 0) };

        public ConnectionDialog(InitParameters parameters, bool testConnection)
        {
            this.testConnection = testConnection;
            Text = "CRM connection";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            // The list holds the enum's names as strings, so the initial selection goes through
            // ToString and Accept goes back through Enum.Parse.
            connectionType.Items.AddRange(Enum.GetNames(typeof(Definitions.eCrmConnectionType)));

            var table = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Fill, Padding = new Padding(8) };
            // Each call adds two controls, which the two-column table places as one row: the
            // caption on the left and the 280-pixel control on the right.
            void Row(string caption, Control control)
            {
                control.Width = 280;
                table.Controls.Add(new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left });
                table.Controls.Add(control);
            }
            Row("Profile", profile);
            Row("Server", server);
            Row("Organisation", organisation);
            Row("Display name", friendlyName);
            Row("Connection type", connectionType);
            Row("Domain", domain);
            Row("User", user);
            Row("Password", password);
            table.Controls.Add(new Label());
            table.Controls.Add(integrated);
            table.Controls.Add(status);
            table.SetColumnSpan(status, 2);
            var ok = new Button { Text = "OK" };
            // OK carries no DialogResult, so clicking it leaves the form open unless Accept sets
            // DialogResult itself.
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Dock = DockStyle.Fill };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            table.Controls.Add(buttons);
            table.SetColumnSpan(buttons, 2);
            Controls.Add(table);
            AcceptButton = ok;
            CancelButton = cancel;
            ok.Click += (s, e) => Accept();
            // This handler is wired before the values are copied in, so setting Checked from the
            // parameters further down also disables the domain, user and password boxes. Their
            // text is kept and still copied into the edited profile.
            integrated.CheckedChanged += (s, e) => domain.Enabled = user.Enabled = password.Enabled = !integrated.Checked;

            // A null parameters object leaves every field empty, integrated security off and the
            // type OnPremise.
            profile.Text = parameters?.ActiveProfile ?? string.Empty;
            server.Text = parameters?.CrmServerName ?? string.Empty;
            organisation.Text = parameters?.OrganisationName ?? string.Empty;
            friendlyName.Text = parameters?.OrganisationFriendlyName ?? string.Empty;
            domain.Text = parameters?.UserDomain ?? string.Empty;
            user.Text = parameters?.UserName ?? string.Empty;
            password.Text = parameters?.UserPassword ?? string.Empty;
            integrated.Checked = parameters?.WebServiceIntegratedSecurity ?? false;
            connectionType.SelectedItem = (parameters?.CrmConnectionType ?? Definitions.eCrmConnectionType.OnPremise).ToString();
            crmOffline = parameters?.CrmOffline ?? false;
        }

        /// <summary>
        /// No control shows this value; it is copied unchanged from the incoming parameters into
        /// the edited copy.
        /// </summary>
        private readonly bool crmOffline;

        /// <summary>
        /// The edited profile (after OK).
        /// </summary>
        public InitParameters Parameters { get; private set; }

        private void Accept()
        {
            // Names and addresses are trimmed; the password is taken exactly as typed.
            var edited = new InitParameters
            {
                ActiveProfile = profile.Text.Trim(),
                CrmServerName = server.Text.Trim(),
                OrganisationName = organisation.Text.Trim(),
                OrganisationFriendlyName = friendlyName.Text.Trim(),
                UserDomain = domain.Text.Trim(),
                UserName = user.Text.Trim(),
                UserPassword = password.Text,
                WebServiceIntegratedSecurity = integrated.Checked,
                CrmOffline = crmOffline,
                CrmConnectionType = (Definitions.eCrmConnectionType)Enum.Parse(typeof(Definitions.eCrmConnectionType), (string)connectionType.SelectedItem)
            };
            if (testConnection)
            {
                try
                {
                    Cursor = Cursors.WaitCursor;
                    // Any exception counts as a failed test, whether it comes from building the
                    // service or from the WhoAmI call.
                    OrganizationServiceFactory.Create(edited, out _).Execute(new WhoAmIRequest());
                }
                catch (Exception e)
                {
                    status.Text = e.Message;
                    // Returning here leaves Parameters and DialogResult unset, so the dialog stays
                    // open showing the error.
                    return;
                }
                finally
                {
                    // This runs on success and on failure alike, so the wait cursor never outlives
                    // the test.
                    Cursor = Cursors.Default;
                }
            }
            Parameters = edited;
            // Setting DialogResult closes a modal form. Parameters is set first, so the caller can
            // read it once ShowDialog returns.
            DialogResult = DialogResult.OK;
        }
    }
}
