/*
 * Builds a two-column table of labelled text boxes, one per SIPPhoneConfigClass setting, plus
 * Enabled and Default boxes and a status label. Each text box is paired with a setter into the
 * plug-in's config object, and edits only set the changed flag. Save pushes every box's text
 * through its setter, writes the plug-in's Disabled and default flags, stores the config in the
 * registry and raises PluginUpdated. Until Save the config object is not touched, so a page closed
 * without saving drops its edits.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ALVORIA.PluginInterfaces.Interfaces;

namespace ALVORIA.SIPPhoneWrapper
{
    /// <summary>
    /// The settings page of the SIP phone plug-in: edits the SIPPhoneConfigClass settings (the
    /// phone's address and login, the action URLs and keys, the port it calls back on) and saves
    /// them to the registry.
    /// </summary>
    public class ucSIPPhonePlugin : UserControl, IPluginConfiguration
    {
        private readonly SIPPhoneWrapper iPlugin;
        private readonly SIPPhoneConfigClass config;
        /// <summary>
        /// Pairs each box with the setter Save calls; Add fills it in the order the rows are built.
        /// </summary>
        private readonly List<(TextBox Box, Action<string> Set)> fields = new List<(TextBox, Action<string>)>();
        private readonly CheckBox cbEnabled = new CheckBox { Text = "Enabled", AutoSize = true };
        private readonly CheckBox cbDefault = new CheckBox { Text = "Default", AutoSize = true };
        private readonly Label lbStatus = new Label { AutoSize = true };
        private bool ctrlChanged;
        private bool pluginEnabledChanged;

        public ucSIPPhonePlugin(SIPPhoneWrapper ilPlugin)
        {
            iPlugin = ilPlugin;
            config = ilPlugin.SIPPhoneConfigClassInstance;
            // With two columns, each label and its box take one row; the check boxes and the
            // status label added afterwards flow into the following cells in order.
            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true };
            Controls.Add(table);
            Add(table, "Phone IP[:port]", config.SIPPhoneIP, v => config.SIPPhoneIP = v);
            Add(table, "Username", config.SIPPhoneUsername, v => config.SIPPhoneUsername = v);
            // Add returns the box, so the password field can be masked here.
            Add(table, "Password", config.SIPPhonePassword, v => config.SIPPhonePassword = v).UseSystemPasswordChar = true;
            Add(table, "MAC", config.SIPPhoneMAC, v => config.SIPPhoneMAC = v);
            Add(table, "Manufacturer", config.SIPPhoneManufacturer, v => config.SIPPhoneManufacturer = v);
            Add(table, "Version", config.SIPPhoneVersion, v => config.SIPPhoneVersion = v);
            Add(table, "Action URI", config.SIPPhoneActionURIFormat, v => config.SIPPhoneActionURIFormat = v);
            Add(table, "Call out URI", config.SIPPhoneActionURIFormatCallNumber, v => config.SIPPhoneActionURIFormatCallNumber = v);
            Add(table, "Answer URI", config.SIPPhoneActionURIFormatAnswer, v => config.SIPPhoneActionURIFormatAnswer = v);
            Add(table, "Hang-up URI", config.SIPPhoneActionURIFormatHangup, v => config.SIPPhoneActionURIFormatHangup = v);
            Add(table, "Answer key", config.SIPPhoneAnswerKey, v => config.SIPPhoneAnswerKey = v);
            Add(table, "Confirmation key", config.SIPPhoneConfirmationKey, v => config.SIPPhoneConfirmationKey = v);
            Add(table, "End key", config.SIPPhoneEndKey, v => config.SIPPhoneEndKey = v);
            Add(table, "Listen port", config.ActionURLPort, v => config.ActionURLPort = v);
            Add(table, "Listen IP", config.SIPPhoneListenIP, v => config.SIPPhoneListenIP = v);
            table.Controls.Add(cbEnabled);
            table.Controls.Add(cbDefault);
            table.Controls.Add(lbStatus);

            // The boxes are seeded before the handlers are attached, so opening the page does not
            // mark it changed.
            cbEnabled.Checked = !ilPlugin.Disabled;
            cbDefault.Checked = ilPlugin.IsDefaultInterface;
            // A default plugin is always enabled, so both boxes are locked.
            cbEnabled.Enabled = cbDefault.Enabled = !cbDefault.Checked;
            cbEnabled.CheckedChanged += (s, e) => { ctrlChanged = pluginEnabledChanged = true; };
            // Checking Default raises PluginDefault, forces Enabled on and greys out the Enabled
            // box; unchecking it makes the Enabled box editable again. Forcing Enabled on runs its
            // handler too, so PluginEnabledChanged is set when Enabled was off.
            cbDefault.CheckedChanged += (s, e) =>
            {
                ctrlChanged = true;
                if (cbDefault.Checked) { PluginDefault?.Invoke(iPlugin); cbEnabled.Checked = true; }
                cbEnabled.Enabled = !cbDefault.Checked;
            };
            lbStatus.Text = "Status: " + ilPlugin.CurrentState;
        }

        private TextBox Add(TableLayoutPanel table, string label, string value, Action<string> set)
        {
            // A null setting shows as an empty box, so Save writes an empty string back, not null.
            var box = new TextBox { Name = label, Text = value ?? "", Width = 300 };
            box.TextChanged += (s, e) => ctrlChanged = true;
            table.Controls.Add(new Label { Text = label, AutoSize = true });
            table.Controls.Add(box);
            fields.Add((box, set));
            return box;
        }

        public event PluginUpdateEvent PluginUpdated;
        public event PluginDefaultEvent PluginDefault;
        public event PluginChangedEvent OnConfigurationChanged;
        public event LocalizedStringRequest OnTranslationRequest;

        public void Save()
        {
            iPlugin.Disabled = !cbEnabled.Checked;
            iPlugin.IsDefaultInterface = cbDefault.Checked;
            // Every field is written back, changed or not, in the order the rows were added.
            foreach (var field in fields) field.Set(field.Box.Text);
            config.SaveConfigToRegistry();
            // Only the changed flag is cleared; PluginEnabledChanged stays set after a save.
            ctrlChanged = false;
            PluginUpdated?.Invoke(iPlugin);
        }

        public bool Changed => ctrlChanged;
        public string PluginName => iPlugin.PluginName;
        public bool DefaultPlugin { get => cbDefault.Checked; set => cbDefault.Checked = value; }
        public bool PluginEnabled { get => cbEnabled.Checked; set => cbEnabled.Checked = value; }
        public bool PluginEnabledChanged => pluginEnabledChanged;
        public CheckBox DefaultPluginCheckbox => cbDefault;
        public CheckBox PluginEnabledCheckbox => cbEnabled;
        /// <summary>
        /// The interface's Validate is answered by the inherited ContainerControl.Validate, which
        /// runs validation for the control losing focus and returns its result.
        /// </summary>
        bool IPluginConfiguration.Validate() => Validate();
    }
}
