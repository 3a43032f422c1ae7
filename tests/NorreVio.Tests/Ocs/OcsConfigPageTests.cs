/*
 * Checks the OCS plug-in's two pages. The installer page's connection test succeeds with the
 * entered account and fails once the password is changed. The settings page of an installed,
 * disabled plug-in shows the stored company number, reports a change after an edit, and saves it
 * so that a newly loaded plug-in with the same settings shows the new value.
 */
using System.Reflection;
using System.Windows.Forms;
using ALVORIA.PluginInterfaces.Interfaces;
using Microsoft.Office.Interop.UccApi;
using Xunit;

namespace NorreVio.Tests.Ocs
{
    public class OcsConfigPageTests : OcsTestBase
    {
        /// <summary>
        /// Invokes the page's non-public instance method TestConnection by reflection with true as
        /// its single argument and casts the returned object to bool.
        /// </summary>
        private static bool TestConnection(object page)
            => (bool)page.GetType().GetMethod("TestConnection", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(page, new object[] { true });

        [Fact]
        public void TestConnectionLogsInWithTheEnteredAccount()
        {
            ISetupPlugin page = FillInstallerPage("secret");
            Assert.True(TestConnection(page));

            Set(page, "txtPassword", "wrong");
            Assert.False(TestConnection(page));
        }

        [Fact]
        public void ConfigPageOpensAndSavesItsSettings()
        {
            // A disabled plug-in: opening the page then asks no question.
            ILinePlugin plugin = Install(enabled: false);
            IPluginConfiguration config = plugin.GetConfigControl();
            using (var form = new Form())
            {
                form.Controls.Add((Control)config);
                form.Show();
                Assert.Equal("+4930123", Field<TextBox>(config, "txtCompany").Text);
                Set(config, "txtCompany", "+4930124");
                Assert.True(config.Changed);
                config.Save();
            }

            ILinePlugin reloaded = PluginLoading.Load("OCSClient.dll", TypeName, Host);
            // The second instance takes the first one's settings string, so its settings page is
            // built from the same registry entry that the saved page wrote to.
            reloaded.PluginSettings = plugin.PluginSettings;
            Assert.Equal("+4930124", Field<TextBox>(reloaded.GetConfigControl(), "txtCompany").Text);
        }
    }
}
