using ALVORIA.CrmDataProvider.Licensing;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using NorreVio.Controller;

namespace NorreVio.InfoWindow
{
    public class TrialVersion : System.Windows.Forms.Form
    {
        public TrialVersion()
        {
            this.InitializeComponent();
            try
            {
                this.txtBusinessUnit.Text = global::NorreVio.Controller.UIController.Instance.LicenseInfo.LicenseInformation.GrantedLicensedBU;
                int grantedLicences = global::NorreVio.Controller.UIController.Instance.LicenseInfo.LicenseInformation.GrantedLicences;
                this.txtUserCount.Text = grantedLicences.ToString();
                if (global::NorreVio.Controller.UIController.Instance.LicenseInfo.LicenseInformation.LicenseState == LicenseResult.eLicenseStates.AllowByActivation)
                {
                    this.txtLicenseState.ForeColor = Color.Green;
                }
                else if (global::NorreVio.Controller.UIController.Instance.LicenseInfo.LicenseInformation.LicenseState == LicenseResult.eLicenseStates.DenyByExpiration)
                {
                    this.txtLicenseState.ForeColor = Color.Red;
                }
                else
                {
                    this.txtLicenseState.ForeColor = Color.Blue;
                }
                LicenseResult.eLicenseStates licenseState = global::NorreVio.Controller.UIController.Instance.LicenseInfo.LicenseInformation.LicenseState;
                this.txtLicenseState.Text = licenseState.ToString();
                if (global::NorreVio.Controller.UIController.Instance.LicenseInfo.LicenseInformation.LicenseModellDescription == string.Empty)
                {
                    this.txtLicenzeModell.Text = "unknown licensing model";
                }
                else
                {
                    this.txtLicenzeModell.Text = global::NorreVio.Controller.UIController.Instance.LicenseInfo.LicenseInformation.LicenseModellDescription;
                }
                if (global::NorreVio.Controller.UIController.Instance.LicenseInfo.LicenseInformation.MaintainanceExpired)
                {
                    this.txtLicenseInformation.Text = "Maintenance expired at: " + global::NorreVio.Controller.UIController.Instance.LicenseInfo.LicenseInformation.MaintainanceExpirationDate.ToShortDateString();
                }
                if (global::NorreVio.Controller.UIController.Instance.LicenseInfo.LicenseInformation.LicenseExpired)
                {
                    this.txtLicenseInformation.Text = "License expired at: " + global::NorreVio.Controller.UIController.Instance.LicenseInfo.LicenseInformation.LicenseExpirationDate.ToShortDateString();
                }
            }
            catch
            {
            }
        }

        /// <param name="disposing">If true, disposing.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        public void SetHeaderText(string text)
        {
            this.pnlHeader.Text = text;
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(global::NorreVio.InfoWindow.TrialVersion));
            this.label1 = new Label();
            this.txtBusinessUnitLabel = new Label();
            this.txtUserCountLabel = new Label();
            this.txtLicenzeModellLabel = new Label();
            this.lblLicenseStatusLabel = new Label();
            this.txtLicenseStatusLabel = new Label();
            this.txtBusinessUnit = new TextBox();
            this.txtLicenzeModell = new TextBox();
            this.txtUserCount = new TextBox();
            this.txtLicenseState = new TextBox();
            this.lblLicenseStateLabel = new Label();
            this.txtLicenseInformation = new TextBox();
            this.Panel1 = new Panel();
            this.pnlHeader = new Label();
            this.PictureBox1 = new PictureBox();
            this.Panel1.SuspendLayout();
            ((ISupportInitialize)(this.PictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.BackColor = Color.FromArgb(238, 238, 238);
            this.label1.Location = new Point(197, 307);
            this.label1.Name = "Label405";
            this.label1.Size = new Size(166, 23);
            this.label1.TabIndex = 1;
            // 
            // txtBusinessUnitLabel
            // 
            this.txtBusinessUnitLabel.BackColor = Color.FromArgb(238, 238, 238);
            this.txtBusinessUnitLabel.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.txtBusinessUnitLabel.ForeColor = Color.Black;
            this.txtBusinessUnitLabel.Location = new Point(186, 64);
            this.txtBusinessUnitLabel.Name = "txtBusinessUnitLabel";
            this.txtBusinessUnitLabel.Size = new Size(366, 24);
            this.txtBusinessUnitLabel.TabIndex = 3;
            this.txtBusinessUnitLabel.Text = "You are using contraTIME";
            this.txtBusinessUnitLabel.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // txtUserCountLabel
            // 
            this.txtUserCountLabel.BackColor = Color.FromArgb(238, 238, 238);
            this.txtUserCountLabel.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.txtUserCountLabel.ForeColor = SystemColors.WindowText;
            this.txtUserCountLabel.Location = new Point(186, 118);
            this.txtUserCountLabel.Name = "txtUserCountLabel";
            this.txtUserCountLabel.Size = new Size(138, 23);
            this.txtUserCountLabel.TabIndex = 10;
            this.txtUserCountLabel.Text = "Licences";
            this.txtUserCountLabel.TextAlign = ContentAlignment.MiddleRight;
            // 
            // txtLicenzeModellLabel
            // 
            this.txtLicenzeModellLabel.BackColor = Color.FromArgb(238, 238, 238);
            this.txtLicenzeModellLabel.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.txtLicenzeModellLabel.ForeColor = SystemColors.WindowText;
            this.txtLicenzeModellLabel.Location = new Point(186, 142);
            this.txtLicenzeModellLabel.Name = "txtLicenzeModellLabel";
            this.txtLicenzeModellLabel.Size = new Size(138, 23);
            this.txtLicenzeModellLabel.TabIndex = 11;
            this.txtLicenzeModellLabel.Text = "Licence model";
            this.txtLicenzeModellLabel.TextAlign = ContentAlignment.MiddleRight;
            // 
            // lblLicenseStatusLabel
            // 
            this.lblLicenseStatusLabel.BackColor = Color.FromArgb(238, 238, 238);
            this.lblLicenseStatusLabel.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.lblLicenseStatusLabel.ForeColor = SystemColors.WindowText;
            this.lblLicenseStatusLabel.Location = new Point(186, 166);
            this.lblLicenseStatusLabel.Name = "lblLicenseStatusLabel";
            this.lblLicenseStatusLabel.Size = new Size(138, 23);
            this.lblLicenseStatusLabel.TabIndex = 12;
            this.lblLicenseStatusLabel.Text = "License status";
            this.lblLicenseStatusLabel.TextAlign = ContentAlignment.MiddleRight;
            // 
            // txtLicenseStatusLabel
            // 
            this.txtLicenseStatusLabel.BackColor = Color.FromArgb(238, 238, 238);
            this.txtLicenseStatusLabel.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.txtLicenseStatusLabel.ForeColor = SystemColors.WindowText;
            this.txtLicenseStatusLabel.Location = new Point(186, 190);
            this.txtLicenseStatusLabel.Name = "txtLicenseStatusLabel";
            this.txtLicenseStatusLabel.Size = new Size(138, 23);
            this.txtLicenseStatusLabel.TabIndex = 13;
            this.txtLicenseStatusLabel.Text = "License state";
            this.txtLicenseStatusLabel.TextAlign = ContentAlignment.MiddleRight;
            // 
            // txtBusinessUnit
            // 
            this.txtBusinessUnit.BackColor = Color.FromArgb(238, 238, 238);
            this.txtBusinessUnit.BorderStyle = BorderStyle.None;
            this.txtBusinessUnit.Font = new Font("Microsoft Sans Serif", 9f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.txtBusinessUnit.ForeColor = SystemColors.WindowText;
            this.txtBusinessUnit.Location = new Point(330, 122);
            this.txtBusinessUnit.Name = "txtBusinessUnit";
            this.txtBusinessUnit.Size = new Size(195, 15);
            this.txtBusinessUnit.TabIndex = 14;
            // 
            // txtLicenzeModell
            // 
            this.txtLicenzeModell.BackColor = Color.FromArgb(238, 238, 238);
            this.txtLicenzeModell.BorderStyle = BorderStyle.None;
            this.txtLicenzeModell.Font = new Font("Microsoft Sans Serif", 9f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.txtLicenzeModell.ForeColor = SystemColors.WindowText;
            this.txtLicenzeModell.Location = new Point(330, 146);
            this.txtLicenzeModell.Name = "txtLicenzeModell";
            this.txtLicenzeModell.Size = new Size(195, 15);
            this.txtLicenzeModell.TabIndex = 15;
            // 
            // txtUserCount
            // 
            this.txtUserCount.BackColor = Color.FromArgb(238, 238, 238);
            this.txtUserCount.BorderStyle = BorderStyle.None;
            this.txtUserCount.Font = new Font("Microsoft Sans Serif", 9f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.txtUserCount.ForeColor = SystemColors.WindowText;
            this.txtUserCount.Location = new Point(330, 170);
            this.txtUserCount.Name = "txtUserCount";
            this.txtUserCount.Size = new Size(195, 15);
            this.txtUserCount.TabIndex = 16;
            // 
            // txtLicenseState
            // 
            this.txtLicenseState.BackColor = Color.FromArgb(238, 238, 238);
            this.txtLicenseState.BorderStyle = BorderStyle.None;
            this.txtLicenseState.Font = new Font("Microsoft Sans Serif", 9f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.txtLicenseState.ForeColor = Color.Red;
            this.txtLicenseState.Location = new Point(330, 194);
            this.txtLicenseState.Name = "txtLicenseState";
            this.txtLicenseState.Size = new Size(195, 15);
            this.txtLicenseState.TabIndex = 17;
            // 
            // lblLicenseStateLabel
            // 
            this.lblLicenseStateLabel.BackColor = Color.FromArgb(238, 238, 238);
            this.lblLicenseStateLabel.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.lblLicenseStateLabel.ForeColor = SystemColors.WindowText;
            this.lblLicenseStateLabel.Location = new Point(186, 214);
            this.lblLicenseStateLabel.Name = "lblLicenseStateLabel";
            this.lblLicenseStateLabel.Size = new Size(138, 23);
            this.lblLicenseStateLabel.TabIndex = 18;
            this.lblLicenseStateLabel.Text = "License details";
            this.lblLicenseStateLabel.TextAlign = ContentAlignment.MiddleRight;
            // 
            // txtLicenseInformation
            // 
            this.txtLicenseInformation.BackColor = Color.FromArgb(238, 238, 238);
            this.txtLicenseInformation.BorderStyle = BorderStyle.None;
            this.txtLicenseInformation.Font = new Font("Microsoft Sans Serif", 9f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.txtLicenseInformation.ForeColor = SystemColors.WindowText;
            this.txtLicenseInformation.Location = new Point(330, 222);
            this.txtLicenseInformation.Name = "txtLicenseInformation";
            this.txtLicenseInformation.Size = new Size(195, 15);
            this.txtLicenseInformation.TabIndex = 19;
            // 
            // Panel1
            // 
            this.Panel1.BackColor = Color.FromArgb(44, 121, 174);
            this.Panel1.BorderStyle = BorderStyle.FixedSingle;
            this.Panel1.Controls.Add(this.pnlHeader);
            this.Panel1.Dock = DockStyle.Top;
            this.Panel1.Location = new Point(0, 0);
            this.Panel1.Name = "Panel1";
            this.Panel1.Padding = new Padding(10, 10, 0, 0);
            this.Panel1.Size = new Size(558, 48);
            this.Panel1.TabIndex = 20;
            // 
            // pnlHeader
            // 
            this.pnlHeader.AutoSize = true;
            this.pnlHeader.Dock = DockStyle.Fill;
            this.pnlHeader.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.pnlHeader.ForeColor = Color.White;
            this.pnlHeader.Location = new Point(10, 10);
            this.pnlHeader.Name = "pnlHeader";
            this.pnlHeader.Size = new Size(165, 20);
            this.pnlHeader.TabIndex = 0;
            this.pnlHeader.Text = "Your license information";
            // 
            // PictureBox1
            // 
            this.PictureBox1.Dock = DockStyle.Left;
            this.PictureBox1.Image = ((Image)(resources.GetObject("PictureBox1.Image")));
            this.PictureBox1.InitialImage = global::Resources2.GetBitmapSecondary();
            this.PictureBox1.Location = new Point(0, 48);
            this.PictureBox1.Name = "PictureBox1";
            this.PictureBox1.Size = new Size(176, 312);
            this.PictureBox1.TabIndex = 21;
            this.PictureBox1.TabStop = false;
            // 
            // TrialVersion
            // 
            this.AutoScaleBaseSize = new Size(5, 15);
            this.BackColor = Color.FromArgb(238, 238, 238);
            this.ClientSize = new Size(558, 360);
            this.Controls.Add(this.PictureBox1);
            this.Controls.Add(this.Panel1);
            this.Controls.Add(this.txtLicenseInformation);
            this.Controls.Add(this.lblLicenseStateLabel);
            this.Controls.Add(this.txtLicenseState);
            this.Controls.Add(this.txtUserCount);
            this.Controls.Add(this.txtLicenzeModell);
            this.Controls.Add(this.txtBusinessUnit);
            this.Controls.Add(this.txtLicenseStatusLabel);
            this.Controls.Add(this.lblLicenseStatusLabel);
            this.Controls.Add(this.txtLicenzeModellLabel);
            this.Controls.Add(this.txtUserCountLabel);
            this.Controls.Add(this.txtBusinessUnitLabel);
            this.Controls.Add(this.label1);
            this.Font = new Font("Microsoft Sans Serif", 8.25f);
            this.FormBorderStyle = FormBorderStyle.Fixed3D;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Name = "TrialVersion";
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "contraTIME - License information";
            this.TopMost = true;
            this.Panel1.ResumeLayout(false);
            this.Panel1.PerformLayout();
            ((ISupportInitialize)(this.PictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <param name="sender">The source object.</param>
        /// <param name="e">The event.</param>
        private void TrialVersion_Load(object sender, EventArgs e)
        {
        }

        public Label label1;

        private Label txtBusinessUnitLabel;

        private Label txtUserCountLabel;

        private Label txtLicenzeModellLabel;

        private Label txtLicenseStatusLabel;

        private Label lblLicenseStatusLabel;

        private TextBox txtBusinessUnit;

        private TextBox txtUserCount;

        private TextBox txtLicenzeModell;

        private TextBox txtLicenseState;

        private Label lblLicenseStateLabel;

        private TextBox txtLicenseInformation;

        private Panel Panel1;

        private Label pnlHeader;

        private PictureBox PictureBox1;

        private Container components;
    }
}
