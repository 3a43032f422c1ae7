/*
 * Edits plugin settings in a WinForms panel that implements IPluginConfiguration and ISetupPlugin.
 * A constructor either takes the live OCSWrapper and its OcsSessionSettings, or builds fresh
 * settings for setup, and LoadConfiguration copies the settings into the controls. The host then
 * reads Changed, IsValid or Validate, and commits with Save, which writes to the live settings,
 * encrypts through the plugin's call controller and restarts, or with StoreSelection, which writes
 * straight to the registry. TestConnection tries the current form values on a temporary wrapper
 * without saving them. Every method shares m_plConfig and m_OCSPlugin, and m_plConfig has to be
 * set before any member reads it.
 */
using Microsoft.Win32;
using Microsoft.Office.Interop.UccApi;
using ALVORIA.CrmDataProvider;
using ALVORIA.PluginInterfaces.Interfaces;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace ALVORIA.OCSWrapper
{
    /// <summary>
    /// Settings panel for the plugin. The stored enabled flag is the inverse of the chkPlugin
    /// checkbox: every load, compare and save negates it. Keep that negation in all places, or a
    /// saved plugin reloads with the opposite state.
    /// </summary>
    public class ucOCSConfigGUI : UserControl, IPluginConfiguration, ISetupPlugin
    {
        /// <summary>
        /// The live plugin whose settings this panel edits. It stays null after the parameterless
        /// and setup constructors. Save and the device-list code reach through it for the call
        /// controller and the session manager, so those paths need the plugin constructor.
        /// </summary>
        private OCSWrapper m_OCSPlugin;

        /// <summary>
        /// The settings object that every load, compare and save goes through. After the
        /// parameterless constructor alone it is still null, because neither that constructor nor
        /// InitializeComponent assigns it. Members that read it need one of the other two
        /// constructors first.
        /// </summary>
        private OcsSessionSettings m_plConfig;
        /// <summary>
        /// Backing field for OnTranslationRequest. WriteLog invokes it directly to translate part
        /// of an exception message.
        /// </summary>
        private LocalizedStringRequest m_TranslationRequest;
        /// <summary>
        /// Backing field for PluginUpdated, invoked by RaisePluginUpdated with the plugin instance.
        /// </summary>
        private PluginUpdateEvent m_PluginUpdateEvent;
        /// <summary>
        /// Backing field for PluginDefault, invoked from chkDefault_CheckedChanged when the default
        /// box becomes checked.
        /// </summary>
        private PluginDefaultEvent m_PluginDefaultEvent;
        private PluginChangedEvent m_PluginConfigurationEvent;
        private IContainer components;
        /// <summary>
        /// Coupled with chkDefault: each box's CheckedChanged handler can change the other, and
        /// LoadConfiguration detaches both handlers while it sets them.
        /// </summary>
        private CheckBox chkPlugin;
        private GroupBox grpPlugin;
        /// <summary>
        /// Maps to IsRegistered with no negation, unlike chkPlugin, so its loaded and saved values
        /// equal the stored flag.
        /// </summary>
        private CheckBox chkDefault;
        private Panel pnlUCCAPI;
        private GroupBox grpConfig;
        private Label lblRequires;
        private ToolTip aToolTip;
        private TabControl tcConfiguration;
        private TabPage tpConfiguration;
        private GroupBox grpOverview;
        private Label label1;
        private Label label2;
        private Label label3;
        private Label label4;
        private Label label5;
        private Label label6;
        private Label label7;
        private Label label8;
        private Label label9;
        private Label label10;
        private Label label11;
        private Label label12;
        /// <summary>
        /// Holds the Ids of audio render devices. Changed, LoadConfiguration and Save map it to
        /// PrimaryDevice.
        /// </summary>
        private ComboBox comboBox1;
        /// <summary>
        /// Holds the Ids of audio capture devices. Changed, LoadConfiguration and Save map it to
        /// SecondaryDevice.
        /// </summary>
        private ComboBox comboBox2;
        /// <summary>
        /// Status text for the connection test. TestConnection changes it at each stage and sets a
        /// final value on every exit.
        /// </summary>
        private Label label13;
        /// <summary>
        /// Stored in AutoLogin exactly as checked, with no negation.
        /// </summary>
        private CheckBox chkAutoLogOff;
        private Label label14;
        /// <summary>
        /// The text boxes map to settings members with other names, the same way in
        /// LoadConfiguration, Changed, Save, StoreSelection and TestConnection: txtDomain to
        /// UserName, txtPassword to ProfileName (encrypted), txtFileLocation to Department,
        /// txtLogin to GroupNames, txtCompany to PhoneNumber, txtExchangeServer to EmailAddress,
        /// txtSipUrl to Manager, txtAddress to ServerPort and txtDescription to Location. A new
        /// field needs the same mapping in all five places.
        /// </summary>
        private TextBox txtSipUrl;
        /// <summary>
        /// Hidden by InitializeComponent and shown only while btnInitialise_Click runs a test.
        /// TestConnection sets its Value.
        /// </summary>
        private ProgressBar pbInitialization;
        private Button btnInitialise;
        private Button btnCreate;
        private Label label15;
        private TextBox txtDescription;
        private Label label16;
        private TextBox txtExchangeServer;
        private Label label17;
        private TextBox txtAddress;
        private Label label18;
        /// <summary>
        /// The two radio buttons store ServerName as text. InitializeComponent sets their Text from
        /// the same StringLookup.bu calls whose results are stored: 544020633 here and 544023558
        /// for rbLogon.
        /// </summary>
        private RadioButton rbNoLogon;
        private RadioButton rbLogon;
        private Label label19;
        private TextBox txtCompany;
        private Label label20;
        private Label label21;
        private TextBox txtLogin;
        private Label label22;
        private TextBox txtFileLocation;
        private Label label23;
        private TextBox txtPassword;
        private Label label24;
        private TextBox txtDomain;
        private TabPage tpDebug;
        /// <summary>
        /// Multiline, read-only log area on the Debug tab. btnInitialise_Click clears it before
        /// each test. It is internal, so other types in the same assembly can reach it.
        /// </summary>
        internal TextBox logBox;
        /// <summary>
        /// Stored in LoggingEnabled with no negation. Save writes it and StoreSelection does not.
        /// TestConnection copies it into the test settings.
        /// </summary>
        private CheckBox chkOCSDll;

        /// <summary>
        /// The four event accessors below combine or remove delegates with a compare-exchange retry
        /// loop. A handler added or removed from another thread is not lost when both update the
        /// field at once.
        /// </summary>
        public event LocalizedStringRequest OnTranslationRequest
        {
            add
            {
                LocalizedStringRequest expected;
                // Snapshot of the field. Each pass of the loop rebuilds from the latest value
                // seen, so the add never overwrites a change made at the same time by another
                // thread.
                LocalizedStringRequest current = this.m_TranslationRequest;
                do
                {
                    expected = current;
                    // A new combined delegate is built each time, so a raise that already read the
                    // old field still invokes the old list.
                    LocalizedStringRequest combined = (LocalizedStringRequest)Delegate.Combine(expected, value);
                    // CompareExchange writes combined only if the field still holds expected, and
                    // it returns the value it found. If another thread changed the field in
                    // between, that value differs from expected and the loop retries with it.
                    current = Interlocked.CompareExchange<LocalizedStringRequest>(ref this.m_TranslationRequest, combined, expected);
                }
                while ((object)current != (object)expected);
            }
            remove
            {
                LocalizedStringRequest expected;
                LocalizedStringRequest current = this.m_TranslationRequest;
                do
                {
                    expected = current;
                    // Delegate.Remove returns null when value was the only handler. The field then
                    // becomes null, and raise sites treat it as having no subscribers. Removing a
                    // handler that is not in the list leaves the list as it was.
                    LocalizedStringRequest remaining = (LocalizedStringRequest)Delegate.Remove(expected, value);
                    current = Interlocked.CompareExchange<LocalizedStringRequest>(ref this.m_TranslationRequest, remaining, expected);
                }
                while ((object)current != (object)expected);
            }
        }

        /// <summary>
        /// Same compare-exchange pattern as OnTranslationRequest. RaisePluginUpdated passes
        /// m_OCSPlugin to the handlers.
        /// </summary>
        public event PluginUpdateEvent PluginUpdated
        {
            add
            {
                PluginUpdateEvent expected;
                PluginUpdateEvent current = this.m_PluginUpdateEvent;
                do
                {
                    expected = current;
                    PluginUpdateEvent combined = (PluginUpdateEvent)Delegate.Combine(expected, value);
                    current = Interlocked.CompareExchange<PluginUpdateEvent>(ref this.m_PluginUpdateEvent, combined, expected);
                }
                while ((object)current != (object)expected);
            }
            remove
            {
                PluginUpdateEvent expected;
                PluginUpdateEvent current = this.m_PluginUpdateEvent;
                do
                {
                    expected = current;
                    PluginUpdateEvent remaining = (PluginUpdateEvent)Delegate.Remove(expected, value);
                    current = Interlocked.CompareExchange<PluginUpdateEvent>(ref this.m_PluginUpdateEvent, remaining, expected);
                }
                while ((object)current != (object)expected);
            }
        }

        /// <summary>
        /// Same compare-exchange pattern, over m_PluginConfigurationEvent.
        /// </summary>
        public event PluginChangedEvent OnConfigurationChanged
        {
            add
            {
                PluginChangedEvent expected;
                PluginChangedEvent current = this.m_PluginConfigurationEvent;
                do
                {
                    expected = current;
                    PluginChangedEvent combined = (PluginChangedEvent)Delegate.Combine(expected, value);
                    current = Interlocked.CompareExchange<PluginChangedEvent>(ref this.m_PluginConfigurationEvent, combined, expected);
                }
                while ((object)current != (object)expected);
            }
            remove
            {
                PluginChangedEvent expected;
                PluginChangedEvent current = this.m_PluginConfigurationEvent;
                do
                {
                    expected = current;
                    PluginChangedEvent remaining = (PluginChangedEvent)Delegate.Remove(expected, value);
                    current = Interlocked.CompareExchange<PluginChangedEvent>(ref this.m_PluginConfigurationEvent, remaining, expected);
                }
                while ((object)current != (object)expected);
            }
        }

        /// <summary>
        /// Same pattern. LoadConfiguration detaches chkDefault_CheckedChanged before it sets
        /// chkDefault, so loading a registered plugin does not raise this event. Later checks, by
        /// the user or by code, do raise it.
        /// </summary>
        public event PluginDefaultEvent PluginDefault
        {
            add
            {
                PluginDefaultEvent expected;
                PluginDefaultEvent current = this.m_PluginDefaultEvent;
                do
                {
                    expected = current;
                    PluginDefaultEvent combined = (PluginDefaultEvent)Delegate.Combine(expected, value);
                    current = Interlocked.CompareExchange<PluginDefaultEvent>(ref this.m_PluginDefaultEvent, combined, expected);
                }
                while ((object)current != (object)expected);
            }
            remove
            {
                PluginDefaultEvent expected;
                PluginDefaultEvent current = this.m_PluginDefaultEvent;
                do
                {
                    expected = current;
                    PluginDefaultEvent remaining = (PluginDefaultEvent)Delegate.Remove(expected, value);
                    current = Interlocked.CompareExchange<PluginDefaultEvent>(ref this.m_PluginDefaultEvent, remaining, expected);
                }
                while ((object)current != (object)expected);
            }
        }

        /// <summary>
        /// This getter has a side effect. It records the result with IsInitialized on the settings
        /// object and then returns that flag, so reading it overwrites any earlier value.
        /// </summary>
        public bool Changed
        {
            get
            {
                // The radio buttons are stored as one of two strings, not as a bool. The same
                // strings are compared here, written by StoreSelection and Save, and matched in
                // LoadConfiguration.
                string pEnum = string.Empty;
                // rbLogon decides. When neither radio is checked, the rbNoLogon value is used, so
                // an unselected pair compares like rbNoLogon.
                if (this.rbLogon.Checked)
                {
                    // TestConnection also writes these two values into its temporary settings, so
                    // the same two ids must be used in all five places.
                    pEnum = StringLookup.bu(544023558);
                }
                else
                {
                    pEnum = StringLookup.bu(544020633);
                }
                // With no stored password, the password box is compared directly with the empty
                // stored value. Typing any password then counts as a change.
                if (string.IsNullOrEmpty(this.m_plConfig.ProfileName()))
                {
                    // The checkbox is negated before it is compared with IsEnabled, because the
                    // stored flag is inverted.
                    if (
                        this.txtFileLocation.Text != this.m_plConfig.Department() || this.txtDescription.Text != this.m_plConfig.Location() ||
                        this.txtSipUrl.Text != this.m_plConfig.Manager() || this.txtAddress.Text != this.m_plConfig.ServerPort() ||
                        this.txtExchangeServer.Text != this.m_plConfig.EmailAddress() || this.txtPassword.Text != this.m_plConfig.ProfileName() ||
                        this.txtLogin.Text != this.m_plConfig.GroupNames() || this.txtDomain.Text != this.m_plConfig.UserName() ||
                        this.txtCompany.Text != this.m_plConfig.PhoneNumber() || pEnum != this.m_plConfig.ServerName() || this.chkDefault.Checked != this.m_plConfig.IsRegistered() ||
                        !this.chkPlugin.Checked != this.m_plConfig.IsEnabled() || this.chkOCSDll.Checked != this.m_plConfig.LoggingEnabled() ||
                        this.chkAutoLogOff.Checked != m_plConfig.AutoLogin()
                       )
                    {

                        // The flag is written even when false, so a true left from an earlier read
                        // is cleared before the device checks run.
                        this.m_plConfig.IsInitialized(true);
                    }
                    else
                    {
                        this.m_plConfig.IsInitialized(false);
                    }
                }
                else
                {
                    // The stored password is encrypted, so it is decrypted before the comparison.
                    // If decryption throws, storedPassword stays empty, and any non-empty password box
                    // reports a change.
                    string storedPassword = string.Empty;
                    try
                    {
                        // Here Decrypt goes through the settings object's TeleHandler, whereas
                        // LoadConfiguration uses the plugin's call controller. A null TeleHandler
                        // throws inside the try and leaves storedPassword empty.
                        storedPassword = this.m_plConfig.TeleHandler().Decrypt(this.m_plConfig.ProfileName(), string.Empty);
                    }
                    catch
                    {
                    }
                    // Example: every box and checkbox matches the stored values, so this block
                    // writes false. Then comboBox1 selects an Id while PrimaryDevice is null, the
                    // render check writes true, and Changed returns true.
                    if (
                        this.txtFileLocation.Text != this.m_plConfig.Department() || this.txtDescription.Text != this.m_plConfig.Location() ||
                        this.txtSipUrl.Text != this.m_plConfig.Manager() || this.txtAddress.Text != this.m_plConfig.ServerPort() ||
                        this.txtExchangeServer.Text != this.m_plConfig.EmailAddress() || this.txtPassword.Text != storedPassword ||
                        this.txtLogin.Text != this.m_plConfig.GroupNames() || this.txtDomain.Text != this.m_plConfig.UserName() ||
                        this.txtCompany.Text != this.m_plConfig.PhoneNumber() || pEnum != this.m_plConfig.ServerName() || this.chkDefault.Checked != this.m_plConfig.IsRegistered() ||
                        !this.chkPlugin.Checked != this.m_plConfig.IsEnabled() || this.chkOCSDll.Checked != this.m_plConfig.LoggingEnabled() ||
                        this.chkAutoLogOff.Checked != m_plConfig.AutoLogin()
                       )
                    {

                        this.m_plConfig.IsInitialized(true);
                    }
                    else
                    {
                        this.m_plConfig.IsInitialized(false);
                    }
                }
                // The device checks can only set the flag to true, never clear it. A selected
                // device with nothing stored always counts as a change. No selection is never a
                // change, even when a device is stored.
                if (this.comboBox2.SelectedItem != null)
                {
                    if (this.m_plConfig.SecondaryDevice() != null)
                    {
                        // Only the Id strings are compared, not the device objects.
                        if (this.comboBox2.SelectedItem.ToString() != this.m_plConfig.SecondaryDevice().Id)
                        {
                            this.m_plConfig.IsInitialized(true);
                        }
                    }
                    else
                    {
                        this.m_plConfig.IsInitialized(true);
                    }
                }
                if (this.comboBox1.SelectedItem != null)
                {
                    if (this.m_plConfig.PrimaryDevice() != null)
                    {
                        if (this.comboBox1.SelectedItem.ToString() != this.m_plConfig.PrimaryDevice().Id)
                        {
                            this.m_plConfig.IsInitialized(true);
                        }
                    }
                    else
                    {
                        this.m_plConfig.IsInitialized(true);
                    }
                }
                // The result is read back from the settings object. Code that reads IsInitialized
                // after this getter sees the same value until Save clears it.
                return this.m_plConfig.IsInitialized();
            }
        }

        /// <summary>
        /// Reads and writes the stored registration flag directly. chkDefault is not touched;
        /// LoadConfiguration and the save paths sync the two.
        /// </summary>
        public bool DefaultPlugin
        {
            get
            {
                return this.m_plConfig.IsRegistered();
            }
            set
            {
                this.m_plConfig.IsRegistered(value);
            }
        }

        /// <summary>
        /// Exposes the control itself. Setting its Checked from outside runs
        /// chkDefault_CheckedChanged whenever the value changes.
        /// </summary>
        public CheckBox DefaultPluginCheckbox
        {
            get
            {
                return this.chkDefault;
            }
        }

        /// <summary>
        /// Reads the checkbox, not the stored IsRegistered that DefaultPlugin returns.
        /// </summary>
        public bool IsDefault
        {
            get
            {
                return this.chkDefault.Checked;
            }
        }

        /// <summary>
        /// Returns the checkbox state, which is the opposite of the stored IsEnabled value.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return this.chkPlugin.Checked;
            }
        }

        /// <summary>
        /// A disabled plugin is always valid, so its empty fields never block the host from saving.
        /// ValidateInput shows a message box when it fails.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (this.chkPlugin.Checked)
                {
                    return this.ValidateInput();
                }
                return true;
            }
        }

        /// <summary>
        /// Setting Checked on this control from outside runs chkPlugin_CheckedChanged, including
        /// its registration prompt when the box becomes checked.
        /// </summary>
        public CheckBox PluginEnabledCheckbox
        {
            get
            {
                return this.chkPlugin;
            }
        }

        /// <summary>
        /// Reads and writes the checkbox, not the stored flag.
        /// </summary>
        public bool PluginEnabled
        {
            get
            {
                return this.chkPlugin.Checked;
            }
            set
            {
                // A change of value runs chkPlugin_CheckedChanged. Setting true on an unchecked
                // box shows the registration prompt, and setting false also clears chkDefault.
                this.chkPlugin.Checked = value;
            }
        }

        /// <summary>
        /// Both sides are in stored form: the checkbox is negated to match the inverted IsEnabled.
        /// The setter ignores its value, because this state is always derived.
        /// </summary>
        public bool PluginEnabledChanged
        {
            get
            {
                bool storedEnabled = !this.chkPlugin.Checked;
                if (storedEnabled != this.m_plConfig.IsEnabled())
                {
                    return true;
                }
                return false;
            }
            set
            {
            }
        }

        /// <summary>
        /// The result does not depend on the settings or the form.
        /// </summary>
        public string PluginName
        {
            get
            {
                return StringLookup.bu(544023397);
            }
        }

        /// <summary>
        /// RegistryRoot names the subkey under the current user that StoreSelection opens for
        /// writing.
        /// </summary>
        public string RegistryRoot
        {
            get
            {
                // The setup constructor also sets Realm, from its regRoot argument.
                return this.m_plConfig.Realm();
            }
            set
            {
                this.m_plConfig.Realm(value);
            }
        }

        /// <summary>
        /// Builds only the controls. m_OCSPlugin and m_plConfig stay null, and nothing is loaded.
        /// </summary>
        public ucOCSConfigGUI()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Setup-time constructor with no plugin instance. LoadConfiguration runs first because,
        /// with no plugin, it replaces m_plConfig with fresh settings. The three assignments must
        /// follow it, or they would land on the object that gets discarded.
        /// </summary>
        public ucOCSConfigGUI(string inDllLocation, string inTypeName, string regRoot) : this()
        {
            this.LoadConfiguration();
            this.m_plConfig.ServiceUrl(inDllLocation);
            this.m_plConfig.Endpoint(inTypeName);
            this.m_plConfig.Realm(regRoot);
        }

        /// <summary>
        /// The cast throws InvalidCastException for any ILinePlugin that is not an OCSWrapper.
        /// m_plConfig must be set before LoadConfiguration, which reads every field from it.
        /// </summary>
        public ucOCSConfigGUI(ILinePlugin p_ilPlugin) : this()
        {
            this.m_OCSPlugin = (OCSWrapper)p_ilPlugin;
            this.m_plConfig = this.m_OCSPlugin.GetPresence();
            this.LoadConfiguration();
        }

        /// <summary>
        /// Copies stored settings into the controls and fills the device lists. Without a plugin
        /// there is nothing to read, so fresh settings are created and both device lists are
        /// disabled. ConfigPanel is set in both cases.
        /// </summary>
        private void LoadConfiguration()
        {
            // The ternary avoids calling into a null plugin, so on the setup path no debug line is
            // written.
            if ((this.m_OCSPlugin == null ? false : this.m_OCSPlugin.GetCallController().IsDebugActive()))
            {
                this.m_OCSPlugin.GetSessions().LogDebug(StringLookup.bu(544066762));
            }
            try
            {
                if (this.m_OCSPlugin != null)
                {
                    if (this.m_OCSPlugin.GetCallController().IsDebugActive())
                    {
                        this.m_OCSPlugin.GetSessions().LogDebug(StringLookup.bu(544066728));
                    }
                    // Shows a fixed prefix followed by the plugin's CurrentState.
                    this.lblRequires.Text = StringLookup.bu(544066715) + this.m_OCSPlugin.CurrentState;
                    // Setting chkOCSDll runs chkOCSDll_CheckedChanged, which InitializeComponent
                    // attached. A stored true therefore disables the domain, password and file
                    // location boxes at load. A stored false changes nothing, because the box
                    // starts unchecked.
                    this.chkOCSDll.Checked = this.m_plConfig.LoggingEnabled();
                    this.txtFileLocation.Text = this.m_plConfig.Department();
                    this.txtDescription.Text = this.m_plConfig.Location();
                    this.txtSipUrl.Text = this.m_plConfig.Manager();
                    this.txtAddress.Text = this.m_plConfig.ServerPort();
                    this.txtExchangeServer.Text = this.m_plConfig.EmailAddress();
                    // The stored password is kept encrypted. If decryption fails, the box is left
                    // empty rather than showing the stored cipher text.
                    if (!string.IsNullOrEmpty(this.m_plConfig.ProfileName()))
                    {
                        try
                        {
                            this.txtPassword.Text = this.m_OCSPlugin.GetCallController().Decrypt(this.m_plConfig.ProfileName(), string.Empty);
                        }
                        catch (Exception exception)
                        {
                            this.txtPassword.Text = string.Empty;
                            if (this.m_OCSPlugin.GetCallController().IsDebugActive())
                            {
                                this.m_OCSPlugin.GetSessions().LogDebug(StringLookup.bu(544066666) + exception.Message);
                            }
                        }
                    }
                    else
                    {
                        // ProfileName is null or empty in this branch, so the box gets that value.
                        // A null assigned to Text reads back as an empty string.
                        this.txtPassword.Text = this.m_plConfig.ProfileName();
                    }
                    this.txtLogin.Text = this.m_plConfig.GroupNames();
                    this.txtDomain.Text = this.m_plConfig.UserName();
                    this.txtCompany.Text = this.m_plConfig.PhoneNumber();
                    // Any ServerName other than the logon value, including null or empty, selects
                    // rbNoLogon. After a load, one radio button is therefore always checked.
                    if (this.m_plConfig.ServerName() == StringLookup.bu(544023558))
                    {
                        this.rbLogon.Checked = true;
                    }
                    else
                    {
                        this.rbNoLogon.Checked = true;
                    }
                    // Both handlers stay detached while the two boxes are set. This keeps loading
                    // from showing the registration prompt, raising PluginDefault or letting one
                    // box rewrite the other.
                    this.chkDefault.CheckedChanged -= new EventHandler(this.chkDefault_CheckedChanged);
                    this.chkPlugin.CheckedChanged -= new EventHandler(this.chkPlugin_CheckedChanged);
                    this.chkDefault.Checked = this.m_plConfig.IsRegistered();
                    // Inverted on load to match the negation in Save and StoreSelection.
                    this.chkPlugin.Checked = !this.m_plConfig.IsEnabled();
                    // Does by hand what the detached chkDefault_CheckedChanged would do: a default
                    // plugin's enable box is locked.
                    this.chkPlugin.Enabled = !this.chkDefault.Checked;
                    this.chkDefault.CheckedChanged += new EventHandler(this.chkDefault_CheckedChanged);
                    this.chkPlugin.CheckedChanged += new EventHandler(this.chkPlugin_CheckedChanged);
                    // chkAutoLogOff has no handler, so setting it after the reattach has no side
                    // effects.
                    this.chkAutoLogOff.Checked = this.m_plConfig.AutoLogin();
                    // Device lists are filled only when the session manager and its device manager
                    // both exist. Otherwise the combo boxes stay empty and enabled.
                    if (!(this.m_OCSPlugin.GetSessions() == null || this.m_OCSPlugin.GetSessions().GetMediaDeviceManager() == null))
                    {
                        // Items are device Id strings, not device objects. Save later maps the
                        // selected Id back to a device by searching the same capture or render
                        // list.
                        foreach (IUccMediaDevice device in this.m_OCSPlugin.GetSessions().GetMediaDeviceManager().GetDevices(UCC_MEDIA_TYPES.UCCMT_AUDIO, UCC_MEDIA_DIRECTIONS.UCCMD_CAPTURE))
                        {
                            this.comboBox2.Items.Add(device.Id);
                        }
                        foreach (IUccMediaDevice renderDevice in this.m_OCSPlugin.GetSessions().GetMediaDeviceManager().GetDevices(UCC_MEDIA_TYPES.UCCMT_AUDIO, UCC_MEDIA_DIRECTIONS.UCCMD_RENDER))
                        {
                            this.comboBox1.Items.Add(renderDevice.Id);
                        }
                        // With no stored device, the loop stops at once and nothing is selected. A
                        // stored Id that no longer matches any present device also leaves the list
                        // unselected.
                        foreach (object captureId in this.comboBox2.Items)
                        {
                            if (this.m_plConfig.SecondaryDevice() == null)
                            {
                                break;
                            }
                            if (captureId.ToString() == this.m_plConfig.SecondaryDevice().Id)
                            {
                                this.comboBox2.SelectedItem = captureId;
                                break;
                            }
                        }
                        foreach (object renderId in this.comboBox1.Items)
                        {
                            if (this.m_plConfig.PrimaryDevice() == null)
                            {
                                break;
                            }
                            if (renderId.ToString() == this.m_plConfig.PrimaryDevice().Id)
                            {
                                this.comboBox1.SelectedItem = renderId;
                                break;
                            }
                        }
                    }
                    // Passes the controls of grpOverview to TranslateControls for
                    // ManagedConnection's current Language. This runs only on the plugin path, so
                    // the setup path keeps the texts InitializeComponent set.
                    ManagedConnection.Instance.GetTranslator(ManagedConnection.Instance.Language).TranslateControls(this.Container, this.grpOverview.Controls);
                }
                else
                {
                    // Fresh settings for the setup constructor, which then fills ServiceUrl,
                    // Endpoint and Realm on this object.
                    this.m_plConfig = new OcsSessionSettings();
                    this.comboBox2.Enabled = false;
                    this.comboBox1.Enabled = false;
                }
                // Gives the settings object a reference back to this panel, on both the plugin and
                // no-plugin paths.
                this.m_plConfig.ConfigPanel(this);
            }
            catch (Exception exception)
            {
                if (this.m_OCSPlugin.GetCallController().IsDebugActive())
                {
                    this.m_OCSPlugin.GetSessions().LogDebug(StringLookup.bu(544066599) + exception.Message + StringLookup.bu(544033816) + exception.StackTrace);
                }
            }
        }

        /// <summary>
        /// Raised only when someone has subscribed. The plugin instance, not the panel, is passed
        /// to handlers, and it is null when the panel was built without one.
        /// </summary>
        internal void RaisePluginUpdated()
        {
            if (this.m_PluginUpdateEvent != null)
            {
                this.m_PluginUpdateEvent(this.m_OCSPlugin);
            }
        }

        /// <summary>
        /// Writes the form straight into the registry under RegistryRoot. It is used when no live
        /// plugin session exists.
        /// </summary>
        public void StoreSelection(string regRoot)
        {
            try
            {
                // A wrapper is needed for its call controller, which encrypts the password below.
                // An existing wrapper only gets a TeleHandler if it lacks one.
                if (this.m_plConfig.Wrapper() != null)
                {
                    if (this.m_plConfig.TeleHandler() == null)
                    {
                        this.m_plConfig.TeleHandler(OCSWrapper.TeleHandler);
                    }
                }
                else
                {
                    // A new wrapper is built with the static TeleHandler and the result of a
                    // StringLookup.bu call. Its call controller encrypts the password below.
                    this.m_plConfig.Wrapper(new OCSWrapper(OCSWrapper.TeleHandler, StringLookup.bu(544066576)));
                }
                string pEnum = string.Empty;
                if (this.rbLogon.Checked)
                {
                    pEnum = StringLookup.bu(544023558);
                }
                else
                {
                    pEnum = StringLookup.bu(544020633);
                }
                this.m_plConfig.Department(this.txtFileLocation.Text);
                this.m_plConfig.Location(this.txtDescription.Text);
                this.m_plConfig.Manager(this.txtSipUrl.Text);
                this.m_plConfig.ServerPort(this.txtAddress.Text);
                this.m_plConfig.EmailAddress(this.txtExchangeServer.Text);
                // Only the encrypted password is kept in the settings and written to the registry,
                // never the plain text.
                this.m_plConfig.ProfileName(this.m_plConfig.Wrapper().GetCallController().Encrypt(this.txtPassword.Text, string.Empty));
                this.m_plConfig.GroupNames(this.txtLogin.Text);
                this.m_plConfig.UserName(this.txtDomain.Text);
                this.m_plConfig.PhoneNumber(this.txtCompany.Text);
                this.m_plConfig.ServerName(pEnum);
                this.m_plConfig.IsRegistered(this.chkDefault.Checked);
                // Inverted: a checked box stores false.
                this.m_plConfig.IsEnabled(!this.chkPlugin.Checked);
                this.m_plConfig.AutoLogin(this.chkAutoLogOff.Checked);
                // OpenSubKey returns null when the subkey does not exist. The first SetValue then
                // throws, and the catch below reports it.
                RegistryKey key = Registry.CurrentUser.OpenSubKey(this.m_plConfig.Realm(), true);
                // The settings object is updated first, so the registry and m_plConfig hold the
                // same values, with ProfileName already encrypted.
                key.SetValue(StringLookup.bu(544021254), this.m_plConfig.UserName());
                key.SetValue(StringLookup.bu(544020704), this.m_plConfig.ProfileName());
                key.SetValue(StringLookup.bu(544020674), this.m_plConfig.Department());
                key.SetValue(StringLookup.bu(544020640), this.m_plConfig.GroupNames());
                // pEnum is written directly. It equals what ServerName now holds.
                key.SetValue(StringLookup.bu(544020613), pEnum);
                key.SetValue(StringLookup.bu(544020593), this.m_plConfig.PhoneNumber());
                key.SetValue(StringLookup.bu(544020565), this.m_plConfig.EmailAddress());
                key.SetValue(StringLookup.bu(544020966), this.m_plConfig.ServerPort());
                key.SetValue(StringLookup.bu(544020936), this.m_plConfig.Location());
                key.SetValue(StringLookup.bu(544020482), this.m_plConfig.Manager());
                // AutoLogin is a bool. SetValue stores it through its string form, so the value
                // reads back as text, not as a DWORD.
                key.SetValue(StringLookup.bu(544020915), this.m_plConfig.AutoLogin());
                // These two values are always reset to empty on every store.
                key.SetValue(StringLookup.bu(544020774), string.Empty);
                key.SetValue(StringLookup.bu(544020861), string.Empty);
                key.Close();
            }
            catch (Exception exception)
            {
                // Reporting is wrapped in its own try, so a failure while logging or showing the
                // message box never escapes from this method.
                try
                {
                    // The null check lets reporting go on along the setup path, where there is no
                    // plugin. The message box is still shown there.
                    if (this.m_OCSPlugin != null && this.m_OCSPlugin.GetCallController().IsDebugActive())
                    {
                        this.m_OCSPlugin.GetSessions().LogDebug(StringLookup.bu(544066588) + exception.Message);
                    }
                    // The box shows the message and the stack trace, joined by a fixed separator,
                    // and is titled with the exception source.
                    MessageBox.Show(exception.Message + StringLookup.bu(544017747) + exception.StackTrace, exception.Source, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Four fields joined by the same separator. Bools use bool.ToString. Example: with
        /// IsEnabled true and IsRegistered false, the string is ServiceUrl, sep, Endpoint, sep,
        /// True, sep, False. IsEnabled is in stored, inverted form, not the checkbox state.
        /// </summary>
        public String GetConfigString() {
            var config = m_plConfig.ServiceUrl() + StringLookup.bu(544033387) + m_plConfig.Endpoint() + StringLookup.bu(544033387);
            var isEnabled = m_plConfig.IsEnabled();
            config += isEnabled.ToString() + StringLookup.bu(544033387);
            var isRegistered = m_plConfig.IsRegistered();
            config += isRegistered.ToString();
            return config;
        }

        public void SetMaintainanceMode()
        {
            //empty on purpose
        }
        /// <summary>
        /// Unchecking chkDefault first runs its handler, which enables chkPlugin again. chkPlugin
        /// is then unchecked while it is enabled.
        /// </summary>
        public void SetUnregistered()
        {
            chkDefault.Checked = false;
            // chkDefault is already false when this runs. chkPlugin_CheckedChanged therefore has
            // nothing to clear, and because the box is being unchecked it shows no prompt.
            chkPlugin.Checked = false;
        }
        /// <summary>
        /// Same rule as IsValid: with the plugin unchecked, nothing is validated and the result is
        /// true.
        /// </summary>
        public bool Validate()
        {
            if (this.chkPlugin.Checked)
            {
                return this.ValidateInput();
            }
            return true;
        }

        /// <summary>
        /// Returns the panel itself for the host to place.
        /// </summary>
        public UserControl UserCtrl()
        {
            return this;
        }

        /// <summary>
        /// Unchecking the plugin also clears the default flag, because a default plugin must stay
        /// checked (see chkDefault_CheckedChanged).
        /// </summary>
        private void chkPlugin_CheckedChanged(object sender, EventArgs e)
        {
            // Setting chkDefault to false here re-enters chkDefault_CheckedChanged, which enables
            // chkPlugin again and raises no event.
            if (!((CheckBox)sender).Checked && this.chkDefault.Checked)
            {
                this.chkDefault.Checked = false;
            }
            // Checking the box offers to register the plugin on this workstation. Answering No
            // leaves the box checked without registering.
            if (this.chkPlugin.Checked)
            {
                try
                {
                    // Only Yes continues. The prompt follows any change to checked, whether made
                    // by the user, by PluginEnabled or by chkDefault_CheckedChanged.
                    if (IAMessageBox.Show(StringLookup.bu(544067032), StringLookup.bu(544066876), MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        // A fixed file path. When the file is missing, a message is shown and
                        // nothing is written or started.
                        string filePath = StringLookup.bu(544066841);
                        if (!File.Exists(filePath))
                        {
                            IAMessageBox.Show(StringLookup.bu(544066290), StringLookup.bu(544066256));
                        }
                        else
                        {
                            // The object initializer clears the read-only attribute on disk right
                            // away, so WriteAllText below can overwrite the file.
                            FileInfo fileInfo = new FileInfo(filePath)
                            {
                                IsReadOnly = false
                            };
                            string fileText = File.ReadAllText(filePath);
                            // The placeholder in the file is replaced with the current working
                            // directory, with its separators rewritten and one more separator
                            // added at the end. The result depends on the directory the host
                            // process was started from.
                            string currentDirectory = Directory.GetCurrentDirectory();
                            currentDirectory = currentDirectory.Replace(StringLookup.bu(544066215), StringLookup.bu(544066223));
                            currentDirectory = currentDirectory + StringLookup.bu(544066223);
                            fileText = fileText.Replace(StringLookup.bu(544066228), currentDirectory);
                            File.WriteAllText(filePath, fileText);
                            string fileName = StringLookup.bu(544066187);
                            // The argument string is a fixed prefix followed directly by filePath.
                            string arguments = StringLookup.bu(544066201) + filePath;
                            // WaitForExit blocks the UI thread until the started process ends, and
                            // the confirmation is shown only afterwards.
                            Process.Start(fileName, arguments).WaitForExit();
                            IAMessageBox.Show(StringLookup.bu(544066148), StringLookup.bu(544066111));
                        }
                    }
                }
                catch (Exception exception)
                {
                    // A failure while reading, writing or starting the process ends here with two
                    // message boxes, the first showing the exception text. The checkbox stays
                    // checked.
                    IAMessageBox.Show(StringLookup.bu(544066072) + exception.Message);
                    IAMessageBox.Show(StringLookup.bu(544066501));
                }
            }
        }

        /// <summary>
        /// The default event is raised only when the box is checked, and before chkPlugin is forced
        /// on.
        /// </summary>
        private void chkDefault_CheckedChanged(object sender, EventArgs e)
        {
            // Handlers receive m_OCSPlugin, which is null on the setup path.
            if (((CheckBox)sender).Checked && this.m_PluginDefaultEvent != null)
            {
                this.m_PluginDefaultEvent(this.m_OCSPlugin);
            }
            if (this.chkDefault.Checked)
            {
                // If chkPlugin was unchecked, this runs chkPlugin_CheckedChanged, which shows the
                // registration prompt.
                this.chkPlugin.Checked = true;
            }
            // While default is set, chkPlugin is checked and locked, so the default plugin cannot
            // be disabled from this panel.
            this.chkPlugin.Enabled = !this.chkDefault.Checked;
        }

        /// <summary>
        /// Normalises the entered number after validation. A fixed set of separator characters is
        /// removed, including the literal en dash.
        /// </summary>
        private void txtAddress_Validated(object sender, EventArgs e)
        {
            // Validated runs after the box loses focus and validation succeeds, so the normalised
            // text replaces what was typed. Each Replace removes every occurrence of its string,
            // not just the first.
            string number = ((TextBox)sender).Text;
            number = number.Replace(StringLookup.bu(544066481), string.Empty);
            number = number.Replace(StringLookup.bu(544015063), string.Empty);
            number = number.Replace(StringLookup.bu(544066495), string.Empty);
            number = number.Replace("\u2013", string.Empty);
            number = number.Replace(StringLookup.bu(544024017), string.Empty);
            number = number.Replace(StringLookup.bu(544016727), string.Empty);
            number = number.Replace(StringLookup.bu(544016735), string.Empty);
            number = number.Replace(StringLookup.bu(544020995), string.Empty);
            number = number.Replace(StringLookup.bu(544066439), string.Empty);
            number = number.Replace(StringLookup.bu(544017747), string.Empty);
            // If the number does not already start with the first prefix but starts with the
            // second, every leading zero is trimmed, not just one, and the first prefix is put in
            // front.
            if (!number.StartsWith(StringLookup.bu(544066447)))
            {
                // A number that already starts with the first prefix, or with neither prefix,
                // keeps its text once the separators are removed.
                if (number.StartsWith(StringLookup.bu(544066455)))
                {
                    number = StringLookup.bu(544066447) + number.TrimStart(new char[] { '0' });
                }
            }
            ((TextBox)sender).Text = number;
        }

        /// <summary>
        /// Fills the fields from the lookups and the Windows user name. The password box gets a
        /// fixed value, and the description, address and logon choice are left as they were.
        /// </summary>
        private void btnCreate_Click(object sender, EventArgs e)
        {
            // Each lookup result replaces the box text, whether or not it is empty.
            this.txtFileLocation.Text = this.m_plConfig.LookupDepartment();
            this.txtSipUrl.Text = this.m_plConfig.LookupManager();
            this.txtExchangeServer.Text = this.m_plConfig.LookupEmailAddress();
            // Replaces any typed password with a fixed value.
            this.txtPassword.Text = StringLookup.bu(544066460);
            this.txtLogin.Text = this.m_plConfig.LookupGroupNames();
            // Environment.UserName is the name of the user running the process.
            this.txtDomain.Text = Environment.UserName;
            this.txtCompany.Text = this.m_plConfig.LookupPhoneNumber();
        }

        /// <summary>
        /// The button is disabled at the start so a second click cannot begin another test. A
        /// validation failure turns it back on without testing.
        /// </summary>
        private void btnInitialise_Click(object sender, EventArgs e)
        {
            try
            {
                ((Button)sender).Enabled = false;
                // ValidateInput shows its own message when it fails.
                if (!this.ValidateInput())
                {
                    ((Button)sender).Enabled = true;
                }
                else
                {
                    ((Button)sender).Text = StringLookup.bu(544066421);
                    // btnCreate is locked as well, so the boxes cannot be refilled during the
                    // test.
                    this.btnCreate.Enabled = false;
                    // All inputs are locked during the test. TestConnection runs synchronously on
                    // the UI thread, so the form does not repaint until it returns.
                    Cursor.Current = Cursors.WaitCursor;
                    this.txtDomain.Enabled = false;
                    this.txtFileLocation.Enabled = false;
                    this.txtPassword.Enabled = false;
                    this.txtLogin.Enabled = false;
                    this.txtCompany.Enabled = false;
                    this.txtExchangeServer.Enabled = false;
                    this.txtSipUrl.Enabled = false;
                    this.txtDescription.Enabled = false;
                    this.txtAddress.Enabled = false;
                    this.rbLogon.Enabled = false;
                    this.rbNoLogon.Enabled = false;
                    this.chkAutoLogOff.Enabled = false;
                    this.comboBox2.Enabled = false;
                    this.comboBox1.Enabled = false;
                    this.pbInitialization.Visible = true;
                    // The log box is emptied before each test.
                    this.logBox.Clear();
                    // The bool result is not used here. With silent set to false, TestConnection
                    // shows its own result message.
                    this.TestConnection(false);
                    this.pbInitialization.Visible = false;
                    this.txtDomain.Enabled = true;
                    this.txtFileLocation.Enabled = true;
                    this.txtPassword.Enabled = true;
                    this.txtLogin.Enabled = true;
                    this.txtCompany.Enabled = true;
                    this.txtExchangeServer.Enabled = true;
                    this.txtSipUrl.Enabled = true;
                    this.txtDescription.Enabled = true;
                    this.txtAddress.Enabled = true;
                    this.rbLogon.Enabled = true;
                    this.rbNoLogon.Enabled = true;
                    this.chkAutoLogOff.Enabled = true;
                    // The device lists are re-enabled only with a plugin, which keeps the disabled
                    // state LoadConfiguration set without one.
                    if (this.m_OCSPlugin != null)
                    {
                        this.comboBox2.Enabled = true;
                        this.comboBox1.Enabled = true;
                    }
                    Cursor.Current = Cursors.Default;
                    // Restores the button text InitializeComponent gave it, from the same
                    // StringLookup.bu id.
                    this.btnInitialise.Text = StringLookup.bu(544066378);
                    this.btnCreate.Enabled = true;
                    ((Button)sender).Enabled = true;
                }
            }
            catch (Exception exception)
            {
                if (this.m_OCSPlugin.GetCallController().IsDebugActive())
                {
                    this.m_OCSPlugin.GetSessions().LogDebug(StringLookup.bu(544066588) + exception.Message);
                }
            }
        }

        /// <summary>
        /// Tests the connection with a throwaway wrapper built only from the current form values;
        /// m_plConfig is never read or changed. When silent is true, no result message box is shown.
        /// The method returns false if an exception occurs before the result is known.
        /// </summary>
        private bool TestConnection(bool silent)
        {
            OCSWrapper ocsPlugin = null;
            bool connected = false;
            try
            {
                this.pbInitialization.Value = 0;
                this.label13.Text = StringLookup.bu(544066385);
                this.WriteLog(StringLookup.bu(544066344), null);
                // A new wrapper with a null first argument and its own fresh settings. The form
                // values are copied into it below; none are taken from m_plConfig.
                ocsPlugin = new OCSWrapper(null, StringLookup.bu(544066304));
                // SetPresence must come first, because every GetPresence call below configures
                // this new settings object.
                ocsPlugin.SetPresence(new OcsSessionSettings(ocsPlugin));
                // The existing call controller is reused when there is one, so the password is
                // encrypted the same way the live plugin would decrypt it.
                if (this.m_OCSPlugin != null)
                {
                    if (this.m_OCSPlugin.GetCallController() != null)
                    {
                        ocsPlugin.SetCallController(this.m_OCSPlugin.GetCallController());
                        // Only this branch also sets TeleHandler on the test settings.
                        ocsPlugin.GetPresence().TeleHandler(this.m_OCSPlugin.GetCallController());
                    }
                    else
                    {
                        ocsPlugin.SetCallController(OCSWrapper.TeleHandler);
                    }
                }
                else
                {
                    ocsPlugin.SetCallController(OCSWrapper.TeleHandler);
                }
                // The test settings point back to this panel, as m_plConfig does after
                // LoadConfiguration.
                ocsPlugin.GetPresence().ConfigPanel(this);
                // Translation goes through the live wrapper when one exists, otherwise through the
                // test wrapper itself.
                if (this.m_plConfig.Wrapper() != null)
                {
                    // Only Wrapper is read from m_plConfig here, and only to pick the translation
                    // source.
                    ocsPlugin.OnTranslationRequest += new LocalizedStringRequest(this.m_plConfig.Wrapper().LocalizeString);
                }
                else
                {
                    ocsPlugin.OnTranslationRequest += new LocalizedStringRequest(ocsPlugin.LocalizeString);
                }
                this.pbInitialization.Value = 2;
                ocsPlugin.GetPresence().LoggingEnabled(this.chkOCSDll.Checked);
                ocsPlugin.GetPresence().UserName(this.txtDomain.Text);
                // Encrypted with the test wrapper's call controller, the same way Save and
                // StoreSelection store ProfileName.
                ocsPlugin.GetPresence().ProfileName(ocsPlugin.GetCallController().Encrypt(this.txtPassword.Text, string.Empty));
                ocsPlugin.GetPresence().Department(this.txtFileLocation.Text);
                ocsPlugin.GetPresence().GroupNames(this.txtLogin.Text);
                // The branches are in the opposite order from Changed, Save and StoreSelection.
                // rbNoLogon is tested here, so with neither radio checked the logon value is used.
                // ValidateInput runs first in btnInitialise_Click and rejects that case.
                if (this.rbNoLogon.Checked)
                {
                    ocsPlugin.GetPresence().ServerName(StringLookup.bu(544020633));
                }
                else
                {
                    ocsPlugin.GetPresence().ServerName(StringLookup.bu(544023558));
                }
                ocsPlugin.GetPresence().EmailAddress(this.txtExchangeServer.Text);
                ocsPlugin.GetPresence().ServerPort(this.txtAddress.Text);
                ocsPlugin.GetPresence().Location(this.txtDescription.Text);
                ocsPlugin.GetPresence().Manager(this.txtSipUrl.Text);
                ocsPlugin.GetPresence().PhoneNumber(this.txtCompany.Text);
                ocsPlugin.GetPresence().AutoLogin(this.chkAutoLogOff.Checked);
                // The test settings are stored with IsEnabled false, which in the inverted scheme
                // matches a checked plugin box.
                ocsPlugin.GetPresence().IsEnabled(false);
                // Progress steps are fixed: 0, 2, 4, 50, 95 and 100. The jump to 50 comes just
                // before Initialize, which takes most of the time.
                this.pbInitialization.Value = 4;
                this.label13.Text = StringLookup.bu(544066385);
                this.label13.Text = StringLookup.bu(544066319);
                this.pbInitialization.Value = 50;
                // Sessions are attached only now, just before Initialize. The teardown below reads
                // them back.
                ocsPlugin.SetSessions(new OcsManager(ocsPlugin));
                // Initialize gets a one-element object array. Its bool result picks the message
                // shown.
                bool initialized = ocsPlugin.Initialize(new object[] { StringLookup.bu(544065788) });
                // This log line is written whether or not the test is silent.
                this.WriteLog(StringLookup.bu(544065745) + initialized.ToString(), null);
                this.pbInitialization.Value = 95;
                if (!initialized)
                {
                    // With silent true, the status label, the message box and the result log line
                    // are all skipped. Only the returned bool reports the outcome.
                    if (!silent)
                    {
                        this.label13.Text = StringLookup.bu(544065696);
                        MessageBox.Show(StringLookup.bu(544065721), StringLookup.bu(544065621), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        this.WriteLog(StringLookup.bu(544065696), null);
                    }
                    connected = false;
                }
                else
                {
                    if (!silent)
                    {
                        this.label13.Text = StringLookup.bu(544065580);
                        MessageBox.Show(StringLookup.bu(544065550), StringLookup.bu(544066021), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        this.WriteLog(StringLookup.bu(544065986), null);
                    }
                    connected = true;
                }
                // Teardown runs after a success or a failure. Errors here are shown and logged but
                // do not change the result already in connected.
                try
                {
                    this.WriteLog(StringLookup.bu(544066009), null);
                    this.label13.Text = StringLookup.bu(544065923);
                    // ResetEndpoints runs only when the session manager reports that it is
                    // enabled.
                    if (ocsPlugin.GetSessions().IsEnabled())
                    {
                        ocsPlugin.GetSessions().ResetEndpoints();
                    }
                }
                catch (Exception exception)
                {
                    this.label13.Text = StringLookup.bu(544065898);
                    MessageBox.Show(exception.Message + StringLookup.bu(544017747) + exception.StackTrace, exception.Source, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    this.WriteLog(exception.Message + StringLookup.bu(544017747) + exception.StackTrace, exception);
                }
                // Releases the session and settings references so the test wrapper does not keep
                // its objects alive.
                ocsPlugin.SetSessions(null);
                ocsPlugin.SetPresence(null);
                ocsPlugin = null;
                this.pbInitialization.Value = 100;
            }
            catch (Exception exception)
            {
                // Any exception before the result is known lands here. This message box is shown
                // even when silent is true.
                MessageBox.Show(exception.Message + StringLookup.bu(544017747) + exception.StackTrace, exception.Source, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                this.WriteLog(exception.Message + StringLookup.bu(544017747) + exception.StackTrace, exception);
            }
            // The status label is set on every exit path, including after an exception.
            this.label13.Text = StringLookup.bu(544065862);
            return connected;
        }

        /// <summary>
        /// Required fields: login, SIP URL, address, description, company, and one logon option.
        /// Domain, password and file location are required only while chkOCSDll is unchecked,
        /// matching the fields that chkOCSDll_CheckedChanged disables. The exchange server is
        /// always optional.
        /// </summary>
        private bool ValidateInput()
        {
            // Starts false, so an empty txtLogin skips every other check and fails.
            bool valid = false;
            if (!string.IsNullOrEmpty(txtLogin.Text))
            {
                // If any one of these four is empty, valid stays false.
                if (!(string.IsNullOrEmpty(txtSipUrl.Text) || string.IsNullOrEmpty(txtAddress.Text) || string.IsNullOrEmpty(txtDescription.Text) || string.IsNullOrEmpty(txtCompany.Text)))
                {
                    // Set to true here, then overwritten by the logon check, so at this step the
                    // radio pair alone decides.
                    valid = true;
                    if (this.rbNoLogon.Checked || this.rbLogon.Checked)
                    {
                        valid = true;
                    }
                    else
                    {
                        valid = false;
                    }
                    // Example: login, SIP URL, address, description and company are filled,
                    // rbLogon is checked and chkOCSDll is checked. This block is skipped, and
                    // valid stays true even with domain, password and file location empty.
                    if (valid && !this.chkOCSDll.Checked)
                    {
                        if (!(string.IsNullOrEmpty(txtDomain.Text) || string.IsNullOrEmpty(txtPassword.Text) || string.IsNullOrEmpty(txtFileLocation.Text)))
                        {
                            valid = true;
                        }
                        else
                        {
                            valid = false;
                        }
                    }
                }
            }
            // One message covers every missing field, so it does not say which field failed.
            if (!valid)
            {
                // Shown on every failure, including calls through IsValid, Validate and
                // btnInitialise_Click.
                MessageBox.Show(StringLookup.bu(544065824), StringLookup.bu(544069364), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            return valid;
        }

        /// <summary>
        /// When the exception message contains the marker, the part after the first separator is
        /// translated and added to the log line. This uses m_TranslationRequest, so it needs a
        /// subscriber.
        /// </summary>
        private void WriteLog(String p_szMessage, Exception p_except)
        {
            // The Split on the separator id, taken at index 1, gives the text between its first
            // and second occurrence, or up to the end when it occurs once. That text, with a fixed
            // prefix, goes to the translation handler together with a second fixed argument.
            if (p_except != null && p_except.Message.Contains(StringLookup.bu(544030439)))
            {
                p_szMessage = p_szMessage + StringLookup.bu(544030457) + this.m_TranslationRequest(StringLookup.bu(544030406) + p_except.Message.Split(new string[] { StringLookup.bu(544030412) }, StringSplitOptions.None)[1], StringLookup.bu(544030370)) + StringLookup.bu(544030341);
            }
            // Every line goes to m_plConfig's WriteLog, including lines written during
            // TestConnection. They never go to the test wrapper's settings.
            this.m_plConfig.WriteLog(p_szMessage, p_except);
        }

        /// <summary>
        /// Commits the form to the live settings and restarts. It needs m_OCSPlugin, which provides
        /// encryption and the device lists. Unlike StoreSelection, it also saves the logging flag
        /// and the devices.
        /// </summary>
        public void Save()
        {
            string pEnum = string.Empty;
            try
            {
                // Unlike StoreSelection, Save creates no wrapper. Encryption goes through
                // m_OCSPlugin's call controller.
                if (this.m_plConfig.TeleHandler() == null)
                {
                    this.m_plConfig.TeleHandler(OCSWrapper.TeleHandler);
                }
                if (this.rbLogon.Checked)
                {
                    pEnum = StringLookup.bu(544023558);
                }
                else
                {
                    pEnum = StringLookup.bu(544020633);
                }
                this.m_plConfig.Department(this.txtFileLocation.Text);
                this.m_plConfig.Location(this.txtDescription.Text);
                this.m_plConfig.Manager(this.txtSipUrl.Text);
                this.m_plConfig.ServerPort(this.txtAddress.Text);
                this.m_plConfig.EmailAddress(this.txtExchangeServer.Text);
                // Uses the same call controller that LoadConfiguration decrypts with.
                this.m_plConfig.ProfileName(this.m_OCSPlugin.GetCallController().Encrypt(this.txtPassword.Text, string.Empty));
                this.m_plConfig.GroupNames(this.txtLogin.Text);
                this.m_plConfig.UserName(this.txtDomain.Text);
                this.m_plConfig.PhoneNumber(this.txtCompany.Text);
                this.m_plConfig.ServerName(pEnum);
                this.m_plConfig.IsRegistered(this.chkDefault.Checked);
                // Inverted: a checked box stores false.
                this.m_plConfig.IsEnabled(!this.chkPlugin.Checked);
                this.m_plConfig.AutoLogin(this.chkAutoLogOff.Checked);
                this.m_plConfig.LoggingEnabled(this.chkOCSDll.Checked);
                // The selected Id is mapped back to a device object. If no present device has that
                // Id, the stored device keeps its old value.
                if (this.comboBox2.SelectedItem != null)
                {
                    // The device list is fetched again from the device manager rather than read
                    // from the combo items. Only an Id match updates SecondaryDevice.
                    foreach (IUccMediaDevice device in this.m_OCSPlugin.GetSessions().GetMediaDeviceManager().GetDevices(UCC_MEDIA_TYPES.UCCMT_AUDIO, UCC_MEDIA_DIRECTIONS.UCCMD_CAPTURE))
                    {
                        if (device.Id != comboBox2.SelectedItem.ToString())
                        {
                            continue;
                        }
                        this.m_plConfig.SecondaryDevice(device);
                        break;
                    }
                }
                if (this.comboBox1.SelectedItem != null)
                {
                    // Same lookup, over the render list and PrimaryDevice.
                    foreach (IUccMediaDevice renderDevice in this.m_OCSPlugin.GetSessions().GetMediaDeviceManager().GetDevices(UCC_MEDIA_TYPES.UCCMT_AUDIO, UCC_MEDIA_DIRECTIONS.UCCMD_RENDER))
                    {
                        if (renderDevice.Id != comboBox1.SelectedItem.ToString())
                        {
                            continue;
                        }
                        this.m_plConfig.PrimaryDevice(renderDevice);
                        break;
                    }
                }
                // IsInitialized is cleared after the save, so until Changed is read again the
                // settings count as matching the form.
                this.m_plConfig.SaveSettingsAndRestart();
                this.m_plConfig.IsInitialized(false);
            }
            catch (Exception exception)
            {
                if (this.m_OCSPlugin.GetCallController().IsDebugActive())
                {
                    this.m_OCSPlugin.GetSessions().LogDebug(StringLookup.bu(544067070) + exception.Message);
                }
            }
        }

        /// <summary>
        /// The domain, password and file location fields are not used while this box is checked.
        /// ValidateInput skips them under the same condition.
        /// </summary>
        private void chkOCSDll_CheckedChanged(object sender, EventArgs e)
        {
            // Also runs during LoadConfiguration, when a stored LoggingEnabled of true checks the
            // box.
            if (((CheckBox)sender).Checked)
            {
                this.txtDomain.Enabled = false;
                this.txtPassword.Enabled = false;
                this.txtFileLocation.Enabled = false;
                return;
            }
            this.txtDomain.Enabled = true;
            this.txtPassword.Enabled = true;
            this.txtFileLocation.Enabled = true;
        }

        /// <summary>
        /// Standard designer disposal: components owns the tooltip. The controls are disposed
        /// through base.Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: it creates every control and sets positions, sizes, tooltips and texts
        /// from StringLookup.bu. It also attaches six handlers, for chkPlugin, chkDefault,
        /// chkOCSDll, txtAddress, btnInitialise and btnCreate. The two checkbox handlers attached
        /// here are the ones LoadConfiguration detaches and reattaches.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.chkPlugin = new CheckBox();
            this.grpPlugin = new GroupBox();
            this.pnlUCCAPI = new Panel();
            this.chkDefault = new CheckBox();
            this.grpConfig = new GroupBox();
            this.lblRequires = new Label();
            this.aToolTip = new ToolTip(this.components);
            this.comboBox1 = new ComboBox();
            this.comboBox2 = new ComboBox();
            this.chkAutoLogOff = new CheckBox();
            this.txtSipUrl = new TextBox();
            this.txtDescription = new TextBox();
            this.txtExchangeServer = new TextBox();
            this.txtAddress = new TextBox();
            this.txtCompany = new TextBox();
            this.txtLogin = new TextBox();
            this.txtFileLocation = new TextBox();
            this.txtPassword = new TextBox();
            this.txtDomain = new TextBox();
            this.tcConfiguration = new TabControl();
            this.tpConfiguration = new TabPage();
            this.grpOverview = new GroupBox();
            this.chkOCSDll = new CheckBox();
            this.label1 = new Label();
            this.label2 = new Label();
            this.label3 = new Label();
            this.label4 = new Label();
            this.label5 = new Label();
            this.label6 = new Label();
            this.label7 = new Label();
            this.label8 = new Label();
            this.label9 = new Label();
            this.label10 = new Label();
            this.label11 = new Label();
            this.label12 = new Label();
            this.label13 = new Label();
            this.label14 = new Label();
            this.pbInitialization = new ProgressBar();
            this.btnInitialise = new Button();
            this.btnCreate = new Button();
            this.label15 = new Label();
            this.label16 = new Label();
            this.label17 = new Label();
            this.label18 = new Label();
            this.rbNoLogon = new RadioButton();
            this.rbLogon = new RadioButton();
            this.label19 = new Label();
            this.label20 = new Label();
            this.label21 = new Label();
            this.label22 = new Label();
            this.label23 = new Label();
            this.label24 = new Label();
            this.tpDebug = new TabPage();
            this.logBox = new TextBox();
            this.grpPlugin.SuspendLayout();
            this.grpConfig.SuspendLayout();
            this.tcConfiguration.SuspendLayout();
            this.tpConfiguration.SuspendLayout();
            this.grpOverview.SuspendLayout();
            this.tpDebug.SuspendLayout();
            this.SuspendLayout();
            this.chkPlugin.AutoSize = true;
            this.chkPlugin.Location = new System.Drawing.Point(16, 19);
            this.chkPlugin.Name = StringLookup.bu(544069335);
            this.chkPlugin.Size = new System.Drawing.Size(65, 17);
            this.chkPlugin.TabIndex = 0;
            this.chkPlugin.Text = StringLookup.bu(544069287);
            this.chkPlugin.UseVisualStyleBackColor = true;
            this.chkPlugin.CheckedChanged += new EventHandler(this.chkPlugin_CheckedChanged);
            this.grpPlugin.Controls.Add(this.pnlUCCAPI);
            this.grpPlugin.Controls.Add(this.chkDefault);
            this.grpPlugin.Controls.Add(this.chkPlugin);
            this.grpPlugin.Location = new System.Drawing.Point(3, 3);
            this.grpPlugin.Name = StringLookup.bu(544069297);
            this.grpPlugin.Size = new System.Drawing.Size(563, 66);
            this.grpPlugin.TabIndex = 1;
            this.grpPlugin.TabStop = false;
            this.grpPlugin.Text = StringLookup.bu(544069249);
            this.pnlUCCAPI.BackgroundImage = ImageResources.GetImage();
            this.pnlUCCAPI.BackgroundImageLayout = ImageLayout.Center;
            this.pnlUCCAPI.Location = new System.Drawing.Point(512, 13);
            this.pnlUCCAPI.Name = StringLookup.bu(544069277);
            this.pnlUCCAPI.Size = new System.Drawing.Size(45, 45);
            this.pnlUCCAPI.TabIndex = 2;
            this.chkDefault.AutoSize = true;
            this.chkDefault.Location = new System.Drawing.Point(16, 41);
            this.chkDefault.Name = StringLookup.bu(544069230);
            this.chkDefault.Size = new System.Drawing.Size(92, 17);
            this.chkDefault.TabIndex = 1;
            this.chkDefault.Text = StringLookup.bu(544069246);
            this.chkDefault.UseVisualStyleBackColor = true;
            this.chkDefault.CheckedChanged += new EventHandler(this.chkDefault_CheckedChanged);
            this.grpConfig.Controls.Add(this.lblRequires);
            this.grpConfig.Location = new System.Drawing.Point(3, 69);
            this.grpConfig.Name = StringLookup.bu(544069203);
            this.grpConfig.Size = new System.Drawing.Size(563, 36);
            this.grpConfig.TabIndex = 2;
            this.grpConfig.TabStop = false;
            this.grpConfig.Text = StringLookup.bu(544069155);
            this.lblRequires.AutoSize = true;
            this.lblRequires.Location = new System.Drawing.Point(13, 16);
            this.lblRequires.Name = StringLookup.bu(544069175);
            this.lblRequires.Size = new System.Drawing.Size(119, 13);
            this.lblRequires.TabIndex = 0;
            this.lblRequires.Text = StringLookup.bu(544069126);
            this.comboBox1.BackColor = Color.White;
            this.comboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Location = new System.Drawing.Point(230, 318);
            this.comboBox1.Name = StringLookup.bu(544069602);
            this.comboBox1.Size = new System.Drawing.Size(313, 21);
            this.comboBox1.TabIndex = 13;
            this.aToolTip.SetToolTip(this.comboBox1, StringLookup.bu(544069623));
            this.comboBox2.BackColor = Color.White;
            this.comboBox2.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBox2.FormattingEnabled = true;
            this.comboBox2.Location = new System.Drawing.Point(230, 294);
            this.comboBox2.Name = StringLookup.bu(544069551);
            this.comboBox2.Size = new System.Drawing.Size(313, 21);
            this.comboBox2.TabIndex = 12;
            this.aToolTip.SetToolTip(this.comboBox2, StringLookup.bu(544069507));
            this.chkAutoLogOff.AutoSize = true;
            this.chkAutoLogOff.Location = new System.Drawing.Point(230, 209);
            this.chkAutoLogOff.Name = StringLookup.bu(544069498);
            this.chkAutoLogOff.Size = new System.Drawing.Size(103, 17);
            this.chkAutoLogOff.TabIndex = 8;
            this.chkAutoLogOff.Text = StringLookup.bu(544069456);
            this.aToolTip.SetToolTip(this.chkAutoLogOff, StringLookup.bu(544069419));
            this.chkAutoLogOff.UseVisualStyleBackColor = true;
            this.txtSipUrl.BackColor = Color.White;
            this.txtSipUrl.Location = new System.Drawing.Point(230, 228);
            this.txtSipUrl.Name = StringLookup.bu(544068860);
            this.txtSipUrl.Size = new System.Drawing.Size(313, 20);
            this.txtSipUrl.TabIndex = 9;
            this.aToolTip.SetToolTip(this.txtSipUrl, StringLookup.bu(544068813));
            this.txtDescription.BackColor = Color.White;
            this.txtDescription.Location = new System.Drawing.Point(230, 272);
            this.txtDescription.Name = StringLookup.bu(544068751);
            this.txtDescription.Size = new System.Drawing.Size(313, 20);
            this.txtDescription.TabIndex = 11;
            this.aToolTip.SetToolTip(this.txtDescription, StringLookup.bu(544068706));
            this.txtExchangeServer.BackColor = Color.White;
            this.txtExchangeServer.Location = new System.Drawing.Point(230, 186);
            this.txtExchangeServer.Name = StringLookup.bu(544068677);
            this.txtExchangeServer.Size = new System.Drawing.Size(313, 20);
            this.txtExchangeServer.TabIndex = 7;
            this.aToolTip.SetToolTip(this.txtExchangeServer, StringLookup.bu(544068702));
            this.txtAddress.BackColor = Color.White;
            this.txtAddress.Location = new System.Drawing.Point(230, 250);
            this.txtAddress.Name = StringLookup.bu(544068610);
            this.txtAddress.Size = new System.Drawing.Size(313, 20);
            this.txtAddress.TabIndex = 10;
            this.aToolTip.SetToolTip(this.txtAddress, StringLookup.bu(544068627));
            this.txtAddress.Validated += new EventHandler(this.txtAddress_Validated);
            this.txtCompany.BackColor = Color.White;
            this.txtCompany.Location = new System.Drawing.Point(230, 164);
            this.txtCompany.Name = StringLookup.bu(544069080);
            this.txtCompany.Size = new System.Drawing.Size(313, 20);
            this.txtCompany.TabIndex = 6;
            this.aToolTip.SetToolTip(this.txtCompany, StringLookup.bu(544069029));
            this.txtLogin.BackColor = Color.White;
            this.txtLogin.Location = new System.Drawing.Point(230, 121);
            this.txtLogin.Name = StringLookup.bu(544069018);
            this.txtLogin.Size = new System.Drawing.Size(313, 20);
            this.txtLogin.TabIndex = 3;
            this.aToolTip.SetToolTip(this.txtLogin, StringLookup.bu(544068974));
            this.txtFileLocation.BackColor = Color.White;
            this.txtFileLocation.Location = new System.Drawing.Point(230, 99);
            this.txtFileLocation.Name = StringLookup.bu(544068938);
            this.txtFileLocation.Size = new System.Drawing.Size(313, 20);
            this.txtFileLocation.TabIndex = 2;
            this.aToolTip.SetToolTip(this.txtFileLocation, StringLookup.bu(544068954));
            this.txtPassword.BackColor = Color.White;
            this.txtPassword.Location = new System.Drawing.Point(230, 77);
            this.txtPassword.Name = StringLookup.bu(544068914);
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(313, 20);
            this.txtPassword.TabIndex = 1;
            this.aToolTip.SetToolTip(this.txtPassword, StringLookup.bu(544068927));
            this.txtDomain.BackColor = Color.White;
            this.txtDomain.Location = new System.Drawing.Point(230, 55);
            this.txtDomain.Name = StringLookup.bu(544068894);
            this.txtDomain.Size = new System.Drawing.Size(313, 20);
            this.txtDomain.TabIndex = 0;
            this.aToolTip.SetToolTip(this.txtDomain, StringLookup.bu(544068334));
            this.tcConfiguration.Controls.Add(this.tpConfiguration);
            this.tcConfiguration.Controls.Add(this.tpDebug);
            this.tcConfiguration.Location = new System.Drawing.Point(3, 108);
            this.tcConfiguration.Name = StringLookup.bu(544068293);
            this.tcConfiguration.SelectedIndex = 0;
            this.tcConfiguration.Size = new System.Drawing.Size(563, 399);
            this.tcConfiguration.TabIndex = 3;
            this.tpConfiguration.BackColor = Color.Transparent;
            this.tpConfiguration.Controls.Add(this.grpOverview);
            this.tpConfiguration.Location = new System.Drawing.Point(4, 22);
            this.tpConfiguration.Name = StringLookup.bu(544068315);
            this.tpConfiguration.Padding = new Padding(3);
            this.tpConfiguration.Size = new System.Drawing.Size(555, 373);
            this.tpConfiguration.TabIndex = 0;
            this.tpConfiguration.Text = StringLookup.bu(544021083);
            this.tpConfiguration.UseVisualStyleBackColor = true;
            this.grpOverview.Controls.Add(this.chkOCSDll);
            this.grpOverview.Controls.Add(this.label1);
            this.grpOverview.Controls.Add(this.label2);
            this.grpOverview.Controls.Add(this.label3);
            this.grpOverview.Controls.Add(this.label4);
            this.grpOverview.Controls.Add(this.label5);
            this.grpOverview.Controls.Add(this.label6);
            this.grpOverview.Controls.Add(this.label7);
            this.grpOverview.Controls.Add(this.label8);
            this.grpOverview.Controls.Add(this.label9);
            this.grpOverview.Controls.Add(this.label10);
            this.grpOverview.Controls.Add(this.label11);
            this.grpOverview.Controls.Add(this.label12);
            this.grpOverview.Controls.Add(this.comboBox1);
            this.grpOverview.Controls.Add(this.comboBox2);
            this.grpOverview.Controls.Add(this.label13);
            this.grpOverview.Controls.Add(this.chkAutoLogOff);
            this.grpOverview.Controls.Add(this.label14);
            this.grpOverview.Controls.Add(this.txtSipUrl);
            this.grpOverview.Controls.Add(this.pbInitialization);
            this.grpOverview.Controls.Add(this.btnInitialise);
            this.grpOverview.Controls.Add(this.btnCreate);
            this.grpOverview.Controls.Add(this.label15);
            this.grpOverview.Controls.Add(this.txtDescription);
            this.grpOverview.Controls.Add(this.label16);
            this.grpOverview.Controls.Add(this.txtExchangeServer);
            this.grpOverview.Controls.Add(this.label17);
            this.grpOverview.Controls.Add(this.txtAddress);
            this.grpOverview.Controls.Add(this.label18);
            this.grpOverview.Controls.Add(this.rbNoLogon);
            this.grpOverview.Controls.Add(this.rbLogon);
            this.grpOverview.Controls.Add(this.label19);
            this.grpOverview.Controls.Add(this.txtCompany);
            this.grpOverview.Controls.Add(this.label20);
            this.grpOverview.Controls.Add(this.label21);
            this.grpOverview.Controls.Add(this.txtLogin);
            this.grpOverview.Controls.Add(this.label22);
            this.grpOverview.Controls.Add(this.txtFileLocation);
            this.grpOverview.Controls.Add(this.label23);
            this.grpOverview.Controls.Add(this.txtPassword);
            this.grpOverview.Controls.Add(this.label24);
            this.grpOverview.Controls.Add(this.txtDomain);
            this.grpOverview.Location = new System.Drawing.Point(-7, -26);
            this.grpOverview.Name = StringLookup.bu(544068264);
            this.grpOverview.Size = new System.Drawing.Size(566, 399);
            this.grpOverview.TabIndex = 4;
            this.grpOverview.TabStop = false;
            this.grpOverview.Text = StringLookup.bu(544068280);
            this.chkOCSDll.AutoSize = true;
            this.chkOCSDll.Location = new System.Drawing.Point(230, 32);
            this.chkOCSDll.Name = StringLookup.bu(544068195);
            this.chkOCSDll.Size = new System.Drawing.Size(161, 17);
            this.chkOCSDll.TabIndex = 5;
            this.chkOCSDll.Text = StringLookup.bu(544068213);
            this.chkOCSDll.UseVisualStyleBackColor = true;
            this.chkOCSDll.CheckedChanged += new EventHandler(this.chkOCSDll_CheckedChanged);
            this.label1.AutoSize = true;
            this.label1.BackColor = Color.Transparent;
            this.label1.ForeColor = Color.Red;
            this.label1.Location = new System.Drawing.Point(194, 275);
            this.label1.Name = StringLookup.bu(544068184);
            this.label1.Size = new System.Drawing.Size(11, 13);
            this.label1.TabIndex = 65;
            this.label1.Text = StringLookup.bu(544014974);
            this.label2.AutoSize = true;
            this.label2.BackColor = Color.Transparent;
            this.label2.ForeColor = Color.Red;
            this.label2.Location = new System.Drawing.Point(194, 253);
            this.label2.Name = StringLookup.bu(544068138);
            this.label2.Size = new System.Drawing.Size(11, 13);
            this.label2.TabIndex = 64;
            this.label2.Text = StringLookup.bu(544014974);
            this.label3.AutoSize = true;
            this.label3.BackColor = Color.Transparent;
            this.label3.ForeColor = Color.Red;
            this.label3.Location = new System.Drawing.Point(194, 231);
            this.label3.Name = StringLookup.bu(544068148);
            this.label3.Size = new System.Drawing.Size(11, 13);
            this.label3.TabIndex = 63;
            this.label3.Text = StringLookup.bu(544014974);
            this.label4.AutoSize = true;
            this.label4.BackColor = Color.Transparent;
            this.label4.ForeColor = Color.Red;
            this.label4.Location = new System.Drawing.Point(194, 145);
            this.label4.Name = StringLookup.bu(544068102);
            this.label4.Size = new System.Drawing.Size(11, 13);
            this.label4.TabIndex = 62;
            this.label4.Text = StringLookup.bu(544014974);
            this.label5.AutoSize = true;
            this.label5.BackColor = Color.Transparent;
            this.label5.ForeColor = Color.Red;
            this.label5.Location = new System.Drawing.Point(194, 124);
            this.label5.Name = StringLookup.bu(544068112);
            this.label5.Size = new System.Drawing.Size(11, 13);
            this.label5.TabIndex = 61;
            this.label5.Text = StringLookup.bu(544014974);
            this.label6.AutoSize = true;
            this.label6.BackColor = Color.Transparent;
            this.label6.ForeColor = Color.Red;
            this.label6.Location = new System.Drawing.Point(194, 102);
            this.label6.Name = StringLookup.bu(544068578);
            this.label6.Size = new System.Drawing.Size(11, 13);
            this.label6.TabIndex = 60;
            this.label6.Text = StringLookup.bu(544014974);
            this.label7.AutoSize = true;
            this.label7.BackColor = Color.Transparent;
            this.label7.ForeColor = Color.Red;
            this.label7.Location = new System.Drawing.Point(194, 80);
            this.label7.Name = StringLookup.bu(544068588);
            this.label7.Size = new System.Drawing.Size(11, 13);
            this.label7.TabIndex = 59;
            this.label7.Text = StringLookup.bu(544014974);
            this.label8.AutoSize = true;
            this.label8.BackColor = Color.Transparent;
            this.label8.ForeColor = Color.Red;
            this.label8.Location = new System.Drawing.Point(194, 58);
            this.label8.Name = StringLookup.bu(544068606);
            this.label8.Size = new System.Drawing.Size(11, 13);
            this.label8.TabIndex = 58;
            this.label8.Text = StringLookup.bu(544014974);
            this.label9.AutoSize = true;
            this.label9.BackColor = Color.Transparent;
            this.label9.ForeColor = Color.Red;
            this.label9.Location = new System.Drawing.Point(194, 167);
            this.label9.Name = StringLookup.bu(544068552);
            this.label9.Size = new System.Drawing.Size(11, 13);
            this.label9.TabIndex = 56;
            this.label9.Text = StringLookup.bu(544014974);
            this.label10.AutoSize = true;
            this.label10.ForeColor = Color.Red;
            this.label10.Location = new System.Drawing.Point(148, 345);
            this.label10.Name = StringLookup.bu(544068570);
            this.label10.Size = new System.Drawing.Size(57, 13);
            this.label10.TabIndex = 55;
            this.label10.Text = StringLookup.bu(544068523);
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(9, 321);
            this.label11.Name = StringLookup.bu(544068536);
            this.label11.Size = new System.Drawing.Size(106, 13);
            this.label11.TabIndex = 54;
            this.label11.Text = StringLookup.bu(544068494);
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(9, 297);
            this.label12.Name = StringLookup.bu(544068452);
            this.label12.Size = new System.Drawing.Size(98, 13);
            this.label12.TabIndex = 53;
            this.label12.Text = StringLookup.bu(544068469);
            this.label13.Location = new System.Drawing.Point(12, 363);
            this.label13.Name = StringLookup.bu(544068434);
            this.label13.Size = new System.Drawing.Size(210, 23);
            this.label13.TabIndex = 50;
            this.label13.TextAlign = ContentAlignment.MiddleRight;
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(9, 231);
            this.label14.Name = StringLookup.bu(544068391);
            this.label14.Size = new System.Drawing.Size(49, 13);
            this.label14.TabIndex = 49;
            this.label14.Text = StringLookup.bu(544068411);
            this.pbInitialization.Location = new System.Drawing.Point(230, 364);
            this.pbInitialization.Name = StringLookup.bu(544068362);
            this.pbInitialization.Size = new System.Drawing.Size(313, 23);
            this.pbInitialization.Step = 1;
            this.pbInitialization.TabIndex = 47;
            this.pbInitialization.Visible = false;
            this.btnInitialise.Location = new System.Drawing.Point(423, 340);
            this.btnInitialise.Name = StringLookup.bu(544068376);
            this.btnInitialise.Size = new System.Drawing.Size(75, 23);
            this.btnInitialise.TabIndex = 15;
            this.btnInitialise.Text = StringLookup.bu(544066378);
            this.btnInitialise.UseVisualStyleBackColor = true;
            this.btnInitialise.Click += new EventHandler(this.btnInitialise_Click);
            this.btnCreate.Location = new System.Drawing.Point(230, 340);
            this.btnCreate.Name = StringLookup.bu(544067822);
            this.btnCreate.Size = new System.Drawing.Size(187, 23);
            this.btnCreate.TabIndex = 14;
            this.btnCreate.Text = StringLookup.bu(544067782);
            this.btnCreate.UseVisualStyleBackColor = true;
            this.btnCreate.Click += new EventHandler(this.btnCreate_Click);
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(9, 275);
            this.label15.Name = StringLookup.bu(544067745);
            this.label15.Size = new System.Drawing.Size(56, 13);
            this.label15.TabIndex = 44;
            this.label15.Text = StringLookup.bu(544067771);
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(9, 189);
            this.label16.Name = StringLookup.bu(544067720);
            this.label16.Size = new System.Drawing.Size(188, 13);
            this.label16.TabIndex = 43;
            this.label16.Text = StringLookup.bu(544067680);
            this.label17.AutoSize = true;
            this.label17.Location = new System.Drawing.Point(9, 253);
            this.label17.Name = StringLookup.bu(544067660);
            this.label17.Size = new System.Drawing.Size(158, 13);
            this.label17.TabIndex = 41;
            this.label17.Text = StringLookup.bu(544067616);
            this.label18.AutoSize = true;
            this.label18.Location = new System.Drawing.Point(206, 167);
            this.label18.Name = StringLookup.bu(544067588);
            this.label18.Size = new System.Drawing.Size(23, 13);
            this.label18.TabIndex = 40;
            this.label18.Text = StringLookup.bu(544015345);
            this.label18.TextAlign = ContentAlignment.MiddleRight;
            this.rbNoLogon.AutoSize = true;
            this.rbNoLogon.Location = new System.Drawing.Point(282, 143);
            this.rbNoLogon.Name = StringLookup.bu(544067601);
            this.rbNoLogon.Size = new System.Drawing.Size(45, 17);
            this.rbNoLogon.TabIndex = 5;
            this.rbNoLogon.Text = StringLookup.bu(544020633);
            this.rbNoLogon.UseVisualStyleBackColor = true;
            this.rbLogon.AutoSize = true;
            this.rbLogon.Location = new System.Drawing.Point(230, 143);
            this.rbLogon.Name = StringLookup.bu(544067613);
            this.rbLogon.Size = new System.Drawing.Size(46, 17);
            this.rbLogon.TabIndex = 4;
            this.rbLogon.Text = StringLookup.bu(544023558);
            this.rbLogon.UseVisualStyleBackColor = true;
            this.label19.AutoSize = true;
            this.label19.Location = new System.Drawing.Point(9, 167);
            this.label19.Name = StringLookup.bu(544068073);
            this.label19.Size = new System.Drawing.Size(74, 13);
            this.label19.TabIndex = 39;
            this.label19.Text = StringLookup.bu(544068090);
            this.label20.AutoSize = true;
            this.label20.Location = new System.Drawing.Point(9, 145);
            this.label20.Name = StringLookup.bu(544068046);
            this.label20.Size = new System.Drawing.Size(82, 13);
            this.label20.TabIndex = 38;
            this.label20.Text = StringLookup.bu(544068000);
            this.label21.AutoSize = true;
            this.label21.Location = new System.Drawing.Point(9, 124);
            this.label21.Name = StringLookup.bu(544068026);
            this.label21.Size = new System.Drawing.Size(157, 13);
            this.label21.TabIndex = 34;
            this.label21.Text = StringLookup.bu(544067985);
            this.label22.AutoSize = true;
            this.label22.Location = new System.Drawing.Point(9, 102);
            this.label22.Name = StringLookup.bu(544067962);
            this.label22.Size = new System.Drawing.Size(46, 13);
            this.label22.TabIndex = 32;
            this.label22.Text = StringLookup.bu(544067913);
            this.label23.AutoSize = true;
            this.label23.Location = new System.Drawing.Point(9, 80);
            this.label23.Name = StringLookup.bu(544067931);
            this.label23.Size = new System.Drawing.Size(134, 13);
            this.label23.TabIndex = 28;
            this.label23.Text = StringLookup.bu(544067883);
            this.label24.AutoSize = true;
            this.label24.Location = new System.Drawing.Point(9, 58);
            this.label24.Name = StringLookup.bu(544067848);
            this.label24.Size = new System.Drawing.Size(149, 13);
            this.label24.TabIndex = 25;
            this.label24.Text = StringLookup.bu(544071395);
            this.tpDebug.Controls.Add(this.logBox);
            this.tpDebug.Location = new System.Drawing.Point(4, 22);
            this.tpDebug.Name = StringLookup.bu(544071366);
            this.tpDebug.Padding = new Padding(3);
            this.tpDebug.Size = new System.Drawing.Size(476, 373);
            this.tpDebug.TabIndex = 1;
            this.tpDebug.Text = StringLookup.bu(544071383);
            this.tpDebug.UseVisualStyleBackColor = true;
            this.logBox.Location = new System.Drawing.Point(4, 4);
            this.logBox.Multiline = true;
            this.logBox.Name = StringLookup.bu(544071389);
            this.logBox.ReadOnly = true;
            this.logBox.ScrollBars = ScrollBars.Vertical;
            this.logBox.Size = new System.Drawing.Size(469, 334);
            this.logBox.TabIndex = 0;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.tcConfiguration);
            this.Controls.Add(this.grpConfig);
            this.Controls.Add(this.grpPlugin);
            this.Name = StringLookup.bu(544071346);
            this.Size = new System.Drawing.Size(569, 510);
            this.grpPlugin.ResumeLayout(false);
            this.grpPlugin.PerformLayout();
            this.grpConfig.ResumeLayout(false);
            this.grpConfig.PerformLayout();
            this.tcConfiguration.ResumeLayout(false);
            this.tpConfiguration.ResumeLayout(false);
            this.grpOverview.ResumeLayout(false);
            this.grpOverview.PerformLayout();
            this.tpDebug.ResumeLayout(false);
            this.tpDebug.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
