/*
 * Runs a settings page for dialing. Its default dial tool combo is rebuilt from whichever provider
 * checkboxes inside groupBoxWrapers are checked. On Load it reads the dial preferences from
 * RegistryController, UIController and ServerSettingsController into the fields. Apply runs
 * PluginDataManager.DialingRulesTranslation on three sample numbers using the on-screen values,
 * and Update writes the fields back. Three checkboxes also save themselves as soon as they change.
 * InitializeComponent creates no children for groupBoxWrapers, and the public checkBox_Checked is
 * not attached to any control here.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using NorreVio.Classes;
using NorreVio.Controller;

namespace NorreVio.SettingsWindow
{
    public class ucPhoneSetup : ucBase
    {
        private IContainer components;
        /// <summary>
        /// Holds LabeledText items built by FillDefaultProviders; its Text is compared with
        /// provider checkbox captions in checkBox_Checked.
        /// </summary>
        public ComboBox comboBoxDefault;
        private Label lblDefaultItem;
        /// <summary>
        /// Every child must be a CheckBox with a non-null Tag, because FillDefaultProviders casts
        /// each child and reads its Tag.
        /// </summary>
        public GroupBox groupBoxWrapers;
        private Label lblhdExit;
        private PictureBox ptbPhone;
        private TableLayoutPanel tblSettings;
        public Label lblHdPlugins;
        private GroupBox gbDialPreferences;
        private Label lblAreaCode;
        private Label lblExitCode;
        private Label lblCountryCode;
        private TextBox tbLocalDialingNumberLength;
        private TextBox tbTrunkCode;
        private TextBox tbAreaCode;
        private TextBox tbExitCode;
        private TextBox tbCountryCode;
        private CheckBox cbUsePreferences;
        private Label interStateLabel;
        private Label lblDialLength;
        private Label lblTrunkCode;
        private Label outsideAccessLabel;
        private TextBox outSideAccessTextBoxLd;
        private TextBox outSideAccessTextBox;
        private GroupBox gbPhonePreview;
        private Label lblNumberToDial;
        private TextBox tbPhonePreviewLd;
        private TextBox tbPhonePreview;
        private TextBox tbPhoneNumberHex;
        private TextBox tbPhoneNumberPreview;
        private Label lblEnterNumber;
        private GroupBox gbDialFormat;
        private CheckBox cbAlwaysDialAreaCode;
        private Label lblDialString;
        private TextBox tbPhoneNumberLD;
        private TextBox tbPhoneNumber;
        private Button btnPreview;
        private Button btnUpdate;
        private CheckBox cbRemoveTrunkCodes;
        private CheckBox cbAlwaysDialAreaCodeWithTrunkCode;

        /// <summary>
        /// Raised from checkBox_Checked before the default-provider guard, with the checkbox as
        /// sender.
        /// </summary>
        public event EventHandler checkBoxChecked;

        /// <summary>
        /// Re-raised with the combo as sender, including when FillDefaultProviders restores the
        /// selection.
        /// </summary>
        public event EventHandler SelectedIndexChanged;

        public ucPhoneSetup()
        {
            // Wires every control handler, including Load, so ucPhoneSetup_Load runs only later,
            // when the control is first loaded.
            this.InitializeComponent();
        }

        /// <summary>
        /// Rebuilds the default-provider list from the checked boxes only, in the order they sit in
        /// the group box. Every child of groupBoxWrapers must be a CheckBox with a non-null Tag, or
        /// the cast or ToString throws. The current selection is kept when its provider is still listed.
        /// </summary>
        private void FillDefaultProviders()
        {
            // The previous text is read before Clear because clearing the items drops the current
            // selection.
            string selected = this.comboBoxDefault.Text;
            this.comboBoxDefault.Items.Clear();
            for (int i = 0; i < this.groupBoxWrapers.Controls.Count; i++)
            {
                CheckBox control = (CheckBox)this.groupBoxWrapers.Controls[i];
                if (control.Checked)
                {
                    // Key carries the checkbox Tag and Text carries its caption, so the combo
                    // shows captions while callers can read the tag.
                    LabeledText item = new LabeledText {
                        Key = control.Tag.ToString(),
                        Text = control.Text
                    };
                    this.comboBoxDefault.Items.Add(item);
                }
            }
            // FindStringExact ignores case when it compares against each item's display text. If
            // the old default is no longer checked, it returns -1 and the combo is left with no
            // selection.
            int index = this.comboBoxDefault.FindStringExact(selected);
            if (index >= 0)
            {
                // Setting the index raises comboBoxDefault_SelectedIndexChanged, which forwards to
                // SelectedIndexChanged listeners.
                this.comboBoxDefault.SelectedIndex = index;
            }
        }

        /// <summary>
        /// Listeners are told about the change before the default-provider guard runs, so they see
        /// the uncheck even when it is reverted below.
        /// </summary>
        public void checkBox_Checked(object sender, EventArgs e)
        {
            if (this.checkBoxChecked != null)
            {
                this.checkBoxChecked(sender, e);
            }
            // The sender must be a CheckBox; any other sender makes box null and the next line
            // throws.
            CheckBox box = sender as CheckBox;
            // The match is on caption text against the combo's text, so two providers with the
            // same caption are treated as the same one.
            if ((box.Text.ToString() == this.comboBoxDefault.Text) && !box.Checked)
            {
                string text = UIController.Instance.Translator.TranslateString("$You can not uncheck the default provider. Please select another default provider$", "");
                string caption = "$Information$";
                // Any failure to show the message box is ignored so the box still gets re-checked.
                try
                {
                    MessageBox.Show(this, text, caption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                catch
                {
                }
                // Re-checking raises CheckedChanged again. It re-enters this handler with Checked
                // true, so the guard does not fire a second time.
                box.Checked = true;
            }
            // This runs after any revert, so the list reflects the final checked state.
            this.FillDefaultProviders();
        }

        /// <summary>
        /// Setting the checkboxes here raises their CheckedChanged handlers, which write the same
        /// values straight back to the controllers.
        /// </summary>
        private void ucPhoneSetup_Load(object sender, EventArgs e)
        {
            this.FillDefaultProviders();
            // FillDefaultProviders runs first, so the combo is already filled when the checkbox
            // write-backs fire.
            this.cbAlwaysDialAreaCode.Checked = RegistryController.Instance.AlwaysDialAreaCode;
            this.cbAlwaysDialAreaCodeWithTrunkCode.Checked = RegistryController.Instance.AlwaysDialAreaCodeWithTrunkCode;
            this.cbUsePreferences.Checked = UIController.Instance.UseNADP;
            // When the server setting is on, the user can still see the local choice but cannot
            // change it.
            if (ServerSettingsController.Instance.UseNADP)
            {
                this.cbUsePreferences.Enabled = false;
            }
            // The value comes from PureCountryCode, while btnUpdate_Click writes no country code
            // back.
            this.tbCountryCode.Text = RegistryController.Instance.PureCountryCode;
            // The country code is shown for reference only and cannot be edited here.
            this.tbCountryCode.Enabled = false;
            this.tbAreaCode.Text = RegistryController.Instance.AreaCode;
            this.tbExitCode.Text = RegistryController.Instance.ExitCode;
            // The trunk code is read from UIController here, while btnUpdate_Click writes it to
            // RegistryController.
            this.tbTrunkCode.Text = UIController.Instance.TrunkCode;
            // A missing or non-numeric stored length falls back to 7.
            int num = 7;
            // TryParse sets num to 0 when it fails, so the 7 has to be assigned again. A null or
            // "abc" stored value ends up as 7.
            if (!int.TryParse(RegistryController.Instance.LocalDialingNumberLength, out num))
            {
                num = 7;
            }
            // The text is written back from the parsed number, so a stored " 08" is shown as "8".
            this.tbLocalDialingNumberLength.Text = num.ToString();
            this.outSideAccessTextBox.Text = RegistryController.Instance.OutsideAccess;
            this.outSideAccessTextBoxLd.Text = RegistryController.Instance.OutsideAccessLD;
            // cbRemoveTrunkCodes has no CheckedChanged handler, so a change to it is saved only by
            // btnUpdate_Click.
            this.cbRemoveTrunkCodes.Checked = RegistryController.Instance.BaicPreprocessing;
        }

        private void comboBoxDefault_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.SelectedIndexChanged != null)
            {
                this.SelectedIndexChanged(sender, e);
            }
        }

        private void lblEnterNumber_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs the same dialing rules on all three sample inputs using the values currently on
        /// screen, not the saved ones, so the rules can be tried before Update.
        /// </summary>
        private void btnPreview_Click(object sender, EventArgs e)
        {
            // Each of the three inputs has its own output box: tbPhoneNumberPreview goes to
            // tbPhoneNumberHex, tbPhonePreview to tbPhonePreviewLd, and tbPhoneNumber to
            // tbPhoneNumberLD.
            string number = this.tbPhoneNumberPreview.Text;
            string dialString = this.tbPhonePreview.Text;
            string longDistanceNumber = this.tbPhoneNumber.Text;
            bool alwaysDialAreaCode = this.cbAlwaysDialAreaCode.Checked;
            bool withTrunkCode = this.cbAlwaysDialAreaCodeWithTrunkCode.Checked;
            bool usePreferences = this.cbUsePreferences.Checked;
            // A blank or non-numeric length field is previewed as 7.
            int result = 7;
            if (!int.TryParse(this.tbLocalDialingNumberLength.Text, out result))
            {
                result = 7;
            }
            // tbCountryCode is disabled, so the country code used here is always the value Load
            // put there.
            string countryCode = this.tbCountryCode.Text;
            string areaCode = this.tbAreaCode.Text;
            string exitCode = this.tbExitCode.Text;
            string trunkCode = this.tbTrunkCode.Text;
            string outsideAccess = this.outSideAccessTextBox.Text;
            string outsideAccessLd = this.outSideAccessTextBoxLd.Text;
            // The same eleven arguments go to all three calls, and only the input number changes.
            string translatedNumber = PluginDataManager.DialingRulesTranslation(number, usePreferences, outsideAccess, outsideAccessLd, exitCode, countryCode, trunkCode, areaCode, result, alwaysDialAreaCode, withTrunkCode);
            string translatedDialString = PluginDataManager.DialingRulesTranslation(dialString, usePreferences, outsideAccess, outsideAccessLd, exitCode, countryCode, trunkCode, areaCode, result, alwaysDialAreaCode, withTrunkCode);
            string translatedLongDistance = PluginDataManager.DialingRulesTranslation(longDistanceNumber, usePreferences, outsideAccess, outsideAccessLd, exitCode, countryCode, trunkCode, areaCode, result, alwaysDialAreaCode, withTrunkCode);
            // Only digits and '+' are kept from each result. For example, "+1 (555) 123-4567" is
            // shown as "+15551234567".
            this.tbPhoneNumberHex.Text = new string((from c in translatedNumber
                where char.IsDigit(c) || (c == '+')
                select c).ToArray<char>());
            this.tbPhonePreviewLd.Text = new string((from c in translatedDialString
                where char.IsDigit(c) || (c == '+')
                select c).ToArray<char>());
            this.tbPhoneNumberLD.Text = new string((from c in translatedLongDistance
                where char.IsDigit(c) || (c == '+')
                select c).ToArray<char>());
        }

        /// <summary>
        /// These three checkbox handlers save their value as soon as it changes, without waiting
        /// for Update.
        /// </summary>
        private void cbUsePreferences_CheckedChanged(object sender, EventArgs e)
        {
            // Each of these handlers is attached only to its own checkbox in InitializeComponent,
            // so the cast does not yield null for those events.
            bool useNADP = (sender as CheckBox).Checked;
            UIController.Instance.UseNADP = useNADP;
        }

        private void cbAlwaysDialAreaCode_CheckedChanged(object sender, EventArgs e)
        {
            bool alwaysDialAreaCode = (sender as CheckBox).Checked;
            RegistryController.Instance.AlwaysDialAreaCode = alwaysDialAreaCode;
        }

        private void cbAlwaysDialAreaCodeWithTrunkCode_CheckedChanged(object sender, EventArgs e)
        {
            bool withTrunkCode = (sender as CheckBox).Checked;
            RegistryController.Instance.AlwaysDialAreaCodeWithTrunkCode = withTrunkCode;
        }

        /// <summary>
        /// Saves the text fields and the remaining checkbox. The three checkbox values are written
        /// again here even though their handlers already saved them.
        /// </summary>
        private void btnUpdate_Click(object sender, EventArgs e)
        {
            // The text fields are stored as typed, without checks. For example, a length of "abc"
            // is saved as is and shown as 7 on the next Load.
            UIController.Instance.UseNADP = this.cbUsePreferences.Checked;
            RegistryController.Instance.AlwaysDialAreaCode = this.cbAlwaysDialAreaCode.Checked;
            RegistryController.Instance.AlwaysDialAreaCodeWithTrunkCode = this.cbAlwaysDialAreaCodeWithTrunkCode.Checked;
            RegistryController.Instance.ExitCode = this.tbExitCode.Text;
            // Load reads this value from UIController.TrunkCode rather than from
            // RegistryController.
            RegistryController.Instance.TrunkCode = this.tbTrunkCode.Text;
            RegistryController.Instance.AreaCode = this.tbAreaCode.Text;
            RegistryController.Instance.LocalDialingNumberLength = this.tbLocalDialingNumberLength.Text;
            RegistryController.Instance.OutsideAccess = this.outSideAccessTextBox.Text;
            RegistryController.Instance.OutsideAccessLD = this.outSideAccessTextBoxLd.Text;
            RegistryController.Instance.BaicPreprocessing = this.cbRemoveTrunkCodes.Checked;
        }

        /// <summary>
        /// Disposes the component container when it is set, then lets the base class dispose the
        /// child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds three nested groups: gbDialPreferences holds the code fields and checkboxes plus
        /// gbDialFormat and gbPhonePreview. It also builds the default-tool table and the provider
        /// group box, and attaches the checkbox, button, combo, label and Load handlers. Layout is
        /// suspended on each container while its children are added and is resumed at the end.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager manager = new ComponentResourceManager(typeof(ucPhoneSetup));
            this.gbDialPreferences = new GroupBox();
            this.cbAlwaysDialAreaCodeWithTrunkCode = new CheckBox();
            this.gbPhonePreview = new GroupBox();
            this.cbRemoveTrunkCodes = new CheckBox();
            this.btnUpdate = new Button();
            this.btnPreview = new Button();
            this.lblDialString = new Label();
            this.tbPhoneNumberLD = new TextBox();
            this.tbPhoneNumber = new TextBox();
            this.lblNumberToDial = new Label();
            this.tbPhonePreviewLd = new TextBox();
            this.tbPhonePreview = new TextBox();
            this.tbPhoneNumberHex = new TextBox();
            this.tbPhoneNumberPreview = new TextBox();
            this.lblEnterNumber = new Label();
            this.gbDialFormat = new GroupBox();
            this.outsideAccessLabel = new Label();
            this.interStateLabel = new Label();
            this.outSideAccessTextBoxLd = new TextBox();
            this.outSideAccessTextBox = new TextBox();
            this.cbAlwaysDialAreaCode = new CheckBox();
            this.tbLocalDialingNumberLength = new TextBox();
            this.tbTrunkCode = new TextBox();
            this.tbAreaCode = new TextBox();
            this.tbExitCode = new TextBox();
            this.tbCountryCode = new TextBox();
            this.cbUsePreferences = new CheckBox();
            this.lblDialLength = new Label();
            this.lblTrunkCode = new Label();
            this.lblAreaCode = new Label();
            this.lblExitCode = new Label();
            this.lblCountryCode = new Label();
            this.tblSettings = new TableLayoutPanel();
            this.comboBoxDefault = new ComboBox();
            this.lblDefaultItem = new Label();
            this.ptbPhone = new PictureBox();
            this.lblHdPlugins = new Label();
            this.lblhdExit = new Label();
            this.groupBoxWrapers = new GroupBox();
            this.gbDialPreferences.SuspendLayout();
            this.gbPhonePreview.SuspendLayout();
            this.gbDialFormat.SuspendLayout();
            this.tblSettings.SuspendLayout();
            ((ISupportInitialize) this.ptbPhone).BeginInit();
            base.SuspendLayout();
            this.gbDialPreferences.Controls.Add(this.cbAlwaysDialAreaCodeWithTrunkCode);
            this.gbDialPreferences.Controls.Add(this.gbPhonePreview);
            this.gbDialPreferences.Controls.Add(this.gbDialFormat);
            this.gbDialPreferences.Controls.Add(this.cbAlwaysDialAreaCode);
            this.gbDialPreferences.Controls.Add(this.tbLocalDialingNumberLength);
            this.gbDialPreferences.Controls.Add(this.tbTrunkCode);
            this.gbDialPreferences.Controls.Add(this.tbAreaCode);
            this.gbDialPreferences.Controls.Add(this.tbExitCode);
            this.gbDialPreferences.Controls.Add(this.tbCountryCode);
            this.gbDialPreferences.Controls.Add(this.cbUsePreferences);
            this.gbDialPreferences.Controls.Add(this.lblDialLength);
            this.gbDialPreferences.Controls.Add(this.lblTrunkCode);
            this.gbDialPreferences.Controls.Add(this.lblAreaCode);
            this.gbDialPreferences.Controls.Add(this.lblExitCode);
            this.gbDialPreferences.Controls.Add(this.lblCountryCode);
            this.gbDialPreferences.Location = new Point(0x101, 0x92);
            this.gbDialPreferences.Name = "gbDialPreferences";
            this.gbDialPreferences.Size = new Size(0x139, 0x19d);
            this.gbDialPreferences.TabIndex = 0x61;
            this.gbDialPreferences.TabStop = false;
            this.gbDialPreferences.Text = "$Dial Preferences$";
            this.cbAlwaysDialAreaCodeWithTrunkCode.AutoSize = true;
            this.cbAlwaysDialAreaCodeWithTrunkCode.Location = new Point(0xaf, 0x6d);
            this.cbAlwaysDialAreaCodeWithTrunkCode.Name = "cbAlwaysDialAreaCodeWithTrunkCode";
            this.cbAlwaysDialAreaCodeWithTrunkCode.Size = new Size(0x68, 0x11);
            this.cbAlwaysDialAreaCodeWithTrunkCode.TabIndex = 0x13;
            this.cbAlwaysDialAreaCodeWithTrunkCode.Text = "$Always with trunk code$";
            this.cbAlwaysDialAreaCodeWithTrunkCode.UseVisualStyleBackColor = true;
            this.cbAlwaysDialAreaCodeWithTrunkCode.CheckedChanged += new EventHandler(this.cbAlwaysDialAreaCodeWithTrunkCode_CheckedChanged);
            this.gbPhonePreview.Controls.Add(this.cbRemoveTrunkCodes);
            this.gbPhonePreview.Controls.Add(this.btnUpdate);
            this.gbPhonePreview.Controls.Add(this.btnPreview);
            this.gbPhonePreview.Controls.Add(this.lblDialString);
            this.gbPhonePreview.Controls.Add(this.tbPhoneNumberLD);
            this.gbPhonePreview.Controls.Add(this.tbPhoneNumber);
            this.gbPhonePreview.Controls.Add(this.lblNumberToDial);
            this.gbPhonePreview.Controls.Add(this.tbPhonePreviewLd);
            this.gbPhonePreview.Controls.Add(this.tbPhonePreview);
            this.gbPhonePreview.Controls.Add(this.tbPhoneNumberHex);
            this.gbPhonePreview.Controls.Add(this.tbPhoneNumberPreview);
            this.gbPhonePreview.Controls.Add(this.lblEnterNumber);
            this.gbPhonePreview.Location = new Point(6, 204);
            this.gbPhonePreview.Name = "gbPhonePreview";
            this.gbPhonePreview.Size = new Size(0x12d, 0xcb);
            this.gbPhonePreview.TabIndex = 0x12;
            this.gbPhonePreview.TabStop = false;
            this.gbPhonePreview.Text = "$Preview$";
            this.cbRemoveTrunkCodes.AutoSize = true;
            this.cbRemoveTrunkCodes.Location = new Point(0x1a, 0xae);
            this.cbRemoveTrunkCodes.Name = "cbRemoveTrunkCodes";
            this.cbRemoveTrunkCodes.Size = new Size(0x41, 0x11);
            this.cbRemoveTrunkCodes.TabIndex = 11;
            this.cbRemoveTrunkCodes.Text = "$PIS RULE$";
            this.cbRemoveTrunkCodes.UseVisualStyleBackColor = true;
            this.btnUpdate.Location = new Point(0x66, 170);
            this.btnUpdate.Name = "btnUpdate";
            this.btnUpdate.Size = new Size(0x4b, 0x17);
            this.btnUpdate.TabIndex = 10;
            this.btnUpdate.Text = "$Update$";
            this.btnUpdate.UseVisualStyleBackColor = true;
            this.btnUpdate.Click += new EventHandler(this.btnUpdate_Click);
            this.btnPreview.Location = new Point(0xb7, 170);
            this.btnPreview.Name = "btnPreview";
            this.btnPreview.Size = new Size(0x70, 0x17);
            this.btnPreview.TabIndex = 9;
            this.btnPreview.Text = "$Apply$";
            this.btnPreview.UseVisualStyleBackColor = true;
            this.btnPreview.Click += new EventHandler(this.btnPreview_Click);
            this.lblDialString.AutoSize = true;
            this.lblDialString.Location = new Point(7, 0x79);
            this.lblDialString.Name = "lblDialString";
            this.lblDialString.Size = new Size(0x54, 13);
            this.lblDialString.TabIndex = 8;
            this.lblDialString.Text = "$Number$";
            this.tbPhoneNumberLD.BackColor = SystemColors.InactiveCaption;
            this.tbPhoneNumberLD.Enabled = false;
            this.tbPhoneNumberLD.Location = new Point(0x74, 0x90);
            this.tbPhoneNumberLD.Name = "tbPhoneNumberLD";
            this.tbPhoneNumberLD.Size = new Size(0xb3, 20);
            this.tbPhoneNumberLD.TabIndex = 7;
            this.tbPhoneNumber.Location = new Point(0x74, 0x76);
            this.tbPhoneNumber.Name = "tbPhoneNumber";
            this.tbPhoneNumber.Size = new Size(0xb3, 20);
            this.tbPhoneNumber.TabIndex = 6;
            this.lblNumberToDial.AutoSize = true;
            this.lblNumberToDial.Location = new Point(9, 0x47);
            this.lblNumberToDial.Name = "lblNumberToDial";
            this.lblNumberToDial.Size = new Size(0x5d, 13);
            this.lblNumberToDial.TabIndex = 5;
            this.lblNumberToDial.Text = "$Dial String$";
            this.tbPhonePreviewLd.BackColor = SystemColors.InactiveCaption;
            this.tbPhonePreviewLd.Enabled = false;
            this.tbPhonePreviewLd.Location = new Point(0x74, 0x5e);
            this.tbPhonePreviewLd.Name = "tbPhonePreviewLd";
            this.tbPhonePreviewLd.Size = new Size(0xb3, 20);
            this.tbPhonePreviewLd.TabIndex = 4;
            this.tbPhonePreview.Location = new Point(0x74, 0x44);
            this.tbPhonePreview.Name = "tbPhonePreview";
            this.tbPhonePreview.Size = new Size(0xb3, 20);
            this.tbPhonePreview.TabIndex = 3;
            this.tbPhoneNumberHex.BackColor = SystemColors.InactiveCaption;
            this.tbPhoneNumberHex.Enabled = false;
            this.tbPhoneNumberHex.Location = new Point(0x74, 0x2b);
            this.tbPhoneNumberHex.Name = "tbPhoneNumberHex";
            this.tbPhoneNumberHex.Size = new Size(0xb3, 20);
            this.tbPhoneNumberHex.TabIndex = 2;
            this.tbPhoneNumberPreview.Location = new Point(0x74, 0x11);
            this.tbPhoneNumberPreview.Name = "tbPhoneNumberPreview";
            this.tbPhoneNumberPreview.Size = new Size(0xb3, 20);
            this.tbPhoneNumberPreview.TabIndex = 1;
            this.lblEnterNumber.AutoSize = true;
            this.lblEnterNumber.Location = new Point(9, 20);
            this.lblEnterNumber.Name = "lblEnterNumber";
            this.lblEnterNumber.Size = new Size(0x34, 13);
            this.lblEnterNumber.TabIndex = 0;
            this.lblEnterNumber.Text = "$Number$";
            this.lblEnterNumber.Click += new EventHandler(this.lblEnterNumber_Click);
            this.gbDialFormat.Controls.Add(this.outsideAccessLabel);
            this.gbDialFormat.Controls.Add(this.interStateLabel);
            this.gbDialFormat.Controls.Add(this.outSideAccessTextBoxLd);
            this.gbDialFormat.Controls.Add(this.outSideAccessTextBox);
            this.gbDialFormat.Location = new Point(6, 130);
            this.gbDialFormat.Name = "gbDialFormat";
            this.gbDialFormat.Size = new Size(0x12d, 0x44);
            this.gbDialFormat.TabIndex = 0x11;
            this.gbDialFormat.TabStop = false;
            this.gbDialFormat.Text = "$Dial Format$";
            this.outsideAccessLabel.AutoSize = true;
            this.outsideAccessLabel.Location = new Point(6, 0x10);
            this.outsideAccessLabel.Name = "outsideAccessLabel";
            this.outsideAccessLabel.Size = new Size(0xbb, 13);
            this.outsideAccessLabel.TabIndex = 4;
            this.outsideAccessLabel.Text = "$Call other local numbers $";
            this.interStateLabel.AutoSize = true;
            this.interStateLabel.Location = new Point(6, 0x25);
            this.interStateLabel.Name = "interStateLabel";
            this.interStateLabel.Size = new Size(0xe4, 13);
            this.interStateLabel.TabIndex = 7;
            this.interStateLabel.Text = "$Call numbers in the same area and state $";
            this.outSideAccessTextBoxLd.Location = new Point(0x103, 0x22);
            this.outSideAccessTextBoxLd.Name = "outSideAccessTextBoxLd";
            this.outSideAccessTextBoxLd.Size = new Size(0x22, 20);
            this.outSideAccessTextBoxLd.TabIndex = 15;
            this.outSideAccessTextBox.Location = new Point(0x103, 13);
            this.outSideAccessTextBox.Name = "outSideAccessTextBox";
            this.outSideAccessTextBox.Size = new Size(0x22, 20);
            this.outSideAccessTextBox.TabIndex = 14;
            this.cbAlwaysDialAreaCode.AutoSize = true;
            this.cbAlwaysDialAreaCode.Location = new Point(10, 0x6d);
            this.cbAlwaysDialAreaCode.Name = "cbAlwaysDialAreaCode";
            this.cbAlwaysDialAreaCode.Size = new Size(0x9e, 0x11);
            this.cbAlwaysDialAreaCode.TabIndex = 0x10;
            this.cbAlwaysDialAreaCode.Text = "$Always dial area code$";
            this.cbAlwaysDialAreaCode.UseVisualStyleBackColor = true;
            this.cbAlwaysDialAreaCode.CheckedChanged += new EventHandler(this.cbAlwaysDialAreaCode_CheckedChanged);
            this.tbLocalDialingNumberLength.Location = new Point(0x104, 0x55);
            this.tbLocalDialingNumberLength.Name = "tbLocalDialingNumberLength";
            this.tbLocalDialingNumberLength.Size = new Size(0x22, 20);
            this.tbLocalDialingNumberLength.TabIndex = 13;
            this.tbTrunkCode.Location = new Point(0x104, 0x40);
            this.tbTrunkCode.Name = "tbTrunkCode";
            this.tbTrunkCode.Size = new Size(0x22, 20);
            this.tbTrunkCode.TabIndex = 12;
            this.tbAreaCode.Location = new Point(0x5d, 0x40);
            this.tbAreaCode.Name = "tbAreaCode";
            this.tbAreaCode.Size = new Size(0x24, 20);
            this.tbAreaCode.TabIndex = 11;
            this.tbExitCode.Location = new Point(0x104, 0x2b);
            this.tbExitCode.Name = "tbExitCode";
            this.tbExitCode.Size = new Size(0x22, 20);
            this.tbExitCode.TabIndex = 10;
            this.tbCountryCode.Location = new Point(0x5d, 0x2b);
            this.tbCountryCode.Name = "tbCountryCode";
            this.tbCountryCode.Size = new Size(0x24, 20);
            this.tbCountryCode.TabIndex = 9;
            this.cbUsePreferences.AutoSize = true;
            this.cbUsePreferences.Location = new Point(10, 20);
            this.cbUsePreferences.Name = "cbUsePreferences";
            this.cbUsePreferences.Size = new Size(0x9e, 0x11);
            this.cbUsePreferences.TabIndex = 8;
            this.cbUsePreferences.Text = "$Use Regional Preferences$";
            this.cbUsePreferences.UseVisualStyleBackColor = true;
            this.cbUsePreferences.CheckedChanged += new EventHandler(this.cbUsePreferences_CheckedChanged);
            this.lblDialLength.AutoSize = true;
            this.lblDialLength.Location = new Point(7, 0x58);
            this.lblDialLength.Name = "lblDialLength";
            this.lblDialLength.Size = new Size(0x90, 13);
            this.lblDialLength.TabIndex = 6;
            this.lblDialLength.Text = "$Local Dialing Number Length$";
            this.lblTrunkCode.AutoSize = true;
            this.lblTrunkCode.Location = new Point(7, 0x43);
            this.lblTrunkCode.Name = "lblTrunkCode";
            this.lblTrunkCode.Size = new Size(0x39, 13);
            this.lblTrunkCode.TabIndex = 5;
            this.lblTrunkCode.Text = "$Trunk Code$";
            this.lblAreaCode.AutoSize = true;
            this.lblAreaCode.Location = new Point(0xb0, 0x43);
            this.lblAreaCode.Name = "lblAreaCode";
            this.lblAreaCode.Size = new Size(0x3f, 13);
            this.lblAreaCode.TabIndex = 3;
            this.lblAreaCode.Text = "$Area Code$";
            this.lblExitCode.AutoSize = true;
            this.lblExitCode.Location = new Point(0xb0, 0x2e);
            this.lblExitCode.Name = "lblExitCode";
            this.lblExitCode.Size = new Size(0x34, 13);
            this.lblExitCode.TabIndex = 2;
            this.lblExitCode.Text = "$Exit Code$";
            this.lblCountryCode.AutoSize = true;
            this.lblCountryCode.Location = new Point(7, 0x2e);
            this.lblCountryCode.Name = "lblCountryCode";
            this.lblCountryCode.Size = new Size(0x47, 13);
            this.lblCountryCode.TabIndex = 1;
            this.lblCountryCode.Text = "$Country Code$";
            this.tblSettings.ColumnCount = 1;
            this.tblSettings.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            this.tblSettings.Controls.Add(this.comboBoxDefault, 0, 1);
            this.tblSettings.Controls.Add(this.lblDefaultItem, 0, 0);
            this.tblSettings.Location = new Point(0x101, 70);
            this.tblSettings.Name = "tblSettings";
            this.tblSettings.RowCount = 2;
            this.tblSettings.RowStyles.Add(new RowStyle());
            this.tblSettings.RowStyles.Add(new RowStyle(SizeType.Absolute, 62f));
            this.tblSettings.Size = new Size(0x139, 70);
            this.tblSettings.TabIndex = 0x60;
            this.comboBoxDefault.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.comboBoxDefault.FormattingEnabled = true;
            this.comboBoxDefault.Location = new Point(3, 0x13);
            this.comboBoxDefault.Name = "cbDefaultPhone";
            this.comboBoxDefault.Size = new Size(0xed, 0x15);
            this.comboBoxDefault.TabIndex = 0;
            this.comboBoxDefault.SelectedIndexChanged += new EventHandler(this.comboBoxDefault_SelectedIndexChanged);
            this.lblDefaultItem.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.lblDefaultItem.Location = new Point(3, 0);
            this.lblDefaultItem.Name = "lblDefaultItem";
            this.lblDefaultItem.Size = new Size(0xed, 0x10);
            this.lblDefaultItem.TabIndex = 1;
            this.lblDefaultItem.Text = "$Default dial tool$";
            this.ptbPhone.Image = (Image)manager.GetObject("ptbPhone.Image");
            this.ptbPhone.Location = new Point(13, 0);
            this.ptbPhone.Name = "ptbPhone";
            this.ptbPhone.Size = new Size(0x20, 0x20);
            this.ptbPhone.SizeMode = PictureBoxSizeMode.Zoom;
            this.ptbPhone.TabIndex = 0x5f;
            this.ptbPhone.TabStop = false;
            this.lblHdPlugins.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.lblHdPlugins.BackColor = Color.Gainsboro;
            this.lblHdPlugins.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.lblHdPlugins.Location = new Point(2, 0x2d);
            this.lblHdPlugins.Name = "lblHeaderPlugins";
            this.lblHdPlugins.Size = new Size(0x243, 0x11);
            this.lblHdPlugins.TabIndex = 60;
            this.lblHdPlugins.Text = "$Dial Tools$";
            this.lblhdExit.Font = new Font("Microsoft Sans Serif", 9f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.lblhdExit.Location = new Point(0x33, 0);
            this.lblhdExit.Name = "lblhdExit";
            this.lblhdExit.Size = new Size(520, 0x1c);
            this.lblhdExit.TabIndex = 0x3a;
            this.lblhdExit.Text = "$Phone Settings$";
            this.lblhdExit.TextAlign = ContentAlignment.MiddleLeft;
            this.groupBoxWrapers.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.groupBoxWrapers.Location = new Point(13, 70);
            this.groupBoxWrapers.Name = "groupBoxWrapers";
            this.groupBoxWrapers.Size = new Size(0xed, 0x1e9);
            this.groupBoxWrapers.TabIndex = 2;
            this.groupBoxWrapers.TabStop = false;
            this.groupBoxWrapers.Text = "$Compatible applications$";
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            this.AutoScroll = true;
            base.Controls.Add(this.gbDialPreferences);
            base.Controls.Add(this.tblSettings);
            base.Controls.Add(this.ptbPhone);
            base.Controls.Add(this.lblHdPlugins);
            base.Controls.Add(this.lblhdExit);
            base.Controls.Add(this.groupBoxWrapers);
            base.Name = "ucPhoneSetup";
            base.Load += new EventHandler(this.ucPhoneSetup_Load);
            this.gbDialPreferences.ResumeLayout(false);
            this.gbDialPreferences.PerformLayout();
            this.gbPhonePreview.ResumeLayout(false);
            this.gbPhonePreview.PerformLayout();
            this.gbDialFormat.ResumeLayout(false);
            this.gbDialFormat.PerformLayout();
            this.tblSettings.ResumeLayout(false);
            ((ISupportInitialize) this.ptbPhone).EndInit();
            base.ResumeLayout(false);
        }
    }
}
