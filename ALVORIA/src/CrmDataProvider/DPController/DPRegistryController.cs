using System;
using System.IO;
using System.Reflection;
using ALVORIA.CrmDataProvider.Titan.Settings;
using Microsoft.Win32;

namespace ALVORIA.CrmDataProvider.DPController
{
    /// <summary>
    /// Where the program, its installer and its plug-ins keep their settings in the registry. Every
    /// product of the suite shares the one application key, so what the installer writes is what the
    /// program reads.
    /// </summary>
    public partial class DPRegistryController
    {
        public enum eRegHives
        {
            CurrentUser = 0,
            LocalMachine = 1,
#pragma warning disable CA1069
            CURRENT_USER = CurrentUser,
            LOCAL_MACHINE = LocalMachine
#pragma warning restore CA1069
        }

        public static DPRegistryController Instance { get; } = new DPRegistryController();

        public static eProduct Product { get; set; }
        public static eProductType ProductType { get; set; }

        /// <summary>
        /// The application key below HKEY_CURRENT_USER and HKEY_LOCAL_MACHINE.
        /// </summary>
        public static string ApplicationRegistryRoot => @"Software\ALVORIA\NorreVio";

        /// <summary>
        /// The key that low-integrity processes (the URL handler started by a browser) may write.
        /// </summary>
        public static string ApplicationRegistryRootAppDataLow => @"Software\AppDataLow\Software\ALVORIA\NorreVio";

        /// <summary>
        /// Below ApplicationRegistryRootAppDataLow: the click-to-dial requests.
        /// </summary>
        public static string AdToolsSubKeyPath => @"\OutBoundCall";

        public static string AdToolsLegacySubKeyPath => @"\AdTools";

        /// <summary>
        /// The install folder the installer wrote as InstallationPath (user key first, then machine
        /// key); without one, the folder of the running program.
        /// </summary>
        public static string ApplicationInstallationPath
        {
            get
            {
                var path = ReadValue(Registry.CurrentUser, "InstallationPath") ?? ReadValue(Registry.LocalMachine, "InstallationPath");
                if (string.IsNullOrEmpty(path))
                    path = Path.GetDirectoryName((Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location);
                return path;
            }
        }

        /// <summary>
        /// The name of the CRM connection profile in use.
        /// </summary>
        public static string ActiveProfile => ReadValue(Registry.CurrentUser, "ActiveProfile") ?? ReadValue(Registry.LocalMachine, "ActiveProfile") ?? string.Empty;

        /// <summary>
        /// The key the settings of this instance are read from and written to.
        /// </summary>
        public string RegistryRoot { get; set; } = ApplicationRegistryRoot;

        private static string ReadValue(RegistryKey hive, string name)
        {
            using (var key = hive.OpenSubKey(ApplicationRegistryRoot))
                return key?.GetValue(name)?.ToString();
        }
    }
}
