/*
 * Registers the line plug-in in INinWrapper.dll from a registry value, the way the host does, and
 * saves its server and sign-on settings through its config page. It then registers a second
 * instance that reads those settings back and runs a ring, answer, dial and drop cycle against
 * StandInServer, checking the server queue and the recorded events. The constructor snapshots the
 * application's registry value names and adds the current Windows user to the server. Dispose
 * removes that user and deletes only new values whose names end with one of the plug-in's setting
 * names.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using ALVORIA.CrmDataProvider.DPController;
using ALVORIA.PluginInterfaces.Interfaces;
using ININ.IceLib;
using ININ.IceLib.Interactions;
using Microsoft.Win32;
using Xunit;

namespace NorreVio.Tests.Plugins
{
    public class InInTests : IDisposable
    {
        const string Dll = "INinWrapper.dll";
        const string Type = "ALVORIA.InInWrapper.InteractiveIntelligenceWrapper";
        static readonly string Root = DPRegistryController.ApplicationRegistryRoot;
        /// <summary>
        /// Dispose matches these with EndsWith, so a new value is deleted whatever prefix comes
        /// before one of these names.
        /// </summary>
        static readonly string[] Settings = { "IntegratedSecurity", "UserName", "Password", "StationType", "StationName", "Number", "Server" };
        readonly string[] valuesBefore;

        public InInTests()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(Root))
                valuesBefore = key.GetValueNames();
            // The user gets an empty password; the test signs on with single sign-on as the
            // current Windows user.
            StandInServer.AddUser(Environment.UserName, "");
        }

        public void Dispose()
        {
            StandInServer.RemoveUser(Environment.UserName);
            // Passing false to DeleteValue keeps a value that is already gone from throwing.
            using (var key = Registry.CurrentUser.OpenSubKey(Root, true))
                foreach (var name in key.GetValueNames().Except(valuesBefore).Where(n => Settings.Any(n.EndsWith)))
                    key.DeleteValue(name, false);
        }

        [Fact]
        public void ConfigPageSavesServer_PluginLogsOnRingsAnswersDialsDrops()
        {
            // The plug-in has no setup selector: its registry value is the form its PluginSettings writes.
            string value = LinePluginSetup.DllPath(Dll) + "|" + Type + "|False|False";
            // This first instance is used only for its config page; Register has already
            // initialized it, because the value marks it as not disabled.
            var first = LinePluginSetup.Register(value, new TestTeleHandler());

            // settings page: the server and single sign-on, saved for the next start
            var page = first.GetConfigControl();
            using (LinePluginSetup.Show((Control)page))
            {
                LinePluginSetup.Find<TextBox>((Control)page, "_CICServerTextBox").Text = StandInServer.Address;
                LinePluginSetup.Find<CheckBox>((Control)page, "_SingleSignOn_CheckBox").Checked = true;
                LinePluginSetup.Find<ComboBox>((Control)page, "_StationTypeComboBox").SelectedItem = "Workstation";
                // Editing server, sign-on and station type marks the page as changed, and Save
                // writes the values the next instance reads.
                Assert.True(page.Changed);
                page.Save();
            }
            // unchecking single sign-on alone is a change to save
            page = first.GetConfigControl();
            using (LinePluginSetup.Show((Control)page))
            {
                // A fresh page shows the saved values as unchanged, so unticking single sign-on on
                // its own is what makes Changed true.
                Assert.False(page.Changed);
                LinePluginSetup.Find<CheckBox>((Control)page, "_SingleSignOn_CheckBox").Checked = false;
                Assert.True(page.Changed);
            }

            // next start: the plug-in logs on and watches the user's queue
            ILinePlugin plugin = LinePluginSetup.Register(value, new TestTeleHandler());
            var events = PluginLoading.Record(plugin);
            // The returned call is kept so a late change can be raised on it after it has ended.
            var firstCall = StandInServer.Ring(Environment.UserName, "0301234", "Caller");
            Assert.True(plugin.CallActive);
            Assert.True(plugin.AnswerCall());
            Assert.True(plugin.DropCall());
            Assert.Empty(StandInServer.QueueOf(Environment.UserName));
            Assert.True(plugin.MakeCall("0401234"));
            // A placed call shows up as the one interaction in the user's queue until it is
            // dropped.
            Assert.Single(StandInServer.QueueOf(Environment.UserName));
            Assert.True(plugin.DropCall());
            Assert.Empty(StandInServer.QueueOf(Environment.UserName));
            // a late change of the ended first call while idle does not make it the tracked call:
            // the next incoming call is offered
            StandInServer.Changed(firstCall, InteractionAttributeName.Capabilities);
            StandInServer.Ring(Environment.UserName, "0307654", "Second");
            Assert.True(plugin.CallActive);
            Assert.True(plugin.DropCall());
            Assert.Empty(StandInServer.QueueOf(Environment.UserName));
            plugin.ShutDown();

            string user = Environment.UserName;
            // Handles are removed from the "new" entries. Each drop yields two Disconnected
            // states, and the answered call's info carries empty caller and called fields. An
            // incoming call is reported as offering, info and then new, while a placed call is
            // reported as new and then info with the user before the number.
            Assert.Equal(new[]
            {
                LineCallState.Offering.ToString(), "info 0301234 " + user, "new",
                LineCallState.Connected.ToString(), "info  ",
                LineCallState.Disconnected.ToString(), LineCallState.Disconnected.ToString(),
                "new", "info " + user + " 0401234",
                LineCallState.Disconnected.ToString(), LineCallState.Disconnected.ToString(),
                LineCallState.Offering.ToString(), "info 0307654 " + user, "new",
                LineCallState.Disconnected.ToString(), LineCallState.Disconnected.ToString()
            }, LinePluginSetup.WithoutHandles(events));
        }
    }
}
