/*
 * Holds the process-wide controller, a lazily created singleton. Its private constructor reads
 * debug settings from the registry, obtains the managed connection, sets the connection's language
 * folder and installs fresh core settings. Call-out details are exposed as plain get/set
 * properties. Server- and registry-backed settings are exposed as lazily filled caches, and the
 * code here does not reload a cache once it is filled. Events live in private delegate fields that
 * are updated with a compare-and-swap loop, so subscribers can be added or removed from any thread
 * without a lock. Log text goes either to the connection's debugger while debug mode is on, or
 * straight to a UserDebug.txt file regardless of that flag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Media.Imaging;
using System.Xml;
using Microsoft.Win32;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.DPController;
using ALVORIA.CrmDataProvider.Licensing;
using ALVORIA.CrmDataProvider.MetaData;
using ALVORIA.CrmDataProvider.Titan.Settings;
using ALVORIA.CrmDataProvider.WebService;
using NorreVio.Classes;
using NorreVio.Classes.ModelPDL;
using NorreVio.Helper;
using NorreVio.Models;
using CoreSettings = NorreVio.Classes.CoreSettings;
using Debugger = ALVORIA.CrmDataProvider.PerfectCoding.Debugger;

namespace NorreVio.Controller
{
   /// <summary>
   /// This class is used as Main Controller
   /// </summary>
   public partial class UIController
   {
      #region tn_members

      /// <summary>
      /// Backing delegate for PDLListChanged; it is changed only through the compare-and-swap loops
      /// in the event accessors, never by plain assignment.
      /// </summary>
      private PDLListChangedEvent pdlListChangedHandler;

      /// <summary>
      /// Backing delegate for CRMConnectionChanged, updated the same lock-free way as the PDL list
      /// handler.
      /// </summary>
      private CRMConnectionChangedEvent connectionChangedHandler;

      /// <summary>
      /// Backing delegate for RefreshPDLRequestChangedEvent, updated with the same compare-and-swap
      /// pattern.
      /// </summary>
      private RefreshPDLRequestChanged refreshPdlRequestChanged;

      private string extensionSequence;

      private string callOutType;

      private string callOutNumber;

      private string callOutName;

      private string callOutTmpType;

      private string callOutTmpNumber;

      private string callOutTmpName;

      private string callOutOriginalType;

      private string callOutOriginalNumber;

      private string callOutOriginalName;

      private string callOutAppId;

      private bool suppressNumberMode;

      private string callOutTmpOriginalType;

      private string callOutTmpOriginalNumber;

      private string callOutTmpOriginalName;

      /// <summary>
      /// Null means the file version has not been read yet; an empty string means reading it
      /// failed, and that result is kept.
      /// </summary>
      private string ctiVersionMajorMinorCache;

      private bool? cachedReactOnLift;

      private bool? cachedPreventDialingPopups;

      private bool? cachedPreventOfferingPopups;

      private bool? cachedIcOpen;

      private bool? cachedIcOpenNewAcc;

      private bool? cachedOpenActivityUnrecognized;

      private bool? cachedSuppressActivityIncoming;

      private bool? cachedOpenPhoneActivityIncoming;

      private bool? cachedIcGenAct;

      private bool? cachedIncomingCallOpenActivity;

      private string cachedUnknownCallerEntity;

      private bool? cachedSuppressActivityOutgoing;

      private bool? cachedOpenPhoneActivityOutgoing;

      private bool? cachedOutgoingCallGenerateActivity;

      private bool? cachedOutgoingCallOpenEntity;

      private bool? cachedOutgoingCallOpenActivity;

      /// <summary>
      /// The three status fields stay null until LoadOptionSetValues assigns them; the
      /// ClientFirst_* getters test HasValue to decide whether to load.
      /// </summary>
      private int? badStatusValue;

      private int? unknownStatusValue;

      private int? goodStatusValue;

      /// <summary>
      /// Null until the first read of UndesiredEntities; after that it holds the same list
      /// instance, possibly empty.
      /// </summary>
      private List<string> undesiredEntityList;

      private List<string> undesiredActivityList;

      /// <summary>
      /// Null until the first read of CommandFetchesDict, which never leaves it null afterwards.
      /// </summary>
      private Dictionary<string, Dictionary<string, string>> commandFetchesDict;

      private bool isAttachedToPdl;

      private IEnumerable<PersonalNumberListItem> personalNumberItems;

      private ALVORIAWhoAmIResponse cachedCurrentUser;

      private bool canConnectCrm;

      private bool usePredictiveDialing;

      private bool? cachedCanCreateTask;

      private bool? cachedCanCreateFax;

      private bool? cachedCanCreatePhoneCall;

      private bool? cachedCanCreateEmail;

      private bool? cachedCanCreateLetter;

      private bool? cachedCanCreateLead;

      private bool? cachedCanCreateContact;

      private bool? cachedCanCreateAccount;

      private bool? cachedCanCreateCase;

      private bool? cachedCanCreateOpportunity;

      private bool? cachedCanCreateDemandeEis;

      private bool? cachedExtendedPowerDialing;

      private bool? cachedSoldeliaGroupNote;

      private bool? cachedBelsarioAndAssociateCustomization;

      private bool? cachedFendelinCustomization;

      private bool? cachedPmsCustomization;

      private bool? cachedUseParallel;

      private string cachedContactPage;

      private string cachedBelsarioInternalExceptNumber;

      private string cachedTeldefenUrl;

      private string cachedTeldefenOrgName;

      private bool? cachedDisableAddPhoneNumberToExistingRecord;

      private string cachedLocalTapiExt;

      private string suppressNumber;

      private bool? isTapi1Active;

      private bool? cachedUseUsd;

      private string privateNumberList;

      private int? cachedExceptStartNumber;

      private int? cachedExceptEndNumber;

      private bool? isTapi2Active;

      private bool? isSkypeActive;

      private bool? isOcsActive;

      private bool? isLync2010Active;

      private bool? isLync2013Active;

      private bool? isSimulationActive;

      private bool? isSdkApiActive;

      private bool? generateAutoCases;

      private bool? pdlCallAutomatically;

      private bool? isObnoNixCustomization;

      private bool? setPhoneCallDateTime;

      private bool? isSoldeLiaGroup;

      private bool? maskPhoneNumbers;

      private string contactTop1;

      private string accountTop1;

      private string leadTop1;

      private bool setFocus;

      private bool? searchThroughCallIndexTable;

      private bool? removeLocalAreaCodeByDialOut;

      private bool? removeLocalCountryCodeByDialOut;

      private bool? historyHasLookups;

      private bool? doNotClosePdlPhoneCallAsCompleted;

      private Dictionary<string, string> clientFirstPhoneNumberCallingDictionary;

      private Dictionary<string, string> clientFirstPhonePositionDictionary;

      private ManagedConnection managedConnection;

      private CoreSettings coreSettings;

      private CrmConnection crmConnection;

      private PerformDial performDial;

      private PerformIncoming performIncoming;

      private PerformRegAPIIncoming performRegApiIncoming;

      private CrmUser crmUser;

      private bool refreshPdlRequested;

      private PluginDataManager pluginDataManager;

      private License licenseData;

      private XmlDocument fieldsXmlDocument;

      private XmlDocument customEntitiesXmlDoc;

      private XmlDocument customActivitiesXmlDoc;

      private MetaDataCollection metaDataCollection;

      private bool? cachedNewDemandeB;

      private bool? cachedPhoneActionMode;

      private bool? cachedOpenRootPageBackgroundVisible;

      private bool? cachedDisablePersonalPhoneBook;

      private bool? cachedSuppressBalloonByChat;

      private bool? cachedShowRelatedActivities;

      private bool? cachedShowUserNotifications;

      private bool? cachedUserStateAlt;

      private bool? cachedUserStateShift;

      private bool? cachedUserStateControl;

      private string cachedUserStateKey;

      private string removeLeadingByResolving;

      private string exitCode;

      private string cachedTrunkCode;

      private string showResultsEntityOrder;

      private string replaceHiddenCaller;

      private bool? cachedSearchPotentialMatches;

      private int? cachedTakeMaxRightDigitsFromIncomingNumber;

      private int? cachedTakeMaxRightDigitsFromOriginal;

      private bool? cachedUseDefaultBrowserOnly;

      private bool? cachedUseNadp;

      private RegistryController.PositionStyle? cachedPopupPositionStyle;

      private bool? cachedShowEntityFirst;

      private int? cachedCallTreshold;

      private int? cachedBalloonDelay;

      private int? cachedDisplayValueFontSize;

      private int? cachedDisplayCrmValuesFontSize;

      private bool? cachedAutoCloseBalloon;

      private bool? cachedReturnEntitiesWithoutNumbers;

      /// <summary>
      /// Filled on the first successful read of CrmUserSettings; while it stays null, each read
      /// tries the connection again.
      /// </summary>
      private CrmDataProvider.CRMWebService.UserSettings userSettingsCache;

      private bool isServerOverride;

      /// <summary>
      /// Backing delegate for the UserNotify event, updated with the same compare-and-swap loop as
      /// the other events.
      /// </summary>
      private OnUserNotification userNotification;

      private string applicationPath;

      private Guid calledEntityId;

      private bool? cachedHideSetup;

      private string pmsPropertyValue;

      private bool? cachedUseLazyDebugger;

      private Dictionary<Guid, string> appModuleDictionary;

      private string appId;

      private object pureCountryCode;

      private bool? cachedStoreChatAtEnd;

      private int? originCodeOsvValue;

      #endregion

      #region cn_members

      public const int PersonalNumberListItemObjectTypeCode = 8945614;

      #endregion

      #region tn_constructor

      private UIController()
      {
         // Stores the folder that holds this assembly; for example, an assembly at
         // C:\App\NorreVio.dll gives C:\App.
         SetApplicationPath(path: Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));

         // Resets the static product selectors to their enum defaults, the same defaults later
         // passed to GetManagedConnection.
         DPRegistryController.Product = default(eProduct);
         DPRegistryController.ProductType = default(eProductType);

         // The first read wins; the second reader is used only when it returns null or empty, and
         // if both are empty DebugFolderLocation keeps its earlier value.
         var debugger = RegistryController.Instance.ReadRegistryKey(keyName: "DebugLogFile",
                                                                    DPRegistryController.ApplicationRegistryRoot);
         if (string.IsNullOrEmpty(value: debugger))
            debugger = RegistryController.Instance.ReadRegistryLMKey(keyName: "DebugLogFile",
                                                                       DPRegistryController.ApplicationRegistryRoot);
         if (!string.IsNullOrEmpty(value: debugger))
            Debugger.DebugFolderLocation = Path.Combine(path1: debugger, path2: "AC2Debug.txt");

         // Debugging starts off and is turned on if either hive has DebugMode equal to the string
         // "1". A missing key makes the ?. chain yield null, which compares unequal, and a value
         // such as "true" also leaves it off.
         Debugger.DebuggingIsActive = false;
         if (Registry.CurrentUser.OpenSubKey(name: DPRegistryController.ApplicationRegistryRoot)
                     ?.GetValue(name: "DebugMode", defaultValue: "0").ToString() == "1")
            Debugger.DebuggingIsActive = true;

         // This second check can only switch debugging on; it never turns off what the
         // current-user check enabled.
         if (Registry.LocalMachine.OpenSubKey(name: DPRegistryController.ApplicationRegistryRoot)
                     ?.GetValue(name: "DebugMode", defaultValue: "0").ToString() == "1")
            Debugger.DebuggingIsActive = true;

         managedConnection = ManagedConnection.GetManagedConnection(product: default(eProduct),
                                                                    type: default(eProductType));

         // Points the data-provider registry reads at the application root for the reads that
         // follow.
         DPRegistryController.Instance.RegistryRoot = DPRegistryController.ApplicationRegistryRoot;

         var codepath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
         // Language files are looked up in a Lng folder beside the assembly, the same directory
         // stored as ApplicationPath.
         managedConnection.LanguageFileLocation = Path.Combine(path1: codepath, path2: "Lng");

         // Core settings are installed last, after the connection and the registry root are in
         // place.
         SetCoreSettings(new CoreSettings());
      }

      /// <summary>
      /// Field initializers run before the constructor body, so these objects already exist when
      /// the constructor starts.
      /// </summary>
      private Dictionary<Guid, PDList> knownPdlLists = new Dictionary<Guid, PDList>();
      private CrmHelper crmHelper = new CrmHelper();
      private PluginManager pluginManager = new PluginManager();
      /// <summary>
      /// Kept out of the controller's own fields, so the WPF image type loads only with the icons
      /// and the controller also loads where WPF is missing.
      /// </summary>
      private static class IconCache
      {
         internal static Dictionary<string, BitmapImage> imageCache = new Dictionary<string, BitmapImage>();
      }
      private bool disableNumberAfterDialing = true;
      private string ctiVersionString = string.Empty;

      /// <summary>
      /// Lazy&lt;T&gt; with a value factory defaults to ExecutionAndPublication mode, so the
      /// private constructor runs once even when several threads read Instance at the same time.
      /// </summary>
      private static readonly Lazy<UIController> instanceLazy = new Lazy<UIController>(valueFactory: () => new UIController());

      private static object syncLock = new object();

      private static Dictionary<string, Dictionary<string, string>> commandFetchesCache = null;

      public event PDLListChangedEvent PDLListChanged
      {
         // Lock-free subscribe: read the current delegate, build the combined one, and publish it
         // only if the field still holds what was read.
         add
         {
            PDLListChangedEvent origVal, newVal;
            // The loop repeats when another thread swapped the field between the read and
            // CompareExchange. The comparison is by reference, so only the exact delegate that was
            // read counts as unchanged.
            do
            {
               origVal = pdlListChangedHandler;
               // Delegate.Combine with a null original returns the new handler itself, so the
               // first subscriber needs no special case.
               newVal = (PDLListChangedEvent)Delegate.Combine(a: origVal, b: value);
            } while (Interlocked.CompareExchange<PDLListChangedEvent>(location1: ref pdlListChangedHandler, value: newVal, comparand: origVal)
                     != origVal);
         }

         // Lock-free unsubscribe with the same retry loop. Delegate.Remove returns the list
         // unchanged if the handler was never added, and returns null when the last handler is
         // removed.
         remove
         {
            PDLListChangedEvent origVal, newVal;
            do
            {
               origVal = pdlListChangedHandler;
               newVal = (PDLListChangedEvent)Delegate.Remove(source: origVal, value: value);
            } while (Interlocked.CompareExchange<PDLListChangedEvent>(location1: ref pdlListChangedHandler, value: newVal, comparand: origVal)
                     != origVal);
         }
      }

      /// <summary>
      /// Same compare-and-swap subscribe and unsubscribe pattern as PDLListChanged, applied to
      /// connection-change handlers.
      /// </summary>
      public event CRMConnectionChangedEvent CRMConnectionChanged
      {
         add
         {
            CRMConnectionChangedEvent origVal, newVal;
            do
            {
               origVal = connectionChangedHandler;
               newVal = (CRMConnectionChangedEvent)Delegate.Combine(a: origVal, b: value);
            } while (Interlocked.CompareExchange<CRMConnectionChangedEvent>(location1: ref connectionChangedHandler, value: newVal, comparand: origVal)
                     != origVal);
         }

         remove
         {
            CRMConnectionChangedEvent origVal, newVal;
            do
            {
               origVal = connectionChangedHandler;
               newVal = (CRMConnectionChangedEvent)Delegate.Remove(source: origVal, value: value);
            } while (Interlocked.CompareExchange<CRMConnectionChangedEvent>(location1: ref connectionChangedHandler, value: newVal, comparand: origVal)
                     != origVal);
         }
      }

      /// <summary>
      /// Same lock-free accessor pattern, applied to refresh-request handlers.
      /// </summary>
      public event RefreshPDLRequestChanged RefreshPDLRequestChangedEvent
      {
         add
         {
            RefreshPDLRequestChanged origVal, newVal;
            do
            {
               origVal = refreshPdlRequestChanged;
               newVal = (RefreshPDLRequestChanged)Delegate.Combine(a: origVal, b: value);
            } while (Interlocked.CompareExchange<RefreshPDLRequestChanged>(location1: ref refreshPdlRequestChanged, value: newVal, comparand: origVal)
                     != origVal);
         }

         remove
         {
            RefreshPDLRequestChanged origVal, newVal;
            do
            {
               origVal = refreshPdlRequestChanged;
               newVal = (RefreshPDLRequestChanged)Delegate.Remove(source: origVal, value: value);
            } while (Interlocked.CompareExchange<RefreshPDLRequestChanged>(location1: ref refreshPdlRequestChanged, value: newVal, comparand: origVal)
                     != origVal);
         }
      }

      private SettingsEntity LoadServerSettings()
      {
         return ServerSettingsController.Instance.ServerSettings;
      }


      private LicenseResult GetLicenseInformation()
      {
         return LicenseInfo.LicenseInformation;
      }

      /// <summary>
      /// The result argument is not examined; every callback leads to ResetLicenseInfo.
      /// </summary>
      private void OnLicenseResult(LicenseResult result)
      {
         ResetLicenseInfo();
      }

      #endregion

      #region tp_Methods

      /// <summary>
      /// Returns the single instance of UIController
      /// </summary>
      public static UIController Instance
      {
         get
         {
            return instanceLazy.Value;
         }
      }

      #endregion

      #region tn_Properties

      /// <summary>
      /// A list holding the known PDL  
      /// </summary>
      public Dictionary<Guid, PDList> KnownPDLList
      {
         // The setter replaces the whole dictionary without a null check, so callers reading
         // KnownPDLList afterwards see whatever was assigned.
         get { return knownPdlLists; }

         set { knownPdlLists = value; }
      }

      public string ExtensionSequence
      {
         get { return extensionSequence; }
         set { extensionSequence = value; }
      }

      /// <summary>
      /// The call-out properties are plain field wrappers with no validation; each starts null and
      /// keeps the last assigned value.
      /// </summary>
      public string CallOutType
      {
         get { return callOutType; }
         set { callOutType = value; }
      }

      public string CallOutNumber
      {
         get { return callOutNumber; }
         set { callOutNumber = value; }
      }

      public string CallOutName
      {
         get { return callOutName; }
         set { callOutName = value; }
      }

      public string CallOutTmpType
      {
         get { return callOutTmpType; }
         set { callOutTmpType = value; }
      }

      public string CallOutTmpNumber
      {
         get { return callOutTmpNumber; }
         set { callOutTmpNumber = value; }
      }

      public string CallOutTmpName
      {
         get { return callOutTmpName; }
         set { callOutTmpName = value; }
      }

      public string CallOutOriginalType
      {
         get { return callOutOriginalType; }
         set { callOutOriginalType = value; }
      }

      public string CallOutOriginalNumber
      {
         get { return callOutOriginalNumber; }
         set { callOutOriginalNumber = value; }
      }

      public string CallOutOriginalName
      {
         get { return callOutOriginalName; }
         set { callOutOriginalName = value; }
      }

      public string CallOutAppID
      {
         get { return callOutAppId; }
         set { callOutAppId = value; }
      }


      public bool SuppressNumberMode
      {
         get { return suppressNumberMode; }
         set { suppressNumberMode = value; }
      }

      public string CallOutTmpOriginalType
      {
         get { return callOutTmpOriginalType; }
         set { callOutTmpOriginalType = value; }
      }

      public string CallOutTmpOriginalNumber
      {
         get { return callOutTmpOriginalNumber; }
         set { callOutTmpOriginalNumber = value; }
      }

      public string CallOutTmpOriginalName
      {
         get { return callOutTmpOriginalName; }
         set { callOutTmpOriginalName = value; }
      }

      public string CTIVersion
      {
         get
         {
            // An empty string counts as not yet computed, so the assembly's full display name
            // (name, version, culture, public key token) is fetched on first use and then kept.
            if (string.IsNullOrEmpty(value: ctiVersionString))
               ctiVersionString = Assembly.GetExecutingAssembly().FullName;

            return ctiVersionString;
         }
      }

      public string CTIVersionMajorMinor
      {
         get
         {
            if (ctiVersionMajorMinorCache == null)
               try
               {
                  var fivo = FileVersionInfo.GetVersionInfo(fileName: Assembly.GetExecutingAssembly().Location);
                  ctiVersionMajorMinorCache = fivo.FileVersion;
               }
               catch
               {
                  ctiVersionMajorMinorCache = string.Empty;
               }

            return ctiVersionMajorMinorCache;
         }
      }

      /// <summary>
      /// Reads the static flag live, so it reflects the value the constructor derived from the
      /// registry and any later change to it.
      /// </summary>
      public bool DebugMode => Debugger.DebuggingIsActive;


      public void DebugMsg(string text, string stackTrace)
      {
         try
         {
            // Text and stack trace are joined with a newline and " at "; for example, "Failed" and
            // "Foo()" become "Failed\n at Foo()".
            DebugMsg(as_text: $"{text}\n at {stackTrace}");
         } catch{}
      }

      public void DebugMsgForce(string text, string stackTrace)
      {
         try
         {
            // Same formatting as DebugMsg(text, stackTrace), but routed through the forced writer
            // that ignores the debug flag.
            DebugMsgForce(as_text: $"{text}\n at {stackTrace}");         
         } catch{}
      }


      /// <summary>
      /// A static lock, so every forced write in this process is serialized; other processes
      /// writing the same file are not covered by it.
      /// </summary>
      private static readonly object forceLogLock = new object();

      /// <summary>
      /// Writes to the user debug log even while debugging is off; exceptions are swallowed.
      /// </summary>
      public void DebugMsgForce(string as_text)
      {
         try
         {
            // If DebugFolderLocation has an extension it is treated as a file path and its
            // directory is used; for example, D:\Logs\AC2Debug.txt gives D:\Logs. If it is null,
            // CreateDirectory throws and the catch swallows it, so nothing is written.
            var folder = Path.HasExtension(Debugger.DebugFolderLocation) ? Path.GetDirectoryName(Debugger.DebugFolderLocation) : Debugger.DebugFolderLocation;
            lock (forceLogLock)
            {
               // CreateDirectory does nothing when the folder already exists, so calling it on
               // every write is harmless.
               Directory.CreateDirectory(folder);
               // Each line starts with local time in year-month-day, 24-hour time with
               // milliseconds, then one space, the text and a newline.
               File.AppendAllText(Path.Combine(folder, "UserDebug.txt"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + as_text + Environment.NewLine);
            }
         }
         catch
         {
         }
      }

      public void DebugMsg(string as_text)
      {
         try
         {
            // While debugging is off the message is dropped here and never reaches the connection.
            if (Debugger.DebuggingIsActive)
            {
               ManagedConnection.Instance.DebugMsg(message: as_text);
            }
         }
         catch
         {
         }
      }

      public event OnUserNotification UserNotify
      {
         add
         {
            OnUserNotification origVal, newVal;
            do
            {
               origVal = userNotification;
               newVal = (OnUserNotification)Delegate.Combine(a: origVal, b: value);
            } while (Interlocked.CompareExchange<OnUserNotification>(location1: ref userNotification, value: newVal, comparand: origVal)
                     != origVal);
         }

         remove
         {
            OnUserNotification origVal, newVal;
            do
            {
               origVal = userNotification;
               newVal = (OnUserNotification)Delegate.Remove(source: origVal, value: value);
            } while (Interlocked.CompareExchange<OnUserNotification>(location1: ref userNotification, value: newVal, comparand: origVal)
                     != origVal);
         }
      }

      public int ClientFirst_BadStatus
      {
         get
         {
            if (badStatusValue.HasValue)
            {
               return badStatusValue.Value;
            }

            // LoadOptionSetValues runs only while the field has no value. If it still has none
            // afterwards, -1 is returned and nothing is cached, so the next read tries loading
            // again.
            LoadOptionSetValues();

            return badStatusValue ?? -1;
         }
      }

      public int ClientFirst_UnknownStatus
      {
         get
         {
            if (unknownStatusValue.HasValue)
            {
               return unknownStatusValue.Value;
            }

            // Same load-on-demand pattern as ClientFirst_BadStatus, with -1 returned if no value
            // was loaded.
            LoadOptionSetValues();

            return unknownStatusValue ?? -1;
         }
      }

      public int ClientFirst_GoodStatus
      {
         get
         {
            if (goodStatusValue.HasValue)
            {
               return goodStatusValue.Value;
            }

            // Same load-on-demand pattern, with -1 as the fallback when loading leaves the field
            // empty.
            LoadOptionSetValues();

            return goodStatusValue ?? -1;
         }
      }

      public List<string> UndesiredEntities
      {
         get
         {
            if (undesiredEntityList == null)
            {
               // The empty list is assigned before the try, so a failing read leaves an empty list
               // cached and the sources are not consulted again.
               undesiredEntityList = new List<string>();
               try
               {
                  var lst = ServerSettingsController.Instance.UndesiredEntities;

                  // The server setting takes priority; the registry key is read only when the
                  // server value is null or empty.
                  if (string.IsNullOrEmpty(value: lst))
                  {
                     lst = RegistryController.Instance.ReadRegistryKey(keyName: RegistryController.eRegKeys.UndesiredEntityOutput
                                                                                               .ToString());
                  }

                  if (!string.IsNullOrEmpty(value: lst))
                  {
                     // Splits on semicolons without trimming or dropping blanks; for example,
                     // "account;contact;" gives "account", "contact" and an empty string.
                     var newUndesiredEntities = lst.Split(separator: new[] { ';' }).ToList();
                     if (newUndesiredEntities != null)
                        undesiredEntityList = newUndesiredEntities;
                  }
               }
               catch
               {
               }
            }

            return undesiredEntityList;
         }
      }

      public List<string> UndesiredActivities
      {
         get
         {
            if (undesiredActivityList == null)
            {
               // Same pattern as UndesiredEntities: an empty list is cached first, so any
               // exception results in an empty, permanent list.
               undesiredActivityList = new List<string>();
               try
               {
                  var lst = ServerSettingsController.Instance.UndesiredActivities;

                  // Falls back to the registry only when the server setting is null or empty.
                  if (string.IsNullOrEmpty(value: lst))
                  {
                     lst = RegistryController.Instance
                                             .ReadRegistryKey(keyName: RegistryController.eRegKeys.UndesiredActivityTypes.ToString());
                  }

                  if (!string.IsNullOrEmpty(value: lst))
                  {
                     // Split on ';' as for entities; empty segments stay in the list.
                     var newUndesiredEntities = lst.Split(separator: new[] { ';' }).ToList();
                     if (newUndesiredEntities != null)
                        undesiredActivityList = newUndesiredEntities;
                  }
               }
               catch
               {
               }
            }

            return undesiredActivityList;
         }
      }
      public Dictionary<string, Dictionary<string, string>> CommandFetchesDict
      {
         get
         {
            if (commandFetchesDict == null)
            {
               try
               {
                  // Source order is the server CommandFetches setting, then the
                  // RelatedRecordsFetches registry key, then an empty dictionary.
                  var lst = ServerSettingsController.Instance
                                                    .ReadSetting(settingsName: ServerSettingsController.eServerConfigStrings.CommandFetches
                                                                                               .ToString());

                  if (!string.IsNullOrEmpty(value: lst))
                  {
                     commandFetchesDict = ControllerHelper.ConvertIntoDictionary(relatedFetches: lst);
                  }
                  else
                  {
                     lst = RegistryController.Instance
                                             .ReadRegistryKey(keyName: RegistryController.eRegKeys.RelatedRecordsFetches.ToString());

                     if (!string.IsNullOrEmpty(value: lst))
                     {
                        commandFetchesDict = ControllerHelper.ConvertIntoDictionary(relatedFetches: lst);
                     }
                     else
                     {
                        commandFetchesDict = new Dictionary<string, Dictionary<string, string>>();
                     }
                  }
               }
               catch
               {
                  // Any exception from either source or from the conversion yields an empty
                  // dictionary, which is cached like a real result.
                  commandFetchesDict = new Dictionary<string, Dictionary<string, string>>();
               }

               // Guards against ConvertIntoDictionary returning null, keeping the rule that this
               // property never returns null.
               if (commandFetchesDict == null) commandFetchesDict = new Dictionary<string, Dictionary<string, string>>();
            }

            return commandFetchesDict;
         }
      }

      public bool IsActiveCall
      {
         get
         {
            var result = false;

            try
            {
               // Any exception here, such as a missing default plugin, is caught below and
               // reported as no active call.
               if (Instance.PluginManager.DefaultPlugin.CallActive)
               {
                  result = true;
               }
               else
               {
                  result = false;
               }
            }
            catch
            {
               result = false;
            }

            return result;
         }
      }

      public string ApplicationPath
      {
         get { return applicationPath; }
      }

      /// <summary>
      /// Set from the constructor; ApplicationPath exposes it read-only.
      /// </summary>
      private void SetApplicationPath(string path)
      {
         applicationPath = path;
      }


      public bool IsAttachedToPDL
      {
         get { return isAttachedToPdl; }
         set { isAttachedToPdl = value; }
      }

      public Guid CalledEntityIdFromCrmCallBtn
      {
         // Holds Guid.Empty until a value is assigned.
         get { return calledEntityId; }
         set { calledEntityId = value; }
      }

      public CrmDataProvider.CRMWebService.UserSettings CrmUserSettings
      {
         get
         {
            if (userSettingsCache != null)
            {
               return userSettingsCache;
            }

            // The as cast yields null when the communicator is of another type or is null; then
            // nothing is cached and the next read tries again.
            var cs = ManagedConnection.Instance.CrmCommunicator as CrmService2011;

            if (cs != null)
            {
               userSettingsCache = cs.UserSettings;
            }

            if (userSettingsCache != null)
            {
               // Each getter is run once and its value discarded, so any work these getters do, or
               // any exception they throw, happens during this first read while the cache is
               // already set.
               _ = userSettingsCache.DateFormatString;
               _ = userSettingsCache.DateSeparator;
               _ = userSettingsCache.TimeFormatString;
               _ = userSettingsCache.TimeSeparator;
            }

            return userSettingsCache;
         }
      }

      #endregion
   }
}
