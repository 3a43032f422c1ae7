/*
 * Edits a SIP line plugin's configuration through a WinForms control. The plugin constructor takes
 * the wrapper's shared config object, copies its values into the controls, fills the audio device
 * and codec lists, and only then attaches the change handlers. Each handler sets the changed flag
 * and usually writes the new value straight into that config object, so edits take effect in
 * memory at once. Save pushes the enabled and default state to the plugin, copies codec check
 * states into the config, persists it to the registry, clears the flag, raises PluginUpdated, and
 * may re-initialize the plugin.
 */
using Ozeki.Media;
using ALVORIA.PluginInterfaces.Interfaces;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ALVORIA.SIPClientWrapper.SetupControl
{
    public partial class ucSIPClientPlugin : UserControl, IPluginConfiguration
    {
        /// <summary>
        /// Comes from an explicit cast of the constructor's plugin: a null plugin gives null here,
        /// and a plugin of another type throws InvalidCastException.
        /// </summary>
        private SIPClientWrapper _sipClientWrapper;
        private ILinePlugin iPlugin;
        /// <summary>
        /// Set by nearly every handler and cleared only in Save; the host reads it through Changed
        /// or CtrlChanged.
        /// </summary>
        private bool ctrlChanged;
        /// <summary>
        /// Set only by cbEnabled_CheckedChanged; Save does not reset it.
        /// </summary>
        private bool pluginEnabledChanged;
		#region Constructors
		/// <summary>
		/// Builds only the designer layout; the plugin, wrapper and SIPClientConfigClassProperty
		/// stay unset.
		/// </summary>
		public ucSIPClientPlugin()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The config is taken from the wrapper before InitializeComponent so it is available while
        /// controls are filled. When the plugin is null, InitializeComponent is not run, and a
        /// message box appears only if the process is user-interactive.
        /// </summary>
        public ucSIPClientPlugin(ILinePlugin ilPlugin)
        {
            iPlugin = ilPlugin;
            _sipClientWrapper = (SIPClientWrapper)ilPlugin;
            if (_sipClientWrapper != null)
            {
                SIPClientConfigClassProperty = _sipClientWrapper.SIPClientConfigClassInstance;
                InitializeComponent();

                if (SIPClientConfigClassProperty != null)
                {                    
                    // Plain field copies; the matching TextChanged handlers are attached further
                    // down, so these assignments are not written back to the config.
                    this.tbxUserID.Text = SIPClientConfigClassProperty.Username;
                    this.tbxSIPDomain.Text = SIPClientConfigClassProperty.Domain;
                    this.tbxSIPPassword.Text = SIPClientConfigClassProperty.Password;
                    this.tbxSIPAuthorizationName.Text = SIPClientConfigClassProperty.AuthRegisterName;
                    // Domain Proxy
                    this.cbProxy.Checked = SIPClientConfigClassProperty.RegisterDomain;
                    // rbProxy2 is set as the inverse so exactly one option shows, and tbxProxy is
                    // enabled only for the proxy-address choice.
                    this.rbProxy1.Checked = SIPClientConfigClassProperty.UseDomain;
                    this.rbProxy2.Checked = !SIPClientConfigClassProperty.UseDomain;
                    this.tbxProxy.Text = SIPClientConfigClassProperty.Proxy;
                    if (rbProxy2.Checked)
                        tbxProxy.Enabled = true;

                    // Firewall tretment
                    if (SIPClientConfigClassProperty.NatTraversalTypeValue == NATTraversalType.None)
                    {
                        // NAT4 is the None option and is already checked by the designer, so this
                        // branch only keeps the server fields disabled.
                        this.radioButtonNAT4.Checked = true;
                        tbNAT1.Enabled = tbNAT2.Enabled = tbNAT3.Enabled = false;
                    }
                    else if (SIPClientConfigClassProperty.NatTraversalTypeValue == NATTraversalType.STUN)
                    {
                        this.radioButtonNAT2.Checked = true;
                        tbNAT1.Enabled = tbNAT2.Enabled = tbNAT3.Enabled = true;
                    }
                    else if (SIPClientConfigClassProperty.NatTraversalTypeValue == NATTraversalType.TURN)
                    {
                        this.radioButtonNAT3.Checked = true;
                        tbNAT1.Enabled = tbNAT2.Enabled = tbNAT3.Enabled =  true;
                    }
                    else if (SIPClientConfigClassProperty.NatTraversalTypeValue == NATTraversalType.ICE)
                    {
                        this.radioButtonNAT1.Checked = true;
                        tbNAT1.Enabled = tbNAT2.Enabled = tbNAT3.Enabled = true;
                    }

                    // The three server fields are filled whatever the selected NAT type, so values
                    // stay stored while the fields are disabled.
                    this.tbNAT1.Text = SIPClientConfigClassProperty.StunServer;
                    this.tbNAT2.Text = SIPClientConfigClassProperty.StunServerUsername;
                    this.tbNAT3.Text = SIPClientConfigClassProperty.StunServerPassword;
                    // transport combo box
                    string trInt = SIPClientConfigClassProperty.TransportTypeValue.ToString();
                    // Matches the enum name, upper-cased, against the combo items: for example Tls
                    // becomes "TLS" and selects index 1. With no match nothing is selected, and
                    // the selection handler is not attached yet, so nothing is written back.
                    int ii = 0;
                    foreach(object o in cbSIPTransport.Items)
                    {
                        if(o as string == trInt.ToUpper())
                        {
                            cbSIPTransport.SelectedIndex = ii;
                            break;
                        }
                        ii++;
                    }
                    
                    this.tbSIPServerPort.Text = SIPClientConfigClassProperty.SipServerPort.ToString();

                    this.tbRTPMin.Text = SIPClientConfigClassProperty.RTPPortMin.ToString();

                    this.tbRTPMax.Text = SIPClientConfigClassProperty.RTPPortMax.ToString();

                    // Only product names go into the combos; the device objects are found again by
                    // name in the selection handlers.
                    List<Ozeki.Media.AudioDeviceInfo> microphones = Microphone.GetDevices();
                    if (microphones != null)
                    {
                        foreach (Ozeki.Media.AudioDeviceInfo ladi in microphones)
                        {
                            cbSIPMicrophone.Items.Add(ladi.ProductName);
                        }
                    }

                    List<Ozeki.Media.AudioDeviceInfo> speakers = Speaker.GetDevices();
                    if (speakers != null)
                    {
                        foreach (Ozeki.Media.AudioDeviceInfo ladi in speakers)
                        {
                            cbSIPSpeaker.Items.Add(ladi.ProductName);
                        }
                    }

                    // The saved device is chosen by setting Text before the SelectedIndexChanged
                    // handlers are attached, so loading neither flags a change nor replaces the
                    // config's device.
                    if (SIPClientConfigClassProperty.Microphone != null)
                        cbSIPMicrophone.Text = SIPClientConfigClassProperty.Microphone.ProductName;

                    if (SIPClientConfigClassProperty.Speaker != null)
                        cbSIPSpeaker.Text = SIPClientConfigClassProperty.Speaker.ProductName;


                    cbSIPSpeaker.SelectedIndexChanged += CbSIPSpeaker_SelectedIndexChanged;
                    cbSIPMicrophone.SelectedIndexChanged += CbSIPMicrophone_SelectedIndexChanged;
                    // Detaching the handler around the assignment keeps the clamping handler from
                    // running, and the flag from being set, for the loaded value.
                    tbxRenewFreq.TextChanged -= tbxRenewFreqChanged;
                    this.tbxRenewFreq.Text = SIPClientConfigClassProperty.RenewFreq.ToString();
                    tbxRenewFreq.TextChanged += tbxRenewFreqChanged;
                }
                // Detached so that loading the default state does not raise PluginDefault or force
                // cbEnabled on.
                this.cbDefault.CheckedChanged -= new EventHandler(this.cbDefault_CheckedChanged);
                this.cbDefault.Checked = ilPlugin.IsDefaultInterface;
                // A plugin that is already the default cannot be undefaulted or disabled from this
                // control.
                if (this.cbDefault.Checked)
                {
                    this.cbDefault.Enabled = false;
                    this.cbEnabled.Enabled = false;
                }


                // ItemCheck stays detached while the saved check states are applied, so loading
                // does not count as an edit.
                this.checkedListBox1.ItemCheck -= CheckedListBox1_ItemCheck;
                try
                {
                    List<Ozeki.Media.CodecInfo> codecs = SIPClientConfigClassProperty.Audiocodecs;
                    if (codecs != null && checkedListBox1 != null)
                    {
                        // Binding the config's own list keeps list-box index i equal to position i
                        // in Audiocodecs, which the loop below and SyncAudioCodecs rely on.
                        checkedListBox1.DataSource = codecs;
                    }
                }
                catch (Exception ex)
                {

                }

                // Walks Audiocodecs in the same order as the bound items: if codecs 0 and 2 are
                // enabled, items 0 and 2 are checked and item 1 stays unchecked.
                int i = 0;
                foreach (Ozeki.Media.CodecInfo ci in SIPClientConfigClassProperty.Audiocodecs)
                {
                    if (ci.Enabled)
                    {
                        checkedListBox1.SetItemChecked(i, true);
                    }
                    i++;
                }
                this.checkedListBox1.ItemCheck += CheckedListBox1_ItemCheck;

                // Set before its handler is attached, so the loaded value is not counted as a
                // change.
                this.cbAlwaysRecord.Checked = SIPClientConfigClassProperty.AlwaysRecord;
                this.cbAlwaysRecord.CheckedChanged += CbAlwaysRecord_CheckedChanged;

                this.cbDefault.CheckedChanged += new EventHandler(this.cbDefault_CheckedChanged);
                this.cbEnabled.CheckedChanged -= new EventHandler(this.cbEnabled_CheckedChanged);
                this.cbEnabled.Checked = !ilPlugin.Disabled;
                this.cbEnabled.CheckedChanged += new EventHandler(this.cbEnabled_CheckedChanged);

                this.cbDefault.CheckedChanged += new EventHandler(this.cbDefault_CheckedChanged);
                this.cbEnabled.CheckedChanged += new EventHandler(cbEnabled_CheckedChanged);



                // Text and selection handlers are attached only after all values are loaded, so
                // filling the controls above causes no write-back to the config.
                this.gbStatus.Enter += new EventHandler(this.gbStatus_Enter);
                this.tbxProxy.TextChanged += new EventHandler(this.tbxProxy_TextChanged);
                this.rbProxy1.CheckedChanged += new EventHandler(this.rbProxy1_CheckedChanged);
                this.cbProxy.CheckedChanged += new EventHandler(this.cbProxy_CheckedChanged);
                this.tbxSIPAuthorizationName.TextChanged += new EventHandler(this.tbxSIPAuthorizationName_TextChanged);
                this.tbxSIPPassword.TextChanged += new EventHandler(this.tbxSIPPassword_TextChanged);
                this.tbxSIPDomain.TextChanged += new EventHandler(this.tbxSIPDomain_TextChanged);
                this.tbxUserID.TextChanged += new EventHandler(this.tbxUserID_TextChanged);
                this.gbFirewallTranversal.Enter += new EventHandler(this.gbFirewallTranversal_Enter);
                this.tbNAT3.TextChanged += new EventHandler(this.tbNAT3TextChanged);
                this.tbNAT2.TextChanged += new EventHandler(this.tbNAT2TextChanged);
                this.tbNAT1.TextChanged += new EventHandler(this.tbNAT1TextChanged);
                this.lblNATPassword.Click += new EventHandler(this.lblNATPassword_Click);
                this.lblNATUserName.Click += new EventHandler(this.lblNATUserName_Click);
                this.lblNATServerAddress.Click += new EventHandler(this.lblNATServerAddress_Click);
                this.radioButtonNAT4.CheckedChanged += new EventHandler(this.radioButtonsNATChanged);
                this.radioButtonNAT3.CheckedChanged += new EventHandler(this.radioButtonsNATChanged);
                this.radioButtonNAT2.CheckedChanged += new EventHandler(this.radioButtonsNATChanged);
                this.radioButtonNAT1.CheckedChanged += new EventHandler(this.radioButtonsNATChanged);
                this.cbSIPTransport.SelectedIndexChanged += new EventHandler(this.cbSIPTransport_SelectedIndexChanged);
                this.tbSIPServerPort.TextChanged += new EventHandler(this.TbSIPServerPort_TextChanged);
                this.tbRTPMax.TextChanged += new EventHandler(this.TbRTPMax_TextChanged);
                this.tbRTPMin.TextChanged += new EventHandler(this.TbRTPMin_TextChanged);


                // Shows the state once now; later updates arrive through
                // ilPlugin_OnPluginStateChanged.
                this.lbStatus.Text = "Status: " + ilPlugin.CurrentState;
                ilPlugin.OnPluginStateChanged += ilPlugin_OnPluginStateChanged;
            }
            else
                if (Environment.UserInteractive)
                MessageBox.Show("no wrapper instance", "ucSIPClientPlugin");
        }
        #endregion
        #region Event handlers

        /// <summary>
        /// Writes to the config in memory at once; it reaches the registry only when Save runs.
        /// </summary>
        private void CbAlwaysRecord_CheckedChanged(object sender, EventArgs e)
        {
            CtrlChanged = true;
            SIPClientConfigClassProperty.AlwaysRecord = (sender as CheckBox).Checked;
        }

        private void CheckedListBox1_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            CtrlChanged = true;
        }

        /// <summary>
        /// Unparsable or empty text still flags a change but leaves the config's previous port:
        /// "5060" stores 5060, while "50a" stores nothing. No range check is made here.
        /// </summary>
        private void TbRTPMax_TextChanged(object sender, EventArgs e) {
            CtrlChanged = true;
            int port;
            if (int.TryParse((sender as TextBox).Text, out port))
                SIPClientConfigClassProperty.RTPPortMax = port;
            }

        /// <summary>
        /// Same parsing rule as the maximum port; the order of minimum and maximum is not checked
        /// here.
        /// </summary>
        private void TbRTPMin_TextChanged(object sender, EventArgs e) {
            CtrlChanged = true;
            int port;
            if (int.TryParse((sender as TextBox).Text, out port))
                SIPClientConfigClassProperty.RTPPortMin = port;
            }

        private void TbSIPServerPort_TextChanged(object sender, EventArgs e) {
            CtrlChanged = true;
            int port;
            if (int.TryParse((sender as TextBox).Text, out port))
                SIPClientConfigClassProperty.SipServerPort = port;
            }

        /// <summary>
        /// The state event may arrive on another thread. In that case the state string is read on
        /// the calling thread and the label assignment is marshalled to the UI thread through
        /// Invoke. The text comes from the config's plugin reference, not from iPlugin.
        /// </summary>
        void ilPlugin_OnPluginStateChanged()
        {
            if (this.lbStatus.InvokeRequired)
            {
                string msg = SIPClientConfigClassProperty.SIPClientPluginIterfaceProp.CurrentState;
                lbStatus.Invoke((MethodInvoker)(() => { lbStatus.Text = msg;}));
                return;
            }
            else
            {
                lbStatus.Text = SIPClientConfigClassProperty.SIPClientPluginIterfaceProp.CurrentState;
            }
        }

        /// <summary>
        /// Looks the name up in a fresh device list. List.Find returns the first device with that
        /// product name, and when none matches, the config keeps its previous microphone.
        /// </summary>
        private void CbSIPMicrophone_SelectedIndexChanged(object sender, EventArgs e)
        {
            CtrlChanged = true;
            if (SIPClientConfigClassProperty != null)
            {
                string val = (sender as ComboBox).SelectedItem.ToString();
                Ozeki.Media.AudioDeviceInfo mic = Ozeki.Media.Microphone.GetDevices().Find(x => x.ProductName == val);
                if (mic != null)
                    SIPClientConfigClassProperty.Microphone = mic;
            }
        }

        /// <summary>
        /// Same name lookup as for the microphone, against the speaker device list.
        /// </summary>
        private void CbSIPSpeaker_SelectedIndexChanged(object sender, EventArgs e)
        {
            CtrlChanged = true;
            if (SIPClientConfigClassProperty != null)
            {
                string val = (sender as ComboBox).SelectedItem.ToString();
                Ozeki.Media.AudioDeviceInfo mic = Ozeki.Media.Speaker.GetDevices().Find(x => x.ProductName == val);
                if (mic != null)
                    SIPClientConfigClassProperty.Speaker = mic;
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive: only "Prefer" and "Force" map to those modes, and
        /// any other text gives None.
        /// </summary>
        private void cbSRTPMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            CtrlChanged = true;
            if (SIPClientConfigClassProperty != null)
            {
                string val = (sender as ComboBox).SelectedItem.ToString();
                if (val == "Prefer")
                    SIPClientConfigClassProperty.SRTPModeValue = Ozeki.Common.SRTPMode.Prefer;
                else if (val == "Force")
                    SIPClientConfigClassProperty.SRTPModeValue = Ozeki.Common.SRTPMode.Force;
                else SIPClientConfigClassProperty.SRTPModeValue = Ozeki.Common.SRTPMode.None;
            }
        }

        /// <summary>
        /// Only records that the enabled state changed; the plugin's Disabled flag is updated in
        /// Save.
        /// </summary>
        private void cbEnabled_CheckedChanged(object sender, EventArgs e)
        {

            CtrlChanged = true;
            pluginEnabledChanged = true;
        }

        /// <summary>
        /// Checking Default raises PluginDefault with this plugin, forces Enabled on and locks
        /// cbEnabled while the box stays checked. Forcing Enabled on can run
        /// cbEnabled_CheckedChanged and set pluginEnabledChanged.
        /// </summary>
        private void cbDefault_CheckedChanged(object sender, EventArgs e)
        {

            CtrlChanged = true;
            if (((CheckBox)sender).Checked && PluginDefault != null)
            {
                PluginDefault(iPlugin);
            }

            if (cbDefault.Checked)
                cbEnabled.Checked = true;

            cbEnabled.Enabled = !cbDefault.Checked;

        }
        #endregion
        #region IPluginConfiguration Members

        /// <summary>
        /// PluginUpdated is raised by Save; PluginDefault is raised when Default is checked.
        /// </summary>
        public event PluginUpdateEvent PluginUpdated;
        public event PluginDefaultEvent PluginDefault;
        public event PluginChangedEvent OnConfigurationChanged;
        public event LocalizedStringRequest OnTranslationRequest;





        /// <summary>
        /// Codec states are synced before SaveConfigToRegistry so the stored config includes them.
        /// The flag is cleared before PluginUpdated is raised, so listeners reading Changed see
        /// false.
        /// </summary>
        public void Save()
        {
            iPlugin.Disabled = !cbEnabled.Checked;
            iPlugin.IsDefaultInterface = cbDefault.Checked;
            SyncAudioCodecs();
            SIPClientConfigClassProperty.SaveConfigToRegistry();
            // we don't want a loop.
            ctrlChanged = false;

            if (PluginUpdated != null)
            {
                PluginUpdated(iPlugin);
            }

            // The state is compared as an exact string. Any other text, such as a failed
            // registration, makes an enabled plugin re-initialize with "reset".
            if (!iPlugin.Disabled && iPlugin.CurrentState != "sip phone line registerred - StatusCode: 200")
            {
                iPlugin.Initialize(new object[] { "reset" });
            }
        }


        /// <summary>
        /// Copies item i's check state to _audiocodecs[i], which assumes the bound list and that
        /// field hold the codecs in the same order. Any state other than Checked, including
        /// Indeterminate, disables the codec.
        /// </summary>
        private void SyncAudioCodecs()
        {
            for (int i = 0; i <= checkedListBox1.Items.Count - 1; i++)
            {
                if (checkedListBox1.GetItemCheckState(i) == CheckState.Checked)
                {
                    SIPClientConfigClassProperty._audiocodecs[i].Enabled = true;
                }
                else
                {
                    SIPClientConfigClassProperty._audiocodecs[i].Enabled = false;
                }
            }

        }

        public bool Changed { get { return ctrlChanged; } }

        public string PluginName { get { return "SIPClient"; } }

        /// <summary>
        /// The setter goes through the checkbox, so cbDefault_CheckedChanged runs just as it would
        /// for a user click.
        /// </summary>
        public bool DefaultPlugin
        {
            get
            {
                return cbDefault.Checked;
            }
            set
            {
                cbDefault.Checked = value;
            }
        }

        /// <summary>
        /// Setting this changes the checkbox, so cbEnabled_CheckedChanged also marks the plugin
        /// enabled state as changed.
        /// </summary>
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
                return pluginEnabledChanged;
            }
        }

        /// <summary>
        /// Gives the host direct access to the checkboxes rather than only their values.
        /// </summary>
        public CheckBox DefaultPluginCheckbox
        {
            get
            {
                return cbDefault;
            }
        }

        public CheckBox PluginEnabledCheckbox
        {
            get
            {
                return cbEnabled;
            }
        }

        /// <summary>
        /// Public setter lets callers mark or clear pending edits without going through Save.
        /// </summary>
        public bool CtrlChanged { get => ctrlChanged; set => ctrlChanged = value; }
        /// <summary>
        /// Set only by the plugin constructor; it stays null with the parameterless constructor.
        /// </summary>
        public SIPClientConfigClass SIPClientConfigClassProperty { get; set; }
        #endregion
        /// <summary>
        /// Refreshes the status label from the plugin each time focus enters the status group.
        /// </summary>
        private void gbStatus_Enter(object sender, EventArgs e)
        {
            this.lbStatus.Text = this.iPlugin.CurrentState;
        }
        private void textBox3_TextChanged(object sender, EventArgs e)
        {
            CtrlChanged = true;
        }
        private void textBox2_TextChanged(object sender, EventArgs e)
        {
            CtrlChanged = true;
        }

        private void textBox4_TextChanged(object sender, EventArgs e)
        {
            CtrlChanged = true;
        }
        private void lblNATServerAddress_Click(object sender, EventArgs e)
        {
            CtrlChanged = true;
        }

        /// <summary>
        /// Entering the firewall group marks the control changed even if no value is edited.
        /// </summary>
        private void gbFirewallTranversal_Enter(object sender, EventArgs e)
        {
            CtrlChanged = true;
        }

        private void lblNATUserName_Click(object sender, EventArgs e)
        {
            CtrlChanged = true;
        }

        private void lblNATPassword_Click(object sender, EventArgs e)
        {
            CtrlChanged = true;
        }

        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            CtrlChanged = true;
        }

        /// <summary>
        /// This single handler covers both choices: rbProxy2 is the only other radio button in the
        /// group, so checking it unchecks rbProxy1 and runs this handler too.
        /// </summary>
        private void rbProxy1_CheckedChanged(object sender, EventArgs e)
        {
            CtrlChanged = true;
            if (this.rbProxy1.Checked)
            {
                SIPClientConfigClassProperty.UseDomain = true;
                tbxProxy.Enabled = false;
            }
            else
            {
                SIPClientConfigClassProperty.UseDomain = false;
                tbxProxy.Enabled = true;
            }
        }

        /// <summary>
        /// Each keystroke writes the whole current text, so clearing the box stores an empty
        /// string.
        /// </summary>
        private void tbxUserID_TextChanged(object sender, EventArgs e)
        {
			CtrlChanged = true;
			SIPClientConfigClassProperty.Username = (sender as TextBox).Text;
		}

        private void tbxSIPDomain_TextChanged(object sender, EventArgs e)
        {
			CtrlChanged = true;
			SIPClientConfigClassProperty.Domain = (sender as TextBox).Text;
		}

        /// <summary>
        /// The password reaches the config as plain text and is persisted with it in Save.
        /// </summary>
        private void tbxSIPPassword_TextChanged(object sender, EventArgs e)
        {
            CtrlChanged = true;
            SIPClientConfigClassProperty.Password = (sender as TextBox).Text;
        }

        private void tbxProxy_TextChanged(object sender, EventArgs e)
        {
			CtrlChanged = true;
			SIPClientConfigClassProperty.Proxy = (sender as TextBox).Text;
		}

        private void cbProxy_CheckedChanged(object sender, EventArgs e)
        {
			CtrlChanged = true;
			SIPClientConfigClassProperty.RegisterDomain = (sender as CheckBox).Checked;
		}

        private void tbxSIPAuthorizationName_TextChanged(object sender, EventArgs e)
        {
			CtrlChanged = true;
			SIPClientConfigClassProperty.AuthRegisterName = (sender as TextBox).Text;
		}

        /// <summary>
        /// The three NAT fields fill the Stun* properties whichever of STUN or TURN is selected.
        /// </summary>
        private void tbNAT1TextChanged(object sender, EventArgs e)
        {
			CtrlChanged = true;
			SIPClientConfigClassProperty.StunServer = (sender as TextBox).Text;
		}

        private void tbNAT2TextChanged(object sender, EventArgs e)
        {
			CtrlChanged = true;
			SIPClientConfigClassProperty.StunServerUsername = (sender as TextBox).Text;
		}

        private void tbNAT3TextChanged(object sender, EventArgs e)
        {
			CtrlChanged = true;
			SIPClientConfigClassProperty.StunServerPassword = (sender as TextBox).Text;
		}

        /// <summary>
        /// Only one radio button is checked at a time, so the first checked branch wins. ICE turns
        /// AutoDetectNAT on and disables the server fields. STUN and TURN enable the
        /// server, user and password fields in this handler.
        /// </summary>
        private void radioButtonsNATChanged(object sender, EventArgs e)
        {
			CtrlChanged = true;
			// Runs for both the button turning off and the one turning on; each call reads current
			// states, so both calls write the same result.
			if (radioButtonNAT1.Checked)
            {
                SIPClientConfigClassProperty.NatTraversalTypeValue = NATTraversalType.ICE;
                tbNAT1.Enabled = tbNAT2.Enabled = tbNAT3.Enabled = false;
                SIPClientConfigClassProperty.AutoDetectNAT = true;
            }
            else if (radioButtonNAT2.Checked)
            {
                SIPClientConfigClassProperty.NatTraversalTypeValue = NATTraversalType.STUN;
                tbNAT1.Enabled = tbNAT2.Enabled = tbNAT3.Enabled = true;
                SIPClientConfigClassProperty.AutoDetectNAT = false;
            }
            else if (radioButtonNAT3.Checked)
            {
                SIPClientConfigClassProperty.NatTraversalTypeValue = NATTraversalType.TURN;
                tbNAT1.Enabled = tbNAT2.Enabled = tbNAT3.Enabled = true;
                SIPClientConfigClassProperty.AutoDetectNAT = false;
            }
            else if (radioButtonNAT4.Checked)
            {
                SIPClientConfigClassProperty.NatTraversalTypeValue = NATTraversalType.None;
                tbNAT1.Enabled = tbNAT2.Enabled = tbNAT3.Enabled = false;
                SIPClientConfigClassProperty.AutoDetectNAT = false;
            }
            
		}

        /// <summary>
        /// Comparison ignores case, and anything other than TCP or TLS, such as "UDP", becomes Udp.
        /// </summary>
        private void cbSIPTransport_SelectedIndexChanged(object sender, EventArgs e)
        {
			CtrlChanged = true;
            if (SIPClientConfigClassProperty != null)
            {
                string val = (sender as ComboBox).SelectedItem.ToString();
                if (val.ToUpper() == "TCP")
                    SIPClientConfigClassProperty.TransportTypeValue = TransportType.Tcp;
                else if (val.ToUpper() == "TLS")
                    SIPClientConfigClassProperty.TransportTypeValue = TransportType.Tls;
                else
                    SIPClientConfigClassProperty.TransportTypeValue = TransportType.Udp;
            }
        }

        /// <summary>
        /// Each SetItemCheckState can raise ItemCheck, which also sets the flag; the direct
        /// assignment keeps the flag set when the list is empty.
        /// </summary>
        private void buttonSelectAll_Click(object sender, EventArgs e)
        {
            for (int i = 0; i <= checkedListBox1.Items.Count - 1; i++)
            {
                checkedListBox1.SetItemCheckState(i, CheckState.Checked);
            }
            ctrlChanged = true;
        }




        /// <summary>
        /// Same pattern as Select all: codec states reach the config only when Save calls
        /// SyncAudioCodecs.
        /// </summary>
        private void buttonDeselectAll_Click(object sender, EventArgs e)
        {
            for (int i = 0; i <= checkedListBox1.Items.Count - 1; i++)
            {
                checkedListBox1.SetItemCheckState(i, CheckState.Unchecked);
            }
            ctrlChanged = true;
        }

        private void tbxRenewFreqChanged(object sender, EventArgs e)
        {
            CtrlChanged = true;
            TextBox me = sender as TextBox;
            // TryParse sets val to 0 on failure, so the initial 60 does not survive; the else
            // branch writes 60 itself.
            int val = 60;
            if(int.TryParse(me.Text,out val))
            {
                // Clamped to 1..1440: "0" stores 1, "2000" stores 1440, and "abc" or empty text
                // stores 60 while the box still shows what was typed.
                if (val < 1)
                    val = 1;
                else if (val > 1440)
                    val = 1440;
                SIPClientConfigClassProperty.RenewFreq = val;
            }
            else
            {
                SIPClientConfigClassProperty.RenewFreq = 60;
            }
        }
    }
}
