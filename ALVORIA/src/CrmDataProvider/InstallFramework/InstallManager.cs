using System;
using ALVORIA.CrmDataProvider.InstallFramework.TemplateClasses;
using ALVORIA.CrmDataProvider.PerfectCoding;

namespace ALVORIA.CrmDataProvider.InstallFramework
{
    /// <summary>
    /// Runs the installer's backup and upgrade steps: it asks the installer's template object what
    /// to do (its container), and tells it when the upgrade is done. Results are installer exit
    /// codes: 0 on success, -42 on failure.
    /// </summary>
    public class InstallManager
    {
        public static InstallManager Instance { get; } = new InstallManager();

        /// <summary>
        /// Unattended: nothing may wait for a person.
        /// </summary>
        public static bool RunSilent { get; set; }

        /// <summary>
        /// Raised when an upgrade has run; the installer then puts back older files and registers
        /// its plug-ins again.
        /// </summary>
        public event Action OnUpgradeFinished;

        public int Backup(DefaultBackup backup)
        {
            try
            {
                var container = backup.OnApplicationBackupStart();
                Debugger.StaticDebugger.Information("Backup done: " + container.InstallProduct);
                return 0;
            }
            catch (Exception e)
            {
                Debugger.StaticDebugger.Error("Backup failed", e);
                return -42;
            }
        }

        public int Upgrade(DefaultUpgrade upgrade)
        {
            try
            {
                var container = upgrade.OnApplicationUpgradeStart();
                Debugger.StaticDebugger.Information("Upgrade of " + container.InstallProduct + " in " + container.InstallLocation);
                if (container.RequiresCRMConnection)
                    ManagedConnection.GetManagedConnection(container.InstallProduct, container.InstallProductType, true);
                OnUpgradeFinished?.Invoke();
                return 0;
            }
            catch (Exception e)
            {
                Debugger.StaticDebugger.Error("Upgrade failed", e);
                return -42;
            }
        }
    }
}
