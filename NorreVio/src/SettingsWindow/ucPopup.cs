/*
 * Settings tab that shows and saves three popup options: whether the entity or the phone is shown
 * first, the popup position style, and whether only the default browser is used. On Load it reads
 * current values from the UIController, ServerSettingsController and RegistryController singletons
 * into the controls, then wires change handlers that set the mfHasChanged flag. When the server
 * override is active, the entity/phone and position buttons are disabled and get no handler. A
 * server value for default-browser-only locks that box too. Save writes to the registry and the
 * controller singletons only when the flag is set, and it always clears the flag afterwards.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using NorreVio.Controller;
using Microsoft.Win32;

namespace NorreVio.SettingsWindow
{
    /// <summary>
    /// User control <see cref="System.Windows.Forms.UserControl"/> to select the popup options.
    /// </summary>
    public class ucPopup : ucBase
    {
        /// <summary>
        /// Change flag.
        /// </summary>
        private bool mfHasChanged;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Label lblHeader;
        private System.Windows.Forms.PictureBox picOverlapping;
        private System.Windows.Forms.PictureBox picFromUpToDown;
        private System.Windows.Forms.PictureBox picAutomated;
        /// <summary>
        /// The three position radio buttons sit directly on this control, so they form one
        /// exclusive group. rbEntity and rbPhone are a separate group because they sit inside
        /// pnlShowFirst.
        /// </summary>
        private System.Windows.Forms.RadioButton pbOverlapping;
        private System.Windows.Forms.RadioButton pbFromUpToDown;
        private System.Windows.Forms.RadioButton pbAutomated;
        private System.Windows.Forms.Panel pnlShowFirst;
        private System.Windows.Forms.RadioButton rbPhone;
        private System.Windows.Forms.RadioButton rbEntity;
        private System.Windows.Forms.Label lblDescription;
        private System.Windows.Forms.PictureBox picIcon;
        /// <summary>
        /// When checked by the user, this box disables the position radio buttons through
        /// UseDefaultBrowserOnlyChanged.
        /// </summary>
        private System.Windows.Forms.CheckBox chk_UseDefaultBrowserOnly;

        /// <summary>
        /// Initializes a new instance of the <see cref="ucPopup"/> class.
        /// </summary>
        public ucPopup()
        {
            // Builds the controls and hooks Load to UcPopupLoad. The change-tracking handlers are
            // attached in Load, not here.
            InitializeComponent();
        }

        #region Get / Set

        /// <summary>
        /// Gets a value indicating whether this instance has changed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has changed; otherwise, <c>false</c>.
        /// </value>
        public bool Changed
        {
            get
            {
                // Same value as IsChanged, exposed publicly as a read-only property.
                return this.IsChanged();
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has changed.
        /// </summary>
        /// <returns><c>true</c> if this instance has changed; otherwise, <c>false</c>.</returns>
        internal bool IsChanged()
        {
            return this.mfHasChanged;
        }

        /// <summary>
        /// Sets the change flag.
        /// </summary>
        /// <param name="value">The new value of the change flag.</param>
        internal void SetChanged(bool value)
        {
            // Lets other code in the assembly set or clear the flag that Save checks.
            this.mfHasChanged = value;
        }

        #endregion Get / Set

        #region Load

        /// <summary>
        /// User Control Load event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void UcPopupLoad(object sender, EventArgs e)
        {
            // The two buttons always receive opposite values, so exactly one of them starts
            // checked.
            this.rbEntity.Checked = UIController.Instance.ShowEntityFirst;
            this.rbPhone.Checked = !UIController.Instance.ShowEntityFirst;

            if (UIController.Instance.IsServerOverride)
            {
                this.rbEntity.Enabled = false;
                this.rbPhone.Enabled = false;
            }
            else            
            {
                // Removing before adding leaves a single subscription even if Load runs again.
                // Wiring after the Checked assignments above means loading the values does not
                // mark the tab as changed.
                this.rbEntity.CheckedChanged -= this.ControlChanged;
                this.rbPhone.CheckedChanged -= this.ControlChanged;
                this.rbEntity.CheckedChanged += this.ControlChanged;
                this.rbPhone.CheckedChanged += this.ControlChanged;
            }
                      
            // Any style other than automatic or fromUpToDown selects overlapping.
            RegistryController.PositionStyle UIstyle = UIController.Instance.PopupPositionStyle;
            if (UIstyle == RegistryController.PositionStyle.automatic)
            {
                this.pbAutomated.Checked = true;
            }
            else if (UIstyle == RegistryController.PositionStyle.fromUpToDown)
            {
                this.pbFromUpToDown.Checked = true;
            }
            else
			{
                this.pbOverlapping.Checked = true;
            }

            if (UIController.Instance.IsServerOverride)
            {
                this.pbAutomated.Enabled = false;
                this.pbFromUpToDown.Enabled = false;
                this.pbOverlapping.Enabled = false;
            }
            else
			{
                // Same remove-then-add pattern as for the entity/phone pair, done after the
                // initial selection.
                this.pbOverlapping.CheckedChanged -= this.ControlChanged;
                this.pbFromUpToDown.CheckedChanged -= this.ControlChanged;
                this.pbAutomated.CheckedChanged -= this.ControlChanged;
                this.pbOverlapping.CheckedChanged += this.ControlChanged;
                this.pbFromUpToDown.CheckedChanged += this.ControlChanged;
                this.pbAutomated.CheckedChanged += this.ControlChanged;
            }

            // A server-side value, looked up by the enum member's name, takes precedence over the
            // registry value.
            string sCheckBoxValue = ServerSettingsController.Instance.ReadSetting(ServerSettingsController.eServerConfigStrings.SD_UseDefaultBrowserOnly.ToString());
			bool bCheckBoxValue = false;
			// With no server value, the registry value is used and the user can edit the box.
			if (string.IsNullOrEmpty(sCheckBoxValue))
			{
                bCheckBoxValue = RegistryController.Instance.UseDefaultBrowserOnly;
                this.chk_UseDefaultBrowserOnly.Checked = bCheckBoxValue;
                this.chk_UseDefaultBrowserOnly.Enabled = true;
            }
			else
			{
                // Boolean.TryParse accepts "true" or "false" in any letter case. A parsed server
                // value fixes the box and disables it, which also makes Save skip it.
                if (Boolean.TryParse(sCheckBoxValue, out bCheckBoxValue))
				{
                    this.chk_UseDefaultBrowserOnly.Checked = bCheckBoxValue;
                    this.chk_UseDefaultBrowserOnly.Enabled = false;
                }
				else
				{
                    // A server value that does not parse falls back to the registry, the same as
                    // when no server value is set.
                    bCheckBoxValue = RegistryController.Instance.UseDefaultBrowserOnly;
                    this.chk_UseDefaultBrowserOnly.Checked = bCheckBoxValue;
                    this.chk_UseDefaultBrowserOnly.Enabled = true;
                }
            }
            // Attached after Checked is set, so the initial value does not raise the handler.
            this.chk_UseDefaultBrowserOnly.CheckedChanged -= this.UseDefaultBrowserOnlyChanged;
            this.chk_UseDefaultBrowserOnly.CheckedChanged += this.UseDefaultBrowserOnlyChanged;
        }

        #endregion Load

        #region Events

        /// <summary>
        /// Fires an event when any interested control state changes.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void ControlChanged(object sender, EventArgs e)
        {
            // Clicking a radio button raises CheckedChanged on both the button being cleared and
            // the one being set, so this runs twice. Setting the flag is harmless to repeat.
            this.mfHasChanged = true;
        }

        /// <summary>
        /// Fires an event when the default browser check box state changes.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void UseDefaultBrowserOnlyChanged(object sender, EventArgs e)
        {
            this.mfHasChanged = true;

            // Only a CheckBox sender toggles the position buttons. Any other sender just sets the
            // flag.
            CheckBox cb = sender as CheckBox;
            if (cb != null)
			{
                if (cb.Checked)
				{
                    // Checking the box disables all three position radio buttons; unchecking
                    // enables them again.
                    this.pbAutomated.Enabled = this.pbFromUpToDown.Enabled = this.pbOverlapping.Enabled = false;
                }
				else
				{
                    this.pbAutomated.Enabled = this.pbFromUpToDown.Enabled = this.pbOverlapping.Enabled = true;
                }
            }
        }

        #endregion Events

        #region Save

        /// <summary>
        /// Persist the settings for this tab (<see cref="ucPopup"/> control).
        /// </summary>
        public void Save()
        {
            // If nothing changed, nothing is written, but the flag is still cleared below.
            if (this.mfHasChanged)
            {
                // Opens the subkey under HKEY_CURRENT_USER, creating it if needed. Values are
                // written there and also pushed into the controller singletons.
                RegistryKey localKey = Registry.CurrentUser.CreateSubKey(RegistryController.Instance.CallInfoRoot);
                if (localKey != null)
                {
                    try
                    {
                        // Stored as the string from Convert.ToString. For example, with rbEntity
                        // checked, "ShowEntityFirst" is set to "True".
                        if (this.rbEntity.Checked)
                        {
                            localKey.SetValue("ShowEntityFirst", Convert.ToString(true));
                            UIController.Instance.ShowEntityFirst = true;
                        }
                        else
                        {
                            localKey.SetValue("ShowEntityFirst", Convert.ToString(false));
                            UIController.Instance.ShowEntityFirst = false;
                        }

                        // The style is stored by enum member name, such as "automatic", and
                        // mirrored into both UIController and RegistryController.
                        if (this.pbAutomated.Checked == true)
                        {
                            localKey.SetValue("PopupPositionStyle", RegistryController.PositionStyle.automatic.ToString());
                            UIController.Instance.PopupPositionStyle = RegistryController.PositionStyle.automatic;
                            RegistryController.Instance.PopupPositionStyle = RegistryController.PositionStyle.automatic;
                        }
                        else if (this.pbFromUpToDown.Checked == true)
                        {
                            localKey.SetValue("PopupPositionStyle", RegistryController.PositionStyle.fromUpToDown.ToString());
                            UIController.Instance.PopupPositionStyle = RegistryController.PositionStyle.fromUpToDown;
                            RegistryController.Instance.PopupPositionStyle = RegistryController.PositionStyle.fromUpToDown;
                        }
			            else
			            {
                            localKey.SetValue("PopupPositionStyle", RegistryController.PositionStyle.overlapping.ToString());
                            UIController.Instance.PopupPositionStyle = RegistryController.PositionStyle.overlapping;
                            RegistryController.Instance.PopupPositionStyle = RegistryController.PositionStyle.overlapping;
                        }

                        // A disabled box means the server value controls this setting, so it is
                        // left unchanged. When enabled, the value goes only to the
                        // RegistryController property, not to localKey here.
                        if (this.chk_UseDefaultBrowserOnly.Enabled == true)
                        {
                            RegistryController.Instance.UseDefaultBrowserOnly = this.chk_UseDefaultBrowserOnly.Checked;
                        }
                    }
                    catch
                    {
                        // Eat the exception
                    }
                }
            }

            // Runs on every path, so after Save the tab reports no pending changes until a handler
            // fires again.
            this.mfHasChanged = false;
        }

        #endregion Save

        #region Dispose

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">
        ///       <see langword="true"/> if managed resources should be disposed; otherwise, <see langword="false"/>.</param>
        protected override void Dispose(bool disposing)
        {
            // components starts as null, so nothing is disposed here until it is assigned.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            // Base disposal runs in both the disposing and finalizer paths.
            base.Dispose(disposing);
        }

        #endregion Dispose

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ucPopup));
            this.picIcon = new System.Windows.Forms.PictureBox();
            this.lblDescription = new System.Windows.Forms.Label();
            this.lblHeader = new System.Windows.Forms.Label();
            this.picOverlapping = new System.Windows.Forms.PictureBox();
            this.picFromUpToDown = new System.Windows.Forms.PictureBox();
            this.picAutomated = new System.Windows.Forms.PictureBox();
            this.pbOverlapping = new System.Windows.Forms.RadioButton();
            this.pbFromUpToDown = new System.Windows.Forms.RadioButton();
            this.pbAutomated = new System.Windows.Forms.RadioButton();
            this.pnlShowFirst = new System.Windows.Forms.Panel();
            this.rbPhone = new System.Windows.Forms.RadioButton();
            this.rbEntity = new System.Windows.Forms.RadioButton();
            this.chk_UseDefaultBrowserOnly = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.picIcon)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picOverlapping)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picFromUpToDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picAutomated)).BeginInit();
            this.pnlShowFirst.SuspendLayout();
            this.SuspendLayout();
            // 
            // picIcon
            // 
            this.picIcon.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.ii(-1439260463))));
            this.picIcon.Location = new System.Drawing.Point(13, 0);
            this.picIcon.Name = StringLookup.ii(-1439260487);
            this.picIcon.Size = new System.Drawing.Size(32, 32);
            this.picIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picIcon.TabIndex = 93;
            this.picIcon.TabStop = false;
            // 
            // lblDescription
            // 
            this.lblDescription.Font = new System.Drawing.Font(StringLookup.ii(-1439239214), 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDescription.Location = new System.Drawing.Point(51, 0);
            this.lblDescription.Name = StringLookup.ii(-1439260501);
            this.lblDescription.Size = new System.Drawing.Size(501, 28);
            this.lblDescription.TabIndex = 61;
            this.lblDescription.Text = StringLookup.ii(-1439260523);
            this.lblDescription.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblHeader
            // 
            this.lblHeader.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lblHeader.BackColor = System.Drawing.Color.Gainsboro;
            this.lblHeader.Font = new System.Drawing.Font(StringLookup.ii(-1439239214), 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblHeader.Location = new System.Drawing.Point(3, 45);
            this.lblHeader.Name = StringLookup.ii(-1439260546);
            this.lblHeader.Size = new System.Drawing.Size(579, 17);
            this.lblHeader.TabIndex = 60;
            this.lblHeader.Text = StringLookup.ii(-1439252142);
            // 
            // picOverlapping
            // 
            this.picOverlapping.BackgroundImage = ((System.Drawing.Image)(resources.GetObject(StringLookup.ii(-1439252177))));
            this.picOverlapping.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.picOverlapping.Location = new System.Drawing.Point(244, 90);
            this.picOverlapping.Name = StringLookup.ii(-1439252215);
            this.picOverlapping.Size = new System.Drawing.Size(55, 48);
            this.picOverlapping.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picOverlapping.TabIndex = 59;
            this.picOverlapping.TabStop = false;
            // 
            // picFromUpToDown
            // 
            this.picFromUpToDown.BackgroundImage = ((System.Drawing.Image)(resources.GetObject(StringLookup.ii(-1439252229))));
            this.picFromUpToDown.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.picFromUpToDown.Location = new System.Drawing.Point(124, 90);
            this.picFromUpToDown.Name = StringLookup.ii(-1439252267);
            this.picFromUpToDown.Size = new System.Drawing.Size(55, 48);
            this.picFromUpToDown.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picFromUpToDown.TabIndex = 58;
            this.picFromUpToDown.TabStop = false;
            // 
            // picAutomated
            // 
            this.picAutomated.BackgroundImage = ((System.Drawing.Image)(resources.GetObject(StringLookup.ii(-1439252281))));
            this.picAutomated.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.picAutomated.ErrorImage = ((System.Drawing.Image)(resources.GetObject(StringLookup.ii(-1439252319))));
            this.picAutomated.Location = new System.Drawing.Point(13, 90);
            this.picAutomated.Name = StringLookup.ii(-1439239200);
            this.picAutomated.Size = new System.Drawing.Size(55, 48);
            this.picAutomated.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picAutomated.TabIndex = 57;
            this.picAutomated.TabStop = false;
            // 
            // pbOverlapping
            // 
            this.pbOverlapping.AutoSize = true;
            this.pbOverlapping.Location = new System.Drawing.Point(244, 67);
            this.pbOverlapping.Name = StringLookup.ii(-1439252453);
            this.pbOverlapping.Size = new System.Drawing.Size(76, 17);
            this.pbOverlapping.TabIndex = 55;
            this.pbOverlapping.TabStop = true;
            this.pbOverlapping.Text = StringLookup.ii(-1439251457);
            this.pbOverlapping.UseVisualStyleBackColor = true;
            // 
            // pbFromUpToDown
            // 
            this.pbFromUpToDown.AutoSize = true;
            this.pbFromUpToDown.Location = new System.Drawing.Point(124, 67);
            this.pbFromUpToDown.Name = StringLookup.ii(-1439251474);
            this.pbFromUpToDown.Size = new System.Drawing.Size(82, 17);
            this.pbFromUpToDown.TabIndex = 54;
            this.pbFromUpToDown.TabStop = true;
            this.pbFromUpToDown.Text = StringLookup.ii(-1439251499);
            this.pbFromUpToDown.UseVisualStyleBackColor = true;
            // 
            // pbAutomated
            // 
            this.pbAutomated.AutoSize = true;
            this.pbAutomated.Location = new System.Drawing.Point(13, 67);
            this.pbAutomated.Name = StringLookup.ii(-1439251516);
            this.pbAutomated.Size = new System.Drawing.Size(83, 17);
            this.pbAutomated.TabIndex = 53;
            this.pbAutomated.TabStop = true;
            this.pbAutomated.Text = StringLookup.ii(-1439251533);
            this.pbAutomated.UseVisualStyleBackColor = true;
            // 
            // pnlShowFirst
            // 
            this.pnlShowFirst.Controls.Add(this.rbPhone);
            this.pnlShowFirst.Controls.Add(this.rbEntity);
            this.pnlShowFirst.Location = new System.Drawing.Point(327, 88);
            this.pnlShowFirst.Name = StringLookup.ii(-1439240142);
            this.pnlShowFirst.Size = new System.Drawing.Size(218, 50);
            this.pnlShowFirst.TabIndex = 56;
            // 
            // rbPhone
            // 
            this.rbPhone.AutoSize = true;
            this.rbPhone.Location = new System.Drawing.Point(4, 26);
            this.rbPhone.Name = StringLookup.ii(-1439252348);
            this.rbPhone.Size = new System.Drawing.Size(159, 17);
            this.rbPhone.TabIndex = 4;
            this.rbPhone.TabStop = true;
            this.rbPhone.Text = StringLookup.ii(-1439260579);
            this.rbPhone.UseVisualStyleBackColor = true;
            // 
            // rbEntity
            // 
            this.rbEntity.AutoSize = true;
            this.rbEntity.Location = new System.Drawing.Point(4, 3);
            this.rbEntity.Name = StringLookup.ii(-1439252405);
            this.rbEntity.Size = new System.Drawing.Size(99, 17);
            this.rbEntity.TabIndex = 3;
            this.rbEntity.TabStop = true;
            this.rbEntity.Text = StringLookup.ii(-1439252429);
            this.rbEntity.UseVisualStyleBackColor = true;
            // 
            // chk_UseDefaultBrowserOnly
            // 
            this.chk_UseDefaultBrowserOnly.AutoSize = true;
            this.chk_UseDefaultBrowserOnly.Location = new System.Drawing.Point(13, 177);
            this.chk_UseDefaultBrowserOnly.Name = StringLookup.ii(-1439260616);
            this.chk_UseDefaultBrowserOnly.Size = new System.Drawing.Size(101, 17);
            this.chk_UseDefaultBrowserOnly.TabIndex = 94;
            this.chk_UseDefaultBrowserOnly.Text = StringLookup.ii(-1439260642);
            this.chk_UseDefaultBrowserOnly.UseVisualStyleBackColor = true;
            // 
            // ucPopup
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.chk_UseDefaultBrowserOnly);
            this.Controls.Add(this.picIcon);
            this.Controls.Add(this.lblDescription);
            this.Controls.Add(this.lblHeader);
            this.Controls.Add(this.picOverlapping);
            this.Controls.Add(this.picFromUpToDown);
            this.Controls.Add(this.picAutomated);
            this.Controls.Add(this.pbOverlapping);
            this.Controls.Add(this.pbFromUpToDown);
            this.Controls.Add(this.pbAutomated);
            this.Controls.Add(this.pnlShowFirst);
            this.Name = StringLookup.ii(-1439260668);
            this.Load += new System.EventHandler(this.UcPopupLoad);
            ((System.ComponentModel.ISupportInitialize)(this.picIcon)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picOverlapping)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picFromUpToDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picAutomated)).EndInit();
            this.pnlShowFirst.ResumeLayout(false);
            this.pnlShowFirst.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion Component Designer generated code
    }
}
