/*
 * Shows the current CRM connection settings and lets the user replace them. On Load, the labels
 * are filled from the InitParameters held by the ManagedConnection singleton. The change button
 * opens the connection dialog. A non-null result is saved to the registry and becomes the live
 * parameters. The connection and the server settings are then reset, and the user is notified when
 * the connection type changed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.Helper;
using ALVORIA.CrmDataProvider.DPController;
using Microsoft.Win32;
using NorreVio.Controller;

namespace NorreVio.SettingsWindow
{
    public class CrmSettingsPanel : ucBase
    {
        private IContainer components;
        private Label lblConnectionHeader;
        private Button btnChangeCRM;
        private Label lblCrmServerCaption;
        private Label lblOrganisationCaption;
        private Label lblCrmServerName;
        private Label lblAuthServerAddress;
        private Label lblUserNameCaption;
        private Label lblUserName;
        private Label lblDescription;
        private PictureBox picIcon;
        private Label lblOrganisationFriendlyNameCaption;
        private Label lblOrganisationFriendlyName;

        public CrmSettingsPanel()
        {
            InitializeComponent();
        }

        private void CrmSettingsPanel_Load(object sender, EventArgs e)
        {
            InitParameters init = ManagedConnection.Instance.InitParameters;
            // lblAuthServerAddress is filled with OrganisationName, not with a server address.
            this.lblCrmServerName.Text = init.AccessibleCrmServerName;
            this.lblAuthServerAddress.Text = init.OrganisationName;
            this.lblOrganisationFriendlyName.Text = init.OrganisationFriendlyName;

            string userName;
            // With integrated security the label shows the Windows identity the process runs as,
            // because the stored domain and user name are not what authenticates.
            if (init.WebServiceIntegratedSecurity)
            {
                userName = @"Integrated Security as: " + System.Security.Principal.WindowsIdentity.GetCurrent().Name + StringLookup.ii(-1439182068);
            }
            else
            {
                userName = init.UserDomain + ", " + init.UserName;
            }
            this.lblUserName.Text = userName;
        }

        private void btnChangeCRM_Click(object sender, EventArgs e)
        {
            // The old parameters are kept so their connection type can still be compared after
            // newInit replaces them.
            InitParameters oldInit = ManagedConnection.Instance.InitParameters;
            InitParameters newInit = ManagedConnection.Instance.ShowConnectionDialog(true, oldInit, false);
            // A null result leaves the registry, the connection and the cached settings untouched.
            if (newInit != null)
            {
                newInit.WriteToRegistry(newInit.ActiveProfile);
                // CreateSubKey opens the key under HKEY_CURRENT_USER, or creates it if absent.
                RegistryKey key = Registry.CurrentUser.CreateSubKey(DPRegistryController.ApplicationRegistryRoot);
                if (key != null)
                {
                    // A null profile is not written, so any earlier ActiveProfile value stays in
                    // the registry.
                    if (newInit.ActiveProfile != null)
                    {
                        key.SetValue("ActiveProfile", newInit.ActiveProfile);
                    }
                }

                ManagedConnection.Instance.InitParameters = newInit;
                ManagedConnection.Instance.ResetConnection();
                ServerSettingsController.Instance.Reset();
                // The restart notice appears only when the connection type differs, e.g. an
                // integrated-to-credential switch; other edits need no notice.
                if (newInit.CrmConnectionType != oldInit.CrmConnectionType)
                {
                    string msg = UIController.Instance.Translator.TranslateString("The change will take affect after Lync client is restarted. Please restart Lync client and TI Client.", StringLookup.ii(-1439204731));
                    string title = UIController.Instance.Translator.TranslateString("Notification", StringLookup.ii(-1439204778));
                    MessageBox.Show(msg, title);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(CrmSettingsPanel));
            this.lblOrganisationFriendlyName = new Label();
            this.lblOrganisationFriendlyNameCaption = new Label();
            this.picIcon = new PictureBox();
            this.lblDescription = new Label();
            this.lblUserName = new Label();
            this.lblUserNameCaption = new Label();
            this.lblAuthServerAddress = new Label();
            this.lblCrmServerName = new Label();
            this.lblOrganisationCaption = new Label();
            this.lblCrmServerCaption = new Label();
            this.btnChangeCRM = new Button();
            this.lblConnectionHeader = new Label();
            ((ISupportInitialize)this.picIcon).BeginInit();
            this.SuspendLayout();
            // 
            // lblOrganisationFriendlyName
            // 
            this.lblOrganisationFriendlyName.AutoSize = true;
            this.lblOrganisationFriendlyName.Font = new Font(StringLookup.ii(-1439239214), 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.lblOrganisationFriendlyName.Location = new Point(148, 115);
            this.lblOrganisationFriendlyName.Name = StringLookup.ii(-1439244417);
            this.lblOrganisationFriendlyName.Size = new Size(73, 13);
            this.lblOrganisationFriendlyName.TabIndex = 95;
            this.lblOrganisationFriendlyName.Text = StringLookup.ii(-1439244438);
            // 
            // lblOrganisationFriendlyNameCaption
            // 
            this.lblOrganisationFriendlyNameCaption.AutoSize = true;
            this.lblOrganisationFriendlyNameCaption.Font = new Font(StringLookup.ii(-1439239214), 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.lblOrganisationFriendlyNameCaption.Location = new Point(13, 115);
            this.lblOrganisationFriendlyNameCaption.Name = StringLookup.ii(-1439244454);
            this.lblOrganisationFriendlyNameCaption.Size = new Size(83, 13);
            this.lblOrganisationFriendlyNameCaption.TabIndex = 94;
            this.lblOrganisationFriendlyNameCaption.Text = StringLookup.ii(-1439244478);
            // 
            // picIcon
            // 
            this.picIcon.Image = (Image)resources.GetObject(StringLookup.ii(-1439239176));
            this.picIcon.Location = new Point(13, 0);
            this.picIcon.Name = StringLookup.ii(-1439239200);
            this.picIcon.Size = new Size(32, 32);
            this.picIcon.SizeMode = PictureBoxSizeMode.Zoom;
            this.picIcon.TabIndex = 93;
            this.picIcon.TabStop = false;
            // 
            // lblDescription
            // 
            this.lblDescription.Font = new Font(StringLookup.ii(-1439239214), 9f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.lblDescription.Location = new Point(51, 0);
            this.lblDescription.Name = StringLookup.ii(-1439244503);
            this.lblDescription.Size = new Size(520, 28);
            this.lblDescription.TabIndex = 57;
            this.lblDescription.Text = StringLookup.ii(-1439244519);
            this.lblDescription.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // lblUserName
            // 
            this.lblUserName.AutoSize = true;
            this.lblUserName.Font = new Font(StringLookup.ii(-1439239214), 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.lblUserName.Location = new Point(148, 148);
            this.lblUserName.Name = StringLookup.ii(-1439244546);
            this.lblUserName.Size = new Size(73, 13);
            this.lblUserName.TabIndex = 41;
            this.lblUserName.Text = StringLookup.ii(-1439244438);
            // 
            // lblUserNameCaption
            // 
            this.lblUserNameCaption.AutoSize = true;
            this.lblUserNameCaption.Font = new Font(StringLookup.ii(-1439239214), 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.lblUserNameCaption.Location = new Point(13, 148);
            this.lblUserNameCaption.Name = StringLookup.ii(-1439244567);
            this.lblUserNameCaption.Size = new Size(65, 13);
            this.lblUserNameCaption.TabIndex = 40;
            this.lblUserNameCaption.Text = StringLookup.ii(-1439244585);
            // 
            // lblAuthServerAddress
            // 
            this.lblAuthServerAddress.AutoSize = true;
            this.lblAuthServerAddress.Font = new Font(StringLookup.ii(-1439239214), 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.lblAuthServerAddress.Location = new Point(148, 92);
            this.lblAuthServerAddress.Name = StringLookup.ii(-1439244602);
            this.lblAuthServerAddress.Size = new Size(73, 13);
            this.lblAuthServerAddress.TabIndex = 39;
            this.lblAuthServerAddress.Text = StringLookup.ii(-1439244438);
            // 
            // lblCrmServerName
            // 
            this.lblCrmServerName.AutoSize = true;
            this.lblCrmServerName.Font = new Font(StringLookup.ii(-1439239214), 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.lblCrmServerName.Location = new Point(148, 69);
            this.lblCrmServerName.Name = StringLookup.ii(-1439244618);
            this.lblCrmServerName.Size = new Size(73, 13);
            this.lblCrmServerName.TabIndex = 38;
            this.lblCrmServerName.Text = StringLookup.ii(-1439244438);
            // 
            // lblOrganisationCaption
            // 
            this.lblOrganisationCaption.AutoSize = true;
            this.lblOrganisationCaption.Font = new Font(StringLookup.ii(-1439239214), 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.lblOrganisationCaption.Location = new Point(13, 92);
            this.lblOrganisationCaption.Name = StringLookup.ii(-1439244637);
            this.lblOrganisationCaption.Size = new Size(110, 13);
            this.lblOrganisationCaption.TabIndex = 37;
            this.lblOrganisationCaption.Text = StringLookup.ii(-1439244658);
            // 
            // lblCrmServerCaption
            // 
            this.lblCrmServerCaption.AutoSize = true;
            this.lblCrmServerCaption.Font = new Font(StringLookup.ii(-1439239214), 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.lblCrmServerCaption.Location = new Point(13, 69);
            this.lblCrmServerCaption.Name = StringLookup.ii(-1439244687);
            this.lblCrmServerCaption.Size = new Size(69, 13);
            this.lblCrmServerCaption.TabIndex = 36;
            this.lblCrmServerCaption.Text = StringLookup.ii(-1439244711);
            // 
            // btnChangeCRM
            // 
            this.btnChangeCRM.BackColor = Color.White;
            this.btnChangeCRM.FlatStyle = FlatStyle.Flat;
            this.btnChangeCRM.Location = new Point(16, 191);
            this.btnChangeCRM.Name = StringLookup.ii(-1439247094);
            this.btnChangeCRM.Size = new Size(132, 23);
            this.btnChangeCRM.TabIndex = 35;
            this.btnChangeCRM.Text = StringLookup.ii(-1439247114);
            this.btnChangeCRM.UseVisualStyleBackColor = false;
            this.btnChangeCRM.Click += new EventHandler(this.btnChangeCRM_Click);
            // 
            // lblConnectionHeader
            // 
            this.lblConnectionHeader.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.lblConnectionHeader.BackColor = Color.Gainsboro;
            this.lblConnectionHeader.Font = new Font(StringLookup.ii(-1439239214), 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.lblConnectionHeader.Location = new Point(3, 45);
            this.lblConnectionHeader.Name = StringLookup.ii(-1439244725);
            this.lblConnectionHeader.Size = new Size(579, 17);
            this.lblConnectionHeader.TabIndex = 34;
            this.lblConnectionHeader.Text = StringLookup.ii(-1439244749);
            // 
            // CrmSettingsPanel
            // 
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.lblOrganisationFriendlyName);
            this.Controls.Add(this.lblOrganisationFriendlyNameCaption);
            this.Controls.Add(this.picIcon);
            this.Controls.Add(this.lblDescription);
            this.Controls.Add(this.lblUserName);
            this.Controls.Add(this.lblUserNameCaption);
            this.Controls.Add(this.lblAuthServerAddress);
            this.Controls.Add(this.lblCrmServerName);
            this.Controls.Add(this.lblOrganisationCaption);
            this.Controls.Add(this.lblCrmServerCaption);
            this.Controls.Add(this.btnChangeCRM);
            this.Controls.Add(this.lblConnectionHeader);
            this.Name = StringLookup.ii(-1439244770);
            this.Load += new EventHandler(this.CrmSettingsPanel_Load);
            ((ISupportInitialize)this.picIcon).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
