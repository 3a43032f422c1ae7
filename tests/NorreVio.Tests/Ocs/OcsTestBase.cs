using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ALVORIA.PluginInterfaces.Interfaces;
using Microsoft.Office.Interop.UccApi;
using Microsoft.Win32;
using Xunit;

namespace NorreVio.Tests.Ocs
{
    [CollectionDefinition("Ocs", DisableParallelization = true)]
    public class OcsCollection { }

    /// <summary>
    /// The OCS plug-in against the UCC stand-in: the account alice/secret on the stand-in server,
    /// the plug-in registered through its installer page and loaded from that registry entry the
    /// way PluginManager loads it. Registry values the plug-in writes are removed afterwards.
    /// </summary>
    [Collection("Ocs")]
    public abstract class OcsTestBase : IDisposable
    {
        protected const string TypeName = "ALVORIA.OCSWrapper.OCSWrapper";
        protected readonly TestTeleHandler Host = new TestTeleHandler();
        protected readonly List<LineCallState> States = new List<LineCallState>();
        protected readonly List<string> Notes = new List<string>();
        /// <summary>The page's SIP URL and country code; a test may change them before installing.</summary>
        protected string SipUrl = "sip:alice", CountryCode = "0049";
        private readonly string[] valuesBefore;

        protected OcsTestBase()
        {
            UccServer.Reset();
            UccServer.AddUser("alice", "secret");
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Host.ApplicationRegistryRoot()))
                valuesBefore = key.GetValueNames();
        }

        public void Dispose()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Host.ApplicationRegistryRoot()))
                foreach (string name in key.GetValueNames().Except(valuesBefore).Where(n => n == "OCS" || Regex.IsMatch(n, @"^S\d+$")))
                    key.DeleteValue(name);
        }

        /// <summary>Fills the installer page the plug-in hands out and stores it.</summary>
        protected ISetupPlugin FillInstallerPage(string password, bool enabled = true)
        {
            ISetupPlugin page = PluginLoading.Load("OCSClient.dll", TypeName, Host).GetSetupPlugin();
            Set(page, "txtDomain", "alice");
            Set(page, "txtPassword", password);
            Set(page, "txtFileLocation", "example.org");
            Set(page, "txtLogin", "pool.example.org");
            Set(page, "txtCompany", "+4930123");
            Set(page, "txtSipUrl", SipUrl);
            Set(page, "txtAddress", CountryCode);
            Set(page, "txtDescription", "1");
            // Ticking "enabled" asks whether to register on this workstation; the test answers as
            // "No" would, by ticking it without that question.
            var box = Field<CheckBox>(page, "chkPlugin");
            var ask = (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), page, page.GetType().GetMethod("chkPlugin_CheckedChanged", BindingFlags.Instance | BindingFlags.NonPublic));
            box.CheckedChanged -= ask;
            box.Checked = enabled;
            box.CheckedChanged += ask;
            page.StoreSelection(page.RegistryRoot);
            return page;
        }

        /// <summary>
        /// Installs with the installer page, writes the plug-in's registry entry as the installer
        /// does, and loads the plug-in from that entry the way PluginManager does.
        /// </summary>
        protected ILinePlugin Install(string password = "secret", bool enabled = true)
        {
            FillInstallerPage(password, enabled);
            // The installer writes OCS's value itself: <dll>|<class>|<disabled>|<default>.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Host.ApplicationRegistryRoot()))
                key.SetValue("OCS", System.IO.Path.Combine(PluginLoading.BinFolder, "OCSClient.dll") + "|" + TypeName + "|" + !enabled + "|False");
            string entry;
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Host.ApplicationRegistryRoot()))
                entry = (string)key.GetValue("OCS");
            string[] values = entry.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            ILinePlugin plugin = PluginLoading.Load(values[0], values[1], Host);
            plugin.PluginSettings = entry;
            plugin.BeforeDial += (p, number) => number;
            plugin.AppNewCall += id => { };
            plugin.OnCallStateInfoEvent += (id, caller, callerName, called, calledName, connected, redirected) => { };
            plugin.OnCallStateEvent += (id, state) => States.Add(state);
            plugin.OnUserNotify += (p, msg, isError) => Notes.Add(msg);
            return plugin;
        }

        /// <summary>Installs, loads and starts the plug-in as the host does for an enabled plug-in.</summary>
        protected ILinePlugin SignIn()
        {
            ILinePlugin plugin = Install();
            Assert.False(plugin.Disabled);
            plugin.Initialize(null);
            Assert.True(plugin.PluginReady);
            return plugin;
        }

        protected static T Field<T>(object owner, string name)
            => (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);

        protected static void Set(object page, string textBox, string text) => Field<TextBox>(page, textBox).Text = text;
    }
}
