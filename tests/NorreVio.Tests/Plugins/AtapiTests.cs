/*
 * Takes the ATAPI plug-in through installer, calls and settings. The line selector lists the two
 * device lines, and choosing the second with enabling ticked gives the config string the plug-in
 * is registered from. The plug-in then answers, holds, resumes and blind-transfers an offered
 * call, dials and drops an outgoing one, and drops a call dialled on the phone itself. Its
 * settings page saves another line to the registry, and Dispose deletes that value again.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using ALVORIA.Atapi;
using ALVORIA.CrmDataProvider.DPController;
using ALVORIA.PluginInterfaces.Interfaces;
using Microsoft.Win32;
using Xunit;

namespace NorreVio.Tests.Plugins
{
    public class AtapiTests : IDisposable
    {
        const string Dll = "ATAPIWrapper.dll";
        const string Type = "ALVORIA.ATAPIWrapper.ATAPIWrapper";
        static readonly string Root = DPRegistryController.ApplicationRegistryRoot;

        public void Dispose()
        {
            // The key is opened writable. The null check and DeleteValue with false let cleanup
            // pass when the key or the value does not exist, for instance when a test stopped
            // before storing a line.
            using (var key = Registry.CurrentUser.OpenSubKey(Root, true))
                key?.DeleteValue("SelectedATAPILine", false);
        }

        [Fact]
        public void SelectorStoresLine_PluginRingsAnswersHoldsTransfersDialsDrops_ConfigPageSavesLine()
        {
            // installer: the selector lists the device's lines and stores the chosen one
            var selector = LinePluginSetup.Create<ISetupPlugin>(Dll, "ALVORIA.ATAPIWrapper.SetupControl.ucATapiSelector", LinePluginSetup.DllPath(Dll), Type, Root);
            using (LinePluginSetup.Show(selector.UserCtrl()))
            {
                var lines = LinePluginSetup.Find<ListView>(selector.UserCtrl(), "lvLines");
                Assert.Equal(new[] { "ATAPI Line 201", "ATAPI Line 202" }, lines.Items.Cast<ListViewItem>().Select(i => i.Text));
                lines.Items[1].Selected = true;
                LinePluginSetup.Find<CheckBox>(selector.UserCtrl(), "cbEnable").Checked = true;
                Assert.True(selector.IsValid);
                selector.StoreSelection(Root);
            }
            string value = selector.GetConfigString();
            // The last two fields are False, False: not disabled because cbEnable was ticked, and
            // not the default interface.
            Assert.Equal(LinePluginSetup.DllPath(Dll) + "|" + Type + "|False|False", value);

            var host = new TestTeleHandler();
            host.Settings["ActivateLineDelay"] = "0";
            ILinePlugin plugin = LinePluginSetup.Register(value, host);
            var events = PluginLoading.Record(plugin);

            // the switch offers a call on the stored line; the plug-in answers, holds and transfers it
            TapiCall call = TapiManager.DeviceLines[1].Offer("0301234", "Caller");
            Assert.True(plugin.CallActive);
            Assert.True(plugin.AnswerCall());
            plugin.HoldCall();
            Assert.Equal(CallState.OnHold, call.CallState);
            Assert.True(plugin.UnHoldCall());
            Assert.True(plugin.TransferCallBlind("0509999"));
            Assert.Equal(CallState.Idle, call.CallState);
            Assert.False(plugin.CallActive);
            // dialling out from the line, then hanging up
            Assert.True(plugin.MakeCall("0401234"));
            Assert.True(plugin.CallActive);
            Assert.True(plugin.DropCall());

            // The expected sequence has a "new" only for the call the plug-in dials itself. The
            // offered call starts with Ringing and info events, and Disconnected follows the
            // transfer. WithoutHandles drops the call id so it need not be known.
            Assert.Equal(new[]
            {
                LineCallState.Ringing.ToString(), "info 0301234 202", "info 0301234 202",
                LineCallState.Connected.ToString(), "info 0301234 202", LineCallState.Connected.ToString(),
                LineCallState.Disconnected.ToString(), "new", "info 202 0401234", LineCallState.Dialing.ToString(), LineCallState.Disconnected.ToString()
            }, LinePluginSetup.WithoutHandles(events));
            // dialled on the desk phone itself: the plug-in hangs that call up too
            TapiCall desk = TapiManager.DeviceLines[1].MakeCall("0407777");
            Assert.True(plugin.DropCall());
            Assert.Equal(CallState.Idle, desk.CallState);

            // settings page: another line, saved for the next start
            var page = plugin.GetConfigControl();
            using (LinePluginSetup.Show((Control)page))
            {
                var list = LinePluginSetup.Find<ListBox>((Control)page, "lbLines");
                Assert.Equal("ATAPI Line 202", list.SelectedItem);
                list.SelectedItem = "ATAPI Line 201";
                Assert.True(page.Changed);
                page.Save();
            }
            // The registry is read only after ShutDown, so the assertion sees the line the page's
            // Save and the shutdown left under SelectedATAPILine.
            plugin.ShutDown();
            using (var key = Registry.CurrentUser.OpenSubKey(Root))
                Assert.Equal("ATAPI Line 201", key.GetValue("SelectedATAPILine"));
        }
    }
}
