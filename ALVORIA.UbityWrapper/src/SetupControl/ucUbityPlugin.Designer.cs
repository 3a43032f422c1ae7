namespace ALVORIA.UbityWrapper.SetupControl
{
    partial class ucUbityPlugin
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ucUbityPlugin));
            this.gbPluginName = new System.Windows.Forms.GroupBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.cbDefault = new System.Windows.Forms.CheckBox();
            this.cbEnabled = new System.Windows.Forms.CheckBox();
            this.gbStatus = new System.Windows.Forms.GroupBox();
            this.lbStatus = new System.Windows.Forms.Label();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.btnVerify = new System.Windows.Forms.Button();
            this.lbFreq = new System.Windows.Forms.Label();
            this.tbFrequency = new System.Windows.Forms.TextBox();
            this.tbPassword = new System.Windows.Forms.TextBox();
            this.tbUsername = new System.Windows.Forms.TextBox();
            this.tbServer = new System.Windows.Forms.TextBox();
            this.tbExtension = new System.Windows.Forms.TextBox();
            this.tbKey = new System.Windows.Forms.TextBox();
            this.lbPassword = new System.Windows.Forms.Label();
            this.lbUsername = new System.Windows.Forms.Label();
            this.lbServer = new System.Windows.Forms.Label();
            this.lbExtension = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.gbPluginName.SuspendLayout();
            this.gbStatus.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbPluginName
            // 
            this.gbPluginName.Controls.Add(this.panel1);
            this.gbPluginName.Controls.Add(this.cbDefault);
            this.gbPluginName.Controls.Add(this.cbEnabled);
            this.gbPluginName.Dock = System.Windows.Forms.DockStyle.Top;
            this.gbPluginName.Location = new System.Drawing.Point(0, 0);
            this.gbPluginName.Name = "gbPluginName";
            this.gbPluginName.Size = new System.Drawing.Size(518, 100);
            this.gbPluginName.TabIndex = 0;
            this.gbPluginName.TabStop = false;
            this.gbPluginName.Text = "Ubity Settings";
            // 
            // panel1
            // 
            this.panel1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panel1.BackgroundImage")));
            this.panel1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.panel1.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel1.Location = new System.Drawing.Point(434, 16);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(81, 81);
            this.panel1.TabIndex = 2;
            // 
            // cbDefault
            // 
            this.cbDefault.AutoSize = true;
            this.cbDefault.Location = new System.Drawing.Point(19, 63);
            this.cbDefault.Name = "cbDefault";
            this.cbDefault.Size = new System.Drawing.Size(60, 17);
            this.cbDefault.TabIndex = 1;
            this.cbDefault.Text = "Default";
            this.cbDefault.UseVisualStyleBackColor = true;
            this.cbDefault.CheckedChanged += new System.EventHandler(this.cbDefault_CheckedChanged);
            // 
            // cbEnabled
            // 
            this.cbEnabled.AutoSize = true;
            this.cbEnabled.Location = new System.Drawing.Point(19, 30);
            this.cbEnabled.Name = "cbEnabled";
            this.cbEnabled.Size = new System.Drawing.Size(65, 17);
            this.cbEnabled.TabIndex = 0;
            this.cbEnabled.Text = "Enabled";
            this.cbEnabled.UseVisualStyleBackColor = true;
            this.cbEnabled.CheckedChanged += new System.EventHandler(this.cbEnabled_CheckedChanged);
            // 
            // gbStatus
            // 
            this.gbStatus.Controls.Add(this.lbStatus);
            this.gbStatus.Dock = System.Windows.Forms.DockStyle.Top;
            this.gbStatus.Location = new System.Drawing.Point(0, 100);
            this.gbStatus.Name = "gbStatus";
            this.gbStatus.Size = new System.Drawing.Size(518, 73);
            this.gbStatus.TabIndex = 1;
            this.gbStatus.TabStop = false;
            this.gbStatus.Text = "Status";
            this.gbStatus.Enter += new System.EventHandler(this.gbStatus_Enter);
            // 
            // lbStatus
            // 
            this.lbStatus.AutoSize = true;
            this.lbStatus.Location = new System.Drawing.Point(22, 32);
            this.lbStatus.Name = "lbStatus";
            this.lbStatus.Size = new System.Drawing.Size(43, 13);
            this.lbStatus.TabIndex = 0;
            this.lbStatus.Text = "Status: ";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.btnVerify);
            this.groupBox3.Controls.Add(this.lbFreq);
            this.groupBox3.Controls.Add(this.tbFrequency);
            this.groupBox3.Controls.Add(this.tbPassword);
            this.groupBox3.Controls.Add(this.tbUsername);
            this.groupBox3.Controls.Add(this.tbServer);
            this.groupBox3.Controls.Add(this.tbExtension);
            this.groupBox3.Controls.Add(this.tbKey);
            this.groupBox3.Controls.Add(this.lbPassword);
            this.groupBox3.Controls.Add(this.lbUsername);
            this.groupBox3.Controls.Add(this.lbServer);
            this.groupBox3.Controls.Add(this.lbExtension);
            this.groupBox3.Controls.Add(this.label2);
            this.groupBox3.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox3.Location = new System.Drawing.Point(0, 173);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(518, 221);
            this.groupBox3.TabIndex = 2;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Details";
            // 
            // btnVerify
            // 
            this.btnVerify.Location = new System.Drawing.Point(365, 131);
            this.btnVerify.Name = "btnVerify";
            this.btnVerify.Size = new System.Drawing.Size(75, 23);
            this.btnVerify.TabIndex = 12;
            this.btnVerify.Text = "Verify";
            this.btnVerify.UseVisualStyleBackColor = true;
            this.btnVerify.Click += new System.EventHandler(this.VerifySIPClick);
            // 
            // lbFreq
            // 
            this.lbFreq.AutoSize = true;
            this.lbFreq.Location = new System.Drawing.Point(22, 159);
            this.lbFreq.Name = "lbFreq";
            this.lbFreq.Size = new System.Drawing.Size(57, 13);
            this.lbFreq.TabIndex = 11;
            this.lbFreq.Text = "Frequency";
            // 
            // tbFrequency
            // 
            this.tbFrequency.Location = new System.Drawing.Point(84, 156);
            this.tbFrequency.Name = "tbFrequency";
            this.tbFrequency.Size = new System.Drawing.Size(50, 20);
            this.tbFrequency.TabIndex = 10;
            // 
            // tbPassword
            // 
            this.tbPassword.Location = new System.Drawing.Point(84, 132);
            this.tbPassword.Name = "tbPassword";
            this.tbPassword.Size = new System.Drawing.Size(275, 20);
            this.tbPassword.TabIndex = 9;
            // 
            // tbUsername
            // 
            this.tbUsername.Location = new System.Drawing.Point(84, 108);
            this.tbUsername.Name = "tbUsername";
            this.tbUsername.Size = new System.Drawing.Size(275, 20);
            this.tbUsername.TabIndex = 8;
            // 
            // tbServer
            // 
            this.tbServer.Location = new System.Drawing.Point(84, 84);
            this.tbServer.Name = "tbServer";
            this.tbServer.Size = new System.Drawing.Size(275, 20);
            this.tbServer.TabIndex = 7;
            // 
            // tbExtension
            // 
            this.tbExtension.Location = new System.Drawing.Point(84, 60);
            this.tbExtension.Name = "tbExtension";
            this.tbExtension.Size = new System.Drawing.Size(275, 20);
            this.tbExtension.TabIndex = 6;
            // 
            // tbKey
            // 
            this.tbKey.Location = new System.Drawing.Point(84, 36);
            this.tbKey.Name = "tbKey";
            this.tbKey.Size = new System.Drawing.Size(275, 20);
            this.tbKey.TabIndex = 5;
            // 
            // lbPassword
            // 
            this.lbPassword.AutoSize = true;
            this.lbPassword.Location = new System.Drawing.Point(22, 135);
            this.lbPassword.Name = "lbPassword";
            this.lbPassword.Size = new System.Drawing.Size(53, 13);
            this.lbPassword.TabIndex = 4;
            this.lbPassword.Text = "Password";
            // 
            // lbUsername
            // 
            this.lbUsername.AutoSize = true;
            this.lbUsername.Location = new System.Drawing.Point(22, 111);
            this.lbUsername.Name = "lbUsername";
            this.lbUsername.Size = new System.Drawing.Size(55, 13);
            this.lbUsername.TabIndex = 3;
            this.lbUsername.Text = "Username";
            // 
            // lbServer
            // 
            this.lbServer.AutoSize = true;
            this.lbServer.Location = new System.Drawing.Point(22, 87);
            this.lbServer.Name = "lbServer";
            this.lbServer.Size = new System.Drawing.Size(38, 13);
            this.lbServer.TabIndex = 2;
            this.lbServer.Text = "Server";
            // 
            // lbExtension
            // 
            this.lbExtension.AutoSize = true;
            this.lbExtension.Location = new System.Drawing.Point(22, 63);
            this.lbExtension.Name = "lbExtension";
            this.lbExtension.Size = new System.Drawing.Size(53, 13);
            this.lbExtension.TabIndex = 1;
            this.lbExtension.Text = "Extension";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(22, 39);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(25, 13);
            this.label2.TabIndex = 0;
            this.label2.Text = "Key";
            // 
            // ucUbityPlugin
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.gbStatus);
            this.Controls.Add(this.gbPluginName);
            this.Name = "ucUbityPlugin";
            this.Size = new System.Drawing.Size(518, 453);
            this.gbPluginName.ResumeLayout(false);
            this.gbPluginName.PerformLayout();
            this.gbStatus.ResumeLayout(false);
            this.gbStatus.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox gbPluginName;
        private System.Windows.Forms.GroupBox gbStatus;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.CheckBox cbEnabled;
        private System.Windows.Forms.CheckBox cbDefault;
        private System.Windows.Forms.Label lbStatus;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label lbExtension;
        private System.Windows.Forms.Label lbServer;
        private System.Windows.Forms.Label lbUsername;
        private System.Windows.Forms.Label lbPassword;
        private System.Windows.Forms.TextBox tbFrequency;
        private System.Windows.Forms.TextBox tbPassword;
        private System.Windows.Forms.TextBox tbUsername;
        private System.Windows.Forms.TextBox tbServer;
        private System.Windows.Forms.TextBox tbExtension;
        private System.Windows.Forms.TextBox tbKey;
        private System.Windows.Forms.Label lbFreq;
        private System.Windows.Forms.Button btnVerify;
        private System.Windows.Forms.Panel panel1;
    }
}
