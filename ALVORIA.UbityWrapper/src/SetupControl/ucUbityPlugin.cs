/*
 * Binds a line plugin's Ubity settings to the text boxes and check boxes of this panel and serves
 * it to the host as a plugin configuration page. The plugin-taking constructor casts the plugin to
 * UbityWrapper and copies its config object's values into the boxes. It then attaches the edit
 * handlers, so each later edit writes straight into that shared config object and marks the panel
 * changed. Save pushes the enabled and default flags to the plugin, persists the config to the
 * registry and raises PluginUpdated. Plugin state changes update the status label, marshalled to
 * the UI thread when needed.
 */
using System;
using System.Windows.Forms;
using ALVORIA.PluginInterfaces.Interfaces;
using ALVORIA.PluginInterfaces;
using ALVORIA.UbityWrapper.Controller;



namespace ALVORIA.UbityWrapper.SetupControl
{
    public partial class ucUbityPlugin : UserControl, IPluginConfiguration
    {
        /// <summary>
        /// Builds the controls only: no plugin or config is bound, so UbityConfigClassProperty
        /// stays null.
        /// </summary>
        public ucUbityPlugin()
        {
            this.InitializeComponent();
        }
        private UbityWrapper _ubityWrapper;
        private ILinePlugin iPlugin;
        /// <summary>
        /// Set by every edit and check box handler and returned by Changed; nothing in this class
        /// clears it.
        /// </summary>
        private bool ctrlChanged;
        /// <summary>
        /// Set only by the Enabled check box handler, including when checking Default forces
        /// Enabled on.
        /// </summary>
        private bool pluginEnabledChanged = false;

        /// <summary>
        /// Expose the configpage class
        /// </summary>
        public UbityConfigClass UbityConfigClassProperty { get; set; }

        public ucUbityPlugin(ILinePlugin ilPlugin)
        {
            iPlugin = ilPlugin;

            // A direct cast throws for a plugin that is not a UbityWrapper, so the else branch is
            // reached only for a null plugin.
            _ubityWrapper = (UbityWrapper)ilPlugin; 

            if (_ubityWrapper != null)
            {
                UbityConfigClassProperty = _ubityWrapper.UbityConfigClassInstance;
                // Controls must exist before the boxes are filled below.
                InitializeComponent();
                tbKey.Text = UbityConfigClassProperty.Key;
                tbExtension.Text = UbityConfigClassProperty.Extension;
                tbServer.Text = UbityConfigClassProperty.Server;
                tbUsername.Text = UbityConfigClassProperty.Username;
                tbPassword.Text = UbityConfigClassProperty.Password;
                tbFrequency.Text = UbityConfigClassProperty.TimerFrequency;
                
                // Detached while loading so the plugin's own default flag neither marks the panel
                // changed nor raises PluginDefault.
                cbDefault.CheckedChanged -= cbDefault_CheckedChanged;
                this.cbDefault.Checked = ilPlugin.IsDefaultInterface;

                // if this plugin is default, it always have to be enabled
                if (cbDefault.Checked)
                {
                    // A default plugin is locked: both boxes are disabled so the user cannot
                    // switch it off here.
                    cbDefault.Enabled = false;
                    this.cbEnabled.Enabled = false;
                }

                cbDefault.CheckedChanged += new EventHandler(cbDefault_CheckedChanged);
                cbEnabled.CheckedChanged -= cbEnabled_CheckedChanged;
                // Enabled mirrors the plugin's inverted Disabled flag, loaded with its handler
                // detached for the same reason as Default.
                this.cbEnabled.Checked = !ilPlugin.Disabled;
                cbEnabled.CheckedChanged += new EventHandler(cbEnabled_CheckedChanged);


                // Text handlers are attached only after the values are loaded, so filling the
                // boxes does not set ctrlChanged.
                this.tbKey.TextChanged += this.tbKey_TextChanged;
            	this.tbExtension.TextChanged += this.tbExtension_TextChanged;
            	this.tbServer.TextChanged += this.tbServer_TextChanged;
                tbUsername.TextChanged += this.tbUsername_TextChanged;
                tbPassword.TextChanged += this.tbPassword_TextChanged;
                tbFrequency.TextChanged += this.tbFrequency_TextChanged;
                
                lbStatus.Text = "Status: " + ilPlugin.CurrentState;

                //Check for changes form the interface
                ilPlugin.OnPluginStateChanged += ilPlugin_OnPluginStateChanged;
            }
            else
            {
                // The message box is shown only in an interactive session, so a non-interactive
                // host is not held by a modal dialog.
                if (Environment.UserInteractive)
                    MessageBox.Show("no wrapper instance", "ucUbityPlugin");
            }

           
        }



        /// <summary>
        /// The state is read on the calling thread; only the label assignment is marshalled, and
        /// Invoke waits until the UI thread has run it.
        /// </summary>
        void ilPlugin_OnPluginStateChanged()
        {
            if (!lbStatus.InvokeRequired)
            {
                lbStatus.Text = this.UbityConfigClassProperty.UbityPluginIterfaceProp.CurrentState;
            }
            else
            {
                string val = this.UbityConfigClassProperty.UbityPluginIterfaceProp.CurrentState;
                lbStatus.Invoke((MethodInvoker)delegate
                    {
                        lbStatus.Text = val;
                    } );
            }
        }

        /// <summary>
        /// Each text handler copies the box text into the matching config property at once,
        /// unvalidated, so the config holds unsaved edits; typing "30" sets TimerFrequency to "3"
        /// and then "30".
        /// </summary>
        private void tbFrequency_TextChanged(object sender, EventArgs e)
        {
            this.ctrlChanged = true;

            if (UbityConfigClassProperty != null)
                 UbityConfigClassProperty.TimerFrequency = ((TextBox)sender).Text;

        }
        private void tbPassword_TextChanged(object sender, EventArgs e)
        {
            this.ctrlChanged = true;

            if (UbityConfigClassProperty != null)
                UbityConfigClassProperty.Password = ((TextBox)sender).Text;

        }
        private void tbUsername_TextChanged(object sender, EventArgs e)
        {
            this.ctrlChanged = true;

            if (UbityConfigClassProperty != null)
                UbityConfigClassProperty.Username = ((TextBox)sender).Text;
            
        }
        private void tbServer_TextChanged(object sender, EventArgs e)
        {
            this.ctrlChanged = true;

            if (UbityConfigClassProperty != null)
                UbityConfigClassProperty.Server = ((TextBox)sender).Text;
            
        }
        private void tbExtension_TextChanged(object sender, EventArgs e)
        {
            this.ctrlChanged = true;

            if (UbityConfigClassProperty != null)
                UbityConfigClassProperty.Extension = ((TextBox)sender).Text;
            
        }
        private void tbKey_TextChanged(object sender, EventArgs e)
        {
            this.ctrlChanged = true;

            if (UbityConfigClassProperty != null)
                UbityConfigClassProperty.Key = ((TextBox)sender).Text;
            
        }

        private void groupBox3_Enter(object sender, EventArgs e)
        {
            
        }


        private void cbEnabled_CheckedChanged(object sender, EventArgs e)
        {
            this.ctrlChanged = true;
            pluginEnabledChanged = true;
        }

        /// <summary>
        /// Checking Default raises PluginDefault for this plugin and forces Enabled on, which fires
        /// the Enabled handler as well; unchecking makes Enabled editable again.
        /// </summary>
        private void cbDefault_CheckedChanged(object sender, EventArgs e)
        {
            this.ctrlChanged = true;

            if (((CheckBox)sender).Checked && this.PluginDefault != null)
                this.PluginDefault((ILinePlugin) iPlugin);

            
            if (cbDefault.Checked) this.cbEnabled.Checked = true;
            cbEnabled.Enabled = !cbDefault.Checked;

        }


        #region IPluginConfiguration Members

        public event PluginUpdateEvent PluginUpdated;
        public event PluginDefaultEvent PluginDefault;
        public event PluginChangedEvent OnConfigurationChanged;
        public event LocalizedStringRequest OnTranslationRequest;

        /// <summary>
        /// Plugin flags are set before the registry write and the PluginUpdated event, so listeners
        /// see the saved state. It needs the plugin-taking constructor, as iPlugin and the config
        /// are otherwise null.
        /// </summary>
        public void Save()
        {
            iPlugin.Disabled = !cbEnabled.Checked;
            iPlugin.IsDefaultInterface = cbDefault.Checked;

            UbityConfigClassProperty.SaveConfigToRegistry();

            if (this.PluginUpdated != null)
                PluginUpdated(this.iPlugin);
        }

        public bool Changed
        {
            get
            {
                return ctrlChanged;
            }
        }

        public string PluginName
        {
            get
            {
                return iPlugin.PluginName;
            }
        }

        public bool DefaultPlugin
        {
            get
            {
                return this.cbDefault.Checked;
            }
            set
            {
                // Setting this fires cbDefault_CheckedChanged, so assigning true also raises
                // PluginDefault.
                this.cbDefault.Checked = value;
            }
        }

        public bool PluginEnabled
        {
            get
            {
                return this.cbEnabled.Checked;
            }
            set
            {
                this.cbEnabled.Checked = value;
            }
        }

        public bool PluginEnabledChanged
        {
            get
            {
                return this.pluginEnabledChanged;
            }
        }

        public CheckBox DefaultPluginCheckbox
        {
            get { return this.cbDefault; }
        }

        public CheckBox PluginEnabledCheckbox
        {
            get { return this.cbEnabled; }
        }

        bool IPluginConfiguration.Validate()
        {
            // Forwards to the Validate inherited from the control's container base class.
            return this.Validate();
        }

        #endregion

        /// <summary>
        /// Re-registers the SIP agent with the username, password and server now in the config,
        /// including unsaved edits. The registered flag is read again after unregistering, so the
        /// agent is initialized only if it actually reports as unregistered.
        /// </summary>
        private void VerifySIPClick(object sender, EventArgs e)
        {

            if (_ubityWrapper.MySIPClient != null)
            {
                if(_ubityWrapper.MySIPClient.IsRunningRegisterred)
                { 
                    _ubityWrapper.MySIPClient.UnregisterSipAgent();
                    

                }

                if(!_ubityWrapper.MySIPClient.IsRunningRegisterred)
                {
                    
                    _ubityWrapper.MySIPClient.InitializeSipAgent(UbityConfigClassProperty.Username, UbityConfigClassProperty.Password, UbityConfigClassProperty.Server);
                    
                }
            }

        }

        private void gbStatus_Enter(object sender, EventArgs e)
        {
            // Refreshes the status straight from the plugin when focus enters the status group.
            lbStatus.Text = iPlugin.CurrentState;
        }

        private void gbStatus_DoubleClick(object sender, EventArgs e)
        {
            lbStatus.Text = iPlugin.CurrentState;
        }
    }
}
