/*
 * Checks the installer program and the program's plug-in loading against each other. Most tests
 * run the installer under Mono with a private registry from MonoRegistry, then read what it wrote
 * from the folders Mono keeps per key. The first test copies those values into this process's own
 * registry so that the PluginManager of UIController.Instance loads them. The dialog tests build
 * the installer's plug-in form in process and write straight to that registry, so they put back
 * what they change; the shared collection runs them one at a time.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ALVORIA.CrmDataProvider.DPController;
using ALVORIA.PluginInterfaces.Interfaces;
using Microsoft.Win32;
using NorreVio.Controller;
using NorreVio.Tests.Plugins;
using Xunit;

namespace NorreVio.Tests.Installer
{
    [Collection("NorreVio host")]
    public class InstallerTests
    {
        /// <summary>
        /// Root is used two ways: as a key path for Registry in this process, and through
        /// MonoRegistry.Key, which lowercases it and turns backslashes into slashes to find the
        /// child process's folder.
        /// </summary>
        static readonly string Root = DPRegistryController.ApplicationRegistryRoot;
        static readonly string Bin = PluginLoading.BinFolder;

        [Fact]
        public void SilentInstall_WritesPluginValuesThatPluginManagerLoads()
        {
            using (var registry = new MonoRegistry())
            {
                // the unattended install imports the profile and the list of plug-ins to load
                var regFile = Path.Combine(registry.Root, "install.reg");
                // A .reg file in the registry editor's format: PluginsToLoad names plug-ins split
                // by '|', and a name may have its own value of DLL path, type name and two flags,
                // also split by '|'; only Simulation gets one here.
                File.WriteAllLines(regFile, new[]
                {
                    "Windows Registry Editor Version 5.00",
                    @"[HKEY_CURRENT_USER\Software\ALVORIA\NorreVio]",
                    "\"ActiveProfile\"=\"Installer\"",
                    "\"PluginsToLoad\"=\"ATAPI|Simulation\"",
                    "\"Simulation\"=\"" + LinePluginSetup.DllPath("SimulationWrapper.dll") + "|ALVORIA.SimulationWrapper.SimulationWrapper|False|False\"",
                    @"[HKEY_CURRENT_USER\Software\ALVORIA\NorreVio\Profiles\Installer]",
                    "\"CrmServerName\"=\"local://installer\""
                });
                try
                {
                    // The child must exit with 0, and its logs are deleted even when it fails, so
                    // they don't stay in the shared bin folder.
                    Assert.Equal(0, registry.Run("ti_inst.exe", "install", "0", "0", Bin, regFile, "/silent"));
                }
                finally
                {
                    // the install logs into the install folder
                    File.Delete(Path.Combine(Bin, "InstallerDebug.txt"));
                    File.Delete(Path.Combine(Bin, "Setup-whole-sessions.txt"));
                }
                Assert.Equal(Bin, registry.Value("LocalMachine", Root, "InstallationPath"));

                // NorreVio's PluginManager loads them: the list and each value, the user's before the machine's
                string Read(string name) => registry.Value("CurrentUser", Root, name) ?? registry.Value("LocalMachine", Root, name);
                string[] names = Read(RegistryController.PluginsToLoad).Split('|');
                // The child wrote to Mono's files under its own HOME, not to this process's
                // registry, so the list and each named value are copied into the application key
                // here. The file gives ATAPI no value, so that one has to come from the install; a
                // null from Read would make SetValue throw.
                using (var key = Registry.CurrentUser.CreateSubKey(Root))
                    foreach (var name in names.Concat(new[] { RegistryController.PluginsToLoad }))
                        key.SetValue(name, Read(name));
                try
                {
                    UIController.Instance.PluginManager.RegisterAllPlugins(new TestTeleHandler(), "30");
                    Assert.Equal(new[] { "ALVORIA.ATAPIWrapper.ATAPIWrapper", "ALVORIA.SimulationWrapper.SimulationWrapper" },
                        UIController.Instance.PluginManager.RegisteredPlugins.Select(p => p.GetType().FullName));
                }
                finally
                {
                    // Removes the copied values (false ignores a missing one) and empties both
                    // plug-in lists of the singleton, so a later test starts without these
                    // plug-ins.
                    using (var key = Registry.CurrentUser.CreateSubKey(Root))
                        foreach (var name in names.Concat(new[] { RegistryController.PluginsToLoad }))
                            key.DeleteValue(name, false);
                    UIController.Instance.PluginManager.RegisteredPlugins.Clear();
                    UIController.Instance.PluginManager.AllPlugins.Clear();
                }
            }
        }

        [Fact]
        public void Backup_ThenUpgrade_RestoresRemovedApplicationKey()
        {
            using (var registry = new MonoRegistry())
            {
                Directory.CreateDirectory(registry.Key("CurrentUser", Root));
                File.WriteAllText(Path.Combine(registry.Key("CurrentUser", Root), "values.xml"),
                    "<values><value name=\"PluginsToLoad\" type=\"string\">Simulation</value></values>");
                Assert.Equal(0, registry.Run("ti_inst.exe", "backup", Bin));

                // the older version's uninstall removed the application key
                Directory.Delete(registry.Key("CurrentUser", Root), true);
                // Upgrade has to bring the key back from the backup taken above, or the value read
                // next is null.
                Assert.Equal(0, registry.Run("ti_inst.exe", "upgrade", Bin, "/silent"));
                Assert.Equal("Simulation", registry.Value("CurrentUser", Root, "PluginsToLoad"));
            }
        }

        [Fact]
        public void Upgrade_KeepsThePluginsChosenBefore()
        {
            using (var registry = new MonoRegistry())
            {
                Directory.CreateDirectory(registry.Key("CurrentUser", Root));
                Directory.CreateDirectory(registry.Key("LocalMachine", Root));
                // Only the machine hive holds a value, in the values.xml shape Mono reads; an
                // upgrade without /silent must leave it as it was.
                File.WriteAllText(Path.Combine(registry.Key("LocalMachine", Root), "values.xml"),
                    "<values><value name=\"Plugins\" type=\"string\">UBITY</value></values>");
                Assert.Equal(0, registry.Run("ti_inst.exe", "upgrade", Bin));
                Assert.Equal("UBITY", registry.Value("LocalMachine", Root, "Plugins"));
            }
        }

        [Fact]
        public void PluginDialog_StoresCheckedPluginsAsPluginManagerReadsThem()
        {
            // The dialog writes to this process's machine hive, not to a MonoRegistry, so the old
            // list is saved here and restored in the finally, or removed when there was none.
            string before = (string)Registry.LocalMachine.OpenSubKey(Root)?.GetValue(RegistryController.PluginsToLoad);
            try
            {
                using (var dialog = new TIInst.FrmRegisterPlugins())
                {
                    string sim = LinePluginSetup.DllPath("SimulationWrapper.dll"), skype = LinePluginSetup.DllPath("SKYPEWrapper.dll");
                    dialog.AddPlugin("Simulation", sim, "Simulation", LinePluginSetup.Create<ISetupPlugin>("SimulationWrapper.dll", "ALVORIA.SimulationWrapper.ucSimSelector", sim, "ALVORIA.SimulationWrapper.SimulationWrapper"));
                    dialog.AddPlugin("Skype", skype, "SKYPE", LinePluginSetup.Create<ISetupPlugin>("SKYPEWrapper.dll", "ALVORIA.SkypeWrapper.ucSkypeSelector", skype, "ALVORIA.SkypeWrapper.SkypeWrapper"));
                    dialog.SelectLine(0);
                    dialog.Controls.OfType<CheckedListBox>().Single().SetItemChecked(0, true);
                    dialog.StorePlugins();

                    // Only the checked Simulation entry is stored; the unchecked second plug-in
                    // appears neither in the registry list nor in the dialog's Plugins.
                    Assert.Equal("Simulation", Registry.LocalMachine.OpenSubKey(Root).GetValue(RegistryController.PluginsToLoad));
                    Assert.Equal(new[] { "Simulation" }, dialog.Plugins.AllKeys);
                    Assert.Equal("ALVORIA.SimulationWrapper.SimulationWrapper", LinePluginSetup.Register(dialog.Plugins["Simulation"], new TestTeleHandler()).GetType().FullName);
                }
            }
            finally
            {
                using (var key = Registry.LocalMachine.CreateSubKey(Root))
                    if (before == null) key.DeleteValue(RegistryController.PluginsToLoad, false); else key.SetValue(RegistryController.PluginsToLoad, before);
            }
        }

        // A setup page wider than the dialog's panel (DorroNo's) keeps its size, and the panel
        // scrolls to its boxes.
        [Fact]
        public void PluginDialog_ScrollsToTheWholeSetupPage()
        {
            using (var dialog = new TIInst.FrmRegisterPlugins())
            {
                string dll = LinePluginSetup.DllPath("DorroNoWrapper.dll");
                var selector = LinePluginSetup.Create<ISetupPlugin>("DorroNoWrapper.dll", "ALVORIA.DorroNoWrapper.SetupControl.ucTapiSelector", dll, "ALVORIA.DorroNoWrapper.DorroNoCtrl", Root);
                dialog.AddPlugin("DorroNo", dll, "DorroNo", selector);
                // The form is shown and its messages pumped so that selecting the line lays out
                // the page in the panel before any size is measured.
                dialog.Show();
                dialog.SelectLine(0);
                Application.DoEvents();
                Panel panel = dialog.Controls.OfType<Panel>().Single();
                Control page = selector.UserCtrl(), areaCode = LinePluginSetup.Find<TextBox>(page, "txtBxAreaCode");
                Assert.True(page.Width > panel.ClientSize.Width);
                panel.AutoScrollPosition = new System.Drawing.Point(page.Width, 0); // the user scrolls right
                // The area-code box's rectangle goes from its client area to screen to panel
                // coordinates, and must fall inside the panel's visible client area.
                Assert.True(panel.ClientRectangle.Contains(panel.RectangleToClient(areaCode.RectangleToScreen(areaCode.ClientRectangle))));
            }
        }
    }
}
