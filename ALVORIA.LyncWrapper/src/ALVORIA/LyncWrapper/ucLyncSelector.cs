/*
 * Shows a settings panel with two check boxes for one connector plugin: whether it is enabled and
 * whether it is the default. The panel also holds the plugin's assembly location and type name,
 * which it is given when constructed. Callers read and set the box states through the setup and
 * configuration interface members, and GetConfigString packs the location, the type name and both
 * boxes into one string. Two CheckedChanged handlers keep the boxes consistent, so the plugin can
 * only be the default while it is enabled.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;										// Trace functionality

using ALVORIA.PluginInterfaces.Interfaces;

namespace ALVORIA.LyncWrapper
{
	public class ucLyncSelector : System.Windows.Forms.UserControl, ISetupPlugin, IPluginConfiguration
	{
			#region INITIALISE

		#region General
		/// <summary>
		/// Backing delegate for the public OnTranslationRequest event, whose accessors add and
		/// remove handlers here.
		/// </summary>
		private LocalizedStringRequest TranslateString;
		private string RegRoot;
		/// <summary>
		/// Backs PluginEnabledChanged. Nothing in this class sets it, so it changes only when a
		/// caller assigns that property.
		/// </summary>
		private bool PluginStatusSetup = false;                             // Whether anything has changed following initialisation

		// Events published by this Plugin
		public event PluginUpdateEvent PluginUpdated;
		public event PluginDefaultEvent PluginDefault;
		public event PluginChangedEvent OnConfigurationChanged;
		#endregion

		#region Variables
		// Connector plugin to load
		private string assemblyLocation = string.Empty;
		/// <summary>
		/// Both values come from the constructor and become the first two fields of
		/// GetConfigString.
		/// </summary>
		private string typeName = string.Empty;
		#endregion

		#region Controls
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.CheckBox lyncConnectorEnabled;
		private System.Windows.Forms.CheckBox lyncConnectorIsDefault;
		#endregion

		#region LOGGING
		public static event LogEventHandler OnLogMessage;
		#endregion
		#endregion

		#region UserControl Overrides

		#region Initialiser
		/// <summary>
		/// InitializeComponent must run first because it creates the check boxes that every other
		/// member reads. The panel starts with Enabled ticked and Default clear.
		/// </summary>
		public ucLyncSelector(string inDllLocation, string inTypeName)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			this.assemblyLocation = inDllLocation;
			this.typeName = inTypeName;
		}
		#endregion

		#region Event to translate this user control
		public event LocalizedStringRequest OnTranslationRequest
		{
			add     // Add local handler, and tell parent to add
			{
				TranslateString += value;
			}
			remove
			{
				TranslateString -= value;
			}
		}
		#endregion

		#region Indicates confirmation to store settings
		public void StoreSelection(string regRoot)
		{
		}
		#endregion

		#region Return user changed choices
		public string GetConfigString()
		{
			// Four fields joined by "|": location, type name, the negation of the enabled box,
			// then the default box. With both boxes ticked the third field reads "False" and the
			// fourth "True"; a reader splitting on the separator must expect the inverted third
			// field.
			return assemblyLocation + "|" + typeName + "|" + (!this.lyncConnectorEnabled.Checked).ToString() + "|" + this.lyncConnectorIsDefault.Checked.ToString();
		}

		public bool IsEnabled
		{
			get
			{
				return lyncConnectorEnabled.Checked;
			}
		}

		public bool IsDefault
		{
			get
			{
				return lyncConnectorIsDefault.Checked;
			}
		}

		public bool IsValid
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Clearing Default first fires its handler, which does nothing when the box is unticked.
		/// Clearing Enabled then fires chkConnector_CheckedChanged, which clears Default again;
		/// that is harmless because Default is already clear.
		/// </summary>
		public void SetUnregistered()
		{
			lyncConnectorIsDefault.Checked = false;
			lyncConnectorEnabled.Checked = false;
		}
		#endregion

		#region Return UserControl interface
		public UserControl UserCtrl()
		{
			return this;
		}
		#endregion
		#endregion

		#region Standard stuff
		public bool PluginEnabledChanged
		{
			get
			{
				return PluginStatusSetup;
			}
			set
			{
					PluginStatusSetup = value;
			}
		}

		public string RegistryRoot
		{
			get
			{
				return RegRoot;
			}
			set
			{
				RegRoot = value;
			}
		}

		public void SetMaintainanceMode()
		{
		}
		#endregion
		#region Private member functions

		#region Check whether can make connector on if default is set
		/// <summary>
		/// Keeps the rule that the default plugin must be enabled. Unticking Enabled while Default
		/// is ticked also unticks Default.
		/// </summary>
		private void chkConnector_CheckedChanged(object sender, EventArgs e)
		{
			if (!this.lyncConnectorEnabled.Checked)
			{
				this.lyncConnectorIsDefault.Checked = false;
			}
		}
		#endregion
		#region Check whether can make connector default if it is on
		/// <summary>
		/// The opposite direction of the same rule: ticking Default ticks Enabled. This cannot loop
		/// between the two handlers, because each one only moves the other box toward a consistent
		/// state. Once both boxes agree, setting Checked no longer fires CheckedChanged.
		/// </summary>
		private void chkDefaultConnector_CheckedChanged(object sender, EventArgs e)
		{
			if (this.lyncConnectorIsDefault.Checked)
			{
				this.lyncConnectorEnabled.Checked = true;
			}
		}
		#endregion
		#endregion
		#region ISetupPlugin & IPluginConfiguration Implementation

		#region Events

		#region OnPluginUpdate
		/// <summary>
		/// Event triggered when plugin has changed
		/// </summary>
		event PluginUpdateEvent IPluginConfiguration.PluginUpdated
		{
			// The explicit interface events forward to the public events. Subscribers through
			// either route share one invocation list.
			add
			{
				PluginUpdated += value;
			}
			remove
			{
				PluginUpdated -= value;
			}
		}
		#endregion

		#region OnPluginChange
		/// <summary>
		/// Event triggered when plugin has changed
		/// </summary>
		event PluginDefaultEvent IPluginConfiguration.PluginDefault
		{
			add
			{
				PluginDefault += value;
			}
			remove
			{
				PluginDefault -= value;
			}
		}
		#endregion

		#region OnPluginChanged
		event PluginChangedEvent IPluginConfiguration.OnConfigurationChanged
		{
			add
			{
				OnConfigurationChanged += value;
			}
			remove
			{
				OnConfigurationChanged -= value;
			}
		}
		#endregion

		#endregion

		#region ISetupPlugin & IPluginConfiguration functions

		#region Save config
		/// <summary>Save current config</summary>
		public void Save()
		{
		}
		#endregion
		#region Plugin has changed
		/// <summary>Has anything changed ?</summary>
		public bool Changed
		{
			get
			{
				return false;
			}
		}
		#endregion
		#region Validate config
		/// <summary>
		/// Calls the inherited ContainerControl.Validate, which raises Validating and Validated for
		/// the control losing focus and returns whether validation passed. It does not use IsValid.
		/// </summary>
		bool IPluginConfiguration.Validate()
		{
			return this.Validate();
		}
		#endregion
		#endregion

		#region ISetupPlugin members

		#region Plugin name
		public string PluginName
		{
			get
			{
				return "ALVORIA.Lync";
			}
		}
		#endregion

		#region Checkbox indicating whether this plugin is the default
		/// <summary>
		/// Setting true goes through chkDefaultConnector_CheckedChanged, which also ticks Enabled.
		/// </summary>
		public bool DefaultPlugin
		{
			get
			{
				return this.lyncConnectorIsDefault.Checked;
			}
			set
			{
				this.lyncConnectorIsDefault.Checked = value;
			}
		}
		#endregion

		#region Check box indiciating whether this plugin is enabled
		/// <summary>
		/// Setting false goes through chkConnector_CheckedChanged, which also unticks Default.
		/// </summary>
		public bool PluginEnabled
		{
			get
			{
				return this.lyncConnectorEnabled.Checked;
			}
			set
			{
				this.lyncConnectorEnabled.Checked = value;
			}
		}
		#endregion

		#region CheckBox indiciating whether to use this plugin as default
		/// <summary>
		/// Hands out the control itself. Changes a caller makes to it still run the handlers above.
		/// </summary>
		public CheckBox DefaultPluginCheckbox
		{
			get
			{
				return this.lyncConnectorIsDefault;
			}
		}
		#endregion

		#region CheckBox Indiciating Plugin Used
		public CheckBox PluginEnabledCheckbox
		{
			get
			{
				return this.lyncConnectorEnabled;
			}
		}
		#endregion

		#endregion

		#endregion

		#region Component Designer generated code
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The CheckedChanged handlers are attached after Enabled is set to Checked. This means the
		/// initial state does not run chkConnector_CheckedChanged.
		/// </summary>
		private void InitializeComponent()
		{
			this.lyncConnectorEnabled = new System.Windows.Forms.CheckBox();
			this.lyncConnectorIsDefault = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// lyncConnectorEnabled
			// 
			this.lyncConnectorEnabled.AutoSize = true;
			this.lyncConnectorEnabled.Checked = true;
			this.lyncConnectorEnabled.CheckState = System.Windows.Forms.CheckState.Checked;
			this.lyncConnectorEnabled.Location = new System.Drawing.Point(33, 31);
			this.lyncConnectorEnabled.Name = ResourceTextLookup.LookupText(-444497777);
			this.lyncConnectorEnabled.Size = new System.Drawing.Size(175, 17);
			this.lyncConnectorEnabled.TabIndex = 24;
			this.lyncConnectorEnabled.Text = ResourceTextLookup.LookupText(-444497730);
			this.lyncConnectorEnabled.UseVisualStyleBackColor = true;
			this.lyncConnectorEnabled.CheckedChanged += new System.EventHandler(this.chkConnector_CheckedChanged);
			// 
			// lyncConnectorIsDefault
			// 
			this.lyncConnectorIsDefault.AutoSize = true;
			this.lyncConnectorIsDefault.Location = new System.Drawing.Point(33, 64);
			this.lyncConnectorIsDefault.Name = ResourceTextLookup.LookupText(-444497228);
			this.lyncConnectorIsDefault.Size = new System.Drawing.Size(183, 17);
			this.lyncConnectorIsDefault.TabIndex = 23;
			this.lyncConnectorIsDefault.Text = ResourceTextLookup.LookupText(-444497711);
			this.lyncConnectorIsDefault.UseVisualStyleBackColor = true;
			this.lyncConnectorIsDefault.CheckedChanged += new System.EventHandler(this.chkDefaultConnector_CheckedChanged);
			// 
			// ucLyncSelector
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.lyncConnectorEnabled);
			this.Controls.Add(this.lyncConnectorIsDefault);
			this.Name = ResourceTextLookup.LookupText(-444497681);
			this.Size = new System.Drawing.Size(440, 150);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
