/*
 * Provides the setup page for the simulation plugin. It keeps the plugin DLL's directory and type
 * name from its constructor and combines them with two checkboxes into a "|"-separated
 * configuration string. The boxes are linked so that a default plugin is always enabled: checking
 * default checks enabled, and clearing enabled clears default. StoreSelection and
 * SetMaintainanceMode do nothing.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using ALVORIA.PluginInterfaces.Interfaces;

namespace ALVORIA.SimulationWrapper
{
    public class ucSimSelector : UserControl, ISetupPlugin
    {
        private event LocalizedStringRequest OnStringRequested;
        private string registryRoot;
        string dllDirectory = string.Empty;
        string dllType = string.Empty;
        /// <summary>
        /// Set by the enabled box's handler, including when code such as SetUnregistered or the
        /// default box changes it. The designer checks that box before attaching the handler, so
        /// the starting state does not set this flag. Apart from the property setter, nothing here
        /// resets it.
        /// </summary>
        bool m_PluginEnabledChanged = false;
        public static event LogEventHandler OnLogMessage;

        private IContainer components;
        private CheckBox chkEnabled;
        private CheckBox chkDefault;

        /// <summary>
        /// The two strings are kept unchanged and become the first two fields of GetConfigString.
        /// </summary>
        public ucSimSelector(string inDllLocation, string inTypeName)
        {
            InitializeComponent();
            this.dllDirectory = inDllLocation;
            this.dllType = inTypeName;
        }

        #region ISetupPlugin members
        public event LocalizedStringRequest OnTranslationRequest
        {
            add { this.OnStringRequested += value; }
            remove { this.OnStringRequested -= value; }
        }

        public void StoreSelection(string regRoot)
        {
            // nothing to do here
        }

        public string GetConfigString()
        {
            // The result has four fields joined by "|": directory, type name, the disabled flag
            // (the inverse of the enabled box) and the default flag. For example, an enabled
            // default plugin gives "dir|type|False|True".
            return dllDirectory + "|" + dllType + "|" + (!this.chkEnabled.Checked).ToString() + "|" + this.chkDefault.Checked.ToString();
        }

        public bool IsEnabled
        {
            get { return this.chkEnabled.Checked; }
        }

        public bool IsDefault
        {
            get { return this.chkDefault.Checked; }
        }

        public bool IsValid
        {
            get { return true; }
        }

        /// <summary>
        /// Both boxes end up cleared in either order, because clearing enabled also clears default;
        /// if enabled was checked, the enabled-changed flag is set.
        /// </summary>
        public void SetUnregistered()
        {
            this.chkDefault.Checked = false;
            this.chkEnabled.Checked = false;
        }

        public UserControl UserCtrl()
        {
            return this;
        }

        public bool PluginEnabledChanged
        {
            get { return m_PluginEnabledChanged; }
            set { m_PluginEnabledChanged = value; }
        }

        public string RegistryRoot
        {
            get { return registryRoot; }
            set { registryRoot = value; }
        }

        public void SetMaintainanceMode()
        {
            //do nothing
        }
        #endregion


        /// <summary>
        /// Clearing enabled also clears default, because a default plugin must be enabled.
        /// </summary>
        void chkEnabled_CheckedChanged(object sender, EventArgs e)
        {
            m_PluginEnabledChanged = true;
            if (!chkEnabled.Checked)
            {
                chkDefault.Checked = false;
            }
        }

        void chkDefault_CheckedChanged(object sender, EventArgs e)
        {
            // Checking default turns enabled on, which runs chkEnabled_CheckedChanged; since
            // enabled is then checked, default is not cleared again and the two handlers do not
            // loop.
            if (chkDefault.Checked)
            {
                chkEnabled.Checked = true;
            }
        }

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
            this.chkEnabled = new System.Windows.Forms.CheckBox();
            this.chkDefault = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // chkEnabled
            // 
            this.chkEnabled.AutoSize = true;
            this.chkEnabled.Checked = true;
            this.chkEnabled.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkEnabled.Location = new System.Drawing.Point(33, 31);
            this.chkEnabled.Name = "chkEnabled";
            this.chkEnabled.Size = new System.Drawing.Size(175, 17);
            this.chkEnabled.TabIndex = 24;
            this.chkEnabled.Text = "Enable the simulation plugin";
            this.chkEnabled.UseVisualStyleBackColor = true;
            this.chkEnabled.CheckedChanged += new System.EventHandler(this.chkEnabled_CheckedChanged);
            // 
            // chkDefault
            // 
            this.chkDefault.AutoSize = true;
            this.chkDefault.Location = new System.Drawing.Point(33, 64);
            this.chkDefault.Name = "chkDefault";
            this.chkDefault.Size = new System.Drawing.Size(183, 17);
            this.chkDefault.TabIndex = 23;
            this.chkDefault.Text = "Use as the default plugin";
            this.chkDefault.UseVisualStyleBackColor = true;
            this.chkDefault.CheckedChanged += new System.EventHandler(this.chkDefault_CheckedChanged);
            // 
            // ucSimSelector
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.chkEnabled);
            this.Controls.Add(this.chkDefault);
            this.Name = "ucSimSelector";
            this.Size = new System.Drawing.Size(440, 150);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
