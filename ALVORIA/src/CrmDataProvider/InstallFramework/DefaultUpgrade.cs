using ALVORIA.CrmDataProvider.InstallFramework.InfoContainer;

namespace ALVORIA.CrmDataProvider.InstallFramework.TemplateClasses
{
    /// <summary>
    /// The installer's backup step: InstallManager.Backup calls it.
    /// </summary>
    public abstract class DefaultBackup
    {
        public abstract DefaultBackupContainer OnApplicationBackupStart();
    }

    /// <summary>
    /// The installer's upgrade step: InstallManager.Upgrade calls it, then raises OnUpgradeFinished.
    /// </summary>
    public abstract class DefaultUpgrade
    {
        public abstract DefaultInstallContainer OnApplicationUpgradeStart();
    }
}
