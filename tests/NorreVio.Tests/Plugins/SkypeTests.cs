/*
 * Checks the Skype plug-in through the SkypeClient instance. Each test loads the plug-in from the
 * selector's config string with default ticked, records its events and initializes it. An incoming
 * call is offered before its new-call event, then answered and dropped. A second outgoing call
 * while one is active is refused, and do-not-disturb refuses an incoming ring. Unticking
 * chkEnabled on the settings page disables the plug-in on Save.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ALVORIA.PluginInterfaces.Interfaces;
using SkypeApi;
using Xunit;

namespace NorreVio.Tests.Plugins
{
    public class SkypeTests
    {
        /// <summary>
        /// Only the file name is passed, since Load combines it with the bin folder. Recording
        /// starts before Initialize, so events raised while starting are captured as well.
        /// </summary>
        private static ILinePlugin LoadFromSelector(out List<string> events)
        {
            // The installer page's config string is what PluginManager splits into path and type.
            var selector = new ALVORIA.SkypeWrapper.ucSkypeSelector(Path.Combine(PluginLoading.BinFolder, "SKYPEWrapper.dll"), "ALVORIA.SkypeWrapper.SkypeWrapper");
            ((CheckBox)selector.Controls["chkDefault"]).Checked = true;
            var values = selector.GetConfigString().Split('|');
            // After path and type come not disabled and default interface, the latter from the
            // ticked chkDefault.
            Assert.Equal(new[] { "False", "True" }, values.Skip(2));
            var plugin = PluginLoading.Load(Path.GetFileName(values[0]), values[1], new TestTeleHandler());
            plugin.PluginSettings = selector.GetConfigString();
            events = PluginLoading.Record(plugin);
            Assert.True(plugin.Initialize(null));
            return plugin;
        }

        private static string[] States(params LineCallState[] states) => states.Select(s => s.ToString()).ToArray();

        [Fact]
        public void IncomingCallIsOfferedAnsweredAndDropped()
        {
            var plugin = LoadFromSelector(out var events);
            Assert.True(plugin.IsDefaultInterface);
            SkypeClient.Instance.IncomingCall("+4930123", "Ada");
            Assert.True(plugin.AnswerCall());
            Assert.True(plugin.DropCall());
            // offered before the new call, so the host takes it as incoming
            Assert.Equal(LineCallState.Offering.ToString(), events[0]);
            Assert.StartsWith("new ", events[1]);
            Assert.Equal(new[] { "info +4930123 " }.Concat(States(LineCallState.Connected, LineCallState.Disconnected)), events.Skip(2));
            Assert.False(plugin.CallActive);
            plugin.ShutDown();
        }

        [Fact]
        public void OutgoingCallConnectsWhenTheFarEndAcceptsAndDoNotDisturbRefusesRinging()
        {
            var plugin = LoadFromSelector(out var events);
            Assert.True(plugin.MakeCall("0301234"));
            // The first call is still active, so a second MakeCall is refused with false.
            Assert.False(plugin.MakeCall("0305678"));
            SkypeClient.Instance.ActiveCalls.Single().Accept();
            Assert.True(plugin.DropCall());
            // With new and info events filtered out, only state changes remain: Dialing on
            // MakeCall, Connected when the far end accepts, Disconnected on drop.
            Assert.Equal(States(LineCallState.Dialing, LineCallState.Connected, LineCallState.Disconnected), events.Where(e => !e.StartsWith("new") && !e.StartsWith("info")));

            plugin.SetDND(true);
            var call = SkypeClient.Instance.IncomingCall("+4930999", "Bob");
            Assert.Equal(CallStatus.Refused, call.Status);
            Assert.False(plugin.CallActive);
            plugin.ShutDown();
        }

        [Fact]
        public void ConfigPageSavesTheFlagsToThePlugin()
        {
            var plugin = LoadFromSelector(out _);
            plugin.IsDefaultInterface = false;
            var page = (UserControl)plugin.GetConfigControl();
            ((CheckBox)page.Controls.Find("chkEnabled", true)[0]).Checked = false;
            ((IPluginConfiguration)page).Save();
            // Changed is read after Save and is still true, so Save does not reset it.
            Assert.True(((IPluginConfiguration)page).Changed);
            Assert.True(plugin.Disabled);
            plugin.ShutDown();
        }
    }
}
