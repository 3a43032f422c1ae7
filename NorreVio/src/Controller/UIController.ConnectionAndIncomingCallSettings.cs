/*
 * Supplies the controller's shared connection objects, lazily created call handlers, metadata, XML
 * configuration documents and the call-handling switches that the rest of the program reads. Most
 * Boolean switches follow one pattern. The first get reads a server setting through
 * ServerSettingsController and falls back to the local RegistryController value when that setting
 * is empty. It caches the result in a nullable field and caches false if anything throws. The
 * switch setters and SetUnknownCallerEntity only replace the cached value, so later gets for that
 * switch never reach the server or registry again. Most uncached switch reads also rewrite the one
 * shared isServerOverride flag, so IsServerOverride describes only the most recent such read.
 */
using GalaSoft.MvvmLight;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.DPController;
using ALVORIA.CrmDataProvider.MetaData;
using ALVORIA.CrmDataProvider.Translation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using NorreVio.Classes;
using NorreVio.Classes.ModelPDL;
using NorreVio.DAL;
using NorreVio.Helper;
using NorreVio.Interfaces;
using NorreVio.Models;
using NorreVio.ViewModel;

namespace NorreVio.Controller
{
    public partial class UIController
    {
        /// <summary>
        /// Returns the managedConnection field as it is; this property never creates or replaces
        /// it, so it stays null until other code in the class assigns it.
        /// </summary>
        public ManagedConnection ManagedConnection
        {
            get
            {
                return managedConnection;
            }
        }

        /// <summary>
        /// Returns the coreSettings field as it is; SetCoreSettings is the only writer shown here.
        /// </summary>
        public CoreSettings CoreSettingsClass
        {
            get
            {
                return coreSettings;
            }
        }

        /// <summary>
        /// Only swaps the reference that CoreSettingsClass returns; code already holding the
        /// previous CoreSettings object keeps using it.
        /// </summary>
        private void SetCoreSettings(CoreSettings settings)
        {
            coreSettings = settings;
        }

        /// <summary>
        /// Created on the first get and reused afterwards; there is no setter, so every later
        /// caller shares this one CrmConnection instance.
        /// </summary>
        public CrmConnection CrmConnection
        {
            get
            {
                if (crmConnection == null)
                    crmConnection = new CrmConnection();
                return crmConnection;
            }
        }

        /// <summary>
        /// Created on the first get and kept in performDial; later gets return the same object.
        /// </summary>
        public PerformDial PerformDialOut
        {
            get
            {
                if (performDial == null)
                    performDial = new PerformDial();
                return performDial;
            }
        }

        /// <summary>
        /// Same lazy pattern, kept in performIncoming.
        /// </summary>
        public PerformIncoming PerformIncomHandler
        {
            get
            {
                if (performIncoming == null)
                    performIncoming = new PerformIncoming();
                return performIncoming;
            }
        }

        /// <summary>
        /// Same lazy pattern, kept in performRegApiIncoming.
        /// </summary>
        public PerformRegAPIIncoming PerformRegAPIIncomHandler
        {
            get
            {
                if (performRegApiIncoming == null)
                {
                    performRegApiIncoming = new PerformRegAPIIncoming();
                }

                return performRegApiIncoming;
            }
        }

        /// <summary>
        /// Resolved through the view model locator on every get rather than cached, so it follows
        /// whatever interface the main view model currently holds; a null link in that chain raises
        /// NullReferenceException.
        /// </summary>
        public IBalloonInterface BalloonCommunicator
        {
            get
            {
                return ViewModelLocator.MainStatic.UserInterfaceCommunication.BalloonInterface;
            }
        }

        /// <summary>
        /// Lazy: the first get asks the CRM communicator for the current user's id and loads the
        /// full record with CrmHelper.GetCRMUserByID, then reuses it. Assigning null through the
        /// setter makes the next get query the CRM again.
        /// </summary>
        public CrmUser CrmUserObject
        {
            get
            {
                if (crmUser != null)
                    return crmUser;
                // Goes through Instance.ManagedConnection, so the managed connection must already
                // be set up before the first read of this property.
                Guid userId = Instance.ManagedConnection.CrmCommunicator.GetCurrentCrmUser().UserId;
                crmUser = CrmHelper.GetCRMUserByID(userId);
                return crmUser;
            }
            set
            {
                crmUser = value;
            }
        }

        /// <summary>
        /// Records a request to refresh the PDL list and, in some cases, runs the check at once.
        /// </summary>
        public bool RefreshPDLRequested
        {
            get
            {
                return refreshPdlRequested;
            }
            set
            {
                // Assigning the value it already holds does nothing, so repeated true assignments
                // do not start repeated checks until false has been set in between.
                if (refreshPdlRequested != value)
                {
                    refreshPdlRequested = value;
                    if (value)
                    {
                        // The check runs immediately only when the configured check interval is
                        // below 1 or no PDLs are known yet (null or empty list). For example, an
                        // interval of 5 with 3 known PDLs only stores the flag. Setting false
                        // never calls anything.
                        if (RegistryController.Instance.CheckPDLTimeInterval < 1 || KnownPDLList == null || KnownPDLList.Count == 0)
                        {
                            PredictiveDialer.CheckPDL();
                            // The change callback fires only after such an immediate check, and
                            // only when a handler is attached.
                            if (refreshPdlRequestChanged != null)
                                refreshPdlRequestChanged();
                        }
                    }
                }
            }
        }

        public PluginManager PluginManager
        {
            get
            {
                return pluginManager;
            }
        }

        /// <summary>
        /// Plain field access; the getter and setter do no validation or lazy creation.
        /// </summary>
        public PluginDataManager LinkedPluginDataManager
        {
            get
            {
                return pluginDataManager;
            }
            set
            {
                pluginDataManager = value;
            }
        }

        /// <summary>
        /// Created with the parameterless constructor on first read and kept in licenseData for
        /// later reads.
        /// </summary>
        public License LicenseInfo
        {
            get
            {
                if (licenseData == null)
                    licenseData = new License();
                return licenseData;
            }
        }

        /// <summary>
        /// Not cached: every get reads the full metadata collection again from a file path under
        /// the installation directory, so each access repeats that load. MyMetaDataCollection below
        /// is the cached alternative.
        /// </summary>
        public MetaDataCollection MetaData
        {
            get
            {
                // Set on the singleton before the read, so the GetMetaDataReadAll call below is
                // made with load-on-demand enabled.
                MetaDataManager.Instance.LoadOnDemandRequired = true;
                MetaDataManager metaDataManager = MetaDataManager.Instance;
                MetaDataCollection metaDataReadAll = metaDataManager.GetMetaDataReadAll(ManagedConnection, Path.Combine(DPRegistryController.ApplicationInstallationPath, StringLookup.ii(-1439212224)), true, false, false);
                return metaDataReadAll;
            }
        }

        public XmlDocument FieldsXMLDocument
        {
            get
            {
                // Built once from the server setting text and then reused.
                if (fieldsXmlDocument == null)
                {
                    // The field is assigned before the setting is checked. When the setting is
                    // empty, the exception is thrown only on this first get, and later gets return
                    // the empty document. Malformed XML that makes LoadXml throw likewise leaves
                    // the empty document cached.
                    fieldsXmlDocument = new XmlDocument();
                    String setting = ServerSettingsController.Instance.ReadSetting(StringLookup.ii(-1439212239));
                    if (!String.IsNullOrEmpty(setting))
                        fieldsXmlDocument.LoadXml(setting);
                    else
                        throw new CustomException(1307985, StringLookup.ii(-1439212256));
                }
                return fieldsXmlDocument;
            }
        }

        /// <summary>
        /// Reads and writes IconCache.imageCache directly, so assigning here replaces the
        /// dictionary seen by every other user of IconCache.
        /// </summary>
        public Dictionary<String, System.Windows.Media.Imaging.BitmapImage> MyCRMIcons
        {
            get
            {
                return IconCache.imageCache;
            }
            set
            {
                IconCache.imageCache = value;
            }
        }

        /// <summary>
        /// Built once from a server setting and cached. An empty or missing setting caches an empty
        /// XmlDocument with no root, so the server is not asked again. Assigning null through the
        /// setter makes the next get reread the setting.
        /// </summary>
        public XmlDocument CustomEntitiesXMLDoc
        {
            get
            {
                if (customEntitiesXmlDoc == null)
                {
                    String setting = ServerSettingsController.Instance.ReadSetting(StringLookup.ii(-1439212291));
                    if (!String.IsNullOrEmpty(setting))
                    {
                        customEntitiesXmlDoc = new XmlDocument();
                        customEntitiesXmlDoc.LoadXml(setting);
                    }
                    else
                        customEntitiesXmlDoc = new XmlDocument();
                }
                return customEntitiesXmlDoc;
            }
            set
            {
                customEntitiesXmlDoc = value;
            }
        }

        /// <summary>
        /// Works the same way for custom activities. The empty-setting branch assigns through the
        /// property setter, which writes the same field.
        /// </summary>
        public XmlDocument CustomActivitiesXMLDoc
        {
            get
            {
                if (customActivitiesXmlDoc == null)
                {
                    String setting = ServerSettingsController.Instance.ReadSetting(StringLookup.ii(-1439212316));
                    if (!String.IsNullOrEmpty(setting))
                    {
                        customActivitiesXmlDoc = new XmlDocument();
                        customActivitiesXmlDoc.LoadXml(setting);
                    }
                    else
                        CustomActivitiesXMLDoc = new XmlDocument();
                }
                return customActivitiesXmlDoc;
            }
            set
            {
                customActivitiesXmlDoc = value;
            }
        }

        /// <summary>
        /// Read through on every get and not cached here, so it follows any change to the
        /// connection's default translator.
        /// </summary>
        public Translation Translator
        {
            get
            {
                return ManagedConnection.Instance.DefaultTranslator;
            }
        }

        /// <summary>
        /// Fetched once on first read and then kept. Unlike MetaData, this property never refreshes
        /// it, so later metadata changes are not seen through it.
        /// </summary>
        public MetaDataCollection MyMetaDataCollection
        {
            get
            {
                if (metaDataCollection == null)
                    metaDataCollection = MetaDataManager.Instance.GetMetaData(UIController.Instance.ManagedConnection, false, false, new Guid?());
                return metaDataCollection;
            }
        }

        /// <summary>
        /// Static, so all UIController instances share one dictionary. It is created empty on first
        /// access and filled by callers, mapping a string key to an inner string-to-string map.
        /// </summary>
        public static Dictionary<String, Dictionary<String, String>> OptionSetValuesDictionary
        {
            get
            {
                if (commandFetchesCache == null)
                    commandFetchesCache = new Dictionary<String, Dictionary<String, String>>();
                return commandFetchesCache;
            }
        }

        /// <summary>
        /// A server setting wins over the registry value; the result is cached after the first get.
        /// </summary>
        public Boolean PreventOfferingPopups
        {
            get
            {
                // Once a value is cached, neither server nor registry is read again; only the
                // setter can change it afterwards.
                if (cachedPreventOfferingPopups.HasValue)
                    return cachedPreventOfferingPopups.Value;
                try
                {
                    String setting = ServerSettingsController.Instance.ReadSetting(ServerSettingsController.eServerConfigStrings.PreventOfferingPopups.ToString());
                    // Any non-empty server string counts as an override, and the shared flag is
                    // written before parsing.
                    isServerOverride = !String.IsNullOrEmpty(setting);
                    // Boolean.Parse accepts only true or false in any letter case, with
                    // surrounding whitespace allowed. A server value such as 1 or yes throws, so
                    // the catch caches false even though isServerOverride was already set to true
                    // above.
                    if (isServerOverride)
                        cachedPreventOfferingPopups = new Nullable<Boolean>(Boolean.Parse(setting));
                    else
                        cachedPreventOfferingPopups = new Nullable<Boolean>(RegistryController.Instance.PreventOfferingPopups);
                    return cachedPreventOfferingPopups.Value;
                }
                catch
                {
                    // Any failure, including a registry read error, caches false, so the failed
                    // read is not retried on later gets.
                    cachedPreventOfferingPopups = new Nullable<Boolean>(false);
                    return cachedPreventOfferingPopups.Value;
                }
            }
            set
            {
                // Only the cached value changes; the server setting, the registry value and
                // isServerOverride are left as they are.
                cachedPreventOfferingPopups = new Nullable<Boolean>(value);
            }
        }

        /// <summary>
        /// Same server-then-registry pattern, with IncomingCallOpenEntity as the registry fallback.
        /// </summary>
        public Boolean IC_open
        {
            get
            {
                if (cachedIcOpen.HasValue)
                    return cachedIcOpen.Value;
                try
                {
                    String setting = ServerSettingsController.Instance.ReadSetting(ServerSettingsController.eServerConfigStrings.IC_open.ToString());
                    isServerOverride = !String.IsNullOrEmpty(setting);
                    if (isServerOverride)
                        cachedIcOpen = new Nullable<Boolean>(Boolean.Parse(setting));
                    else
                        cachedIcOpen = new Nullable<Boolean>(RegistryController.Instance.IncomingCallOpenEntity);
                    return cachedIcOpen.Value;
                }
                catch
                {
                    cachedIcOpen = new Nullable<Boolean>(false);
                    return cachedIcOpen.Value;
                }
            }
            set
            {
                cachedIcOpen = new Nullable<Boolean>(value);
            }
        }

        public Boolean IC_open_new_acc
        {
            get
            {
                if (cachedIcOpenNewAcc.HasValue)
                    return cachedIcOpenNewAcc.Value;
                try
                {
                    String setting = ServerSettingsController.Instance.ReadSetting(ServerSettingsController.eServerConfigStrings.IC_open_new_acc.ToString());
                    isServerOverride = !String.IsNullOrEmpty(setting);
                    // This server value is not parsed: any non-empty string, even false, caches
                    // true. Only an empty setting falls through to IncomingCallOpenNewEntity in
                    // the registry.
                    if (isServerOverride)
                        cachedIcOpenNewAcc = new Nullable<Boolean>(true);
                    else
                        cachedIcOpenNewAcc = new Nullable<Boolean>(RegistryController.Instance.IncomingCallOpenNewEntity);
                    return cachedIcOpenNewAcc.Value;
                }
                catch
                {
                    cachedIcOpenNewAcc = new Nullable<Boolean>(false);
                    return cachedIcOpenNewAcc.Value;
                }
            }
            set
            {
                cachedIcOpenNewAcc = new Nullable<Boolean>(value);
            }
        }

        /// <summary>
        /// Entity name for unknown callers. The cache test is for emptiness, so an empty or null
        /// result is recomputed on every get instead of being kept.
        /// </summary>
        public String UnknownCallerEntity
        {
            get
            {
                if (!String.IsNullOrEmpty(cachedUnknownCallerEntity))
                    return cachedUnknownCallerEntity;
                try
                {
                    String entitySetting = ServerSettingsController.Instance.ReadSetting(ServerSettingsController.eServerConfigStrings.unknownCallerEntity.ToString());
                    String newAccountSetting = ServerSettingsController.Instance.ReadSetting(ServerSettingsController.eServerConfigStrings.IC_open_new_acc.ToString());
                    // Either of the two server settings being non-empty marks a server override.
                    isServerOverride = !String.IsNullOrEmpty(entitySetting) || !String.IsNullOrEmpty(newAccountSetting);
                    // With neither server setting, the registry value is used. With only
                    // unknownCallerEntity set, that value is used. With IC_open_new_acc set, its
                    // raw text becomes the entity name even when both are set; for example, entity
                    // x with new account y yields y.
                    if (!isServerOverride)
                        cachedUnknownCallerEntity = RegistryController.Instance.UnknownCallerEntity;
                    else if (String.IsNullOrEmpty(newAccountSetting))
                        cachedUnknownCallerEntity = entitySetting;
                    else
                        cachedUnknownCallerEntity = newAccountSetting;
                }
                catch
                {
                    // On an exception, a looked-up default string is cached instead.
                    cachedUnknownCallerEntity = StringLookup.ii(-1439178648);
                }
                return cachedUnknownCallerEntity;
            }
        }

        /// <summary>
        /// Replaces the cached name directly; passing null or empty makes the next get compute it
        /// again from server and registry.
        /// </summary>
        internal void SetUnknownCallerEntity(String value)
        {
            cachedUnknownCallerEntity = value;
        }

        /// <summary>
        /// Same pattern, with the registry property OpenActivityUnrecongized as the fallback.
        /// </summary>
        public Boolean OpenActivityUnrecognized
        {
            get
            {
                if (cachedOpenActivityUnrecognized.HasValue)
                    return cachedOpenActivityUnrecognized.Value;
                try
                {
                    String setting = ServerSettingsController.Instance.ReadSetting(ServerSettingsController.eServerConfigStrings.openActivityUnrecognized.ToString());
                    isServerOverride = !String.IsNullOrEmpty(setting);
                    if (isServerOverride)
                        cachedOpenActivityUnrecognized = new Nullable<Boolean>(Boolean.Parse(setting));
                    else
                        cachedOpenActivityUnrecognized = new Nullable<Boolean>(RegistryController.Instance.OpenActivityUnrecongized);
                    return cachedOpenActivityUnrecognized.Value;
                }
                catch
                {
                    cachedOpenActivityUnrecognized = new Nullable<Boolean>(false);
                    return cachedOpenActivityUnrecognized.Value;
                }
            }
            set
            {
                cachedOpenActivityUnrecognized = new Nullable<Boolean>(value);
            }
        }

        /// <summary>
        /// Same pattern for incoming calls, with the registry SuppressActivityIncoming as the
        /// fallback.
        /// </summary>
        public Boolean SuppressActivityIncoming
        {
            get
            {
                if (cachedSuppressActivityIncoming.HasValue)
                    return cachedSuppressActivityIncoming.Value;
                try
                {
                    String setting = ServerSettingsController.Instance.ReadSetting(ServerSettingsController.eServerConfigStrings.SuppressActivityIncoming.ToString());
                    isServerOverride = !String.IsNullOrEmpty(setting);
                    if (isServerOverride)
                        cachedSuppressActivityIncoming = new Nullable<Boolean>(Boolean.Parse(setting));
                    else
                        cachedSuppressActivityIncoming = new Nullable<Boolean>(RegistryController.Instance.SuppressActivityIncoming);
                    return cachedSuppressActivityIncoming.Value;
                }
                catch
                {
                    cachedSuppressActivityIncoming = new Nullable<Boolean>(false);
                    return cachedSuppressActivityIncoming.Value;
                }
            }
            set
            {
                cachedSuppressActivityIncoming = new Nullable<Boolean>(value);
            }
        }

        /// <summary>
        /// Same pattern for incoming calls to personal numbers.
        /// </summary>
        public Boolean OpenPhoneActivityOnPersonalNumbersOnIncommingCalls
        {
            get
            {
                if (cachedOpenPhoneActivityIncoming.HasValue)
                    return cachedOpenPhoneActivityIncoming.Value;
                try
                {
                    String setting = ServerSettingsController.Instance.ReadSetting(ServerSettingsController.eServerConfigStrings.openPhoneActivityOnPersonalNumbersOnIncommingCalls.ToString());
                    isServerOverride = !String.IsNullOrEmpty(setting);
                    if (isServerOverride)
                        cachedOpenPhoneActivityIncoming = new Nullable<Boolean>(Boolean.Parse(setting));
                    else
                        cachedOpenPhoneActivityIncoming = new Nullable<Boolean>(RegistryController.Instance.OpenPhoneActivityOnPersonalNumbersOnIncommingCalls);
                    return cachedOpenPhoneActivityIncoming.Value;
                }
                catch
                {
                    cachedOpenPhoneActivityIncoming = new Nullable<Boolean>(false);
                    return cachedOpenPhoneActivityIncoming.Value;
                }
            }
            set
            {
                cachedOpenPhoneActivityIncoming = new Nullable<Boolean>(value);
            }
        }

        /// <summary>
        /// Same pattern for outgoing calls to personal numbers.
        /// </summary>
        public Boolean OpenPhoneActivityOnPersonalNumbersOnOutgoingCalls
        {
            get
            {
                if (cachedOpenPhoneActivityOutgoing.HasValue)
                    return cachedOpenPhoneActivityOutgoing.Value;
                try
                {
                    String setting = ServerSettingsController.Instance.ReadSetting(ServerSettingsController.eServerConfigStrings.openPhoneActivityOnPersonalNumbersOnOutgoingCalls.ToString());
                    isServerOverride = !String.IsNullOrEmpty(setting);
                    if (isServerOverride)
                        cachedOpenPhoneActivityOutgoing = new Nullable<Boolean>(Boolean.Parse(setting));
                    else
                        cachedOpenPhoneActivityOutgoing = new Nullable<Boolean>(RegistryController.Instance.OpenPhoneActivityOnPersonalNumbersOnOutgoingCalls);
                    return cachedOpenPhoneActivityOutgoing.Value;
                }
                catch
                {
                    cachedOpenPhoneActivityOutgoing = new Nullable<Boolean>(false);
                    return cachedOpenPhoneActivityOutgoing.Value;
                }
            }
            set
            {
                cachedOpenPhoneActivityOutgoing = new Nullable<Boolean>(value);
            }
        }

        /// <summary>
        /// Same pattern, with IncomingCallGenerateActivity in the registry as the fallback.
        /// </summary>
        public Boolean IC_gen_act
        {
            get
            {
                if (cachedIcGenAct.HasValue)
                    return cachedIcGenAct.Value;
                try
                {
                    String setting = ServerSettingsController.Instance.ReadSetting(ServerSettingsController.eServerConfigStrings.IC_gen_act.ToString());
                    isServerOverride = !String.IsNullOrEmpty(setting);
                    if (isServerOverride)
                        cachedIcGenAct = new Nullable<Boolean>(Boolean.Parse(setting));
                    else
                        cachedIcGenAct = new Nullable<Boolean>(RegistryController.Instance.IncomingCallGenerateActivity);
                    return cachedIcGenAct.Value;
                }
                catch
                {
                    cachedIcGenAct = new Nullable<Boolean>(false);
                    return cachedIcGenAct.Value;
                }
            }
            set
            {
                cachedIcGenAct = new Nullable<Boolean>(value);
            }
        }

        /// <summary>
        /// Reads no setting of its own on the server. It checks four related incoming-activity
        /// settings and treats any of them being present as an override.
        /// </summary>
        public Boolean IncomingCallOpenActivity
        {
            get
            {
                if (cachedIncomingCallOpenActivity.HasValue)
                    return cachedIncomingCallOpenActivity.Value;
                try
                {
                    ServerSettingsController.eServerConfigStrings index;
                    index = ServerSettingsController.eServerConfigStrings.openActivityUnrecognized;
                    String unrecognizedSetting = ServerSettingsController.Instance.ReadSetting(index.ToString());
                    index = ServerSettingsController.eServerConfigStrings.openPhoneActivityOnPersonalNumbersOnIncommingCalls;
                    String personalNumbersSetting = ServerSettingsController.Instance.ReadSetting(index.ToString());
                    index = ServerSettingsController.eServerConfigStrings.IC_gen_act;
                    String generateActivitySetting = ServerSettingsController.Instance.ReadSetting(index.ToString());
                    index = ServerSettingsController.eServerConfigStrings.SuppressActivityIncoming;
                    String suppressActivitySetting = ServerSettingsController.Instance.ReadSetting(index.ToString());
                    // Presence alone counts. For example, SuppressActivityIncoming set to false on
                    // the server with the other three empty still makes this an override.
                    if (!String.IsNullOrEmpty(unrecognizedSetting) || !String.IsNullOrEmpty(personalNumbersSetting) || !String.IsNullOrEmpty(generateActivitySetting) || !String.IsNullOrEmpty(suppressActivitySetting))
                        isServerOverride = true;
                    else
                        isServerOverride = false;
                    if (isServerOverride)
                    {
                        // The server strings are not parsed, so the cached result is true whatever
                        // they say.
                        cachedIncomingCallOpenActivity = new Nullable<Boolean>(true);
                        return cachedIncomingCallOpenActivity.Value;
                    }
                    // Reached only when all four server settings are empty.
                    cachedIncomingCallOpenActivity = new Nullable<Boolean>(RegistryController.Instance.IncomingCallOpenActivity);
                    return cachedIncomingCallOpenActivity.Value;
                }
                catch
                {
                    cachedIncomingCallOpenActivity = new Nullable<Boolean>(false);
                    return cachedIncomingCallOpenActivity.Value;
                }
            }
            set
            {
                cachedIncomingCallOpenActivity = new Nullable<Boolean>(value);
            }
        }

        /// <summary>
        /// Same server-then-registry pattern, with OutgoingCallOpenEntity in the registry as the
        /// fallback.
        /// </summary>
        public Boolean OutgoingCallOpenEntity
        {
            get
            {
                if (cachedOutgoingCallOpenEntity.HasValue)
                    return cachedOutgoingCallOpenEntity.Value;
                try
                {
                    String setting = ServerSettingsController.Instance.ReadSetting(ServerSettingsController.eServerConfigStrings.OutgoingCallOpenEntity.ToString());
                    isServerOverride = !String.IsNullOrEmpty(setting);
                    if (isServerOverride)
                        cachedOutgoingCallOpenEntity = new Nullable<Boolean>(Boolean.Parse(setting));
                    else
                        cachedOutgoingCallOpenEntity = new Nullable<Boolean>(RegistryController.Instance.OutgoingCallOpenEntity);
                    return cachedOutgoingCallOpenEntity.Value;
                }
                catch
                {
                    cachedOutgoingCallOpenEntity = new Nullable<Boolean>(false);
                    return cachedOutgoingCallOpenEntity.Value;
                }
            }
            set
            {
                cachedOutgoingCallOpenEntity = new Nullable<Boolean>(value);
            }
        }

        /// <summary>
        /// Mirrors IncomingCallOpenActivity for outgoing calls, but checks three server settings:
        /// personal numbers, generate activity and suppress activity.
        /// </summary>
        public Boolean OutgoingCallOpenActivity
        {
            get
            {
                if (cachedOutgoingCallOpenActivity.HasValue)
                    return cachedOutgoingCallOpenActivity.Value;
                try
                {
                    ServerSettingsController.eServerConfigStrings index;
                    index = ServerSettingsController.eServerConfigStrings.openPhoneActivityOnPersonalNumbersOnOutgoingCalls;
                    String personalNumbersSetting = ServerSettingsController.Instance.ReadSetting(index.ToString());
                    index = ServerSettingsController.eServerConfigStrings.OutgoingCallGenerateActivity;
                    String generateActivitySetting = ServerSettingsController.Instance.ReadSetting(index.ToString());
                    index = ServerSettingsController.eServerConfigStrings.SuppressActivityOutgoing;
                    String suppressActivitySetting = ServerSettingsController.Instance.ReadSetting(index.ToString());
                    if (!String.IsNullOrEmpty(personalNumbersSetting) || !String.IsNullOrEmpty(generateActivitySetting) || !String.IsNullOrEmpty(suppressActivitySetting))
                        isServerOverride = true;
                    else
                        isServerOverride = false;
                    // Any non-empty setting among the three caches true without parsing; only when
                    // all are empty is the registry OutgoingCallOpenActivity used.
                    if (isServerOverride)
                    {
                        cachedOutgoingCallOpenActivity = new Nullable<Boolean>(true);
                        return cachedOutgoingCallOpenActivity.Value;
                    }
                    cachedOutgoingCallOpenActivity = new Nullable<Boolean>(RegistryController.Instance.OutgoingCallOpenActivity);
                    return cachedOutgoingCallOpenActivity.Value;
                }
                catch
                {
                    cachedOutgoingCallOpenActivity = new Nullable<Boolean>(false);
                    return cachedOutgoingCallOpenActivity.Value;
                }
            }
            set
            {
                cachedOutgoingCallOpenActivity = new Nullable<Boolean>(value);
            }
        }

        /// <summary>
        /// Same pattern, with OutgoingCallGenerateActivity in the registry as the fallback.
        /// </summary>
        public Boolean OutgoingCallGenerateActivity
        {
            get
            {
                if (cachedOutgoingCallGenerateActivity.HasValue)
                    return cachedOutgoingCallGenerateActivity.Value;
                try
                {
                    String setting = ServerSettingsController.Instance.ReadSetting(ServerSettingsController.eServerConfigStrings.OutgoingCallGenerateActivity.ToString());
                    isServerOverride = !String.IsNullOrEmpty(setting);
                    if (isServerOverride)
                        cachedOutgoingCallGenerateActivity = new Nullable<Boolean>(Boolean.Parse(setting));
                    else
                        cachedOutgoingCallGenerateActivity = new Nullable<Boolean>(RegistryController.Instance.OutgoingCallGenerateActivity);
                    return cachedOutgoingCallGenerateActivity.Value;
                }
                catch
                {
                    cachedOutgoingCallGenerateActivity = new Nullable<Boolean>(false);
                    return cachedOutgoingCallGenerateActivity.Value;
                }
            }
            set
            {
                cachedOutgoingCallGenerateActivity = new Nullable<Boolean>(value);
            }
        }

        /// <summary>
        /// Same pattern, with SuppressActivityOutgoing in the registry as the fallback.
        /// </summary>
        public Boolean SuppressActivityOutgoing
        {
            get
            {
                if (cachedSuppressActivityOutgoing.HasValue)
                    return cachedSuppressActivityOutgoing.Value;
                try
                {
                    String setting = ServerSettingsController.Instance.ReadSetting(ServerSettingsController.eServerConfigStrings.SuppressActivityOutgoing.ToString());
                    isServerOverride = !String.IsNullOrEmpty(setting);
                    if (isServerOverride)
                        cachedSuppressActivityOutgoing = new Nullable<Boolean>(Boolean.Parse(setting));
                    else
                        cachedSuppressActivityOutgoing = new Nullable<Boolean>(RegistryController.Instance.SuppressActivityOutgoing);
                    return cachedSuppressActivityOutgoing.Value;
                }
                catch
                {
                    cachedSuppressActivityOutgoing = new Nullable<Boolean>(false);
                    return cachedSuppressActivityOutgoing.Value;
                }
            }
            set
            {
                cachedSuppressActivityOutgoing = new Nullable<Boolean>(value);
            }
        }

        /// <summary>
        /// Registry pass-through read on every get. It has no cache, no server override and no
        /// setter, and the next three properties work the same way.
        /// </summary>
        public Boolean InternalCall_ShowBalloon_OUT
        {
            get
            {
                return RegistryController.Instance.InternalCall_ShowBalloon_OUT;
            }
        }

        public Boolean InternalCall_NumberLookup_OUT
        {
            get
            {
                return RegistryController.Instance.InternalCall_NumberLookup_OUT;
            }
        }

        public Boolean InternalCall_OpenIE_OUT
        {
            get
            {
                return RegistryController.Instance.InternalCall_OpenIE_OUT;
            }
        }

        /// <summary>
        /// Exposes the registry INCOMING variant of the exact-match flag, despite the shorter
        /// property name.
        /// </summary>
        public Boolean InternalSearchExactMatches
        {
            get
            {
                return RegistryController.Instance.InternalSearchExactMatchesINCOMING;
            }
        }

        /// <summary>
        /// Reports whichever switch getter last computed its value from scratch. Cached reads and
        /// the setters leave it unchanged, so its meaning depends on the order of earlier reads.
        /// </summary>
        public Boolean IsServerOverride
        {
            get
            {
                return isServerOverride;
            }
        }

        /// <summary>
        /// Sets the shared flag directly; the next uncached switch read overwrites it.
        /// </summary>
        internal void SetServerOverride(Boolean value)
        {
            isServerOverride = value;
        }

        /// <summary>
        /// Unlike the other switches, this one does not touch isServerOverride and has no setter,
        /// so the first computed value stays for the life of the controller.
        /// </summary>
        public Boolean NewDemandeB
        {
            get
            {
                if (cachedNewDemandeB.HasValue)
                    return cachedNewDemandeB.Value;
                try
                {
                    String setting = ServerSettingsController.Instance.ReadSetting(ServerSettingsController.eServerConfigStrings.NewDemandeB.ToString());
                    if (!String.IsNullOrEmpty(setting))
                    {
                        cachedNewDemandeB = new Nullable<Boolean>(Boolean.Parse(setting));
                    }
                    else
                    {
                        // Falls back to the raw registry key named after the enum member and
                        // parses it the same way; an unparsable value ends in the catch and caches
                        // false, and an empty one caches false directly.
                        setting = RegistryController.Instance.ReadRegistryKey(RegistryController.eRegKeys.NewDemandeB.ToString());
                        if (!String.IsNullOrEmpty(setting))
                            cachedNewDemandeB = new Nullable<Boolean>(Boolean.Parse(setting));
                        else
                            cachedNewDemandeB = new Nullable<Boolean>(false);
                    }
                }
                catch
                {
                    cachedNewDemandeB = new Nullable<Boolean>(false);
                }
                return cachedNewDemandeB.Value;
            }
        }
    }
}
