/*
 * Provides the configuration panel for the simulation plugin. Two checkboxes hold the enabled and
 * default choices, flags record whether the user touched them, and Save writes the choices back to
 * the plugin and raises PluginUpdated. Checking the default box raises PluginDefault and forces
 * the plugin active, and the active box stays locked while the plugin is the default. The
 * Simulator button opens the call simulator on its own thread, but only when the plugin is enabled
 * and in the "Enable" state.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ALVORIA.PluginInterfaces.Interfaces;

namespace ALVORIA.SimulationWrapper
{
    public class ucSimPlugin : UserControl, IPluginConfiguration
    {
        /// <summary>
        /// The plugin configured by this control.
        /// </summary>
        private ILinePlugin plugin;

        /// <summary>
        /// Set by either checkbox handler and never cleared in this class, so Changed stays true
        /// after the first edit.
        /// </summary>
        private bool hasChanged = false;
        private bool hasPluginEnabledChanged = false;
        public event PluginUpdateEvent PluginUpdated;
        public event PluginDefaultEvent PluginDefault;
        public event PluginChangedEvent OnConfigurationChanged;

        private IContainer components;
        private Panel pnlLogo;
        private CheckBox chkPluginActive;
        private CheckBox chkDefault;
        private GroupBox grpSettings;
        private Label lbStatus;
        private GroupBox grpStatus;
        private Button btnSimulate;

        public ucSimPlugin(ILinePlugin ilPlugin)
        {
            plugin = ilPlugin;
            InitializeComponent();
            // The handlers are detached while the stored values load, so loading neither marks the
            // control as changed nor raises PluginDefault.
            this.chkDefault.CheckedChanged -= chkDefault_CheckedChanged;
            this.chkDefault.Checked = ilPlugin.IsDefaultInterface;
            // A plugin that is already the default keeps both boxes locked, so it cannot be made
            // non-default or disabled from this panel.
            if (this.chkDefault.Checked)
            {
                this.chkDefault.Enabled = false;
                this.chkPluginActive.Enabled = false;
            }
            this.chkDefault.CheckedChanged += chkDefault_CheckedChanged;

            this.chkPluginActive.CheckedChanged -= chkPluginActive_CheckedChanged;
            this.chkPluginActive.Checked = !ilPlugin.Disabled;
            this.chkPluginActive.CheckedChanged += chkPluginActive_CheckedChanged;
            lbStatus.Text = "status: " + ilPlugin.CurrentState;
        }

        public void Save()
        {
            // The active box holds the inverse of the plugin's Disabled flag.
            plugin.Disabled = !chkPluginActive.Checked;
            plugin.IsDefaultInterface = chkDefault.Checked;
            if (PluginUpdated != null)
            {
                PluginUpdated(plugin);
            }
        }

        public bool Changed
        {
            get { return hasChanged; }
        }

        public bool DefaultPlugin
        {
            get { return chkDefault.Checked; }
            set { chkDefault.Checked = value; }
        }

        public bool PluginEnabled
        {
            get { return chkPluginActive.Checked; }
            set { chkPluginActive.Checked = value; }
        }

        public string PluginName
        {
            get { return "SimPlugin"; }
        }

        public bool PluginEnabledChanged
        {
            get { return hasPluginEnabledChanged; }
        }

        /// <summary>
        /// Returns the checkbox for the default plugin.
        /// </summary>
        public CheckBox DefaultPluginCheckbox
        {
            get { return chkDefault; }
        }

        /// <summary>
        /// Returns the checkbox for the plugin enabled state.
        /// </summary>
        public CheckBox PluginEnabledCheckbox
        {
            get { return chkPluginActive; }
        }

        private void chkPluginActive_CheckedChanged(object sender, EventArgs e)
        {
            hasChanged = true;
            hasPluginEnabledChanged = true;
        }

        private void chkDefault_CheckedChanged(object sender, EventArgs e)
        {
            hasChanged = true;

            // Only a switch to checked announces the plugin as default; unchecking raises nothing.
            if (((CheckBox)sender).Checked &&
                PluginDefault != null)
            {
                PluginDefault(plugin);
            }
            // the default plugin is always enabled
            if (chkDefault.Checked)
            {
                // If the active box was unchecked, this line runs its handler, which also sets the
                // enabled-changed flag.
                chkPluginActive.Checked = true;
            }
            // Locks the active box while the plugin is the default and frees it again once the
            // default is cleared.
            chkPluginActive.Enabled = !chkDefault.Checked;
        }

        /// <summary>
        /// Every configuration is accepted; there is nothing to check.
        /// </summary>
        public bool Validate()
        {
            return true;
        }
        #region Methods
        private void doSimulate()
        {
            // ShowDialog blocks the calling thread until the window closes, and here that is the
            // thread started by SimulatePhonecall.
            Simulator SimWindow = new Simulator(this.plugin);
            SimWindow.ShowDialog();
        }

        private void SimulatePhonecall(object sender, EventArgs e)
        {
            if (!plugin.Disabled)
            {
                // The simulator opens only for an enabled plugin whose state is "Enable", in any
                // letter case. In every other state the click does nothing.
                if (plugin.CurrentState.ToLower() == "enable")
                {
                    // The new thread runs doSimulate, so the click handler returns at once while
                    // the dialog stays open.
                    System.Threading.Thread my_thread = new System.Threading.Thread(new System.Threading.ThreadStart(doSimulate));
                    my_thread.Start();
                }
            }
        }
        #endregion

        #region Clean up
        /// <summary>
        /// Clean up any resources being used
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ucSimPlugin));
            this.pnlLogo = new System.Windows.Forms.Panel();
            this.chkPluginActive = new System.Windows.Forms.CheckBox();
            this.chkDefault = new System.Windows.Forms.CheckBox();
            this.grpSettings = new System.Windows.Forms.GroupBox();
            this.lbStatus = new System.Windows.Forms.Label();
            this.grpStatus = new System.Windows.Forms.GroupBox();
            this.btnSimulate = new System.Windows.Forms.Button();
            this.grpSettings.SuspendLayout();
            this.grpStatus.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlLogo
            // 
            this.pnlLogo.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pnlLogo.BackgroundImage")));
            this.pnlLogo.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.pnlLogo.Dock = System.Windows.Forms.DockStyle.Right;
            this.pnlLogo.Location = new System.Drawing.Point(405, 16);
            this.pnlLogo.Name = "pnlLogo";
            this.pnlLogo.Size = new System.Drawing.Size(94, 81);
            this.pnlLogo.TabIndex = 15;
            // 
            // chkPluginActive
            // 
            this.chkPluginActive.Location = new System.Drawing.Point(20, 28);
            this.chkPluginActive.Name = "chkPluginActive";
            this.chkPluginActive.Size = new System.Drawing.Size(142, 24);
            this.chkPluginActive.TabIndex = 12;
            this.chkPluginActive.Text = "Plugin active";
            this.chkPluginActive.CheckedChanged += new System.EventHandler(this.chkPluginActive_CheckedChanged);
            // 
            // chkDefault
            // 
            this.chkDefault.Location = new System.Drawing.Point(20, 56);
            this.chkDefault.Name = "chkDefault";
            this.chkDefault.Size = new System.Drawing.Size(142, 24);
            this.chkDefault.TabIndex = 12;
            this.chkDefault.Text = "Default plugin";
            this.chkDefault.CheckedChanged += new System.EventHandler(this.chkDefault_CheckedChanged);
            // 
            // grpSettings
            // 
            this.grpSettings.BackColor = System.Drawing.Color.Transparent;
            this.grpSettings.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.grpSettings.Controls.Add(this.pnlLogo);
            this.grpSettings.Controls.Add(this.chkDefault);
            this.grpSettings.Controls.Add(this.chkPluginActive);
            this.grpSettings.Dock = System.Windows.Forms.DockStyle.Top;
            this.grpSettings.Location = new System.Drawing.Point(8, 8);
            this.grpSettings.Name = "grpSettings";
            this.grpSettings.Size = new System.Drawing.Size(502, 100);
            this.grpSettings.TabIndex = 9;
            this.grpSettings.TabStop = false;
            this.grpSettings.Text = "Settings";
            // 
            // lbStatus
            // 
            this.lbStatus.Location = new System.Drawing.Point(20, 28);
            this.lbStatus.Name = "lbStatus";
            this.lbStatus.Size = new System.Drawing.Size(312, 23);
            this.lbStatus.TabIndex = 17;
            this.lbStatus.Text = "status: ";
            this.lbStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // grpStatus
            // 
            this.grpStatus.BackColor = System.Drawing.Color.Transparent;
            this.grpStatus.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.grpStatus.Controls.Add(this.btnSimulate);
            this.grpStatus.Controls.Add(this.lbStatus);
            this.grpStatus.Dock = System.Windows.Forms.DockStyle.Top;
            this.grpStatus.Location = new System.Drawing.Point(8, 108);
            this.grpStatus.Name = "grpStatus";
            this.grpStatus.Size = new System.Drawing.Size(502, 69);
            this.grpStatus.TabIndex = 9;
            this.grpStatus.TabStop = false;
            this.grpStatus.Text = "Status";
            // 
            // btnSimulate
            // 
            this.btnSimulate.Location = new System.Drawing.Point(405, 28);
            this.btnSimulate.Name = "btnSimulate";
            this.btnSimulate.Size = new System.Drawing.Size(91, 23);
            this.btnSimulate.TabIndex = 10;
            this.btnSimulate.Text = "Simulator";
            this.btnSimulate.UseVisualStyleBackColor = true;
            this.btnSimulate.Click += new System.EventHandler(this.SimulatePhonecall);
            // 
            // ucSimPlugin
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.Controls.Add(this.grpStatus);
            this.Controls.Add(this.grpSettings);
            this.DoubleBuffered = true;
            this.Name = "ucSimPlugin";
            this.Padding = new System.Windows.Forms.Padding(8);
            this.Size = new System.Drawing.Size(518, 357);
            this.grpSettings.ResumeLayout(false);
            this.grpStatus.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        public event LocalizedStringRequest OnTranslationRequest;
        public Label LbStatus
        {
            get => this.lbStatus;
            set => this.lbStatus = value;
        }
    }
}
