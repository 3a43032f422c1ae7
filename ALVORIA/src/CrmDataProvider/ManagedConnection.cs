using System;
using System.Globalization;
using System.Reflection;
using ALVORIA.CrmDataProvider.DPController;
using ALVORIA.CrmDataProvider.Helper;
using ALVORIA.CrmDataProvider.Licensing;
using ALVORIA.CrmDataProvider.PerfectCoding;
using ALVORIA.CrmDataProvider.Titan.Settings;
using ALVORIA.CrmDataProvider.WebService;
using Microsoft.Crm.Sdk.Messages;

namespace ALVORIA.CrmDataProvider
{
    /// <summary>
    /// The program's one connection to the CRM: the connection profile (InitParameters), the
    /// communicator made from it on first use, and what is read once per connection (version,
    /// the user's language and formats, translations).
    /// </summary>
    public class ManagedConnection
    {
        private static ManagedConnection instance;
        private static readonly object sync = new object();
        private InitParameters initParameters;
        private CrmService2011 communicator;
        private Version crmVersion;

        private ManagedConnection(eProduct product, eProductType type)
        {
            Product = product;
            ProductType = type;
        }

        /// <summary>
        /// The connection made last by GetManagedConnection (a CTI one if none was made).
        /// </summary>
        public static ManagedConnection Instance
        {
            get
            {
                lock (sync)
                    return instance ?? (instance = new ManagedConnection(DPRegistryController.Product, DPRegistryController.ProductType));
            }
        }

        /// <summary>
        /// The connection of a product. The existing one is kept unless it is of another product or
        /// createNew is set; connectNow connects at once (and throws if that fails).
        /// </summary>
        public static ManagedConnection GetManagedConnection(eProduct product, eProductType type, bool connectNow = false, bool createNew = false)
        {
            lock (sync)
            {
                DPRegistryController.Product = product;
                DPRegistryController.ProductType = type;
                if (createNew || instance == null || instance.Product != product || instance.ProductType != type)
                    instance = new ManagedConnection(product, type);
            }
            if (connectNow)
                instance.CrmCommunicator.GetCurrentCrmUser();
            return instance;
        }

        /// <summary>
        /// Raised when a call fails for want of a connection and RetryOnConnectionError is off; a
        /// handler that answers true has the call made once more on a fresh connection.
        /// </summary>
        public static event Func<Exception, bool> OnConnectionErrorNoRetry;

        internal static bool RaiseConnectionErrorNoRetry(Exception e)
        {
            var handlers = OnConnectionErrorNoRetry;
            if (handlers == null) return false;
            var retry = false;
            foreach (Func<Exception, bool> handler in handlers.GetInvocationList())
                retry |= handler(e);
            return retry;
        }

        public eProduct Product { get; }
        public eProductType ProductType { get; }

        /// <summary>
        /// When set, a call that fails for want of a connection is made once more on a fresh one.
        /// </summary>
        public bool RetryOnConnectionError { get; set; }

        /// <summary>
        /// The folder of the language files (&lt;language&gt;.xml).
        /// </summary>
        public string LanguageFileLocation { get; set; }

        /// <summary>
        /// The connection profile; by default the active profile of the registry.
        /// </summary>
        public InitParameters InitParameters
        {
            get => initParameters ?? (initParameters = new InitParameters(DPRegistryController.ActiveProfile));
            set => initParameters = value;
        }

        /// <summary>
        /// The communicator, connected on first use with the current InitParameters.
        /// </summary>
        public CrmService2011 CrmCommunicator
        {
            get
            {
                lock (sync)
                    return communicator ?? (communicator = new CrmService2011(this));
            }
        }

        /// <summary>
        /// Drops the connection and what was read through it; the next call connects anew.
        /// </summary>
        public void ResetConnection()
        {
            lock (sync)
            {
                communicator = null;
                crmVersion = null;
            }
            MetaData.MetaDataManager.Instance.Clear();
        }

        public void DebugMsg(string message)
        {
            if (Debugger.DebuggingIsActive)
                Debugger.UserDebugger.Information(message);
        }

        /// <summary>
        /// The version the CRM server reports.
        /// </summary>
        public Version CrmVersion
        {
            get
            {
                if (crmVersion == null)
                    crmVersion = new Version(((RetrieveVersionResponse)CrmCommunicator.Execute(new RetrieveVersionRequest())).Version);
                return crmVersion;
            }
        }

        /// <summary>
        /// The culture name of the user's CRM interface language, or null when the CRM does not say.
        /// </summary>
        public string CRMLocalizedUserLanguage
        {
            get
            {
                try
                {
                    var language = CrmCommunicator.UserSettings?.UILanguageId;
                    return language > 0 ? new CultureInfo(language.Value).Name : null;
                }
                catch (Exception e) when (!(e is OutOfMemoryException))
                {
                    DebugMsg("CRMLocalizedUserLanguage: " + e.Message);
                    return null;
                }
            }
        }

        /// <summary>
        /// The culture of the user's CRM locale with the user's date and time formats; the current
        /// culture when the CRM is not reachable.
        /// </summary>
        public CultureInfo CRMLocalizedUserCultureInfo
        {
            get
            {
                try
                {
                    var settings = CrmCommunicator.UserSettings;
                    if (settings == null) return CultureInfo.CurrentCulture;
                    var culture = (CultureInfo)(settings.LocaleId > 0 ? new CultureInfo(settings.LocaleId.Value) : CultureInfo.CurrentCulture).Clone();
                    if (!string.IsNullOrEmpty(settings.DateSeparator)) culture.DateTimeFormat.DateSeparator = settings.DateSeparator;
                    if (!string.IsNullOrEmpty(settings.TimeSeparator)) culture.DateTimeFormat.TimeSeparator = settings.TimeSeparator;
                    if (!string.IsNullOrEmpty(settings.DateFormatString)) culture.DateTimeFormat.ShortDatePattern = settings.DateFormatString;
                    if (!string.IsNullOrEmpty(settings.TimeFormatString)) culture.DateTimeFormat.ShortTimePattern = settings.TimeFormatString;
                    return culture;
                }
                catch (Exception e) when (!(e is OutOfMemoryException))
                {
                    DebugMsg("CRMLocalizedUserCultureInfo: " + e.Message);
                    return CultureInfo.CurrentCulture;
                }
            }
        }

        /// <summary>
        /// The language translations are made into: the user's CRM language, else the UI culture.
        /// </summary>
        public string Language => CRMLocalizedUserLanguage ?? CultureInfo.CurrentUICulture.Name;

        public Translation.Translation GetTranslator(string language) => new Translation.Translation(LanguageFileLocation, language);

        public Translation.Translation DefaultTranslator => GetTranslator(Language);

        /// <summary>
        /// Asks the licence source of the product whether this user may run the assembly. The
        /// licence source is not part of this installation, so the answer is always that no
        /// licence was found.
        /// </summary>
        public LicenseResult CheckLicense(eProduct product, Assembly assembly)
        {
            DebugMsg("CheckLicense " + product + " " + assembly?.GetName().Name + ": no licence source");
            return new LicenseResult { LicenseState = LicenseResult.eLicenseStates.NoLicenseFound, LicenseMessage = "No licence found." };
        }

        /// <summary>
        /// Lets the user edit a connection profile (by default the current one). Gives the edited
        /// parameters, or null when the user cancels; saveToRegistry also writes them to the
        /// user's profile key. With testConnection the dialog first checks that the CRM answers.
        /// </summary>
        public InitParameters ShowConnectionDialog(bool testConnection, InitParameters parameters = null, bool saveToRegistry = false)
        {
            using (var dialog = new Forms.ConnectionDialog(parameters ?? InitParameters, testConnection))
            {
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) return null;
                if (saveToRegistry) dialog.Parameters.WriteToRegistry(dialog.Parameters.ActiveProfile);
                return dialog.Parameters;
            }
        }
    }
}
