/*
 * Builds a setup panel that lists the installed telephone lines from DorroNoCtrl, shows dialling
 * values read through RegistryController, and writes the chosen line and own number back through
 * it, plus a small modal form for picking one name from a supplied list. The panel's constructor
 * runs a fixed sequence: build the controls, set the registry root on the panel and on
 * RegistryController, fill the line list, then select the stored line. Each list item carries its
 * LineID in Tag, which GetLineId reads when the Test button or a power resume activates the line
 * through a new DorroNoCtrl. StoreSelection picks the HKCU or HKLM setters by maintenance mode,
 * and GetConfigString joins the DLL location, type name and both check-box states with "|".
 * Progress is reported only through the static OnLogMessage event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using ALVORIA.DorroNoWrapper.SetupControl.Controller;
using ALVORIA.PluginInterfaces.Interfaces;
using ALVORIA.SimulationWrapper;

namespace ALVORIA.DorroNoWrapper.SetupControl
{
    /// <summary>
    /// Setup panel for the TAPI line plugin. It lists lines, shows dialling settings read from the
    /// registry, saves the chosen line and extension, and reports enable/default state as a config
    /// string.
    /// </summary>
    public class ucTapiSelector : UserControl, ISetupPlugin
    {
        // save assembly and classname for detail setup
        private string m_dllLocation = string.Empty;

        /// <summary>
        /// Set once in the constructor and returned only as the second field of GetConfigString.
        /// </summary>
        private string m_typeName = string.Empty;

        /// <summary>
        /// Set by SetUnregistered and never cleared here; while true, IsValid returns true without
        /// checking the line list.
        /// </summary>
        private bool m_unregistered;

        /// <summary>
        /// Set by SetMaintainanceMode and never cleared here; StoreSelection uses it to choose the
        /// HKCU setters over the HKLM ones.
        /// </summary>
        private bool m_maintainanceMode;

        /// <summary>
        /// The constructor resets this to false as its last step; only the mouse-up handler sets it
        /// to true.
        /// </summary>
        private bool m_pluginEnabledChanged;

        /// <summary>
        /// DisplaySettings passes this root when it reads line_name, so it must be set before
        /// DisplaySettings runs.
        /// </summary>
        private string m_registryRoot;

        private IContainer components;

        private GroupBox lineGroup;

        private CheckBox chkBxActive;

        private CheckBox chkBxDefault;

        private Button BtnTestLine;

        private TextBox txtBxAreaCode;

        private Label lblAreaCode;

        private TextBox txtBxOwnNumber;

        private Label lblOwnNumber;

        private TextBox txtBxCountryCode;

        private Label lblCountryCode;

        private TextBox txtBxDial;

        private Label lblDial;

        private GroupBox radLineGroup;

        /// <summary>
        /// Item Text is the line name and Tag the boxed int LineID; MultiSelect is off and items
        /// are sorted ascending by name.
        /// </summary>
        private ListView lvwRadioLine;

        private ColumnHeader chLine;

        /// <summary>
        /// Registry root must be set on both this control and RegistryController before GetLines
        /// and DisplaySettings, because both read settings through it.
        /// </summary>
        public ucTapiSelector(string inDllLocation, string inTypeName, string regRoot)
        {
            // InitializeComponent must be called before any other calls to the controll
            Log("Started initialize TAPI user control...");

            // GetLines and DisplaySettings write into controls created here, so the logging above
            // is the only step that may come before it.
            this.InitializeComponent();

            Log("Registry root: " + regRoot);
            // Both roots are set before GetLines; m_refreshList reads the registered line name
            // through RegistryController before the list is built.
            this.RegistryRoot = regRoot;
            RegistryController.Instance.RegistryRoot = regRoot;

            // gets a list with all available lines
            Log("Get list of lines");

            // GetLines fills the list on this thread before DisplaySettings below selects the
            // stored line in it.
            GetLines();

            // display already selected line and params
            Log("Display settings");

            // Runs after GetLines so CheckListViewItem can find the stored line among the loaded
            // items.
            DisplaySettings();

            // save asm and class names
            Log("Line DLL location: " + inDllLocation);
            // Stored after the list is built, so an exception from GetLines or DisplaySettings
            // leaves these fields empty.
            m_dllLocation = inDllLocation;

            Log("Line class: " + inTypeName);
            m_typeName = inTypeName;

            // no changes have been made to the control
            this.PluginEnabledChanged = false;
        }

        // Startup log event handler, for logging interface
        public static event LogEventHandler OnLogMessage;

        // Startup translation request event handler, for translation interface
        public event LocalizedStringRequest OnTranslationRequest;

        // gets a list of all available lines
        private async void GetLines()
        {
            // The list is filled by a task run synchronously on the UI thread, and any exception
            // from m_refreshList comes back through the await in this async void method.
            Task task = new Task(delegate
            {
                // Runs inline on the calling thread, so all list items exist before the
                // constructor continues.
                m_refreshList();
            });
            // RunSynchronously completes the task before returning, so the await that follows does
            // not yield.
            task.RunSynchronously();
            // An exception from m_refreshList is rethrown here and, since the method is async
            // void, raised on the synchronization context, not returned to the constructor.
            await task;
        }

        private void Log(string message)
        {
            // Static event, so one subscriber receives messages from every instance; with no
            // subscriber the message is dropped.
            if (ucTapiSelector.OnLogMessage != null)
            {
                // The sender is passed as null, so subscribers cannot tell which instance logged.
                ucTapiSelector.OnLogMessage(null, message);
            }
        }

        // Gets and sets the registry root
        public string RegistryRoot
        {
            get
            {
                return this.m_registryRoot;
            }
            set
            {
                this.m_registryRoot = value;
            }
        }

        // Activates maintenance mode of the setup plugin
        public void SetMaintainanceMode()
        {
            // hide check boxes
            this.m_maintainanceMode = true;
            // Hiding the boxes keeps their checked state, so IsEnabled, IsDefault and
            // GetConfigString still report it.
            this.chkBxActive.Visible = false;
            this.chkBxDefault.Visible = false;
        }

        // Gets the installed lines of the given control
        public Dictionary<string, int> MyTrickyMehthod(DorroNoCtrl ctrl)
        {
            // Returns the controller's line map unchanged; keys are line names and values their
            // LineIDs.
            return ctrl.GetLines();
        }

        public string MojaMetoda(int i)
        {
            // Appends " ha" to the number, so 5 gives "5 ha".
            return i.ToString() + " ha";
        }

        public string MojaMetoda2()
        {
            // Returns a fixed string.
            return "ta vrijednost je iz ALVORIA.Backend Assmebly";
        }

        /// <summary>
        /// Fills the line list from the DorroNo wrapper. Item text is the line name and Tag holds
        /// its LineID as an int, which GetLineId later unboxes.
        /// </summary>
        private void m_refreshList()
        {
            // Builds its own DorroNoCtrl, so the line map does not depend on CalloutTapi3Ctrl in
            // UIController.
            Log("TAPI: starting to load installed TAPI lines");

            // get registered line name
            string registeredLineName = RegistryController.Instance.RegisteredLineName;

            Log("TAPI: registered TAPI line: " + registeredLineName);

            // define list item to temporary store the registered line
            ListViewItem registeredItem = null;

            Log("TAPI: creating DorroNoCtrl...");

            // retrieve list of TAPI lines (DorroNo wrapper)
            DorroNoCtrl ctrl = new DorroNoCtrl(null, String.Empty);

            Log("TAPI: DorroNoCtrl created");

            // get installed TAPI lines (DorroNo wrapper), get names and LineIDs
            Dictionary<string, int> lines = new Dictionary<string, int>();
            if (ctrl != null)
            {
                // Dictionary keys are unique, so each line name appears at most once in the list.
                lines = ctrl.GetLines();
            }
            else
            {
                Log("DorroNoCtrl is null");
            }

            // An empty dictionary leaves the list empty, and no line is then selected.
            foreach (KeyValuePair<string, int> linePair in lines)
            {
                Log("TAPI: line: ID: " + linePair.Key);
                try
                {
                    // A failure adding one line is swallowed so the remaining lines still load.
                    ListViewItem current = lvwRadioLine.Items.Add(linePair.Key, 0);

                    // set LineID as a tag of the list item
                    current.Tag = linePair.Value;

                    // Exact name match against the registered line; only the last matching item is
                    // kept.
                    if (registeredLineName == linePair.Key)
                    {
                        registeredItem = current;
                    }

                    // Logs the LineID that is stored in the item's Tag.
                    Log("TAPI: Line with  HLINE: " + linePair.Value);
                }
                catch
                {
                }
            }

            // The selection below happens after all items are added, and it can later be replaced
            // by CheckListViewItem in DisplaySettings.
            Log("TAPI: lines loaded");

            // Select saved line in list
            if (registeredItem != null)
                registeredItem.Selected = true;
        }

        // Displays already defined settings in the control
        private void DisplaySettings()
        {
            // Only reads settings; the dial prefix, area and country boxes are read-only and never
            // written back by StoreSelection.
            Log("Starting to display settings...");

            // dial prefix
            this.txtBxDial.Text = RegistryController.Instance.OutsideAccess;

            // area code
            this.txtBxAreaCode.Text = RegistryController.Instance.AreaCode;

            // country code
            this.txtBxCountryCode.Text = RegistryController.Instance.CountryCode;

            // extension number
            this.txtBxOwnNumber.Text = RegistryController.Instance.RegisteredExtension;

            // check the registered line
            String lineName = RegistryController.Instance.ReadRegistryKey(RegistryController.aj.line_name.ToString(), RegistryRoot);
            // The per-user line name takes precedence; the machine-wide value is read only when it
            // is null or empty.
            if (String.IsNullOrEmpty(lineName))
            {
                // read machine wide line name
                lineName = RegistryController.Instance.ReadRegistryKeyLM(RegistryController.aj.line_name.ToString(), RegistryRoot);
            }

            // A stored name that is missing from the list deselects every item, overriding the
            // selection made in m_refreshList.
            CheckListViewItem(lineName);

            Log("Settings displayed.");
        }

        // Trys to select a line by name
        private void CheckListViewItem(string name)
        {
            // A null or empty name leaves whatever m_refreshList selected untouched.
            if (String.IsNullOrEmpty(name)) return;

            for (int index = 0; index < this.lvwRadioLine.Items.Count; index++)
            {
                if (this.lvwRadioLine.Items[index].Text == name)
                {
                    this.lvwRadioLine.Items[index].Selected = true;
                }
                else
                {
                    this.lvwRadioLine.Items[index].Selected = false;
                }
            }
        }

        // Retuns the selected item
        private String GetSelection()
        {
            // Empty string means no selection; StoreSelection uses it to skip writing the line
            // name.
            string selection = string.Empty;

            for (int index = 0; index < this.lvwRadioLine.Items.Count; index++)
            {
                if (this.lvwRadioLine.Items[index].Selected)
                {
                    selection = this.lvwRadioLine.Items[index].Text;
                    break;
                }
            }
            return selection;
        }

        // Retuns the selected item LineId
        private int GetLineId()
        {
            // Returns the first selected item's Tag, which m_refreshList always sets to an int.
            for (int index = 0; index < this.lvwRadioLine.Items.Count; index++)
            {
                if (this.lvwRadioLine.Items[index].Selected)
                {
                    return (int)this.lvwRadioLine.Items[index].Tag;
                }
            }

            // -1 means no item is selected; ActivateChosenLine accepts any LineID from 0 upward.
            return -1;
        }

        // Tries to activate a line. Fires message box if "bWriteRegistry" is set to "true"
        private bool ActivateChosenLine(bool bWriteRegistry)
        {
            // Reads the selection at call time, so a resume event activates whatever line is
            // selected then, not the one that was tested.
            int lineId = GetLineId();

            if (lineId > -1)
            {
                // The controller's lines are read before Initialize, and a new controller is built
                // on each call.
                var ctrl = new DorroNoCtrl(null, string.Empty);
                // The result is discarded; only its effect on the controller before Initialize is
                // kept.
                ctrl.GetLines();
                ctrl.Initialize(null);

                // The success path writes line_name through the HKCU setter without the registry
                // root argument.
                if (ctrl.ActivateLine(lineId))
                {
                    if (bWriteRegistry)
                    {
                        string lineName = string.Empty;

                        for (int index = 0; index < this.lvwRadioLine.Items.Count; index++)
                        {
                            if (this.lvwRadioLine.Items[index].Selected)
                            {
                                lineName = this.lvwRadioLine.Items[index].Text;

                                RegistryController.Instance.SetHKCURegistryStringValue(RegistryController.aj.line_name.ToString(), this.lvwRadioLine.Items[index].Text);
                                break;
                            }
                        }
                        // Shown after a successful activation, when bWriteRegistry is true.
                        IAMessageBox.Show("Check \"" + lineName + "\" it's proper installation, as well as TAPI settings. Navigate: Control Panel > Phone and Modem Options");
                        return true;
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    // A failed activation is silent when called from the resume handler.
                    if (bWriteRegistry)
                    {
                        IAMessageBox.Show("Activation of telephone line failed! Maybe there is no suitable modem attached.", "Error");
                    }
                }
            }

            // Reached when nothing is selected or activation fails.
            return false;
        }

        // Tests the chosen line and reactivates it when the workstation wakes up
        private void BtnTestLine_Click(object sender, System.EventArgs e)
        {
            // Any earlier PowerModeChanged subscription is removed first, so later wake-ups
            // reactivate the line once; the subscription is released on dispose.
            Microsoft.Win32.SystemEvents.PowerModeChanged -= new Microsoft.Win32.PowerModeChangedEventHandler(this.PowerModeChanged);
            // Adding right after removing keeps at most one subscription from this button, however
            // often it is clicked.
            Microsoft.Win32.SystemEvents.PowerModeChanged += new Microsoft.Win32.PowerModeChangedEventHandler(this.PowerModeChanged);
            // Passes true, so the chosen line name is written to HKCU and a message box is shown.
            ActivateChosenLine(true);
        }

        // Stores selection in registry.
        // If unregistered settings won't be saved
        public void StoreSelection(string regRoot)
        {
            // Maintenance mode writes own_number under both regRoot and the default location, but
            // line_name only under regRoot and numOfLines only under the default.
            if (m_maintainanceMode)
            {
                // Store extension number
                RegistryController.Instance.SetHKCURegistryStringValue(RegistryController.aj.own_number.ToString(), this.txtBxOwnNumber.Text, regRoot);
                // Store extension number
                RegistryController.Instance.SetHKCURegistryStringValue(RegistryController.aj.own_number.ToString(), this.txtBxOwnNumber.Text);

                string sLine = GetSelection();

                // With no selection the stored line name and line count are left as they were.
                if (sLine != string.Empty)
                {
                    RegistryController.Instance.SetHKCURegistryStringValue(RegistryController.aj.line_name.ToString(), sLine, regRoot);
                    RegistryController.Instance.SetHKCURegistryStringValue(RegistryController.aj.numOfLines.ToString(), "1");
                }
            }
            else
            {
                // Store extension number
                RegistryController.Instance.SetHKLMRegistryStringValue(RegistryController.aj.own_number.ToString(), this.txtBxOwnNumber.Text, regRoot);

                string sLine = GetSelection();
                // Same rule as above: an empty selection writes nothing for the line.
                if (sLine != string.Empty)
                {
                    RegistryController.Instance.SetHKLMRegistryStringValue(RegistryController.aj.line_name.ToString(), sLine, regRoot);
                    RegistryController.Instance.SetHKLMRegistryStringValue(RegistryController.aj.numOfLines.ToString(), "1");
                }
            }
        }

        // Gets setting string of the control
        public string GetConfigString()
        {
            // The third field is the negation of the Active box; for example with Active and
            // Default both checked the result is "dll|type|False|True".
            return m_dllLocation + "|" + m_typeName + "|" + (!this.chkBxActive.Checked).ToString() + "|" + this.chkBxDefault.Checked.ToString();
        }

        // Gets the setup user control itselft
        public UserControl UserCtrl()
        {
            // The host embeds this instance directly.
            return this;
        }

        // Gets if plugin is enabled
        public bool IsEnabled
        {
            get
            {
                // Unlike the third field of GetConfigString, this is the box state itself.
                return this.chkBxActive.Checked;
            }
        }

        // Get if plugin is default
        public bool IsDefault
        {
            get
            {
                // The check-box handlers keep Default checked only while Active is checked.
                return this.chkBxDefault.Checked;
            }
        }

        // Gets if plugin config has changed
        // Holt Konfigurationsanderungen vom Plugin
        public bool PluginEnabledChanged
        {
            get
            {
                // Reflects only the mouse-up handler; check-box changes alone do not set it.
                return this.m_pluginEnabledChanged;
            }
            set
            {
                this.m_pluginEnabledChanged = value;
            }
        }

        //Gets if config is valid or not
        // Holt, ob Konfiguration gultig ist
        public bool IsValid
        {
            // An unregistered control or a disabled plugin is always valid. Otherwise at least one
            // line must be selected, and the getter shows a message box when none is.
            get
            {
                // Checked first, so an unregistered control never shows the no-line message.
                if (m_unregistered)
                {
                    return true;
                }

                if (!this.chkBxActive.Checked)
                {
                    return true;
                }
                else
                {
                    int selected = 0;
                    for (int index = 0; index < this.lvwRadioLine.Items.Count; index++)
                    {
                        if (this.lvwRadioLine.Items[index].Selected)
                        {
                            selected++;
                        }
                    }
                    if (selected == 0) IAMessageBox.Show("No line is selected.");

                    return (selected > 0);
                }
            }
        }

        // Set the user control in status unregistered
        public void SetUnregistered()
        {
            // Default is cleared before Active, so the Active handler finds Default already
            // unchecked.
            this.chkBxDefault.Checked = false;
            this.chkBxDefault.Enabled = false;
            this.chkBxActive.Checked = false;
            this.chkBxActive.Enabled = false;
            this.lvwRadioLine.Enabled = false;
            this.BtnTestLine.Enabled = false;
            this.txtBxOwnNumber.Enabled = false;
            // Set last, after all inputs are disabled, so IsValid skips validation from then on.
            m_unregistered = true;
        }

        private void ucTapiSelector_MouseUp(object sender, EventArgs e)
        {
            // Any mouse-up on the control counts as a change, even if nothing was edited.
            this.PluginEnabledChanged = true;
        }

        // Checkbox state has been changed
        private void chkBxActive_CheckedChanged(object sender, EventArgs e)
        {
            // Unchecking Active forces Default off, keeping the rule that Default implies Active.
            if (!this.chkBxActive.Checked)
            {
                this.chkBxDefault.Checked = false;
            }
        }

        // Checkbox state has been changed
        private void chkBxDefault_CheckedChanged(object sender, EventArgs e)
        {
            // Checking Default forces Active on; the Active handler then sees a checked box and
            // does nothing, so the two handlers do not loop.
            if (this.chkBxDefault.Checked)
            {
                this.chkBxActive.Checked = true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // SystemEvents is static and keeps a reference to this control while subscribed,
                // so the handler is removed when the control is disposed.
                Microsoft.Win32.SystemEvents.PowerModeChanged -= new Microsoft.Win32.PowerModeChangedEventHandler(this.PowerModeChanged);
            }
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Both check boxes start unchecked because CheckState follows Checked, and their
        /// CheckedChanged handlers are attached after those values are set.
        /// </summary>
        private void InitializeComponent()
        {
            this.lineGroup = new System.Windows.Forms.GroupBox();
            this.chkBxActive = new System.Windows.Forms.CheckBox();
            this.chkBxDefault = new System.Windows.Forms.CheckBox();
            this.BtnTestLine = new System.Windows.Forms.Button();
            this.txtBxAreaCode = new System.Windows.Forms.TextBox();
            this.lblAreaCode = new System.Windows.Forms.Label();
            this.txtBxOwnNumber = new System.Windows.Forms.TextBox();
            this.lblOwnNumber = new System.Windows.Forms.Label();
            this.txtBxCountryCode = new System.Windows.Forms.TextBox();
            this.lblCountryCode = new System.Windows.Forms.Label();
            this.txtBxDial = new System.Windows.Forms.TextBox();
            this.lblDial = new System.Windows.Forms.Label();
            this.radLineGroup = new System.Windows.Forms.GroupBox();
            this.lvwRadioLine = new System.Windows.Forms.ListView();
            this.chLine = new System.Windows.Forms.ColumnHeader();
            this.lineGroup.SuspendLayout();
            this.radLineGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // lineGroup
            // 
            this.lineGroup.Controls.Add(this.chkBxActive);
            this.lineGroup.Controls.Add(this.chkBxDefault);
            this.lineGroup.Controls.Add(this.BtnTestLine);
            this.lineGroup.Controls.Add(this.txtBxAreaCode);
            this.lineGroup.Controls.Add(this.lblAreaCode);
            this.lineGroup.Controls.Add(this.txtBxOwnNumber);
            this.lineGroup.Controls.Add(this.lblOwnNumber);
            this.lineGroup.Controls.Add(this.txtBxCountryCode);
            this.lineGroup.Controls.Add(this.lblCountryCode);
            this.lineGroup.Controls.Add(this.txtBxDial);
            this.lineGroup.Controls.Add(this.lblDial);
            this.lineGroup.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lineGroup.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lineGroup.Location = new System.Drawing.Point(175, 3);
            this.lineGroup.Name = "lineGroup";
            this.lineGroup.Size = new System.Drawing.Size(312, 290);
            this.lineGroup.TabIndex = 4;
            this.lineGroup.TabStop = false;
            this.lineGroup.Text = "Telephone settings";
            //
            // chkBxActive
            //
            this.chkBxActive.AutoSize = true;
            this.chkBxActive.Checked = true;
            this.chkBxActive.CheckState = System.Windows.Forms.CheckState.Unchecked;
            this.chkBxActive.Location = new System.Drawing.Point(22, 172);
            this.chkBxActive.Name = "chkBxActive";
            this.chkBxActive.Size = new System.Drawing.Size(210, 17);
            this.chkBxActive.TabIndex = 22;
            this.chkBxActive.Text = "Enable TAPI simulation on MyPhoneDesk";
            this.chkBxActive.UseVisualStyleBackColor = true;
            this.chkBxActive.CheckedChanged += new System.EventHandler(this.chkBxActive_CheckedChanged);
            // 
            // chkBxDefault
            // 
            this.chkBxDefault.AutoSize = true;
            this.chkBxDefault.Checked = true;
            this.chkBxDefault.CheckState = System.Windows.Forms.CheckState.Unchecked;
            this.chkBxDefault.Location = new System.Drawing.Point(22, 206);
            this.chkBxDefault.Name = "chkBxDefault";
            this.chkBxDefault.Size = new System.Drawing.Size(217, 17);
            this.chkBxDefault.TabIndex = 21;
            this.chkBxDefault.Text = "Use TAPI simulation by MyPhoneDesk by default";
            this.chkBxDefault.UseVisualStyleBackColor = true;
            this.chkBxDefault.CheckedChanged += new System.EventHandler(this.chkBxDefault_CheckedChanged);
            // 
            // BtnTestLine
            // 
            this.BtnTestLine.BackColor = System.Drawing.SystemColors.Control;
            this.BtnTestLine.Location = new System.Drawing.Point(191, 254);
            this.BtnTestLine.Name = "BtnTestLine";
            this.BtnTestLine.Size = new System.Drawing.Size(112, 23);
            this.BtnTestLine.TabIndex = 20;
            this.BtnTestLine.Text = "Test selected line";
            this.BtnTestLine.UseVisualStyleBackColor = false;
            this.BtnTestLine.Click += new System.EventHandler(this.BtnTestLine_Click);
            // 
            // txtBxAreaCode
            // 
            this.txtBxAreaCode.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtBxAreaCode.Location = new System.Drawing.Point(233, 80);
            this.txtBxAreaCode.Name = "txtBxAreaCode";
            this.txtBxAreaCode.ReadOnly = true;
            this.txtBxAreaCode.Size = new System.Drawing.Size(69, 21);
            this.txtBxAreaCode.TabIndex = 18;
            // 
            // lblAreaCode
            // 
            this.lblAreaCode.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblAreaCode.Location = new System.Drawing.Point(19, 80);
            this.lblAreaCode.Name = "lblAreaCode";
            this.lblAreaCode.Size = new System.Drawing.Size(205, 16);
            this.lblAreaCode.TabIndex = 17;
            this.lblAreaCode.Text = "Area-/token-code:";
            // 
            // txtBxOwnNumber
            // 
            this.txtBxOwnNumber.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtBxOwnNumber.Location = new System.Drawing.Point(233, 104);
            this.txtBxOwnNumber.Name = "txtBxOwnNumber";
            this.txtBxOwnNumber.Size = new System.Drawing.Size(69, 21);
            this.txtBxOwnNumber.TabIndex = 16;
            this.txtBxOwnNumber.Visible = false;
            // 
            // lblOwnNumber
            // 
            this.lblOwnNumber.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblOwnNumber.Location = new System.Drawing.Point(19, 104);
            this.lblOwnNumber.Name = "lblOwnNumber";
            this.lblOwnNumber.Size = new System.Drawing.Size(196, 16);
            this.lblOwnNumber.TabIndex = 15;
            this.lblOwnNumber.Text = "Own number:";
            this.lblOwnNumber.Visible = false;
            // 
            // txtBxCountryCode
            // 
            this.txtBxCountryCode.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtBxCountryCode.Location = new System.Drawing.Point(233, 56);
            this.txtBxCountryCode.Name = "txtBxCountryCode";
            this.txtBxCountryCode.ReadOnly = true;
            this.txtBxCountryCode.Size = new System.Drawing.Size(69, 21);
            this.txtBxCountryCode.TabIndex = 14;
            // 
            // lblCountryCode
            // 
            this.lblCountryCode.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblCountryCode.Location = new System.Drawing.Point(19, 56);
            this.lblCountryCode.Name = "lblCountryCode";
            this.lblCountryCode.Size = new System.Drawing.Size(205, 16);
            this.lblCountryCode.TabIndex = 13;
            this.lblCountryCode.Text = "Country-/token-code:";
            // 
            // txtBxDial
            // 
            this.txtBxDial.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtBxDial.Location = new System.Drawing.Point(233, 32);
            this.txtBxDial.Name = "txtBxDial";
            this.txtBxDial.ReadOnly = true;
            this.txtBxDial.Size = new System.Drawing.Size(69, 21);
            this.txtBxDial.TabIndex = 12;
            // 
            // lblDial
            // 
            this.lblDial.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDial.Location = new System.Drawing.Point(19, 32);
            this.lblDial.Name = "lblDial";
            this.lblDial.Size = new System.Drawing.Size(168, 16);
            this.lblDial.TabIndex = 11;
            this.lblDial.Text = "Dial prefix:";
            // 
            // radLineGroup
            // 
            this.radLineGroup.Controls.Add(this.lvwRadioLine);
            this.radLineGroup.Dock = System.Windows.Forms.DockStyle.Left;
            this.radLineGroup.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.radLineGroup.Location = new System.Drawing.Point(3, 3);
            this.radLineGroup.Name = "radLineGroup";
            this.radLineGroup.Padding = new System.Windows.Forms.Padding(8);
            this.radLineGroup.Size = new System.Drawing.Size(172, 290);
            this.radLineGroup.TabIndex = 3;
            this.radLineGroup.TabStop = false;
            this.radLineGroup.Text = "Telephone lines";
            // 
            // lvwRadioLine
            // 
            this.lvwRadioLine.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chLine});
            this.lvwRadioLine.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvwRadioLine.HideSelection = false;
            this.lvwRadioLine.Location = new System.Drawing.Point(8, 22);
            this.lvwRadioLine.MultiSelect = false;
            this.lvwRadioLine.Name = "lvwRadioLine";
            this.lvwRadioLine.Size = new System.Drawing.Size(156, 260);
            this.lvwRadioLine.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.lvwRadioLine.TabIndex = 0;
            this.lvwRadioLine.UseCompatibleStateImageBehavior = false;
            this.lvwRadioLine.View = System.Windows.Forms.View.Details;
            // 
            // chLine
            // 
            this.chLine.Text = "Line";
            this.chLine.Width = 230;
            // 
            // ucTapiSelector
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.lineGroup);
            this.Controls.Add(this.radLineGroup);
            this.Font = new System.Drawing.Font("Arial", 8.25F);
            this.Name = "ucTapiSelector";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Size = new System.Drawing.Size(490, 296);
            this.lineGroup.ResumeLayout(false);
            this.lineGroup.PerformLayout();
            this.radLineGroup.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        // Power mode changed event
        // Catches workstation wake up event
        private void PowerModeChanged(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
        {
            // Only resume is handled. The line is reactivated without touching the registry or
            // showing dialogs.
            if (e.Mode == Microsoft.Win32.PowerModes.Resume)
            {
                // Called on the system events thread, not the UI thread, while it reads the list
                // view's selection.
                ActivateChosenLine(false);
            }
        }
    }
}

namespace ALVORIA.DorroNoWrapper
{
    /// <summary>
    /// Modal line picker. ChoosenLineName holds the picked text after Save, and is empty after
    /// Cancel.
    /// </summary>
    public class TAPILinesForm : Form
    {

        /// <summary>
        /// Designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// Supplied by the second constructor; the parameterless constructor leaves it null and
        /// shows an empty list.
        /// </summary>
        private List<string> m_allLines;

        private IKDTeleHandler m_iDorroNoHandler;

        /// <summary>
        /// Starts empty, so Save with nothing selected returns an empty name.
        /// </summary>
        private string m_ChoosenLineName = String.Empty;

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ListView lvrLines;
        private System.Windows.Forms.ColumnHeader cLine;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnSave;

        public TAPILinesForm()
        {
            this.InitializeComponent();
        }
        /// <summary>
        /// _allLines must not be null, because FillList enumerates it.
        /// </summary>
        public TAPILinesForm(List<string> _allLines, IKDTeleHandler iDorroNoHandler, string title)
        {
            // Must run before FillList, which adds to lvrLines created here.
            InitializeComponent();

            Text = title;

            m_allLines = _allLines;
            m_iDorroNoHandler = iDorroNoHandler;

            FillList();
        }

        public string ChoosenLineName
        {
            get { return m_ChoosenLineName; }
            set { m_ChoosenLineName = value; }
        }

        private void FillList()
        {
            // Clearing first keeps a repeated call from adding each line twice.
            lvrLines.Items.Clear();

            foreach (var line in m_allLines)
            {
                // lvrLines keeps the ListView default of multi-select, so Save takes the first of
                // several selected items.
                lvrLines.Items.Add(line, 0);
            }
        }
        private void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                // With no selected item the index throws and is swallowed, so Save still returns
                // OK with the previous ChoosenLineName, which is empty unless it was set from
                // outside.
                ChoosenLineName = lvrLines.SelectedItems[0].Text.ToString();
            }
            catch { }
            // Setting DialogResult on a modal form closes it; the explicit Close also covers a
            // non-modal Show.
            DialogResult = System.Windows.Forms.DialogResult.OK;

            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Cleared so a caller reading ChoosenLineName after Cancel never sees an earlier pick.
            ChoosenLineName = String.Empty;
            DialogResult = System.Windows.Forms.DialogResult.Cancel;

            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            // components is never assigned in InitializeComponent, so this branch does nothing
            // unless it is set elsewhere.
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.lvrLines = new System.Windows.Forms.ListView();
            this.cLine = new System.Windows.Forms.ColumnHeader();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.lvrLines);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox1.Location = new System.Drawing.Point(0, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(411, 220);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Telephone lines";
            // 
            // lvrLines
            // 
            this.lvrLines.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.cLine});
            this.lvrLines.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvrLines.Location = new System.Drawing.Point(3, 16);
            this.lvrLines.Name = "lvwRadioLine";
            this.lvrLines.Size = new System.Drawing.Size(405, 201);
            this.lvrLines.TabIndex = 0;
            this.lvrLines.UseCompatibleStateImageBehavior = false;
            this.lvrLines.View = System.Windows.Forms.View.Details;
            // 
            // cLine
            // 
            this.cLine.Text = "Line";
            this.cLine.Width = 401;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btnCancel);
            this.panel1.Controls.Add(this.btnSave);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 223);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(411, 39);
            this.panel1.TabIndex = 1;
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(336, 3);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(252, 3);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(75, 23);
            this.btnSave.TabIndex = 0;
            this.btnSave.Text = "Save";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // TAPILinesForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(411, 262);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.groupBox1);
            this.Name = "TAPILinesForm";
            this.Text = "TAPILinesForm";
            this.groupBox1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
