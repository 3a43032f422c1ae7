/*
 * An info page: one top-down, scrolling column that is filled when the page loads. The column
 * shows the version (short form, then the full one) and the licence state. Next comes a button
 * that opens the licence window, then one entry per loaded plug-in with its name and current
 * state.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ALVORIA.CrmDataProvider.UserControls;
using NorreVio.Controller;
using NorreVio.InfoWindow;

namespace NorreVio.SettingsWindow
{
    /// <summary>
    /// Info page of the settings form: program version, licence state (with the licence window) and
    /// the loaded telephone system plug-ins.
    /// </summary>
    public class ucInfo : ucBase
    {
        private FlowLayoutPanel pnlItems;

        public ucInfo()
        {
            // With wrapping off, entries stay in a single column. A scroll bar appears once they
            // overflow the page.
            pnlItems = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
            Controls.Add(pnlItems);
            Load += UcInfoLoad;
        }

        private void AddItem(string header, string details)
        {
            pnlItems.Controls.Add(new InfoListItem { Header = header, Details = details, ShowCheckbox = false, Width = 540 });
        }

        private void UcInfoLoad(object sender, EventArgs e)
        {
            AddItem("Version", UIController.Instance.CTIVersionMajorMinor + Environment.NewLine + UIController.Instance.CTIVersion);
            string licence;
            // Any exception while reading the licence state is caught, and its message is shown in
            // place of the state.
            try
            {
                licence = UIController.Instance.LicenseInfo.LicenseInformation.LicenseState.ToString();
            }
            catch (Exception ex)
            {
                licence = ex.Message;
            }
            AddItem("Licence", licence);
            var btnLicence = new Button { Text = "Licence information", AutoSize = true };
            // Each click opens a new licence window.
            btnLicence.Click += (s, a) => new TrialVersion().Show();
            pnlItems.Controls.Add(btnLicence);
            // With no plug-ins, the button is the last thing on the page.
            foreach (var plugin in UIController.Instance.PluginManager.AllPlugins)
            {
                AddItem(plugin.DisplayName, plugin.PluginName + Environment.NewLine + plugin.CurrentState);
            }
        }
    }
}
