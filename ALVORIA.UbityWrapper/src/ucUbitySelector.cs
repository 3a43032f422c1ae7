/*
 * Setup page through which the host configures this plugin via ISetupPlugin: two checkboxes, one
 * to enable the plugin at system start and one to make it the default plugin. The check handlers
 * keep the two consistent, because making the plugin default also enables it and disabling it
 * clears default. GetConfigString packs the dll location, type name and both flags into one
 * pipe-separated line. The three-argument constructor also passes the registry root on to the
 * shared RegistryController.
 */
using System;
using System.Windows.Forms;
using ALVORIA.PluginInterfaces.Interfaces;
using ALVORIA.UbityWrapper.Controller;
using System.ComponentModel;

namespace ALVORIA.UbityWrapper
{
    public class ucUbitySelector : UserControl, ISetupPlugin
    {
        private string dllLocation = string.Empty;
        private string typeName = string.Empty;
        private string registryRoot;
        private bool pluginEnabledChanged;
        //
        // Fields
        //
        private IContainer components;
        private CheckBox cbEnable;
        private CheckBox cbDefault;
        //
        // Constructors
        //
        public ucUbitySelector()
        {
            this.InitializeComponent();
        }

        public ucUbitySelector(string inDllLocation, string inTypeName)
        {
            this.InitializeComponent();
            this.dllLocation = inDllLocation;
            this.typeName = inTypeName;
        }

        /// <summary>
        /// pluginEnabledChanged starts false here; InitializeComponent checks cbEnable before
        /// attaching its handler, so building the control does not mark a change.
        /// </summary>
        public ucUbitySelector(string inDllLocation, string inTypeName, string regRoot)
        {
            this.InitializeComponent();
            this.dllLocation = inDllLocation;
            this.typeName = inTypeName;
            RegistryRoot = regRoot;
            RegistryController.Instance.RegistryRoot = regRoot;
            pluginEnabledChanged = false;
        }

        //
        // Events
        //
        public event LocalizedStringRequest OnTranslationRequest;

        //
        // Methods
        //
        public void StoreSelection(string regRoot)
        {
        }

        public string GetConfigString()
        {
            // The third field holds the negation of the enable box. For example, enabled and
            // default give "dll|type|False|True", and disabled gives "dll|type|True|False".
            return string.Concat(new string[]
            {
            this.dllLocation,
            "|",
            this.typeName,
            "|",
            (!this.cbEnable.Checked).ToString(),
            "|",
            this.cbDefault.Checked.ToString()
            });
        }

        //
        // Properties
        //
        public bool IsDefault
        {
            get
            {
                return this.cbDefault.Checked;
            }
        }

        public bool IsEnabled
        {
            get
            {
                return this.cbEnable.Checked;
            }
        }

        /// <summary>
        /// Always true: this page has no input that could be invalid.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Clearing cbEnable while it is checked runs cbEnable_CheckedChanged, which also marks
        /// pluginEnabledChanged.
        /// </summary>
        public void SetUnregistered()
        {
            cbDefault.Checked = false;
            cbEnable.Checked = false;
        }

        public string RegistryRoot
        {
            get
            {
                return this.registryRoot;
            }
            set
            {
                this.registryRoot = value;
            }
        }

        public UserControl UserCtrl()
        {
            return this;
        }

        public void SetMaintainanceMode()
        {
        }
        public bool PluginEnabledChanged
        {
            get { return pluginEnabledChanged; }
            set { pluginEnabledChanged = value; }
        }

        //
        // Methods
        //
        private void cbEnable_CheckedChanged(object sender, EventArgs e)
        {
            // Any toggle marks a change, even one that restores the original state. This also
            // happens when cbDefault_CheckedChanged turns the box on.
            this.pluginEnabledChanged = true;
            if (!this.cbEnable.Checked)
            {
                this.cbDefault.Checked = false;
            }
        }
        private void cbDefault_CheckedChanged(object sender, EventArgs e)
        {
            if (this.cbDefault.Checked)
            {
                // Setting Checked here raises cbEnable_CheckedChanged when the box was off, so
                // choosing default also counts as an enable change.
                this.cbEnable.Checked = true;
            }
        }
        // <summary>
        // Clean up any resources being used.
        // </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            // The base class releases the checkboxes, which were added to Controls.
            base.Dispose(disposing);
        }
        // <summary>
        // Required method for Designer support - do not modify
        // the contents of this method with the code editor.
        // </summary>
        private void InitializeComponent()
        {
            this.cbEnable = new CheckBox();
            this.cbDefault = new CheckBox();
            base.SuspendLayout();
            this.cbEnable.AutoSize = true;
            this.cbEnable.Checked = true;
            this.cbEnable.CheckState = CheckState.Checked;
            this.cbEnable.Location = new System.Drawing.Point(18, 50);
            this.cbEnable.Name = "cbEnable";
            this.cbEnable.Size = new System.Drawing.Size(175, 17);
            this.cbEnable.TabIndex = 26;
            this.cbEnable.Text = "Enable the plugin at systemstart";
            this.cbEnable.UseVisualStyleBackColor = true;
            this.cbEnable.CheckedChanged += new EventHandler(this.cbEnable_CheckedChanged);
            this.cbDefault.AutoSize = true;
            this.cbDefault.Location = new System.Drawing.Point(18, 82);
            this.cbDefault.Name = "cbDefault";
            this.cbDefault.Size = new System.Drawing.Size(183, 17);
            this.cbDefault.TabIndex = 25;
            this.cbDefault.Text = "Select this plugin as defaultplugin";
            this.cbDefault.UseVisualStyleBackColor = true;
            this.cbDefault.CheckedChanged += new EventHandler(this.cbDefault_CheckedChanged);
            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.Controls.Add(this.cbEnable);
            base.Controls.Add(this.cbDefault);
            base.Name = "ucUbitySelector";
            base.Size = new System.Drawing.Size(440, 392);
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
