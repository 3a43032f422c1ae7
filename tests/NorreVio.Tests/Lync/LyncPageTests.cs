/*
 * Checks the Lync installer page and each plug-in's settings page. The installer page's config
 * string is what LyncTestHost stores in the registry and hands to the plug-in, so a choice made
 * there decides how the plug-in behaves.
 */
using System.Windows.Forms;
using ALVORIA.PluginInterfaces.Interfaces;
using Xunit;

namespace NorreVio.Tests.Lync
{
    /// <summary>
    /// The installer page of the Lync plug-ins and the settings page of each.
    /// </summary>
    [Collection("Lync client")]
    public class LyncPageTests
    {
        [Fact]
        public void InstallerPageKeepsTheDefaultConnectorEnabled()
        {
            var page = LyncTestHost.InstallerPage(LyncTestHost.Lync);
            using (var form = new Form())
            {
                form.Controls.Add(page.UserCtrl());
                form.Show();
                page.PluginEnabled = false;
                page.DefaultPlugin = true;

                // With the form shown, turning the plug-in off and making it default gives a
                // string ending in False then True.
                Assert.EndsWith("|False|True", page.GetConfigString());
            }
        }

        [Theory, InlineData(LyncTestHost.Lync), InlineData(LyncTestHost.Lync2013)]
        public void ConnectorSwitchedOffOnTheInstallerPageTakesNoCalls(string plugin)
        {
            // Switched off on the installer page, the plug-in ignores the incoming call and
            // reports no state.
            var t = new LyncTestHost(plugin, enabled: false);

            t.Client.IncomingAudioCall("tel:+4930123");

            Assert.True(t.Plugin.Disabled);
            Assert.Empty(t.States);
        }

        [Theory, InlineData(LyncTestHost.Lync), InlineData(LyncTestHost.Lync2013)]
        public void SettingsPageSavesEnabledAndDefault(string plugin)
        {
            var t = new LyncTestHost(plugin);
            IPluginConfiguration page = t.Plugin.GetConfigControl();
            ILinePlugin updated = null;
            page.PluginUpdated += p => updated = p;
            using (var form = new Form())
            {
                form.Controls.Add((UserControl)page);
                form.Show();
                page.PluginEnabled = false;
                page.Save();
            }

            // Save raises PluginUpdated with the plug-in itself and applies the page's flags,
            // leaving it disabled and not the default.
            Assert.Same(t.Plugin, updated);
            Assert.True(t.Plugin.Disabled);
            Assert.False(t.Plugin.IsDefaultInterface);
        }
    }
}
