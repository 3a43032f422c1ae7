/*
 * A settings page that loads advanced call-handling options from the RegistryController and
 * UIController singletons, lets the user edit them, and writes them back. InitializeComponent
 * builds the controls and wires Load to Form_GotFocus. That handler fills every control from
 * stored values and then attaches _changed, which sets the shared dirty flag. Save returns early
 * unless that flag is set, then writes to a registry key under CallInfoRoot, to the current user's
 * run key and through controller properties. Save does not clear the flag itself; a caller resets
 * it through SetChanged.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.DPController;
using ALVORIA.CrmDataProvider.BrimeZa;
using NorreVio.Classes;
using NorreVio.Controller;

#endregion

namespace NorreVio.SettingsWindow
{
	/// <summary>
	/// The only state shared between loading, editing and saving is the dirty flag, so a caller
	/// needs nothing beyond Save and the flag accessors.
	/// </summary>
	public class ucAdvanced : ucBase
	{
		/// <summary>
		/// InitializeComponent also wires Load, so the values are read when the control is first
		/// shown rather than here.
		/// </summary>
		public ucAdvanced()
		{
			InitializeComponent();

			var d = UIController.Instance.AppModuleDictionary;
		}

		/// <summary>
		/// This handler is wired to Load, not to focus, so the values are read once each time the
		/// control loads; the registry cache is reset first so fresh values are read.
		/// </summary>
		private void Form_GotFocus(object sender, EventArgs eventArgs)
		{
			try
			{
				// Resetting the cache first makes every property read below go back to the
				// registry instead of returning a value read earlier.
				RegistryController.Instance.ResetRegistryCache();

				// Handlers are detached before the controls are filled so that loading stored
				// values does not mark the page dirty; every handler attached again further down
				// must appear here too, or a second load would attach it twice.
				checkBox1.CheckedChanged -= _changed;
				checkBox2.CheckedChanged -= _changed;
				checkBox3.CheckedChanged -= _changed;
				t3.TextChanged -= _changed;
				t1.TextChanged -= _changed;
				numericUpDown1.ValueChanged -= _changed;
				checkBox5.CheckedChanged -= _changed;
				checkBox8.CheckedChanged -= _changed;
				checkBox6.CheckedChanged -= _changed;
				checkBox7.CheckedChanged -= _changed;
				c1.SelectedValueChanged -= _changed;
				checkBox4.CheckedChanged -= _changed;
				numericTakeMaxRightDigitsIncomingUpDown.ValueChanged -= _changed;
				numericTakeMaxRightDigitsOriginalUpDown.ValueChanged -= _changed;
				tLocalExt.TextChanged -= _changed;
				appIdCombo.SelectedIndexChanged -= _changed;
				multipleAreaCodesTextBox.TextChanged -= _changed;

				checkBox2.Checked = RegistryController.Instance.DebugMode;
				checkBox3.Checked = UIController.Instance.ShowUserNotifications;
				// NumericUpDown throws when Value is set outside its range, so a stored interval
				// above 86400 jumps to the catch below, and the fields after this line keep their
				// previous contents.
				numericUpDown1.Value = RegistryController.Instance.CheckPDLTimeInterval;
				checkBox5.Checked = RegistryController.Instance.RemoveLeadingCharacterOnNumber;
				// A server override disables editing of the settings it controls; the values are
				// still shown, so the user sees what is in force.
				if (RegistryController.Instance.IsServerOverride)
				{
					checkBox5.Enabled = false;
				}
				t3.Text = RegistryController.Instance.MinimumNumberLength.ToString();
				t1.Text = RegistryController.Instance.InternalDomains;
				multipleAreaCodesTextBox.Text = RegistryController.Instance.MultipleAreaCodes;
				var tt = new ToolTip();
				tt.SetToolTip(multipleAreaCodesTextBox, StringLookup.ii(-1439247972));
				tLocalExt.Text = UIController.Instance.LocalTAPIExt;
				checkBox4.Checked = UIController.Instance.SearchPotentialMatches;
				// The incoming spinner accepts only 0 to 3; a stored 5 would throw here in the
				// same way.
				numericTakeMaxRightDigitsIncomingUpDown.Value =
					RegistryController.Instance.TakeMaxRightDigitsFromIncomingNumber;
				numericTakeMaxRightDigitsOriginalUpDown.Value =
					RegistryController.Instance.TakeMaxRightDigitsFromOriginal;
				// Binding the data source replaces the designer's fixed items with the module
				// names, so the combo shows only names, never ids.
				appIdCombo.DataSource = UIController.Instance.AppModuleDictionary.Values.ToList();
				// AppID is copied from the registry before the lookup, so the UI controller holds
				// the stored id even when no module name matches it.
				UIController.Instance.AppID = RegistryController.Instance.AppId;
				// The stored id is matched against the dictionary keys as text; when no key
				// matches, First throws, the empty catch swallows it, and the combo keeps its
				// default selection.
				if (UIController.Instance.AppID != string.Empty)
				{
					try
					{
						var appById =
							UIController.Instance.AppModuleDictionary.Where(kv => kv.Key.ToString() == UIController.Instance.AppID).First();
						var val = appById.Value;
						appIdCombo.Text = val;
					}
					catch
					{
					}
				}

				UserState us = new UserState();
				// The hotkey controls are filled and shown only when user state is installed;
				// otherwise they are hidden and keep their designer defaults.
				if (us.IsUserStateInstalled())
				{
					// The combo is filled with every System.Windows.Input.Key name so that the
					// stored key text below can select a matching item.
					foreach (var v in Enum.GetValues(typeof(System.Windows.Input.Key)))
					{
						c1.Items.Add(v);
					}
					checkBox8.Checked = UIController.Instance.UserState_Shift;
					checkBox6.Checked = UIController.Instance.UserState_Alt;
					checkBox7.Checked = UIController.Instance.UserState_Control;
					// Setting Text selects the item whose name equals the stored key; text with no
					// matching item still shows in the editable combo.
					c1.Text = UIController.Instance.UserState_Key;
				}
				else
				{
					checkBox6.Visible = false;
					checkBox7.Visible = false;
					checkBox8.Visible = false;
					label3.Visible = false;
					label17.Visible = false;
					c1.Visible = false;
					label13.Visible = false;
				}
				// This second override check disables the remaining server-controlled fields,
				// while the hotkey and module settings stay editable.
				if (RegistryController.Instance.IsServerOverride)
				{
					checkBox2.Enabled = false;
					numericUpDown1.Enabled = false;
					checkBox5.Enabled = false;
					t3.Enabled = false;
					t1.Enabled = false;
				}
			}
			catch (Exception e)
			{
				// Only the message is logged; because the second try block below is separate, the
				// handlers are still attached after a load failure.
				ManagedConnection.Instance.DebugMsg(StringLookup.ii(-1439250824) + e.Message);
			}
			try
			{
				// A value of any non-empty length under this key counts as starting with Windows
				// being on; if the key is missing, the box stays unchecked.
				var runKey = Registry.CurrentUser.OpenSubKey(StringLookup.ii(-1439216403));
				if (runKey != null && runKey.GetValue(StringLookup.ii(-1439216455), string.Empty).ToString().Length > 0)
				{
					checkBox1.Checked = true;
				}
				if (RegistryController.Instance.IsServerOverride)
				{
					checkBox1.Enabled = false;
				}
				// Handlers are attached only after all values are loaded, so from here on any user
				// edit sets the dirty flag that Save checks.
				checkBox2.CheckedChanged += _changed;
				checkBox3.CheckedChanged += _changed;
				checkBox1.CheckedChanged += _changed;
				t3.TextChanged += _changed;
				t1.TextChanged += _changed;
				numericUpDown1.ValueChanged += _changed;
				checkBox5.CheckedChanged += _changed;
				checkBox8.CheckedChanged += _changed;
				checkBox6.CheckedChanged += _changed;
				checkBox7.CheckedChanged += _changed;
				c1.SelectedValueChanged += _changed;
				checkBox4.CheckedChanged += _changed;
				numericTakeMaxRightDigitsIncomingUpDown.ValueChanged += _changed;
				numericTakeMaxRightDigitsOriginalUpDown.ValueChanged += _changed;
				tLocalExt.TextChanged += _changed;
				appIdCombo.SelectedIndexChanged += _changed;
				multipleAreaCodesTextBox.TextChanged += _changed;
			}
			catch
			{
			}
		}

		public void Save()
		{
			// Nothing is written unless an edit set the dirty flag, so merely opening the page
			// never rewrites the registry.
			if (!Changed)
			{
				return;
			}

			// CreateSubKey opens the key for writing and creates it first if it is missing, so the
			// SetValue calls below always have a target.
			var key = Registry.CurrentUser.CreateSubKey(RegistryController.Instance.CallInfoRoot);
			try
			{
				// The spinner's range tops out at 86400, so the conversion to int cannot overflow.
				RegistryController.Instance.CheckPDLTimeInterval = Convert.ToInt32(numericUpDown1.Value);
			}
			catch
			{
			}
			// The flag is written as the text form of the bool, for example "True" or "False".
			RegistryController.Instance.WriteCurrentUserKey(RegistryController.eRegKeys.removeLeadingCharacterOnNumber.ToString(),
				checkBox5.Checked.ToString());
			// The debugger switch takes effect in this process at once, separately from the
			// registry value written just below.
			Debugger.DebuggingIsActive = checkBox2.Checked;
			UIController.Instance.ShowUserNotifications = checkBox3.Checked;

			if (checkBox2.Checked)
			{
				key.SetValue(StringLookup.ii(-1439214666), StringLookup.ii(-1439185548));
			}
			else
			{
				key.SetValue(StringLookup.ii(-1439214666), StringLookup.ii(-1439196686));
			}
			// The minimum length is stored as the raw text from the box, with no numeric check, so
			// whatever was typed is what gets written.
			key.SetValue(StringLookup.ii(-1439251370), t3.Text);
			key.SetValue(StringLookup.ii(-1439251392), t1.Text);

			try
			{
				// When no key has been chosen, SelectedItem is null and SetValue throws; the catch
				// then skips the modifier values that follow as well.
				key.SetValue(StringLookup.ii(-1439248009), c1.SelectedItem);
				// The three modifier states are stored as "True" or "False" text.
				key.SetValue(StringLookup.ii(-1439248029), checkBox8.Checked.ToString());
				key.SetValue(StringLookup.ii(-1439248055), checkBox7.Checked.ToString());
				key.SetValue(StringLookup.ii(-1439248079), checkBox6.Checked.ToString());
			}
			catch
			{
			}

			try
			{
				if (checkBox1.Checked)
				{
					// The install path is wrapped in the same string on both sides before it is
					// stored as the startup entry.
					var str =
					  StringLookup.ii(-1439216502)
					  + Path.Combine(DPRegistryController.ApplicationInstallationPath, StringLookup.ii(-1439251355)) + StringLookup.ii(-1439216502);
					str = str.Replace(StringLookup.ii(-1439216535), StringLookup.ii(-1439216544));
					ManagedConnection.Instance.DebugMsg(StringLookup.ii(-1439216552) + str);
					// The run key is opened writable; if it is missing, OpenSubKey returns null,
					// the SetValue call throws, and the catch leaves startup unchanged.
					Registry.CurrentUser.OpenSubKey(StringLookup.ii(-1439216403), true).SetValue(StringLookup.ii(-1439216455), str);
				}
				else
				{
					// DeleteValue throws when the value does not exist, and the catch swallows it,
					// so turning off a setting that was already off has no effect.
					Registry.CurrentUser.CreateSubKey(StringLookup.ii(-1439216403)).DeleteValue(StringLookup.ii(-1439216455));
				}
			}
			catch
			{
			}

			try
			{

				// These writes go through the UI controller properties rather than straight to the
				// key opened above.
				UIController.Instance.SearchPotentialMatches = checkBox4.Checked;
				// Both casts truncate the decimals; the incoming spinner is capped at 3 by its
				// designer maximum.
				UIController.Instance.TakeMaxRightDigitsFromIncomingNumber = (int)numericTakeMaxRightDigitsIncomingUpDown.Value;
				UIController.Instance.TakeMaxRightDigitsFromOriginal = (int)numericTakeMaxRightDigitsOriginalUpDown.Value;
				UIController.Instance.LocalTAPIExt = tLocalExt.Text;
				// The selected name is mapped back to its key; if no entry has that name, the
				// stored id is left unchanged.
				var selectedModuleName = appIdCombo.SelectedItem.ToString();
				var appIdIndexed = UIController.Instance.AppModuleDictionary.Where(kv => kv.Value == selectedModuleName);

				// Names are compared exactly, so when two modules share a name, the first matching
				// key wins.
				if (appIdIndexed.Count() > 0)
				{
					RegistryController.Instance.AppId = appIdIndexed.First().Key.ToString();
					UIController.Instance.AppID = RegistryController.Instance.AppId;
				}
			}
			catch
			{
			}

			// The area codes are saved outside every try block, so an exception from any earlier
			// unguarded write skips this one.
			RegistryController.Instance.MultipleAreaCodes = multipleAreaCodesTextBox.Text;
		}

		/// <summary>
		/// Read-only view of the dirty flag; Save relies on it to decide whether to write anything.
		/// </summary>
		public bool Changed
		{
			get
			{
				return _bIsDirty;
			}
		}

		/// <summary>
		/// Returns the same value as Changed.
		/// </summary>
		internal bool GetChanged()
		{
			return _bIsDirty;
		}

		/// <summary>
		/// This is the only way to clear the flag; passing true marks the page dirty without any
		/// edit.
		/// </summary>
		internal void SetChanged(bool changed)
		{
			_bIsDirty = changed;
		}

		/// <summary>
		/// A shared handler for every editable control; it only ever sets the flag, and SetChanged
		/// is the only way to clear it.
		/// </summary>
		private void _changed(object sender, EventArgs eventArgs)
		{
			// A programmatic value change also fires these events, so the flag is set whenever a
			// watched control changes while the handlers are attached.
			_bIsDirty = true;
		}

		/// <summary>
		/// The component container is disposed only on an explicit dispose, and the base class then
		/// releases the controls.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (_components != null))
			{
				_components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The BeginInit and EndInit pairs make each spinner apply its Maximum before its Value;
		/// the Load wiring at the end is what starts Form_GotFocus. The delay spinner runs from 0
		/// to 86400 in steps of 10, and the incoming digits spinner from 0 to 3 with a default of
		/// 2. Both digit spinners are ReadOnly, so they change only through their arrows.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources =
				new System.ComponentModel.ComponentResourceManager(typeof(ucAdvanced));
			this.label8 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.numericTakeMaxRightDigitsOriginalUpDown = new System.Windows.Forms.NumericUpDown();
			this.numericTakeMaxRightDigitsIncomingUpDown = new System.Windows.Forms.NumericUpDown();
			this.checkBox4 = new System.Windows.Forms.CheckBox();
			this.label14 = new System.Windows.Forms.Label();
			this.c1 = new System.Windows.Forms.ComboBox();
			this.label13 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.checkBox6 = new System.Windows.Forms.CheckBox();
			this.checkBox7 = new System.Windows.Forms.CheckBox();
			this.checkBox8 = new System.Windows.Forms.CheckBox();
			this.label17 = new System.Windows.Forms.Label();
			this.checkBox3 = new System.Windows.Forms.CheckBox();
			this.pictureBox2 = new System.Windows.Forms.PictureBox();
			this.label12 = new System.Windows.Forms.Label();
			this.header17 = new System.Windows.Forms.Label();
			this.t1 = new System.Windows.Forms.TextBox();
			this.label18 = new System.Windows.Forms.Label();
			this.t3 = new System.Windows.Forms.TextBox();
			this.label19 = new System.Windows.Forms.Label();
			this.checkBox5 = new System.Windows.Forms.CheckBox();
			this.label27 = new System.Windows.Forms.Label();
			this.label35 = new System.Windows.Forms.Label();
			this.numericUpDown1 = new System.Windows.Forms.NumericUpDown();
			this.label42 = new System.Windows.Forms.Label();
			this.label43 = new System.Windows.Forms.Label();
			this.label44 = new System.Windows.Forms.Label();
			this.checkBox1 = new System.Windows.Forms.CheckBox();
			this.checkBox2 = new System.Windows.Forms.CheckBox();
			this.tLocalExt = new System.Windows.Forms.TextBox();
			this.label45 = new System.Windows.Forms.Label();
			this.label46 = new System.Windows.Forms.Label();
			this.listBox1 = new System.Windows.Forms.ListBox();
			this.label47 = new System.Windows.Forms.Label();
			this.appIdCombo = new System.Windows.Forms.ComboBox();
			this.multipleAreaCodesTextBox = new System.Windows.Forms.TextBox();
			this.label49 = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.numericTakeMaxRightDigitsOriginalUpDown))
				.BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericTakeMaxRightDigitsIncomingUpDown))
				.BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).BeginInit();
			this.SuspendLayout();
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(66, 509);
			this.label8.Name = StringLookup.ii(-1439248099);
			this.label8.Size = new System.Drawing.Size(324, 13);
			this.label8.TabIndex = 109;
			this.label8.Text = StringLookup.ii(-1439248114);
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(66, 482);
			this.label7.Name = StringLookup.ii(-1439248191);
			this.label7.Size = new System.Drawing.Size(333, 13);
			this.label7.TabIndex = 108;
			this.label7.Text = StringLookup.ii(-1439248206);
			// 
			// numericTakeMaxRightDigitsOriginalUpDown
			// 
			this.numericTakeMaxRightDigitsOriginalUpDown.Location = new System.Drawing.Point(29, 507);
			this.numericTakeMaxRightDigitsOriginalUpDown.Name = StringLookup.ii(-1439248283);
			this.numericTakeMaxRightDigitsOriginalUpDown.ReadOnly = true;
			this.numericTakeMaxRightDigitsOriginalUpDown.Size = new System.Drawing.Size(31, 20);
			this.numericTakeMaxRightDigitsOriginalUpDown.TabIndex = 107;
			// 
			// numericTakeMaxRightDigitsIncomingUpDown
			// 
			this.numericTakeMaxRightDigitsIncomingUpDown.Location = new System.Drawing.Point(29, 480);
			this.numericTakeMaxRightDigitsIncomingUpDown.Maximum = new decimal(new int[] { 3, 0, 0, 0 });
			this.numericTakeMaxRightDigitsIncomingUpDown.Name = StringLookup.ii(-1439248305);
			this.numericTakeMaxRightDigitsIncomingUpDown.ReadOnly = true;
			this.numericTakeMaxRightDigitsIncomingUpDown.Size = new System.Drawing.Size(31, 20);
			this.numericTakeMaxRightDigitsIncomingUpDown.TabIndex = 106;
			this.numericTakeMaxRightDigitsIncomingUpDown.Tag = string.Empty;
			this.numericTakeMaxRightDigitsIncomingUpDown.Value = new decimal(new int[] { 2, 0, 0, 0 });
			// 
			// checkBox4
			// 
			this.checkBox4.AutoSize = true;
			this.checkBox4.Location = new System.Drawing.Point(13, 457);
			this.checkBox4.Name = StringLookup.ii(-1439248335);
			this.checkBox4.Size = new System.Drawing.Size(197, 17);
			this.checkBox4.TabIndex = 105;
			this.checkBox4.Text = StringLookup.ii(-1439248364);
			this.checkBox4.UseVisualStyleBackColor = true;
			// 
			// label14
			// 
			this.label14.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.label14.BackColor = System.Drawing.Color.Gainsboro;
			this.label14.Font = new System.Drawing.Font(StringLookup.ii(-1439239214),
				8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label14.Location = new System.Drawing.Point(3, 435);
			this.label14.Name = StringLookup.ii(-1439247383);
			this.label14.Size = new System.Drawing.Size(1264, 17);
			this.label14.TabIndex = 104;
			this.label14.Text = StringLookup.ii(-1439247411);
			// 
			// c1
			// 
			this.c1.FormattingEnabled = true;
			this.c1.Location = new System.Drawing.Point(290, 591);
			this.c1.Name = StringLookup.ii(-1439247442);
			this.c1.Size = new System.Drawing.Size(121, 21);
			this.c1.TabIndex = 103;
			// 
			// label13
			// 
			this.label13.AutoSize = true;
			this.label13.Location = new System.Drawing.Point(10, 571);
			this.label13.Name = StringLookup.ii(-1439247460);
			this.label13.Size = new System.Drawing.Size(50, 13);
			this.label13.TabIndex = 101;
			this.label13.Text = StringLookup.ii(-1439247473);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(258, 594);
			this.label3.Name = StringLookup.ii(-1439247489);
			this.label3.Size = new System.Drawing.Size(28, 13);
			this.label3.TabIndex = 100;
			this.label3.Text = StringLookup.ii(-1439247501);
			// 
			// checkBox6
			// 
			this.checkBox6.AutoSize = true;
			this.checkBox6.Location = new System.Drawing.Point(152, 593);
			this.checkBox6.Name = StringLookup.ii(-1439247516);
			this.checkBox6.Size = new System.Drawing.Size(38, 17);
			this.checkBox6.TabIndex = 98;
			this.checkBox6.Text = StringLookup.ii(-1439247531);
			// 
			// checkBox7
			// 
			this.checkBox7.AutoSize = true;
			this.checkBox7.Location = new System.Drawing.Point(77, 593);
			this.checkBox7.Name = StringLookup.ii(-1439247537);
			this.checkBox7.Size = new System.Drawing.Size(59, 17);
			this.checkBox7.TabIndex = 97;
			this.checkBox7.Text = StringLookup.ii(-1439247560);
			// 
			// checkBox8
			// 
			this.checkBox8.AutoSize = true;
			this.checkBox8.Location = new System.Drawing.Point(13, 593);
			this.checkBox8.Name = StringLookup.ii(-1439247570);
			this.checkBox8.Size = new System.Drawing.Size(47, 17);
			this.checkBox8.TabIndex = 96;
			this.checkBox8.Text = StringLookup.ii(-1439247591);
			// 
			// label17
			// 
			this.label17.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.label17.BackColor = System.Drawing.Color.Gainsboro;
			this.label17.Font = new System.Drawing.Font(StringLookup.ii(-1439239214),
				8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label17.Location = new System.Drawing.Point(3, 546);
			this.label17.Name = StringLookup.ii(-1439247603);
			this.label17.Size = new System.Drawing.Size(1264, 17);
			this.label17.TabIndex = 95;
			this.label17.Text = StringLookup.ii(-1439247624);
			// 
			// checkBox3
			// 
			this.checkBox3.AutoSize = true;
			this.checkBox3.Location = new System.Drawing.Point(13, 240);
			this.checkBox3.Name = StringLookup.ii(-1439247649);
			this.checkBox3.Size = new System.Drawing.Size(221, 17);
			this.checkBox3.TabIndex = 94;
			this.checkBox3.Text = StringLookup.ii(-1439247676);
			this.checkBox3.UseVisualStyleBackColor = true;
			// 
			// pictureBox2
			// 
			this.pictureBox2.Image = ((System.Drawing.Image)(resources.GetObject(StringLookup.ii(-1439239176))));
			this.pictureBox2.Location = new System.Drawing.Point(13, 0);
			this.pictureBox2.Name = StringLookup.ii(-1439239200);
			this.pictureBox2.Size = new System.Drawing.Size(32, 32);
			this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.pictureBox2.TabIndex = 93;
			this.pictureBox2.TabStop = false;
			// 
			// label12
			// 
			this.label12.Font = new System.Drawing.Font(
				StringLookup.ii(-1439239214), 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label12.Location = new System.Drawing.Point(51, 0);
			this.label12.Name = StringLookup.ii(-1439247723);
			this.label12.Size = new System.Drawing.Size(526, 28);
			this.label12.TabIndex = 92;
			this.label12.Text = StringLookup.ii(-1439247739);
			this.label12.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// header17
			// 
			this.header17.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.header17.BackColor = System.Drawing.Color.Gainsboro;
			this.header17.Font = new System.Drawing.Font(StringLookup.ii(-1439239214),
			8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.header17.Location = new System.Drawing.Point(3, 265);
			this.header17.Name = StringLookup.ii(-1439247780);
			this.header17.Size = new System.Drawing.Size(1264, 17);
			this.header17.TabIndex = 47;
			this.header17.Text = StringLookup.ii(-1439247805);
			// 
			// t1
			// 
			this.t1.Location = new System.Drawing.Point(114, 312);
			this.t1.Name = StringLookup.ii(-1439251753);
			this.t1.Size = new System.Drawing.Size(162, 20);
			this.t1.TabIndex = 46;
			this.t1.Tag = string.Empty;
			// 
			// label18
			// 
			this.label18.AutoSize = true;
			this.label18.Location = new System.Drawing.Point(10, 316);
			this.label18.Name = StringLookup.ii(-1439251795);
			this.label18.Size = new System.Drawing.Size(89, 13);
			this.label18.TabIndex = 45;
			this.label18.Text = StringLookup.ii(-1439251819);
			// 
			// t3
			// 
			this.t3.Location = new System.Drawing.Point(13, 288);
			this.t3.Name = StringLookup.ii(-1439251903);
			this.t3.Size = new System.Drawing.Size(32, 20);
			this.t3.TabIndex = 44;
			this.t3.Text = StringLookup.ii(-1439251923);
			// 
			// label19
			// 
			this.label19.Location = new System.Drawing.Point(48, 292);
			this.label19.Name = StringLookup.ii(-1439248918);
			this.label19.Size = new System.Drawing.Size(445, 16);
			this.label19.TabIndex = 43;
			this.label19.Text = StringLookup.ii(-1439248938);
			// 
			// checkBox5
			// 
			this.checkBox5.Location = new System.Drawing.Point(13, 111);
			this.checkBox5.Name = StringLookup.ii(-1439248807);
			this.checkBox5.Size = new System.Drawing.Size(255, 16);
			this.checkBox5.TabIndex = 42;
			this.checkBox5.Text = StringLookup.ii(-1439248829);
			// 
			// label27
			// 
			this.label27.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.label27.BackColor = System.Drawing.Color.Gainsboro;
			this.label27.Font = new System.Drawing.Font(StringLookup.ii(-1439239214),
				8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label27.Location = new System.Drawing.Point(3, 195);
			this.label27.Name = StringLookup.ii(-1439247851);
			this.label27.Size = new System.Drawing.Size(1264, 17);
			this.label27.TabIndex = 41;
			this.label27.Text = StringLookup.ii(-1439247868);
			// 
			// label35
			// 
			this.label35.AutoSize = true;
			this.label35.Location = new System.Drawing.Point(74, 163);
			this.label35.Name = StringLookup.ii(-1439250268);
			this.label35.Size = new System.Drawing.Size(116, 13);
			this.label35.TabIndex = 40;
			this.label35.Text = StringLookup.ii(-1439250301);
			// 
			// numericUpDown1
			// 
			this.numericUpDown1.Increment = new decimal(new int[] { 10, 0, 0, 0 });
			this.numericUpDown1.Location = new System.Drawing.Point(11, 161);
			this.numericUpDown1.Maximum = new decimal(new int[] { 86400, 0, 0, 0 });
			this.numericUpDown1.Name = StringLookup.ii(-1439250335);
			this.numericUpDown1.Size = new System.Drawing.Size(57, 20);
			this.numericUpDown1.TabIndex = 39;
			// 
			// label42
			// 
			this.label42.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.label42.BackColor = System.Drawing.Color.Gainsboro;
			this.label42.Font = new System.Drawing.Font(StringLookup.ii(-1439239214),
				8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label42.Location = new System.Drawing.Point(3, 137);
			this.label42.Name = StringLookup.ii(-1439244808);
			this.label42.Size = new System.Drawing.Size(1264, 17);
			this.label42.TabIndex = 38;
			this.label42.Text = StringLookup.ii(-1439250234);
			// 
			// label43
			// 
			this.label43.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.label43.BackColor = System.Drawing.Color.Gainsboro;
			this.label43.Font = new System.Drawing.Font(StringLookup.ii(-1439239214),
				8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label43.Location = new System.Drawing.Point(3, 88);
			this.label43.Name = StringLookup.ii(-1439244836);
			this.label43.Size = new System.Drawing.Size(1264, 17);
			this.label43.TabIndex = 36;
			this.label43.Text = StringLookup.ii(-1439244857);
			// 
			// label44
			// 
			this.label44.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.label44.BackColor = System.Drawing.Color.Gainsboro;
			this.label44.Font = new System.Drawing.Font(StringLookup.ii(-1439239214),
				8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label44.Location = new System.Drawing.Point(3, 45);
			this.label44.Name = StringLookup.ii(-1439244884);
			this.label44.Size = new System.Drawing.Size(1264, 17);
			this.label44.TabIndex = 35;
			this.label44.Text = StringLookup.ii(-1439244903);
			// 
			// checkBox1
			// 
			this.checkBox1.AutoSize = true;
			this.checkBox1.Location = new System.Drawing.Point(13, 68);
			this.checkBox1.Name = StringLookup.ii(-1439248716);
			this.checkBox1.Size = new System.Drawing.Size(160, 17);
			this.checkBox1.TabIndex = 34;
			this.checkBox1.Text = StringLookup.ii(-1439248732);
			// 
			// checkBox2
			// 
			this.checkBox2.AutoSize = true;
			this.checkBox2.Location = new System.Drawing.Point(13, 217);
			this.checkBox2.Name = StringLookup.ii(-1439248762);
			this.checkBox2.Size = new System.Drawing.Size(119, 17);
			this.checkBox2.TabIndex = 33;
			this.checkBox2.Text = StringLookup.ii(-1439248778);
			// 
			// tLocalExt
			// 
			this.tLocalExt.Location = new System.Drawing.Point(13, 335);
			this.tLocalExt.Name = StringLookup.ii(-1439244913);
			this.tLocalExt.Size = new System.Drawing.Size(66, 20);
			this.tLocalExt.TabIndex = 110;
			// 
			// label45
			// 
			this.label45.AutoEllipsis = true;
			this.label45.AutoSize = true;
			this.label45.Location = new System.Drawing.Point(85, 338);
			this.label45.Name = StringLookup.ii(-1439244935);
			this.label45.Size = new System.Drawing.Size(119, 13);
			this.label45.TabIndex = 111;
			this.label45.Text = StringLookup.ii(-1439244949);
			// 
			// label46
			// 
			this.label46.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.label46.BackColor = System.Drawing.Color.Gainsboro;
			this.label46.Font = new System.Drawing.Font(StringLookup.ii(-1439239214),
				8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label46.Location = new System.Drawing.Point(3, 368);
			this.label46.Name = StringLookup.ii(-1439244978);
			this.label46.Size = new System.Drawing.Size(1100, 17);
			this.label46.TabIndex = 114;
			this.label46.Text = StringLookup.ii(-1439245005);
			// 
			// listBox1
			// 
			this.listBox1.Location = new System.Drawing.Point(0, 0);
			this.listBox1.Name = StringLookup.ii(-1439245036);
			this.listBox1.Size = new System.Drawing.Size(120, 96);
			this.listBox1.TabIndex = 0;
			// 
			// label47
			// 
			this.label47.AutoSize = true;
			this.label47.Location = new System.Drawing.Point(10, 398);
			this.label47.Name = StringLookup.ii(-1439245046);
			this.label47.Size = new System.Drawing.Size(40, 13);
			this.label47.TabIndex = 115;
			this.label47.Text = StringLookup.ii(-1439245061);
			// 
			// appIdCombo
			// 
			this.appIdCombo.FormattingEnabled = true;
			this.appIdCombo.Items.AddRange(new object[] {StringLookup.ii(-1439245074),StringLookup.ii(-1439245088),StringLookup.ii(-1439245094)});
			this.appIdCombo.Location = new System.Drawing.Point(56, 395);
			this.appIdCombo.Name = StringLookup.ii(-1439245108);
			this.appIdCombo.Size = new System.Drawing.Size(492, 21);
			this.appIdCombo.TabIndex = 116;
			// 
			// multipleAreaCodesTextBox
			// 
			this.multipleAreaCodesTextBox.Location = new System.Drawing.Point(407, 312);
			this.multipleAreaCodesTextBox.Name = StringLookup.ii(-1439245130);
			this.multipleAreaCodesTextBox.Size = new System.Drawing.Size(141, 20);
			this.multipleAreaCodesTextBox.TabIndex = 117;
			// 
			// label49
			// 
			this.label49.AutoSize = true;
			this.label49.Location = new System.Drawing.Point(297, 315);
			this.label49.Name = StringLookup.ii(-1439245160);
			this.label49.Size = new System.Drawing.Size(104, 13);
			this.label49.TabIndex = 118;
			this.label49.Text = StringLookup.ii(-1439245182);
			// 
			// ucAdvanced
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoScroll = true;
			this.Controls.Add(this.label49);
			this.Controls.Add(this.multipleAreaCodesTextBox);
			this.Controls.Add(this.appIdCombo);
			this.Controls.Add(this.label47);
			this.Controls.Add(this.label46);
			this.Controls.Add(this.label45);
			this.Controls.Add(this.tLocalExt);
			this.Controls.Add(this.label8);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.numericTakeMaxRightDigitsOriginalUpDown);
			this.Controls.Add(this.numericTakeMaxRightDigitsIncomingUpDown);
			this.Controls.Add(this.checkBox4);
			this.Controls.Add(this.label14);
			this.Controls.Add(this.c1);
			this.Controls.Add(this.label13);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.checkBox6);
			this.Controls.Add(this.checkBox7);
			this.Controls.Add(this.checkBox8);
			this.Controls.Add(this.label17);
			this.Controls.Add(this.checkBox3);
			this.Controls.Add(this.pictureBox2);
			this.Controls.Add(this.label12);
			this.Controls.Add(this.header17);
			this.Controls.Add(this.t1);
			this.Controls.Add(this.label18);
			this.Controls.Add(this.t3);
			this.Controls.Add(this.label19);
			this.Controls.Add(this.checkBox5);
			this.Controls.Add(this.label27);
			this.Controls.Add(this.label35);
			this.Controls.Add(this.numericUpDown1);
			this.Controls.Add(this.label42);
			this.Controls.Add(this.label43);
			this.Controls.Add(this.label44);
			this.Controls.Add(this.checkBox1);
			this.Controls.Add(this.checkBox2);
			this.Name = StringLookup.ii(-1439245209);
			this.Size = new System.Drawing.Size(415, 407);
			this.Load += new System.EventHandler(this.Form_GotFocus);
			((System.ComponentModel.ISupportInitialize)(this.numericTakeMaxRightDigitsOriginalUpDown))
				.EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericTakeMaxRightDigitsIncomingUpDown))
				.EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#region Globals

		/// <summary>
		/// Set by _changed, read by Changed and GetChanged, and cleared only through SetChanged.
		/// </summary>
		private bool _bIsDirty;
		private IContainer _components;
		private CheckBox checkBox1;
		private CheckBox checkBox2;
		private Label label8;
		private Label label14;
		private Label label17;
		private CheckBox checkBox3;
		private PictureBox pictureBox2;
		private Label label12;
		private Label header17;
		private CheckBox checkBox5;
		private Label label27;
		private Label label35;
		/// <summary>
		/// Holds the interval that Save converts to int; its designer range is 0 to 86400.
		/// </summary>
		private NumericUpDown numericUpDown1;
		private Label label42;
		private Label label43;
		private Label label44;
		private TextBox tLocalExt;
		private Label label45;
		private Label label46;
		private ListBox listBox1;
		private Label label47;
		private TextBox multipleAreaCodesTextBox;
		private Label label49;
		private Label label7;
		#endregion

		private NumericUpDown numericTakeMaxRightDigitsOriginalUpDown;
		private NumericUpDown numericTakeMaxRightDigitsIncomingUpDown;
		private CheckBox checkBox4;
		/// <summary>
		/// Lists the key names for the user-state hotkey; Save stores SelectedItem, not Text, so
		/// only a chosen list item gets written.
		/// </summary>
		private ComboBox c1;
		private Label label13;
		private Label label3;
		private CheckBox checkBox6;
		private CheckBox checkBox7;
		private CheckBox checkBox8;
		private TextBox t1;
		private Label label18;
		private TextBox t3;
		private Label label19;
		/// <summary>
		/// On load its designer items are replaced by the module names, and Save maps the chosen
		/// name back to its dictionary key.
		/// </summary>
		private ComboBox appIdCombo;
	}
}
