/*
 * Drives the two DorroNo line plug-ins through their setup selectors, their call handling and
 * their settings pages. KDPhoneClass rings lines and answers or hangs up as the far end, and a
 * replay form plays back a saved event sequence. The constructor records which value names already
 * exist under the application root in both hives. Dispose shuts down each plug-in made by
 * Register, then deletes only the names in Written that were not there before. Call events are
 * recorded as strings and, except in the replay test, compared with their handles stripped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ALVORIA.CrmDataProvider.DPController;
using ALVORIA.DorroNoWrapper;
using ALVORIA.PluginInterfaces.Interfaces;
using ALVORIA.SimulationWrapper;
using ALVORIA.SimulationWrapper.Controls;
using DorroNo;
using Microsoft.Win32;
using NorreVio.Tests.Plugins;
using Xunit;

namespace NorreVio.Tests.DorroNo
{
    public class DorroNoPluginTests : IDisposable
    {
        const string Dll = "DorroNoWrapper.dll";
        const string Type = "ALVORIA.DorroNoWrapper.DorroNoCtrl";
        const string Dll2 = "DorroNo2Wrapper.dll";
        const string Type2 = "ALVORIA.DorroNoWrapper2.DorroNoCtrl2";
        static readonly string Root = DPRegistryController.ApplicationRegistryRoot;
        /// <summary>
        /// The values the selectors and settings pages write; Dispose removes only those a test
        /// added.
        /// </summary>
        static readonly string[] Written = { "line_name", "own_number", "line_name2", "own_number2", "numOfLines" };
        /// <summary>
        /// The expected event strings use the LineCallState names.
        /// </summary>
        static readonly string Offering = LineCallState.Offering.ToString(), Connected = LineCallState.Connected.ToString(),
            Disconnected = LineCallState.Disconnected.ToString(), Dialtone = LineCallState.Dialtone.ToString();
        readonly Dictionary<RegistryKey, string[]> valuesBefore = new Dictionary<RegistryKey, string[]>();
        readonly List<ILinePlugin> plugins = new List<ILinePlugin>();

        public DorroNoPluginTests()
        {
            // CreateSubKey makes sure the key exists, so Dispose's OpenSubKey(Root, true) finds
            // it.
            foreach (RegistryKey hive in new[] { Registry.CurrentUser, Registry.LocalMachine })
                using (var key = hive.CreateSubKey(Root))
                    valuesBefore[hive] = key.GetValueNames();
        }

        public void Dispose()
        {
            plugins.ForEach(p => p.ShutDown());
            foreach (var hive in valuesBefore)
                using (var key = hive.Key.OpenSubKey(Root, true))
                    foreach (string name in Written.Except(hive.Value))
                        key.DeleteValue(name, false);
        }

        [Fact]
        public void SelectorWritesPluginValue_PluginRingsAnswersTransfersDialsDrops_ConfigPageSavesLine()
        {
            // installer: the selector lists the control's lines and stores the chosen one machine-wide
            var selector = LinePluginSetup.Create<ISetupPlugin>(Dll, "ALVORIA.DorroNoWrapper.SetupControl.ucTapiSelector", LinePluginSetup.DllPath(Dll), Type, Root);
            using (LinePluginSetup.Show(selector.UserCtrl()))
            {
                Lines(selector.UserCtrl(), "lvwRadioLine").Items[1].Selected = true;
                LinePluginSetup.Find<CheckBox>(selector.UserCtrl(), "chkBxActive").Checked = true;
                Assert.True(selector.IsValid);
                selector.StoreSelection(Root);
            }
            string value = selector.GetConfigString();
            // DLL path, type name and two flags, joined by "|"; the selector gives both flags as
            // False.
            Assert.Equal(LinePluginSetup.DllPath(Dll) + "|" + Type + "|False|False", value);
            // StoreSelection wrote the chosen line machine-wide, under LocalMachine.
            Assert.Equal("DorroNo Line 2", Registry.LocalMachine.OpenSubKey(Root).GetValue("line_name"));

            // NorreVio: the plug-in on the host's line; a call rings, is answered, held and transferred
            var host = new TestTeleHandler();
            // The host's line gets the same name the selector stored, so the plug-in opens it.
            host.SetTapiLine("DorroNo Line 2");
            ILinePlugin plugin = Register(value, host);
            var events = PluginLoading.Record(plugin);
            KDPhoneClass.RingLine(1, "0301234", "Caller");
            Assert.True(plugin.CallActive);
            Assert.True(plugin.AnswerCall());
            Assert.True(plugin.HoldCall());
            Assert.True(plugin.UnHoldCall());
            Assert.True(plugin.TransferCallBlind("0509999"));
            // After the blind transfer the call has left this line.
            Assert.False(plugin.CallActive);
            // dialling out: the called party answers, then the plug-in hangs up
            Assert.True(plugin.MakeCall("0401234"));
            // The far end answers the outgoing call, which brings the Connected event.
            KDPhoneClass.RemoteAnswer(plugin.CallHandle);
            Assert.True(plugin.DropCall());
            // In the info strings an incoming caller's number comes before the space and a dialled
            // number after it.
            Assert.Equal(new[]
            {
                "info 0301234 ", Offering, "info 0301234 ", Connected, "info 0301234 ", Disconnected,
                Dialtone, "new", "info  0401234", Connected, "info  0401234", Disconnected
            }, LinePluginSetup.WithoutHandles(events));

            // settings page: another line, saved for the user
            var page = plugin.GetConfigControl();
            using (LinePluginSetup.Show((Control)page))
            {
                Lines((Control)page, "lvwRadioLine").Items[0].Selected = true;
                page.Save();
            }
            Assert.Equal("DorroNo Line 1", Registry.CurrentUser.OpenSubKey(Root).GetValue("line_name"));
        }

        [Fact]
        public void SecondPlugin_SelectorWritesValue_PluginOnSecondLineRingsDialsDrops_ConfigPageSavesLine()
        {
            var selector = LinePluginSetup.Create<ISetupPlugin>(Dll2, "ALVORIA.DorroNoWrapper2.SetupControl.ucTapiSelector", LinePluginSetup.DllPath(Dll2), Type2, Root);
            using (LinePluginSetup.Show(selector.UserCtrl()))
            {
                // The second selector's controls are private fields, read through Field.
                Field<ListView>(selector, "lv_Lines").Items[0].Selected = true;
                Field<CheckBox>(selector, "chkEnabled").Checked = true;
                selector.StoreSelection(Root);
            }
            string value = selector.GetConfigString();
            Assert.Equal(LinePluginSetup.DllPath(Dll2) + "|" + Type2 + "|False|False", value);
            // The second plug-in keeps its line under line_name2.
            Assert.Equal("DorroNo Line 1", Registry.LocalMachine.OpenSubKey(Root).GetValue("line_name2"));

            // the host's second line is the plug-in's line, not its first one
            var host = new TestTeleHandler();
            host.SetTapiLine("DorroNo Line 2");
            host.SetTapiLine2("DorroNo Line 1");
            ILinePlugin plugin = Register(value, host);
            Assert.Equal("KD Tele 2", plugin.PluginName);
            var events = PluginLoading.Record(plugin);
            KDPhoneClass.RingLine(1, "0509999");
            Assert.Empty(events);
            KDPhoneClass.RingLine(0, "0301234");
            Assert.True(plugin.AnswerCall());
            Assert.True(plugin.DropCall());
            Assert.True(plugin.MakeCall("0401234"));
            Assert.True(plugin.DropCall());
            // The outgoing call is dropped without a far-end answer, so it has no Connected event.
            Assert.Equal(new[]
            {
                "info 0301234 ", Offering, "info 0301234 ", Connected, "info 0301234 ", Disconnected,
                Dialtone, "new", "info  0401234", Disconnected
            }, LinePluginSetup.WithoutHandles(events));

            var page = plugin.GetConfigControl();
            using (LinePluginSetup.Show((Control)page))
            {
                Field<ListView>(Field<object>(page, "setupPlugin"), "lv_Lines").Items[1].Selected = true;
                page.Save();
            }
            Assert.Equal("DorroNo Line 2", Registry.CurrentUser.OpenSubKey(Root).GetValue("line_name2"));
        }

        [Fact]
        public void ReplayToolReplaysSequenceFile()
        {
            // a call recorded as the control's events: caller number, offering, connected, idle
            string file = Path.Combine(Path.GetTempPath(), "dorrono-sequence.xml");
            var recorded = new SimulationSequence { SequenceName = "incoming call" };
            // One call-state event with the caller's number, then one ACD call-info event for each
            // state.
            recorded.EventQueue.Add(new TapiEvent { Event = TxKDPhoneEvents.TAPI_PHONE_EVENT_CALL_STATE, ParamInt2 = 7, ParamInt4 = 7, ParamString1 = "0301234" });
            foreach (TxCallState state in new[] { TxCallState.CS_OFFERING, TxCallState.CS_CONNECTED, TxCallState.CS_IDLE })
                recorded.EventQueue.Add(new TapiEvent { Event = TxKDPhoneEvents.TAPI_PHONE_EVENT_ACDCALLINFO, ParamInt1 = (int)state, ParamInt4 = 7 });
            recorded.Save(file);

            // Built directly rather than from a registry value, so Register's PluginReady check
            // does not apply.
            var plugin = new DorroNoCtrl(new TestTeleHandler(), "");
            var events = PluginLoading.Record(plugin);
            using (var tool = new FrmSimSeq(plugin))
            {
                tool.Show();
                tool.LoadedSequence = SimulationSequence.Load(file);
                LinePluginSetup.Find<Button>(tool, "btnStartSim").PerformClick();
                var rows = LinePluginSetup.Find<ListView>(tool, "lvSequence").Items.Cast<ListViewItem>();
                // Playback goes on as the form handles messages; Until pumps them until every
                // row's ImageIndex is 4.
                Until(() => rows.All(row => row.ImageIndex == 4));
            }
            File.Delete(file);
            // The handles are not stripped here. CS_IDLE arrives as Disconnected.
            Assert.Equal(new[] { "info 0301234 ", Offering, "info 0301234 ", Connected, "info 0301234 ", Disconnected }, events);
        }

        /// <summary>
        /// Makes the plug-in from its config string, keeps it for Dispose to shut down, and
        /// requires PluginReady.
        /// </summary>
        ILinePlugin Register(string value, IKDTeleHandler host)
        {
            ILinePlugin plugin = LinePluginSetup.Register(value, host);
            plugins.Add(plugin);
            Assert.True(plugin.PluginReady);
            return plugin;
        }

        /// <summary>The selector's line list, once filled (the first selector fills it on a task).</summary>
        static ListView Lines(Control parent, string name)
        {
            var list = LinePluginSetup.Find<ListView>(parent, name);
            // Full once it holds one item per name in KDPhoneClass.LineNames.
            Until(() => list.Items.Count == KDPhoneClass.LineNames.Count);
            return list;
        }

        static T Field<T>(object owner, string name)
        {
            // Reads a private instance field by name. GetField returns null for an unknown name,
            // so the call then throws NullReferenceException.
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        /// <summary>
        /// Polls up to 200 times, 25 ms apart (about 5 s), and calls DoEvents each time so controls
        /// and timers on this thread go on. The final assertion checks done once more, so a timeout
        /// fails the test.
        /// </summary>
        public static void Until(Func<bool> done)
        {
            for (int i = 0; i < 200 && !done(); i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(25);
            }
            Assert.True(done());
        }
    }
}
