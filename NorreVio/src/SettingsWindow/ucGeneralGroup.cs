/*
 * Backs a call-handling settings page whose stored values live in two singletons, UIController and
 * RegistryController; the changed flag is the only state the page keeps itself. The order of calls
 * matters: the constructor binds the unknown-caller combo to its three items, Load then selects
 * items and ticks boxes from the singletons before it hooks OnSettingChanged, and Save afterwards
 * reads the controls back. The balloon boxes drive their lookup boxes and, through them, the
 * browser boxes, while the two exact-match boxes copy each other. These handlers can also fire
 * while Load assigns Checked values, not only on user clicks.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using NorreVio.Controller;

namespace NorreVio.SettingsWindow
{
	/// <summary>
	/// Settings page for call handling. Load copies current values into the controls and locks
	/// those the server overrides. Save writes the edited values back to both UIController and
	/// RegistryController, but only once a user edit has set the changed flag.
	/// </summary>
	public class ucGeneralGroup : ucBase
	{
		/// <summary>
		/// Source for cboUnknownCallerEntity. Each item's DataValue ("Account", "Contact" or "Lead") is
		/// the value that gets saved. The translated text is only what the user sees.
		/// </summary>
		private ArrayList unknownCallerEntityItems = new ArrayList();

		/// <summary>
		/// Starts false on each new instance, so a Save before any user edit writes nothing.
		/// </summary>
		private bool changed;

		private IContainer components;

		private Label lblIncomingCallHeader;

		private CheckBox chkIncomingOpenPhoneActivity;

		private CheckBox chkIncomingOpenActivityUnrecognized;

		private Label lblUnknownCalls;

		private ComboBox cboUnknownCallerEntity;

		private CheckBox chkIncomingCreateNewEntity;

		private CheckBox chkIncomingOpenActivity;

		private CheckBox chkIncomingOpenEntity;

		private GroupBox grpIncomingLookup;

		private Label lblIncomingNumberLookup;

		private CheckBox chkIncomingShowBalloon;

		private Label lblIncomingOpenBrowser;

		private CheckBox chkIncomingNumberLookup;

		private CheckBox chkIncomingOpenBrowser;

		private Label lblIncomingShowBalloon;

		private Label lblOutgoingCallHeader;

		private CheckBox chkOutgoingOpenPhoneActivity;

		private CheckBox chkOutgoingOpenActivity;

		private CheckBox chkOutgoingOpenEntity;

		private GroupBox grpOutgoingLookup;

		private CheckBox chkOutgoingExactMatches;

		private Label lblOutgoingNumberLookup;

		private Label lblOutgoingOpenBrowser;

		private CheckBox chkOutgoingOpenBrowser;

		private Label lblOutgoingShowBalloon;

		private CheckBox chkOutgoingNumberLookup;

		private CheckBox chkOutgoingShowBalloon;

		private Label lblReactOn;

		private RadioButton optReactOnRing;

		private RadioButton optReactOnLift;

		private CheckBox chkDialingPopups;

		private CheckBox chkOfferingPopups;

		private Label lblCallHeader;

		private Label lblDescription;

		private PictureBox picIcon;

		private CheckBox chkIncomingExactMatches;

		private CheckBox chkIncomingGenerateActivity;

		private CheckBox chkOutgoingGenerateActivity;

		private CheckBox chkIncomingSuppressActivity;

		private CheckBox chkOutgoingSuppressActivity;

		internal bool GetChangedFlag()
		{
			return changed;
		}

		/// <summary>
		/// Internal, so other code in the same assembly can force a Save to write, or make it skip,
		/// by setting the flag directly.
		/// </summary>
		internal void SetChangedFlag(bool value)
		{
			changed = value;
		}

		/// <summary>
		/// Read-only view of the flag. Only OnSettingChanged sets it, and nothing in this class
		/// clears it.
		/// </summary>
		public bool Changed
		{
			get
			{
				return GetChangedFlag();
			}
		}

		public ucGeneralGroup()
		{
			// Must run first so that cboUnknownCallerEntity exists before the items below are
			// bound to it.
			InitializeComponent();
			// Items are added before DataSource is bound, so the combo starts with all three
			// entries. ValueMember "DataValue" makes SelectedValue return the entity name, not the
			// display text.
			unknownCallerEntityItems.Add(new cboItem(UIController.Instance.Translator.TranslateString("CLIENT_REPORT_002", "(Unknown)"), "Account"));
			// Load later selects among these items by the entity name UIController holds, so these
			// entity strings must equal the values UIController.UnknownCallerEntity can take, or
			// none of them matches.
			unknownCallerEntityItems.Add(new cboItem(UIController.Instance.Translator.TranslateString("CLIENT_REPORT_003", "(Unknown)"), "Contact"));
			unknownCallerEntityItems.Add(new cboItem(UIController.Instance.Translator.TranslateString("CLIENT_REPORT_004", "(Unknown)"), "Lead"));
			// An ArrayList raises no change notifications, so the combo keeps the three items
			// present at this point; anything added to unknownCallerEntityItems later would not
			// show.
			cboUnknownCallerEntity.DataSource = unknownCallerEntityItems;
			cboUnknownCallerEntity.DisplayMember = "DisplayValue";
			cboUnknownCallerEntity.ValueMember = "DataValue";
		}

		/// <summary>
		/// Both exact-match boxes mirror each other, so they are enabled together when lookup is on
		/// for either direction.
		/// </summary>
		private void chkNumberLookup_CheckedChanged(object sender, EventArgs e)
		{
			if (chkIncomingNumberLookup.Checked || chkOutgoingNumberLookup.Checked)
			{
				chkOutgoingExactMatches.Enabled = true;
				chkIncomingExactMatches.Enabled = true;
			}
			else
			{
				chkOutgoingExactMatches.Enabled = false;
				chkIncomingExactMatches.Enabled = false;
			}
		}

		/// <summary>
		/// Does nothing unless a user edit has set the changed flag. Each chained assignment writes
		/// the same value to the UIController instance and to the registry.
		/// </summary>
		public void Save()
		{
			// The flag is not cleared after writing, so a second Save writes every value again.
			// Every control is written, including ones disabled by a server override, not only the
			// one the user edited.
			if (GetChangedFlag())
			{
				// Any exception stops the remaining writes and is swallowed. Settings assigned
				// before the failing line stay saved, and later ones are not written.
				try
				{
					// In each chained line the UIController property is assigned first and the
					// registry property second, both from the same control value. If the
					// UIController setter throws, that line's registry write is skipped as well.
					RegistryController.Instance.ReactOnLift = UIController.Instance.ReactOnLift = optReactOnLift.Checked;
					// The checkboxes show "display popups", but the stored settings are "prevent
					// popups", so the value is inverted here and again on load.
					RegistryController.Instance.PreventOfferingPopups = UIController.Instance.PreventOfferingPopups = !chkOfferingPopups.Checked;
					// For example, a ticked "Display balloon popup" box saves PreventDialingPopups
					// as false in both places.
					RegistryController.Instance.PreventDialingPopups = UIController.Instance.PreventDialingPopups = !chkDialingPopups.Checked;
					// IC_open, IC_gen_act and IC_open_new_acc are UIController's names for the
					// values the registry stores as IncomingCallOpenEntity,
					// IncomingCallGenerateActivity and IncomingCallOpenNewEntity.
					RegistryController.Instance.IncomingCallOpenEntity = UIController.Instance.IC_open = chkIncomingOpenEntity.Checked;
					RegistryController.Instance.IncomingCallOpenActivity = UIController.Instance.IncomingCallOpenActivity = chkIncomingOpenActivity.Checked;
					RegistryController.Instance.IncomingCallGenerateActivity = UIController.Instance.IC_gen_act = chkIncomingGenerateActivity.Checked;
					RegistryController.Instance.OpenActivityUnrecongized = UIController.Instance.OpenActivityUnrecognized = chkIncomingOpenActivityUnrecognized.Checked;
					RegistryController.Instance.SuppressActivityIncoming = UIController.Instance.SuppressActivityIncoming = chkIncomingSuppressActivity.Checked;
					RegistryController.Instance.IncomingCallOpenNewEntity = UIController.Instance.IC_open_new_acc = chkIncomingCreateNewEntity.Checked;
					// The registry instance is fetched once and written after UIController, so the
					// unknown-caller entity follows the same UIController-first order as the
					// chained lines.
					RegistryController registryController = RegistryController.Instance;
					// SelectedValue is the item's Name from unknownCallerEntityItems. If nothing
					// is selected, the ToString call throws, and the catch below skips every write
					// from here on.
					string unknownCallerEntity = cboUnknownCallerEntity.SelectedValue.ToString();
					UIController.Instance.SetUnknownCallerEntity(unknownCallerEntity);
					registryController.SetUnknownCallerEntity(unknownCallerEntity);
					RegistryController.Instance.OpenPhoneActivityOnPersonalNumbersOnIncommingCalls = UIController.Instance.OpenPhoneActivityOnPersonalNumbersOnIncommingCalls = chkIncomingOpenPhoneActivity.Checked;
					RegistryController.Instance.OutgoingCallOpenEntity = UIController.Instance.OutgoingCallOpenEntity = chkOutgoingOpenEntity.Checked;
					RegistryController.Instance.OutgoingCallOpenActivity = UIController.Instance.OutgoingCallOpenActivity = chkOutgoingOpenActivity.Checked;
					RegistryController.Instance.OutgoingCallGenerateActivity = UIController.Instance.OutgoingCallGenerateActivity = chkOutgoingGenerateActivity.Checked;
					RegistryController.Instance.SuppressActivityOutgoing = UIController.Instance.SuppressActivityOutgoing = chkOutgoingSuppressActivity.Checked;
					RegistryController.Instance.OpenPhoneActivityOnPersonalNumbersOnOutgoingCalls = UIController.Instance.OpenPhoneActivityOnPersonalNumbersOnOutgoingCalls = chkOutgoingOpenPhoneActivity.Checked;
					// The internal-call lookup settings go only to the registry. Load reads them
					// back from the registry, not from UIController.
					RegistryController.Instance.InternalCall_ShowBalloon_IN = chkIncomingShowBalloon.Checked;
					RegistryController.Instance.InternalCall_ShowBalloon_OUT = chkOutgoingShowBalloon.Checked;
					RegistryController.Instance.InternalCall_NumberLookup_IN = chkIncomingNumberLookup.Checked;
					RegistryController.Instance.InternalCall_NumberLookup_OUT = chkOutgoingNumberLookup.Checked;
					RegistryController.Instance.InternalCall_OpenIE_IN = chkIncomingOpenBrowser.Checked;
					RegistryController.Instance.InternalCall_OpenIE_OUT = chkOutgoingOpenBrowser.Checked;
					// The exact-match boxes copy each other on every change, so these two writes
					// normally carry the same value.
					RegistryController.Instance.InternalSearchExactMatchesINCOMING = chkIncomingExactMatches.Checked;
					RegistryController.Instance.InternalSearchExactMatchesOUTGOING = chkOutgoingExactMatches.Checked;
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Attached by Load only to controls that are enabled at that moment. Edits to
		/// server-locked controls therefore never mark the page as changed.
		/// </summary>
		private void OnSettingChanged(object sender, EventArgs e)
		{
			// sender and e are ignored, so any subscribed control marks the whole page changed,
			// even if the user later returns it to its loaded value.
			SetChangedFlag(true);
		}

		private void ucGeneralGroup_Load(object sender, EventArgs e)
		{
			// Load uses two separate try blocks, so a failure while copying values still lets the
			// event wiring in the second block run.
			try
			{
				// Clears the registry cache first, so the RegistryController reads below see
				// current registry values instead of cached ones.
				RegistryController.Instance.ResetRegistryCache();
				optReactOnLift.Checked = UIController.Instance.ReactOnLift;
				// Set explicitly so the radio pair agrees with the loaded value, even though the
				// designer default checks optReactOnLift.
				optReactOnRing.Checked = !optReactOnLift.Checked;
				// When the server forces settings, each control still shows the forced value but
				// is disabled so it can't be edited.
				if (UIController.Instance.IsServerOverride)
				{
					// Disabling leaves Checked as loaded, so Save still writes the forced value
					// back whenever some other edit has set the flag.
					optReactOnRing.Enabled = false;
					optReactOnLift.Enabled = false;
				}
				else
				{
					optReactOnRing.Enabled = true;
					optReactOnLift.Enabled = true;
				}
				chkOfferingPopups.Checked = !UIController.Instance.PreventOfferingPopups;
				if (UIController.Instance.IsServerOverride)
				{
					chkOfferingPopups.Enabled = false;
				}
				else
				{
					chkOfferingPopups.Enabled = true;
				}
				chkIncomingOpenEntity.Checked = UIController.Instance.IC_open;
				if (UIController.Instance.IsServerOverride)
				{
					chkIncomingOpenEntity.Enabled = false;
				}
				else
				{
					chkIncomingOpenEntity.Enabled = true;
				}
				chkIncomingCreateNewEntity.Checked = UIController.Instance.IC_open_new_acc;
				if (UIController.Instance.IsServerOverride)
				{
					chkIncomingCreateNewEntity.Enabled = false;
				}
				else
				{
					chkIncomingCreateNewEntity.Enabled = true;
				}
				// SelectedValue is matched against each item's DataValue. A stored entity name
				// that equals none of the three leaves the combo without a selected item, which is
				// the case Save's comment describes.
				cboUnknownCallerEntity.SelectedValue = UIController.Instance.UnknownCallerEntity;
				if (UIController.Instance.IsServerOverride)
				{
					cboUnknownCallerEntity.Enabled = false;
				}
				else
				{
					cboUnknownCallerEntity.Enabled = true;
				}
				chkIncomingOpenActivity.Checked = UIController.Instance.IncomingCallOpenActivity;
				if (UIController.Instance.IsServerOverride)
				{
					chkIncomingOpenActivity.Enabled = false;
				}
				else
				{
					chkIncomingOpenActivity.Enabled = true;
				}
				chkIncomingOpenActivityUnrecognized.Checked = UIController.Instance.OpenActivityUnrecognized;
				if (UIController.Instance.IsServerOverride)
				{
					chkIncomingOpenActivityUnrecognized.Enabled = false;
				}
				else
				{
					chkIncomingOpenActivityUnrecognized.Enabled = true;
				}
				chkIncomingOpenPhoneActivity.Checked = UIController.Instance.OpenPhoneActivityOnPersonalNumbersOnIncommingCalls;
				if (UIController.Instance.IsServerOverride)
				{
					chkIncomingOpenPhoneActivity.Enabled = false;
				}
				else
				{
					chkIncomingOpenPhoneActivity.Enabled = true;
				}
				chkIncomingGenerateActivity.Checked = UIController.Instance.IC_gen_act;
				if (UIController.Instance.IsServerOverride)
				{
					chkIncomingGenerateActivity.Enabled = false;
				}
				else
				{
					chkIncomingGenerateActivity.Enabled = true;
				}
				chkIncomingSuppressActivity.Checked = UIController.Instance.SuppressActivityIncoming;
				if (UIController.Instance.IsServerOverride)
				{
					chkIncomingSuppressActivity.Enabled = false;
				}
				else
				{
					chkIncomingSuppressActivity.Enabled = true;
				}
				// If this value differs from the box's current state, the attached
				// chkIncomingShowBalloon_CheckedChanged runs at once. It can disable and untick
				// chkIncomingNumberLookup before the next lines assign that box its own stored
				// value and Enabled state.
				chkIncomingShowBalloon.Checked = RegistryController.Instance.InternalCall_ShowBalloon_IN;
				// The lookup, balloon and browser options check
				// RegistryController.IsServerOverride, while the options above check
				// UIController's flag.
				if (RegistryController.Instance.IsServerOverride)
				{
					chkIncomingShowBalloon.Enabled = false;
				}
				else
				{
					chkIncomingShowBalloon.Enabled = true;
				}
				chkIncomingNumberLookup.Checked = RegistryController.Instance.InternalCall_NumberLookup_IN;
				if (RegistryController.Instance.IsServerOverride)
				{
					chkIncomingNumberLookup.Enabled = false;
				}
				else
				{
					chkIncomingNumberLookup.Enabled = true;
				}
				// The browser box gets its stored value after the lookup box. Whatever the balloon
				// handler's browser recompute set above is replaced here.
				chkIncomingOpenBrowser.Checked = RegistryController.Instance.InternalCall_OpenIE_IN;
				if (RegistryController.Instance.IsServerOverride)
				{
					chkIncomingOpenBrowser.Enabled = false;
				}
				else
				{
					chkIncomingOpenBrowser.Enabled = true;
				}
				// Exact matches is never locked by the server override.
				chkIncomingExactMatches.Checked = RegistryController.Instance.InternalSearchExactMatchesINCOMING;
				chkDialingPopups.Checked = !UIController.Instance.PreventDialingPopups;
				if (UIController.Instance.IsServerOverride)
				{
					chkDialingPopups.Enabled = false;
				}
				else
				{
					chkDialingPopups.Enabled = true;
				}
				chkOutgoingOpenEntity.Checked = UIController.Instance.OutgoingCallOpenEntity;
				if (UIController.Instance.IsServerOverride)
				{
					chkOutgoingOpenEntity.Enabled = false;
				}
				else
				{
					chkOutgoingOpenEntity.Enabled = true;
				}
				chkOutgoingOpenActivity.Checked = UIController.Instance.OutgoingCallOpenActivity;
				if (UIController.Instance.IsServerOverride)
				{
					chkOutgoingOpenActivity.Enabled = false;
				}
				else
				{
					chkOutgoingOpenActivity.Enabled = true;
				}
				chkOutgoingOpenPhoneActivity.Checked = UIController.Instance.OpenPhoneActivityOnPersonalNumbersOnOutgoingCalls;
				if (UIController.Instance.IsServerOverride)
				{
					chkOutgoingOpenPhoneActivity.Enabled = false;
				}
				else
				{
					chkOutgoingOpenPhoneActivity.Enabled = true;
				}
				chkOutgoingGenerateActivity.Checked = UIController.Instance.OutgoingCallGenerateActivity;
				if (UIController.Instance.IsServerOverride)
				{
					chkOutgoingGenerateActivity.Enabled = false;
				}
				else
				{
					chkOutgoingGenerateActivity.Enabled = true;
				}
				chkOutgoingSuppressActivity.Checked = UIController.Instance.SuppressActivityOutgoing;
				if (UIController.Instance.IsServerOverride)
				{
					chkOutgoingSuppressActivity.Enabled = false;
				}
				else
				{
					chkOutgoingSuppressActivity.Enabled = true;
				}
				// As with the incoming balloon, this assignment can run
				// chkOutgoingShowBalloon_CheckedChanged. That can change chkOutgoingNumberLookup
				// before the following lines load it.
				chkOutgoingShowBalloon.Checked = RegistryController.Instance.InternalCall_ShowBalloon_OUT;
				if (RegistryController.Instance.IsServerOverride)
				{
					chkOutgoingShowBalloon.Enabled = false;
				}
				else
				{
					chkOutgoingShowBalloon.Enabled = true;
				}
				chkOutgoingNumberLookup.Checked = RegistryController.Instance.InternalCall_NumberLookup_OUT;
				if (RegistryController.Instance.IsServerOverride)
				{
					chkOutgoingNumberLookup.Enabled = false;
				}
				else
				{
					chkOutgoingNumberLookup.Enabled = true;
				}
				chkOutgoingOpenBrowser.Checked = RegistryController.Instance.InternalCall_OpenIE_OUT;
				if (RegistryController.Instance.IsServerOverride)
				{
					chkOutgoingOpenBrowser.Enabled = false;
				}
				else
				{
					chkOutgoingOpenBrowser.Enabled = true;
				}
				// This assignment runs the mirror handler, which copies the value onto
				// chkIncomingExactMatches, just as the incoming assignment earlier copied onto
				// this box. After Load both boxes therefore show the outgoing stored value. With
				// incoming true and outgoing false, both end unticked.
				chkOutgoingExactMatches.Checked = RegistryController.Instance.InternalSearchExactMatchesOUTGOING;
			}
			catch (Exception ex)
			{
				// Only the message is logged. Controls assigned before the failing line keep their
				// loaded values, and later ones keep their designer defaults or earlier values.
				ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg("ExceptionsClass " + ex.Message);
			}
			// Values were assigned above before OnSettingChanged is attached, so loading never
			// counts as an edit. Each handler is removed first so a repeated Load doesn't
			// subscribe twice and raise the event twice.
			try
			{
				// Removing a handler that is not attached does nothing, so these removals are
				// harmless on the first Load.
				optReactOnLift.CheckedChanged -= OnSettingChanged;
				optReactOnRing.CheckedChanged -= OnSettingChanged;
				chkOfferingPopups.CheckedChanged -= OnSettingChanged;
				chkIncomingOpenEntity.CheckedChanged -= OnSettingChanged;
				chkIncomingCreateNewEntity.CheckedChanged -= OnSettingChanged;
				cboUnknownCallerEntity.SelectedIndexChanged -= OnSettingChanged;
				chkIncomingOpenActivity.CheckedChanged -= OnSettingChanged;
				chkIncomingOpenActivityUnrecognized.CheckedChanged -= OnSettingChanged;
				chkIncomingOpenPhoneActivity.CheckedChanged -= OnSettingChanged;
				chkIncomingShowBalloon.CheckedChanged -= OnSettingChanged;
				chkIncomingNumberLookup.CheckedChanged -= OnSettingChanged;
				chkIncomingOpenBrowser.CheckedChanged -= OnSettingChanged;
				chkDialingPopups.CheckedChanged -= OnSettingChanged;
				chkOutgoingOpenEntity.CheckedChanged -= OnSettingChanged;
				chkOutgoingOpenActivity.CheckedChanged -= OnSettingChanged;
				chkOutgoingOpenPhoneActivity.CheckedChanged -= OnSettingChanged;
				chkOutgoingShowBalloon.CheckedChanged -= OnSettingChanged;
				chkOutgoingNumberLookup.CheckedChanged -= OnSettingChanged;
				chkOutgoingOpenBrowser.CheckedChanged -= OnSettingChanged;
				chkOutgoingExactMatches.CheckedChanged -= OnSettingChanged;
				chkIncomingExactMatches.CheckedChanged -= OnSettingChanged;
				// Unlike the other controls, both exact-match boxes are reattached regardless of
				// their Enabled state.
				chkOutgoingExactMatches.CheckedChanged += OnSettingChanged;
				chkIncomingExactMatches.CheckedChanged += OnSettingChanged;
				chkIncomingGenerateActivity.CheckedChanged -= OnSettingChanged;
				chkOutgoingGenerateActivity.CheckedChanged -= OnSettingChanged;
				chkIncomingSuppressActivity.CheckedChanged -= OnSettingChanged;
				chkOutgoingSuppressActivity.CheckedChanged -= OnSettingChanged;
				// Subscribing depends on Enabled as it stands right now, after the server-override
				// checks above. A control disabled here stays unwatched until the page loads
				// again.
				if (optReactOnLift.Enabled)
				{
					// Both radios share one condition because Load sets their Enabled together.
					// Choosing one radio unchecks the other, so both raise CheckedChanged.
					optReactOnLift.CheckedChanged += OnSettingChanged;
					optReactOnRing.CheckedChanged += OnSettingChanged;
				}
				if (chkOfferingPopups.Enabled)
				{
					chkOfferingPopups.CheckedChanged += OnSettingChanged;
				}
				if (chkIncomingOpenEntity.Enabled)
				{
					chkIncomingOpenEntity.CheckedChanged += OnSettingChanged;
				}
				if (chkIncomingCreateNewEntity.Enabled)
				{
					chkIncomingCreateNewEntity.CheckedChanged += OnSettingChanged;
				}
				if (cboUnknownCallerEntity.Enabled)
				{
					// The combo is watched through SelectedIndexChanged rather than
					// CheckedChanged, since it has no checked state.
					cboUnknownCallerEntity.SelectedIndexChanged += OnSettingChanged;
				}
				if (chkIncomingOpenActivity.Enabled)
				{
					chkIncomingOpenActivity.CheckedChanged += OnSettingChanged;
				}
				if (chkIncomingOpenActivityUnrecognized.Enabled)
				{
					chkIncomingOpenActivityUnrecognized.CheckedChanged += OnSettingChanged;
				}
				if (chkIncomingOpenPhoneActivity.Enabled)
				{
					chkIncomingOpenPhoneActivity.CheckedChanged += OnSettingChanged;
				}
				if (chkIncomingShowBalloon.Enabled)
				{
					chkIncomingShowBalloon.CheckedChanged += OnSettingChanged;
				}
				if (chkIncomingNumberLookup.Enabled)
				{
					chkIncomingNumberLookup.CheckedChanged += OnSettingChanged;
				}
				if (chkIncomingOpenBrowser.Enabled)
				{
					chkIncomingOpenBrowser.CheckedChanged += OnSettingChanged;
				}
				if (chkDialingPopups.Enabled)
				{
					chkDialingPopups.CheckedChanged += OnSettingChanged;
				}
				if (chkOutgoingOpenEntity.Enabled)
				{
					chkOutgoingOpenEntity.CheckedChanged += OnSettingChanged;
				}
				if (chkOutgoingOpenActivity.Enabled)
				{
					chkOutgoingOpenActivity.CheckedChanged += OnSettingChanged;
				}
				if (chkOutgoingOpenPhoneActivity.Enabled)
				{
					chkOutgoingOpenPhoneActivity.CheckedChanged += OnSettingChanged;
				}
				if (chkOutgoingShowBalloon.Enabled)
				{
					chkOutgoingShowBalloon.CheckedChanged += OnSettingChanged;
				}
				if (chkOutgoingNumberLookup.Enabled)
				{
					chkOutgoingNumberLookup.CheckedChanged += OnSettingChanged;
				}
				if (chkOutgoingOpenBrowser.Enabled)
				{
					chkOutgoingOpenBrowser.CheckedChanged += OnSettingChanged;
				}
				if (chkIncomingGenerateActivity.Enabled)
				{
					chkIncomingGenerateActivity.CheckedChanged += OnSettingChanged;
				}
				if (chkOutgoingGenerateActivity.Enabled)
				{
					chkOutgoingGenerateActivity.CheckedChanged += OnSettingChanged;
				}
				if (chkIncomingSuppressActivity.Enabled)
				{
					chkIncomingSuppressActivity.CheckedChanged += OnSettingChanged;
				}
				if (chkOutgoingSuppressActivity.Enabled)
				{
					chkOutgoingSuppressActivity.CheckedChanged += OnSettingChanged;
				}
			}
			catch
			{
			}
		}

		private void OnIgnoredEvent(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// The two radio handlers update each other. The loop stops because assigning an unchanged
		/// Checked value raises no CheckedChanged event.
		/// </summary>
		private void optReactOnRing_CheckedChanged(object sender, EventArgs e)
		{
			optReactOnLift.Checked = !optReactOnRing.Checked;
		}

		private void optReactOnLift_CheckedChanged(object sender, EventArgs e)
		{
			optReactOnRing.Checked = !optReactOnLift.Checked;
		}

		/// <summary>
		/// Sub-options are usable only while the parent is both checked and enabled. A parent
		/// locked by the server therefore keeps its dependents disabled too.
		/// </summary>
		private void chkIncomingOpenActivity_CheckedChanged(object sender, EventArgs e)
		{
			if (chkIncomingOpenActivity.Checked && chkIncomingOpenActivity.Enabled)
			{
				chkIncomingGenerateActivity.Enabled = true;
				chkIncomingOpenActivityUnrecognized.Enabled = true;
				chkIncomingOpenPhoneActivity.Enabled = true;
			}
			else
			{
				chkIncomingGenerateActivity.Enabled = false;
				chkIncomingOpenActivityUnrecognized.Enabled = false;
				chkIncomingOpenPhoneActivity.Enabled = false;
			}
			// Opening the browser also depends on this box, so browser availability is recomputed
			// here.
			UpdateIncomingOpenBrowserEnabled();
		}

		private void chkOutgoingOpenActivity_CheckedChanged(object sender, EventArgs e)
		{
			if (chkOutgoingOpenActivity.Checked && chkOutgoingOpenActivity.Enabled)
			{
				chkOutgoingGenerateActivity.Enabled = true;
				chkOutgoingOpenPhoneActivity.Enabled = true;
			}
			else
			{
				chkOutgoingGenerateActivity.Enabled = false;
				chkOutgoingOpenPhoneActivity.Enabled = false;
			}
			UpdateOutgoingOpenBrowserEnabled();
		}

		/// <summary>
		/// Keeps the incoming and outgoing exact-match boxes identical. The inequality check stops
		/// the two handlers from calling each other endlessly.
		/// </summary>
		private void chkOutgoingExactMatches_CheckedChanged(object sender, EventArgs e)
		{
			// This handler is attached only to chkOutgoingExactMatches, so sender is that box and
			// the cast succeeds.
			CheckBox checkBox = (CheckBox)sender;
			if (chkIncomingExactMatches.Checked != checkBox.Checked)
			{
				// Setting the partner raises its handler, which finds the two values equal and
				// stops. One change therefore makes two handler calls in total.
				chkIncomingExactMatches.Checked = checkBox.Checked;
			}
		}

		private void chkIncomingExactMatches_CheckedChanged(object sender, EventArgs e)
		{
			CheckBox checkBox = (CheckBox)sender;
			if (chkOutgoingExactMatches.Checked != checkBox.Checked)
			{
				chkOutgoingExactMatches.Checked = checkBox.Checked;
			}
		}

		/// <summary>
		/// Turning the balloon off disables lookup and unchecks it, because lookup depends on the
		/// balloon.
		/// </summary>
		private void chkIncomingShowBalloon_CheckedChanged(object sender, EventArgs e)
		{
			// Ticking only re-enables lookup and leaves it unticked. After an untick the user must
			// tick lookup again to restore it.
			if (chkIncomingShowBalloon.Checked)
			{
				chkIncomingNumberLookup.Enabled = true;
			}
			else
			{
				chkIncomingNumberLookup.Enabled = false;
				chkIncomingNumberLookup.Checked = false;
			}
			// Called directly because unchecking a box that is already unchecked raises no event.
			// The browser state must still be recomputed.
			chkIncomingNumberLookup_CheckedChanged(sender, e);
		}

		private void chkIncomingNumberLookup_CheckedChanged(object sender, EventArgs e)
		{
			// sender and e are unused, so the balloon handler's direct call can pass its own
			// arguments along.
			UpdateIncomingOpenBrowserEnabled();
		}

		/// <summary>
		/// The browser option needs lookup plus either opening the record or opening the activity.
		/// For example, with lookup on, open entity off and open activity on, it is enabled. When
		/// it is disabled it is also unchecked, so an unavailable option is never saved as true.
		/// </summary>
		private void UpdateIncomingOpenBrowserEnabled()
		{
			// For example, with lookup ticked but both open options unticked, the browser box is
			// disabled and unticked. When it is later re-enabled, it stays unticked until the user
			// ticks it.
			if (chkIncomingNumberLookup.Checked && (chkIncomingOpenEntity.Checked || chkIncomingOpenActivity.Checked))
			{
				chkIncomingOpenBrowser.Enabled = true;
			}
			else
			{
				chkIncomingOpenBrowser.Enabled = false;
				chkIncomingOpenBrowser.Checked = false;
			}
		}

		private void chkIncomingOpenEntity_CheckedChanged(object sender, EventArgs e)
		{
			UpdateIncomingOpenBrowserEnabled();
		}

		/// <summary>
		/// Same rule as the incoming balloon: lookup is only available while the balloon is shown.
		/// </summary>
		private void chkOutgoingShowBalloon_CheckedChanged(object sender, EventArgs e)
		{
			// Same trace as the incoming handler: after an untick, re-ticking the balloon leaves
			// lookup enabled but still unticked.
			if (chkOutgoingShowBalloon.Checked)
			{
				chkOutgoingNumberLookup.Enabled = true;
			}
			else
			{
				chkOutgoingNumberLookup.Enabled = false;
				chkOutgoingNumberLookup.Checked = false;
			}
			// Called directly for the same reason as in the incoming handler, so the browser box
			// is recomputed even when lookup was already unticked.
			chkOutgoingNumberLookup_CheckedChanged(sender, e);
		}

		private void chkOutgoingNumberLookup_CheckedChanged(object sender, EventArgs e)
		{
			UpdateOutgoingOpenBrowserEnabled();
		}

		/// <summary>
		/// Outgoing counterpart of UpdateIncomingOpenBrowserEnabled, with the same rule and the
		/// same forced uncheck.
		/// </summary>
		private void UpdateOutgoingOpenBrowserEnabled()
		{
			// For example, with lookup unticked the browser box ends disabled and unticked,
			// whatever the two open options say.
			if (chkOutgoingNumberLookup.Checked && (chkOutgoingOpenEntity.Checked || chkOutgoingOpenActivity.Checked))
			{
				chkOutgoingOpenBrowser.Enabled = true;
			}
			else
			{
				chkOutgoingOpenBrowser.Enabled = false;
				chkOutgoingOpenBrowser.Checked = false;
			}
		}

		private void chkOutgoingOpenEntity_CheckedChanged(object sender, EventArgs e)
		{
			UpdateOutgoingOpenBrowserEnabled();
		}

		/// <summary>
		/// Suppress only applies to a generated activity, so it is enabled only while Generate
		/// activity is checked. Its checked value is kept as it is.
		/// </summary>
		private void chkIncomingGenerateActivity_CheckedChanged(object sender, EventArgs e)
		{
			if (chkIncomingGenerateActivity.Checked)
			{
				chkIncomingSuppressActivity.Enabled = true;
			}
			else
			{
				chkIncomingSuppressActivity.Enabled = false;
			}
		}

		private void chkOutgoingGenerateActivity_CheckedChanged(object sender, EventArgs e)
		{
			if (chkOutgoingGenerateActivity.Checked)
			{
				chkOutgoingSuppressActivity.Enabled = true;
			}
			else
			{
				chkOutgoingSuppressActivity.Enabled = false;
			}
		}

		/// <summary>
		/// Releases designer components, then lets the base control dispose its children.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// components is disposed only on the disposing path, not from a finalizer, because
			// other managed objects must not be touched during finalization.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer setup. It creates every control and sets layout, text and defaults: the lift
		/// radio and the incoming open entity and open activity boxes start ticked, along with
		/// outgoing open activity, while the generate, phone-activity and unrecognized boxes start
		/// disabled. It attaches the balloon and exact-match handlers and the Load event, then adds
		/// the controls to the page and its two lookup group boxes. Load replaces the Checked and
		/// Enabled defaults of the stored options, so those defaults only show before Load runs.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(ucGeneralGroup));
			chkOutgoingGenerateActivity = new CheckBox();
			chkIncomingGenerateActivity = new CheckBox();
			picIcon = new PictureBox();
			lblDescription = new Label();
			lblCallHeader = new Label();
			chkOfferingPopups = new CheckBox();
			chkDialingPopups = new CheckBox();
			lblReactOn = new Label();
			optReactOnRing = new RadioButton();
			optReactOnLift = new RadioButton();
			grpOutgoingLookup = new GroupBox();
			chkOutgoingExactMatches = new CheckBox();
			lblOutgoingNumberLookup = new Label();
			lblOutgoingOpenBrowser = new Label();
			chkOutgoingOpenBrowser = new CheckBox();
			lblOutgoingShowBalloon = new Label();
			chkOutgoingNumberLookup = new CheckBox();
			chkOutgoingShowBalloon = new CheckBox();
			chkOutgoingOpenPhoneActivity = new CheckBox();
			chkOutgoingOpenActivity = new CheckBox();
			chkOutgoingOpenEntity = new CheckBox();
			lblOutgoingCallHeader = new Label();
			grpIncomingLookup = new GroupBox();
			chkIncomingExactMatches = new CheckBox();
			lblIncomingNumberLookup = new Label();
			chkIncomingShowBalloon = new CheckBox();
			lblIncomingOpenBrowser = new Label();
			chkIncomingNumberLookup = new CheckBox();
			chkIncomingOpenBrowser = new CheckBox();
			lblIncomingShowBalloon = new Label();
			chkIncomingOpenPhoneActivity = new CheckBox();
			chkIncomingOpenActivityUnrecognized = new CheckBox();
			lblUnknownCalls = new Label();
			cboUnknownCallerEntity = new ComboBox();
			chkIncomingCreateNewEntity = new CheckBox();
			chkIncomingOpenActivity = new CheckBox();
			chkIncomingOpenEntity = new CheckBox();
			lblIncomingCallHeader = new Label();
			chkIncomingSuppressActivity = new CheckBox();
			chkOutgoingSuppressActivity = new CheckBox();
			((ISupportInitialize)picIcon).BeginInit();
			grpOutgoingLookup.SuspendLayout();
			grpIncomingLookup.SuspendLayout();
			SuspendLayout();
			chkOutgoingGenerateActivity.AutoSize = true;
			chkOutgoingGenerateActivity.Enabled = false;
			chkOutgoingGenerateActivity.Location = new System.Drawing.Point(181, 387);
			chkOutgoingGenerateActivity.Name = "CHKOGA";
			chkOutgoingGenerateActivity.Size = new System.Drawing.Size(121, 17);
			chkOutgoingGenerateActivity.TabIndex = 97;
			chkOutgoingGenerateActivity.Text = "Generate activity";
			chkOutgoingGenerateActivity.UseVisualStyleBackColor = true;
			chkOutgoingGenerateActivity.CheckedChanged -= chkOutgoingGenerateActivity_CheckedChanged;
			chkIncomingGenerateActivity.AutoSize = true;
			chkIncomingGenerateActivity.Enabled = false;
			chkIncomingGenerateActivity.Location = new System.Drawing.Point(334, 181);
			chkIncomingGenerateActivity.Name = "CHKICGA";
			chkIncomingGenerateActivity.Size = new System.Drawing.Size(121, 17);
			chkIncomingGenerateActivity.TabIndex = 96;
			chkIncomingGenerateActivity.Text = "Generate activity";
			chkIncomingGenerateActivity.UseVisualStyleBackColor = true;
			chkIncomingGenerateActivity.CheckedChanged -= chkIncomingGenerateActivity_CheckedChanged;
			picIcon.Image = (Image)componentResourceManager.GetObject("pictureBox1.Image");
			picIcon.Location = new System.Drawing.Point(13, 0);
			picIcon.Name = "pictureBox1";
			picIcon.Size = new System.Drawing.Size(32, 32);
			picIcon.SizeMode = PictureBoxSizeMode.Zoom;
			picIcon.TabIndex = 93;
			picIcon.TabStop = false;
			lblDescription.Font = new System.Drawing.Font("Segoe UI", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			lblDescription.Location = new System.Drawing.Point(51, 0);
			lblDescription.Name = "Label23";
			lblDescription.Size = new System.Drawing.Size(520, 28);
			lblDescription.TabIndex = 56;
			lblDescription.Text = "Formats recorded entries for easier recognition.";
			lblDescription.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			lblCallHeader.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			lblCallHeader.BackColor = System.Drawing.Color.Gainsboro;
			lblCallHeader.Font = new System.Drawing.Font("Segoe UI", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
			lblCallHeader.Location = new System.Drawing.Point(3, 45);
			lblCallHeader.Name = "Label1";
			lblCallHeader.Size = new System.Drawing.Size(579, 17);
			lblCallHeader.TabIndex = 55;
			lblCallHeader.Text = "If you receive or make a call:";
			chkOfferingPopups.AutoSize = true;
			chkOfferingPopups.Location = new System.Drawing.Point(13, 112);
			chkOfferingPopups.Name = "CHKOFF";
			chkOfferingPopups.Size = new System.Drawing.Size(124, 17);
			chkOfferingPopups.TabIndex = 54;
			chkOfferingPopups.Text = "Display balloon popup";
			chkDialingPopups.AutoSize = true;
			chkDialingPopups.Location = new System.Drawing.Point(13, 318);
			chkDialingPopups.Name = "CHKODW";
			chkDialingPopups.Size = new System.Drawing.Size(124, 17);
			chkDialingPopups.TabIndex = 53;
			chkDialingPopups.Text = "Display balloon popup";
			chkDialingPopups.UseVisualStyleBackColor = true;
			lblReactOn.Location = new System.Drawing.Point(0, 68);
			lblReactOn.Name = "Label21";
			lblReactOn.RightToLeft = RightToLeft.Yes;
			lblReactOn.Size = new System.Drawing.Size(184, 16);
			lblReactOn.TabIndex = 44;
			lblReactOn.Text = "Delete a completed call from Outlook's";
			optReactOnRing.Location = new System.Drawing.Point(347, 65);
			optReactOnRing.Name = "OptFromAccountAsSender";
			optReactOnRing.Size = new System.Drawing.Size(205, 18);
			optReactOnRing.TabIndex = 43;
			optReactOnRing.Text = "from Account as sender";
			optReactOnLift.Checked = true;
			optReactOnLift.Location = new System.Drawing.Point(200, 65);
			optReactOnLift.Name = "OptAddAttachmentCheck";
			optReactOnLift.Size = new System.Drawing.Size(141, 18);
			optReactOnLift.TabIndex = 42;
			optReactOnLift.TabStop = true;
			optReactOnLift.Text = "Add attachment when call is finished.";
			grpOutgoingLookup.BackColor = System.Drawing.Color.Transparent;
			grpOutgoingLookup.Controls.Add(chkOutgoingExactMatches);
			grpOutgoingLookup.Controls.Add(lblOutgoingNumberLookup);
			grpOutgoingLookup.Controls.Add(lblOutgoingOpenBrowser);
			grpOutgoingLookup.Controls.Add(chkOutgoingOpenBrowser);
			grpOutgoingLookup.Controls.Add(lblOutgoingShowBalloon);
			grpOutgoingLookup.Controls.Add(chkOutgoingNumberLookup);
			grpOutgoingLookup.Controls.Add(chkOutgoingShowBalloon);
			grpOutgoingLookup.Location = new System.Drawing.Point(17, 414);
			grpOutgoingLookup.Name = "GroupBox4";
			grpOutgoingLookup.Size = new System.Drawing.Size(535, 74);
			grpOutgoingLookup.TabIndex = 39;
			grpOutgoingLookup.TabStop = false;
			grpOutgoingLookup.Text = "Lookup";
			chkOutgoingExactMatches.AutoSize = true;
			chkOutgoingExactMatches.Location = new System.Drawing.Point(243, 35);
			chkOutgoingExactMatches.Name = "CHKOLS";
			chkOutgoingExactMatches.Size = new System.Drawing.Size(119, 17);
			chkOutgoingExactMatches.TabIndex = 17;
			chkOutgoingExactMatches.Text = "Only exact matches";
			chkOutgoingExactMatches.UseVisualStyleBackColor = true;
			chkOutgoingExactMatches.CheckedChanged += chkOutgoingExactMatches_CheckedChanged;
			lblOutgoingNumberLookup.AutoSize = true;
			lblOutgoingNumberLookup.Location = new System.Drawing.Point(37, 37);
			lblOutgoingNumberLookup.Name = "Label8";
			lblOutgoingNumberLookup.Size = new System.Drawing.Size(119, 13);
			lblOutgoingNumberLookup.TabIndex = 8;
			lblOutgoingNumberLookup.Text = "Look up unknown callers";
			lblOutgoingOpenBrowser.AutoSize = true;
			lblOutgoingOpenBrowser.Location = new System.Drawing.Point(37, 55);
			lblOutgoingOpenBrowser.Name = "Label3";
			lblOutgoingOpenBrowser.Size = new System.Drawing.Size(140, 13);
			lblOutgoingOpenBrowser.TabIndex = 9;
			lblOutgoingOpenBrowser.Text = "Open in Internet Explorer";
			chkOutgoingOpenBrowser.AutoSize = true;
			chkOutgoingOpenBrowser.Location = new System.Drawing.Point(20, 55);
			chkOutgoingOpenBrowser.Name = "CHKOIE";
			chkOutgoingOpenBrowser.Size = new System.Drawing.Size(15, 14);
			chkOutgoingOpenBrowser.TabIndex = 6;
			chkOutgoingOpenBrowser.UseVisualStyleBackColor = true;
			lblOutgoingShowBalloon.AutoSize = true;
			lblOutgoingShowBalloon.Location = new System.Drawing.Point(37, 19);
			lblOutgoingShowBalloon.Name = "Label2";
			lblOutgoingShowBalloon.Size = new System.Drawing.Size(105, 13);
			lblOutgoingShowBalloon.TabIndex = 7;
			lblOutgoingShowBalloon.Text = "Display balloon popup";
			chkOutgoingNumberLookup.AutoSize = true;
			chkOutgoingNumberLookup.Location = new System.Drawing.Point(20, 37);
			chkOutgoingNumberLookup.Name = "CHKOLU";
			chkOutgoingNumberLookup.Size = new System.Drawing.Size(15, 14);
			chkOutgoingNumberLookup.TabIndex = 5;
			chkOutgoingNumberLookup.UseVisualStyleBackColor = true;
			chkOutgoingNumberLookup.CheckedChanged -= chkOutgoingNumberLookup_CheckedChanged;
			chkOutgoingShowBalloon.AutoSize = true;
			chkOutgoingShowBalloon.Location = new System.Drawing.Point(20, 19);
			chkOutgoingShowBalloon.Name = "CHKOBU";
			chkOutgoingShowBalloon.Size = new System.Drawing.Size(15, 14);
			chkOutgoingShowBalloon.TabIndex = 2;
			chkOutgoingShowBalloon.UseVisualStyleBackColor = true;
			chkOutgoingShowBalloon.CheckedChanged += chkOutgoingShowBalloon_CheckedChanged;
			chkOutgoingOpenPhoneActivity.AutoSize = true;
			chkOutgoingOpenPhoneActivity.Enabled = false;
			chkOutgoingOpenPhoneActivity.Location = new System.Drawing.Point(37, 387);
			chkOutgoingOpenPhoneActivity.Name = "CHKODA";
			chkOutgoingOpenPhoneActivity.Size = new System.Drawing.Size(127, 17);
			chkOutgoingOpenPhoneActivity.TabIndex = 38;
			chkOutgoingOpenPhoneActivity.Text = "Open Phone Activity";
			chkOutgoingOpenPhoneActivity.UseVisualStyleBackColor = true;
			chkOutgoingOpenActivity.AutoSize = true;
			chkOutgoingOpenActivity.Checked = true;
			chkOutgoingOpenActivity.CheckState = CheckState.Checked;
			chkOutgoingOpenActivity.Location = new System.Drawing.Point(13, 364);
			chkOutgoingOpenActivity.Name = "CHKODA";
			chkOutgoingOpenActivity.Size = new System.Drawing.Size(140, 17);
			chkOutgoingOpenActivity.TabIndex = 37;
			chkOutgoingOpenActivity.Text = "When the call is finished";
			chkOutgoingOpenActivity.CheckedChanged -= chkOutgoingOpenActivity_CheckedChanged;
			chkOutgoingOpenEntity.AutoSize = true;
			chkOutgoingOpenEntity.Location = new System.Drawing.Point(13, 341);
			chkOutgoingOpenEntity.Name = "CHKODT";
			chkOutgoingOpenEntity.Size = new System.Drawing.Size(80, 17);
			chkOutgoingOpenEntity.TabIndex = 34;
			chkOutgoingOpenEntity.Text = "When ringing";
			chkOutgoingOpenEntity.CheckedChanged -= chkOutgoingOpenEntity_CheckedChanged;
			lblOutgoingCallHeader.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			lblOutgoingCallHeader.BackColor = System.Drawing.Color.Gainsboro;
			lblOutgoingCallHeader.Font = new System.Drawing.Font("Segoe UI", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
			lblOutgoingCallHeader.Location = new System.Drawing.Point(3, 293);
			lblOutgoingCallHeader.Name = "Label22";
			lblOutgoingCallHeader.Size = new System.Drawing.Size(579, 17);
			lblOutgoingCallHeader.TabIndex = 33;
			lblOutgoingCallHeader.Text = "If you make a new call:";
			grpIncomingLookup.BackColor = System.Drawing.Color.Transparent;
			grpIncomingLookup.Controls.Add(chkIncomingExactMatches);
			grpIncomingLookup.Controls.Add(lblIncomingNumberLookup);
			grpIncomingLookup.Controls.Add(chkIncomingShowBalloon);
			grpIncomingLookup.Controls.Add(lblIncomingOpenBrowser);
			grpIncomingLookup.Controls.Add(chkIncomingNumberLookup);
			grpIncomingLookup.Controls.Add(chkIncomingOpenBrowser);
			grpIncomingLookup.Controls.Add(lblIncomingShowBalloon);
			grpIncomingLookup.Location = new System.Drawing.Point(17, 207);
			grpIncomingLookup.Name = "GroupBox1";
			grpIncomingLookup.Size = new System.Drawing.Size(535, 74);
			grpIncomingLookup.TabIndex = 28;
			grpIncomingLookup.TabStop = false;
			grpIncomingLookup.Text = "Lookup";
			chkIncomingExactMatches.AutoSize = true;
			chkIncomingExactMatches.Location = new System.Drawing.Point(243, 37);
			chkIncomingExactMatches.Name = "CHKICS";
			chkIncomingExactMatches.Size = new System.Drawing.Size(119, 17);
			chkIncomingExactMatches.TabIndex = 18;
			chkIncomingExactMatches.Text = "Only exact matches";
			chkIncomingExactMatches.UseVisualStyleBackColor = true;
			chkIncomingExactMatches.CheckedChanged += chkIncomingExactMatches_CheckedChanged;
			lblIncomingNumberLookup.AutoSize = true;
			lblIncomingNumberLookup.Location = new System.Drawing.Point(37, 37);
			lblIncomingNumberLookup.Name = "Label6";
			lblIncomingNumberLookup.Size = new System.Drawing.Size(119, 13);
			lblIncomingNumberLookup.TabIndex = 8;
			lblIncomingNumberLookup.Text = "Look up unknown callers";
			chkIncomingShowBalloon.AutoSize = true;
			chkIncomingShowBalloon.Location = new System.Drawing.Point(19, 18);
			chkIncomingShowBalloon.Name = "CHKICU";
			chkIncomingShowBalloon.Size = new System.Drawing.Size(15, 14);
			chkIncomingShowBalloon.TabIndex = 1;
			chkIncomingShowBalloon.UseVisualStyleBackColor = true;
			chkIncomingShowBalloon.CheckedChanged += chkIncomingShowBalloon_CheckedChanged;
			lblIncomingOpenBrowser.AutoSize = true;
			lblIncomingOpenBrowser.Location = new System.Drawing.Point(37, 56);
			lblIncomingOpenBrowser.Name = "Label7";
			lblIncomingOpenBrowser.Size = new System.Drawing.Size(140, 13);
			lblIncomingOpenBrowser.TabIndex = 9;
			lblIncomingOpenBrowser.Text = "Open in Internet Explorer";
			chkIncomingNumberLookup.AutoSize = true;
			chkIncomingNumberLookup.Location = new System.Drawing.Point(19, 37);
			chkIncomingNumberLookup.Name = "CHKILU";
			chkIncomingNumberLookup.Size = new System.Drawing.Size(15, 14);
			chkIncomingNumberLookup.TabIndex = 3;
			chkIncomingNumberLookup.UseVisualStyleBackColor = true;
			chkIncomingNumberLookup.CheckedChanged -= chkIncomingNumberLookup_CheckedChanged;
			chkIncomingOpenBrowser.AutoSize = true;
			chkIncomingOpenBrowser.Location = new System.Drawing.Point(19, 55);
			chkIncomingOpenBrowser.Name = "CHKIOIE";
			chkIncomingOpenBrowser.Size = new System.Drawing.Size(15, 14);
			chkIncomingOpenBrowser.TabIndex = 4;
			chkIncomingOpenBrowser.UseVisualStyleBackColor = true;
			lblIncomingShowBalloon.AutoSize = true;
			lblIncomingShowBalloon.Location = new System.Drawing.Point(37, 18);
			lblIncomingShowBalloon.Name = "Label5";
			lblIncomingShowBalloon.Size = new System.Drawing.Size(105, 13);
			lblIncomingShowBalloon.TabIndex = 7;
			lblIncomingShowBalloon.Text = "Display balloon popup";
			chkIncomingOpenPhoneActivity.AutoSize = true;
			chkIncomingOpenPhoneActivity.Enabled = false;
			chkIncomingOpenPhoneActivity.Location = new System.Drawing.Point(181, 181);
			chkIncomingOpenPhoneActivity.Name = "CHKICA";
			chkIncomingOpenPhoneActivity.Size = new System.Drawing.Size(127, 17);
			chkIncomingOpenPhoneActivity.TabIndex = 27;
			chkIncomingOpenPhoneActivity.Text = "Open Phone Activity";
			chkIncomingOpenPhoneActivity.UseVisualStyleBackColor = true;
			chkIncomingOpenActivityUnrecognized.AutoSize = true;
			chkIncomingOpenActivityUnrecognized.Enabled = false;
			chkIncomingOpenActivityUnrecognized.Location = new System.Drawing.Point(36, 181);
			chkIncomingOpenActivityUnrecognized.Name = "CHKUCMA";
			chkIncomingOpenActivityUnrecognized.Size = new System.Drawing.Size(108, 17);
			chkIncomingOpenActivityUnrecognized.TabIndex = 26;
			chkIncomingOpenActivityUnrecognized.Text = "for unknown calls";
			lblUnknownCalls.AutoSize = true;
			lblUnknownCalls.Location = new System.Drawing.Point(361, 136);
			lblUnknownCalls.Name = "Label20";
			lblUnknownCalls.Size = new System.Drawing.Size(100, 13);
			lblUnknownCalls.TabIndex = 25;
			lblUnknownCalls.Text = "for unknown calls";
			lblUnknownCalls.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			cboUnknownCallerEntity.Location = new System.Drawing.Point(260, 133);
			cboUnknownCallerEntity.Name = "CboTyp";
			cboUnknownCallerEntity.Size = new System.Drawing.Size(95, 21);
			cboUnknownCallerEntity.TabIndex = 24;
			cboUnknownCallerEntity.Text = "(Unknown)";
			chkIncomingCreateNewEntity.AutoSize = true;
			chkIncomingCreateNewEntity.Location = new System.Drawing.Point(181, 135);
			chkIncomingCreateNewEntity.Name = "CHKICO";
			chkIncomingCreateNewEntity.Size = new System.Drawing.Size(75, 17);
			chkIncomingCreateNewEntity.TabIndex = 23;
			chkIncomingCreateNewEntity.Text = "Create a";
			chkIncomingOpenActivity.AutoSize = true;
			chkIncomingOpenActivity.Checked = true;
			chkIncomingOpenActivity.CheckState = CheckState.Checked;
			chkIncomingOpenActivity.Location = new System.Drawing.Point(13, 158);
			chkIncomingOpenActivity.Name = "CHKICA";
			chkIncomingOpenActivity.Size = new System.Drawing.Size(140, 17);
			chkIncomingOpenActivity.TabIndex = 22;
			chkIncomingOpenActivity.Text = "When the call is finished";
			chkIncomingOpenActivity.CheckedChanged -= chkIncomingOpenActivity_CheckedChanged;
			chkIncomingOpenEntity.AutoSize = true;
			chkIncomingOpenEntity.Checked = true;
			chkIncomingOpenEntity.CheckState = CheckState.Checked;
			chkIncomingOpenEntity.Location = new System.Drawing.Point(13, 135);
			chkIncomingOpenEntity.Name = "CHKICO";
			chkIncomingOpenEntity.Size = new System.Drawing.Size(80, 17);
			chkIncomingOpenEntity.TabIndex = 19;
			chkIncomingOpenEntity.Text = "When ringing";
			chkIncomingOpenEntity.CheckedChanged -= chkIncomingOpenEntity_CheckedChanged;
			lblIncomingCallHeader.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			lblIncomingCallHeader.BackColor = System.Drawing.Color.Gainsboro;
			lblIncomingCallHeader.Font = new System.Drawing.Font("Segoe UI", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
			lblIncomingCallHeader.Location = new System.Drawing.Point(3, 89);
			lblIncomingCallHeader.Name = "Label4";
			lblIncomingCallHeader.Size = new System.Drawing.Size(579, 17);
			lblIncomingCallHeader.TabIndex = 18;
			lblIncomingCallHeader.Text = "If you receive a new call:";
			chkIncomingSuppressActivity.AutoSize = true;
			chkIncomingSuppressActivity.Location = new System.Drawing.Point(461, 181);
			chkIncomingSuppressActivity.Name = "CHKSIA";
			chkIncomingSuppressActivity.Size = new System.Drawing.Size(70, 17);
			chkIncomingSuppressActivity.TabIndex = 98;
			chkIncomingSuppressActivity.Text = "Suppress";
			chkIncomingSuppressActivity.UseVisualStyleBackColor = true;
			chkOutgoingSuppressActivity.AutoSize = true;
			chkOutgoingSuppressActivity.Location = new System.Drawing.Point(334, 387);
			chkOutgoingSuppressActivity.Name = "CHKSOA";
			chkOutgoingSuppressActivity.Size = new System.Drawing.Size(70, 17);
			chkOutgoingSuppressActivity.TabIndex = 99;
			chkOutgoingSuppressActivity.Text = "Suppress";
			chkOutgoingSuppressActivity.UseVisualStyleBackColor = true;
			AutoScaleDimensions = new SizeF(6f, 13f);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			AutoScroll = true;
			Controls.Add(chkOutgoingSuppressActivity);
			Controls.Add(chkIncomingSuppressActivity);
			Controls.Add(chkOutgoingGenerateActivity);
			Controls.Add(chkIncomingGenerateActivity);
			Controls.Add(picIcon);
			Controls.Add(lblDescription);
			Controls.Add(lblCallHeader);
			Controls.Add(chkOfferingPopups);
			Controls.Add(chkDialingPopups);
			Controls.Add(lblReactOn);
			Controls.Add(optReactOnRing);
			Controls.Add(optReactOnLift);
			Controls.Add(grpOutgoingLookup);
			Controls.Add(chkOutgoingOpenPhoneActivity);
			Controls.Add(chkOutgoingOpenActivity);
			Controls.Add(chkOutgoingOpenEntity);
			Controls.Add(lblOutgoingCallHeader);
			Controls.Add(grpIncomingLookup);
			Controls.Add(chkIncomingOpenPhoneActivity);
			Controls.Add(chkIncomingOpenActivityUnrecognized);
			Controls.Add(lblUnknownCalls);
			Controls.Add(cboUnknownCallerEntity);
			Controls.Add(chkIncomingCreateNewEntity);
			Controls.Add(chkIncomingOpenActivity);
			Controls.Add(chkIncomingOpenEntity);
			Controls.Add(lblIncomingCallHeader);
			Name = "Panel130";
			Load += ucGeneralGroup_Load;
			((ISupportInitialize)picIcon).EndInit();
			grpOutgoingLookup.ResumeLayout(false);
			grpOutgoingLookup.PerformLayout();
			grpIncomingLookup.ResumeLayout(false);
			grpIncomingLookup.PerformLayout();
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
