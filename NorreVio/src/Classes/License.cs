/*
 * Decides whether the current user holds a valid per-user connector license and reacts in the UI.
 * LicenseInformation asks the managed connection for the license once and caches the result.
 * DoLicenseVerification turns that result into true or false and shows message boxes for expired
 * or unregistered states. StartLicenseCheck runs the verification at startup and shows the
 * LicenseInfo dialog or reports an error on failure. The tick handler repeats the check and runs
 * the exit command when it still fails after the dialog. ShowTrialWindow shows a trial notice with
 * an end date taken from the installation folder.
 */
using ALVORIA.CrmDataProvider.Helper;
using ALVORIA.CrmDataProvider.Licensing;
using System;
using System.Reflection;
using System.Windows;
using ALVORIA.CrmDataProvider.Forms;
using ALVORIA.CrmDataProvider.Titan.Settings;
using NorreVio.Controller;
using System.Windows.Threading;
using NorreVio.ViewModel;
using NorreVio.InfoWindow;
using System.IO;
using System.Windows.Forms;
using ALVORIA.CrmDataProvider;

namespace NorreVio.Classes
{
    public class License
    {
        /// <summary>
        /// Set only after a successful license call, so a failed attempt is retried on the next
        /// read of LicenseInformation.
        /// </summary>
        private bool _licenseInformationIsSet = false;
        private LicenseResult _licenseInformation;
        private bool _isLicenseValid;

        public bool IsLicenseValid
        {
            get
            {
                return _isLicenseValid;
            }
            set
            {
                _isLicenseValid = value;
            }
        }

        public LicenseResult LicenseInformation
        {
            get
            {
                // Once cached, every later read, including the tick handler's recheck, reuses the
                // same result without contacting the server again.
                if (!_licenseInformationIsSet)
                {
                    // A missing new_phonecallcache metadata entry aborts before the license call;
                    // the catch then wraps that exception in a second CustomException with the
                    // same code.
                    try
                    {
                        //check if all entities metas are set ... or abort to prevent an error
                        if (UIController.Instance.MyMetaDataCollection["new_phonecallcache"] == null)
                            throw new CustomException(9874642, "LicenseVerificationFailed ", null);

                        _licenseInformation = UIController.Instance.ManagedConnection.CheckLicense(eProduct.ConnectorPerUser, Assembly.GetExecutingAssembly());
                    }
                    catch (Exception ex)
                    {
                        throw new CustomException(9874642, "LicenseVerificationFailed ", ex);
                    }
                    _licenseInformationIsSet = true;
                }
                return _licenseInformation;
            }
        }

        internal void StartLicenseCheck()
        {
            // In offline mode no check runs and IsLicenseValid keeps its default of false.
            if (ALVORIA.CrmDataProvider.Helper.InitParameters.IsCrmOffline)
            {
                return;
            }
            try
            {
                IsLicenseValid = DoLicenseVerification();

                if (!IsLicenseValid)
                {
                    // A granted count of int.MaxValue raises error 42 instead of showing the
                    // license dialog; the catch below hands it to ShowException.
                    if (LicenseInformation.GrantedPerUserLicences == int.MaxValue)
                    {
                        throw new CustomException(42,
                            "LicenseNotGranted" + Environment.NewLine);
                    }

                    LicenseInfo licenseInfo = new LicenseInfo(LicenseInformation);
                    licenseInfo.ShowDialog();
                }
                else
                {
                    // A valid license creates a timer with a 12-hour interval and attaches
                    // LicenseCheckAfterStart_Tick as its handler.
                    var timer = new DispatcherTimer();
                    timer.Interval = new TimeSpan(12, 0, 0);
                    timer.Tick += LicenseCheckAfterStart_Tick;
                }
            }
            catch (Exception ex)
            {
                ViewModelLocator.MainStatic.ShowException(ex);
            }
        }

        /// <summary>
        /// shows the trial version information
        /// </summary>
        public void ShowTrialWindow()
        {
            if(UIController.Instance.DebugMode)
                UIController.Instance.DebugMsg("License->ShowTrialWindow - entry");

            TrialVersion trial = new TrialVersion();
            // The trial end is the installation folder's creation time plus 14 days, so a folder
            // created on day 1 gives an end on day 15, formatted in the local date style.
            DirectoryInfo info = new DirectoryInfo(RegistryController.Instance.InstallationPath);
            DateTime instDate = info.CreationTime;
            DateTime trialMaxDate = instDate.AddDays(14);
            trial.SetHeaderText("Dies ist eine Testinstallation, bis zum " + trialMaxDate.ToString());
            trial.ShowDialog();
        }

        #region private methods
        /// <summary>
        /// starts the license check
        /// </summary>
        private bool DoLicenseVerification()
        {
            // Checks run in this order: missing result, expired, no license found, user waiting
            // for a license. Any other state counts as valid. Reading LicenseInformation can
            // throw, and that exception reaches the caller.
            try
            {
                if(UIController.Instance.DebugMode)
                    UIController.Instance.DebugMsg("License->DoLicenseVerification - entry");
                
                LicenseResult licenseInformation = LicenseInformation;
                if (licenseInformation == null)
                {
                    return false; // no license found
                }
                if (licenseInformation.LicenseState == LicenseResult.eLicenseStates.Expired)
                {
                    System.Windows.MessageBox.Show("Ihre Lizenz ist abgelaufen. Bitte wenden Sie sich an den Installateur. (Program has been stopped)");
                    return false;
                }
                // No license found returns false without a message; StartLicenseCheck then shows
                // the license dialog.
                if (licenseInformation.LicenseState == LicenseResult.eLicenseStates.NoLicenseFound)
                {
                    return false;
                }
                
                if (LicenseInformation.UserAccessState == LicenseResult.eUserAccessStatus.WaitingForLicense)
                {
                    System.Windows.Forms.MessageBox.Show("Ihr Benutzer ist nicht registriert. Bitte wenden Sie sich an den Administrator." + LicenseInformation.LicenseMessage, "Lizenz", MessageBoxButtons.OK);
                    return false;
                }
                
                if(UIController.Instance.DebugMode)
                    UIController.Instance.DebugMsg("License->DoLicenseVerification - exit (not verified)");

                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        private void LicenseCheckAfterStart_Tick(object sender, EventArgs e)
        {
            // Rechecks against the cached LicenseInformation. On failure it shows the dialog and
            // checks once more. If that also fails, it shows a second dialog and then runs the
            // application exit command.
            IsLicenseValid = DoLicenseVerification();

            if (!IsLicenseValid)
            {
                LicenseInfo licenseInfo = new LicenseInfo(LicenseInformation);
                licenseInfo.ShowDialog();
                IsLicenseValid = DoLicenseVerification();
                if (!IsLicenseValid)
                {
                    LicenseInfo licenseInfo2 = new LicenseInfo(LicenseInformation);
                    licenseInfo2.ShowDialog();
                    ViewModelLocator.MainStatic.ApplicationExitCommand.Execute(null);
                }
            }
        }
        #endregion
    }
}
