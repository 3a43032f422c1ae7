/*
 * Calls private steps of the program's startup worker through reflection, each inside a
 * MainTestHost that points the controller at a seeded local organisation and restores the registry
 * afterwards. The worker must stop at the refused licence without registering plug-ins, and must
 * list the organisation's app modules; the licence window must show the refusal.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using ALVORIA.CrmDataProvider.Forms;
using System.Windows.Forms;
using NorreVio.Controller;
using NorreVio.InfoWindow;
using Xunit;

namespace NorreVio.Tests.Main
{
    [Collection("NorreVio host")]
    public class StartupWorkerTests
    {
        /// <summary>
        /// StartupController is looked up by name in the program's assembly; its members are
        /// reached by reflection below.
        /// </summary>
        private static readonly Type Startup = typeof(UIController).Assembly.GetType("StartupController");

        [Fact]
        public void WorkerStopsAtTheRefusedLicence()
        {
            using (new MainTestHost())
            {
                // Creates the worker without running its constructor, so all its fields start at
                // their defaults.
                var startup = FormatterServices.GetUninitializedObject(Startup);
                int plugins = UIController.Instance.PluginManager.RegisteredPlugins.Count;
                bool shown = false;
                // The licence dialog is modal: a timer inside its loop notes and closes it.
                var timer = new Timer { Interval = 200 };
                // A WinForms timer ticks on this thread's message loop, which the modal dialog's
                // own loop keeps pumping while the Invoke below blocks.
                timer.Tick += (s, e) =>
                {
                    var dialog = Application.OpenForms.OfType<LicenseInfo>().FirstOrDefault();
                    shown |= dialog != null;
                    dialog?.Close();
                };
                timer.Start();
                Startup.GetMethod("RegistryWorkerTimer_Tick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(startup, null);
                timer.Stop();

                Assert.True(shown);
                // The worker ended without marking the application ready and without registering
                // any plug-in.
                Assert.False((bool)Startup.GetField("IsApplicationReady").GetValue(startup));
                Assert.Equal(plugins, UIController.Instance.PluginManager.RegisteredPlugins.Count);
            }
        }

        /// <summary>
        /// A step the worker reaches only after the licence check.
        /// </summary>
        [Fact]
        public void AppModulesOfTheCrmAreListedForTheRecordUrls()
        {
            var sales = Guid.NewGuid();
            var service = Guid.NewGuid();
            using (new MainTestHost("<entity name='appmodule'>"
                + "<record><attribute name='name'>Sales</attribute><attribute name='appmoduleid' type='reference' entity='appmodule'>" + sales + "</attribute></record>"
                + "<record><attribute name='name'>Service</attribute><attribute name='appmoduleid' type='reference' entity='appmodule'>" + service + "</attribute></record>"
                + "</entity>", new string[0]))
            {
                UIController.Instance.AppModuleDictionary.Clear();
                // A static method, invoked with no target; it fills the cleared dictionary with
                // the id of each seeded app module.
                Startup.GetMethod("LoadAppModuleData", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
                Assert.True(UIController.Instance.AppModuleDictionary.ContainsKey(sales));
                Assert.True(UIController.Instance.AppModuleDictionary.ContainsKey(service));
            }
        }

        [Fact]
        public void LicenceWindowShowsTheRefusedLicence()
        {
            using (new MainTestHost())
            using (var window = new TrialVersion())
            {
                window.Show();
                var state = (TextBox)typeof(TrialVersion).GetField("txtLicenseState", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(window);
                // The window shows the refused state by its name.
                Assert.Equal("NoLicenseFound", state.Text);
            }
        }
    }
}
