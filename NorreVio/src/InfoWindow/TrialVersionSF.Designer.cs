using ALVORIA.CrmDataProvider.Licensing;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using NorreVio.Controller;

namespace NorreVio.InfoWindow
{
    public class TrialVersionSF : System.Windows.Forms.Form
    {
        public TrialVersionSF()
        {
            this.InitializeComponent();
            try
            {
                this.txtBusinessUnit.Text = "SalesForce";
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
                if (global::NorreVio.Controller.UIController.Instance.LicenseInfo.LicenseInformation.MaintainanceExpired)
                {
                    this.txtMaintainence.Text = "Maintenance expired at: " + global::NorreVio.Controller.UIController.Instance.LicenseInfo.LicenseInformation.MaintainanceExpirationDate.ToShortDateString();
                }
                if (global::NorreVio.Controller.UIController.Instance.LicenseInfo.LicenseInformation.LicenseExpired)
                {
                    this.txtMaintainence.Text = "License expired at: " + global::NorreVio.Controller.UIController.Instance.LicenseInfo.LicenseInformation.LicenseExpirationDate.ToShortDateString();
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
            this.label1 = new Label();
            this.Label1 = new Label();
            this.Label2 = new Label();
            this.Label4 = new Label();
            this.txtBusinessUnit = new TextBox();
            this.txtLicenseState = new TextBox();
            this.Label7 = new Label();
            this.txtMaintainence = new TextBox();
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
            // Label1
            // 
            this.Label1.BackColor = Color.FromArgb(238, 238, 238);
            this.Label1.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.Label1.ForeColor = Color.Black;
            this.Label1.Location = new Point(186, 64);
            this.Label1.Name = "Label1";
            this.Label1.Size = new Size(366, 24);
            this.Label1.TabIndex = 3;
            this.Label1.Text = "You are using contraTIME for SalesForce";
            this.Label1.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // Label2
            // 
            this.Label2.BackColor = Color.FromArgb(238, 238, 238);
            this.Label2.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.Label2.ForeColor = SystemColors.WindowText;
            this.Label2.Location = new Point(186, 118);
            this.Label2.Name = "Label2";
            this.Label2.Size = new Size(138, 23);
            this.Label2.TabIndex = 10;
            this.Label2.Text = "Licences";
            this.Label2.TextAlign = ContentAlignment.MiddleRight;
            // 
            // Label4
            // 
            this.Label4.BackColor = Color.FromArgb(238, 238, 238);
            this.Label4.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.Label4.ForeColor = SystemColors.WindowText;
            this.Label4.Location = new Point(186, 141);
            this.Label4.Name = "Label4";
            this.Label4.Size = new Size(138, 23);
            this.Label4.TabIndex = 13;
            this.Label4.Text = "License state";
            this.Label4.TextAlign = ContentAlignment.MiddleRight;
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
            // txtLicenseState
            // 
            this.txtLicenseState.BackColor = Color.FromArgb(238, 238, 238);
            this.txtLicenseState.BorderStyle = BorderStyle.None;
            this.txtLicenseState.Font = new Font("Microsoft Sans Serif", 9f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.txtLicenseState.ForeColor = Color.Red;
            this.txtLicenseState.Location = new Point(330, 145);
            this.txtLicenseState.Name = "txtLicenseState";
            this.txtLicenseState.Size = new Size(195, 15);
            this.txtLicenseState.TabIndex = 17;
            // 
            // Label7
            // 
            this.Label7.BackColor = Color.FromArgb(238, 238, 238);
            this.Label7.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.Label7.ForeColor = SystemColors.WindowText;
            this.Label7.Location = new Point(186, 165);
            this.Label7.Name = "Label7";
            this.Label7.Size = new Size(138, 23);
            this.Label7.TabIndex = 18;
            this.Label7.Text = "Maintenance";
            this.Label7.TextAlign = ContentAlignment.MiddleRight;
            // 
            // txtMaintainence
            // 
            this.txtMaintainence.BackColor = Color.FromArgb(238, 238, 238);
            this.txtMaintainence.BorderStyle = BorderStyle.None;
            this.txtMaintainence.Font = new Font("Microsoft Sans Serif", 9f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.txtMaintainence.ForeColor = SystemColors.WindowText;
            this.txtMaintainence.Location = new Point(330, 173);
            this.txtMaintainence.Name = "txtMaintainence";
            this.txtMaintainence.Size = new Size(195, 15);
            this.txtMaintainence.TabIndex = 19;
            // 
            // Panel1
            // 
            this.Panel1.BackColor = Color.FromArgb(77, 142, 116);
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
            this.PictureBox1.Image = global::Resources2.GetBitmapPrimary();
            this.PictureBox1.InitialImage = global::Resources2.GetBitmapSecondary();
            this.PictureBox1.Location = new Point(0, 48);
            this.PictureBox1.Name = "PictureBox1";
            this.PictureBox1.Size = new Size(176, 312);
            this.PictureBox1.TabIndex = 21;
            this.PictureBox1.TabStop = false;
            // 
            // TrialVersionSF
            // 
            this.AutoScaleBaseSize = new Size(5, 13);
            this.BackColor = Color.FromArgb(238, 238, 238);
            this.ClientSize = new Size(558, 360);
            this.Controls.Add(this.PictureBox1);
            this.Controls.Add(this.Panel1);
            this.Controls.Add(this.txtMaintainence);
            this.Controls.Add(this.Label7);
            this.Controls.Add(this.txtLicenseState);
            this.Controls.Add(this.txtBusinessUnit);
            this.Controls.Add(this.Label4);
            this.Controls.Add(this.Label2);
            this.Controls.Add(this.Label1);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = FormBorderStyle.Fixed3D;
            this.Name = "TrialVersionSF";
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
        private void TrialVersionSF_Load(object sender, EventArgs e)
        {
        }

        public Label label1;

        private Label Label1;

        private Label Label2;

        private Label Label4;

        private Label Label7;

        private TextBox txtBusinessUnit;

        private TextBox txtLicenseState;

        private TextBox txtMaintainence;

        private Panel Panel1;

        private Label pnlHeader;

        private PictureBox PictureBox1;

        private Container components;
    }
}
