/*
 * Settings panel for a line plugin, with checkboxes for enabling it and making it the default
 * interface, and a label showing its current call state. The constructor loads both boxes from the
 * plugin with their change handlers detached, so loading does not count as an edit. Each handler
 * first calls SkypeWrapper.CheckOCXRegistered. If that fails, it shows a possibly translated
 * message and unticks the box; otherwise it marks the panel changed. Nothing reaches the plugin
 * until Save copies both boxes into it and raises PluginUpdated, and the host can read Changed and
 * PluginEnabledChanged to decide whether to call Save.
 */
namespace ALVORIA.SkypeWrapper
{
    using ALVORIA.PluginInterfaces.Interfaces;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Windows.Forms;

    public class ucSkypePlugin : UserControl, IPluginConfiguration
    {
        private ILinePlugin plugin;
        /// <summary>
        /// Set by either handler after a successful check and never reset here, so Changed stays
        /// true for the rest of the control's life.
        /// </summary>
        private bool changed;
        /// <summary>
        /// Set only in the enable handler, which also runs when the default handler ticks an
        /// unticked enable box.
        /// </summary>
        private bool enabledChanged;
        private IContainer components;
        private Panel pnSWSupport;
        private CheckBox chkEnabled;
        private CheckBox chkDefault;
        private GroupBox gbStatus;
        private Label lbStatus;
        private GroupBox groupBox1;

        public event PluginChangedEvent OnConfigurationChanged;

        public event LocalizedStringRequest OnTranslationRequest;

        public event PluginDefaultEvent PluginDefault;

        public event PluginUpdateEvent PluginUpdated;

        public ucSkypePlugin(ILinePlugin ilPlugin)
        {
            this.plugin = ilPlugin;
            this.InitializeComponent();
            // The handlers are detached while the stored values are loaded, so setting Checked
            // runs no registration check, shows no message and marks nothing changed.
            this.chkDefault.CheckedChanged -= new EventHandler(this.chkDefault_CheckedChanged);
            this.chkDefault.Checked = ilPlugin.IsDefaultInterface;
            // A plugin that is already the default gets both boxes locked, so neither flag can be
            // changed from this panel.
            if (this.chkDefault.Checked)
            {
                this.chkDefault.Enabled = false;
                this.chkEnabled.Enabled = false;
            }
            this.chkDefault.CheckedChanged += new EventHandler(this.chkDefault_CheckedChanged);
            this.chkEnabled.CheckedChanged -= new EventHandler(this.chkEnabled_CheckedChanged);
            this.chkEnabled.Checked = !ilPlugin.Disabled;
            this.chkEnabled.CheckedChanged += new EventHandler(this.chkEnabled_CheckedChanged);
            // CurrentState is appended as text, so its ToString form appears after "Calls: ".
            this.lbStatus.Text = "Calls: " + ilPlugin.CurrentState;
        }

        /// <summary>
        /// Always passes; this panel has no input to validate before Save.
        /// </summary>
        public bool Validate()
        {
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager manager = new ComponentResourceManager(typeof(ucSkypePlugin));
            this.pnSWSupport = new Panel();
            this.chkEnabled = new CheckBox();
            this.chkDefault = new CheckBox();
            this.gbStatus = new GroupBox();
            this.lbStatus = new Label();
            this.groupBox1 = new GroupBox();
            this.gbStatus.SuspendLayout();
            this.groupBox1.SuspendLayout();
            base.SuspendLayout();
            this.pnSWSupport.BackgroundImage = (Image) manager.GetObject("alvoria_logo");
            this.pnSWSupport.BackgroundImageLayout = ImageLayout.Center;
            this.pnSWSupport.Dock = DockStyle.Right;
            this.pnSWSupport.Location = new Point(0x195, 0x10);
            this.pnSWSupport.Name = "pnSWSupport";
            this.pnSWSupport.Size = new Size(0x5e, 0x51);
            this.pnSWSupport.TabIndex = 15;
            this.chkEnabled.Location = new Point(20, 0x1c);
            this.chkEnabled.Name = "chkEnabled";
            this.chkEnabled.Size = new Size(0x8e, 0x18);
            this.chkEnabled.TabIndex = 12;
            this.chkEnabled.Text = "Activate Plugin";
            this.chkEnabled.CheckedChanged += new EventHandler(this.chkEnabled_CheckedChanged);
            this.chkDefault.Location = new Point(20, 0x38);
            this.chkDefault.Name = "chkDefault";
            this.chkDefault.Size = new Size(0x8e, 0x18);
            this.chkDefault.TabIndex = 12;
            this.chkDefault.Text = "Use as default interface";
            this.chkDefault.CheckedChanged += new EventHandler(this.chkDefault_CheckedChanged);
            this.gbStatus.BackColor = Color.Transparent;
            this.gbStatus.BackgroundImageLayout = ImageLayout.Zoom;
            this.gbStatus.Controls.Add(this.pnSWSupport);
            this.gbStatus.Controls.Add(this.chkDefault);
            this.gbStatus.Controls.Add(this.chkEnabled);
            this.gbStatus.Dock = DockStyle.Top;
            this.gbStatus.Location = new Point(8, 8);
            this.gbStatus.Name = "gbStatus";
            this.gbStatus.Size = new Size(0x1f6, 100);
            this.gbStatus.TabIndex = 9;
            this.gbStatus.TabStop = false;
            this.gbStatus.Text = "Setup";
            this.lbStatus.Location = new Point(20, 0x1c);
            this.lbStatus.Name = "lbStatus";
            this.lbStatus.Size = new Size(0x138, 0x17);
            this.lbStatus.TabIndex = 0x11;
            this.lbStatus.Text = "Calls: ";
            this.lbStatus.TextAlign = ContentAlignment.MiddleLeft;
            this.groupBox1.BackColor = Color.Transparent;
            this.groupBox1.BackgroundImageLayout = ImageLayout.Zoom;
            this.groupBox1.Controls.Add(this.lbStatus);
            this.groupBox1.Dock = DockStyle.Top;
            this.groupBox1.Location = new Point(8, 0x6c);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(0x1f6, 0x45);
            this.groupBox1.TabIndex = 9;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Status";
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.BackgroundImageLayout = ImageLayout.Center;
            base.Controls.Add(this.groupBox1);
            base.Controls.Add(this.gbStatus);
            base.DoubleBuffered = true;
            base.Name = "ucSkypePlugin";
            base.Padding = new Padding(8);
            base.Size = new Size(0x206, 0x209);
            this.gbStatus.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            base.ResumeLayout(false);
        }

        private void chkEnabled_CheckedChanged(object sender, EventArgs e)
        {
            // The check runs on every toggle, including unticking. If it fails while the box is
            // being unticked, the box stays unticked and only the message is shown.
            if (!SkypeWrapper.CheckOCXRegistered())
            {
                string text = "Failed to access Skype Interface.\nYou must have Skype running and allow the Plugin to connect for this option to work";
                if (this.OnTranslationRequest != null)
                {
                    // The English text is passed along with the key, and whatever the handler
                    // returns replaces it.
                    text = this.OnTranslationRequest("SkypeWrapper/NoOCXRegistration", text);
                }
                IAMessageBox.Show(text, "Failure!");
                // The tick is reverted with the handler detached, so this method is not re-entered
                // and the message is not shown a second time.
                if (((CheckBox) sender).Checked)
                {
                    ((CheckBox) sender).CheckedChanged -= new EventHandler(this.chkEnabled_CheckedChanged);
                    ((CheckBox) sender).Checked = false;
                    ((CheckBox) sender).CheckedChanged += new EventHandler(this.chkEnabled_CheckedChanged);
                }
            }
            else
            {
                this.changed = true;
                this.enabledChanged = true;
            }
        }

        private void chkDefault_CheckedChanged(object sender, EventArgs e)
        {
            if (!SkypeWrapper.CheckOCXRegistered())
            {
                string text = "Failed to access Skype Interface.\nYou must have Skype running and allow the Plugin to connect for this option to work";
                if (this.OnTranslationRequest != null)
                {
                    text = this.OnTranslationRequest("SkypeWrapper/NoOCXRegistrationAsDefault", text);
                }
                IAMessageBox.Show(text, "Failure!");
                if (((CheckBox) sender).Checked)
                {
                    ((CheckBox) sender).CheckedChanged -= new EventHandler(this.chkDefault_CheckedChanged);
                    ((CheckBox) sender).Checked = false;
                    ((CheckBox) sender).CheckedChanged += new EventHandler(this.chkDefault_CheckedChanged);
                }
            }
            else
            {
                this.changed = true;
                // PluginDefault is raised only when the box becomes ticked; unticking raises
                // nothing.
                if (((CheckBox) sender).Checked && (this.PluginDefault != null))
                {
                    this.PluginDefault(this.plugin);
                }
                if (this.chkDefault.Checked)
                {
                    // Becoming default forces the plugin enabled. If chkEnabled was unticked, this
                    // fires chkEnabled_CheckedChanged, which repeats the registration check and
                    // sets enabledChanged.
                    this.chkEnabled.Checked = true;
                }
                // While this plugin is the default, the enable box is greyed out so it cannot be
                // unticked; clearing default unlocks it again.
                this.chkEnabled.Enabled = !this.chkDefault.Checked;
            }
        }

        public void Save()
        {
            // The plugin stores a Disabled flag, so the enable box is inverted: ticked gives
            // Disabled = false.
            this.plugin.Disabled = !this.chkEnabled.Checked;
            this.plugin.IsDefaultInterface = this.chkDefault.Checked;
            // Raised after both flags are written, so listeners see the updated plugin.
            if (this.PluginUpdated != null)
            {
                this.PluginUpdated(this.plugin);
            }
        }

        public bool Changed
        {
            get
            {
                return this.changed;
            }
        }

        public string PluginName
        {
            get
            {
                return this.plugin.PluginName;
            }
        }

        /// <summary>
        /// The setter changes the checkbox with its handler attached, so an assignment runs the
        /// registration check and may raise PluginDefault, just as a click would.
        /// </summary>
        public bool DefaultPlugin
        {
            get
            {
                return this.chkDefault.Checked;
            }
            set
            {
                this.chkDefault.Checked = value;
            }
        }

        /// <summary>
        /// As with DefaultPlugin, assigning here runs chkEnabled_CheckedChanged and its
        /// registration check.
        /// </summary>
        public bool PluginEnabled
        {
            get
            {
                return this.chkEnabled.Checked;
            }
            set
            {
                this.chkEnabled.Checked = value;
            }
        }

        public bool PluginEnabledChanged
        {
            get
            {
                return this.enabledChanged;
            }
        }

        public Label LbStatus
        {
            get
            {
                return this.lbStatus;
            }
            set
            {
                this.lbStatus = value;
            }
        }

        /// <summary>
        /// Changes made through these exposed checkboxes fire the same handlers as user clicks.
        /// </summary>
        public CheckBox DefaultPluginCheckbox
        {
            get
            {
                return this.chkDefault;
            }
        }

        public CheckBox PluginEnabledCheckbox
        {
            get
            {
                return this.chkEnabled;
            }
        }
    }
}
