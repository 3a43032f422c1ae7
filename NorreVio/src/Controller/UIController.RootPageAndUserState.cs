using System;
using Hardcodet.Wpf.TaskbarNotification;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.Helper;
using ALVORIA.CrmDataProvider.WebService;
using NorreVio.Helper;
using NorreVio.ViewModel;

namespace NorreVio.Controller
{
    /// <summary>
    /// Members the calls, the user state and the tray menu use: the CRM root page, the form
    /// parameter names of the customised activities, and the names under which other parts of
    /// the program know existing members.
    /// </summary>
    public partial class UIController
    {
        /// <summary>
        /// Opens the CRM root page; in the background it opens without being shown.
        /// </summary>
        public void OpenRootPage(CrmProcessPosition position)
        {
            string url = Url.CreateUrlFromRelativeSource(string.Empty, ManagedConnection).ToString();
            ControllerHelper.OpenUrlInInternetExplorer(url, RegistryController.PositionDirection.none, position != CrmProcessPosition.ShowBackground);
        }

        public bool OpenRootPageVisible
        {
            get { return CanConnectCRM; }
        }

        public bool ReallyOpenRootPageVisible
        {
            get { return CanConnectCRM; }
        }

        public ALVORIAWhoAmIResponse CurrentUser
        {
            get { return User; }
        }

        public ManagedConnection CurrentSystem
        {
            get { return ManagedConnection; }
        }

        public TaskbarIcon TaskbarIcon
        {
            get { return ViewModelLocator.MainStatic.TaskbarIconControl; }
        }

        /// <summary>
        /// The user state and phone settings that are written with each user state record.
        /// </summary>
        public UserStateSettings Settings { get; } = new UserStateSettings();

        /// <summary>
        /// Call controller of a phone switch; none is attached in this program.
        /// </summary>
        public ManagedCallController ManagedCallcontroller { get; set; }

        public bool IsIUIproCustomization
        {
            get { return IsObnoNixCustomization; }
        }

        public bool IsLorviBex
        {
            get { return IsSoldeliaGroup; }
        }

        public bool IsLorviBexNote
        {
            get { return IsSoldeliaGroupNote; }
        }

        public int IxnoRix_UnknownStatus
        {
            get { return ClientFirst_UnknownStatus; }
        }

        private void bw_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            NorreVio.DAL.PredictiveDialer.FreeAllMyClaimedCalls();
        }

        private void bw_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                DebugMsgForce("Freeing the claimed power dialer calls failed: " + e.Error.Message);
            }
        }

        // The power dialer appointment entity and its entry type option set, whose labels give
        // the ClientFirst statuses.
        private const string ALVORIA_PDLAPPOINTMENT = "alvoria_pdlappointment";
        private const string PICKLISTENTRYTYPE_PDL = "alvoria_entrytype";

        // Field names that prefill a new CRM record through its form URL.
        public string FullName => "fullname";
        public string RegardingObjectId => "regardingobjectid";
        public string RegardingObjectName => "regardingobjectidname";
        public string RegardingObjectType => "regardingobjectidtype";
        public string UrlRegardingObjectTypeCode => "_CreateFromType";
        public string UrlRegardingObjectIdName => "_CreateFromId";
        public string CaseOrigincode => Localizations.Synonyms.CaseOrigin;
        public string ClientNotesCategory => "category";
        public string ClientNotesValue => Localizations.Synonyms.Phone;
        public string RegardingObjectCategoryName => ClientNotesCategory;
    }

    public class UserStateSettings
    {
        public bool SaveUserState;
        public int UserState;
        public int LastUserState;
        public string UserStateDescription;
        public string LastUserStateDescription;
        public int PhoneState;
        public string PhoneDevice;
        public bool ClickOpenVpn;
        public bool IsMain;
        public bool IsActive;
        public string Hotline;
        public bool EnableOnRinging;
        public bool EnableOnCalling;
        public bool StateByServiceAccount;
        public int AutoDelayOnRing;
        public bool AutoTransferOnRing;
        public bool ExternalMedia;
        public bool AlwaysOnCall;
        public bool AutoAcceptInbound;
        public bool AutoAcceptOutbound;
    }

    public class ManagedCallController
    {
        public PhoneSwitchInfo PhoneSwitch { get; set; }

        public class PhoneSwitchInfo
        {
            public int Status { get; set; }
        }
    }
}
