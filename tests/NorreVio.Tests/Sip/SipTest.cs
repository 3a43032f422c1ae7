using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Threading;
using ALVORIA.CrmDataProvider.DPController;
using ALVORIA.PluginInterfaces.Interfaces;
using Microsoft.Win32;
using Xunit;

namespace NorreVio.Tests.Sip
{
    /// <summary>
    /// The SIP plug-in tests share the in-process PBX of the Ozeki stand-in: one at a time.
    /// </summary>
    [CollectionDefinition("Sip", DisableParallelization = true)]
    public class SipCollection { }

    /// <summary>
    /// Settings under the application root; the values whose names start with one of the
    /// prefixes are removed again on Dispose.
    /// </summary>
    public sealed class SipRegistry : IDisposable
    {
        private readonly string[] prefixes;
        public SipRegistry(params string[] prefixes) { this.prefixes = prefixes; }
        private static RegistryKey Key() => Registry.CurrentUser.CreateSubKey(DPRegistryController.ApplicationRegistryRoot);

        public SipRegistry Set(string name, object value)
        {
            using (var key = Key()) key.SetValue(name, value);
            return this;
        }

        public string Get(string name)
        {
            using (var key = Key()) return key.GetValue(name)?.ToString();
        }

        public void Dispose()
        {
            using (var key = Key())
                foreach (var name in key.GetValueNames().Where(n => prefixes.Any(p => n.StartsWith(p, StringComparison.OrdinalIgnoreCase))))
                    key.DeleteValue(name);
        }
    }

    public static class SipTest
    {
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// The registry entry the plug-in's installer page (an ISetupPlugin in the plug-in's DLL)
        /// hands the installer, for the plug-in class's full name.
        /// </summary>
        public static string InstallerEntry(string dll, string selectorType, string pluginType)
        {
            var path = Path.Combine(PluginLoading.BinFolder, dll);
            var selector = (ISetupPlugin)Activator.CreateInstance(Assembly.LoadFile(path).GetType(selectorType, true),
                path, pluginType, DPRegistryController.ApplicationRegistryRoot);
            return selector.GetConfigString();
        }

        /// <summary>
        /// Stores the entry under its name and loads the plug-in from what is read back, split as
        /// PluginManager.RegisterAllPlugins splits it.
        /// </summary>
        public static ILinePlugin LoadFromEntry(SipRegistry registry, string name, string entry, IKDTeleHandler host)
        {
            // NorreVio runs from bin/, where the plug-ins' own dependencies (Newtonsoft.Json) lie.
            AppDomain.CurrentDomain.AssemblyResolve -= FromBin;
            AppDomain.CurrentDomain.AssemblyResolve += FromBin;
            registry.Set(name, entry);
            var values = registry.Get(name).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            var plugin = PluginLoading.Load(values[0], values[1], host);
            plugin.PluginSettings = entry;
            return plugin;
        }

        private static Assembly FromBin(object sender, ResolveEventArgs args)
        {
            var path = Path.Combine(PluginLoading.BinFolder, new AssemblyName(args.Name).Name + ".dll");
            return File.Exists(path) ? Assembly.LoadFrom(path) : null;
        }

        /// <summary>
        /// Waits at most the given time for the condition, running this thread's dispatcher
        /// meanwhile, so the plug-ins' DispatcherTimers tick as under the host's UI thread.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int milliseconds = 5000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            var frame = new DispatcherFrame();
            var poll = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(20) };
            poll.Tick += (s, e) => { if (condition() || DateTime.UtcNow > end) { poll.Stop(); frame.Continue = false; } };
            poll.Start();
            Dispatcher.PushFrame(frame);
            return condition();
        }

        /// <summary>
        /// Opens the plug-in's settings page in a form, lets edit change it, saves it.
        /// </summary>
        public static void EditAndSave(ILinePlugin plugin, Action<Control> edit)
        {
            var page = plugin.GetConfigControl();
            using (var form = new Form())
            {
                form.Controls.Add((Control)page);
                form.Show();
                edit((Control)page);
                page.Save();
            }
        }

        public static void SetText(Control page, string name, string text) => ((TextBox)page.Controls.Find(name, true).Single()).Text = text;
    }
}
