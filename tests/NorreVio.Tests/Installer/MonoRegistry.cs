using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace NorreVio.Tests.Installer
{
    /// <summary>
    /// Runs a program of bin/ under Mono with a registry of its own (HOME, MONO_REGISTRY_PATH and
    /// the temp folder below a fresh folder), and reads what it wrote there (Mono keeps a key as a
    /// folder, its values in values.xml).
    /// </summary>
    public sealed class MonoRegistry : IDisposable
    {
        public readonly string Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "nv-registry-" + Guid.NewGuid().ToString("N"))).FullName;

        public int Run(string exe, params string[] args)
        {
            var info = new ProcessStartInfo("mono", string.Join(" ", new[] { Path.Combine(PluginLoading.BinFolder, exe) }.Concat(args).Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false
            };
            info.EnvironmentVariables["HOME"] = Root;
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Root, "machine");
            info.EnvironmentVariables["TMPDIR"] = Root;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var process = Process.Start(info))
            {
                if (!process.WaitForExit(60000))
                {
                    process.Kill();
                    throw new TimeoutException(exe + " did not end");
                }
                return process.ExitCode;
            }
        }

        /// <summary>The folder of a key; hive is CurrentUser, LocalMachine or ClassesRoot.</summary>
        public string Key(string hive, string key) =>
            Path.Combine(Root, hive == "CurrentUser" ? ".mono/registry" : "machine", hive, key.Replace('\\', '/').ToLowerInvariant());

        public string Value(string hive, string key, string name)
        {
            var file = Path.Combine(Key(hive, key), "values.xml");
            return File.Exists(file)
                ? XDocument.Load(file).Root.Elements("value").Where(v => (string)v.Attribute("name") == name).Select(v => v.Value).FirstOrDefault()
                : null;
        }

        public void Dispose() => Directory.Delete(Root, true);
    }
}
