/*
 * Follows the simulation plug-in from installer to calls. The selector with chkDefault ticked
 * gives the config string, and the plug-in loaded from it is the default interface. The settings
 * page's Simulate button opens the simulator, whose Call and Drop buttons ring and end a call the
 * plug-in answers in between. After the page saves the plug-in as enabled, an outgoing call ends
 * by itself once the simulated far end hangs up, and the recorded events of both calls are
 * compared in order.
 */
using System.Threading;
using System.Windows.Forms;
using ALVORIA.CrmDataProvider.DPController;
using ALVORIA.PluginInterfaces.Interfaces;
using Xunit;

namespace NorreVio.Tests.Plugins
{
    public class SimulationTests
    {
        const string Dll = "SimulationWrapper.dll";
        const string Type = "ALVORIA.SimulationWrapper.SimulationWrapper";

        [Fact]
        public void SelectorValueLoadsPlugin_SimulatorRingsAndDrops_PluginAnswersDialsDrops_ConfigPageSaves()
        {
            // installer: the selector's choice becomes the registry value NorreVio loads
            var selector = LinePluginSetup.Create<ISetupPlugin>(Dll, "ALVORIA.SimulationWrapper.ucSimSelector", LinePluginSetup.DllPath(Dll), Type);
            using (LinePluginSetup.Show(selector.UserCtrl()))
            {
                LinePluginSetup.Find<CheckBox>(selector.UserCtrl(), "chkDefault").Checked = true;
                selector.StoreSelection(DPRegistryController.ApplicationRegistryRoot);
            }
            string value = selector.GetConfigString();
            // The fields after path and type read False for disabled and True for default, the
            // latter from the ticked chkDefault.
            Assert.Equal(LinePluginSetup.DllPath(Dll) + "|" + Type + "|False|True", value);

            ILinePlugin plugin = LinePluginSetup.Register(value, new TestTeleHandler());
            Assert.True(plugin.IsDefaultInterface);
            var events = PluginLoading.Record(plugin);

            // config page: its Simulate button opens the simulator, whose Call button rings
            var page = plugin.GetConfigControl();
            using (LinePluginSetup.Show((Control)page))
            {
                LinePluginSetup.Find<Button>((Control)page, "btnSimulate").PerformClick();
                // The simulator form lives on a thread of its own, so the test waits for its
                // handle to exist and then touches its controls only through Invoke.
                Form simulator = LinePluginSetup.WaitForForm("ALVORIA.SimulationWrapper.Simulator");
                simulator.Invoke((MethodInvoker)delegate
                {
                    LinePluginSetup.Find<ComboBox>(simulator, "cboNumber").Text = "0301234";
                    LinePluginSetup.Find<Button>(simulator, "btnCall").PerformClick();
                });
                Assert.True(plugin.CallActive);
                Assert.True(plugin.AnswerCall());
                simulator.Invoke((MethodInvoker)delegate { LinePluginSetup.Find<Button>(simulator, "btnDrop").PerformClick(); });
                Assert.False(plugin.CallActive);
                simulator.Invoke((MethodInvoker)simulator.Close);

                page.PluginEnabled = true;
                page.Save();
            }
            Assert.False(plugin.Disabled);

            // The number is dialled as "040-1234", but the recorded info event below shows
            // 0401234, without the dash.
            Assert.True(plugin.MakeCall("040-1234"));
            // the simulated far end hangs up after a second, which ends the call as a hang-up does
            for (int i = 0; i < 100 && plugin.CallActive; i++)
                Thread.Sleep(50);
            Assert.False(plugin.CallActive);

            // "info  " with two spaces is an info event whose caller and called are both empty,
            // raised after the answered incoming call connects.
            Assert.Equal(new[]
            {
                LineCallState.Offering.ToString(), "new", "info 0301234 2",
                LineCallState.Connected.ToString(), "info  ",
                LineCallState.Idle.ToString(),
                "new", "info 2 0401234", LineCallState.Disconnected.ToString(), "info 2 ",
                LineCallState.Idle.ToString()
            }, LinePluginSetup.WithoutHandles(events));
        }
    }
}
