/*
 * Shows a settings dialog whose controls mirror per-user registry values, with one extra tab for
 * each line plugin's configuration control. The constructor builds the fixed tabs, binds the
 * entity-type list and hooks plugin events. Load copies stored values into the controls, locks
 * many of them when a server override is in force, and then attaches change tracking. OK validates
 * all plugin pages, writes values through RegistryController and a raw CurrentUser key, updates
 * the Run entry, saves changed plugin pages and closes. Any other close folds plugin edits into
 * hasChanges and, if the user agrees, reruns the OK path with saveOnClosing set.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.DPController;
using ALVORIA.CrmDataProvider.Helper;
using ALVORIA.PluginInterfaces.Interfaces;
using NorreVio.Controller;

namespace NorreVio.SettingsWindow
{
	public class FormConfig : Form
	{
		/// <summary>
		/// Set as soon as OK is pressed, even when plugin validation then stops the save.
		/// FormClosing checks it first and skips the unsaved-changes prompt once it is true.
		/// </summary>
		private bool submitted;

		/// <summary>
		/// In this class it is raised by OnSettingChanged for the controls wired in Load, and by
		/// FormClosing for plugin pages whose Changed is true. It is set only to true and is read
		/// only in FormClosing.
		/// </summary>
		private bool hasChanges;

		/// <summary>
		/// Set only in FormClosing, just before btnSubmitConfig_Click is reused from there. The
		/// submit path reads it to decide whether to show its message boxes.
		/// </summary>
		private bool saveOnClosing;

		private Button btnSubmitConfig;

		private Container components;

		private Button btnBoard;

		/// <summary>
		/// Holds the Dialer and Click2Dial tabs from InitializeComponent followed by one tab per
		/// plugin. The save, default and closing loops scan all of them, but only plugin tabs have
		/// an IPluginConfiguration as a direct child.
		/// </summary>
		private TabControl tabControl;

		private TabPage tabCTI;

		private TabPage tabClick2dial;

		private GroupBox gbDebug;

		private CheckBox cbDebugMode;

		private GroupBox gbOutgoingCallsActivity;

		private CheckBox cbAlwaysOpenCRMActivity_OUT;

		private RadioButton rbCreateActivity_Not_OUT;

		private RadioButton rbCreateActivity_OUT;

		private CheckBox cbAlwaysOpenNewCRMEntity_IN;

		private CheckBox cbAlwaysOpenCRMActivity_IN;

		private RadioButton rbCreateActivity_Not_IN;

		private RadioButton rbCreateActivity_IN;

		private CheckBox cbAlwaysOpenCRMEntity_IN;

		private Label lblPopup;

		private NumericUpDown nudCallThreshold;

		private GroupBox gbCallingOptions;

		private GroupBox gbIncomingCallsActivity;

		private TextBox tbLengthOfNumbers;

		private Label lblLengthOfNumbers;

		private CheckBox cbAutorunEnabled;

		private RadioButton rbReactOnLift_reacts;

		private RadioButton rbReactOnLift_lifted;

		private Label lblReactWhen;

		/// <summary>
		/// Bound to entityTypes in the constructor. Its SelectedValue is the English key, not the
		/// translated text shown.
		/// </summary>
		private ComboBox cbCRMEntityType;

		private Label lblRegardingEntity;

		private CheckBox cbOpenActivity_unrecognized;

		private CheckBox cbRemoveLeadingCharacter;

		private Button btnToCrmSettings;

		private GroupBox grpInternal;

		private CheckBox cbAlwaysOpenCRMEntity_OUT;

		private GroupBox gbMainWindow;

		private CheckBox cbReturnEntitiesWithoutNumbers;

		private CheckBox cbOpenPhoneActivityOnPersonalNumbersOnIncommingCalls;

		private CheckBox cbOpenPhoneActivityOnPersonalNumbersOnOutgoingCalls;

		private Label lblRemovePopupAfter;

		private NumericUpDown nudBalloonAppearance;

		private GroupBox gbCallOffset;

		private Label lblOffsetYX;

		private Label lblOffsetXY;

		/// <summary>
		/// Vertical balloon offset, range -8000 to 8000, saved as Y_Offset and as CallThresholdYX.
		/// OnPluginUpdated can raise it to 100.
		/// </summary>
		private NumericUpDown nudCallThresholdYX;

		/// <summary>
		/// Horizontal balloon offset, range -20000 to 20000, saved as X_Offset and as
		/// CallThresholdXY.
		/// </summary>
		private NumericUpDown nudCallThresholdXY;

		private TextBox tbInternalDomains;

		private Label lblInternalDomains;

		private CheckBox cbBalloonAutoClose;

		private CheckBox cbPreventOfferingPopups;

		private CheckBox cbPreventDialingPopups;

		private Label lblDestinationIE;

		private Label lblInternal_OpenIE;

		private Label lblInternal_NumberLookUp;

		private Label lblInternal_PopUp;

		private CheckBox cbInternal_OpenIE_OUT;

		private CheckBox cbInternal_NumberLookUp_OUT;

		private CheckBox cbInternal_ShowBalloon_OUT;

		private CheckBox cbInternal_OpenIE_IN;

		private CheckBox cbInternal_NumberLookUp_IN;

		private Label lblDestination;

		private CheckBox cbInternal_ShowBalloon_IN;

		private Splitter splitter1;

		private Label lblFontSize;

		private NumericUpDown nudFontSize;

		private Label lblDisplayCRMFontSize;

		private NumericUpDown nudDisplayCRMFontSize;

		private GroupBox grpPositionStyle;

		private RadioButton rbGenerateActivity_LastDestination;

		private RadioButton cbGenerateActivity_LastDestination;

		private RadioButton rbFromLeftToRight;

		private RadioButton rbFromUpToDown;

		private RadioButton rbOverlapping;

		private Panel panelAnchor;

		private PictureBox pic0;

		private PictureBox pic2;

		private PictureBox pic1;

		/// <summary>
		/// Exact-match option for internal number lookups. On save, this one value drives two
		/// registry keys, and the box is enabled only while either lookup box is ticked.
		/// </summary>
		private CheckBox cbInternalMatches;

		private GroupBox gbChkPDL;

		private Label lblCheckPDL;

		/// <summary>
		/// Interval in seconds from 0 to 86400, in steps of 10, and its label marks 0 as off. On
		/// save it is written both through CheckPDLTimeInterval and as a raw string value.
		/// </summary>
		private NumericUpDown nudCheckPDL;

		private Button btnBack2PositionDefault;

		/// <summary>
		/// Items for cbCRMEntityType, filled in the constructor in the order contact, opportunity,
		/// account.
		/// </summary>
		private ArrayList entityTypes = new ArrayList();

		/// <summary>
		/// Order matters here. InitializeComponent must create the controls before the list is
		/// bound and the plugin tabs are appended, and translation runs last.
		/// </summary>
		public FormConfig()
		{
			// Visual styles apply to controls created after this call, which is why it precedes
			// InitializeComponent.
			Application.EnableVisualStyles();
			InitializeComponent();
			// Each item holds a translated label for display and a fixed English key, which is the
			// value stored.
			entityTypes.Add(new cboItem(UIController.Instance.Translator.TranslateString("contact", "contact"), "contact"));
			entityTypes.Add(new cboItem(UIController.Instance.Translator.TranslateString("opportunity", "opportunity"), "opportunity"));
			entityTypes.Add(new cboItem(UIController.Instance.Translator.TranslateString("account", "account"), "account"));
			// DisplayMember and ValueMember are looked up by property name on each cboItem, so
			// these strings must stay in step with that type.
			cbCRMEntityType.DataSource = entityTypes;
			cbCRMEntityType.DisplayMember = "value";
			cbCRMEntityType.ValueMember = "key";
			IPluginConfiguration pluginConfiguration = null;
			// Plugin tabs follow the two fixed tabs in the order AllPlugins yields them. That
			// order decides the ETapi and Lync2010 check in the save loop.
			foreach (ILinePlugin linePlugin in UIController.Instance.PluginManager.AllPlugins)
			{
				// The tab name must equal PluginName, because OnPluginDefault finds a plugin's
				// page by matching these names.
				TabPage tabPage = new TabPage(linePlugin.PluginName);
				tabPage.Name = linePlugin.PluginName;
				// A plugin may return null, and then no events are hooked for it.
				pluginConfiguration = linePlugin.GetConfigControl();
				if (pluginConfiguration != null)
				{
					((UserControl)pluginConfiguration).Dock = DockStyle.Fill;
					// Both handlers act while the dialog is open: an update is saved at once, and
					// a new default clears the flag on the other pages.
					pluginConfiguration.PluginUpdated += OnPluginUpdated;
					pluginConfiguration.PluginDefault += OnPluginDefault;
				}
				tabPage.Controls.Add((UserControl)pluginConfiguration);
				tabControl.TabPages.Add(tabPage);
			}
			// Runs after the plugin tabs are added, so their controls are translated too.
			UIController.Instance.Translator.TranslateControls(components, base.Controls);
		}

		/// <summary>
		/// Shared handler for the controls attached at the end of Load. Any edit marks the dialog
		/// as changed for the close prompt.
		/// </summary>
		private void OnSettingChanged(object sender, EventArgs e)
		{
			SetHasChanges(true);
		}

		private void rbCreateActivity_IN_CheckedChanged(object sender, EventArgs e)
		{
		}

		private void rbCreateActivity_OUT_CheckedChanged(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Only one plugin may be the default. Its own checkbox is disabled so it cannot be
		/// unticked, and every other page is cleared and made selectable again.
		/// </summary>
		private void OnPluginDefault(ILinePlugin linePlugin)
		{
			foreach (TabPage tabPage in tabControl.TabPages)
			{
				IPluginConfiguration pluginConfiguration;
				// Tabs are matched by Name, which the constructor set to PluginName. Two plugins
				// with the same name would both be treated as the default page.
				if (tabPage.Name == linePlugin.PluginName)
				{
					foreach (Control control in tabPage.Controls)
					{
						// Only direct children are checked. The constructor adds the plugin
						// control straight onto its tab, so no deeper search is needed.
						pluginConfiguration = control as IPluginConfiguration;
						if (pluginConfiguration != null)
						{
							pluginConfiguration.DefaultPluginCheckbox.Enabled = false;
						}
					}
					continue;
				}
				foreach (Control control2 in tabPage.Controls)
				{
					pluginConfiguration = control2 as IPluginConfiguration;
					if (pluginConfiguration != null)
					{
						// DefaultPlugin is cleared on every other page without first checking
						// whether that page was the default.
						pluginConfiguration.DefaultPlugin = false;
						pluginConfiguration.DefaultPluginCheckbox.Enabled = true;
					}
				}
			}
		}

		/// <summary>
		/// An enabled TAPI plugin forces the vertical balloon offset to at least 100. The value
		/// goes to the control and to the registry at once, so it holds even if the dialog is
		/// cancelled.
		/// </summary>
		private void OnPluginUpdated(ILinePlugin linePlugin)
		{
			// Ordinal, case-sensitive substring test on the plugin name.
			if (linePlugin.PluginName.Contains("TAPI"))
			{
				if (!linePlugin.Disabled)
				{
					// For example, a current offset of 40 becomes 100, while 150 stays as it is.
					if (nudCallThresholdYX.Value < new decimal(100))
					{
						nudCallThresholdYX.Value = new decimal(100);
						RegistryController.Instance.Y_Offset = 100;
					}
					// Set for any enabled plugin whose name contains TAPI, whatever the offset
					// was.
					RegistryController.Instance.isLyncChatEnabled = true;
				}
			}
			// Runs for every plugin update, TAPI or not, so plugin settings are written before and
			// apart from the dialog's own OK.
			UIController.Instance.PluginManager.SavePluginSettings(linePlugin);
		}

		/// <summary>
		/// Releases components when disposing. The base call then disposes the form and its child
		/// controls.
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
		/// The steps run in this order: validate all plugin pages, write typed settings through
		/// RegistryController, write raw values into the CallInfoRoot key, update autorun, save
		/// changed plugin pages, show warnings, then close.
		/// </summary>
		private void btnSubmitConfig_Click(object sender, EventArgs e)
		{
			submitted = true;
			// Validation runs before anything is written, so one plugin page that fails leaves
			// every setting untouched and the dialog open. The flag is set before this check, so
			// any later close skips the save prompt.
			foreach (TabPage tabPage in tabControl.TabPages)
			{
				foreach (Control control in tabPage.Controls)
				{
					IPluginConfiguration pluginConfiguration = control as IPluginConfiguration;
					// The first page that returns false stops the method here, before anything is
					// written. Pages after it are not validated.
					if (pluginConfiguration != null && !pluginConfiguration.Validate())
					{
						return;
					}
				}
			}
			// CreateSubKey opens the key under the current user, or creates it if missing, so a
			// first save works on a fresh profile.
			RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(RegistryController.Instance.CallInfoRoot);
			// These typed properties go through RegistryController rather than registryKey, so
			// they are written even when the CreateSubKey result is null.
			RegistryController.Instance.ReturnEntitiesWithoutNumbers = cbReturnEntitiesWithoutNumbers.Checked;
			RegistryController.Instance.OpenPhoneActivityOnPersonalNumbersOnIncommingCalls = cbOpenPhoneActivityOnPersonalNumbersOnIncommingCalls.Checked;
			RegistryController.Instance.OpenPhoneActivityOnPersonalNumbersOnOutgoingCalls = cbOpenPhoneActivityOnPersonalNumbersOnOutgoingCalls.Checked;
			RegistryController.Instance.BalloonDelay = Convert.ToInt32(nudBalloonAppearance.Value);
			RegistryController.Instance.BalloonAutoClose = cbBalloonAutoClose.Checked;
			RegistryController.Instance.PreventOfferingPopups = cbPreventOfferingPopups.Checked;
			RegistryController.Instance.PreventDialingPopups = cbPreventDialingPopups.Checked;
			RegistryController.Instance.DisplayValueFontSize = Convert.ToInt32(nudFontSize.Value);
			RegistryController.Instance.DisplayCRMValuesFontSize = Convert.ToInt32(nudDisplayCRMFontSize.Value);
			// Offsets and the interval are written in their own try, so a failure here does not
			// stop the remaining settings from saving.
			try
			{
				// The NumericUpDown values are whole numbers, so Convert.ToInt32 takes them
				// unchanged.
				RegistryController.Instance.X_Offset = Convert.ToInt32(nudCallThresholdXY.Value);
				RegistryController.Instance.Y_Offset = Convert.ToInt32(nudCallThresholdYX.Value);
				RegistryController.Instance.CheckPDLTimeInterval = Convert.ToInt32(nudCheckPDL.Value);
			}
			catch
			{
			}
			// With a null key, every step inside this block is skipped, including autorun, plugin
			// saves and warnings, but the dialog still closes.
			if (registryKey != null)
			{
				if (cbAlwaysOpenCRMEntity_IN.Checked)
				{
					// Flags in this block are stored as the lowercase strings true and false. The
					// writes further down use bool.ToString, which gives True and False.
					registryKey.SetValue("alwaysOpenCRMEntity_IN", "true");
				}
				else
				{
					registryKey.SetValue("alwaysOpenCRMEntity_IN", "false");
				}
				if (cbAlwaysOpenCRMActivity_IN.Checked)
				{
					registryKey.SetValue("alwaysOpenCRMActivity_IN", "true");
				}
				else
				{
					registryKey.SetValue("alwaysOpenCRMActivity_IN", "false");
				}
				if (cbAlwaysOpenNewCRMEntity_IN.Checked)
				{
					registryKey.SetValue("alwaysOpenNewCRMEntity_IN", "true");
				}
				else
				{
					registryKey.SetValue("alwaysOpenNewCRMEntity_IN", "false");
				}
				if (rbCreateActivity_IN.Checked)
				{
					registryKey.SetValue("generateActivity_IN", "true");
				}
				else
				{
					registryKey.SetValue("generateActivity_IN", "false");
				}
				if (cbAlwaysOpenCRMActivity_OUT.Checked)
				{
					registryKey.SetValue("alwaysOpenCRMActivity_OUT", "true");
				}
				else
				{
					registryKey.SetValue("alwaysOpenCRMActivity_OUT", "false");
				}
				if (rbCreateActivity_OUT.Checked)
				{
					registryKey.SetValue("generateActivity_OUT", "true");
				}
				else
				{
					registryKey.SetValue("generateActivity_OUT", "false");
				}
				if (cbAlwaysOpenCRMEntity_OUT.Checked)
				{
					registryKey.SetValue("alwaysOpenCRMEntity_OUT", "true");
				}
				else
				{
					registryKey.SetValue("alwaysOpenCRMEntity_OUT", "false");
				}
				// cbGenerateActivity_LastDestination and rbGenerateActivity_LastDestination sit in
				// panelAnchor. They therefore form their own radio group, apart from the three
				// position-style buttons.
				if (cbGenerateActivity_LastDestination.Checked)
				{
					registryKey.SetValue("generateActivity_LastDestination", "true");
				}
				else
				{
					registryKey.SetValue("generateActivity_LastDestination", "false");
				}
				// The enum name is stored as text. Load maps overlapping and fromUpToDown back to
				// their buttons and any other value to fromLeftToRight.
				if (rbOverlapping.Checked)
				{
					registryKey.SetValue("PopupPositionStyle", RegistryController.PositionStyle.overlapping.ToString());
				}
				else if (rbFromUpToDown.Checked)
				{
					registryKey.SetValue("PopupPositionStyle", RegistryController.PositionStyle.fromUpToDown.ToString());
				}
				else
				{
					registryKey.SetValue("PopupPositionStyle", RegistryController.PositionStyle.fromLeftToRight.ToString());
				}
				if (cbDebugMode.Checked)
				{
					registryKey.SetValue("DebugMode", "true");
				}
				else
				{
					registryKey.SetValue("DebugMode", "false");
				}
				// Applied at once, so debug logging changes without a restart.
				ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive = cbDebugMode.Checked;
				try
				{
					if (cbAutorunEnabled.Checked)
					{
						// If the Run key is absent, OpenSubKey returns null and the SetValue below
						// throws into the empty catch, so autorun stays unset.
						RegistryKey runKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", writable: true);
						// The executable path is quoted so that a path with spaces still starts
						// from the Run entry.
						string autorunCommand = "\"" + Path.Combine(DPRegistryController.ApplicationInstallationPath, "NorreVio.exe") + "\"";
						autorunCommand = autorunCommand.Replace("\\\\", "\\\\\\\\");
						ManagedConnection.Instance.DebugMsg("AutorunEnable Value: " + autorunCommand);
						// The value name TAPI-Integration must match the one Load reads and the
						// one the else branch deletes.
						runKey.SetValue("TAPI-Integration", autorunCommand);
					}
					else
					{
						// DeleteValue throws when the entry does not exist. The surrounding catch
						// covers turning off autorun when it was never on.
						Registry.CurrentUser.CreateSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run").DeleteValue("TAPI-Integration");
					}
				}
				catch
				{
				}
				try
				{
					// The text box content is stored as typed, with no check that it is a number.
					registryKey.SetValue("MinimumNumberLength", tbLengthOfNumbers.Text);
					registryKey.SetValue("InternalDomains", tbInternalDomains.Text);
					// A decimal is not a registry integer type, so SetValue stores it as a string.
					registryKey.SetValue("CallThreshold", nudCallThreshold.Value);
					// The offsets are written here a second time, as strings, next to the X_Offset
					// and Y_Offset properties set above.
					registryKey.SetValue("CallThresholdXY", nudCallThresholdXY.Value.ToString());
					registryKey.SetValue("CallThresholdYX", nudCallThresholdYX.Value.ToString());
					registryKey.SetValue("BalloonAutoClose", cbBalloonAutoClose.Checked.ToString());
					registryKey.SetValue(RegistryController.eRegKeys.CheckPDLTimeInterval.ToString(), nudCheckPDL.Value.ToString());
					RegistryController.Instance.WriteCurrentUserKey(RegistryController.eRegKeys.internCall_showBalloon_IN.ToString(), cbInternal_ShowBalloon_IN.Checked.ToString());
					RegistryController.Instance.WriteCurrentUserKey(RegistryController.eRegKeys.internCall_showBalloon_OUT.ToString(), cbInternal_ShowBalloon_OUT.Checked.ToString());
					RegistryController.Instance.WriteCurrentUserKey(RegistryController.eRegKeys.internCall_NumberLookup_IN.ToString(), cbInternal_NumberLookUp_IN.Checked.ToString());
					RegistryController.Instance.WriteCurrentUserKey(RegistryController.eRegKeys.internCall_NumberLookup_OUT.ToString(), cbInternal_NumberLookUp_OUT.Checked.ToString());
					RegistryController.Instance.WriteCurrentUserKey(RegistryController.eRegKeys.internCall_OpenIExplorer_IN.ToString(), cbInternal_OpenIE_IN.Checked.ToString());
					RegistryController.Instance.WriteCurrentUserKey(RegistryController.eRegKeys.internCall_OpenIExplorer_OUT.ToString(), cbInternal_OpenIE_OUT.Checked.ToString());
					// One checkbox drives both the outbound and the inbound exact-match keys.
					RegistryController.Instance.WriteCurrentUserKey(RegistryController.eRegKeys.InternalSearchExactMatchesOUT.ToString(), cbInternalMatches.Checked.ToString());
					RegistryController.Instance.WriteCurrentUserKey(RegistryController.eRegKeys.InternalSearchExactMatches.ToString(), cbInternalMatches.Checked.ToString());
					// True when the receiver-lifted button is chosen. The reacts button is kept as
					// its opposite.
					RegistryController.Instance.ReactOnLift = rbReactOnLift_lifted.Checked;
					// Throws if nothing is selected. The catch then skips the remaining writes in
					// this block.
					RegistryController.Instance.WriteCurrentUserKey(RegistryController.eRegKeys.unknownCallerEntity.ToString(), cbCRMEntityType.SelectedValue.ToString());
					RegistryController.Instance.WriteCurrentUserKey(RegistryController.eRegKeys.openActivityUnrecongized.ToString(), cbOpenActivity_unrecognized.Checked.ToString());
					RegistryController.Instance.WriteCurrentUserKey(RegistryController.eRegKeys.removeLeadingCharacterOnNumber.ToString(), cbRemoveLeadingCharacter.Checked.ToString());
				}
				catch
				{
				}
				// restartNeeded records that some plugin's enabled state changed, which needs a restart.
				// etapiPageEnabled records that an enabled ETapi page has been seen.
				bool restartNeeded = false;
				bool etapiPageEnabled = false;
				// Second pass over the pages, this time saving. It runs only after every page
				// passed validation at the top.
				foreach (TabPage tabPage2 in tabControl.TabPages)
				{
					foreach (Control control2 in tabPage2.Controls)
					{
						IPluginConfiguration pluginConfiguration2 = control2 as IPluginConfiguration;
						// Lync2010 is switched off only if an enabled ETapi page came earlier in
						// tab order. etapiPageEnabled is never reset, so every enabled Lync2010 page after
						// that point is disabled.
						if (pluginConfiguration2 != null && pluginConfiguration2.PluginEnabled && pluginConfiguration2.GetType().ToString() == "NorreVio.Plugins.Lync2010.ExtendedTapi.ETapi")
						{
							etapiPageEnabled = true;
						}
						if (pluginConfiguration2 != null && pluginConfiguration2.PluginEnabled && pluginConfiguration2.GetType().ToString() == "NorreVio.Plugins.Lync2010.Lync2010" && etapiPageEnabled)
						{
							pluginConfiguration2.DefaultPlugin = false;
							pluginConfiguration2.PluginEnabled = false;
							// After Lync2010 is switched off, an error notification is raised for
							// the plugin that is currently the default.
							UIController.Instance.OnPluginNotify(UIController.Instance.PluginManager.DefaultPlugin, null, isError: true);
						}
						// Only pages that report Changed are saved. Any of them whose enabled
						// state changed also asks for a restart.
						if (pluginConfiguration2 != null && pluginConfiguration2.Changed)
						{
							if (pluginConfiguration2.PluginEnabledChanged)
							{
								restartNeeded = true;
							}
							pluginConfiguration2.Save();
						}
					}
				}
				// When the save comes from the closing prompt, the user has already answered a
				// dialog and seen the restart warning, so both message boxes are skipped here.
				if (!saveOnClosing)
				{
					// Both Lync plugins active together triggers a warning only. Nothing is
					// changed.
					if (RegistryController.Instance.IsLync2010Activated && RegistryController.Instance.IsLync2013Activated)
					{
						string lyncWarning = UIController.Instance.Translator.TranslateString("excludepluginwarning", "rather use plugin only / do not use Lync 2010 and Lync 2013 at the same time");
						string caption = "TAPI-Integration";
						try
						{
							MessageBox.Show(this, lyncWarning, caption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
						}
						catch
						{
						}
					}
					if (restartNeeded)
					{
						restartNeeded = false;
						string restartWarning = UIController.Instance.Translator.TranslateString("pluginwarning", "application must be restarted to take effect.");
						string caption2 = "TAPI-Integration";
						try
						{
							MessageBox.Show(this, restartWarning, caption2, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
						}
						catch
						{
						}
					}
				}
			}
			// Close raises FormClosing, which returns at once because submitted is already true.
			Close();
		}

		/// <summary>
		/// Read by FormClosing to decide whether to ask about saving.
		/// </summary>
		internal bool HasChanges()
		{
			return hasChanges;
		}

		/// <summary>
		/// Setter for hasChanges. In this class it is only called with true.
		/// </summary>
		internal void SetHasChanges(bool val)
		{
			hasChanges = val;
		}

		/// <summary>
		/// Runs when the form loads, after the constructor has added the plugin tabs. It fills the
		/// controls first and wires change tracking last.
		/// </summary>
		private void FormConfig_Load(object sender, EventArgs e)
		{
			// One try covers all control filling. The first exception is logged in the catch, and
			// every later assignment in this block is skipped, including the rbCreateActivity
			// handlers.
			try
			{
				// Drops cached values so the dialog shows what is in the registry now.
				RegistryController.Instance.ResetRegistryCache();
				cbAlwaysOpenCRMEntity_IN.Checked = RegistryController.Instance.IncomingCallOpenEntity;
				// With a server override, each value is shown but locked, so the user cannot
				// change what the server dictates.
				if (RegistryController.Instance.IsServerOverride)
				{
					cbAlwaysOpenCRMEntity_IN.Enabled = false;
				}
				cbAlwaysOpenCRMEntity_OUT.Checked = RegistryController.Instance.OutgoingCallOpenEntity;
				if (RegistryController.Instance.IsServerOverride)
				{
					cbAlwaysOpenCRMEntity_OUT.Enabled = false;
				}
				cbAlwaysOpenCRMActivity_IN.Checked = RegistryController.Instance.IncomingCallOpenActivity;
				if (RegistryController.Instance.IsServerOverride)
				{
					cbAlwaysOpenCRMActivity_IN.Enabled = false;
				}
				cbAlwaysOpenNewCRMEntity_IN.Checked = RegistryController.Instance.IncomingCallOpenNewEntity;
				if (RegistryController.Instance.IsServerOverride)
				{
					cbAlwaysOpenNewCRMEntity_IN.Enabled = false;
				}
				rbCreateActivity_IN.Checked = RegistryController.Instance.IncomingCallGenerateActivity;
				if (RegistryController.Instance.IsServerOverride)
				{
					rbCreateActivity_IN.Enabled = false;
				}
				// Both radio buttons come from one stored flag, so exactly one of the pair is
				// checked.
				rbCreateActivity_Not_IN.Checked = !RegistryController.Instance.IncomingCallGenerateActivity;
				if (RegistryController.Instance.IsServerOverride)
				{
					rbCreateActivity_Not_IN.Enabled = false;
				}
				rbCreateActivity_OUT.Checked = RegistryController.Instance.OutgoingCallGenerateActivity;
				if (RegistryController.Instance.IsServerOverride)
				{
					rbCreateActivity_OUT.Enabled = false;
				}
				rbCreateActivity_Not_OUT.Checked = !RegistryController.Instance.OutgoingCallGenerateActivity;
				if (RegistryController.Instance.IsServerOverride)
				{
					rbCreateActivity_Not_OUT.Enabled = false;
				}
				cbAlwaysOpenCRMActivity_OUT.Checked = RegistryController.Instance.OutgoingCallOpenActivity;
				if (RegistryController.Instance.IsServerOverride)
				{
					cbAlwaysOpenCRMActivity_OUT.Enabled = false;
				}
				cbDebugMode.Checked = RegistryController.Instance.DebugMode;
				if (RegistryController.Instance.IsServerOverride)
				{
					cbDebugMode.Enabled = false;
				}
				tbLengthOfNumbers.Text = RegistryController.Instance.MinimumNumberLength.ToString();
				if (RegistryController.Instance.IsServerOverride)
				{
					tbLengthOfNumbers.Enabled = false;
				}
				tbInternalDomains.Text = RegistryController.Instance.InternalDomains;
				if (RegistryController.Instance.IsServerOverride)
				{
					tbInternalDomains.Enabled = false;
				}
				cbInternal_ShowBalloon_IN.Checked = RegistryController.Instance.InternalCall_ShowBalloon_IN;
				cbInternal_ShowBalloon_OUT.Checked = RegistryController.Instance.InternalCall_ShowBalloon_OUT;
				cbInternal_NumberLookUp_IN.Checked = RegistryController.Instance.InternalCall_NumberLookup_IN;
				cbInternal_NumberLookUp_OUT.Checked = RegistryController.Instance.InternalCall_NumberLookup_OUT;
				cbInternal_OpenIE_IN.Checked = RegistryController.Instance.InternalCall_OpenIE_IN;
				cbInternal_OpenIE_OUT.Checked = RegistryController.Instance.InternalCall_OpenIE_OUT;
				// Only the incoming exact-match value is read, although saving writes this box to
				// both the incoming and the outgoing key.
				cbInternalMatches.Checked = RegistryController.Instance.InternalSearchExactMatchesINCOMING;
				// Exact-match search only matters when an internal number lookup is on, so it is
				// enabled only if the inbound or outbound lookup is ticked.
				if (cbInternal_NumberLookUp_IN.Checked || cbInternal_NumberLookUp_OUT.Checked)
				{
					cbInternalMatches.Enabled = true;
				}
				else
				{
					cbInternalMatches.Enabled = false;
				}
				// Removing before adding keeps exactly one subscription even if Load runs more
				// than once.
				cbInternal_NumberLookUp_IN.CheckedChanged -= cbInternal_NumberLookUp_CheckedChanged;
				cbInternal_NumberLookUp_IN.CheckedChanged += cbInternal_NumberLookUp_CheckedChanged;
				cbInternal_NumberLookUp_OUT.CheckedChanged -= cbInternal_NumberLookUp_CheckedChanged;
				cbInternal_NumberLookUp_OUT.CheckedChanged += cbInternal_NumberLookUp_CheckedChanged;
				// The stored threshold is parsed from its string form into the decimal that the
				// control needs.
				nudCallThreshold.Value = decimal.Parse(RegistryController.Instance.CallThreshold.ToString());
				if (RegistryController.Instance.IsServerOverride)
				{
					nudCallThreshold.Enabled = false;
				}
				cbRemoveLeadingCharacter.Checked = RegistryController.Instance.RemoveLeadingCharacterOnNumber;
				if (RegistryController.Instance.IsServerOverride)
				{
					cbRemoveLeadingCharacter.Enabled = false;
				}
				cbPreventOfferingPopups.Checked = RegistryController.Instance.PreventOfferingPopups;
				cbPreventDialingPopups.Checked = RegistryController.Instance.PreventDialingPopups;
				switch (RegistryController.Instance.PopupPositionStyle)
				{
				case RegistryController.PositionStyle.overlapping:
					rbOverlapping.Checked = true;
					break;
				case RegistryController.PositionStyle.fromUpToDown:
					rbFromUpToDown.Checked = true;
					break;
				default:
					rbFromLeftToRight.Checked = true;
					break;
				}
				// These controls keep the NumericUpDown default bounds where the designer sets
				// none. The balloon delay runs 0 to 100, the number font size 1 to 100 and the CRM
				// font size 0 to 100. A stored value outside its range throws here and stops the
				// loading.
				nudBalloonAppearance.Value = RegistryController.Instance.BalloonDelay;
				// The designer leaves this box unticked, so a stored true raises
				// cbBalloonAutoClose_CheckedChanged and disables the delay field.
				cbBalloonAutoClose.Checked = RegistryController.Instance.BalloonAutoClose;
				nudFontSize.Value = RegistryController.Instance.DisplayValueFontSize;
				nudDisplayCRMFontSize.Value = RegistryController.Instance.DisplayCRMValuesFontSize;
				cbReturnEntitiesWithoutNumbers.Checked = RegistryController.Instance.ReturnEntitiesWithoutNumbers;
				// NumericUpDown.Value throws when set outside Minimum and Maximum, so the stored
				// offset is clamped first. For example, 25000 becomes 20000 and -9000 becomes
				// -8000 on the vertical control.
				int offsetX = RegistryController.Instance.X_Offset;
				if (offsetX > nudCallThresholdXY.Maximum)
				{
					offsetX = (int)nudCallThresholdXY.Maximum;
				}
				if (offsetX < nudCallThresholdXY.Minimum)
				{
					offsetX = (int)nudCallThresholdXY.Minimum;
				}
				nudCallThresholdXY.Value = offsetX;
				int offsetY = RegistryController.Instance.Y_Offset;
				if (offsetY > nudCallThresholdYX.Maximum)
				{
					offsetY = (int)nudCallThresholdYX.Maximum;
				}
				if (offsetY < nudCallThresholdYX.Minimum)
				{
					offsetY = (int)nudCallThresholdYX.Minimum;
				}
				nudCallThresholdYX.Value = offsetY;
				// Unlike the offsets, this value is not clamped. A stored interval below 0 or
				// above 86400 throws.
				nudCheckPDL.Value = RegistryController.Instance.CheckPDLTimeInterval;
				cbOpenPhoneActivityOnPersonalNumbersOnIncommingCalls.Checked = RegistryController.Instance.OpenPhoneActivityOnPersonalNumbersOnIncommingCalls;
				cbOpenPhoneActivityOnPersonalNumbersOnOutgoingCalls.Checked = RegistryController.Instance.OpenPhoneActivityOnPersonalNumbersOnOutgoingCalls;
				// Both react-on-lift buttons sit directly on tabCTI, so they share one radio
				// group. The designer starts the lifted one checked, and the reacts line below
				// sets the pair explicitly.
				rbReactOnLift_lifted.Checked = RegistryController.Instance.ReactOnLift;
				if (RegistryController.Instance.IsServerOverride)
				{
					rbReactOnLift_lifted.Enabled = false;
				}
				cbOpenActivity_unrecognized.Checked = RegistryController.Instance.OpenActivityUnrecongized;
				rbReactOnLift_reacts.Checked = !rbReactOnLift_lifted.Checked;
				// React-on-lift has its own override flag, which locks both radio buttons of the
				// pair.
				if (RegistryController.Instance.IsServerOverridereactOnLift)
				{
					rbReactOnLift_lifted.Enabled = false;
					rbReactOnLift_reacts.Enabled = false;
				}
				// Selection is by key, such as "contact", not by the translated display text.
				cbCRMEntityType.SelectedValue = RegistryController.Instance.UnknownCallerEntity;
				if (RegistryController.Instance.IsServerOverride)
				{
					cbCRMEntityType.Enabled = false;
				}
				// Attached only after the radio buttons are filled, so loading the stored values
				// raises no handler.
				rbCreateActivity_IN.CheckedChanged += rbCreateActivity_IN_CheckedChanged;
				rbCreateActivity_OUT.CheckedChanged += rbCreateActivity_OUT_CheckedChanged;
			}
			catch (Exception ex)
			{
				ManagedConnection.Instance.DebugMsg("Parameter Form: " + ex.Message);
			}
			try
			{
				// The key is opened read-only. This code only ticks the box, so it keeps its
				// designer state, unticked, when the entry is missing or empty.
				RegistryKey runKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run");
				if (runKey != null && runKey.GetValue("TAPI-Integration", string.Empty).ToString().Length > 0)
				{
					cbAutorunEnabled.Checked = true;
				}
				// Change tracking is wired after every control has its stored value, so loading
				// alone never marks the dialog as changed.
				tbLengthOfNumbers.TextChanged += OnSettingChanged;
				rbReactOnLift_lifted.CheckedChanged += OnSettingChanged;
				rbReactOnLift_reacts.CheckedChanged += OnSettingChanged;
				cbAlwaysOpenCRMEntity_IN.CheckedChanged += OnSettingChanged;
				cbAlwaysOpenNewCRMEntity_IN.CheckedChanged += OnSettingChanged;
				cbCRMEntityType.SelectedIndexChanged += OnSettingChanged;
				cbAlwaysOpenCRMActivity_IN.CheckedChanged += OnSettingChanged;
				cbOpenActivity_unrecognized.CheckedChanged += OnSettingChanged;
				rbCreateActivity_IN.CheckedChanged += OnSettingChanged;
				rbCreateActivity_Not_IN.CheckedChanged += OnSettingChanged;
				cbAlwaysOpenCRMActivity_OUT.CheckedChanged += OnSettingChanged;
				rbCreateActivity_OUT.CheckedChanged += OnSettingChanged;
				rbCreateActivity_Not_OUT.CheckedChanged += OnSettingChanged;
				cbDebugMode.CheckedChanged += OnSettingChanged;
				cbAutorunEnabled.CheckedChanged += OnSettingChanged;
				cbGenerateActivity_LastDestination.CheckedChanged += OnSettingChanged;
				rbGenerateActivity_LastDestination.CheckedChanged += OnSettingChanged;
				rbFromLeftToRight.CheckedChanged += OnSettingChanged;
				rbFromUpToDown.CheckedChanged += OnSettingChanged;
				rbOverlapping.CheckedChanged += OnSettingChanged;
				cbRemoveLeadingCharacter.CheckedChanged += OnSettingChanged;
				cbOpenPhoneActivityOnPersonalNumbersOnIncommingCalls.CheckedChanged += OnSettingChanged;
				cbAlwaysOpenCRMEntity_OUT.CheckedChanged += OnSettingChanged;
				// Of the numeric fields, only the call threshold and the balloon delay are
				// tracked. The offsets, font sizes and interval do not, by themselves, cause a
				// save prompt on close.
				nudCallThreshold.ValueChanged += OnSettingChanged;
				cbAlwaysOpenCRMEntity_OUT.CheckedChanged += OnSettingChanged;
				cbOpenPhoneActivityOnPersonalNumbersOnOutgoingCalls.CheckedChanged += OnSettingChanged;
				nudBalloonAppearance.ValueChanged += OnSettingChanged;
			}
			catch
			{
			}
		}

		/// <summary>
		/// Shared by both lookup boxes. For example, IN off and OUT on leaves exact-match enabled,
		/// while both off disables it.
		/// </summary>
		private void cbInternal_NumberLookUp_CheckedChanged(object sender, EventArgs e)
		{
			if (!cbInternal_NumberLookUp_IN.Checked)
			{
				if (!cbInternal_NumberLookUp_OUT.Checked)
				{
					cbInternalMatches.Enabled = false;
					return;
				}
			}
			cbInternalMatches.Enabled = true;
		}

		/// <summary>
		/// The designer starts this box ticked, so when Load stores true no event is raised and the
		/// pair stays enabled. Storing false raises this handler and disables the pair.
		/// </summary>
		private void cbAlwaysOpenCRMActivity_IN_CheckedChanged(object sender, EventArgs e)
		{
			// The create or not-create choice only applies when an activity opens automatically,
			// so the pair is disabled otherwise.
			if (cbAlwaysOpenCRMActivity_IN.Checked)
			{
				rbCreateActivity_IN.Enabled = true;
				rbCreateActivity_Not_IN.Enabled = true;
			}
			else
			{
				rbCreateActivity_IN.Enabled = false;
				rbCreateActivity_Not_IN.Enabled = false;
			}
		}

		/// <summary>
		/// Mirror of the incoming handler for outbound calls, with the same designer default of
		/// ticked.
		/// </summary>
		private void cbAlwaysOpenCRMActivity_OUT_CheckedChanged(object sender, EventArgs e)
		{
			if (cbAlwaysOpenCRMActivity_OUT.Checked)
			{
				rbCreateActivity_OUT.Enabled = true;
				rbCreateActivity_Not_OUT.Enabled = true;
			}
			else
			{
				rbCreateActivity_OUT.Enabled = false;
				rbCreateActivity_Not_OUT.Enabled = false;
			}
		}

		/// <summary>
		/// Opens the help file through the shell with "-h". Failures are shown to the user, not
		/// rethrown.
		/// </summary>
		private void btnBoard_Click(object sender, EventArgs e)
		{
			string fileName = RegistryController.Instance.InstallationPath;
			try
			{
				Process process = new Process();
				// The file name is joined onto InstallationPath with a single backslash.
				// UseShellExecute lets the shell start the file by its association, with -h as the
				// argument.
				fileName = fileName + "\\" + "PersonalAGENT.cht";
				process.StartInfo.FileName = fileName;
				process.StartInfo.Arguments = "-h";
				process.StartInfo.CreateNoWindow = false;
				process.StartInfo.UseShellExecute = true;
				process.Start();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Each handler sets the partner to the opposite value. Setting Checked to its current
		/// value raises no event, so the pair settles after one round.
		/// </summary>
		private void rbReactOnLift_reacts_CheckedChanged(object sender, EventArgs e)
		{
			rbReactOnLift_lifted.Checked = !rbReactOnLift_reacts.Checked;
		}

		private void rbReactOnLift_lifted_CheckedChanged(object sender, EventArgs e)
		{
			rbReactOnLift_reacts.Checked = !rbReactOnLift_lifted.Checked;
		}

		private void btnToCrmSettings_Click(object sender, EventArgs e)
		{
			// The current parameters are kept so the connection type can be compared after the
			// dialog.
			InitParameters initParameters = ManagedConnection.Instance.InitParameters;
			// Null means the user cancelled the connection dialog, and nothing is changed.
			InitParameters chosenInitParameters = ManagedConnection.Instance.ShowConnectionDialog(true, initParameters, false);
			if (chosenInitParameters == null)
			{
				return;
			}
			// The parameters are written under their active profile before the profile name itself
			// is stored below.
			chosenInitParameters.WriteToRegistry(chosenInitParameters.ActiveProfile);
			RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(DPRegistryController.ApplicationRegistryRoot);
			// ActiveProfile is written only when a profile is active, because the registry cannot
			// store a null value.
			if (registryKey != null && chosenInitParameters.ActiveProfile != null)
			{
				registryKey.SetValue("ActiveProfile", chosenInitParameters.ActiveProfile);
			}
			ManagedConnection.Instance.InitParameters = chosenInitParameters;
			// The connection and server settings caches are reset so the next request uses the new
			// parameters.
			ManagedConnection.Instance.ResetConnection();
			ServerSettingsController.Instance.Reset();
			// A change of connection type only takes effect after a restart, so the user is told.
			if (chosenInitParameters.CrmConnectionType != initParameters.CrmConnectionType)
			{
				string message = UIController.Instance.Translator.TranslateString("warningMultipleDefaultPluginsMissing", "Connection-Mode changes not property takeover, until the Client restarted!");
				string title = UIController.Instance.Translator.TranslateString("warningMultipleDefaultPluginicon", "Please restart the Client!");
				MessageBox.Show(message, title);
			}
		}

		/// <summary>
		/// Makes the plugin that GetPlugin returns for Lync2010 the default. The sender and
		/// EventArgs parameters let it be attached as an event handler.
		/// </summary>
		private void SetLyncDefaultPlugin(object sender, EventArgs e)
		{
			UIController.Instance.PluginManager.DefaultPlugin = UIController.Instance.PluginManager.GetPlugin("Lync2010");
		}

		/// <summary>
		/// Skipped after OK. Otherwise it collects plugin changes, asks whether to save, validates,
		/// warns about a restart and then reuses the OK path.
		/// </summary>
		private void FormConfig_FormClosing(object sender, FormClosingEventArgs e)
		{
			// After OK the settings are either saved or were rejected by validation, so the
			// unsaved-changes prompt is skipped.
			if (submitted)
			{
				return;
			}
			IPluginConfiguration pluginConfiguration = null;
			bool restartNeeded = false;
			foreach (TabPage tabPage in tabControl.TabPages)
			{
				// Plugin pages track their own edits, so they are folded into hasChanges here.
				foreach (Control control in tabPage.Controls)
				{
					pluginConfiguration = control as IPluginConfiguration;
					if (pluginConfiguration != null)
					{
						if (pluginConfiguration.Changed)
						{
							SetHasChanges(true);
						}
						// PluginEnabledChanged is collected even when Changed is false, but the
						// warning below appears only if the user chooses to save.
						if (pluginConfiguration.PluginEnabledChanged)
						{
							restartNeeded = true;
						}
					}
				}
			}
			// The default button is No, so pressing Enter discards the changes.
			if (HasChanges() && MessageBox.Show(UIController.Instance.Translator.TranslateString("saveChanges", "Save the changes?"), "TAPI-Integration", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
			{
				foreach (TabPage tabPage2 in tabControl.TabPages)
				{
					foreach (Control control2 in tabPage2.Controls)
					{
						IPluginConfiguration pluginConfiguration2 = control2 as IPluginConfiguration;
						if (pluginConfiguration2 != null && !pluginConfiguration2.Validate())
						{
							// Cancelling keeps the dialog open with hasChanges still true, so the
							// next close asks again.
							e.Cancel = true;
							return;
						}
					}
				}
				if (restartNeeded)
				{
					restartNeeded = false;
					string restartWarning = UIController.Instance.Translator.TranslateString("pluginwarning", "application must be restarted to take effect.");
					string caption = "TAPI-Integration";
					MessageBox.Show(this, restartWarning, caption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				}
				// The Close call inside btnSubmitConfig_Click re-enters this handler, which then
				// returns at the submitted check because submit set that flag.
				saveOnClosing = true;
				// Reuses the OK path. saveOnClosing must be set first so that path shows no second
				// round of warnings.
				btnSubmitConfig_Click(sender, e);
			}
		}

		/// <summary>
		/// Runs on every tick change, including the one Load causes when the stored value is true.
		/// </summary>
		private void cbBalloonAutoClose_CheckedChanged(object sender, EventArgs e)
		{
			// When balloons close after the call, the delay does not apply, so its field is
			// disabled.
			if (cbBalloonAutoClose.Checked)
			{
				nudBalloonAppearance.Enabled = false;
			}
			else
			{
				nudBalloonAppearance.Enabled = true;
			}
		}

		private void lblDestinationIE_Click(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Writes the current offsets right away and reopens the balloon, so the user sees the new
		/// position before saving.
		/// </summary>
		private void btnBack2PositionDefault_Click(object sender, EventArgs e)
		{
			// These writes reach the registry at once, so they persist even if the dialog is later
			// closed without saving.
			RegistryController.Instance.X_Offset = Convert.ToInt32(nudCallThresholdXY.Value);
			RegistryController.Instance.Y_Offset = Convert.ToInt32(nudCallThresholdYX.Value);
			UIController.Instance.BalloonCommunicator.Close();
			UIController.Instance.BalloonCommunicator.Show(null);
		}

		/// <summary>
		/// Creates and lays out the two fixed tabs and the bottom buttons. The SuspendLayout and
		/// BeginInit calls at the top pair with ResumeLayout and EndInit at the end, so layout and
		/// NumericUpDown range checks wait until every property is set. It fixes the ranges the
		/// rest of the class depends on: ±20000 for the horizontal offset and the call threshold,
		/// ±8000 for the vertical offset, and 0 to 86400 in steps of 10 for the interval. It also
		/// wires Load, FormClosing and the click handlers.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(FormConfig));
			btnSubmitConfig = new Button();
			btnBoard = new Button();
			tabControl = new TabControl();
			tabCTI = new TabPage();
			grpPositionStyle = new GroupBox();
			pic2 = new PictureBox();
			pic1 = new PictureBox();
			pic0 = new PictureBox();
			panelAnchor = new Panel();
			rbGenerateActivity_LastDestination = new RadioButton();
			cbGenerateActivity_LastDestination = new RadioButton();
			rbFromLeftToRight = new RadioButton();
			rbFromUpToDown = new RadioButton();
			rbOverlapping = new RadioButton();
			splitter1 = new Splitter();
			grpInternal = new GroupBox();
			cbInternalMatches = new CheckBox();
			lblInternal_NumberLookUp = new Label();
			lblDestinationIE = new Label();
			tbInternalDomains = new TextBox();
			cbInternal_ShowBalloon_IN = new CheckBox();
			lblInternalDomains = new Label();
			lblInternal_OpenIE = new Label();
			tbLengthOfNumbers = new TextBox();
			lblDestination = new Label();
			cbInternal_NumberLookUp_IN = new CheckBox();
			lblLengthOfNumbers = new Label();
			cbInternal_OpenIE_IN = new CheckBox();
			cbInternal_OpenIE_OUT = new CheckBox();
			lblInternal_PopUp = new Label();
			cbInternal_NumberLookUp_OUT = new CheckBox();
			cbInternal_ShowBalloon_OUT = new CheckBox();
			gbIncomingCallsActivity = new GroupBox();
			cbOpenPhoneActivityOnPersonalNumbersOnIncommingCalls = new CheckBox();
			cbOpenActivity_unrecognized = new CheckBox();
			lblRegardingEntity = new Label();
			cbCRMEntityType = new ComboBox();
			cbAlwaysOpenNewCRMEntity_IN = new CheckBox();
			cbAlwaysOpenCRMActivity_IN = new CheckBox();
			rbCreateActivity_IN = new RadioButton();
			cbAlwaysOpenCRMEntity_IN = new CheckBox();
			rbCreateActivity_Not_IN = new RadioButton();
			gbDebug = new GroupBox();
			cbPreventDialingPopups = new CheckBox();
			cbPreventOfferingPopups = new CheckBox();
			cbAutorunEnabled = new CheckBox();
			cbDebugMode = new CheckBox();
			cbRemoveLeadingCharacter = new CheckBox();
			gbOutgoingCallsActivity = new GroupBox();
			cbOpenPhoneActivityOnPersonalNumbersOnOutgoingCalls = new CheckBox();
			cbAlwaysOpenCRMActivity_OUT = new CheckBox();
			rbCreateActivity_Not_OUT = new RadioButton();
			rbCreateActivity_OUT = new RadioButton();
			cbAlwaysOpenCRMEntity_OUT = new CheckBox();
			lblReactWhen = new Label();
			rbReactOnLift_reacts = new RadioButton();
			rbReactOnLift_lifted = new RadioButton();
			tabClick2dial = new TabPage();
			gbChkPDL = new GroupBox();
			lblCheckPDL = new Label();
			nudCheckPDL = new NumericUpDown();
			gbCallOffset = new GroupBox();
			btnBack2PositionDefault = new Button();
			lblOffsetYX = new Label();
			lblOffsetXY = new Label();
			nudCallThresholdYX = new NumericUpDown();
			nudCallThresholdXY = new NumericUpDown();
			gbMainWindow = new GroupBox();
			cbReturnEntitiesWithoutNumbers = new CheckBox();
			gbCallingOptions = new GroupBox();
			lblDisplayCRMFontSize = new Label();
			nudDisplayCRMFontSize = new NumericUpDown();
			lblFontSize = new Label();
			nudFontSize = new NumericUpDown();
			cbBalloonAutoClose = new CheckBox();
			lblRemovePopupAfter = new Label();
			nudBalloonAppearance = new NumericUpDown();
			lblPopup = new Label();
			nudCallThreshold = new NumericUpDown();
			btnToCrmSettings = new Button();
			tabControl.SuspendLayout();
			tabCTI.SuspendLayout();
			grpPositionStyle.SuspendLayout();
			((ISupportInitialize)pic2).BeginInit();
			((ISupportInitialize)pic1).BeginInit();
			((ISupportInitialize)pic0).BeginInit();
			panelAnchor.SuspendLayout();
			grpInternal.SuspendLayout();
			gbIncomingCallsActivity.SuspendLayout();
			gbDebug.SuspendLayout();
			gbOutgoingCallsActivity.SuspendLayout();
			tabClick2dial.SuspendLayout();
			gbChkPDL.SuspendLayout();
			((ISupportInitialize)nudCheckPDL).BeginInit();
			gbCallOffset.SuspendLayout();
			((ISupportInitialize)nudCallThresholdYX).BeginInit();
			((ISupportInitialize)nudCallThresholdXY).BeginInit();
			gbMainWindow.SuspendLayout();
			gbCallingOptions.SuspendLayout();
			((ISupportInitialize)nudDisplayCRMFontSize).BeginInit();
			((ISupportInitialize)nudFontSize).BeginInit();
			((ISupportInitialize)nudBalloonAppearance).BeginInit();
			((ISupportInitialize)nudCallThreshold).BeginInit();
			SuspendLayout();
			btnSubmitConfig.Location = new Point(463, 708);
			btnSubmitConfig.Name = "btnSubmitConfig";
			btnSubmitConfig.Size = new Size(135, 23);
			btnSubmitConfig.TabIndex = 2;
			btnSubmitConfig.Text = "&OK";
			btnSubmitConfig.Click += btnSubmitConfig_Click;
			btnBoard.Location = new Point(321, 708);
			btnBoard.Name = "btnBoard";
			btnBoard.Size = new Size(132, 23);
			btnBoard.TabIndex = 3;
			btnBoard.Text = "&CHT Help";
			btnBoard.Visible = false;
			btnBoard.Click += btnBoard_Click;
			tabControl.Controls.Add(tabCTI);
			tabControl.Controls.Add(tabClick2dial);
			tabControl.ImeMode = ImeMode.NoControl;
			tabControl.Location = new Point(4, 8);
			tabControl.Name = "tabControl";
			tabControl.SelectedIndex = 0;
			tabControl.Size = new Size(598, 694);
			tabControl.TabIndex = 6;
			tabCTI.Controls.Add(grpPositionStyle);
			tabCTI.Controls.Add(splitter1);
			tabCTI.Controls.Add(grpInternal);
			tabCTI.Controls.Add(gbIncomingCallsActivity);
			tabCTI.Controls.Add(gbDebug);
			tabCTI.Controls.Add(gbOutgoingCallsActivity);
			tabCTI.Controls.Add(lblReactWhen);
			tabCTI.Controls.Add(rbReactOnLift_reacts);
			tabCTI.Controls.Add(rbReactOnLift_lifted);
			tabCTI.Location = new Point(4, 22);
			tabCTI.Name = "tabCTI";
			tabCTI.Size = new Size(590, 668);
			tabCTI.TabIndex = 0;
			tabCTI.Text = "Dialer";
			tabCTI.UseVisualStyleBackColor = true;
			grpPositionStyle.Controls.Add(pic2);
			grpPositionStyle.Controls.Add(pic1);
			grpPositionStyle.Controls.Add(pic0);
			grpPositionStyle.Controls.Add(panelAnchor);
			grpPositionStyle.Controls.Add(rbFromLeftToRight);
			grpPositionStyle.Controls.Add(rbFromUpToDown);
			grpPositionStyle.Controls.Add(rbOverlapping);
			grpPositionStyle.Location = new Point(8, 462);
			grpPositionStyle.Name = "grpPositionStyle";
			grpPositionStyle.Size = new Size(573, 100);
			grpPositionStyle.TabIndex = 17;
			grpPositionStyle.TabStop = false;
			grpPositionStyle.Text = "position style balloons";
			pic2.BackgroundImage = (Image)componentResourceManager.GetObject("pic2");
			pic2.BackgroundImageLayout = ImageLayout.Center;
			pic2.Location = new Point(265, 43);
			pic2.Name = "pic2";
			pic2.Size = new Size(55, 48);
			pic2.TabIndex = 9;
			pic2.TabStop = false;
			pic1.BackgroundImage = (Image)componentResourceManager.GetObject("pic1");
			pic1.BackgroundImageLayout = ImageLayout.Center;
			pic1.Location = new Point(145, 43);
			pic1.Name = "pic1";
			pic1.Size = new Size(55, 48);
			pic1.TabIndex = 8;
			pic1.TabStop = false;
			pic0.BackgroundImage = (Image)componentResourceManager.GetObject("pic0");
			pic0.BackgroundImageLayout = ImageLayout.Stretch;
			pic0.ErrorImage = (Image)componentResourceManager.GetObject("pic0.ErrorImage");
			pic0.Location = new Point(25, 43);
			pic0.Name = "pic0";
			pic0.Size = new Size(55, 48);
			pic0.TabIndex = 7;
			pic0.TabStop = false;
			panelAnchor.Controls.Add(rbGenerateActivity_LastDestination);
			panelAnchor.Controls.Add(cbGenerateActivity_LastDestination);
			panelAnchor.Location = new Point(352, 43);
			panelAnchor.Name = "panelAnchor";
			panelAnchor.Size = new Size(218, 50);
			panelAnchor.TabIndex = 6;
			rbGenerateActivity_LastDestination.AutoSize = true;
			rbGenerateActivity_LastDestination.Location = new Point(3, 26);
			rbGenerateActivity_LastDestination.Name = "rbGenerateActivity_LastDestination";
			rbGenerateActivity_LastDestination.Size = new Size(157, 17);
			rbGenerateActivity_LastDestination.TabIndex = 4;
			rbGenerateActivity_LastDestination.TabStop = true;
			rbGenerateActivity_LastDestination.Text = "position on last destination";
			rbGenerateActivity_LastDestination.UseVisualStyleBackColor = true;
			cbGenerateActivity_LastDestination.AutoSize = true;
			cbGenerateActivity_LastDestination.Location = new Point(3, 3);
			cbGenerateActivity_LastDestination.Name = "cbGenerateActivity_LastDestination";
			cbGenerateActivity_LastDestination.Size = new Size(99, 17);
			cbGenerateActivity_LastDestination.TabIndex = 3;
			cbGenerateActivity_LastDestination.TabStop = true;
			cbGenerateActivity_LastDestination.Text = "last destination";
			cbGenerateActivity_LastDestination.UseVisualStyleBackColor = true;
			rbFromLeftToRight.AutoSize = true;
			rbFromLeftToRight.Location = new Point(265, 20);
			rbFromLeftToRight.Name = "rbFromLeftToRight";
			rbFromLeftToRight.Size = new Size(76, 17);
			rbFromLeftToRight.TabIndex = 2;
			rbFromLeftToRight.TabStop = true;
			rbFromLeftToRight.Text = "from left";
			rbFromLeftToRight.UseVisualStyleBackColor = true;
			rbFromUpToDown.AutoSize = true;
			rbFromUpToDown.Location = new Point(145, 20);
			rbFromUpToDown.Name = "rbFromUpToDown";
			rbFromUpToDown.Size = new Size(82, 17);
			rbFromUpToDown.TabIndex = 1;
			rbFromUpToDown.TabStop = true;
			rbFromUpToDown.Text = "from center";
			rbFromUpToDown.UseVisualStyleBackColor = true;
			rbOverlapping.AutoSize = true;
			rbOverlapping.Location = new Point(25, 20);
			rbOverlapping.Name = "rbOverlapping";
			rbOverlapping.Size = new Size(83, 17);
			rbOverlapping.TabIndex = 0;
			rbOverlapping.TabStop = true;
			rbOverlapping.Text = "overlapping";
			rbOverlapping.UseVisualStyleBackColor = true;
			splitter1.Dock = DockStyle.Right;
			splitter1.Location = new Point(587, 0);
			splitter1.Name = "splitter1";
			splitter1.Size = new Size(3, 668);
			splitter1.TabIndex = 16;
			splitter1.TabStop = false;
			grpInternal.BackColor = Color.Transparent;
			grpInternal.Controls.Add(cbInternalMatches);
			grpInternal.Controls.Add(lblInternal_NumberLookUp);
			grpInternal.Controls.Add(lblDestinationIE);
			grpInternal.Controls.Add(tbInternalDomains);
			grpInternal.Controls.Add(cbInternal_ShowBalloon_IN);
			grpInternal.Controls.Add(lblInternalDomains);
			grpInternal.Controls.Add(lblInternal_OpenIE);
			grpInternal.Controls.Add(tbLengthOfNumbers);
			grpInternal.Controls.Add(lblDestination);
			grpInternal.Controls.Add(cbInternal_NumberLookUp_IN);
			grpInternal.Controls.Add(lblLengthOfNumbers);
			grpInternal.Controls.Add(cbInternal_OpenIE_IN);
			grpInternal.Controls.Add(cbInternal_OpenIE_OUT);
			grpInternal.Controls.Add(lblInternal_PopUp);
			grpInternal.Controls.Add(cbInternal_NumberLookUp_OUT);
			grpInternal.Controls.Add(cbInternal_ShowBalloon_OUT);
			grpInternal.Location = new Point(8, 33);
			grpInternal.Name = "grpInternal";
			grpInternal.Size = new Size(573, 152);
			grpInternal.TabIndex = 15;
			grpInternal.TabStop = false;
			grpInternal.Text = "internal Calls";
			cbInternalMatches.AutoSize = true;
			cbInternalMatches.Location = new Point(368, 110);
			cbInternalMatches.Name = "cbInternalMatches";
			cbInternalMatches.Size = new Size(119, 17);
			cbInternalMatches.TabIndex = 17;
			cbInternalMatches.Text = "all exact matches";
			cbInternalMatches.UseVisualStyleBackColor = true;
			lblInternal_NumberLookUp.AutoSize = true;
			lblInternal_NumberLookUp.Location = new Point(104, 111);
			lblInternal_NumberLookUp.Name = "cbInternal_NumberLookUp";
			lblInternal_NumberLookUp.Size = new Size(119, 13);
			lblInternal_NumberLookUp.TabIndex = 8;
			lblInternal_NumberLookUp.Text = "Number-Lookup (inbound)";
			lblDestinationIE.AutoSize = true;
			lblDestinationIE.Location = new Point(278, 77);
			lblDestinationIE.Name = "lblDestinationIE";
			lblDestinationIE.Size = new Size(84, 13);
			lblDestinationIE.TabIndex = 10;
			lblDestinationIE.Text = "(ex.: @dorverel.de)";
			lblDestinationIE.TextAlign = ContentAlignment.MiddleRight;
			lblDestinationIE.Click += lblDestinationIE_Click;
			tbInternalDomains.Location = new Point(116, 46);
			tbInternalDomains.Name = "tbInternalDomains";
			tbInternalDomains.Size = new Size(441, 20);
			tbInternalDomains.TabIndex = 16;
			tbInternalDomains.Tag = string.Empty;
			cbInternal_ShowBalloon_IN.AutoSize = true;
			cbInternal_ShowBalloon_IN.Location = new Point(23, 95);
			cbInternal_ShowBalloon_IN.Name = "cbInternal_ShowBalloon_IN";
			cbInternal_ShowBalloon_IN.Size = new Size(15, 14);
			cbInternal_ShowBalloon_IN.TabIndex = 1;
			cbInternal_ShowBalloon_IN.UseVisualStyleBackColor = true;
			lblInternalDomains.AutoSize = true;
			lblInternalDomains.Location = new Point(21, 49);
			lblInternalDomains.Name = "lblInternalDomains";
			lblInternalDomains.Size = new Size(89, 13);
			lblInternalDomains.TabIndex = 15;
			lblInternalDomains.Text = "internal Domains";
			lblInternal_OpenIE.AutoSize = true;
			lblInternal_OpenIE.Location = new Point(104, 127);
			lblInternal_OpenIE.Name = "cbInternal_OpenIE";
			lblInternal_OpenIE.Size = new Size(140, 13);
			lblInternal_OpenIE.TabIndex = 9;
			lblInternal_OpenIE.Text = "open IE (inbound contact)";
			tbLengthOfNumbers.Location = new Point(24, 19);
			tbLengthOfNumbers.Name = "tbLengthOfNumbers";
			tbLengthOfNumbers.Size = new Size(32, 20);
			tbLengthOfNumbers.TabIndex = 11;
			tbLengthOfNumbers.Text = "1";
			lblDestination.AutoSize = true;
			lblDestination.Location = new Point(20, 77);
			lblDestination.Name = "lblDestination";
			lblDestination.Size = new Size(84, 13);
			lblDestination.TabIndex = 0;
			lblDestination.Text = "show in Browser";
			lblDestination.TextAlign = ContentAlignment.MiddleLeft;
			cbInternal_NumberLookUp_IN.AutoSize = true;
			cbInternal_NumberLookUp_IN.Location = new Point(23, 111);
			cbInternal_NumberLookUp_IN.Name = "cbInternal_NumberLookUp_IN";
			cbInternal_NumberLookUp_IN.Size = new Size(15, 14);
			cbInternal_NumberLookUp_IN.TabIndex = 3;
			cbInternal_NumberLookUp_IN.UseVisualStyleBackColor = true;
			lblLengthOfNumbers.Location = new Point(62, 22);
			lblLengthOfNumbers.Name = "lblLengthOfNumbers";
			lblLengthOfNumbers.Size = new Size(445, 16);
			lblLengthOfNumbers.TabIndex = 10;
			lblLengthOfNumbers.Text = "eg.: numbers containing a max of ten letters ( '0049' leaves '123456789' )";
			cbInternal_OpenIE_IN.AutoSize = true;
			cbInternal_OpenIE_IN.Location = new Point(23, 127);
			cbInternal_OpenIE_IN.Name = "cbInternal_OpenIE_IN";
			cbInternal_OpenIE_IN.Size = new Size(15, 14);
			cbInternal_OpenIE_IN.TabIndex = 4;
			cbInternal_OpenIE_IN.UseVisualStyleBackColor = true;
			cbInternal_OpenIE_OUT.AutoSize = true;
			cbInternal_OpenIE_OUT.Location = new Point(347, 127);
			cbInternal_OpenIE_OUT.Name = "cbInternal_OpenIE_OUT";
			cbInternal_OpenIE_OUT.Size = new Size(15, 14);
			cbInternal_OpenIE_OUT.TabIndex = 6;
			cbInternal_OpenIE_OUT.UseVisualStyleBackColor = true;
			lblInternal_PopUp.AutoSize = true;
			lblInternal_PopUp.Location = new Point(104, 95);
			lblInternal_PopUp.Name = "cbInternal_PopUp";
			lblInternal_PopUp.Size = new Size(105, 13);
			lblInternal_PopUp.TabIndex = 7;
			lblInternal_PopUp.Text = "show Balloon (popup)";
			cbInternal_NumberLookUp_OUT.AutoSize = true;
			cbInternal_NumberLookUp_OUT.Location = new Point(347, 111);
			cbInternal_NumberLookUp_OUT.Name = "cbInternal_NumberLookUp_OUT";
			cbInternal_NumberLookUp_OUT.Size = new Size(15, 14);
			cbInternal_NumberLookUp_OUT.TabIndex = 5;
			cbInternal_NumberLookUp_OUT.UseVisualStyleBackColor = true;
			cbInternal_ShowBalloon_OUT.AutoSize = true;
			cbInternal_ShowBalloon_OUT.Location = new Point(347, 95);
			cbInternal_ShowBalloon_OUT.Name = "cbInternal_NumberLookUp_OUT";
			cbInternal_ShowBalloon_OUT.Size = new Size(15, 14);
			cbInternal_ShowBalloon_OUT.TabIndex = 2;
			cbInternal_ShowBalloon_OUT.UseVisualStyleBackColor = true;
			gbIncomingCallsActivity.Controls.Add(cbOpenPhoneActivityOnPersonalNumbersOnIncommingCalls);
			gbIncomingCallsActivity.Controls.Add(cbOpenActivity_unrecognized);
			gbIncomingCallsActivity.Controls.Add(lblRegardingEntity);
			gbIncomingCallsActivity.Controls.Add(cbCRMEntityType);
			gbIncomingCallsActivity.Controls.Add(cbAlwaysOpenNewCRMEntity_IN);
			gbIncomingCallsActivity.Controls.Add(cbAlwaysOpenCRMActivity_IN);
			gbIncomingCallsActivity.Controls.Add(rbCreateActivity_IN);
			gbIncomingCallsActivity.Controls.Add(cbAlwaysOpenCRMEntity_IN);
			gbIncomingCallsActivity.Controls.Add(rbCreateActivity_Not_IN);
			gbIncomingCallsActivity.Location = new Point(8, 185);
			gbIncomingCallsActivity.Name = "gbIncomingCallsActivity";
			gbIncomingCallsActivity.Size = new Size(573, 155);
			gbIncomingCallsActivity.TabIndex = 7;
			gbIncomingCallsActivity.TabStop = false;
			gbIncomingCallsActivity.Text = "externals incoming calls";
			cbOpenPhoneActivityOnPersonalNumbersOnIncommingCalls.AutoSize = true;
			cbOpenPhoneActivityOnPersonalNumbersOnIncommingCalls.Location = new Point(347, 84);
			cbOpenPhoneActivityOnPersonalNumbersOnIncommingCalls.Name = "cbOpenPhoneActivityOnPersonalNumbersOnIncommingCalls";
			cbOpenPhoneActivityOnPersonalNumbersOnIncommingCalls.Size = new Size(127, 17);
			cbOpenPhoneActivityOnPersonalNumbersOnIncommingCalls.TabIndex = 10;
			cbOpenPhoneActivityOnPersonalNumbersOnIncommingCalls.Text = "private number check";
			cbOpenPhoneActivityOnPersonalNumbersOnIncommingCalls.UseVisualStyleBackColor = true;
			cbOpenActivity_unrecognized.AutoSize = true;
			cbOpenActivity_unrecognized.Location = new Point(188, 84);
			cbOpenActivity_unrecognized.Name = "cbOpenActivity_unrecognized";
			cbOpenActivity_unrecognized.Size = new Size(108, 17);
			cbOpenActivity_unrecognized.TabIndex = 9;
			cbOpenActivity_unrecognized.Text = "open unrecognized";
			lblRegardingEntity.AutoSize = true;
			lblRegardingEntity.Location = new Point(206, 48);
			lblRegardingEntity.Name = "lblRegardingEntity";
			lblRegardingEntity.Size = new Size(100, 13);
			lblRegardingEntity.TabIndex = 8;
			lblRegardingEntity.Text = "Regarding - Entity:";
			lblRegardingEntity.TextAlign = ContentAlignment.MiddleLeft;
			cbCRMEntityType.Location = new Point(102, 45);
			cbCRMEntityType.Name = "cbCRMEntityType";
			cbCRMEntityType.Size = new Size(95, 21);
			cbCRMEntityType.TabIndex = 7;
			cbCRMEntityType.Text = "opportunity";
			cbAlwaysOpenNewCRMEntity_IN.AutoSize = true;
			cbAlwaysOpenNewCRMEntity_IN.Location = new Point(24, 47);
			cbAlwaysOpenNewCRMEntity_IN.Name = "cbAlwaysOpenNewCRMEntity_IN";
			cbAlwaysOpenNewCRMEntity_IN.Size = new Size(75, 17);
			cbAlwaysOpenNewCRMEntity_IN.TabIndex = 6;
			cbAlwaysOpenNewCRMEntity_IN.Text = "open new";
			cbAlwaysOpenCRMActivity_IN.AutoSize = true;
			cbAlwaysOpenCRMActivity_IN.Checked = true;
			cbAlwaysOpenCRMActivity_IN.CheckState = CheckState.Checked;
			cbAlwaysOpenCRMActivity_IN.Location = new Point(24, 84);
			cbAlwaysOpenCRMActivity_IN.Name = "cbAlwaysOpenCRMActivity_IN";
			cbAlwaysOpenCRMActivity_IN.Size = new Size(140, 17);
			cbAlwaysOpenCRMActivity_IN.TabIndex = 5;
			cbAlwaysOpenCRMActivity_IN.Text = "open automatic Activity";
			cbAlwaysOpenCRMActivity_IN.CheckedChanged += cbAlwaysOpenCRMActivity_IN_CheckedChanged;
			rbCreateActivity_IN.AutoSize = true;
			rbCreateActivity_IN.Location = new Point(46, 107);
			rbCreateActivity_IN.Name = "rbCreateActivity_IN";
			rbCreateActivity_IN.Size = new Size(276, 17);
			rbCreateActivity_IN.TabIndex = 3;
			rbCreateActivity_IN.Text = "on existing entity if record exists, else create";
			cbAlwaysOpenCRMEntity_IN.AutoSize = true;
			cbAlwaysOpenCRMEntity_IN.Checked = true;
			cbAlwaysOpenCRMEntity_IN.CheckState = CheckState.Checked;
			cbAlwaysOpenCRMEntity_IN.Location = new Point(24, 24);
			cbAlwaysOpenCRMEntity_IN.Name = "cbAlwaysOpenCRMEntity_IN";
			cbAlwaysOpenCRMEntity_IN.Size = new Size(80, 17);
			cbAlwaysOpenCRMEntity_IN.TabIndex = 0;
			cbAlwaysOpenCRMEntity_IN.Text = "open entity";
			rbCreateActivity_Not_IN.AutoSize = true;
			rbCreateActivity_Not_IN.Checked = true;
			rbCreateActivity_Not_IN.Location = new Point(46, 130);
			rbCreateActivity_Not_IN.Name = "rbCreateActivity_Not_IN";
			rbCreateActivity_Not_IN.Size = new Size(183, 17);
			rbCreateActivity_Not_IN.TabIndex = 4;
			rbCreateActivity_Not_IN.TabStop = true;
			rbCreateActivity_Not_IN.Text = "do not create activity automatically";
			gbDebug.Controls.Add(cbPreventDialingPopups);
			gbDebug.Controls.Add(cbPreventOfferingPopups);
			gbDebug.Controls.Add(cbAutorunEnabled);
			gbDebug.Controls.Add(cbDebugMode);
			gbDebug.Controls.Add(cbRemoveLeadingCharacter);
			gbDebug.Location = new Point(8, 562);
			gbDebug.Name = "gbDebug";
			gbDebug.Size = new Size(573, 91);
			gbDebug.TabIndex = 7;
			gbDebug.TabStop = false;
			gbDebug.Text = "miscellaneous";
			cbPreventDialingPopups.AutoSize = true;
			cbPreventDialingPopups.Location = new Point(285, 19);
			cbPreventDialingPopups.Name = "cbPreventDialingPopups";
			cbPreventDialingPopups.Size = new Size(129, 17);
			cbPreventDialingPopups.TabIndex = 7;
			cbPreventDialingPopups.Text = "prevent dialing popups";
			cbPreventDialingPopups.UseVisualStyleBackColor = true;
			cbPreventOfferingPopups.AutoSize = true;
			cbPreventOfferingPopups.Location = new Point(285, 42);
			cbPreventOfferingPopups.Name = "cbPreventOfferingPopups";
			cbPreventOfferingPopups.Size = new Size(152, 17);
			cbPreventOfferingPopups.TabIndex = 6;
			cbPreventOfferingPopups.Text = "prevent offering popups";
			cbAutorunEnabled.AutoSize = true;
			cbAutorunEnabled.Location = new Point(24, 64);
			cbAutorunEnabled.Name = "cbAutorunEnabled";
			cbAutorunEnabled.Size = new Size(160, 17);
			cbAutorunEnabled.TabIndex = 3;
			cbAutorunEnabled.Text = "windows Autorun enabled";
			cbDebugMode.AutoSize = true;
			cbDebugMode.Location = new Point(24, 19);
			cbDebugMode.Name = "cbDebugMode";
			cbDebugMode.Size = new Size(119, 17);
			cbDebugMode.TabIndex = 0;
			cbDebugMode.Text = "record debug logs";
			cbRemoveLeadingCharacter.Location = new Point(24, 43);
			cbRemoveLeadingCharacter.Name = "cbRemoveLeadingCharacter";
			cbRemoveLeadingCharacter.Size = new Size(255, 16);
			cbRemoveLeadingCharacter.TabIndex = 4;
			cbRemoveLeadingCharacter.Text = "remove '0' which could not be recognized by the cti";
			gbOutgoingCallsActivity.Controls.Add(cbOpenPhoneActivityOnPersonalNumbersOnOutgoingCalls);
			gbOutgoingCallsActivity.Controls.Add(cbAlwaysOpenCRMActivity_OUT);
			gbOutgoingCallsActivity.Controls.Add(rbCreateActivity_Not_OUT);
			gbOutgoingCallsActivity.Controls.Add(rbCreateActivity_OUT);
			gbOutgoingCallsActivity.Controls.Add(cbAlwaysOpenCRMEntity_OUT);
			gbOutgoingCallsActivity.Location = new Point(8, 341);
			gbOutgoingCallsActivity.Name = "gbOutgoingCallsActivity";
			gbOutgoingCallsActivity.Size = new Size(573, 121);
			gbOutgoingCallsActivity.TabIndex = 6;
			gbOutgoingCallsActivity.TabStop = false;
			gbOutgoingCallsActivity.Text = "externals outgoing calls";
			cbOpenPhoneActivityOnPersonalNumbersOnOutgoingCalls.AutoSize = true;
			cbOpenPhoneActivityOnPersonalNumbersOnOutgoingCalls.Location = new Point(188, 52);
			cbOpenPhoneActivityOnPersonalNumbersOnOutgoingCalls.Name = "cbOpenPhoneActivityOnPersonalNumbersOnOutgoingCalls";
			cbOpenPhoneActivityOnPersonalNumbersOnOutgoingCalls.Size = new Size(108, 17);
			cbOpenPhoneActivityOnPersonalNumbersOnOutgoingCalls.TabIndex = 7;
			cbOpenPhoneActivityOnPersonalNumbersOnOutgoingCalls.Text = "open unrecognized";
			cbOpenPhoneActivityOnPersonalNumbersOnOutgoingCalls.UseVisualStyleBackColor = true;
			cbAlwaysOpenCRMActivity_OUT.AutoSize = true;
			cbAlwaysOpenCRMActivity_OUT.Checked = true;
			cbAlwaysOpenCRMActivity_OUT.CheckState = CheckState.Checked;
			cbAlwaysOpenCRMActivity_OUT.Location = new Point(24, 52);
			cbAlwaysOpenCRMActivity_OUT.Name = "cbAlwaysOpenCRMActivity_OUT";
			cbAlwaysOpenCRMActivity_OUT.Size = new Size(140, 17);
			cbAlwaysOpenCRMActivity_OUT.TabIndex = 6;
			cbAlwaysOpenCRMActivity_OUT.Text = "open automatic Activity";
			cbAlwaysOpenCRMActivity_OUT.CheckedChanged += cbAlwaysOpenCRMActivity_OUT_CheckedChanged;
			rbCreateActivity_Not_OUT.AutoSize = true;
			rbCreateActivity_Not_OUT.Checked = true;
			rbCreateActivity_Not_OUT.Location = new Point(46, 98);
			rbCreateActivity_Not_OUT.Name = "rbCreateActivity_Not_OUT";
			rbCreateActivity_Not_OUT.Size = new Size(183, 17);
			rbCreateActivity_Not_OUT.TabIndex = 3;
			rbCreateActivity_Not_OUT.TabStop = true;
			rbCreateActivity_Not_OUT.Text = "do not create activity automatically";
			rbCreateActivity_OUT.AutoSize = true;
			rbCreateActivity_OUT.Location = new Point(46, 75);
			rbCreateActivity_OUT.Name = "rbCreateActivity_OUT";
			rbCreateActivity_OUT.Size = new Size(276, 17);
			rbCreateActivity_OUT.TabIndex = 2;
			rbCreateActivity_OUT.Text = "on existing entity if record exists, else create";
			cbAlwaysOpenCRMEntity_OUT.AutoSize = true;
			cbAlwaysOpenCRMEntity_OUT.Location = new Point(24, 24);
			cbAlwaysOpenCRMEntity_OUT.Name = "cbAlwaysOpenCRMEntity_OUT";
			cbAlwaysOpenCRMEntity_OUT.Size = new Size(80, 17);
			cbAlwaysOpenCRMEntity_OUT.TabIndex = 0;
			cbAlwaysOpenCRMEntity_OUT.Text = "open entity";
			lblReactWhen.Location = new Point(8, 11);
			lblReactWhen.Name = "lblReactWhen";
			lblReactWhen.RightToLeft = RightToLeft.Yes;
			lblReactWhen.Size = new Size(184, 16);
			lblReactWhen.TabIndex = 14;
			lblReactWhen.Text = "outbound call if PC is searching";
			rbReactOnLift_reacts.Location = new Point(355, 6);
			rbReactOnLift_reacts.Name = "rbReactOnLift_reacts";
			rbReactOnLift_reacts.Size = new Size(223, 24);
			rbReactOnLift_reacts.TabIndex = 13;
			rbReactOnLift_reacts.Text = "receiver held up (work state 'on the way')";
			rbReactOnLift_lifted.Checked = true;
			rbReactOnLift_lifted.Location = new Point(208, 6);
			rbReactOnLift_lifted.Name = "rbReactOnLift_lifted";
			rbReactOnLift_lifted.Size = new Size(141, 24);
			rbReactOnLift_lifted.TabIndex = 12;
			rbReactOnLift_lifted.TabStop = true;
			rbReactOnLift_lifted.Text = "receiver lifted";
			tabClick2dial.Controls.Add(gbChkPDL);
			tabClick2dial.Controls.Add(gbCallOffset);
			tabClick2dial.Controls.Add(gbMainWindow);
			tabClick2dial.Controls.Add(gbCallingOptions);
			tabClick2dial.Location = new Point(4, 22);
			tabClick2dial.Name = "tabClick2dial";
			tabClick2dial.Size = new Size(590, 668);
			tabClick2dial.TabIndex = 1;
			tabClick2dial.Text = "Click2Dial";
			tabClick2dial.UseVisualStyleBackColor = true;
			gbChkPDL.Controls.Add(lblCheckPDL);
			gbChkPDL.Controls.Add(nudCheckPDL);
			gbChkPDL.Location = new Point(8, 301);
			gbChkPDL.Name = "gbChkPDL";
			gbChkPDL.Size = new Size(577, 50);
			gbChkPDL.TabIndex = 11;
			gbChkPDL.TabStop = false;
			gbChkPDL.Text = "checking Queue / ACD";
			gbChkPDL.UseCompatibleTextRendering = true;
			lblCheckPDL.AutoSize = true;
			lblCheckPDL.Location = new Point(78, 21);
			lblCheckPDL.Name = "label11";
			lblCheckPDL.Size = new Size(116, 13);
			lblCheckPDL.TabIndex = 1;
			lblCheckPDL.Text = "every nth second (0=off)";
			nudCheckPDL.Increment = new decimal(new int[4] { 10, 0, 0, 0 });
			nudCheckPDL.Location = new Point(16, 19);
			nudCheckPDL.Maximum = new decimal(new int[4] { 86400, 0, 0, 0 });
			nudCheckPDL.Name = "nudCheckPDL";
			nudCheckPDL.Size = new Size(57, 20);
			nudCheckPDL.TabIndex = 0;
			gbCallOffset.Controls.Add(btnBack2PositionDefault);
			gbCallOffset.Controls.Add(lblOffsetYX);
			gbCallOffset.Controls.Add(lblOffsetXY);
			gbCallOffset.Controls.Add(nudCallThresholdYX);
			gbCallOffset.Controls.Add(nudCallThresholdXY);
			gbCallOffset.Location = new Point(8, 220);
			gbCallOffset.Name = "gbCallOffset";
			gbCallOffset.Size = new Size(577, 75);
			gbCallOffset.TabIndex = 10;
			gbCallOffset.TabStop = false;
			gbCallOffset.Text = "position popup balloon - calling from Client";
			btnBack2PositionDefault.Location = new Point(305, 16);
			btnBack2PositionDefault.Name = "btnBack2PositionDefault";
			btnBack2PositionDefault.Size = new Size(132, 23);
			btnBack2PositionDefault.TabIndex = 10;
			btnBack2PositionDefault.Text = "&default Settings";
			btnBack2PositionDefault.UseVisualStyleBackColor = true;
			btnBack2PositionDefault.Click += btnBack2PositionDefault_Click;
			lblOffsetYX.AutoSize = true;
			lblOffsetYX.Location = new Point(78, 47);
			lblOffsetYX.Name = "lblOffsetYX";
			lblOffsetYX.Size = new Size(123, 13);
			lblOffsetYX.TabIndex = 9;
			lblOffsetYX.Text = "moves balloon vertically";
			lblOffsetXY.Location = new Point(78, 16);
			lblOffsetXY.Name = "lblOffsetXY";
			lblOffsetXY.Size = new Size(308, 23);
			lblOffsetXY.TabIndex = 8;
			lblOffsetXY.Text = "horizontally (default right side of Client)";
			lblOffsetXY.TextAlign = ContentAlignment.MiddleLeft;
			nudCallThresholdYX.Location = new Point(16, 45);
			nudCallThresholdYX.Maximum = new decimal(new int[4] { 8000, 0, 0, 0 });
			nudCallThresholdYX.Minimum = new decimal(new int[4] { 8000, 0, 0, int.MinValue });
			nudCallThresholdYX.Name = "nudCallThresholdYX";
			nudCallThresholdYX.Size = new Size(56, 20);
			nudCallThresholdYX.TabIndex = 7;
			nudCallThresholdXY.Location = new Point(16, 19);
			nudCallThresholdXY.Maximum = new decimal(new int[4] { 20000, 0, 0, 0 });
			nudCallThresholdXY.Minimum = new decimal(new int[4] { 20000, 0, 0, int.MinValue });
			nudCallThresholdXY.Name = "nudCallThresholdXY";
			nudCallThresholdXY.Size = new Size(56, 20);
			nudCallThresholdXY.TabIndex = 6;
			gbMainWindow.Controls.Add(cbReturnEntitiesWithoutNumbers);
			gbMainWindow.Location = new Point(8, 169);
			gbMainWindow.Name = "gbMainWindow";
			gbMainWindow.Size = new Size(577, 45);
			gbMainWindow.TabIndex = 9;
			gbMainWindow.TabStop = false;
			gbMainWindow.Text = "main window";
			cbReturnEntitiesWithoutNumbers.AutoSize = true;
			cbReturnEntitiesWithoutNumbers.Location = new Point(16, 19);
			cbReturnEntitiesWithoutNumbers.Name = "cbReturnEntitiesWithoutNumbers";
			cbReturnEntitiesWithoutNumbers.Size = new Size(233, 17);
			cbReturnEntitiesWithoutNumbers.TabIndex = 7;
			cbReturnEntitiesWithoutNumbers.Text = "return entities which can be searched for names";
			cbReturnEntitiesWithoutNumbers.UseVisualStyleBackColor = true;
			gbCallingOptions.Controls.Add(lblDisplayCRMFontSize);
			gbCallingOptions.Controls.Add(nudDisplayCRMFontSize);
			gbCallingOptions.Controls.Add(lblFontSize);
			gbCallingOptions.Controls.Add(nudFontSize);
			gbCallingOptions.Controls.Add(cbBalloonAutoClose);
			gbCallingOptions.Controls.Add(lblRemovePopupAfter);
			gbCallingOptions.Controls.Add(nudBalloonAppearance);
			gbCallingOptions.Controls.Add(lblPopup);
			gbCallingOptions.Controls.Add(nudCallThreshold);
			gbCallingOptions.Location = new Point(8, 10);
			gbCallingOptions.Name = "gbCallingOptions";
			gbCallingOptions.Size = new Size(577, 153);
			gbCallingOptions.TabIndex = 8;
			gbCallingOptions.TabStop = false;
			gbCallingOptions.Text = "calling options";
			lblDisplayCRMFontSize.AutoSize = true;
			lblDisplayCRMFontSize.Location = new Point(78, 99);
			lblDisplayCRMFontSize.Name = "lblDisplayCRMFontSize";
			lblDisplayCRMFontSize.Size = new Size(144, 13);
			lblDisplayCRMFontSize.TabIndex = 13;
			lblDisplayCRMFontSize.Text = "crm data Highlight Fontsize";
			nudDisplayCRMFontSize.Location = new Point(16, 97);
			nudDisplayCRMFontSize.Name = "nudDisplayCRMFontSize";
			nudDisplayCRMFontSize.Size = new Size(57, 20);
			nudDisplayCRMFontSize.TabIndex = 12;
			nudDisplayCRMFontSize.Value = new decimal(new int[4] { 13, 0, 0, 0 });
			lblFontSize.AutoSize = true;
			lblFontSize.Location = new Point(78, 73);
			lblFontSize.Name = "lblFontSize";
			lblFontSize.Size = new Size(148, 13);
			lblFontSize.TabIndex = 11;
			lblFontSize.Text = "incoming number Fontsize";
			nudFontSize.Location = new Point(16, 71);
			nudFontSize.Minimum = new decimal(new int[4] { 1, 0, 0, 0 });
			nudFontSize.Name = "nudFontSize";
			nudFontSize.Size = new Size(57, 20);
			nudFontSize.TabIndex = 10;
			nudFontSize.Value = new decimal(new int[4] { 32, 0, 0, 0 });
			cbBalloonAutoClose.AutoSize = true;
			cbBalloonAutoClose.Location = new Point(16, 126);
			cbBalloonAutoClose.Name = "cbBalloonAutoClose";
			cbBalloonAutoClose.Size = new Size(201, 17);
			cbBalloonAutoClose.TabIndex = 9;
			cbBalloonAutoClose.Text = "close popup balloons after the call";
			cbBalloonAutoClose.UseVisualStyleBackColor = true;
			cbBalloonAutoClose.CheckedChanged += cbBalloonAutoClose_CheckedChanged;
			lblRemovePopupAfter.AutoSize = true;
			lblRemovePopupAfter.Location = new Point(78, 47);
			lblRemovePopupAfter.Name = "lblRemovePopupAfter";
			lblRemovePopupAfter.Size = new Size(252, 13);
			lblRemovePopupAfter.TabIndex = 8;
			lblRemovePopupAfter.Text = "popup balloons give crm record data highlighted";
			nudBalloonAppearance.Location = new Point(16, 45);
			nudBalloonAppearance.Name = "nudBalloonAppearance";
			nudBalloonAppearance.Size = new Size(56, 20);
			nudBalloonAppearance.TabIndex = 7;
			lblPopup.Location = new Point(78, 16);
			lblPopup.Name = "lblPopup";
			lblPopup.Size = new Size(308, 23);
			lblPopup.TabIndex = 6;
			lblPopup.Text = "when call is answered including busy signal";
			lblPopup.TextAlign = ContentAlignment.MiddleLeft;
			nudCallThreshold.Location = new Point(16, 19);
			nudCallThreshold.Maximum = new decimal(new int[4] { 20000, 0, 0, 0 });
			nudCallThreshold.Minimum = new decimal(new int[4] { 20000, 0, 0, int.MinValue });
			nudCallThreshold.Name = "nudCallThresholdXY2";
			nudCallThreshold.Size = new Size(56, 20);
			nudCallThreshold.TabIndex = 5;
			btnToCrmSettings.Location = new Point(4, 708);
			btnToCrmSettings.Name = "btnToCrmSettings";
			btnToCrmSettings.Size = new Size(132, 23);
			btnToCrmSettings.TabIndex = 8;
			btnToCrmSettings.Text = "&Connection to CRM";
			btnToCrmSettings.Click += btnToCrmSettings_Click;
			AutoScaleBaseSize = new Size(5, 13);
			BackColor = SystemColors.Control;
			ClientSize = new Size(605, 743);
			Controls.Add(btnToCrmSettings);
			Controls.Add(tabControl);
			Controls.Add(btnBoard);
			Controls.Add(btnSubmitConfig);
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			Icon = (Icon)componentResourceManager.GetObject("$this.Icon");
			Name = "FormConfig";
			Text = "Configuration";
			FormClosing += FormConfig_FormClosing;
			Load += FormConfig_Load;
			tabControl.ResumeLayout(false);
			tabCTI.ResumeLayout(false);
			grpPositionStyle.ResumeLayout(false);
			grpPositionStyle.PerformLayout();
			((ISupportInitialize)pic2).EndInit();
			((ISupportInitialize)pic1).EndInit();
			((ISupportInitialize)pic0).EndInit();
			panelAnchor.ResumeLayout(false);
			panelAnchor.PerformLayout();
			grpInternal.ResumeLayout(false);
			grpInternal.PerformLayout();
			gbIncomingCallsActivity.ResumeLayout(false);
			gbIncomingCallsActivity.PerformLayout();
			gbDebug.ResumeLayout(false);
			gbDebug.PerformLayout();
			gbOutgoingCallsActivity.ResumeLayout(false);
			gbOutgoingCallsActivity.PerformLayout();
			tabClick2dial.ResumeLayout(false);
			gbChkPDL.ResumeLayout(false);
			gbChkPDL.PerformLayout();
			((ISupportInitialize)nudCheckPDL).EndInit();
			gbCallOffset.ResumeLayout(false);
			gbCallOffset.PerformLayout();
			((ISupportInitialize)nudCallThresholdYX).EndInit();
			((ISupportInitialize)nudCallThresholdXY).EndInit();
			gbMainWindow.ResumeLayout(false);
			gbMainWindow.PerformLayout();
			gbCallingOptions.ResumeLayout(false);
			gbCallingOptions.PerformLayout();
			((ISupportInitialize)nudDisplayCRMFontSize).EndInit();
			((ISupportInitialize)nudFontSize).EndInit();
			((ISupportInitialize)nudBalloonAppearance).EndInit();
			((ISupportInitialize)nudCallThreshold).EndInit();
			ResumeLayout(false);
		}
	}
}
