/*
 * Holds the cached, lazily loaded settings for how many right-hand digits to keep from incoming
 * and original numbers, whether to strip a leading character on incoming and outgoing calls, which
 * display and unified interface ID are selected, and the list of attached screens. The four
 * numeric and boolean getters ask ServerSettingsController first and fall back to the registry
 * only when the server returns null or empty; SelectedDisplay and UnifiedInterfaceID read the
 * registry alone. Each getter fills its own nullable or reference cache field on first use, so
 * later reads never touch storage again. Every setter updates the cache and writes the
 * current-user registry key named after the matching eRegKeys member.
 */
namespace NorreVio.Controller
{
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;
    using NorreVio;

    public sealed partial class RegistryController
    {
        /// <summary>
        /// Number of right-hand digits to keep from an incoming number. Defaults to 2 when neither
        /// source has a value, the value is not an integer, or reading throws.
        /// </summary>
        public int TakeMaxRightDigitsFromIncomingNumber
        {
            get
            {
                // A cached value, including a default stored after a failed read, is returned
                // without consulting any store again.
                if (this.cachedTakeMaxRightDigitsFromIncomingNumber.HasValue)
                {
                    return this.cachedTakeMaxRightDigitsFromIncomingNumber.Value;
                }
                try
                {
                    // The key name is the enum member's name, so renaming a member in eRegKeys
                    // changes which setting and registry value are read.
                    string settingValue = ServerSettingsController.Instance.ReadSetting(eRegKeys.TakeMaxRightDigitsFromIncomingNumber.ToString());
                    // valueLoaded is one field shared by all four getters, so it only reflects
                    // whichever getter last ran its load path; true here means the server supplied
                    // the value.
                    this.valueLoaded = !string.IsNullOrEmpty(settingValue);
                    if (!this.valueLoaded)
                    {
                        // The registry is consulted only when the server setting is null or empty,
                        // so a server value always wins over a local one.
                        settingValue = Instance.ReadRegistryKey(eRegKeys.TakeMaxRightDigitsFromIncomingNumber.ToString());
                    }
                    if (string.IsNullOrEmpty(settingValue))
                    {
                        this.cachedTakeMaxRightDigitsFromIncomingNumber = new int?(2);
                    }
                    else
                    {
                        int result = 2;
                        // For example, "5" caches 5, while "abc" or "2.5" fail to parse and fall
                        // to the default below.
                        if (int.TryParse(settingValue, out result))
                        {
                            this.cachedTakeMaxRightDigitsFromIncomingNumber = new int?(result);
                        }
                        else
                        {
                            // Needed because int.TryParse sets result to 0 on failure, so the
                            // initial 2 is already lost by this point.
                            this.cachedTakeMaxRightDigitsFromIncomingNumber = new int?(2);
                        }
                    }
                }
                catch
                {
                    // Any exception from either read is swallowed and the default is cached, so
                    // the failing read is not retried for the life of this object.
                    this.cachedTakeMaxRightDigitsFromIncomingNumber = new int?(2);
                }
                return this.cachedTakeMaxRightDigitsFromIncomingNumber.Value;
            }
            set
            {
                // The cache is updated before the write, so this instance returns the new value
                // even if it differs from what the server supplies on a later uncached load.
                this.cachedTakeMaxRightDigitsFromIncomingNumber = new int?(value);
                // The nullable int is turned into its plain number text, e.g. 7 becomes "7", which
                // int.TryParse reads back unchanged.
                Instance.WriteRegistryCUKey(eRegKeys.TakeMaxRightDigitsFromIncomingNumber.ToString(), this.cachedTakeMaxRightDigitsFromIncomingNumber.ToString());
            }
        }

        /// <summary>
        /// Same load order, defaults and caching as TakeMaxRightDigitsFromIncomingNumber, but with
        /// its own cache field and key, so the two values are loaded and stored independently.
        /// </summary>
        public int TakeMaxRightDigitsFromOriginal
        {
            get
            {
                if (this.cachedTakeMaxRightDigitsFromOriginal.HasValue)
                {
                    return this.cachedTakeMaxRightDigitsFromOriginal.Value;
                }
                try
                {
                    string settingValue = ServerSettingsController.Instance.ReadSetting(eRegKeys.TakeMaxRightDigitsFromOriginal.ToString());
                    this.valueLoaded = !string.IsNullOrEmpty(settingValue);
                    if (!this.valueLoaded)
                    {
                        settingValue = Instance.ReadRegistryKey(eRegKeys.TakeMaxRightDigitsFromOriginal.ToString());
                    }
                    if (string.IsNullOrEmpty(settingValue))
                    {
                        this.cachedTakeMaxRightDigitsFromOriginal = new int?(2);
                    }
                    else
                    {
                        int result = 2;
                        if (int.TryParse(settingValue, out result))
                        {
                            this.cachedTakeMaxRightDigitsFromOriginal = new int?(result);
                        }
                        else
                        {
                            this.cachedTakeMaxRightDigitsFromOriginal = new int?(2);
                        }
                    }
                }
                catch
                {
                    this.cachedTakeMaxRightDigitsFromOriginal = new int?(2);
                }
                return this.cachedTakeMaxRightDigitsFromOriginal.Value;
            }
            set
            {
                this.cachedTakeMaxRightDigitsFromOriginal = new int?(value);
                Instance.WriteRegistryCUKey(eRegKeys.TakeMaxRightDigitsFromOriginal.ToString(), this.cachedTakeMaxRightDigitsFromOriginal.ToString());
            }
        }

        /// <summary>
        /// Whether a leading character is removed from incoming numbers; defaults to true when no
        /// value is found, it cannot be parsed, or reading throws.
        /// </summary>
        public bool RemoveLeadingCharIncoming
        {
            get
            {
                if (this.cachedRemoveLeadingCharIncoming.HasValue)
                {
                    return this.cachedRemoveLeadingCharIncoming.Value;
                }
                try
                {
                    string settingValue = ServerSettingsController.Instance.ReadSetting(eRegKeys.RemoveLeadingCharIncoming.ToString());
                    this.valueLoaded = !string.IsNullOrEmpty(settingValue);
                    if (!this.valueLoaded)
                    {
                        settingValue = Instance.ReadRegistryKey(eRegKeys.RemoveLeadingCharIncoming.ToString());
                    }
                    if (string.IsNullOrEmpty(settingValue))
                    {
                        this.cachedRemoveLeadingCharIncoming = new bool?(true);
                    }
                    else
                    {
                        bool result = true;
                        // bool.TryParse accepts "true" or "false" in any letter case, so "False"
                        // caches false while "0", "1" or "yes" fail and fall back to true.
                        if (bool.TryParse(settingValue, out result))
                        {
                            this.cachedRemoveLeadingCharIncoming = new bool?(result);
                        }
                        else
                        {
                            // bool.TryParse leaves result false on failure, so the default has to
                            // be set explicitly here.
                            this.cachedRemoveLeadingCharIncoming = new bool?(true);
                        }
                    }
                }
                catch
                {
                    this.cachedRemoveLeadingCharIncoming = new bool?(true);
                }
                return this.cachedRemoveLeadingCharIncoming.Value;
            }
            set
            {
                this.cachedRemoveLeadingCharIncoming = new bool?(value);
                // The nullable bool's text is "True" or "False", which the getter's bool.TryParse
                // reads back.
                Instance.WriteRegistryCUKey(eRegKeys.RemoveLeadingCharIncoming.ToString(), this.cachedRemoveLeadingCharIncoming.ToString());
            }
        }

        /// <summary>
        /// Outgoing counterpart of RemoveLeadingCharIncoming with the same server-then-registry
        /// order and the same default of true, kept in a separate cache field.
        /// </summary>
        public bool RemoveLeadingCharOutgoing
        {
            get
            {
                if (this.cachedRemoveLeadingCharOutgoing.HasValue)
                {
                    return this.cachedRemoveLeadingCharOutgoing.Value;
                }
                try
                {
                    string settingValue = ServerSettingsController.Instance.ReadSetting(eRegKeys.RemoveLeadingCharOutgoing.ToString());
                    this.valueLoaded = !string.IsNullOrEmpty(settingValue);
                    if (!this.valueLoaded)
                    {
                        settingValue = Instance.ReadRegistryKey(eRegKeys.RemoveLeadingCharOutgoing.ToString());
                    }
                    if (string.IsNullOrEmpty(settingValue))
                    {
                        this.cachedRemoveLeadingCharOutgoing = new bool?(true);
                    }
                    else
                    {
                        bool result = true;
                        if (bool.TryParse(settingValue, out result))
                        {
                            this.cachedRemoveLeadingCharOutgoing = new bool?(result);
                        }
                        else
                        {
                            this.cachedRemoveLeadingCharOutgoing = new bool?(true);
                        }
                    }
                }
                catch
                {
                    this.cachedRemoveLeadingCharOutgoing = new bool?(true);
                }
                return this.cachedRemoveLeadingCharOutgoing.Value;
            }
            set
            {
                this.cachedRemoveLeadingCharOutgoing = new bool?(value);
                Instance.WriteRegistryCUKey(eRegKeys.RemoveLeadingCharOutgoing.ToString(), this.cachedRemoveLeadingCharOutgoing.ToString());
            }
        }

        /// <summary>
        /// Builds the screen list once from Screen.AllScreens and caches it, so screens connected
        /// or removed afterwards do not appear until a new controller instance is used.
        /// </summary>
        public List<string> Displays
        {
            get
            {
                if (this.displays != null)
                {
                    return this.displays;
                }
                this.displays = new List<string>();
                foreach (Screen screen in Screen.AllScreens)
                {
                    string item = string.Empty;
                    // Only the primary screen gets the resource text appended to its device name;
                    // every other screen is listed by its bare DeviceName.
                    if (!screen.Primary)
                    {
                        item = screen.DeviceName;
                    }
                    else
                    {
                        item = screen.DeviceName + Properties.Resources.DisplayLangCode_1;
                    }
                    this.displays.Add(item);
                }
                return this.displays;
            }
        }

        /// <summary>
        /// Name of the display chosen for output, read only from the registry; there is no server
        /// lookup here.
        /// </summary>
        public string SelectedDisplay
        {
            get
            {
                // A null cache means not yet loaded; if the fallback below also yields null, the
                // next get repeats the registry read.
                if (this.selectedDisplay == null)
                {
                    string str = Instance.ReadRegistryKey(eRegKeys.SelectedDisplay.ToString());
                    if (!string.IsNullOrEmpty(str))
                    {
                        this.selectedDisplay = str;
                    }
                    else
                    {
                        // With no stored value, picks the first entry in Displays that contains
                        // any letter, or null when no entry does.
                        this.selectedDisplay = this.Displays.Find(screenName => screenName.Any(c => char.IsLetter(c)));
                    }
                }
                return this.selectedDisplay;
            }
            set
            {
                // The registry is written only when the value differs from the cached one, so
                // assigning the same name twice does not write again.
                if (value != this.selectedDisplay)
                {
                    this.selectedDisplay = value;
                    Instance.WriteRegistryCUKey(eRegKeys.SelectedDisplay.ToString(), this.selectedDisplay.ToString());
                }
            }
        }

        /// <summary>
        /// Interface identifier read from the registry only, cached after the first read.
        /// </summary>
        public string UnifiedInterfaceID
        {
            get
            {
                if (this.cachedUnifiedInterfaceId != null)
                {
                    return this.cachedUnifiedInterfaceId;
                }
                string str = Instance.ReadRegistryKey(eRegKeys.UnifiedInterfaceID.ToString());
                if (!string.IsNullOrEmpty(str))
                {
                    this.cachedUnifiedInterfaceId = str;
                }
                else
                {
                    // A missing value is cached as an empty string rather than null, so the
                    // registry is read only once even when no ID is stored.
                    this.cachedUnifiedInterfaceId = string.Empty;
                }
                return this.cachedUnifiedInterfaceId;
            }
            set
            {
                if (value != this.cachedUnifiedInterfaceId)
                {
                    this.cachedUnifiedInterfaceId = value;
                    // A null assignment is stored in the registry as an empty string, which the
                    // getter later treats the same as a missing key.
                    Instance.WriteRegistryCUKey(eRegKeys.UnifiedInterfaceID.ToString(), (this.cachedUnifiedInterfaceId != null) ? this.cachedUnifiedInterfaceId.ToString() : string.Empty);
                }
            }
        }

        public delegate void ErrorOccuredDelegate(Exception ex);

        /// <summary>
        /// The first five members take the implicit values 0 to 4, with none at 4; the members
        /// below continue from 5 upward.
        /// </summary>
        public enum PositionDirection
        {
            left,
            top,
            right,
            bottom,
            none,
            // Positions the user interface (003) asks for; the browser helpers treat them as none.
            UpRight,
            DownLeft,
            BottomRight,
            TopCenter,
            Center,
            Max,
            XY,
            NewWindow
        }

        public enum PositionStyle
        {
            fromLeftToRight,
            fromUpToDown,
            overlapping,
            automatic
        }

        /// <summary>
        /// Each member's name, via ToString, is the key name used for settings and registry
        /// lookups, so member names must match the stored key names exactly.
        /// </summary>
        internal enum eRegKeys
        {
            MSSQL_Server_Name,
            MSSQL_CRM_DB_Name,
            CRM_Server_Name,
            language,
            IC_open,
            IC_activity,
            IC_open_new_acc,
            IC_gen_act,
            OC_activity,
            OC_gen_act,
            debug,
            window_param,
            path,
            Min_Num_Len,
            CallThreshold,
            BalloonX,
            BalloonY,
            BalloonDelay,
            exchgnStatus,
            exchngID,
            exchngType,
            autoCloseBalloon,
            removeLeadingCharacterOnNumber,
            reactOnLift,
            unknownCallerEntity,
            callOutNumber,
            dorroNoHandler,
            includeDeactivatedEntities,
            applicationStatus,
            numOfLines,
            openActivityUnrecongized,
            forceIDF,
            preventEventDrops,
            useWindowsCallingParameters,
            partialSearch,
            directDialingIdentifier,
            useSimpleBalloon,
            limitAllPopupsToThreshold,
            popupBlockExceptionList,
            localSettingsPath,
            CallOut,
            ActiveProfile,
            PluginName,
            PluginLocation,
            Active,
            DefaultPlugin,
            directDialingIdentifierPrefix,
            removeLeadingChars,
            blockMissedCallPopup,
            line_name,
            OpenEntityOnOutgoingCalls,
            returnEntitiesWithoutNumbers,
            openPhoneActivityOnPersonalNumbersOnIncommingCalls,
            openPhoneActivityOnPersonalNumbersOnOutgoingCalls,
            showEntityFirst,
            X_Offset,
            Y_Offset,
            Internal_Domains,
            CloseInactiveBalloon,
            AutoCloseBalloon,
            PreventOfferingPopups,
            PreventDialingPopups,
            internCall_showBalloon_IN,
            internCall_showBalloon_OUT,
            internCall_NumberLookup_IN,
            internCall_NumberLookup_OUT,
            internCall_OpenIExplorer_IN,
            internCall_OpenIExplorer_OUT,
            DisplayValueFontSize,
            DisplayCRMValuesFontSize,
            isLyncChatEnabled,
            LyncChatDockDelay,
            UsePredictiveDialing,
            sipAccountField,
            sipContactField,
            sipLeadField,
            PdlDescriptWidth,
            PdlExpanderOpen,
            PopupPositionStyle,
            LyncControlWidth,
            LyncControlsExpanderOpen,
            InternalSearchExactMatches,
            /// <summary>
            /// Members through InternalSearchExactMatches run implicitly from 0 to 81, and this
            /// member is pinned at 199.
            /// </summary>
            InternalSearchExactMatchesOUT = 199,
            /// <summary>
            /// Setting 82 makes numbering resume right after InternalSearchExactMatches; the
            /// remaining members run from 83 up to 198 for UseNADP, so no value collides with 199
            /// and every member keeps a unique number.
            /// </summary>
            line_name2 = 82,
            AffectLyncAvailability,
            UseOutlookOnly,
            UseDFR,
            CheckPDLTimeInterval,
            IsChat2010Activated,
            IsChat2013Activated,
            IsLync2010Activated,
            IsLync2013Activated,
            UseDefaultBrowserOnly,
            FromCallActivityToCallActivity,
            UseSecondaryScreen,
            GenerateAutoCases,
            UsePowerDialing,
            connectionCheckInterval,
            UseUSD,
            WindowHeight,
            WindowWidth,
            IgnoreOutsideAccessNumber,
            PhoneActionMode,
            answerBtnEnabled,
            endcallBtnEnabled,
            useFromToRegarding,
            ALVORIALongDistanceCarrierCode,
            SuppressBalloonByChat,
            SearchThroughCallIndexTable,
            RemoveLocalAreaCodeByDialOut,
            NewDemandeB,
            OpenRootPageBackgroundVisible,
            DisablePersonalPhoneBook,
            DisableAddPhoneNumberToExistingRecord,
            PluginNameList,
            RelatedRecordsFetches,
            ShowUserNotifications,
            RemoveLeadingByResolving,
            ShowRelatedActivities,
            RemoveLocalCountryCodeByDialOut,
            ReplaceHiddenCallerWith,
            SetPhoneCallDateTime,
            UserState_Alt,
            UserState_Shift,
            UserState_Control,
            UserState_Key,
            SuppressChat,
            TrunkCode,
            ExitCode,
            BasicPreprocessing,
            SavingTimeInterval,
            SearchPotentialMatches,
            TakeMaxRightDigitsFromIncomingNumber,
            TakeMaxRightDigitsFromOriginal,
            RemoveLeadingCharIncoming,
            RemoveLeadingCharOutgoing,
            SelectedDisplay,
            SuppressActivityIncoming,
            SuppressActivityOutgoing,
            localTAPIExtension,
            WYSIWYGPreprocessing,
            ShowResultsEntityOrder,
            useNADP,
            UnifiedInterfaceID,
            AppId,
            StoreChatAtEnd,
            InvokeSavePDL,
            alwaysDialAreaCode,
            localDialingNumberLength,
            alwaysDialAreaCodeWithTrunkCode,
            multipleAreaCodes,
            IgnoreNextPossibleDatePDL,
            MyPhoneCallStatus_Open,
            MyPhoneCallStatus_Closed,
            Affect_Lync_Availability,
            CFG_Supress_Message,
            Cfg_AnswerCall_Button_Enabled,
            Cfg_EndCall_Button_Enabled,
            Chat2013,
            Connection_Check_Intervall,
            DebugMode,
            HideSetup,
            InstallationPath,
            IvrControlsExpanderOpen,
            LongDistanceAccess,
            Preprocessing,
            TAPILine,
            TAPIProvider,
            TCI_CRM_Org_Name,
            TCI_CRM_Server,
            TCI_CRM_Server_Backup,
            TCI_CRM_Server_Port,
            TCI_CRM_URL,
            TCI_Lookup_Queue,
            TransferCommand,
            UndesiredActivityTypes,
            UndesiredEntityOutput,
            WYSIWYG_Preprocessing,
            cfg_Display_CRM_Values_Fontsize,
            cfg_Display_Values_Fontsize,
            cfg_Lync_Control_Width,
            cfg_Min_Number_Len,
            cfg_Offset_X,
            cfg_Offset_Y,
            cfg_Outlook_saving_time_intervall,
            cfg_PDL_Descript_Width,
            cfg_PDL_Expander_Open,
            cfg_searchPotentialMatch,
            hookDialOut,
            incoming,
            internSearch_Exact_Matches_INCOMING,
            internSearch_Exact_Matches_OUTGOING,
            lcplnl,
            localTAPIext,
            privatenumberlist,
            reg_localSettingsPath,
            reg_position_SecondaryScreen,
            window_height,
            window_width,
            UseNADP
        }
    }
}
