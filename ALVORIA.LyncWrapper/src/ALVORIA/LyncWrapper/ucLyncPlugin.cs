/*
 * Shows two check boxes seeded from the plug-in's Disabled and IsDefaultInterface values, and a
 * status label. Each box change marks the page changed and raises OnConfigurationChanged, and the
 * two handlers keep a default plug-in enabled. Nothing reaches the plug-in until Save, which
 * writes both flags and raises PluginUpdated.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ALVORIA.PluginInterfaces.Interfaces;

namespace ALVORIA.LyncWrapper
{
	/// <summary>
	/// Settings page of a Lync line plug-in (this one and the Lync 2013 plug-in, which links this
	/// file): whether the plug-in is enabled and whether it is the default; Save writes both back to
	/// the plug-in.
	/// </summary>
	internal class ucLyncPlugin : UserControl, IPluginConfiguration
	{
		private readonly ILinePlugin plugin;
		private readonly CheckBox chkEnabled = new CheckBox { Text = "Enabled", AutoSize = true, Location = new Point(20, 20) };
		private readonly CheckBox chkDefault = new CheckBox { Text = "Default", AutoSize = true, Location = new Point(20, 50) };
		private bool changed;
		private bool enabledChanged;

		public event PluginUpdateEvent PluginUpdated;
		public event PluginDefaultEvent PluginDefault;
		public event PluginChangedEvent OnConfigurationChanged;
		public event LocalizedStringRequest OnTranslationRequest;

		public ucLyncPlugin(ILinePlugin plugin)
		{
			this.plugin = plugin;
			chkEnabled.Checked = !plugin.Disabled;
			chkDefault.Checked = plugin.IsDefaultInterface;
			// The handlers are attached after the boxes are seeded, so the initial values leave
			// Changed and PluginEnabledChanged false.
			chkEnabled.CheckedChanged += chkEnabled_CheckedChanged;
			chkDefault.CheckedChanged += chkDefault_CheckedChanged;
			Controls.Add(chkEnabled);
			Controls.Add(chkDefault);
			Controls.Add(new Label { Text = "status: " + plugin.CurrentState, AutoSize = true, Location = new Point(20, 80) });
		}

		public bool Changed => changed;
		public bool PluginEnabledChanged => enabledChanged;
		public string PluginName => plugin.PluginName;
		public CheckBox DefaultPluginCheckbox => chkDefault;
		public CheckBox PluginEnabledCheckbox => chkEnabled;

		public bool DefaultPlugin
		{
			get { return chkDefault.Checked; }
			set { chkDefault.Checked = value; }
		}

		public bool PluginEnabled
		{
			get { return chkEnabled.Checked; }
			set { chkEnabled.Checked = value; }
		}

		public void Save()
		{
			// Save leaves Changed and PluginEnabledChanged as they are; once set, they stay true
			// for the life of the page.
			plugin.Disabled = !chkEnabled.Checked;
			plugin.IsDefaultInterface = chkDefault.Checked;
			PluginUpdated?.Invoke(plugin);
		}

		public new bool Validate()
		{
			return true;
		}

		private void chkEnabled_CheckedChanged(object sender, EventArgs e)
		{
			changed = true;
			enabledChanged = true;
			// A plug-in that is off cannot be the default.
			if (!chkEnabled.Checked)
			{
				// When Default was on, clearing it here runs chkDefault_CheckedChanged, so one
				// click raises OnConfigurationChanged twice.
				chkDefault.Checked = false;
			}
			OnConfigurationChanged?.Invoke();
		}

		private void chkDefault_CheckedChanged(object sender, EventArgs e)
		{
			changed = true;
			if (chkDefault.Checked)
			{
				// Turning Enabled on runs chkEnabled_CheckedChanged too, which sets
				// PluginEnabledChanged; it does not loop back, since that handler only clears
				// Default.
				chkEnabled.Checked = true;
				PluginDefault?.Invoke(plugin);
			}
			OnConfigurationChanged?.Invoke();
		}
	}
}
