/*
 * Holds a setup-time selector for the Skype plugin and a small resource helper. ucSkypeSelector
 * keeps the plugin's assembly location and type name, plus two checkboxes whose handlers keep them
 * consistent: ticking default ticks enabled, and unticking enabled unticks default. Its settings
 * leave it only as text through GetConfigString, because StoreSelection and SetMaintainanceMode do
 * nothing. SkypeRessourceController loads images and icons by name from the assembly's embedded
 * resource set.
 */
using System.Drawing;
using System.Reflection;
using System.Resources;

namespace ALVORIA.SkypeWrapper
{
    using ALVORIA.PluginInterfaces.Interfaces;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class ucSkypeSelector : UserControl, ISetupPlugin
    {
        /// <summary>
        /// These start empty and are replaced by the constructor arguments; string.Concat in
        /// GetConfigString writes a null argument as an empty string.
        /// </summary>
        private string dllLocation = string.Empty;
        private string typeName = string.Empty;
        private string registryRoot;
        private bool pluginEnabledChanged;
        private IContainer components;
        private CheckBox chkSkypeEnabled;
        private CheckBox chkDefault;

        public event LocalizedStringRequest OnTranslationRequest;

        public ucSkypeSelector(string inDllLocation, string inTypeName)
        {
            this.InitializeComponent();
            this.dllLocation = inDllLocation;
            this.typeName = inTypeName;
        }

        public void StoreSelection(string regRoot)
        {
        }

        /// <summary>
        /// Format is location|type|disabled|default, with the enable box inverted to match the
        /// stored Disabled flag, e.g. "a.dll|T|False|True" for enabled and default.
        /// </summary>
        public string GetConfigString()
        {
            return string.Concat(new string[] { this.dllLocation, "|", this.typeName, "|", (!this.chkSkypeEnabled.Checked).ToString(), "|", this.chkDefault.Checked.ToString() });
        }

        public bool IsEnabled
        {
            get
            {
                return this.chkSkypeEnabled.Checked;
            }
        }

        public bool IsDefault
        {
            get
            {
                return this.chkDefault.Checked;
            }
        }

        /// <summary>
        /// Always true; no check is made.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Clears and locks both boxes, so GetConfigString then ends in "True|False" (disabled, not
        /// default) and the user cannot change either box.
        /// </summary>
        public void SetUnregistered()
        {
            this.chkDefault.Checked = false;
            this.chkDefault.Enabled = false;
            this.chkSkypeEnabled.Checked = false;
            this.chkSkypeEnabled.Enabled = false;
        }

        public UserControl UserCtrl()
        {
            return this;
        }

        /// <summary>
        /// Nothing in this class sets this flag; only outside code changes it.
        /// </summary>
        public bool PluginEnabledChanged
        {
            get
            {
                return this.pluginEnabledChanged;
            }
            set
            {
                this.pluginEnabledChanged = value;
            }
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

        public void SetMaintainanceMode()
        {
        }

        public static event LogEventHandler OnLogMessage;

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
            this.chkSkypeEnabled = new CheckBox();
            this.chkDefault = new CheckBox();
            base.SuspendLayout();
            this.chkSkypeEnabled.AutoSize = true;
            this.chkSkypeEnabled.Location = new Point(0x21, 0x1f);
            this.chkSkypeEnabled.Name = "chkSkypeEnabled";
            this.chkSkypeEnabled.Size = new Size(0xaf, 0x11);
            this.chkSkypeEnabled.TabIndex = 0x18;
            this.chkSkypeEnabled.Text = "Enable Skype Plugin";
            this.chkSkypeEnabled.UseVisualStyleBackColor = true;
            this.chkSkypeEnabled.CheckedChanged += new EventHandler(this.chkSkypeEnabled_CheckedChanged);
            this.chkDefault.AutoSize = true;
            this.chkDefault.Location = new Point(0x21, 0x40);
            this.chkDefault.Name = "chkDefault";
            this.chkDefault.Size = new Size(0xb7, 0x11);
            this.chkDefault.TabIndex = 0x17;
            this.chkDefault.Text = "Use as the default interface";
            this.chkDefault.UseVisualStyleBackColor = true;
            this.chkDefault.CheckedChanged += new EventHandler(this.chkDefault_CheckedChanged);
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.Controls.Add(this.chkSkypeEnabled);
            base.Controls.Add(this.chkDefault);
            base.Name = "ucSkypeSelector";
            base.Size = new Size(0x1b8, 150);
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        /// <summary>
        /// The two handlers trigger each other through CheckedChanged, but each sets the other box
        /// only to a value that cannot trigger the reverse rule, so the chain stops after one step.
        /// For example, unticking enabled unticks default, whose handler then does nothing.
        /// </summary>
        private void chkSkypeEnabled_CheckedChanged(object sender, EventArgs e)
        {
            if (!this.chkSkypeEnabled.Checked)
            {
                this.chkDefault.Checked = false;
            }
        }

        private void chkDefault_CheckedChanged(object sender, EventArgs e)
        {
            if (this.chkDefault.Checked)
            {
                this.chkSkypeEnabled.Checked = true;
            }
        }
    }
}

/// <summary>
/// GetImage and GetIcon cast whatever is stored under the name. A name bound to another type throws
/// InvalidCastException, while an unknown name gives null from GetObject, which the cast passes
/// through.
/// </summary>
public class SkypeRessourceController
{
    /// <summary>
    /// Created once, on first use of the class, over the embedded resource set named
    /// ALVORIA.SkypeWrapper.Skype in this assembly.
    /// </summary>
    internal static ResourceManager resourceManager = new ResourceManager("ALVORIA.SkypeWrapper.Skype", Assembly.GetExecutingAssembly());

    public static Image GetImage(string strName)
    {
        return (Image) resourceManager.GetObject(strName);
    }

    public static Icon GetIcon(string strName)
    {
        return (Icon) resourceManager.GetObject(strName);
    }
}
