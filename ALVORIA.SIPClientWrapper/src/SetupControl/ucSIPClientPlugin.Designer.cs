using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ALVORIA.SIPClientWrapper.SetupControl
{
    public partial class ucSIPClientPlugin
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

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ucSIPClientPlugin));
            this.gbPluginName = new System.Windows.Forms.GroupBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.cbDefault = new System.Windows.Forms.CheckBox();
            this.cbEnabled = new System.Windows.Forms.CheckBox();
            this.gbStatus = new System.Windows.Forms.GroupBox();
            this.lbStatus = new System.Windows.Forms.Label();
            this.tbSIPAccount = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.groupBoxDomainProxy = new System.Windows.Forms.GroupBox();
            this.tbxProxy = new System.Windows.Forms.TextBox();
            this.rbProxy2 = new System.Windows.Forms.RadioButton();
            this.rbProxy1 = new System.Windows.Forms.RadioButton();
            this.lblSendOutbound = new System.Windows.Forms.Label();
            this.cbProxy = new System.Windows.Forms.CheckBox();
            this.groupBox1UserDetails = new System.Windows.Forms.GroupBox();
            this.lblRedStar3 = new System.Windows.Forms.Label();
            this.lblRedStar2 = new System.Windows.Forms.Label();
            this.lblRedStar = new System.Windows.Forms.Label();
            this.lblAuthorizationName = new System.Windows.Forms.Label();
            this.lblPassword = new System.Windows.Forms.Label();
            this.lblSIPDomain = new System.Windows.Forms.Label();
            this.lblSIPUserID = new System.Windows.Forms.Label();
            this.tbxSIPAuthorizationName = new System.Windows.Forms.TextBox();
            this.tbxSIPPassword = new System.Windows.Forms.TextBox();
            this.tbxSIPDomain = new System.Windows.Forms.TextBox();
            this.tbxUserID = new System.Windows.Forms.TextBox();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.gbFirewallTranversal = new System.Windows.Forms.GroupBox();
            this.tbNAT3 = new System.Windows.Forms.TextBox();
            this.tbNAT2 = new System.Windows.Forms.TextBox();
            this.tbNAT1 = new System.Windows.Forms.TextBox();
            this.lblNATPassword = new System.Windows.Forms.Label();
            this.lblNATUserName = new System.Windows.Forms.Label();
            this.lblNATServerAddress = new System.Windows.Forms.Label();
            this.radioButtonNAT4 = new System.Windows.Forms.RadioButton();
            this.radioButtonNAT3 = new System.Windows.Forms.RadioButton();
            this.radioButtonNAT2 = new System.Windows.Forms.RadioButton();
            this.radioButtonNAT1 = new System.Windows.Forms.RadioButton();
            this.lblNATmethod = new System.Windows.Forms.Label();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.tbRTPMax = new System.Windows.Forms.TextBox();
            this.lblMinus = new System.Windows.Forms.Label();
            this.tbRTPMin = new System.Windows.Forms.TextBox();
            this.tbSIPServerPort = new System.Windows.Forms.TextBox();
            this.lblRTPMin = new System.Windows.Forms.Label();
            this.lbSIPPort = new System.Windows.Forms.Label();
            this.lblSigTransp = new System.Windows.Forms.Label();
            this.cbSIPTransport = new System.Windows.Forms.ComboBox();
            this.tabPage4 = new System.Windows.Forms.TabPage();
            this.cbSIPMicrophone = new System.Windows.Forms.ComboBox();
            this.cbSIPSpeaker = new System.Windows.Forms.ComboBox();
            this.lblMic = new System.Windows.Forms.Label();
            this.lblSpeaker = new System.Windows.Forms.Label();
            this.groupBoxAudioCodecs = new System.Windows.Forms.GroupBox();
            this.cbAlwaysRecord = new System.Windows.Forms.CheckBox();
            this.buttonDeselectAll = new System.Windows.Forms.Button();
            this.buttonSelectAll = new System.Windows.Forms.Button();
            this.checkedListBox1 = new System.Windows.Forms.CheckedListBox();
            this.tabMisc = new System.Windows.Forms.TabPage();
            this.tbxRenewFreq = new System.Windows.Forms.TextBox();
            this.lblRenewFreq = new System.Windows.Forms.Label();
            this.gbPluginName.SuspendLayout();
            this.gbStatus.SuspendLayout();
            this.tbSIPAccount.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.groupBoxDomainProxy.SuspendLayout();
            this.groupBox1UserDetails.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.gbFirewallTranversal.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.tabPage4.SuspendLayout();
            this.groupBoxAudioCodecs.SuspendLayout();
            this.tabMisc.SuspendLayout();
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
            this.gbPluginName.Text = "SIPClient Settings";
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
            this.gbStatus.Size = new System.Drawing.Size(518, 52);
            this.gbStatus.TabIndex = 1;
            this.gbStatus.TabStop = false;
            this.gbStatus.Text = "Status";
            this.gbStatus.Enter += new System.EventHandler(this.gbStatus_Enter);
            // 
            // lbStatus
            // 
            this.lbStatus.AutoSize = true;
            this.lbStatus.Location = new System.Drawing.Point(22, 22);
            this.lbStatus.Name = "lbStatus";
            this.lbStatus.Size = new System.Drawing.Size(43, 13);
            this.lbStatus.TabIndex = 0;
            this.lbStatus.Text = "Status: ";
            // 
            // tbSIPAccount
            // 
            this.tbSIPAccount.Controls.Add(this.tabPage1);
            this.tbSIPAccount.Controls.Add(this.tabPage2);
            this.tbSIPAccount.Controls.Add(this.tabPage3);
            this.tbSIPAccount.Controls.Add(this.tabPage4);
            this.tbSIPAccount.Controls.Add(this.tabMisc);
            this.tbSIPAccount.Dock = System.Windows.Forms.DockStyle.Top;
            this.tbSIPAccount.Location = new System.Drawing.Point(0, 152);
            this.tbSIPAccount.Name = "tbSIPAccount";
            this.tbSIPAccount.SelectedIndex = 0;
            this.tbSIPAccount.Size = new System.Drawing.Size(518, 452);
            this.tbSIPAccount.TabIndex = 2;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.groupBoxDomainProxy);
            this.tabPage1.Controls.Add(this.groupBox1UserDetails);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(510, 426);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Account";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // groupBoxDomainProxy
            // 
            this.groupBoxDomainProxy.Controls.Add(this.tbxProxy);
            this.groupBoxDomainProxy.Controls.Add(this.rbProxy2);
            this.groupBoxDomainProxy.Controls.Add(this.rbProxy1);
            this.groupBoxDomainProxy.Controls.Add(this.lblSendOutbound);
            this.groupBoxDomainProxy.Controls.Add(this.cbProxy);
            this.groupBoxDomainProxy.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBoxDomainProxy.Location = new System.Drawing.Point(3, 161);
            this.groupBoxDomainProxy.Name = "groupBoxDomainProxy";
            this.groupBoxDomainProxy.Size = new System.Drawing.Size(504, 155);
            this.groupBoxDomainProxy.TabIndex = 1;
            this.groupBoxDomainProxy.TabStop = false;
            this.groupBoxDomainProxy.Text = "Domain Proxy";
            // 
            // tbxProxy
            // 
            this.tbxProxy.Enabled = false;
            this.tbxProxy.Location = new System.Drawing.Point(152, 116);
            this.tbxProxy.Name = "tbxProxy";
            this.tbxProxy.Size = new System.Drawing.Size(213, 20);
            this.tbxProxy.TabIndex = 4;
            // 
            // rbProxy2
            // 
            this.rbProxy2.AutoSize = true;
            this.rbProxy2.Location = new System.Drawing.Point(51, 115);
            this.rbProxy2.Name = "rbProxy2";
            this.rbProxy2.Size = new System.Drawing.Size(95, 17);
            this.rbProxy2.TabIndex = 3;
            this.rbProxy2.Text = "Proxy Address:";
            this.rbProxy2.UseVisualStyleBackColor = true;
            // 
            // rbProxy1
            // 
            this.rbProxy1.AutoSize = true;
            this.rbProxy1.Checked = true;
            this.rbProxy1.Location = new System.Drawing.Point(51, 85);
            this.rbProxy1.Name = "rbProxy1";
            this.rbProxy1.Size = new System.Drawing.Size(61, 17);
            this.rbProxy1.TabIndex = 2;
            this.rbProxy1.TabStop = true;
            this.rbProxy1.Text = "Domain";
            this.rbProxy1.UseVisualStyleBackColor = true;
            // 
            // lblSendOutbound
            // 
            this.lblSendOutbound.AutoSize = true;
            this.lblSendOutbound.Location = new System.Drawing.Point(9, 59);
            this.lblSendOutbound.Name = "lblSendOutbound";
            this.lblSendOutbound.Size = new System.Drawing.Size(100, 13);
            this.lblSendOutbound.TabIndex = 1;
            this.lblSendOutbound.Text = "Send outbound via:";
            // 
            // cbProxy
            // 
            this.cbProxy.AutoSize = true;
            this.cbProxy.Checked = true;
            this.cbProxy.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbProxy.Location = new System.Drawing.Point(12, 29);
            this.cbProxy.Name = "cbProxy";
            this.cbProxy.Size = new System.Drawing.Size(207, 17);
            this.cbProxy.TabIndex = 0;
            this.cbProxy.Text = "Register with domain and receive calls";
            this.cbProxy.UseVisualStyleBackColor = true;
            // 
            // groupBox1UserDetails
            // 
            this.groupBox1UserDetails.Controls.Add(this.lblRedStar3);
            this.groupBox1UserDetails.Controls.Add(this.lblRedStar2);
            this.groupBox1UserDetails.Controls.Add(this.lblRedStar);
            this.groupBox1UserDetails.Controls.Add(this.lblAuthorizationName);
            this.groupBox1UserDetails.Controls.Add(this.lblPassword);
            this.groupBox1UserDetails.Controls.Add(this.lblSIPDomain);
            this.groupBox1UserDetails.Controls.Add(this.lblSIPUserID);
            this.groupBox1UserDetails.Controls.Add(this.tbxSIPAuthorizationName);
            this.groupBox1UserDetails.Controls.Add(this.tbxSIPPassword);
            this.groupBox1UserDetails.Controls.Add(this.tbxSIPDomain);
            this.groupBox1UserDetails.Controls.Add(this.tbxUserID);
            this.groupBox1UserDetails.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox1UserDetails.Location = new System.Drawing.Point(3, 3);
            this.groupBox1UserDetails.Name = "groupBox1UserDetails";
            this.groupBox1UserDetails.Size = new System.Drawing.Size(504, 158);
            this.groupBox1UserDetails.TabIndex = 0;
            this.groupBox1UserDetails.TabStop = false;
            this.groupBox1UserDetails.Text = "User Details";
            // 
            // lblRedStar3
            // 
            this.lblRedStar3.AutoSize = true;
            this.lblRedStar3.ForeColor = System.Drawing.Color.Red;
            this.lblRedStar3.Location = new System.Drawing.Point(80, 89);
            this.lblRedStar3.Name = "lblRedStar3";
            this.lblRedStar3.Size = new System.Drawing.Size(11, 13);
            this.lblRedStar3.TabIndex = 10;
            this.lblRedStar3.Text = "*";
            // 
            // lblRedStar2
            // 
            this.lblRedStar2.AutoSize = true;
            this.lblRedStar2.ForeColor = System.Drawing.Color.Red;
            this.lblRedStar2.Location = new System.Drawing.Point(90, 56);
            this.lblRedStar2.Name = "lblRedStar2";
            this.lblRedStar2.Size = new System.Drawing.Size(11, 13);
            this.lblRedStar2.TabIndex = 9;
            this.lblRedStar2.Text = "*";
            // 
            // lblRedStar
            // 
            this.lblRedStar.AutoSize = true;
            this.lblRedStar.ForeColor = System.Drawing.Color.Red;
            this.lblRedStar.Location = new System.Drawing.Point(90, 23);
            this.lblRedStar.Name = "lblRedStar";
            this.lblRedStar.Size = new System.Drawing.Size(11, 13);
            this.lblRedStar.TabIndex = 8;
            this.lblRedStar.Text = "*";
            // 
            // lblAuthorizationName
            // 
            this.lblAuthorizationName.AutoSize = true;
            this.lblAuthorizationName.Location = new System.Drawing.Point(46, 122);
            this.lblAuthorizationName.Name = "lblAuthorizationName";
            this.lblAuthorizationName.Size = new System.Drawing.Size(100, 13);
            this.lblAuthorizationName.TabIndex = 7;
            this.lblAuthorizationName.Text = "Authorization name:";
            // 
            // lblPassword
            // 
            this.lblPassword.AutoSize = true;
            this.lblPassword.Location = new System.Drawing.Point(90, 89);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(56, 13);
            this.lblPassword.TabIndex = 6;
            this.lblPassword.Text = "Password:";
            // 
            // lblSIPDomain
            // 
            this.lblSIPDomain.AutoSize = true;
            this.lblSIPDomain.Location = new System.Drawing.Point(100, 56);
            this.lblSIPDomain.Name = "lblSIPDomain";
            this.lblSIPDomain.Size = new System.Drawing.Size(46, 13);
            this.lblSIPDomain.TabIndex = 5;
            this.lblSIPDomain.Text = "Domain:";
            // 
            // lblSIPUserID
            // 
            this.lblSIPUserID.AutoSize = true;
            this.lblSIPUserID.Location = new System.Drawing.Point(100, 23);
            this.lblSIPUserID.Name = "lblSIPUserID";
            this.lblSIPUserID.Size = new System.Drawing.Size(46, 13);
            this.lblSIPUserID.TabIndex = 4;
            this.lblSIPUserID.Text = "User ID:";
            this.lblSIPUserID.UseWaitCursor = true;
            // 
            // tbxSIPAuthorizationName
            // 
            this.tbxSIPAuthorizationName.Location = new System.Drawing.Point(152, 119);
            this.tbxSIPAuthorizationName.Name = "tbxSIPAuthorizationName";
            this.tbxSIPAuthorizationName.Size = new System.Drawing.Size(213, 20);
            this.tbxSIPAuthorizationName.TabIndex = 3;
            this.tbxSIPAuthorizationName.Text = "DamnUAll";
            // 
            // tbxSIPPassword
            // 
            this.tbxSIPPassword.Location = new System.Drawing.Point(152, 86);
            this.tbxSIPPassword.Name = "tbxSIPPassword";
            this.tbxSIPPassword.Size = new System.Drawing.Size(213, 20);
            this.tbxSIPPassword.TabIndex = 2;
            this.tbxSIPPassword.Text = "DamnUAll";
            this.tbxSIPPassword.UseSystemPasswordChar = true;
            // 
            // tbxSIPDomain
            // 
            this.tbxSIPDomain.Location = new System.Drawing.Point(152, 53);
            this.tbxSIPDomain.Name = "tbxSIPDomain";
            this.tbxSIPDomain.Size = new System.Drawing.Size(213, 20);
            this.tbxSIPDomain.TabIndex = 1;
            this.tbxSIPDomain.Text = "DamnUAll";
            // 
            // tbxUserID
            // 
            this.tbxUserID.Location = new System.Drawing.Point(152, 20);
            this.tbxUserID.Name = "tbxUserID";
            this.tbxUserID.Size = new System.Drawing.Size(213, 20);
            this.tbxUserID.TabIndex = 0;
            this.tbxUserID.Text = "DamnUAll";
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.gbFirewallTranversal);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(510, 426);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Topology";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // gbFirewallTranversal
            // 
            this.gbFirewallTranversal.Controls.Add(this.tbNAT3);
            this.gbFirewallTranversal.Controls.Add(this.tbNAT2);
            this.gbFirewallTranversal.Controls.Add(this.tbNAT1);
            this.gbFirewallTranversal.Controls.Add(this.lblNATPassword);
            this.gbFirewallTranversal.Controls.Add(this.lblNATUserName);
            this.gbFirewallTranversal.Controls.Add(this.lblNATServerAddress);
            this.gbFirewallTranversal.Controls.Add(this.radioButtonNAT4);
            this.gbFirewallTranversal.Controls.Add(this.radioButtonNAT3);
            this.gbFirewallTranversal.Controls.Add(this.radioButtonNAT2);
            this.gbFirewallTranversal.Controls.Add(this.radioButtonNAT1);
            this.gbFirewallTranversal.Controls.Add(this.lblNATmethod);
            this.gbFirewallTranversal.Dock = System.Windows.Forms.DockStyle.Top;
            this.gbFirewallTranversal.Location = new System.Drawing.Point(3, 3);
            this.gbFirewallTranversal.Name = "gbFirewallTranversal";
            this.gbFirewallTranversal.Size = new System.Drawing.Size(504, 270);
            this.gbFirewallTranversal.TabIndex = 0;
            this.gbFirewallTranversal.TabStop = false;
            this.gbFirewallTranversal.Text = "Firewall Traversal";
            // 
            // tbNAT3
            // 
            this.tbNAT3.Enabled = false;
            this.tbNAT3.Location = new System.Drawing.Point(122, 211);
            this.tbNAT3.Name = "tbNAT3";
            this.tbNAT3.Size = new System.Drawing.Size(197, 20);
            this.tbNAT3.TabIndex = 10;
            // 
            // tbNAT2
            // 
            this.tbNAT2.Enabled = false;
            this.tbNAT2.Location = new System.Drawing.Point(122, 183);
            this.tbNAT2.Name = "tbNAT2";
            this.tbNAT2.Size = new System.Drawing.Size(197, 20);
            this.tbNAT2.TabIndex = 9;
            // 
            // tbNAT1
            // 
            this.tbNAT1.Enabled = false;
            this.tbNAT1.Location = new System.Drawing.Point(122, 155);
            this.tbNAT1.Name = "tbNAT1";
            this.tbNAT1.Size = new System.Drawing.Size(376, 20);
            this.tbNAT1.TabIndex = 8;
            // 
            // lblNATPassword
            // 
            this.lblNATPassword.AutoSize = true;
            this.lblNATPassword.Location = new System.Drawing.Point(63, 214);
            this.lblNATPassword.Name = "lblNATPassword";
            this.lblNATPassword.Size = new System.Drawing.Size(56, 13);
            this.lblNATPassword.TabIndex = 7;
            this.lblNATPassword.Text = "Password:";
            // 
            // lblNATUserName
            // 
            this.lblNATUserName.AutoSize = true;
            this.lblNATUserName.Location = new System.Drawing.Point(58, 186);
            this.lblNATUserName.Name = "lblNATUserName";
            this.lblNATUserName.Size = new System.Drawing.Size(61, 13);
            this.lblNATUserName.TabIndex = 6;
            this.lblNATUserName.Text = "User name:";
            this.lblNATUserName.Click += new System.EventHandler(this.lblNATUserName_Click);
            // 
            // lblNATServerAddress
            // 
            this.lblNATServerAddress.AutoSize = true;
            this.lblNATServerAddress.Location = new System.Drawing.Point(38, 158);
            this.lblNATServerAddress.Name = "lblNATServerAddress";
            this.lblNATServerAddress.Size = new System.Drawing.Size(81, 13);
            this.lblNATServerAddress.TabIndex = 5;
            this.lblNATServerAddress.Text = "Server address:";
            this.lblNATServerAddress.Click += new System.EventHandler(this.lblNATServerAddress_Click);
            // 
            // radioButtonNAT4
            // 
            this.radioButtonNAT4.AutoSize = true;
            this.radioButtonNAT4.Checked = true;
            this.radioButtonNAT4.Location = new System.Drawing.Point(31, 123);
            this.radioButtonNAT4.Name = "radioButtonNAT4";
            this.radioButtonNAT4.Size = new System.Drawing.Size(51, 17);
            this.radioButtonNAT4.TabIndex = 4;
            this.radioButtonNAT4.TabStop = true;
            this.radioButtonNAT4.Text = "None";
            this.radioButtonNAT4.UseVisualStyleBackColor = true;
            this.radioButtonNAT4.CheckedChanged += new System.EventHandler(this.radioButtonsNATChanged);
            // 
            // radioButtonNAT3
            // 
            this.radioButtonNAT3.AutoSize = true;
            this.radioButtonNAT3.Location = new System.Drawing.Point(31, 99);
            this.radioButtonNAT3.Name = "radioButtonNAT3";
            this.radioButtonNAT3.Size = new System.Drawing.Size(140, 17);
            this.radioButtonNAT3.TabIndex = 3;
            this.radioButtonNAT3.Text = "Use media relay (TURN)";
            this.radioButtonNAT3.UseVisualStyleBackColor = true;
            this.radioButtonNAT3.CheckedChanged += new System.EventHandler(this.radioButtonsNATChanged);
            // 
            // radioButtonNAT2
            // 
            this.radioButtonNAT2.AutoSize = true;
            this.radioButtonNAT2.Location = new System.Drawing.Point(31, 75);
            this.radioButtonNAT2.Name = "radioButtonNAT2";
            this.radioButtonNAT2.Size = new System.Drawing.Size(190, 17);
            this.radioButtonNAT2.TabIndex = 2;
            this.radioButtonNAT2.Text = "Discover public IP address (STUN)";
            this.radioButtonNAT2.UseVisualStyleBackColor = true;
            this.radioButtonNAT2.CheckedChanged += new System.EventHandler(this.radioButtonsNATChanged);
            // 
            // radioButtonNAT1
            // 
            this.radioButtonNAT1.AutoSize = true;
            this.radioButtonNAT1.Location = new System.Drawing.Point(31, 51);
            this.radioButtonNAT1.Name = "radioButtonNAT1";
            this.radioButtonNAT1.Size = new System.Drawing.Size(320, 17);
            this.radioButtonNAT1.TabIndex = 1;
            this.radioButtonNAT1.Text = "Auto-detect firewall traversal method using ICE (recommended)";
            this.radioButtonNAT1.UseVisualStyleBackColor = true;
            this.radioButtonNAT1.CheckedChanged += new System.EventHandler(this.radioButtonsNATChanged);
            // 
            // lblNATmethod
            // 
            this.lblNATmethod.AutoSize = true;
            this.lblNATmethod.Location = new System.Drawing.Point(12, 20);
            this.lblNATmethod.Name = "lblNATmethod";
            this.lblNATmethod.Size = new System.Drawing.Size(126, 13);
            this.lblNATmethod.TabIndex = 0;
            this.lblNATmethod.Text = "Firewall traversal method:";
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.tbRTPMax);
            this.tabPage3.Controls.Add(this.lblMinus);
            this.tabPage3.Controls.Add(this.tbRTPMin);
            this.tabPage3.Controls.Add(this.tbSIPServerPort);
            this.tabPage3.Controls.Add(this.lblRTPMin);
            this.tabPage3.Controls.Add(this.lbSIPPort);
            this.tabPage3.Controls.Add(this.lblSigTransp);
            this.tabPage3.Controls.Add(this.cbSIPTransport);
            this.tabPage3.Location = new System.Drawing.Point(4, 22);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Size = new System.Drawing.Size(510, 426);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "Transport";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // tbRTPMax
            // 
            this.tbRTPMax.Location = new System.Drawing.Point(274, 118);
            this.tbRTPMax.Name = "tbRTPMax";
            this.tbRTPMax.Size = new System.Drawing.Size(80, 20);
            this.tbRTPMax.TabIndex = 7;
            // 
            // lblMinus
            // 
            this.lblMinus.AutoSize = true;
            this.lblMinus.Location = new System.Drawing.Point(258, 121);
            this.lblMinus.Name = "lblMinus";
            this.lblMinus.Size = new System.Drawing.Size(10, 13);
            this.lblMinus.TabIndex = 6;
            this.lblMinus.Text = "-";
            // 
            // tbRTPMin
            // 
            this.tbRTPMin.Location = new System.Drawing.Point(172, 118);
            this.tbRTPMin.Name = "tbRTPMin";
            this.tbRTPMin.Size = new System.Drawing.Size(80, 20);
            this.tbRTPMin.TabIndex = 5;
            // 
            // tbSIPServerPort
            // 
            this.tbSIPServerPort.Location = new System.Drawing.Point(172, 74);
            this.tbSIPServerPort.Name = "tbSIPServerPort";
            this.tbSIPServerPort.Size = new System.Drawing.Size(80, 20);
            this.tbSIPServerPort.TabIndex = 4;
            // 
            // lblRTPMin
            // 
            this.lblRTPMin.AutoSize = true;
            this.lblRTPMin.Location = new System.Drawing.Point(83, 121);
            this.lblRTPMin.Name = "lblRTPMin";
            this.lblRTPMin.Size = new System.Drawing.Size(84, 13);
            this.lblRTPMin.TabIndex = 3;
            this.lblRTPMin.Text = "RTP Audio Port:";
            // 
            // lbSIPPort
            // 
            this.lbSIPPort.AutoSize = true;
            this.lbSIPPort.Location = new System.Drawing.Point(84, 77);
            this.lbSIPPort.Name = "lbSIPPort";
            this.lbSIPPort.Size = new System.Drawing.Size(83, 13);
            this.lbSIPPort.TabIndex = 2;
            this.lbSIPPort.Text = "SIP Server Port:";
            // 
            // lblSigTransp
            // 
            this.lblSigTransp.AutoSize = true;
            this.lblSigTransp.Location = new System.Drawing.Point(70, 33);
            this.lblSigTransp.Name = "lblSigTransp";
            this.lblSigTransp.Size = new System.Drawing.Size(97, 13);
            this.lblSigTransp.TabIndex = 1;
            this.lblSigTransp.Text = "Signaling transport:";
            // 
            // cbSIPTransport
            // 
            this.cbSIPTransport.FormattingEnabled = true;
            this.cbSIPTransport.Items.AddRange(new object[] {
            "TCP",
            "TLS",
            "UDP"});
            this.cbSIPTransport.Location = new System.Drawing.Point(172, 30);
            this.cbSIPTransport.Name = "cbSIPTransport";
            this.cbSIPTransport.Size = new System.Drawing.Size(121, 21);
            this.cbSIPTransport.TabIndex = 0;
            // 
            // tabPage4
            // 
            this.tabPage4.Controls.Add(this.cbSIPMicrophone);
            this.tabPage4.Controls.Add(this.cbSIPSpeaker);
            this.tabPage4.Controls.Add(this.lblMic);
            this.tabPage4.Controls.Add(this.lblSpeaker);
            this.tabPage4.Controls.Add(this.groupBoxAudioCodecs);
            this.tabPage4.Location = new System.Drawing.Point(4, 22);
            this.tabPage4.Name = "tabPage4";
            this.tabPage4.Size = new System.Drawing.Size(510, 426);
            this.tabPage4.TabIndex = 3;
            this.tabPage4.Text = "Audio";
            this.tabPage4.UseVisualStyleBackColor = true;
            // 
            // cbSIPMicrophone
            // 
            this.cbSIPMicrophone.FormattingEnabled = true;
            this.cbSIPMicrophone.Location = new System.Drawing.Point(96, 49);
            this.cbSIPMicrophone.Name = "cbSIPMicrophone";
            this.cbSIPMicrophone.Size = new System.Drawing.Size(353, 21);
            this.cbSIPMicrophone.TabIndex = 3;
            // 
            // cbSIPSpeaker
            // 
            this.cbSIPSpeaker.FormattingEnabled = true;
            this.cbSIPSpeaker.Location = new System.Drawing.Point(96, 22);
            this.cbSIPSpeaker.Name = "cbSIPSpeaker";
            this.cbSIPSpeaker.Size = new System.Drawing.Size(353, 21);
            this.cbSIPSpeaker.TabIndex = 2;
            // 
            // lblMic
            // 
            this.lblMic.AutoSize = true;
            this.lblMic.Location = new System.Drawing.Point(24, 52);
            this.lblMic.Name = "lblMic";
            this.lblMic.Size = new System.Drawing.Size(66, 13);
            this.lblMic.TabIndex = 1;
            this.lblMic.Text = "Microphone:";
            // 
            // lblSpeaker
            // 
            this.lblSpeaker.AutoSize = true;
            this.lblSpeaker.Location = new System.Drawing.Point(30, 25);
            this.lblSpeaker.Name = "lblSpeaker";
            this.lblSpeaker.Size = new System.Drawing.Size(50, 13);
            this.lblSpeaker.TabIndex = 0;
            this.lblSpeaker.Text = "Speaker:";
            // 
            // groupBoxAudioCodecs
            // 
            this.groupBoxAudioCodecs.Controls.Add(this.cbAlwaysRecord);
            this.groupBoxAudioCodecs.Controls.Add(this.buttonDeselectAll);
            this.groupBoxAudioCodecs.Controls.Add(this.buttonSelectAll);
            this.groupBoxAudioCodecs.Controls.Add(this.checkedListBox1);
            this.groupBoxAudioCodecs.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.groupBoxAudioCodecs.Location = new System.Drawing.Point(0, 92);
            this.groupBoxAudioCodecs.Name = "groupBoxAudioCodecs";
            this.groupBoxAudioCodecs.Size = new System.Drawing.Size(510, 334);
            this.groupBoxAudioCodecs.TabIndex = 8;
            this.groupBoxAudioCodecs.TabStop = false;
            this.groupBoxAudioCodecs.Text = "Audio Codecs";
            // 
            // cbAlwaysRecord
            // 
            this.cbAlwaysRecord.AutoSize = true;
            this.cbAlwaysRecord.Location = new System.Drawing.Point(261, 132);
            this.cbAlwaysRecord.Name = "cbAlwaysRecord";
            this.cbAlwaysRecord.Size = new System.Drawing.Size(98, 17);
            this.cbAlwaysRecord.TabIndex = 3;
            this.cbAlwaysRecord.Text = "Record all calls";
            this.cbAlwaysRecord.UseVisualStyleBackColor = true;
            // 
            // buttonDeselectAll
            // 
            this.buttonDeselectAll.Location = new System.Drawing.Point(261, 49);
            this.buttonDeselectAll.Name = "buttonDeselectAll";
            this.buttonDeselectAll.Size = new System.Drawing.Size(124, 23);
            this.buttonDeselectAll.TabIndex = 2;
            this.buttonDeselectAll.Text = "Deselect all";
            this.buttonDeselectAll.UseVisualStyleBackColor = true;
            this.buttonDeselectAll.Click += new System.EventHandler(this.buttonDeselectAll_Click);
            // 
            // buttonSelectAll
            // 
            this.buttonSelectAll.Location = new System.Drawing.Point(261, 20);
            this.buttonSelectAll.Name = "buttonSelectAll";
            this.buttonSelectAll.Size = new System.Drawing.Size(124, 23);
            this.buttonSelectAll.TabIndex = 1;
            this.buttonSelectAll.Text = "Select all";
            this.buttonSelectAll.UseVisualStyleBackColor = true;
            this.buttonSelectAll.Click += new System.EventHandler(this.buttonSelectAll_Click);
            // 
            // checkedListBox1
            // 
            this.checkedListBox1.BackColor = System.Drawing.SystemColors.Window;
            this.checkedListBox1.Dock = System.Windows.Forms.DockStyle.Left;
            this.checkedListBox1.FormattingEnabled = true;
            this.checkedListBox1.Location = new System.Drawing.Point(3, 16);
            this.checkedListBox1.Name = "checkedListBox1";
            this.checkedListBox1.Size = new System.Drawing.Size(241, 315);
            this.checkedListBox1.TabIndex = 0;
            // 
            // tabMisc
            // 
            this.tabMisc.Controls.Add(this.tbxRenewFreq);
            this.tabMisc.Controls.Add(this.lblRenewFreq);
            this.tabMisc.Location = new System.Drawing.Point(4, 22);
            this.tabMisc.Name = "tabMisc";
            this.tabMisc.Padding = new System.Windows.Forms.Padding(3);
            this.tabMisc.Size = new System.Drawing.Size(510, 426);
            this.tabMisc.TabIndex = 4;
            this.tabMisc.Text = "Misc";
            this.tabMisc.UseVisualStyleBackColor = true;
            // 
            // tbxRenewFreq
            // 
            this.tbxRenewFreq.Location = new System.Drawing.Point(172, 30);
            this.tbxRenewFreq.Name = "tbxRenewFreq";
            this.tbxRenewFreq.Size = new System.Drawing.Size(40, 20);
            this.tbxRenewFreq.TabIndex = 1;
            // 
            // lblRenewFreq
            // 
            this.lblRenewFreq.AutoSize = true;
            this.lblRenewFreq.Location = new System.Drawing.Point(69, 33);
            this.lblRenewFreq.Name = "lblRenewFreq";
            this.lblRenewFreq.Size = new System.Drawing.Size(97, 13);
            this.lblRenewFreq.TabIndex = 0;
            this.lblRenewFreq.Text = "Renew Frequency:";
            // 
            // ucSIPClientPlugin
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tbSIPAccount);
            this.Controls.Add(this.gbStatus);
            this.Controls.Add(this.gbPluginName);
            this.Name = "ucSIPClientPlugin";
            this.Size = new System.Drawing.Size(518, 604);
            this.gbPluginName.ResumeLayout(false);
            this.gbPluginName.PerformLayout();
            this.gbStatus.ResumeLayout(false);
            this.gbStatus.PerformLayout();
            this.tbSIPAccount.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.groupBoxDomainProxy.ResumeLayout(false);
            this.groupBoxDomainProxy.PerformLayout();
            this.groupBox1UserDetails.ResumeLayout(false);
            this.groupBox1UserDetails.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.gbFirewallTranversal.ResumeLayout(false);
            this.gbFirewallTranversal.PerformLayout();
            this.tabPage3.ResumeLayout(false);
            this.tabPage3.PerformLayout();
            this.tabPage4.ResumeLayout(false);
            this.tabPage4.PerformLayout();
            this.groupBoxAudioCodecs.ResumeLayout(false);
            this.groupBoxAudioCodecs.PerformLayout();
            this.tabMisc.ResumeLayout(false);
            this.tabMisc.PerformLayout();
            this.ResumeLayout(false);

        }

        bool PluginInterfaces.Interfaces.IPluginConfiguration.Validate()
        {
            return this.Validate();
        }

        #endregion

        private GroupBox gbPluginName;
        private GroupBox gbStatus;
        private CheckBox cbEnabled;
        private CheckBox cbDefault;
        private Label lbStatus;
        private Panel panel1;
        private TabControl tbSIPAccount;
        private TabPage tabPage1;
        private GroupBox groupBoxDomainProxy;
        private GroupBox groupBox1UserDetails;
        private Label lblAuthorizationName;
        private Label lblPassword;
        private Label lblSIPDomain;
        private Label lblSIPUserID;
        private TextBox tbxSIPAuthorizationName;
        private TextBox tbxSIPPassword;
        private TextBox tbxSIPDomain;
        private TextBox tbxUserID;
        private TabPage tabPage2;
        private TabPage tabPage3;
        private TabPage tabPage4;
        private Label lblRedStar3;
        private Label lblRedStar2;
        private Label lblRedStar;
        private TextBox tbxProxy;
        private RadioButton rbProxy2;
        private RadioButton rbProxy1;
        private Label lblSendOutbound;
        private CheckBox cbProxy;
        private GroupBox gbFirewallTranversal;
        private TextBox tbNAT3;
        private TextBox tbNAT2;
        private TextBox tbNAT1;
        private Label lblNATPassword;
        private Label lblNATUserName;
        private Label lblNATServerAddress;
        private RadioButton radioButtonNAT4;
        private RadioButton radioButtonNAT3;
        private RadioButton radioButtonNAT2;
        private RadioButton radioButtonNAT1;
        private Label lblNATmethod;
        private Label lblSigTransp;
        private ComboBox cbSIPTransport;
        private Label lblMic;
        private Label lblSpeaker;
        private ComboBox cbSIPMicrophone;
        private ComboBox cbSIPSpeaker;
        private TextBox tbRTPMax;
        private Label lblMinus;
        private TextBox tbRTPMin;
        private TextBox tbSIPServerPort;
        private Label lblRTPMin;
        private Label lbSIPPort;
        private GroupBox groupBoxAudioCodecs;
        private CheckedListBox checkedListBox1;
        private Button buttonDeselectAll;
        private Button buttonSelectAll;
        private CheckBox cbAlwaysRecord;
        private TabPage tabMisc;
        private TextBox tbxRenewFreq;
        private Label lblRenewFreq;
    }
}
