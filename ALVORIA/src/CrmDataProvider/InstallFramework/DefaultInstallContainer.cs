using ALVORIA.CrmDataProvider.Titan.Settings;

namespace ALVORIA.CrmDataProvider.InstallFramework.InfoContainer
{
    /// <summary>
    /// What a backup is made for.
    /// </summary>
    public class DefaultBackupContainer
    {
        public eProduct InstallProduct { get; set; }
        public eProductType InstallProductType { get; set; }
    }

    /// <summary>
    /// What an install or upgrade works on: the product, its folder and what it needs.
    /// </summary>
    public class DefaultInstallContainer : DefaultBackupContainer
    {
        public string ConfigPath { get; set; }
        public string InstallLocation { get; set; }
        public bool RequiresPlugins { get; set; }
        public bool RequiresCRMConnection { get; set; }
        public bool SilentInstall { get; set; }
    }
}
