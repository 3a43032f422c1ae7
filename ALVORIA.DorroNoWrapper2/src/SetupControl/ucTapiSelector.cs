/*
 * Builds a WinForms settings page that lists the lines reported by DorroNoCtrl2, preselects the
 * stored one, and writes the extension and chosen line name back through the shared
 * RegistryController instance. The constructor sets the order: the registry root goes into the
 * singleton, the list is filled with an exact-match preselection, registry values fill the text
 * boxes and may override that selection by prefix, and then the change flag is cleared. IsValid,
 * StoreSelection and GetConfigString report the result through ISetupPlugin. SetMaintainanceMode
 * redirects writes to the current user, and SetUnregistered locks the page. Log lines from every
 * instance go through one static delegate.
 */
using ALVORIA.DorroNoWrapper2.SetupControl;
using ALVORIA.DorroNoWrapper2.SetupControl.Controller;
using ALVORIA.PluginInterfaces.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ALVORIA.DorroNoWrapper2.SetupControl
{
    /// <summary>
    /// Settings page that lists the reachable telephone lines, test-dials the chosen one and stores
    /// line name and extension under the given registry root.
    /// </summary>
    public class ucTapiSelector : UserControl, ISetupPlugin
    {
        public event LocalizedStringRequest OnTranslationRequest;
        /// <summary>
        /// Lines are filled before the registry values, so SelectFromString has list items to match
        /// against; swapping the two calls would leave nothing selected.
        /// </summary>
        public ucTapiSelector(string inDllLocation, string inTypeName, string regRoot)
        {
            #region Speed start
            // Logged before InitializeComponent, so it reaches only handlers already added to the
            // static OnLogMessage event.
            SendLogService("ucTapiSelector(string inDllLocation, string inTypeName, string regRoot)");
            InitializeComponent();
            SendLogService("Registryroot: " + regRoot);
            RegistryRoot = regRoot;
            // The singleton's root is set before FillLines and FillFromRegistry read registry
            // values through that same instance.
            RegistryController.Instance.RegistryRoot = regRoot;

            SendLogService("FillLines");
            FillLines();
            SendLogService("FillFromRegistry");
            FillFromRegistry();
            SendLogService("Location: " + inDllLocation);
            // These two values are used only by GetConfigString, so assigning them after the list
            // is filled changes nothing in the filling.
            m_DllLocation = inDllLocation;
            SendLogService("TypeName: " + inTypeName);
            m_TypeName = inTypeName;
            // Reset last, because selecting items while filling raises SelectedIndexChanged, which
            // sets this flag to true.
            PluginEnabledChanged = false;
            #endregion
        }

        #region Events
        /// <summary>
        /// Static, so one subscription to OnLogMessage receives log lines from every instance,
        /// including those written during construction.
        /// </summary>
        static LogEventHandler SendLoggingService;
        /// <summary>
        /// event thrown whenever log service is available.
        /// </summary>
        public static event LogEventHandler OnLogMessage
        {
            // Delegate.Combine returns the added delegate when the current value is null, so the
            // first subscriber needs no special case.
            add { SendLoggingService = (LogEventHandler)Delegate.Combine(SendLoggingService, value); }
            // Delegate.Remove returns null once the last handler is removed, which the null check
            // in SendLogService then catches.
            remove { SendLoggingService = (LogEventHandler)Delegate.Remove(SendLoggingService, value); }
        }

        void SendLogService(string logContent)
        {
            if (SendLoggingService != null)
            {
                // The sender is always null; subscribers get only the text.
                SendLoggingService(null, logContent);
            }
        }
        #endregion
        #region ISetupPlugin Interface
        bool m_UnRegistered;
        string m_DllLocation = string.Empty;
        string m_TypeName = string.Empty;
        private string registryRoot;
        /// <summary>
        /// The constructor copies this root into the RegistryController singleton once; setting the
        /// property later updates only this field, not the singleton.
        /// </summary>
        public string RegistryRoot { get { return registryRoot; } set { registryRoot = value; } }
        /// <summary>
        /// In maintenance mode StoreSelection writes to the current user instead of the local
        /// machine, and the enabled and default boxes are hidden.
        /// </summary>
        public void SetMaintainanceMode()
        {
            // Hiding the boxes keeps their Checked values, so IsValid and GetConfigString still
            // read them.
            maintainenceMode = true;
            this.chkEnabled.Visible = false;
            this.chkDefault.Visible = false;
        }

        bool pluginEnablereaChanged;
        /// <summary>
        /// The public setter lets a caller clear the flag after acting on a change; outside the
        /// constructor this class only ever sets it to true.
        /// </summary>
        public bool PluginEnabledChanged { get { return pluginEnablereaChanged; } set { pluginEnablereaChanged = value; } }
        /// <summary>
        /// Set only by SetMaintainanceMode and never cleared, so it chooses the branch of every
        /// later StoreSelection call.
        /// </summary>
        bool maintainenceMode;
        #endregion
        #region Methods
        /// <summary>
        /// Each list item carries the line id in Tag; GetSelectedLineId casts it back to int, so
        /// Tag must stay an int.
        /// </summary>
        private void FillLines()
        {
            SendLogService("Start FillLines");
            // This read is separate from the line_name2 lookup in FillFromRegistry, which runs
            // afterwards and can replace the selection made here.
            string existingLineName = RegistryController.Instance.RegisteredLineName;

            SendLogService("Existing line name: " + existingLineName);
            ListViewItem defaultItem = null;
            SendLogService("Instantiating DorroNo");
            // A local instance used only to enumerate lines; TestLine creates its own, so no
            // DorroNoCtrl2 is kept in a field.
            DorroNoCtrl2 dorroNoCtrl = new DorroNoCtrl2(null, string.Empty);
            SendLogService("Acquiring lines");

            Dictionary<string, int> allLines = new Dictionary<string, int>();
            if (dorroNoCtrl != null)
            {
                allLines = dorroNoCtrl.GetLines();
            } else
            {
                SendLogService("error Instantiating DorroNo");
            }
            // Keys become the item texts and values become the ids in Tag; because the list sorts
            // ascending, display order follows the names rather than the dictionary order.
            foreach (KeyValuePair<string, int> line in allLines)
            {
                SendLogService("available: " + line.Key);
                try
                {
                    // A failing add is swallowed so one bad entry does not stop the rest of the
                    // list.
                    ListViewItem lvi = lv_Lines.Items.Add(line.Key, 0);
                    lvi.Tag = line.Value;
                    // Exact match here, unlike the prefix match in SelectFromString.
                    if (existingLineName == line.Key)
                    {
                        defaultItem = lvi;
                    }
                    SendLogService(StringLookup.cq(1579084087) + line.Value);
                }
                catch
                {
                }
            }
            SendLogService("highlighting applicable item");
            // With no exact match nothing is selected here, and FillFromRegistry may still select
            // an item by prefix.
            if (defaultItem != null)
            {
                defaultItem.Selected = true;
            }
        }

        
        /// <summary>
        /// The line name is looked up in the user registry first, then in the machine registry when
        /// the user value is null or empty.
        /// </summary>
        private void FillFromRegistry()
        {
            SendLogService("Fill from registry...");
            // The three code boxes are read-only, so these values are only shown; StoreSelection
            // writes back only the extension.
            txt_GlobalOZ.Text = RegistryController.Instance.OutsideAccess;
            txt_AreaCode.Text = RegistryController.Instance.AreaCode;
            txt_CountryCode.Text = RegistryController.Instance.CountryCode;
            txt_Extension.Text = RegistryController.Instance.RegisteredExtension;
            // line_name2 is the same value name StoreSelection writes the chosen line to, read
            // here under the same root.
            string existingLineName = RegistryController.Instance.ReadRegistryKey(RegistryController.RegistryValueName.line_name2.ToString(), registryRoot);
            if (string.IsNullOrEmpty(existingLineName))
            {
                existingLineName = RegistryController.Instance.ReadRegistryKeyLM(RegistryController.RegistryValueName.line_name2.ToString(), registryRoot);
            }
            // Because this runs after FillLines, a stored name replaces the exact-match choice
            // made there; with no stored name, that choice stays.
            SelectFromString(existingLineName);
            SendLogService("...done!");
        }
        
        /// <summary>
        /// Matches by prefix and selects the first match only, so a stored "Line 1" listed before
        /// "Line 10" selects "Line 1". Null or empty input leaves the current selection untouched.
        /// </summary>
        private void SelectFromString(string inSelectedLineName)
        {
            if (string.IsNullOrEmpty(inSelectedLineName))
                return;
            bool found = false;
            // Every item is visited, so earlier non-matching items and all items after the first
            // match end up deselected.
            for (int i = 0; i < lv_Lines.Items.Count; i++)
            {
                // IndexOf without a comparison argument is culture-sensitive and case-sensitive.
                if (!found && lv_Lines.Items[i].Text.IndexOf(inSelectedLineName) == 0)
                {
                    lv_Lines.Items[i].Selected = true;
                    found = true;
                }
                else
                {
                    lv_Lines.Items[i].Selected = false;
                }
            }
        }

        /// <summary>
        /// Returns the first selected item's text, or an empty string when nothing is selected;
        /// StoreSelection uses the empty string to skip writing the line name.
        /// </summary>
        private string GetSelectedLineName()
        {
            string selectedLineName = String.Empty;
            for (int i = 0; i < lv_Lines.Items.Count; i++)
            {
                if (lv_Lines.Items[i].Selected)
                {
                    selectedLineName = lv_Lines.Items[i].Text;
                    break;
                }
            }
            return selectedLineName;
        }

        /// <summary>
        /// Returns -1 when nothing is selected; TestLine treats any negative id as no selection.
        /// </summary>
        private int GetSelectedLineId()
        {
            // Same scan as GetSelectedLineName, but it returns the id kept in Tag instead of the
            // text.
            for (int i = 0; i < lv_Lines.Items.Count; i++)
            {
                if (lv_Lines.Items[i].Selected)
                {
                    return (int)lv_Lines.Items[i].Tag;
                }
            }
            return -1;
        }

        /// <summary>
        /// With showMessages false, the caller gets only the boolean and no dialog appears.
        /// </summary>
        private bool TestLine(bool showMessages)
        {
            int myselection = GetSelectedLineId();
            if (myselection > -1)
            {
                // A fresh instance whose lines are enumerated before ActivateLine; the id comes
                // from the list built in FillLines.
                DorroNoCtrl2 _tmpTele = new DorroNoCtrl2(null, string.Empty);
                _tmpTele.GetLines();
                // The result of ActivateLine alone decides the outcome; on false, the failure box
                // is shown with an error caption when messages are on.
                if (_tmpTele.ActivateLine(myselection))
                {
                    if (showMessages)
                    {
                        MessageBox.Show(Strings.MSG_TAPI_TEST_SUCCESS);
                    }
                    return true;
                }
                else
                {
                    if (showMessages)
                    {
                        MessageBox.Show(Strings.MSG_TAPI_TEST_FAIL, Strings.ERR_FATALERROR);
                    }
                }
            }
            // Also false when no line is selected, and then no message is shown.
            return false;
        }

        private void btn_TestTAPIDialing_Click(object sender, EventArgs e)
        {
            // The result is ignored; the message boxes are the only feedback for the button.
            TestLine(true);
        }
        #endregion
        #region ISetupPlugin Members

        /// <summary>
        /// An empty selection writes only the extension and keeps the stored line name. Maintenance
        /// mode writes the extension twice, at regRoot and at the default location.
        /// </summary>
        public void StoreSelection(string regRoot)
        {
            // The branches differ in hive, and the maintenance branch adds writes at the default
            // location.
            if (maintainenceMode)
            {
                RegistryController.Instance.WriteCurrentUserValueAt(RegistryController.RegistryValueName.own_number2.ToString(), txt_Extension.Text, regRoot);
                RegistryController.Instance.WriteCurrentUserValue(RegistryController.RegistryValueName.own_number2.ToString(), txt_Extension.Text);
                string selectedLineName = GetSelectedLineName();
                // The line name and numOfLines are written only together, and numOfLines is always
                // "1" because one line can be chosen.
                if (selectedLineName != String.Empty)
                {
                    RegistryController.Instance.WriteCurrentUserValueAt(RegistryController.RegistryValueName.line_name2.ToString(), selectedLineName, regRoot);
                    // numOfLines goes to the default location, not regRoot, in both branches.
                    RegistryController.Instance.WriteCurrentUserValue(RegistryController.RegistryValueName.numOfLines.ToString(), "1");
                }
            }
            else
            {
                // Outside maintenance mode the extension is written only at regRoot in the local
                // machine hive.
                RegistryController.Instance.WriteLocalMachineValueAt(RegistryController.RegistryValueName.own_number2.ToString(), txt_Extension.Text, regRoot);
                string selectedLineName = GetSelectedLineName();
                if (selectedLineName != String.Empty)
                {
                    RegistryController.Instance.WriteLocalMachineValueAt(RegistryController.RegistryValueName.line_name2.ToString(), selectedLineName, regRoot);
                    RegistryController.Instance.WriteLocalMachineValue(RegistryController.RegistryValueName.numOfLines.ToString(), "1");
                }

            }



        }

        public string GetConfigString()
        {
            // Format "dll|type|flag|default". The third field is the inverse of IsEnabled: an
            // enabled plugin writes "False", and a disabled one writes "True".
            return m_DllLocation + "|" + m_TypeName + "|" + ((IsEnabled == true) ? false : true).ToString() + "|" + IsDefault.ToString();
        }

        public UserControl UserCtrl()
        {
            // Returns this instance itself, so changes made on the returned control are what
            // IsValid and StoreSelection later read.
            return this;
        }

        public bool IsEnabled
        {
            get
            {
                return this.chkEnabled.Checked;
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
        /// Unregistered or disabled plugins always pass. Otherwise a selected line is required, and
        /// the message box is shown on each failing read of this property.
        /// </summary>
        public bool IsValid
        {
            get
            {
                
                // SetUnregistered also unchecks chkEnabled, so the next test would pass as well;
                // this flag keeps the result independent of the box.
                if (m_UnRegistered)
                    return true;
                if (chkEnabled.Checked == false)
                {
                    return true;
                }
                // Counts matches rather than stopping at the first one; with MultiSelect off, the
                // count is 0 or 1.
                int selectionCounter = 0;
                for (int i = 0; i < lv_Lines.Items.Count; i++)
                {
                    if (lv_Lines.Items[i].Selected)
                    {
                        selectionCounter++;
                    }
                }
                if (selectionCounter == 0)
                { MessageBox.Show(Strings.MSG_ERROR_CHOOSE_TAPI_LINE_FIRST); }
                return selectionCounter > 0;

            }
        }
        #endregion

        #region CallManager methods
        /// <summary>
        /// Clears and locks every input; IsValid returns true from then on.
        /// </summary>
        public void SetUnregistered()
        {
            // Default is cleared before enabled; the CheckedChanged handlers would clear default
            // anyway once enabled goes false, so both boxes end unchecked.
            this.chkDefault.Checked = false;
            this.chkDefault.Enabled = false;
            this.chkEnabled.Checked = false;
            this.chkEnabled.Enabled = false;
            this.lv_Lines.Enabled = false;
            this.btn_TestTAPIDialing.Enabled = false;
            this.txt_Extension.Enabled = false;
            m_UnRegistered = true;
        }
        #endregion

        private void lv_Lines_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedIndexChanged fires for deselection as well as selection, so any change to
            // the selection sets the flag.
            PluginEnabledChanged = true;
        }
        /// <summary>
        /// Together with chkDefault_CheckedChanged this keeps default implying enabled: clearing
        /// enabled clears default, and setting default sets enabled.
        /// </summary>
        private void chkEnabled_CheckedChanged(object sender, EventArgs e)
        {
            // Setting chkDefault here raises its handler, which does nothing because the new value
            // is false, so the two handlers cannot loop.
            if (chkEnabled.Checked == false)
                chkDefault.Checked = false;
        }

        private void chkDefault_CheckedChanged(object sender, EventArgs e)
        {
            // Setting enabled to true leaves default alone in the other handler, so this chain
            // also ends after one step.
            if (chkDefault.Checked)
                chkEnabled.Checked = true;
        }

        #region Designer
        private IContainer components;
        private GroupBox grp_Settings;
        private CheckBox chkEnabled;
        private CheckBox chkDefault;
        private Button btn_TestTAPIDialing;
        private TextBox txt_AreaCode;
        private Label lbl_AreaCode;
        private TextBox txt_Extension;
        private Label lbl_Extension;
        private TextBox txt_CountryCode;
        private Label lbl_CountryCode;
        private TextBox txt_GlobalOZ;
        private Label lbl_GlobalOZ;
        private GroupBox grp_Lines;
        /// <summary>
        /// MultiSelect is off, so the selection loops above find at most one item.
        /// </summary>
        private ListView lv_Lines;
        private ColumnHeader col_LineName;

        /// <summary>
        /// Only components is disposed here; the child controls are released by the base control's
        /// disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the page with the lines list docked left and the settings group filling the
        /// rest; the area, country and outside-access boxes are read-only, and the extension box
        /// and its label start hidden.
        /// </summary>
        private void InitializeComponent()
        {
            this.grp_Settings = new GroupBox();
            this.chkEnabled = new CheckBox();
            this.chkDefault = new CheckBox();
            this.btn_TestTAPIDialing = new Button();
            this.txt_AreaCode = new TextBox();
            this.lbl_AreaCode = new Label();
            this.txt_Extension = new TextBox();
            this.lbl_Extension = new Label();
            this.txt_CountryCode = new TextBox();
            this.lbl_CountryCode = new Label();
            this.txt_GlobalOZ = new TextBox();
            this.lbl_GlobalOZ = new Label();
            this.grp_Lines = new GroupBox();
            this.lv_Lines = new ListView();
            this.col_LineName = new ColumnHeader();
            this.grp_Settings.SuspendLayout();
            this.grp_Lines.SuspendLayout();
            this.SuspendLayout();
            // 
            // grp_Settings
            // 
            this.grp_Settings.Controls.Add(this.chkEnabled);
            this.grp_Settings.Controls.Add(this.chkDefault);
            this.grp_Settings.Controls.Add(this.btn_TestTAPIDialing);
            this.grp_Settings.Controls.Add(this.txt_AreaCode);
            this.grp_Settings.Controls.Add(this.lbl_AreaCode);
            this.grp_Settings.Controls.Add(this.txt_Extension);
            this.grp_Settings.Controls.Add(this.lbl_Extension);
            this.grp_Settings.Controls.Add(this.txt_CountryCode);
            this.grp_Settings.Controls.Add(this.lbl_CountryCode);
            this.grp_Settings.Controls.Add(this.txt_GlobalOZ);
            this.grp_Settings.Controls.Add(this.lbl_GlobalOZ);
            this.grp_Settings.Dock = DockStyle.Fill;
            this.grp_Settings.Font = new Font(StringLookup.cq(1579073561), 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.grp_Settings.Location = new Point(175, 3);
            this.grp_Settings.Name = StringLookup.cq(1579085380);
            this.grp_Settings.Size = new Size(312, 290);
            this.grp_Settings.TabIndex = 4;
            this.grp_Settings.TabStop = false;
            this.grp_Settings.Text = StringLookup.cq(1579085406);
            // 
            // chkEnabled
            // 
            this.chkEnabled.AutoSize = true;
            this.chkEnabled.Location = new Point(22, 172);
            this.chkEnabled.Name = StringLookup.cq(1579085491);
            this.chkEnabled.Size = new Size(210, 17);
            this.chkEnabled.TabIndex = 22;
            this.chkEnabled.Text = StringLookup.cq(1579085442);
            this.chkEnabled.UseVisualStyleBackColor = true;
            this.chkEnabled.CheckedChanged += new EventHandler(this.chkEnabled_CheckedChanged);
            // 
            // chkDefault
            // 
            this.chkDefault.AutoSize = true;
            this.chkDefault.Location = new Point(22, 206);
            this.chkDefault.Name = StringLookup.cq(1579074287);
            this.chkDefault.Size = new Size(217, 17);
            this.chkDefault.TabIndex = 21;
            this.chkDefault.Text = StringLookup.cq(1579085541);
            this.chkDefault.UseVisualStyleBackColor = true;
            this.chkDefault.CheckedChanged += new EventHandler(this.chkDefault_CheckedChanged);
            // 
            // btn_TestTAPIDialing
            // 
            this.btn_TestTAPIDialing.BackColor = SystemColors.Control;
            this.btn_TestTAPIDialing.Location = new Point(191, 254);
            this.btn_TestTAPIDialing.Name = StringLookup.cq(1579085523);
            this.btn_TestTAPIDialing.Size = new Size(112, 23);
            this.btn_TestTAPIDialing.TabIndex = 20;
            this.btn_TestTAPIDialing.Text = StringLookup.cq(1579085601);
            this.btn_TestTAPIDialing.UseVisualStyleBackColor = false;
            this.btn_TestTAPIDialing.Click += new EventHandler(this.btn_TestTAPIDialing_Click);
            // 
            // txt_AreaCode
            // 
            this.txt_AreaCode.Font = new Font(StringLookup.cq(1579073561), 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.txt_AreaCode.Location = new Point(233, 80);
            this.txt_AreaCode.Name = StringLookup.cq(1579085613);
            this.txt_AreaCode.ReadOnly = true;
            this.txt_AreaCode.Size = new Size(69, 21);
            this.txt_AreaCode.TabIndex = 18;
            // 
            // lbl_AreaCode
            // 
            this.lbl_AreaCode.Font = new Font(StringLookup.cq(1579073561), 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.lbl_AreaCode.Location = new Point(19, 80);
            this.lbl_AreaCode.Name = StringLookup.cq(1579085572);
            this.lbl_AreaCode.Size = new Size(205, 16);
            this.lbl_AreaCode.TabIndex = 17;
            this.lbl_AreaCode.Text = StringLookup.cq(1579085594);
            // 
            // txt_Extension
            // 
            this.txt_Extension.Font = new Font(StringLookup.cq(1579073561), 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.txt_Extension.Location = new Point(233, 104);
            this.txt_Extension.Name = StringLookup.cq(1579085687);
            this.txt_Extension.Size = new Size(69, 21);
            this.txt_Extension.TabIndex = 16;
            this.txt_Extension.Visible = false;
            // 
            // lbl_Extension
            // 
            this.lbl_Extension.Font = new Font(StringLookup.cq(1579073561), 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.lbl_Extension.Location = new Point(19, 104);
            this.lbl_Extension.Name = StringLookup.cq(1579085637);
            this.lbl_Extension.Size = new Size(196, 16);
            this.lbl_Extension.TabIndex = 15;
            this.lbl_Extension.Text = StringLookup.cq(1579085656);
            this.lbl_Extension.Visible = false;
            // 
            // txt_CountryCode
            // 
            this.txt_CountryCode.Font = new Font(StringLookup.cq(1579073561), 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.txt_CountryCode.Location = new Point(233, 56);
            this.txt_CountryCode.Name = StringLookup.cq(1579085755);
            this.txt_CountryCode.ReadOnly = true;
            this.txt_CountryCode.Size = new Size(69, 21);
            this.txt_CountryCode.TabIndex = 14;
            // 
            // lbl_CountryCode
            // 
            this.lbl_CountryCode.Font = new Font(StringLookup.cq(1579073561), 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.lbl_CountryCode.Location = new Point(19, 56);
            this.lbl_CountryCode.Name = StringLookup.cq(1579085713);
            this.lbl_CountryCode.Size = new Size(205, 16);
            this.lbl_CountryCode.TabIndex = 13;
            this.lbl_CountryCode.Text = StringLookup.cq(1579085802);
            // 
            // txt_GlobalOZ
            // 
            this.txt_GlobalOZ.Font = new Font(StringLookup.cq(1579073561), 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.txt_GlobalOZ.Location = new Point(233, 32);
            this.txt_GlobalOZ.Name = StringLookup.cq(1579085770);
            this.txt_GlobalOZ.ReadOnly = true;
            this.txt_GlobalOZ.Size = new Size(69, 21);
            this.txt_GlobalOZ.TabIndex = 12;
            // 
            // lbl_GlobalOZ
            // 
            this.lbl_GlobalOZ.Font = new Font(StringLookup.cq(1579073561), 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.lbl_GlobalOZ.Location = new Point(19, 32);
            this.lbl_GlobalOZ.Name = StringLookup.cq(1579085791);
            this.lbl_GlobalOZ.Size = new Size(168, 16);
            this.lbl_GlobalOZ.TabIndex = 11;
            this.lbl_GlobalOZ.Text = StringLookup.cq(1579084850);
            // 
            // grp_Lines
            // 
            this.grp_Lines.Controls.Add(this.lv_Lines);
            this.grp_Lines.Dock = DockStyle.Left;
            this.grp_Lines.Font = new Font(StringLookup.cq(1579073561), 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.grp_Lines.Location = new Point(3, 3);
            this.grp_Lines.Name = StringLookup.cq(1579084811);
            this.grp_Lines.Padding = new Padding(8);
            this.grp_Lines.Size = new Size(172, 290);
            this.grp_Lines.TabIndex = 3;
            this.grp_Lines.TabStop = false;
            this.grp_Lines.Text = StringLookup.cq(1579084824);
            // 
            // lv_Lines
            // 
            this.lv_Lines.Columns.AddRange(new ColumnHeader[] { this.col_LineName });
            this.lv_Lines.Dock = DockStyle.Fill;
            this.lv_Lines.HideSelection = false;
            this.lv_Lines.Location = new Point(8, 22);
            this.lv_Lines.MultiSelect = false;
            this.lv_Lines.Name = StringLookup.cq(1579084908);
            this.lv_Lines.Size = new Size(156, 260);
            this.lv_Lines.Sorting = SortOrder.Ascending;
            this.lv_Lines.TabIndex = 0;
            this.lv_Lines.UseCompatibleStateImageBehavior = false;
            this.lv_Lines.View = View.Details;
            this.lv_Lines.SelectedIndexChanged += new EventHandler(this.lv_Lines_SelectedIndexChanged);
            // 
            // col_LineName
            // 
            this.col_LineName.Text = StringLookup.cq(1579084926);
            this.col_LineName.Width = 230;
            // 
            // ucTapiSelector
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.Controls.Add(this.grp_Settings);
            this.Controls.Add(this.grp_Lines);
            this.Font = new Font(StringLookup.cq(1579073561), 8.25F);
            this.Name = StringLookup.cq(1579084873);
            this.Padding = new Padding(3);
            this.Size = new Size(490, 296);
            this.grp_Settings.ResumeLayout(false);
            this.grp_Settings.PerformLayout();
            this.grp_Lines.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
