using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ALVORIA.PluginInterfaces.Interfaces;
using Xunit;

namespace NorreVio.Tests.Plugins
{
    /// <summary>
    /// Steps of the installer and of NorreVio's PluginManager that the line plug-in tests go through.
    /// </summary>
    public static class LinePluginSetup
    {
        public static string DllPath(string dll) => Path.Combine(PluginLoading.BinFolder, dll);

        /// <summary>Creates a type of the plug-in's assembly, as the installer creates its selector.</summary>
        public static T Create<T>(string dll, string typeName, params object[] args)
        {
            return (T)Activator.CreateInstance(Assembly.LoadFile(DllPath(dll)).GetType(typeName, true), args);
        }

        /// <summary>
        /// Loads the plug-in from a registry value "dllPath|TypeName|..." the way
        /// PluginManager.RegisterAllPlugins and RegisterPlugin do: split, create, initialize, settings.
        /// </summary>
        public static ILinePlugin Register(string registryValue, IKDTeleHandler host)
        {
            string[] values = registryValue.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            ILinePlugin plugin = PluginLoading.Load(values[0], values[1], host);
            Assert.NotNull(plugin);
            plugin.PluginLocation = values[0];
            plugin.PluginTypeName = values[1];
            if (!plugin.Disabled)
                plugin.Initialize(null);
            plugin.PluginSettings = registryValue;
            return plugin;
        }

        public static Form Show(Control control)
        {
            var form = new Form();
            control.Dock = DockStyle.Fill;
            form.Controls.Add(control);
            form.Show();
            Application.DoEvents();
            return form;
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        /// <summary>Waits for a form a plug-in opened on its own thread.</summary>
        public static Form WaitForForm(string typeName)
        {
            for (int i = 0; i < 200; i++)
            {
                var form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().FullName == typeName && f.IsHandleCreated);
                if (form != null)
                    return form;
                Thread.Sleep(50);
            }
            throw new TimeoutException(typeName + " did not open");
        }

        /// <summary>The recorded events with the call handles left out.</summary>
        public static string[] WithoutHandles(System.Collections.Generic.List<string> events)
        {
            return events.Select(e => e.StartsWith("new ") ? "new" : e).ToArray();
        }
    }
}
