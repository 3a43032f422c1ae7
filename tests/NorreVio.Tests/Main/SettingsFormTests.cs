using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ALVORIA.CrmDataProvider.ListMenuControl;
using NorreVio.Controller;
using NorreVio.SettingsWindow;
using Xunit;

namespace NorreVio.Tests.Main
{
    [Collection("NorreVio host")]
    public class SettingsFormTests
    {
        private static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);

        private static void Click(Control control) =>
            typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { System.EventArgs.Empty });

        [Fact]
        public void OpensEveryPageWithTheLoadedPluginsAndSavesAChange()
        {
            using (new MainTestHost())
            {
                // A loaded plug-in (PluginManager's loading itself also reports through the WPF view
                // model, so it is loaded here the way PluginManager calls it).
                var plugins = new System.Collections.Generic.List<ALVORIA.PluginInterfaces.Interfaces.ILinePlugin>
                {
                    PluginLoading.Load("SimulationWrapper.dll", "ALVORIA.SimulationWrapper.SimulationWrapper", new TestTeleHandler())
                };

                using (var form = new TiSettingsForm(plugins))
                {
                    form.Show();
                    Application.DoEvents();
                    var menu = Field<ListMenuControl>(form, "listMenu");
                    var pages = menu.WorkingArea.Controls.OfType<ListMenuItem>().Select(i => i.HeaderText).ToList();
                    foreach (var page in new[] { "General", "Telephone system", "Simulation", "Balloon", "Popup", "Advanced", "CRM", "Registry", "Info" })
                        Assert.Contains(page, pages);

                    // The plug-in's own page opens in the body.
                    var pluginItem = menu.WorkingArea.Controls.OfType<ListMenuItem>().First(i => i.HeaderText == "Simulation");
                    Click(pluginItem);
                    Assert.Same(pluginItem.Tag, Field<Panel>(form, "pnBody").Controls[0]);

                    var popup = Field<ucPopup>(form, "ucPopup1");
                    var entityFirst = !Field<RadioButton>(popup, "rbEntity").Checked;
                    Field<RadioButton>(popup, entityFirst ? "rbEntity" : "rbPhone").Checked = true;
                    Field<Button>(form, "buttonSave").PerformClick();

                    Assert.Equal(entityFirst.ToString(), RegistryController.Instance.ReadRegistryKey("ShowEntityFirst"));
                }
            }
        }
    }
}
