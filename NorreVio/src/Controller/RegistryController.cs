using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using ALVORIA.CrmDataProvider.DPController;

namespace NorreVio.Controller
{
    public sealed partial class RegistryController
    {
        #region Members & Getters

        private ErrorOccuredDelegate errorHandler;

        /// <summary>
        /// singleton Instance
        /// </summary>
        private static readonly RegistryController instance = new RegistryController();

        /// <summary>
        /// the instance of the singleton class
        /// </summary>
        public static RegistryController Instance { get { return instance; } }

        /// <summary>
        /// raised if any exceptions occur
        /// </summary>
        public event ErrorOccuredDelegate OnError { add { errorHandler += value; } remove { errorHandler -= value; } }

        /// <summary>
        /// keeps the registry lookups
        /// </summary>
        private Dictionary<string, List<string>> keyGroups = new Dictionary<string, List<string>>();

        /// <summary>
        /// hold the crm server name
        /// </summary>
        private string crmServerNameCache;
        private string lineNameCache;
        private string localSettingsPathCache;
        private string installationPath;
        private string cachedAreaCode;
        private string countryCodeCache;
        private string cachedOutsideAccess;
        private string cachedOutsideAccessLD;
        private string cachedOutsideAccessInt;
        private string cachedInternationalCarrierCode;
        private string cachedLongDistanceAccess;
        private string cachedLongDistanceCarrierCode;

        /// <summary>
        /// set when a value has been delivered by the server settings
        /// </summary>
        private bool valueLoaded;

        private bool overrideFlag01;
        private bool overrideFlag02;
        private bool overrideFlag03;
        private bool overrideFlag04;
        private bool overrideFlag05;
        private bool overrideFlag06;
        private bool overrideFlag07;
        private bool overrideFlag08;
        private bool overrideFlag09;
        private bool overrideFlag10;
        private bool overrideFlag11;
        private bool overrideFlag12;
        private bool overrideFlag13;
        private bool overrideFlag14;
        private bool overrideFlag15;

        /// <summary>
        /// is using the index or not
        /// </summary>
        private bool isServerOverrideSearchThroughCallIndexTable;

        private bool overrideFlag16;
        private bool overrideFlag17;
        private bool overrideFlag18;
        private bool overrideFlag19;
        private bool overrideFlag20;
        private bool overrideFlag21;
        private bool overrideFlag22;
        private bool overrideFlag23;
        private bool overrideFlag24;
        private bool overrideFlag25;
        private bool overrideFlag26;

        /// <summary>
        /// Show Balloon when lift is reacted
        /// </summary>
        private bool isServerOverrideReactOnLift;

        private bool overrideFlag27;
        private bool overrideFlag28;
        private bool overrideFlag29;
        private bool overrideFlag30;
        private bool overrideFlag31;
        private bool overrideFlag32;
        private bool overrideFlag33;
        private bool overrideFlag34;
        private bool overrideFlag35;
        private bool overrideFlag36;
        private bool overrideFlag37;
        private bool overrideFlag38;
        private bool overrideFlag39;
        private bool overrideFlag40;
        private bool overrideFlag41;
        private bool overrideFlag42;
        private bool overrideFlag43;
        private bool overrideFlag44;
        private bool overrideFlag45;
        private bool overrideFlag46;
        private bool overrideFlag47;
        private bool overrideFlag48;
        private bool overrideFlag49;
        private bool overrideFlag50;
        private bool overrideFlag51;
        private bool overrideFlag52;
        private bool overrideFlag53;

        /// <summary>
        /// override removeLeadingCharacterOnNumber
        /// </summary>
        private bool isServerOverrideRemoveLeadingCharacterOnNumber;

        private bool overrideFlag54;
        private bool overrideFlag55;
        private bool overrideFlag56;

        private bool? cachedUseNadp;
        private bool? cachedStoreChatAtEnd;

        /// <summary>
        /// set while the registry entries are being created
        /// </summary>
        private bool isInitializing;

        /// <summary>
        /// MyPhoneCallStatus Open
        /// </summary>
        /// <remarks>TIClient_V2-208 MPC</remarks>
        private int? myPhoneCallStatusOpenCache;

        /// <summary>
        /// MyPhoneCallStatus Closed
        /// </summary>
        /// <remarks>TIClient_V2-208 MPC</remarks>
        private int? myPhoneCallStatusClosedCache;

        public int? _windowHeight;
        public int? _windowWidth;
        private bool overrideBallonDelayValue;
        public int? _ballonDelay;
        private string cachedUnknownCallerEntity;
        public bool? _reactOnLift;
        private PositionStyle? balloonPositionStyle;
        private bool? cachedOpenPhoneOnIncomingPersonal;
        private bool? cachedOpenPhoneOnOutgoingPersonal;
        private int? cachedCallThreshold;
        private int? cachedCheckPdlInterval;
        private bool? cachedUseDfr;
        private bool? cachedAlwaysDialAreaCode;
        private bool? cachedAlwaysDialAreaCodeWithTrunkCode;
        private bool? cachedIsChat2010Activated;
        private bool? chat2013ActivatedCache;
        private bool? defaultBrowserCache;
        private string appIdCache;
        private bool? ignoreNextDatePdlCache;
        private bool? cachedUseSimpleBalloon;
        private string cachedPureCountryCode;
        private string cachedExitCode;
        private string cachedTrunkCode;
        private bool? cachedBaicPreprocessing;
        private bool? cachedWysiwygPreprocessing;
        private bool? cachedAutoFillRegarding;
        private string cachedMultipleAreaCodes;
        private string cachedNxxAreaCodeToCall;
        private string cachedNxxNumberToDial;
        private string[] keyList01;
        private string[] cachedNxxPrefixes;
        private string cachedLocalDialingNumberLength;
        private string cachedAlvoriaLongDistanceCarrierCode;
        private string cachedPhoneActionMode;
        private bool? cachedIgnoreOutsideAccessNumber;
        private bool? cachedInvokeSavePdl;
        private bool? cachedInternalCallShowBalloonIn;
        private bool? cachedInternalCallShowBalloonOut;
        private int? connectionCheckIntervalCache;
        private bool? answerBtnEnabledCache;
        private bool? cachedSuppressChat;
        private bool? endcallBtnEnabledCache;
        private int? cachedSavingTimeInterval;
        private string searchPotentialMatchesCache;
        private int? cachedTakeMaxRightDigitsFromIncomingNumber;
        private int? cachedTakeMaxRightDigitsFromOriginal;
        private bool? cachedRemoveLeadingCharIncoming;
        private bool? cachedRemoveLeadingCharOutgoing;
        private List<string> displays;
        private string selectedDisplay;
        private string cachedUnifiedInterfaceId;

        #endregion

        /// <summary>
        /// The constructor is private. The only instance is the static one exposed through
        /// Instance.
        /// </summary>
        private RegistryController()
        {
        }

        /// <summary>
        /// Inits out singlton class and creates the registry entries
        /// </summary>
        public void Initialize()
        {
            // Any failure while creating the keys is only written to the debug output. Startup
            // continues without rethrowing.
            try
            {
                EnsureRegistryKeys();
            }
            catch (Exception ex)
            {
                if (UIController.Instance.DebugMode) UIController.Instance.DebugMsg("System.Exception " + ex.Message);
            }
        }

        #region Status


        /// <summary>
        /// returns if the server values have been changed
        /// </summary>
        public bool IsServerOverride
        {
            get { return valueLoaded; }
        }

        /// <summary>
        /// returns if the server removeLeadingCharacterOnNumber values have been changed
        /// </summary>
        public bool IsServerOverrideRemoveLeadingCharacterOnNumber
        {
            get { return isServerOverrideRemoveLeadingCharacterOnNumber; }
        }

        /// <summary>
        /// returns if the server values have been changed
        /// </summary>
        public bool IsServerOverrideSearchThroughCallIndexTable
        {
            get { return isServerOverrideSearchThroughCallIndexTable; }
        }

        /// <summary>
        /// returns if the server values have been changed
        /// </summary>
        public bool IsServerOverridereactOnLift
        {
            get { return isServerOverrideReactOnLift; }
        }

        #endregion

        #region Specific Properties

        /// <summary>
        /// hold the root of the TCI call info
        /// </summary>
        public string CallInfoRoot
        {
            // CallInfoRoot and TapiCallOutRoot both resolve to the same application root, so keys
            // read through either path share one registry location.
            get { return DPRegistryController.ApplicationRegistryRoot; }
        }

        /// <summary>
        /// Hive part of the full key names the registry watchers take.
        /// </summary>
        public string SubKeyPath
        {
            get { return @"HKEY_CURRENT_USER\"; }
        }

        /// <summary>
        /// Value that lists the plug-ins to load, split by '|' (written by the installer).
        /// </summary>
        public const string PluginsToLoad = "PluginsToLoad";

        /// <summary>
        /// hold the root of the TCI call info
        /// </summary>
        public string TapiCallOutRoot
        {
            get { return DPRegistryController.ApplicationRegistryRoot; }
        }

        #region Register Registry Keys
        /// <summary>
        /// Create entries in registry for any keys which don't exist (this method DOES NOT create any standard key values)
        /// </summary>
        /// <remarks>TIClient V2 Lync Integration</remarks>
        private void EnsureRegistryKeys()
        {
            // Guards against re-entry. A call that arrives while the keys are being created
            // returns at once and does nothing. Each Try method below catches its own exceptions,
            // so the flag is always cleared at the end.
            if (isInitializing) return;
            isInitializing = true;

            // The order sets the source of each value. The URL is only synchronised between the
            // two hives and is never taken from the server settings. The backup server also comes
            // from the hives only. Every other key is read from the server settings first.
            eRegKeys rk = eRegKeys.TCI_CRM_URL;
            TryReadLocalValue(rk.ToString(), this.CallInfoRoot);
            rk = eRegKeys.TCI_CRM_Server_Backup;
            TryReadFallbackValue(rk.ToString(), this.CallInfoRoot);
            rk = eRegKeys.TCI_CRM_Server_Port;
            TryReadSettingValue(rk.ToString(), this.CallInfoRoot);
            rk = eRegKeys.TCI_CRM_Org_Name;
            TryReadSettingValue(rk.ToString(), this.CallInfoRoot);
            rk = eRegKeys.TCI_Lookup_Queue;
            TryReadSettingValue(rk.ToString(), this.CallInfoRoot);
            rk = eRegKeys.TAPIProvider;
            TryReadSettingValue(rk.ToString(), this.CallInfoRoot);
            rk = eRegKeys.TAPILine;
            TryReadSettingValue(rk.ToString(), this.CallInfoRoot);
            rk = eRegKeys.OC_activity;
            TryReadSettingValue(rk.ToString(), this.CallInfoRoot);
            rk = eRegKeys.OC_gen_act;
            TryReadSettingValue(rk.ToString(), this.CallInfoRoot);
            rk = eRegKeys.debug;
            TryReadSettingValue(rk.ToString(), this.CallInfoRoot);
            rk = eRegKeys.Min_Num_Len;
            TryReadSettingValue(rk.ToString(), this.CallInfoRoot);
            rk = eRegKeys.CallThreshold;
            TryReadSettingValue(rk.ToString(), this.CallInfoRoot);
            rk = eRegKeys.BalloonX;
            TryReadSettingValue(rk.ToString(), this.CallInfoRoot);
            rk = eRegKeys.BalloonY;
            TryReadSettingValue(rk.ToString(), this.CallInfoRoot);
            rk = eRegKeys.BalloonDelay;
            TryReadSettingValue(rk.ToString(), this.CallInfoRoot);
            rk = eRegKeys.PreventOfferingPopups;
            TryReadSettingValue(rk.ToString(), this.CallInfoRoot);
            rk = eRegKeys.PreventDialingPopups;
            TryReadSettingValue(rk.ToString(), this.CallInfoRoot);
            rk = eRegKeys.autoCloseBalloon;
            TryReadSettingValue(rk.ToString(), this.CallInfoRoot);
            rk = eRegKeys.removeLeadingCharacterOnNumber;
            TryReadSettingValue(rk.ToString(), this.CallInfoRoot);
            rk = eRegKeys.reactOnLift;
            TryReadSettingValue(rk.ToString(), this.CallInfoRoot);
            rk = eRegKeys.X_Offset;
            TryReadSettingValue(rk.ToString(), this.CallInfoRoot);
            rk = eRegKeys.Y_Offset;
            TryReadSettingValue(rk.ToString(), this.CallInfoRoot);
            rk = eRegKeys.DisplayValueFontSize;
            TryReadSettingValue(rk.ToString(), this.CallInfoRoot);
            rk = eRegKeys.CloseInactiveBalloon;
            TryReadSettingValue(rk.ToString(), this.CallInfoRoot);
            // These two names are not members of eRegKeys, so they are passed as literal strings
            // and must match the registry value names exactly.
            TryReadSettingValue("TI_CRM_Server2", this.CallInfoRoot);
            TryReadSettingValue("TI_Index_CRM2", this.CallInfoRoot);
            isInitializing = false;
        }

        /// <summary>
        /// Copies a registry entry from LOCAL MACHINE to CURRENT USER under the application root, or the other way round if only the user entry exists.
        /// </summary>
        /// <param name="aRegKeyName">The key name for the registry entry</param>
        /// <returns>True if the entry could be handled, false if an error occurred.</returns>
        /// <remarks>TIClient V2.3.5894.15242</remarks>
        private bool TryEnsureKey(string aRegKeyName)
        {
            string registryRead = null;
            try
            {
                // Here the machine value takes precedence: when it exists, the user hive is only
                // filled, never read back to the machine. This returns false only when a read
                // throws. A failed machine write still returns true.
                registryRead = ReadLocalMachineKey(aRegKeyName, true);

                if (registryRead != null)
                {
                    // Copy the machine value to the current user if it is missing there
                    if (ReadRegistryKey(aRegKeyName) == null)
                        WriteCurrentUserKey(aRegKeyName, registryRead);

                    return true;
                }

                // Read the reg key.
                registryRead = ReadRegistryKey(aRegKeyName);

                if (registryRead != null)
                {
                    try
                    {
                        // This copies the user value to the machine. It may fail for lack of
                        // rights, and that failure is ignored.
                        WriteLocalMachineKey(aRegKeyName, registryRead);
                    }
                    catch { }
                }

                return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Create a registry key entry from the server settings, or synchronise it between LOCAL MACHINE and CURRENT USER
        /// </summary>
        /// <param name="aRegKey">the key name to use</param>
        /// <param name="aRegKeyRoot">the registry root path (software\*\)</param>
        private bool TryReadSettingValue(string aRegKey, string aRegKeyRoot)
        {
            try
            {
                // A non-empty server setting overwrites the CURRENT USER value on every run. Local
                // edits to such a key therefore do not survive the next start.
                string registryValue = ServerSettingsController.Instance.ReadSetting(aRegKey);

                // A server setting takes precedence over the registry content
                if (registryValue != string.Empty)
                {
                    WriteCurrentUserSubKey(aRegKey, registryValue, aRegKeyRoot);
                    return true;
                }

                // Check the value in registry is set
                string registryRead = ReadRegistryLMKey(aRegKey, aRegKeyRoot);

                // There is no machine value. If the user has one, it is copied up to LOCAL MACHINE
                // so that other users of the machine can pick it up later.
                if (registryRead == null)
                {
                    // Try and read any existing content in the HKCU registry
                    string currentUserHKEYVersion = ReadRegistryKey(aRegKey, aRegKeyRoot);

                    // If there is anything there then save it
                    if (currentUserHKEYVersion != null)
                    {
                        try
                        {
                            // Writing under LOCAL MACHINE can be refused for a user without the
                            // rights. The failure is ignored so that the user value still counts
                            // as handled.
                            WriteLocalMachineSubKey(aRegKey, currentUserHKEYVersion, aRegKeyRoot);
                        }
                        catch { }
                    }

                    return true;
                }

                // The machine value only fills a missing user value. An existing user value is
                // never replaced, so the user copy wins over the machine copy.
                if (ReadRegistryKey(aRegKey, aRegKeyRoot) == null)
                    WriteCurrentUserSubKey(aRegKey, registryRead, aRegKeyRoot);

                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Synchronise a registry key entry between LOCAL MACHINE and CURRENT USER under application root
        /// </summary>
        /// <param name="aRegKey">the key name to use</param>
        /// <param name="aRegKeyRoot">the registry root path (software\*\)</param>
        private bool TryReadFallbackValue(string aRegKey, string aRegKeyRoot)
        {
            try
            {
                // Check the value in registry is set
                string registryRead = ReadRegistryLMKey(aRegKey, aRegKeyRoot);

                // Same hive synchronisation as TryReadSettingValue, without the server settings
                // step. The result is true even when neither hive holds the value.
                if (registryRead == null)
                {
                    // Try and read any existing content in the HKCU registry
                    string currentUserHKEYVersion = ReadRegistryKey(aRegKey, aRegKeyRoot);

                    // If there is anything there then save it
                    if (currentUserHKEYVersion != null)
                    {
                        try
                        {
                            // The LOCAL MACHINE write may be refused for lack of rights. That
                            // failure is swallowed and the user value is kept.
                            WriteLocalMachineSubKey(aRegKey, currentUserHKEYVersion, aRegKeyRoot);
                        }
                        catch { }
                    }

                    return true;
                }

                // The user value wins. The machine value is copied only when the user has none.
                if (ReadRegistryKey(aRegKey, aRegKeyRoot) == null)
                    WriteCurrentUserSubKey(aRegKey, registryRead, aRegKeyRoot);

                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Synchronise a registry key entry between LOCAL MACHINE and CURRENT USER under application root
        /// </summary>
        /// <param name="aRegKey">the key name to use</param>
        /// <param name="aRegKeyRoot">the registry root path (software\*\)</param>
        private bool TryReadLocalValue(string aRegKey, string aRegKeyRoot)
        {
            try
            {
                // Check the value in registry is set
                string registryRead = ReadRegistryLMKey(aRegKey, aRegKeyRoot);

                // Same steps as TryReadFallbackValue. The value moves from user to machine when
                // the machine has none, and from machine to user when the user has none.
                if (registryRead == null)
                {
                    // Try and read any existing content in the HKCU registry
                    string currentUserHKEYVersion = ReadRegistryKey(aRegKey, aRegKeyRoot);

                    // If there is anything there then save it
                    if (currentUserHKEYVersion != null)
                    {
                        try
                        {
                            // A refused LOCAL MACHINE write is ignored here as well.
                            WriteLocalMachineSubKey(aRegKey, currentUserHKEYVersion, aRegKeyRoot);
                        }
                        catch { }
                    }

                    return true;
                }

                // An existing CURRENT USER value is left untouched.
                if (ReadRegistryKey(aRegKey, aRegKeyRoot) == null)
                    WriteCurrentUserSubKey(aRegKey, registryRead, aRegKeyRoot);

                return true;
            }
            catch { return false; }
        }
        #endregion

        #region Registry Access

        /// <summary>
        /// read a value from the CURRENT USER registry, empty if not found
        /// </summary>
        public string ReadRegistryCUKey(string keyName, string path)
        {
            // This returns an empty string both for a missing key path and for a missing value,
            // unlike ReadRegistryKey(keyName, path), which returns null. Callers cannot tell
            // "absent" from "set to empty" here.
            RegistryKey key = Registry.CurrentUser.OpenSubKey(path);
            if (key != null)
            {
                if (key.GetValue(keyName) != null)
                    return key.GetValue(keyName).ToString();
                return string.Empty;
            }
            return string.Empty;
        }

        /// <summary>
        /// read a value under the application root, first from CURRENT USER then from LOCAL MACHINE
        /// </summary>
        public string ReadRegistryKey(string keyName)
        {
            bool debug = UIController.Instance.DebugMode;
            // CURRENT USER is read first, so a user value hides the machine value.
            RegistryKey key = Registry.CurrentUser.OpenSubKey(DPRegistryController.ApplicationRegistryRoot);
            if (key != null)
            {
                if (key.GetValue(keyName) != null)
                {
                    if (debug && UIController.Instance.DebugMode)
                        UIController.Instance.DebugMsg(StringLookup.ii(-1439216972) + keyName + StringLookup.ii(-1439216992) + key.GetValue(keyName).ToString());
                    return key.GetValue(keyName).ToString();
                }

                // LOCAL MACHINE is consulted only when the CURRENT USER application root exists.
                // If that root is missing, the method returns null without looking at the machine
                // hive.
                key = Registry.LocalMachine.OpenSubKey(DPRegistryController.ApplicationRegistryRoot);
                if (key != null)
                {
                    if (key.GetValue(keyName) != null)
                    {
                        if (debug && UIController.Instance.DebugMode)
                            UIController.Instance.DebugMsg(StringLookup.ii(-1439216972) + keyName + StringLookup.ii(-1439216992) + key.GetValue(keyName).ToString());
                        return key.GetValue(keyName).ToString();
                    }
                }
                return null;
            }

            // No debug message is written for the debug key itself. The error is still reported.
            if (eRegKeys.debug.ToString() != keyName && UIController.Instance.DebugMode)
                UIController.Instance.DebugMsg(StringLookup.ii(-1439216997) + keyName + StringLookup.ii(-1439217028));

            // A missing CURRENT USER root is reported through OnError as an
            // ArgumentOutOfRangeException carrying the key name. Subscribers receive this for
            // every lookup made while the root is absent.
            ReportError(new ArgumentOutOfRangeException(keyName));
            return null;
        }

        /// <summary>
        /// write a value to the CURRENT USER registry under the application root
        /// </summary>
        internal void WriteCurrentUserKey(string keyName, string inValue)
        {
            // CreateSubKey opens the root, or creates it if absent, and opens it writable, so the
            // first write for a new user also creates the application root.
            RegistryKey key = Registry.CurrentUser.CreateSubKey(DPRegistryController.ApplicationRegistryRoot);
            if (UIController.Instance.DebugMode)
                UIController.Instance.DebugMsg(StringLookup.ii(-1439217065) + DPRegistryController.ApplicationRegistryRoot);

            if (key != null)
            {
                if (UIController.Instance.DebugMode)
                    UIController.Instance.DebugMsg(StringLookup.ii(-1439217065) + keyName + StringLookup.ii(-1439183563) + inValue);
                // The value is always stored as a string. Readers call ToString on what they get
                // back, and the numeric getters parse it.
                key.SetValue(keyName, inValue);
                return;
            }

            if (UIController.Instance.DebugMode)
                UIController.Instance.DebugMsg(StringLookup.ii(-1439217106));

            ReportError(new ArgumentOutOfRangeException(keyName));
        }

        /// <summary>
        /// read a value from the LOCAL MACHINE registry under the application root
        /// </summary>
        private string ReadLocalMachineKey(string keyName, bool verbose)
        {
            // This is opened read-only. A missing root is reported through OnError. A missing
            // value under an existing root only returns null.
            RegistryKey key = Registry.LocalMachine.OpenSubKey(DPRegistryController.ApplicationRegistryRoot);
            if (verbose)
            {
                if (UIController.Instance.DebugMode)
                    UIController.Instance.DebugMsg(StringLookup.ii(-1439214100) + DPRegistryController.ApplicationRegistryRoot);
            }

            if (key != null)
            {
                if (verbose && UIController.Instance.DebugMode)
                    UIController.Instance.DebugMsg(StringLookup.ii(-1439214144));

                if (key.GetValue(keyName) != null)
                {
                    if (verbose && UIController.Instance.DebugMode)
                        UIController.Instance.DebugMsg(StringLookup.ii(-1439214204) + keyName);
                    return key.GetValue(keyName).ToString();
                }

                if (verbose && UIController.Instance.DebugMode)
                    UIController.Instance.DebugMsg(StringLookup.ii(-1439214238) + keyName + StringLookup.ii(-1439214279));
                return null;
            }

            // The debug key is excluded from the debug message, as in ReadRegistryKey.
            if (eRegKeys.debug.ToString() != keyName)
            {
                if (UIController.Instance.DebugMode)
                    UIController.Instance.DebugMsg(StringLookup.ii(-1439214297));
            }

            ReportError(new ArgumentOutOfRangeException(keyName));
            return null;
        }

        /// <summary>
        /// write a value to the LOCAL MACHINE registry under the application root
        /// </summary>
        internal void WriteLocalMachineKey(string keyName, string inValue)
        {
            // This creates the LOCAL MACHINE root if needed. It can throw when the process lacks
            // the rights, so callers wrap it in try/catch.
            RegistryKey key = Registry.LocalMachine.CreateSubKey(DPRegistryController.ApplicationRegistryRoot);
            if (UIController.Instance.DebugMode)
                UIController.Instance.DebugMsg(StringLookup.ii(-1439214360) + DPRegistryController.ApplicationRegistryRoot);

            if (key != null)
            {
                if (UIController.Instance.DebugMode)
                    UIController.Instance.DebugMsg(StringLookup.ii(-1439214360) + keyName + StringLookup.ii(-1439183563) + inValue);
                key.SetValue(keyName, inValue);
                return;
            }

            if (UIController.Instance.DebugMode)
                UIController.Instance.DebugMsg(StringLookup.ii(-1439214398));

            ReportError(new ArgumentOutOfRangeException(keyName));
        }

        /// <summary>
        /// write a value to the CURRENT USER registry under the given path
        /// </summary>
        internal void WriteCurrentUserSubKey(string keyName, string inValue, string path)
        {
            // Unlike WriteCurrentUserKey, the path is taken from the caller, and nothing is
            // written to the debug output.
            RegistryKey key = Registry.CurrentUser.CreateSubKey(path);
            if (key != null)
            {
                key.SetValue(keyName, inValue);
                return;
            }
            ReportError(new ArgumentOutOfRangeException(keyName));
        }

        /// <summary>
        /// write a value to the existing CURRENT USER application root
        /// </summary>
        public void WriteRegistryCUKey(string keyName, string inValue)
        {
            // OpenSubKey does not create the key. When the application root does not exist yet,
            // nothing is written and only an error is reported.
            RegistryKey key = Registry.CurrentUser.OpenSubKey(DPRegistryController.ApplicationRegistryRoot, RegistryKeyPermissionCheck.ReadWriteSubTree);
            if (key != null)
            {
                key.SetValue(keyName, inValue);
                return;
            }
            ReportError(new ArgumentOutOfRangeException(keyName));
        }

        /// <summary>
        /// read a value from the CURRENT USER registry under the given path
        /// </summary>
        public string ReadRegistryKey(string keyName, string path)
        {
            // Null means the value or the path is absent. A missing path is also reported through
            // OnError.
            RegistryKey key = Registry.CurrentUser.OpenSubKey(path);
            if (key != null)
            {
                if (key.GetValue(keyName) != null)
                    return key.GetValue(keyName).ToString();
                return null;
            }
            ReportError(new ArgumentOutOfRangeException(keyName));
            return null;
        }

        /// <summary>
        /// write a value to the LOCAL MACHINE registry under the given path
        /// </summary>
        internal void WriteLocalMachineSubKey(string keyName, string inValue, string path)
        {
            // This creates the path under LOCAL MACHINE. It may throw without the rights, and its
            // callers catch that.
            RegistryKey key = Registry.LocalMachine.CreateSubKey(path);
            if (key != null)
            {
                key.SetValue(keyName, inValue);
                return;
            }
            ReportError(new ArgumentOutOfRangeException(keyName));
        }

        /// <summary>
        /// read a value from the LOCAL MACHINE registry under the given path
        /// </summary>
        public string ReadRegistryLMKey(string keyName, string path)
        {
            // This is read-only and returns null when the value is absent. A missing path is
            // additionally reported through OnError.
            RegistryKey key = Registry.LocalMachine.OpenSubKey(path);
            if (key != null)
            {
                if (key.GetValue(keyName) != null)
                    return key.GetValue(keyName).ToString();
                return null;
            }
            ReportError(new ArgumentOutOfRangeException(keyName));
            return null;
        }

        #endregion

        /// <summary>
        /// hadle an exceptions which may have occured
        /// </summary>
        private void ReportError(Exception e)
        {
            // With no subscriber, errors are dropped silently.
            if (errorHandler != null)
                errorHandler(e);
        }

        /// <summary>
        /// forces the values to be reloaded
        /// </summary>
        public void ResetRegistryCache()
        {
            // Only these two caches are cleared. The phone call status caches and the settings
            // path cache keep their values until restart.
            this.crmServerNameCache = null;
            this.lineNameCache = null;
        }


        #region CRM

        /// <summary>
        /// get the number of visible lines
        /// </summary>
        public int NumberOfLines
        {
            get
            {
                try
                {
                    eRegKeys rk = eRegKeys.numOfLines;
                    string value = ServerSettingsController.Instance.ReadSetting(rk.ToString());
                    // IsServerOverride reflects only the most recent read of this property,
                    // because the flag is rewritten on every get.
                    valueLoaded = value != string.Empty;
                    if (!valueLoaded)
                        value = ReadRegistryKey(rk.ToString());
                    return int.Parse(value);
                }
                catch { return 0; }
            }
            set
            {
                eRegKeys rk = eRegKeys.numOfLines;
                // The setter writes only to CURRENT USER. A non-empty server setting still wins on
                // the next read.
                WriteCurrentUserKey(rk.ToString(), value.ToString());
            }
        }

        /// <summary>
        /// hold the registry value of the status used for open phone calls
        /// </summary>
        public int MyPhoneCallStatus_Open
        {
            get
            {
                // The value is read once per process. A failed parse caches 0 permanently, so
                // later registry edits are not seen.
                if (myPhoneCallStatusOpenCache.HasValue)
                    return myPhoneCallStatusOpenCache.Value;
                try
                {
                    eRegKeys rk = eRegKeys.MyPhoneCallStatus_Open;
                    // A missing value gives null, int.Parse throws, and 0 is cached.
                    myPhoneCallStatusOpenCache = int.Parse(ReadRegistryKey(rk.ToString()));
                }
                catch { myPhoneCallStatusOpenCache = 0; }
                return myPhoneCallStatusOpenCache.Value;
            }
        }

        /// <summary>
        /// hold the registry value of the status used for closed phone calls
        /// </summary>
        public int MyPhoneCallStatus_Closed
        {
            get
            {
                // This is cached once per process like the open status, and 0 is cached on
                // failure.
                if (myPhoneCallStatusClosedCache.HasValue)
                    return myPhoneCallStatusClosedCache.Value;
                try
                {
                    eRegKeys rk = eRegKeys.MyPhoneCallStatus_Closed;
                    myPhoneCallStatusClosedCache = int.Parse(ReadRegistryKey(rk.ToString()));
                }
                catch { myPhoneCallStatusClosedCache = 0; }
                return myPhoneCallStatusClosedCache.Value;
            }
        }

        #endregion


        /// <summary>
        /// hold the root of the crm server
        /// </summary>
        public string CrmServerName
        {
            get
            {
                if (crmServerNameCache == null)
                {
                    // A non-empty server name from the connection's init parameters wins over the
                    // registry.
                    if (UIController.Instance.ManagedConnection.InitParameters.CrmServerName != null && UIController.Instance.ManagedConnection.InitParameters.CrmServerName != string.Empty)
                        crmServerNameCache = UIController.Instance.ManagedConnection.InitParameters.CrmServerName;
                    else
                    {
                        eRegKeys rk = eRegKeys.TCI_CRM_Server;
                        // If the registry has no value, the cache stays null and the registry is
                        // read again on the next get.
                        crmServerNameCache = ReadRegistryKey(rk.ToString());
                    }
                }
                return crmServerNameCache;
            }
        }

        /// <summary>
        /// Hold the name of the line
        /// </summary>
        public string LineName
        {
            get
            {
                // This is not cached and is read from the hives on every get.
                eRegKeys rk = eRegKeys.line_name;
                return ReadRegistryKey(rk.ToString());
            }
            set
            {
                eRegKeys rk = eRegKeys.line_name;
                // The value is written to CURRENT USER only. A null value throws on ToString.
                WriteCurrentUserKey(rk.ToString(), value.ToString());
            }
        }

        /// <summary>
        /// Hold the name of the line
        /// </summary>
        /// <remarks>TIClient 10.1.7400 - Patch 11</remarks>
        public string LineName2
        {
            get
            {
                eRegKeys rk = eRegKeys.line_name2;
                return ReadRegistryKey(rk.ToString());
            }
            set
            {
                eRegKeys rk = eRegKeys.line_name2;
                // The value is written to CURRENT USER only. A null value throws here as well.
                WriteCurrentUserKey(rk.ToString(), value.ToString());
            }
        }

        /// <summary>
        /// Should the next balloon be shown in the secondary monitor?
        /// </summary>
        public bool UseSecondaryScreen
        {
            get
            {
                eRegKeys rk = eRegKeys.reg_position_SecondaryScreen;
                bool useSecondaryScreen;

                try
                {
                    // bool.TryParse accepts "True" or "false" in any case. A missing value or any
                    // other text leaves the result false.
                    bool.TryParse(ReadRegistryKey(rk.ToString()), out useSecondaryScreen);
                }
                catch { useSecondaryScreen = false; }

                return useSecondaryScreen;
            }
        }


        /// <summary>
        /// Hold the name of the settings file
        /// </summary>
        public string LocalSettingsPath
        {
            get
            {
                if (localSettingsPathCache == null)
                {
                    eRegKeys rk = eRegKeys.reg_localSettingsPath;
                    // A null result is not cached, so a missing entry is looked up again on each
                    // get.
                    localSettingsPathCache = ReadRegistryKey(rk.ToString());
                }
                return localSettingsPathCache;
            }
        }

        /// <summary>
        /// Should the phone state affect the Lync availability?
        /// </summary>
        public bool AffectLyncAvailability
        {
            get
            {
                eRegKeys rk = eRegKeys.Affect_Lync_Availability;
                bool affectLyncAvailability;

                try
                {
                    // This is not cached. A missing or unparsable value gives false.
                    bool.TryParse(ReadRegistryKey(rk.ToString()), out affectLyncAvailability);
                }
                catch { affectLyncAvailability = false; }

                return affectLyncAvailability;
            }
        }


        #endregion
    }
}
