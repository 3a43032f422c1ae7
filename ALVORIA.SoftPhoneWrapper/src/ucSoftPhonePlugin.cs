/*
 * Shows and edits the soft phone plugin's settings inside a WinForms user control. The constructor
 * casts the given line plugin to SoftPhoneWrapper and loads its settings object. It then fills the
 * checkboxes and text boxes, and only afterwards attaches change handlers, so loading does not
 * count as an edit. Edits set the two flags the host reads through Changed and
 * PluginEnabledChanged. Save writes the enabled and default flags to the plugin, stores the five
 * text fields in the current user's registry and raises PluginUpdated.
 */
using System;
using System.Windows.Forms;
using ALVORIA.PluginInterfaces.Interfaces;

namespace ALVORIA.SoftPhoneWrapper
{
    public class ucSoftPhonePlugin : UserControl, IPluginConfiguration
    {
        /// <summary>
        /// Same object as ILinePlugin, cast to the concrete type so GetState can be reached; the
        /// constructor throws InvalidCastException for any other plugin type.
        /// </summary>
        private SoftPhoneWrapper m_SoftPhoneWrapper;
        /// <summary>
        /// Read once in the constructor to fill the text boxes; Save uses it only for the registry
        /// path and writes the values to the registry itself.
        /// </summary>
        private SoftPhoneSettings m_Configuration;

        private ILinePlugin ILinePlugin;
        /// <summary>
        /// Set by any edit and by toggling the default box; nothing in this class resets it, so it
        /// stays true after Save.
        /// </summary>
        private bool ucSoftPhonePluginChanged;
        /// <summary>
        /// Set by text and enabled edits; a default-box change sets it only when it flips cbEnabled
        /// and so runs that box's handler.
        /// </summary>
        private bool ucSoftPhonePluginEnabledChanged;

        public event PluginChangedEvent OnConfigurationChanged;
        public event LocalizedStringRequest OnTranslationRequest;
        /// <summary>
        /// PluginDefault is raised when the default box becomes checked, PluginUpdated at the end
        /// of Save.
        /// </summary>
        public event PluginDefaultEvent PluginDefault;
        public event PluginUpdateEvent PluginUpdated;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel pictureBox1;
        private System.Windows.Forms.GroupBox groupBoxWorkInterface;
        private System.Windows.Forms.CheckBox cbDefaultInterface;
        private System.Windows.Forms.CheckBox cbEnabled;
        private System.Windows.Forms.Label lbStatus;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.TextBox tbExtension;
        private System.Windows.Forms.Label label_Phonenumber;
        private System.Windows.Forms.TextBox tbPort;
        private System.Windows.Forms.Label label_phoneport;
        private System.Windows.Forms.TextBox tbHost;
        private System.Windows.Forms.Label label_phonehost;
        private System.Windows.Forms.TextBox tbAgentID;
        private System.Windows.Forms.Label label_AgentID;
        private System.Windows.Forms.TextBox tbCenterName;
        private System.Windows.Forms.Label label_Centername;

        public ucSoftPhonePlugin(ILinePlugin ilPlugin)
        {
            ILinePlugin = ilPlugin;
            m_SoftPhoneWrapper = (SoftPhoneWrapper)ilPlugin;
            m_Configuration = m_SoftPhoneWrapper.GetState();
            m_Configuration.Load();

            InitializeComponent();

            // Detaching before assigning Checked keeps the initial value from marking the control
            // changed or raising PluginDefault; an interface that is already default is locked so
            // it cannot be unset or disabled here.
            cbDefaultInterface.CheckedChanged -= new EventHandler(cbDefaultInterface_SelectedIndexChanged);
            cbDefaultInterface.Checked = ilPlugin.IsDefaultInterface;
            if (cbDefaultInterface.Checked)
            {
                cbDefaultInterface.Enabled = false;
                cbEnabled.Enabled = false;
            }
            cbDefaultInterface.CheckedChanged += new EventHandler(cbDefaultInterface_SelectedIndexChanged);

            cbEnabled.CheckedChanged -= new EventHandler(SetPluginChanged);
            cbEnabled.Checked = !ilPlugin.Disabled;
            cbEnabled.CheckedChanged += new EventHandler(SetPluginChanged);

            lbStatus.Text = SoftPhoneWrapper.ResManager.GetString("SOFTPHONE_CALL_STATE") + ilPlugin.CurrentState;

            tbCenterName.Text = m_Configuration.GetBrandCenterName();
            tbAgentID.Text = m_Configuration.GetBrandAgentID();
            // Masks the agent ID with the first character of a localized resource string.
            tbAgentID.PasswordChar = SoftPhoneWrapper.ResManager.GetString("SOFTPHONE_PASSWORD_CHARACTER").ToCharArray()[0];
            tbExtension.Text = m_Configuration.GetPhoneNumber();
            tbHost.Text = m_Configuration.GetPhoneHost();
            tbPort.Text = m_Configuration.GetPhonePort();

            // Attached only after the boxes are filled, so the assignments above do not flag a
            // change.
            tbCenterName.TextChanged += new EventHandler(SetPluginChanged);
            tbAgentID.TextChanged += new EventHandler(SetPluginChanged);
            tbExtension.TextChanged += new EventHandler(SetPluginChanged);
            tbHost.TextChanged += new EventHandler(SetPluginChanged);
            tbPort.TextChanged += new EventHandler(SetPluginChanged);
        }

        private void SetPluginChanged(object sender, EventArgs e)
        {
            ucSoftPhonePluginChanged = true;
            ucSoftPhonePluginEnabledChanged = true;
        }

        private void cbDefaultInterface_SelectedIndexChanged(object sender, EventArgs e)
        {
            ucSoftPhonePluginChanged = true;
            // Only checking, not unchecking, announces this plugin to the host as the new default.
            if (((CheckBox)sender).Checked)
            {
                if (PluginDefault != null)
                {
                    PluginDefault(ILinePlugin);
                }
            }

            // A default interface must stay enabled: checking forces cbEnabled on and locks it,
            // and unchecking unlocks it.
            if(cbDefaultInterface.Checked)
            {
                cbEnabled.Checked = true;
            }
            cbEnabled.Enabled = !cbDefaultInterface.Checked;
        }

        public bool Changed
        {
            get { return ucSoftPhonePluginChanged; ; }
        }

        public bool DefaultPlugin
        {
            get
            {
                return cbDefaultInterface.Checked;
            }
            set
            {
                cbDefaultInterface.Checked = value;
            }
        }

        public CheckBox DefaultPluginCheckbox
        {
            get { return cbDefaultInterface; }
        }
        public CheckBox PluginEnabledCheckbox
        {
            get { return cbEnabled; }
        }

        /// <summary>
        /// Explicit interface member that forwards to the WinForms Validate of this container
        /// control.
        /// </summary>
        bool IPluginConfiguration.Validate()
        {
            return this.Validate();
        }

        public bool PluginEnabled
        {
            get
            {
                return cbEnabled.Checked;
            }
            set
            {
                cbEnabled.Checked = value;
            }
        }

        public bool PluginEnabledChanged
        {
            get
            {
                return ucSoftPhonePluginEnabledChanged;
            }
        }

        public void Save()
        {
            // Plugin flags are written first, then the registry values, so PluginUpdated listeners
            // see both already stored.
            ILinePlugin.Disabled = !cbEnabled.Checked;
            ILinePlugin.IsDefaultInterface = cbDefaultInterface.Checked;

            // Removing the handlers stops later text and enabled edits from setting the change
            // flags; the flags themselves are not cleared.
            cbEnabled.CheckedChanged -= new EventHandler(SetPluginChanged);
            cbDefaultInterface.CheckedChanged -= new EventHandler(SetPluginChanged);
            tbCenterName.TextChanged -= new EventHandler(SetPluginChanged);
            tbAgentID.TextChanged -= new EventHandler(SetPluginChanged);
            tbExtension.TextChanged -= new EventHandler(SetPluginChanged);
            tbHost.TextChanged -= new EventHandler(SetPluginChanged);
            tbPort.TextChanged -= new EventHandler(SetPluginChanged);

            SetPluginChanged();

            if (PluginUpdated != null)
            {
                PluginUpdated(ILinePlugin);
            }
        }

        public string PluginName
        {
            get
            {
                return ILinePlugin.PluginName;
            }
        }

        /// <summary>
        /// Stores the five text fields under HKEY_CURRENT_USER at the configured application root,
        /// opened for writing. If the key does not exist nothing is written, and any exception,
        /// such as denied access, is swallowed so Save still goes on to raise PluginUpdated.
        /// </summary>
        private void SetPluginChanged()
        {
            try
            {
                Microsoft.Win32.RegistryKey usbKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(m_Configuration.GetConfigInfo().ApplicationRegistryRoot(), true);
                if (usbKey != null)
                {
                    usbKey.SetValue(SoftPhoneWrapper.ResManager.GetString("SOFTPHONE_REG_CENTERNAME"), tbCenterName.Text);
                    usbKey.SetValue(SoftPhoneWrapper.ResManager.GetString("SOFTPHONE_REG_AGENTID"), tbAgentID.Text);
                    usbKey.SetValue(SoftPhoneWrapper.ResManager.GetString("SOFTPHONE_REG_PHONENUMBER"), tbExtension.Text);
                    usbKey.SetValue(SoftPhoneWrapper.ResManager.GetString("SOFTPHONE_REG_PHONEHOST"), tbHost.Text);
                    usbKey.SetValue(SoftPhoneWrapper.ResManager.GetString("SOFTPHONE_REG_PHONEPORT"), tbPort.Text);
                }
            }
            catch
            {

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

        /// <summary>
        /// The three group boxes are docked to the top; WinForms docks the last-added control
        /// first, so groupBoxWorkInterface sits on top, then the state group, then the login group.
        /// The two checkbox handlers wired here are the ones the constructor detaches and
        /// reattaches.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ucSoftPhonePlugin));
            this.pictureBox1 = new System.Windows.Forms.Panel();
            this.cbEnabled = new System.Windows.Forms.CheckBox();
            this.cbDefaultInterface = new System.Windows.Forms.CheckBox();
            this.groupBoxWorkInterface = new System.Windows.Forms.GroupBox();
            this.lbStatus = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.label_Centername = new System.Windows.Forms.Label();
            this.tbCenterName = new System.Windows.Forms.TextBox();
            this.label_AgentID = new System.Windows.Forms.Label();
            this.tbAgentID = new System.Windows.Forms.TextBox();
            this.label_phonehost = new System.Windows.Forms.Label();
            this.tbHost = new System.Windows.Forms.TextBox();
            this.label_phoneport = new System.Windows.Forms.Label();
            this.tbPort = new System.Windows.Forms.TextBox();
            this.label_Phonenumber = new System.Windows.Forms.Label();
            this.tbExtension = new System.Windows.Forms.TextBox();
            this.groupBoxWorkInterface.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("SoftPhonePlugin.BackgroundImage")));
            this.pictureBox1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Right;
            this.pictureBox1.Location = new System.Drawing.Point(405, 16);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(94, 81);
            this.pictureBox1.TabIndex = 15;
            // 
            // cbEnabled
            // 
            this.cbEnabled.Location = new System.Drawing.Point(20, 28);
            this.cbEnabled.Name = "cbEnabled";
            this.cbEnabled.Size = new System.Drawing.Size(142, 24);
            this.cbEnabled.TabIndex = 12;
            this.cbEnabled.Text = "Phone Interface enabled";
            this.cbEnabled.CheckedChanged += new System.EventHandler(this.SetPluginChanged);
            // 
            // cbDefaultInterface
            // 
            this.cbDefaultInterface.Location = new System.Drawing.Point(20, 56);
            this.cbDefaultInterface.Name = "cbDefaultInterface";
            this.cbDefaultInterface.Size = new System.Drawing.Size(142, 24);
            this.cbDefaultInterface.TabIndex = 12;
            this.cbDefaultInterface.Text = "Default Work Interface";
            this.cbDefaultInterface.CheckedChanged += new System.EventHandler(this.cbDefaultInterface_SelectedIndexChanged);
            // 
            // groupBoxWorkInterface
            // 
            this.groupBoxWorkInterface.BackColor = System.Drawing.Color.Transparent;
            this.groupBoxWorkInterface.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.groupBoxWorkInterface.Controls.Add(this.pictureBox1);
            this.groupBoxWorkInterface.Controls.Add(this.cbDefaultInterface);
            this.groupBoxWorkInterface.Controls.Add(this.cbEnabled);
            this.groupBoxWorkInterface.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBoxWorkInterface.Location = new System.Drawing.Point(8, 8);
            this.groupBoxWorkInterface.Name = "groupBoxWorkInterface";
            this.groupBoxWorkInterface.Size = new System.Drawing.Size(502, 100);
            this.groupBoxWorkInterface.TabIndex = 9;
            this.groupBoxWorkInterface.TabStop = false;
            this.groupBoxWorkInterface.Text = "Phone Settings";
            // 
            // lbStatus
            // 
            this.lbStatus.Location = new System.Drawing.Point(20, 28);
            this.lbStatus.Name = "lbStatus";
            this.lbStatus.Size = new System.Drawing.Size(312, 23);
            this.lbStatus.TabIndex = 17;
            this.lbStatus.Text = "Status";
            this.lbStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // groupBox2
            // 
            this.groupBox2.BackColor = System.Drawing.Color.Transparent;
            this.groupBox2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.groupBox2.Controls.Add(this.lbStatus);
            this.groupBox2.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox2.Location = new System.Drawing.Point(8, 108);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(502, 69);
            this.groupBox2.TabIndex = 9;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Phone State";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.tbExtension);
            this.groupBox3.Controls.Add(this.label_Phonenumber);
            this.groupBox3.Controls.Add(this.tbPort);
            this.groupBox3.Controls.Add(this.label_phoneport);
            this.groupBox3.Controls.Add(this.tbHost);
            this.groupBox3.Controls.Add(this.label_phonehost);
            this.groupBox3.Controls.Add(this.tbAgentID);
            this.groupBox3.Controls.Add(this.label_AgentID);
            this.groupBox3.Controls.Add(this.tbCenterName);
            this.groupBox3.Controls.Add(this.label_Centername);
            this.groupBox3.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox3.Location = new System.Drawing.Point(8, 177);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(502, 245);
            this.groupBox3.TabIndex = 10;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Login Info";
            // 
            // label_Centername
            // 
            this.label_Centername.AutoSize = true;
            this.label_Centername.Location = new System.Drawing.Point(20, 20);
            this.label_Centername.Name = "label_Centername";
            this.label_Centername.Size = new System.Drawing.Size(58, 13);
            this.label_Centername.TabIndex = 0;
            this.label_Centername.Text = "Center";
            // 
            // tbCenterName
            // 
            this.tbCenterName.Location = new System.Drawing.Point(20, 37);
            this.tbCenterName.Name = "tbCenterName";
            this.tbCenterName.Size = new System.Drawing.Size(238, 20);
            this.tbCenterName.TabIndex = 71;
            this.tbCenterName.TabStop = false;
            // 
            // label_AgentID
            // 
            this.label_AgentID.AutoSize = true;
            this.label_AgentID.Location = new System.Drawing.Point(20, 64);
            this.label_AgentID.Name = "label_AgentID";
            this.label_AgentID.Size = new System.Drawing.Size(56, 13);
            this.label_AgentID.TabIndex = 2;
            this.label_AgentID.Text = "Agent ID";
            // 
            // tbAgentID
            // 
            this.tbAgentID.Location = new System.Drawing.Point(20, 81);
            this.tbAgentID.Name = "tbAgentID";
            this.tbAgentID.Size = new System.Drawing.Size(238, 20);
            this.tbAgentID.TabIndex = 72;
            this.tbAgentID.TabStop = false;
            // 
            // label_phonehost
            // 
            this.label_phonehost.AutoSize = true;
            this.label_phonehost.Location = new System.Drawing.Point(20, 108);
            this.label_phonehost.Name = "label_phonehost";
            this.label_phonehost.Size = new System.Drawing.Size(62, 13);
            this.label_phonehost.TabIndex = 4;
            this.label_phonehost.Text = "Phone Host";
            // 
            // tbHost
            // 
            this.tbHost.Location = new System.Drawing.Point(20, 125);
            this.tbHost.Name = "tbHost";
            this.tbHost.Size = new System.Drawing.Size(238, 20);
            this.tbHost.TabIndex = 73;
            this.tbHost.TabStop = false;
            // 
            // label_phoneport
            // 
            this.label_phoneport.AutoSize = true;
            this.label_phoneport.Location = new System.Drawing.Point(20, 152);
            this.label_phoneport.Name = "label_phoneport";
            this.label_phoneport.Size = new System.Drawing.Size(56, 13);
            this.label_phoneport.TabIndex = 6;
            this.label_phoneport.Text = "Phone port";
            // 
            // tbPort
            // 
            this.tbPort.Location = new System.Drawing.Point(20, 169);
            this.tbPort.Name = "tbPort";
            this.tbPort.Size = new System.Drawing.Size(100, 20);
            this.tbPort.TabIndex = 74;
            // 
            // label_Phonenumber
            // 
            this.label_Phonenumber.AutoSize = true;
            this.label_Phonenumber.Location = new System.Drawing.Point(20, 196);
            this.label_Phonenumber.Name = "label_Phonenumber";
            this.label_Phonenumber.Size = new System.Drawing.Size(43, 13);
            this.label_Phonenumber.TabIndex = 8;
            this.label_Phonenumber.Text = "Extesion";
            // 
            // tbExtension
            // 
            this.tbExtension.Location = new System.Drawing.Point(20, 213);
            this.tbExtension.Name = "tbExtension";
            this.tbExtension.Size = new System.Drawing.Size(100, 20);
            this.tbExtension.TabIndex = 75;
            // 
            // ucSoftPhonePlugin
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBoxWorkInterface);
            this.DoubleBuffered = true;
            this.Name = "ucSoftPhonePlugin";
            this.Padding = new System.Windows.Forms.Padding(8);
            this.Size = new System.Drawing.Size(518, 521);
            this.groupBoxWorkInterface.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.ResumeLayout(false);

        }
        /// <summary>
        /// Exposes the status label that the constructor fills from the plugin's call state; the
        /// setter only replaces the field reference.
        /// </summary>
        public System.Windows.Forms.Label LbStatus
        {
            get { return lbStatus; }
            set { lbStatus = value; }
        }
    }
}
