/*
 * A WinForms control that edits one line plugin's options and its logon, station and server
 * settings, and saves them. The constructor reads the enable and default flags from the plugin and
 * the other settings from RegistryController.Instance. It then attaches its change handlers, so
 * that only edits made after loading set the dirty flag. Save writes the checkbox states back onto
 * the plugin, writes each setting through RegistryController, and then raises PluginUpdated. The
 * station type combo box decides which station fields can be edited, and every event uses a
 * lock-free add/remove loop over a private delegate field.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ININ.IceLib.Interactions;
using ALVORIA.InInWrapper;
using System.Drawing;
using ALVORIA.PluginInterfaces.Interfaces;
using ALVORIA.InInWrapper.SetupControl.Controller;

namespace ALVORIA.InInWrapper.SetupControl
{
    /// <summary>
    /// Hosted as an IPluginConfiguration: the host reads Changed, PluginEnabled and DefaultPlugin,
    /// subscribes to the events, and calls Save. Validate, Changed and the checkbox properties are
    /// the points where it interacts with the host.
    /// </summary>
    public class ucInInPlugin : UserControl, IPluginConfiguration
    {
        /// <summary>
        /// The constructor fills the combo box with these names in declaration order, and the
        /// selection is parsed back by name, so renaming a member changes both the list text and
        /// the string stored in the registry. None is the fallback when no item is selected or the
        /// text does not parse.
        /// </summary>
        public enum StationType
        {
            None = 0,
            ThisComputer,
            Workstation,
            RemoteWorkstation,
            RemoteNumber
        }

        /// <summary>
        /// Read once in the constructor for the initial flags and status, written in Save, and
        /// passed as the argument of PluginUpdated and PluginDefault.
        /// </summary>
        ALVORIA.PluginInterfaces.Interfaces.ILinePlugin _LinePlugin;

        /// <summary>
        /// Only the constructor sets this back to false; Save does not clear it, so Changed stays
        /// true after saving.
        /// </summary>
        private bool _IsDirty = false;        // valid settings have been changed
        /// <summary>
        /// Becomes true on the first change of the enable checkbox after loading and is never
        /// reset, so toggling the box back still reports a change.
        /// </summary>
        private bool _PluginEnabledChanged = false;

        // Events
        private PluginUpdateEvent _PluginUpdatedEvent = null;
        /// <summary>
        /// Backing delegate for PluginDefault, raised only when the default checkbox becomes
        /// checked.
        /// </summary>
        private PluginDefaultEvent _PluginDefaultEvent = null;
        /// <summary>
        /// Backing delegate for OnConfigurationChanged; it only holds subscribers added through the
        /// accessors below.
        /// </summary>
        private PluginChangedEvent _PluginConfigurationChangedEvent = null;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel pnInInLogo;
        private System.Windows.Forms.CheckBox _EnableCheckbox;
        private System.Windows.Forms.CheckBox _DefaultLineCheckbox;
        private System.Windows.Forms.GroupBox grpHomes;
        private System.Windows.Forms.GroupBox grpStatus;
        private System.Windows.Forms.Label lbStatus;
        private System.Windows.Forms.GroupBox grpLocation;
        private System.Windows.Forms.GroupBox _GrpUserInformation;
        private System.Windows.Forms.GroupBox _GrpServerInformation;
        private System.Windows.Forms.TextBox _PasswordTextBox;
        private System.Windows.Forms.TextBox _UserTextBox;
        private System.Windows.Forms.Label _UserLabel;
        private System.Windows.Forms.Label _PasswordLabel;
        private System.Windows.Forms.CheckBox _SingleSignOn_CheckBox;
        private System.Windows.Forms.TextBox _CICServerTextBox;
        private System.Windows.Forms.Label _CICServerLabel;
        private System.Windows.Forms.GroupBox _GrpUsername;
        protected System.Windows.Forms.Label _StationTypeLabel;
        protected System.Windows.Forms.ComboBox _StationTypeComboBox;
        protected System.Windows.Forms.TextBox _NumberTextBox;
        protected System.Windows.Forms.TextBox _StationTextBox;
        protected System.Windows.Forms.Label PhoneLabel;
        protected System.Windows.Forms.Label StationLabel;

        // ***********************************************************
        //        Events
        // ***********************************************************

        public event ALVORIA.PluginInterfaces.Interfaces.PluginUpdateEvent PluginUpdated
        {
            add
            {
                // Lock-free add: take a snapshot, build a new combined delegate, and swap it in
                // only if the field still holds the snapshot. If another thread changed the field
                // in between, CompareExchange returns that newer value, which no longer equals the
                // snapshot, so the loop retries from it.
                ALVORIA.PluginInterfaces.Interfaces.PluginUpdateEvent _PluginUpdateEvent = _PluginUpdatedEvent;
                ALVORIA.PluginInterfaces.Interfaces.PluginUpdateEvent _CompareUpdateEvent;
                do
                {
                    _CompareUpdateEvent = _PluginUpdateEvent;
                    ALVORIA.PluginInterfaces.Interfaces.PluginUpdateEvent _NewUpdateEvent = (ALVORIA.PluginInterfaces.Interfaces.PluginUpdateEvent)Delegate.Combine(_PluginUpdateEvent, value);
                    _PluginUpdateEvent = System.Threading.Interlocked.CompareExchange(ref _PluginUpdatedEvent, _NewUpdateEvent, _PluginUpdateEvent);
                } while (_PluginUpdateEvent != _CompareUpdateEvent);
            }
            remove
            {
                // Mirrors the add loop with Delegate.Remove; removing a handler that was never
                // added leaves the list unchanged, and removing the last one leaves the field
                // null.
                ALVORIA.PluginInterfaces.Interfaces.PluginUpdateEvent _PluginUpdateEvent = _PluginUpdatedEvent;
                ALVORIA.PluginInterfaces.Interfaces.PluginUpdateEvent _CompareUpdateEvent;
                do
                {
                    _CompareUpdateEvent = _PluginUpdateEvent;
                    ALVORIA.PluginInterfaces.Interfaces.PluginUpdateEvent _NewUpdateEvent = (ALVORIA.PluginInterfaces.Interfaces.PluginUpdateEvent)Delegate.Remove(_PluginUpdateEvent, value);
                    _PluginUpdateEvent = System.Threading.Interlocked.CompareExchange(ref _PluginUpdatedEvent, _NewUpdateEvent, _PluginUpdateEvent);
                } while (_PluginUpdateEvent != _CompareUpdateEvent);
            }
        }

        public event ALVORIA.PluginInterfaces.Interfaces.PluginDefaultEvent PluginDefault
        {
            add
            {
                // Same compare-and-swap retry loop as PluginUpdated, over the PluginDefault field.
                ALVORIA.PluginInterfaces.Interfaces.PluginDefaultEvent _PluginDefeventHandler = _PluginDefaultEvent;
                ALVORIA.PluginInterfaces.Interfaces.PluginDefaultEvent _CompareDefaultEventHandler;
                do
                {
                    _CompareDefaultEventHandler = _PluginDefeventHandler;
                    ALVORIA.PluginInterfaces.Interfaces.PluginDefaultEvent _NewDefaultEventHandler = (ALVORIA.PluginInterfaces.Interfaces.PluginDefaultEvent)Delegate.Combine(_PluginDefeventHandler, value);
                    _PluginDefeventHandler = System.Threading.Interlocked.CompareExchange(ref _PluginDefaultEvent, _NewDefaultEventHandler, _PluginDefeventHandler);

                } while (_PluginDefeventHandler != _CompareDefaultEventHandler);
            }
            remove
            {
                ALVORIA.PluginInterfaces.Interfaces.PluginDefaultEvent _PluginDefEventHandler = _PluginDefaultEvent;
                ALVORIA.PluginInterfaces.Interfaces.PluginDefaultEvent _CompareDefEventHandler;
                do
                {
                    _CompareDefEventHandler = _PluginDefEventHandler;
                    ALVORIA.PluginInterfaces.Interfaces.PluginDefaultEvent _NewEventHandler = (ALVORIA.PluginInterfaces.Interfaces.PluginDefaultEvent)Delegate.Remove(_PluginDefEventHandler, value);
                    _PluginDefEventHandler = System.Threading.Interlocked.CompareExchange(ref _PluginDefaultEvent, _NewEventHandler, _PluginDefEventHandler);
                } while (_PluginDefEventHandler != _CompareDefEventHandler);
            }
        }

        public event ALVORIA.PluginInterfaces.Interfaces.PluginChangedEvent OnConfigurationChanged
        {
            add
            {
                // Same compare-and-swap retry loop, over the configuration-changed field.
                ALVORIA.PluginInterfaces.Interfaces.PluginChangedEvent _ConfigEventHandler = _PluginConfigurationChangedEvent;
                ALVORIA.PluginInterfaces.Interfaces.PluginChangedEvent _CompareConfigEventHandler;
                do
                {
                    _CompareConfigEventHandler = _ConfigEventHandler;
                    ALVORIA.PluginInterfaces.Interfaces.PluginChangedEvent _NewConfigEventHandler = (ALVORIA.PluginInterfaces.Interfaces.PluginChangedEvent)Delegate.Combine(_ConfigEventHandler, value);
                    _ConfigEventHandler = System.Threading.Interlocked.CompareExchange(ref _PluginConfigurationChangedEvent, _NewConfigEventHandler, _ConfigEventHandler);

                } while (_ConfigEventHandler != _CompareConfigEventHandler);
            }
            remove
            {
                ALVORIA.PluginInterfaces.Interfaces.PluginChangedEvent _PluginConfigEventHandler = _PluginConfigurationChangedEvent;
                ALVORIA.PluginInterfaces.Interfaces.PluginChangedEvent _CompareConfigEventHandler;
                do
                {
                    _CompareConfigEventHandler = _PluginConfigEventHandler;
                    ALVORIA.PluginInterfaces.Interfaces.PluginChangedEvent _NewConfigEventHandler = (ALVORIA.PluginInterfaces.Interfaces.PluginChangedEvent)Delegate.Remove(_PluginConfigEventHandler, value);
                    _PluginConfigEventHandler = System.Threading.Interlocked.CompareExchange(ref _PluginConfigurationChangedEvent, _NewConfigEventHandler, _PluginConfigEventHandler);
                } while (_PluginConfigEventHandler != _CompareConfigEventHandler);
            }
        }

        // ***********************************************************
        //        GUI Controls
        // ***********************************************************

        public ucInInPlugin(ALVORIA.PluginInterfaces.Interfaces.ILinePlugin ilPlugin)
        {
            // InitializeComponent already attaches the designer's CheckedChanged handlers, so the
            // checkbox handlers are detached below while values are loaded.
            _LinePlugin = ilPlugin;
            InitializeComponent();
            _IsDirty = false;

            // Without this, loading a default plugin would run the handler: it would mark the
            // control dirty, raise PluginDefault and force the enable box checked, which would
            // override the plugin's Disabled flag.
            _DefaultLineCheckbox.CheckedChanged -= _DefaultLineCheckBox_CheckedChanged;
            _DefaultLineCheckbox.Checked = ilPlugin.IsDefaultInterface;

            // A plugin that is already the default is locked: it cannot be unchecked as default or
            // disabled from this control.
            if (_DefaultLineCheckbox.Checked)
            {
                _DefaultLineCheckbox.Enabled = false;
                _EnableCheckbox.Enabled = false;
            }
            _DefaultLineCheckbox.CheckedChanged += _DefaultLineCheckBox_CheckedChanged;

            // Detached so that loading the stored state does not set _PluginEnabledChanged.
            _EnableCheckbox.CheckedChanged -= _EnableCheckbox_CheckedChanged;
            _EnableCheckbox.Checked = !ilPlugin.Disabled;
            _EnableCheckbox.CheckedChanged += _EnableCheckbox_CheckedChanged;

            // Shows the plugin's state as it was at construction; the label is not refreshed later
            // in this class.
            LbStatus.Text = "IC Status: " + ilPlugin.CurrentState;

            // Adds the items in enum order, for example None at index 0 and RemoteNumber at index
            // 4.
            foreach (string station in Enum.GetNames(typeof(StationType)))
            {
                _StationTypeComboBox.Items.Add(station);
            }

            // The designer starts this box checked and wires its handler, so this assignment runs
            // the handler only when the stored value is false. The user and password assignments
            // below then overwrite whatever text that handler set.
            _SingleSignOn_CheckBox.Checked = RegistryController.Instance.IntegratedSecurity;
            _UserTextBox.Text = RegistryController.Instance.UserName;
            _PasswordTextBox.Text = RegistryController.Instance.Password;
            // Selects by name string. The index handler is attached only at the end of the
            // constructor, so this selection neither marks the control dirty nor applies the
            // enable rules; the explicit call below does that.
            _StationTypeComboBox.SelectedItem = RegistryController.Instance.StationType.ToString();
            // For ThisComputer, this loaded name is replaced by the machine name when the enable
            // rules run below.
            _StationTextBox.Text = RegistryController.Instance.StationName;
            _NumberTextBox.Text = RegistryController.Instance.Number;
            _CICServerTextBox.Text = RegistryController.Instance.Server;

            // The text boxes have no TextChanged handler attached yet, so the station text this
            // may write does not count as an edit.
            _StationTypeComboBox_EnableControls();
            // Reset again because the single sign-on handler may have set the flag while values
            // were loaded above.
            _IsDirty = false;

            // set text changed events to force dirty flag
            _UserTextBox.TextChanged -= _UserTextBox_TextChanged;
            _PasswordTextBox.TextChanged -= _UserTextBox_TextChanged;
            _StationTextBox.TextChanged -= _UserTextBox_TextChanged;
            _NumberTextBox.TextChanged -= _UserTextBox_TextChanged;
            _CICServerTextBox.TextChanged -= _UserTextBox_TextChanged;
            // Attached only after every value is loaded, so programmatic fills do not count as
            // edits. Removing each handler before adding it keeps it from being subscribed twice.
            _UserTextBox.TextChanged += _UserTextBox_TextChanged;
            _PasswordTextBox.TextChanged += _UserTextBox_TextChanged;
            _StationTextBox.TextChanged += _UserTextBox_TextChanged;
            _NumberTextBox.TextChanged += _UserTextBox_TextChanged;
            _CICServerTextBox.TextChanged += _UserTextBox_TextChanged;
            // The designer does not wire this event, so this is its only subscription.
            _StationTypeComboBox.SelectedIndexChanged -= _StationTypeComboBox_SelectedIndexChanged;
            _StationTypeComboBox.SelectedIndexChanged += _StationTypeComboBox_SelectedIndexChanged;        
        }

        /// <summary>
        /// Shared handler for all five text boxes; any text change, including ones made by code
        /// after construction, marks the control dirty.
        /// </summary>
        private void _UserTextBox_TextChanged(object sender, System.EventArgs e)
        {
            this._IsDirty = true;
        }

        /// <summary>
        /// get the selected Station Type
        /// </summary>
        /// <returns></returns>
        private StationType _getCurrentStationType()
        {
            // A null SelectedItem throws inside the try, and any parse failure is swallowed, so
            // both cases give None. Example: selected text "RemoteWorkstation" parses to
            // StationType.RemoteWorkstation.
            try
            {
                return (StationType)Enum.Parse(typeof(StationType), _StationTypeComboBox.SelectedItem.ToString());
            }
            catch{}
            return StationType.None;
        }

        /// <summary>
        /// Enable the station controls depending on the 
        /// selected station type
        /// </summary>
        private void _StationTypeComboBox_EnableControls()
        {
            // ThisComputer fixes the station to the machine name and disables the number.
            // Workstation allows only a station name, RemoteWorkstation allows both fields, and
            // RemoteNumber allows only the number. None leaves both boxes as they were.
            switch (_getCurrentStationType())
            {
                case StationType.ThisComputer:
                    _StationTextBox.Enabled = false;
                    // After construction this assignment fires TextChanged and so marks the
                    // control dirty.
                    _StationTextBox.Text = Environment.MachineName;
                    _NumberTextBox.Enabled = false;
                    break;
                case StationType.Workstation:
                    _StationTextBox.Enabled = true;
                    _NumberTextBox.Enabled = false;
                    break;
                case StationType.RemoteWorkstation:
                    _StationTextBox.Enabled = true;
                    _NumberTextBox.Enabled = true;
                    break;
                case StationType.RemoteNumber:
                    _StationTextBox.Enabled = false;
                    _NumberTextBox.Enabled = true;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Plugin flags are set first, then every setting is written, and only then is
        /// PluginUpdated raised, so subscribers see the new values. Disabled text boxes are saved
        /// as well, and integrated security is stored as lower-case "true" or "false".
        /// </summary>
        public void Save()
        {
            _LinePlugin.Disabled = !_EnableCheckbox.Checked;    // this will disable or enable the wrapper, useful for third party IC's
            _LinePlugin.IsDefaultInterface = _DefaultLineCheckbox.Checked;

            // Save all the control settings to the Registry
            RegistryController.Instance.WriteCurrentUserValue(RegistryController.RegistrySetting.IntegratedSecurity.ToString(), this._SingleSignOn_CheckBox.Checked.ToString().ToLower());
            RegistryController.Instance.WriteCurrentUserValue(RegistryController.RegistrySetting.UserName.ToString(), this._UserTextBox.Text);
            RegistryController.Instance.WriteCurrentUserValue(RegistryController.RegistrySetting.Password.ToString(), this._PasswordTextBox.Text);
            // With no selection, the station type write is skipped and the previously stored value
            // stays in place.
            if (_StationTypeComboBox.SelectedItem != null)
                RegistryController.Instance.WriteCurrentUserValue(RegistryController.RegistrySetting.StationType.ToString(), this._StationTypeComboBox.SelectedItem.ToString());
            RegistryController.Instance.WriteCurrentUserValue(RegistryController.RegistrySetting.StationName.ToString(), this._StationTextBox.Text);
            RegistryController.Instance.WriteCurrentUserValue(RegistryController.RegistrySetting.Number.ToString(), this._NumberTextBox.Text);
            RegistryController.Instance.WriteCurrentUserValue(RegistryController.RegistrySetting.Server.ToString(), this._CICServerTextBox.Text);
			
            // The plugin itself is passed as the argument; nothing is raised when there are no
            // subscribers.
            if (_PluginUpdatedEvent != null)    // tell the plugin to reconnect to the new config
                _PluginUpdatedEvent(_LinePlugin);
        }

        #region IPluginConfiguration Members

        /// <summary>
        /// True once anything has been edited since construction, including edits made through the
        /// setters below.
        /// </summary>
        public bool Changed
        {
            get 
            {
                return _IsDirty;
            }
        }

        /// <summary>
        /// return the plugin name
        /// </summary>
        public string PluginName
        {
            get
            {
                return _LinePlugin.PluginName;
            }
        }

        /// <summary>
        /// set the checkbox Default state
        /// </summary>
        public bool DefaultPlugin
        {
            get
            {
                return _DefaultLineCheckbox.Checked;
            }
            // The CheckedChanged handler is attached, so setting a new value marks the control
            // dirty. Setting it to true also raises PluginDefault and forces the plugin enabled.
            set
            {
                _DefaultLineCheckbox.Checked = value;
            }
        }

        /// <summary>
        /// set the enable checkbox state
        /// </summary>
        public bool PluginEnabled
        {
            get
            {
                return _EnableCheckbox.Checked;
            }
            // A changed value runs the enable handler, which sets both the dirty flag and
            // PluginEnabledChanged.
            set
            {
                this._EnableCheckbox.Checked = value;
            }
        }

        /// <summary>
        /// Reports whether the enable box was toggled at least once after loading, not whether its
        /// final value differs from the plugin's Disabled flag.
        /// </summary>
        public bool PluginEnabledChanged
        {
            get
            {
                return _PluginEnabledChanged;
            }
        }

        /// <summary>
        /// Exposes the control itself; changes made through it run the same handlers as a user
        /// click.
        /// </summary>
        public CheckBox DefaultPluginCheckbox
        {
            get { return this._DefaultLineCheckbox; }
        }


        public CheckBox PluginEnabledCheckbox
        {
            get { return this._EnableCheckbox; }
        }

        #endregion

        #region proprties
        /// <summary>
        /// InitializeComponent creates the status label through this setter. The setter only
        /// replaces the field, so assigning a new label later does not place it in the status
        /// group.
        /// </summary>
        public Label LbStatus
        {
            get { return lbStatus; }
            set { lbStatus = value; }
        }
        #endregion

        // ***********************************************************
        //        GUI Events
        // ***********************************************************
        private void _EnableCheckbox_CheckedChanged(object sender, System.EventArgs e)
        {
            _IsDirty = true;
            _PluginEnabledChanged = true;
        }

        /// <summary>
        /// When the box becomes checked, PluginDefault is raised, and the enable box is then forced
        /// on. That forcing runs the enable handler and sets PluginEnabledChanged. The enable box
        /// stays locked while this line is the default, and unchecking unlocks it but leaves it
        /// checked.
        /// </summary>
        private void _DefaultLineCheckBox_CheckedChanged(object sender, System.EventArgs e)
        {
            _IsDirty = true;
            // The cast relies on this handler being wired only to a CheckBox.
            if (((CheckBox)sender).Checked == true && _PluginDefaultEvent != null)
                _PluginDefaultEvent(_LinePlugin);

            if (_DefaultLineCheckbox.Checked)
                _EnableCheckbox.Checked = true;

            _EnableCheckbox.Enabled = !_DefaultLineCheckbox.Checked;
        }

        /// <summary>
        /// Every configuration is accepted; no field is checked before Save.
        /// </summary>
        public bool Validate()
        {
            return true;
        }


        /// <summary>
        /// Wired only at the end of the constructor; it applies the enable rules for the new type
        /// before marking the control dirty.
        /// </summary>
        private void _StationTypeComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            this._StationTypeComboBox_EnableControls();
            this._IsDirty = true;
        }

        /// <summary>
        /// Handle the enabling and disabling of 
        /// the userName and password based upon
        /// the state of the SingleSignOn Button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _SingleSignOn_CheckBox_CheckedChanged(object sender, System.EventArgs e)
        {
            // The designer wires this handler; it also runs from the constructor when the stored
            // value is false.
            _IsDirty = true;
            _SingleSignOn_CheckBox_CheckChanged();
        }

        /// <summary>
        /// Shared by the click handler. It disables the credential boxes under integrated security
        /// and, when checked, fills the user name with Environment.UserName. That fill fires
        /// TextChanged once the text handlers are attached, and unchecking leaves the text as it
        /// is.
        /// </summary>
        private void _SingleSignOn_CheckBox_CheckChanged()
        {
            bool status = this._SingleSignOn_CheckBox.Checked;

            this._UserTextBox.Enabled = !status;
            this._PasswordTextBox.Enabled = !status;
            if (status)
                _UserTextBox.Text = Environment.UserName;
        }

        #region Dispose
        /// <summary>
        /// Standard dispose pattern: designer components are released only on an explicit dispose,
        /// and the base control always runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ucInInPlugin));
            this.pnInInLogo = new System.Windows.Forms.Panel();
            this._EnableCheckbox = new System.Windows.Forms.CheckBox();
            this._DefaultLineCheckbox = new System.Windows.Forms.CheckBox();
            this.grpHomes = new System.Windows.Forms.GroupBox();
            this.grpStatus = new System.Windows.Forms.GroupBox();
            this.LbStatus = new System.Windows.Forms.Label();
            this.grpLocation = new System.Windows.Forms.GroupBox();
            this._GrpUserInformation = new System.Windows.Forms.GroupBox();
            this._PasswordTextBox = new System.Windows.Forms.TextBox();
            this._UserTextBox = new System.Windows.Forms.TextBox();
            this._UserLabel = new System.Windows.Forms.Label();
            this._PasswordLabel = new System.Windows.Forms.Label();
            this._SingleSignOn_CheckBox = new System.Windows.Forms.CheckBox();
            this._GrpServerInformation = new System.Windows.Forms.GroupBox();
            this._CICServerTextBox = new System.Windows.Forms.TextBox();
            this._CICServerLabel = new System.Windows.Forms.Label();
            this._GrpUsername = new System.Windows.Forms.GroupBox();
            this._StationTypeLabel = new System.Windows.Forms.Label();
            this._StationTypeComboBox = new System.Windows.Forms.ComboBox();
            this._NumberTextBox = new System.Windows.Forms.TextBox();
            this._StationTextBox = new System.Windows.Forms.TextBox();
            this.PhoneLabel = new System.Windows.Forms.Label();
            this.StationLabel = new System.Windows.Forms.Label();
            this.grpHomes.SuspendLayout();
            this.grpStatus.SuspendLayout();
            this.grpLocation.SuspendLayout();
            this._GrpUserInformation.SuspendLayout();
            this._GrpServerInformation.SuspendLayout();
            this._GrpUsername.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnInInLogo
            // 
            this.pnInInLogo.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pnInInLogo.BackgroundImage")));
            this.pnInInLogo.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.pnInInLogo.Dock = System.Windows.Forms.DockStyle.Right;
            this.pnInInLogo.Location = new System.Drawing.Point(405, 16);
            this.pnInInLogo.Name = "pnInInLogo";
            this.pnInInLogo.Size = new System.Drawing.Size(94, 81);
            this.pnInInLogo.TabIndex = 15;
            // 
            // _EnableCheckbox
            // 
            this._EnableCheckbox.Location = new System.Drawing.Point(20, 28);
            this._EnableCheckbox.Name = "_EnableCheckbox";
            this._EnableCheckbox.Size = new System.Drawing.Size(142, 24);
            this._EnableCheckbox.TabIndex = 12;
            this._EnableCheckbox.Text = "Enable this plugin";
            this._EnableCheckbox.CheckedChanged += new System.EventHandler(this._EnableCheckbox_CheckedChanged);
            // 
            // _DefaultLineCheckbox
            // 
            this._DefaultLineCheckbox.Location = new System.Drawing.Point(20, 56);
            this._DefaultLineCheckbox.Name = "_DefaultLineCheckbox";
            this._DefaultLineCheckbox.Size = new System.Drawing.Size(142, 24);
            this._DefaultLineCheckbox.TabIndex = 12;
            this._DefaultLineCheckbox.Text = "Set as default line";
            this._DefaultLineCheckbox.CheckedChanged += new System.EventHandler(this._DefaultLineCheckBox_CheckedChanged);
            // 
            // grpHomes
            // 
            this.grpHomes.BackColor = System.Drawing.Color.Transparent;
            this.grpHomes.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.grpHomes.Controls.Add(this.pnInInLogo);
            this.grpHomes.Controls.Add(this._DefaultLineCheckbox);
            this.grpHomes.Controls.Add(this._EnableCheckbox);
            this.grpHomes.Dock = System.Windows.Forms.DockStyle.Top;
            this.grpHomes.Location = new System.Drawing.Point(8, 8);
            this.grpHomes.Name = "grpHomes";
            this.grpHomes.Size = new System.Drawing.Size(502, 100);
            this.grpHomes.TabIndex = 9;
            this.grpHomes.TabStop = false;
            this.grpHomes.Text = "Options";
            // 
            // grpStatus
            // 
            this.grpStatus.BackColor = System.Drawing.Color.Transparent;
            this.grpStatus.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.grpStatus.Controls.Add(this.LbStatus);
            this.grpStatus.Dock = System.Windows.Forms.DockStyle.Top;
            this.grpStatus.Location = new System.Drawing.Point(8, 108);
            this.grpStatus.Name = "grpStatus";
            this.grpStatus.Size = new System.Drawing.Size(502, 69);
            this.grpStatus.TabIndex = 9;
            this.grpStatus.TabStop = false;
            this.grpStatus.Text = "Status";
            // 
            // LbStatus
            // 
            this.LbStatus.Location = new System.Drawing.Point(20, 28);
            this.LbStatus.Name = "LbStatus";
            this.LbStatus.Size = new System.Drawing.Size(312, 23);
            this.LbStatus.TabIndex = 17;
            this.LbStatus.Text = "IC Status: ";
            this.LbStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // grpLocation
            // 
            this.grpLocation.BackColor = System.Drawing.Color.Transparent;
            this.grpLocation.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.grpLocation.Controls.Add(this._GrpServerInformation);
            this.grpLocation.Controls.Add(this._GrpUserInformation);
            this.grpLocation.Dock = System.Windows.Forms.DockStyle.Top;
            this.grpLocation.Location = new System.Drawing.Point(8, 177);
            this.grpLocation.Name = "grpLocation";
            this.grpLocation.Size = new System.Drawing.Size(502, 261);
            this.grpLocation.TabIndex = 10;
            this.grpLocation.TabStop = false;
            this.grpLocation.Text = "Logon Information";
            // 
            // _GrpUserInformation
            // 
            this._GrpUserInformation.Controls.Add(this._PasswordTextBox);
            this._GrpUserInformation.Controls.Add(this._UserTextBox);
            this._GrpUserInformation.Controls.Add(this._UserLabel);
            this._GrpUserInformation.Controls.Add(this._PasswordLabel);
            this._GrpUserInformation.Controls.Add(this._SingleSignOn_CheckBox);
            this._GrpUserInformation.Location = new System.Drawing.Point(6, 19);
            this._GrpUserInformation.Name = "_GrpUserInformation";
            this._GrpUserInformation.Size = new System.Drawing.Size(216, 236);
            this._GrpUserInformation.TabIndex = 5;
            this._GrpUserInformation.TabStop = false;
            this._GrpUserInformation.Text = "User Settings";
            // 
            // _PasswordTextBox
            // 
            this._PasswordTextBox.Location = new System.Drawing.Point(84, 108);
            this._PasswordTextBox.Name = "_PasswordTextBox";
            this._PasswordTextBox.PasswordChar = '*';
            this._PasswordTextBox.Size = new System.Drawing.Size(128, 20);
            this._PasswordTextBox.TabIndex = 14;
            // 
            // _UserTextBox
            // 
            this._UserTextBox.Location = new System.Drawing.Point(84, 76);
            this._UserTextBox.Name = "_UserTextBox";
            this._UserTextBox.Size = new System.Drawing.Size(128, 20);
            this._UserTextBox.TabIndex = 12;
            // 
            // _UserLabel
            // 
            this._UserLabel.Location = new System.Drawing.Point(12, 76);
            this._UserLabel.Name = "_UserLabel";
            this._UserLabel.Size = new System.Drawing.Size(72, 16);
            this._UserLabel.TabIndex = 11;
            this._UserLabel.Text = "Username:";
            this._UserLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // _PasswordLabel
            // 
            this._PasswordLabel.Location = new System.Drawing.Point(12, 108);
            this._PasswordLabel.Name = "_PasswordLabel";
            this._PasswordLabel.Size = new System.Drawing.Size(72, 16);
            this._PasswordLabel.TabIndex = 13;
            this._PasswordLabel.Text = "Password:";
            this._PasswordLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // _SingleSignOn_CheckBox
            // 
            this._SingleSignOn_CheckBox.Checked = true;
            this._SingleSignOn_CheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this._SingleSignOn_CheckBox.Location = new System.Drawing.Point(6, 33);
            this._SingleSignOn_CheckBox.Name = "_SingleSignOn_CheckBox";
            this._SingleSignOn_CheckBox.Size = new System.Drawing.Size(200, 16);
            this._SingleSignOn_CheckBox.TabIndex = 10;
            this._SingleSignOn_CheckBox.Text = "Current Windows Security Context";
            this._SingleSignOn_CheckBox.CheckedChanged += new System.EventHandler(this._SingleSignOn_CheckBox_CheckedChanged);
            // 
            // _GrpServerInformation
            // 
            this._GrpServerInformation.Controls.Add(this._CICServerTextBox);
            this._GrpServerInformation.Controls.Add(this._CICServerLabel);
            this._GrpServerInformation.Controls.Add(this._GrpUsername);
            this._GrpServerInformation.Location = new System.Drawing.Point(237, 19);
            this._GrpServerInformation.Name = "_GrpServerInformation";
            this._GrpServerInformation.Size = new System.Drawing.Size(259, 236);
            this._GrpServerInformation.TabIndex = 10;
            this._GrpServerInformation.TabStop = false;
            this._GrpServerInformation.Text = "Server Settings";
            // 
            // _CICServerTextBox
            // 
            this._CICServerTextBox.Location = new System.Drawing.Point(82, 29);
            this._CICServerTextBox.Name = "_CICServerTextBox";
            this._CICServerTextBox.Size = new System.Drawing.Size(128, 20);
            this._CICServerTextBox.TabIndex = 9;
            // 
            // _CICServerLabel
            // 
            this._CICServerLabel.Location = new System.Drawing.Point(10, 29);
            this._CICServerLabel.Name = "_CICServerLabel";
            this._CICServerLabel.Size = new System.Drawing.Size(72, 20);
            this._CICServerLabel.TabIndex = 8;
            this._CICServerLabel.Text = "CIC Server:";
            this._CICServerLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // _GrpUsername
            // 
            this._GrpUsername.Controls.Add(this._StationTypeLabel);
            this._GrpUsername.Controls.Add(this._StationTypeComboBox);
            this._GrpUsername.Controls.Add(this._NumberTextBox);
            this._GrpUsername.Controls.Add(this._StationTextBox);
            this._GrpUsername.Controls.Add(this.PhoneLabel);
            this._GrpUsername.Controls.Add(this.StationLabel);
            this._GrpUsername.Location = new System.Drawing.Point(3, 61);
            this._GrpUsername.Name = "_GrpUsername";
            this._GrpUsername.Size = new System.Drawing.Size(250, 160);
            this._GrpUsername.TabIndex = 10;
            this._GrpUsername.TabStop = false;
            this._GrpUsername.Text = "Default Station";
            // 
            // _StationTypeLabel
            // 
            this._StationTypeLabel.Location = new System.Drawing.Point(25, 38);
            this._StationTypeLabel.Name = "_StationTypeLabel";
            this._StationTypeLabel.Size = new System.Drawing.Size(72, 21);
            this._StationTypeLabel.TabIndex = 6;
            this._StationTypeLabel.Text = "Station Type";
            this._StationTypeLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // _StationTypeComboBox
            // 
            this._StationTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._StationTypeComboBox.Location = new System.Drawing.Point(97, 38);
            this._StationTypeComboBox.Name = "_StationTypeComboBox";
            this._StationTypeComboBox.Size = new System.Drawing.Size(128, 21);
            this._StationTypeComboBox.TabIndex = 7;
            // 
            // _NumberTextBox
            // 
            this._NumberTextBox.Location = new System.Drawing.Point(97, 102);
            this._NumberTextBox.Name = "_NumberTextBox";
            this._NumberTextBox.Size = new System.Drawing.Size(128, 20);
            this._NumberTextBox.TabIndex = 11;
            // 
            // _StationTextBox
            // 
            this._StationTextBox.Location = new System.Drawing.Point(97, 70);
            this._StationTextBox.Name = "_StationTextBox";
            this._StationTextBox.Size = new System.Drawing.Size(128, 20);
            this._StationTextBox.TabIndex = 9;
            // 
            // PhoneLabel
            // 
            this.PhoneLabel.Location = new System.Drawing.Point(25, 102);
            this.PhoneLabel.Name = "PhoneLabel";
            this.PhoneLabel.Size = new System.Drawing.Size(72, 20);
            this.PhoneLabel.TabIndex = 10;
            this.PhoneLabel.Text = "External Number";
            this.PhoneLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // StationLabel
            // 
            this.StationLabel.Location = new System.Drawing.Point(25, 70);
            this.StationLabel.Name = "StationLabel";
            this.StationLabel.Size = new System.Drawing.Size(72, 20);
            this.StationLabel.TabIndex = 8;
            this.StationLabel.Text = "Station Name";
            this.StationLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // ucInInPlugin
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.Controls.Add(this.grpLocation);
            this.Controls.Add(this.grpStatus);
            this.Controls.Add(this.grpHomes);
            this.DoubleBuffered = true;
            this.Name = "ucInInPlugin";
            this.Padding = new System.Windows.Forms.Padding(8);
            this.Size = new System.Drawing.Size(518, 453);
            this.grpHomes.ResumeLayout(false);
            this.grpStatus.ResumeLayout(false);
            this.grpLocation.ResumeLayout(false);
            this._GrpUserInformation.ResumeLayout(false);
            this._GrpUserInformation.PerformLayout();
            this._GrpServerInformation.ResumeLayout(false);
            this._GrpServerInformation.PerformLayout();
            this._GrpUsername.ResumeLayout(false);
            this._GrpUsername.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        #region localized strings
        /// <summary>
        /// Backing delegate for translation requests, managed by the same lock-free accessors as
        /// the other events.
        /// </summary>
        private ALVORIA.PluginInterfaces.Interfaces.LocalizedStringRequest _translationEvent = null;
        public event ALVORIA.PluginInterfaces.Interfaces.LocalizedStringRequest OnTranslationRequest
        {
            add
            {
                // Same compare-and-swap retry loop as the other events: combine, swap only if the
                // field is unchanged, otherwise retry from the newer value.
                ALVORIA.PluginInterfaces.Interfaces.LocalizedStringRequest _TransEventHandler = _translationEvent;
                ALVORIA.PluginInterfaces.Interfaces.LocalizedStringRequest _CompareEventHandler;
                do
                {
                    _CompareEventHandler = _TransEventHandler;
                    ALVORIA.PluginInterfaces.Interfaces.LocalizedStringRequest _NewConfigEventHandler = (ALVORIA.PluginInterfaces.Interfaces.LocalizedStringRequest)Delegate.Combine(_TransEventHandler, value);
                    _TransEventHandler = System.Threading.Interlocked.CompareExchange(ref _translationEvent, _NewConfigEventHandler, _TransEventHandler);

                } while (_TransEventHandler != _CompareEventHandler);
            }
            remove
            {
                // Removal counterpart; an absent handler leaves the delegate list as it was.
                ALVORIA.PluginInterfaces.Interfaces.LocalizedStringRequest _TransEventHandler = _translationEvent;
                ALVORIA.PluginInterfaces.Interfaces.LocalizedStringRequest _CompareEventHandler;
                do
                {
                    _CompareEventHandler = _TransEventHandler;
                    ALVORIA.PluginInterfaces.Interfaces.LocalizedStringRequest _NewConfigEventHandler = (ALVORIA.PluginInterfaces.Interfaces.LocalizedStringRequest)Delegate.Remove(_TransEventHandler, value);
                    _TransEventHandler = System.Threading.Interlocked.CompareExchange(ref _translationEvent, _NewConfigEventHandler, _TransEventHandler);
                } while (_TransEventHandler != _CompareEventHandler);
            }
        }

        #endregion

    }
}
