/*
 * Backs up the application's registry settings through the install framework. The constructor
 * records the install path, and StartBackup hands this object to InstallManager.Instance.Backup
 * and returns its int result. The OnApplicationBackupStart override backs up the local-machine and
 * current-user hives and returns a container naming the install console as product.
 */
namespace TIInst
{
    public class Backup : ALVORIA.CrmDataProvider.InstallFramework.TemplateClasses.DefaultBackup
    {
        #region class parameters
        private string _mApplicationInstallationPath;
        #endregion

        #region public parameters
        public string ApplicationInstallationPath
        {
            get { return _mApplicationInstallationPath; }
            set { _mApplicationInstallationPath = value; }
        }
        #endregion

        #region constructor
        public Backup(string inApplicationInstallationPath)
        {
            ApplicationInstallationPath = inApplicationInstallationPath;
        }
        #endregion

        /// <summary>
        /// Returns exactly what InstallManager.Instance.Backup gives for this instance; no check is
        /// made here.
        /// </summary>
        public int StartBackup()
        {
            return ALVORIA.CrmDataProvider.InstallFramework.InstallManager.Instance.Backup(this);

        }

        public override ALVORIA.CrmDataProvider.InstallFramework.InfoContainer.DefaultBackupContainer OnApplicationBackupStart()
        {
            ALVORIA.CrmDataProvider.InstallFramework.InfoContainer.DefaultBackupContainer backupinfocontainer = new ALVORIA.CrmDataProvider.InstallFramework.InfoContainer.DefaultBackupContainer();
            backupinfocontainer.InstallProduct = ALVORIA.CrmDataProvider.Titan.Settings.eProduct.InstallConsole;
            backupinfocontainer.InstallProductType = ALVORIA.CrmDataProvider.Titan.Settings.eProductType.Undefined;
            try
            {
                // The static DPRegistryController product settings get the same values as the
                // container before the backups and stay set after return.
                ALVORIA.CrmDataProvider.DPController.DPRegistryController.Product = ALVORIA.CrmDataProvider.Titan.Settings.eProduct.InstallConsole;
                ALVORIA.CrmDataProvider.DPController.DPRegistryController.ProductType = ALVORIA.CrmDataProvider.Titan.Settings.eProductType.Undefined;
                ALVORIA.CrmDataProvider.DPController.DPRegistryController.CreateRegistryBackup(ALVORIA.CrmDataProvider.DPController.DPRegistryController.eRegHives.LOCAL_MACHINE);
                ALVORIA.CrmDataProvider.DPController.DPRegistryController.CreateRegistryBackup(ALVORIA.CrmDataProvider.DPController.DPRegistryController.eRegHives.CURRENT_USER);
            }
            catch { }
            return backupinfocontainer;
        }
    }
}
