/*
 * Exposes the client's server-side configuration as typed properties on one shared instance. The
 * settings entity is fetched lazily through UIController's managed connection. Each property uses
 * the name of an eServerConfigStrings member as its key and calls ReadSetting, which asks that
 * entity for the raw string, then converts the result to a string, bool, nullable bool or int.
 * Most properties cache their first result in a private nullable field, so later reads skip the
 * entity entirely. Reset only drops the entity, so cached property values outlive it, while
 * uncached properties fetch a fresh entity on their next read.
 */
using System;
using static ALVORIA.CrmDataProvider.PerfectCoding.Debugger;
using ALVORIA.CrmDataProvider.Titan.Settings;
using ALVORIA.CrmDataProvider.ADAL.Server2Server;

namespace NorreVio.Controller
{
    /// <summary calss="summary-summary-Calss-ServerSettingsController-pdl+">
    /// In this class [ServerSettingsController] there are multiple method in server setting.
    /// </summary>
    public class ServerSettingsController
    {
        #region Members, Singelton

        /// <summary>
        /// Each member's name is turned into a string with ToString() and used as the setting key.
        /// Renaming a member therefore changes which stored setting is read, even though the C#
        /// code still compiles. The exact spelling and casing of each name matters for that reason.
        /// </summary>
        public enum eServerConfigStrings
        {
            useDorroNoTool,
            useDorroNoEventModell,
            useBaseTableQueries,
            customSQLWhere,
            optionalDialOutStrings,
            useNADP,
            useCADP,
            preventPopupTelephoneNumber,
            addToCrmNumber,
            balloonDateFormat,
            phoneFormat4,
            phoneFormat5,
            phoneFormat6,
            phoneFormat7,
            phoneFormat8,
            phoneFormat9,
            phoneFormat10,
            phoneFormat11,
            phoneFormat12,
            phoneFormat13,
            phoneFormat14,
            phoneFormat15,
            useFromToRegarding,
            exceptionalInternalRange,
            UndesiredEntities,
            UndesiredActivities,
            IsSoldeliaGroupNote,
            BelsarioAndAssociateCustomization,
            BelsarioInternalExceptNumber,
            KOREurl,
            KOREorgname,
            SuppressNumber,
            UseUSD,
            GenerateAutoCases,
            pdlcallautomatically,
            IsObnoNixCustomization,
            IsSoldeliaGroup,
            MaskPhoneNumbers,
            MaskPhoneNumbersContactTop1,
            MaskPhoneNumbersAccountTop1,
            MaskPhoneNumbersLeadTop1,
            SearchThroughCallIndexTable,
            RemoveLocalAreaCodeByDialOut,
            DoNotClosePDLPhoneCallasCompleted,
            fieldsxml,
            customentitiesxml,
            customactivitiesxml,
            NewDemandeB,
            OpenRootPageBackgroundVisible,
            DisablePersonalPhoneBook,
            DisableAddPhoneNumberToExistingRecord,
            DTMF_MaxLength,
            OCErestrictions,
            RightToLeft,
            RelatedRecordsFetches,
            ShowUserNotifications,
            RemoveLocalCountryCodeByDialOut,
            ReplaceHiddenCallerWith,
            SetPhoneCallDateTime,
            ForceIFD,
            ALVORIAPriority,
            IsPMSCustomization,
            PMSCustomPageSettings,
            ClientNotesCustomization,
            ClientNotesEntityName,
            RemoveLeadingByResolving,
            ShowResultsEntityOrder,
            ExitCode,
            TrunkCode,
            PDLExclusiveOwnership,
            BPMCustomization_txtnamefield,
            BPMCustomization_txtnamefield2,
            BPMCustomization_txtnamefield3,
            PreferParentAccount,
            IsFENDELINCustomization,
            PreventDialingPopups,
            PreventOfferingPopups,
            IC_open,
            IC_open_new_acc,
            openActivityUnrecognized,
            SuppressActivityIncoming,
            openPhoneActivityOnPersonalNumbersOnIncommingCalls,
            IC_gen_act,
            OpenEntityOnOutgoingCalls,
            SuppressActivityOutgoing,
            OC_gen_act,
            openPhoneActivityOnPersonalNumbersOnOutgoingCalls,
            unknownCallerEntity,
            ReactOnLift,
            UseDefaultBrowserOnly,
            ShowEntityFirst,
            CallTreshold,
            BalloonDelay,
            DisplayCRMValuesFontSize,
            autoCloseBalloon,
            returnEntitiesWithoutNumbers,
            DisplayValueFontSize,
            IsPMSCustomizationParallel,
            AppId,
            endcallBtnEnabled,
            answerBtnEnabled,
            ALVORIAPriorityString,
            ALVORIAPriorityInt,
            ALVORIAPriorityDateTime,
            StoreChatAtEnd,
            InterpretPrefixAsInternal,
            ActiveNumberAction,
            BalloonAutoClose,
            CommandFetches,
            HideSetup,
            OutgoingCallGenerateActivity,
            OutgoingCallOpenEntity,
            ReplaceHiddenCaller,
            SD_UseDefaultBrowserOnly,
            UseParallel,
            accounttop1,
            contacttop1,
            donotclosepdlphonecallcompleted,
            isBelsarioAndAssociateCustomization,
            isiuiprocustomization,
            leadtop1,
            soldeliagroup
        }

        /// <summary>
        /// Setting that names the call-history entity; it is read with an empty default, so an
        /// unset setting gives the default entity.
        /// </summary>
        public const string ModuleCallHistory = "CallHistoryEntityName";
        public const string CallHostoryEntityName = "";
        /// <summary>
        /// Entity name used for call history when the CallHistoryEntityName setting supplies no
        /// name of its own.
        /// </summary>
        public const string CallHistoryDefaultEntityName = "phonecall";

        /// <summary>
        /// Built during type initialization, so Instance never returns null. No constructor is
        /// declared, so the compiler supplies a public one. Any extra instance made with it would
        /// keep its own caches and its own settings entity.
        /// </summary>
        private static readonly ServerSettingsController all = new ServerSettingsController();

        /// <summary>
        /// The actual singleton instance
        /// </summary>
        public static ServerSettingsController Instance
        {
            get
            {
                return all;
            }
        }
        #endregion

        /// <summary>
        /// Null in these fields means the setting has not been read yet. Once a getter assigns a
        /// value, nothing but ClientNotesEntityName's setter writes these caches again. A setting
        /// changed on the server is therefore not seen until the process restarts, not even after
        /// Reset.
        /// </summary>
        private bool? forceIFD = null, clientNotesCustomization = null, endCallEnabled = null, answerActivate = null ;

        /// <summary>
        /// String caches. Null means not yet read. An empty string means the setting was read and
        /// was unset, empty or failed. Because an empty string is not null, an unset setting is
        /// read only once and the empty result is kept from then on.
        /// </summary>
        private string phoneFormat10 = null, phoneFormat11 = null, phoneFormat12 = null,
            phoneFormat13 = null, phoneFormat14 = null, phoneFormat15 = null, phoneFormat4 = null,
            phoneFormat5 = null, phoneFormat6 = null, phoneFormat7 = null, phoneFormat8 = null, phoneFormat9 = null,
            undesiredEntities = null, undesiredActivities = null, exceptionalInternalRange = null, interpretPrexifAsInternal = null,
            appId = null, alvoriaPriorityString = null, alvoriaPriorityInt = null, alvoriaPriorityDateTime = null, clientNotesEntityName = null,
            pmsCustomPageSettings = null, bpmCustomTxtfield = null, bpmCustomTxtfield2 = null, bpmCustomTxtfield3 = null;
        /// <summary>
        /// Cache behind UseFromToRegarding. It is filled either from the setting or from the CRM
        /// version fallback.
        /// </summary>
        private bool? useFromToReciepientOrTo = null;

        private bool? rightToLeft = null;
        private bool? pDLExclusiveOwnership = null;

        /// <summary>
        /// Cache behind PreferParentAccount. Unlike the fields above it has no access modifier, so
        /// it is private by C# default.
        /// </summary>
        bool? preferParentAccount = null;

        public string AddToCrmNumber
        {
            get
            {
                // Not cached, so every call goes to the settings entity. A null result becomes an
                // empty string. There is no try block here, so any exception that ReadSetting
                // rethrows reaches the caller.
                string str = ReadSetting(eServerConfigStrings.addToCrmNumber.ToString());
                return str == null ? string.Empty : str;
            }
        }

        public string BalloonDateFormat
        {
            get
            {
                // Not cached, so the format is rebuilt on every call. A non-empty setting is
                // returned unchanged.
                string str = ReadSetting(eServerConfigStrings.balloonDateFormat.ToString());

                if (string.IsNullOrEmpty(str))
                {
                    try
                    {
                        // Fallback built from the current thread culture. It takes the short date
                        // pattern, removes any literal "YYYY", and then trims '.' and '/'
                        // characters from both ends only. Separators in the middle of the pattern
                        // stay where they are.
                        str = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern.
                            Replace("YYYY", string.Empty).Trim(new char[] { '.', '/' });
                    }
                    catch
                    {
                        // Used only when reading the culture pattern throws.
                        str = "d.M.";
                    }
                }
                else
                    return str;

                return str;
            }
        }

        public int DTMF_MaxLength
        {
            get
            {
                // Returns -1 in three cases: the setting is unset or empty, int.Parse fails, or
                // anything else throws. For example "12" gives 12, "abc" gives -1, and
                // "99999999999" overflows int and gives -1. The result is not cached, so each call
                // reads the setting again.
                try
                {
                    string str = ReadSetting(eServerConfigStrings.DTMF_MaxLength.ToString());
                    if (string.IsNullOrEmpty(str))
                        return -1;
                    try
                    {
                        return int.Parse(str);
                    }
                    catch
                    {
                        return -1;
                    }
                }
                catch
                {
                    return -1;
                }
            }
        }

        public string ExceptionalInternalRange
        {
            get
            {
                // After the first read this always returns the cached value, which may be an empty
                // string. The catch also caches an empty string, so a single failed read hides the
                // setting until restart.
                if (exceptionalInternalRange != null)
                    return exceptionalInternalRange;
                try
                {
                    string str = Instance.ReadSetting(eServerConfigStrings.exceptionalInternalRange.ToString());
                    if (!string.IsNullOrEmpty(str))
                        exceptionalInternalRange = str;
                    else
                        exceptionalInternalRange = string.Empty;

                    return exceptionalInternalRange;
                }
                catch
                {
                    exceptionalInternalRange = string.Empty;
                    return exceptionalInternalRange;
                }

            }
        }
        public string AppId
        {
            get
            {

                // An empty or whitespace-only value is cached as an empty string. There is no try
                // block, so an exception from ReadSetting propagates and leaves appId null, and
                // the next call tries again.
                if (appId == null)
                {
                    string str = Instance.ReadSetting(eServerConfigStrings.AppId.ToString());
                    if ((string.IsNullOrEmpty(str)) || (string.IsNullOrWhiteSpace(str))) appId = string.Empty;
                    else appId = str;
                }
                return appId;
            }
        }
        public string InterpretPrefixAsInternal
        {
            get
            {
                try
                {
                    if (interpretPrexifAsInternal != null)
                        return interpretPrexifAsInternal;

                    string str = ReadSetting(eServerConfigStrings.InterpretPrefixAsInternal.ToString());
                    // Removes every case-sensitive occurrence of "NONE" from anywhere in the
                    // value. For example "NONE" becomes "" and "0NONE" becomes "0", while "none"
                    // is kept as it is.
                    if (!string.IsNullOrEmpty(str))
                        interpretPrexifAsInternal = str.Replace("NONE", string.Empty);
                    else
                        interpretPrexifAsInternal = string.Empty;

                    return interpretPrexifAsInternal;
                }
                catch
                {
                    interpretPrexifAsInternal = string.Empty;
                    return interpretPrexifAsInternal;
                }

            }
        }

        public bool ForceIFD
        {
            get
            {
                try
                {
                    if (forceIFD != null)
                        return forceIFD.Value;

                    // An unset setting and any exception both cache false.
                    string str = ReadSetting(eServerConfigStrings.ForceIFD.ToString());
                    if (string.IsNullOrEmpty(str))
                    {
                        forceIFD = false;
                        return forceIFD.Value;
                    }

                    //assign cache variable with actual settings value.
                    bool result = false;
                    // TryParse ignores letter case, so "true" and "TRUE" both give true. Text it
                    // cannot parse, such as "yes" or "1", leaves result false, and that false is
                    // cached.
                    bool.TryParse(str, out result);
                    forceIFD = result;
                    return forceIFD.Value;
                }
                catch
                {
                    forceIFD = false;
                    return forceIFD.Value;
                }
            }
        }

        public bool ClientNotesCustomization
        {
            get
            {
                if (clientNotesCustomization != null)
                    return clientNotesCustomization.Value;

                try
                {
                    string str = ReadSetting(eServerConfigStrings.ClientNotesCustomization.ToString());
                    if (!string.IsNullOrEmpty(str))
                    {
                        // Only a value whose upper-case form is exactly "TRUE" counts as enabled.
                        // Surrounding spaces or "1" give false, and false is cached just like
                        // true.
                        if (str.ToUpper() == "TRUE")
                        {
                            clientNotesCustomization = true;
                            return clientNotesCustomization.Value;
                        }
                    }
                    clientNotesCustomization = false;
                    return clientNotesCustomization.Value;
                }
                catch
                {
                    clientNotesCustomization = false;
                    return clientNotesCustomization.Value;
                }
            }
        }

        public string ClientNotesEntityName
        {
            get
            {
                // The cache counts as filled only when it holds non-whitespace text. An empty or
                // whitespace value, whether assigned by the setter or not, makes the next get read
                // the setting again. When the setting is missing, blank or throws, the value
                // becomes "account".
                if (!string.IsNullOrEmpty(clientNotesEntityName) && !string.IsNullOrWhiteSpace(clientNotesEntityName))
                    return clientNotesEntityName;

                try
                {
                    string str = ReadSetting(eServerConfigStrings.ClientNotesEntityName.ToString());
                    if (string.IsNullOrEmpty(str) || string.IsNullOrWhiteSpace(str))
                    {
                        clientNotesEntityName = "account";
                    }
                    else
                    {
                        clientNotesEntityName = str;
                    }
                    return clientNotesEntityName;
                }
                catch
                {
                    clientNotesEntityName = "account";
                    return clientNotesEntityName;
                }
            }
            // Overrides the cached name without checking it. A null, empty or whitespace value is
            // not kept: the next get falls back to the setting or to "account".
            set
            {
                clientNotesEntityName = value;
            }
        }

        public bool OCErestrictions
        {
            get
            {
                try
                {

                    // Not cached; it reads the setting on every call. It is true only when the
                    // upper-case value equals "TRUE". Every other value, and any exception, gives
                    // false.
                    string str = ReadSetting(eServerConfigStrings.OCErestrictions.ToString());
                    if (!string.IsNullOrEmpty(str))
                    {
                        if (str.ToUpper() == "TRUE")
                            return true;
                    }
                    return false;
                }
                catch
                {
                    return false;
                }
            }
        }

        public string PMSCustomPageSettings
        {
            get
            {
                if (pmsCustomPageSettings != null)
                    return pmsCustomPageSettings;

                string str = ReadSetting(eServerConfigStrings.PMSCustomPageSettings.ToString());
                // Only null is mapped to an empty string, so whitespace is kept and cached as it
                // is. There is no try block, so exceptions propagate and the cache stays null for
                // the next attempt.
                if (str == null)
                    pmsCustomPageSettings = string.Empty;
                else
                    pmsCustomPageSettings = str;
                return pmsCustomPageSettings;
            }
        }

        public string OptionalDialOutStrings
        {
            get
            {
                // Not cached. Null becomes an empty string, and exceptions from ReadSetting
                // propagate to the caller.
                string str = ReadSetting(eServerConfigStrings.optionalDialOutStrings.ToString());
                return str == null ? string.Empty : str;
            }
        }

        public string PhoneFormat10
        {
            get
            {
                // Pattern shared by PhoneFormat4 through PhoneFormat15. The first call reads the
                // matching phoneFormatN key and caches the text. An empty value, a null value or
                // an exception is cached as an empty string, so later calls never reach the
                // settings entity again.
                if (phoneFormat10 != null)
                    return phoneFormat10;
                try
                {
                    string str = Instance.ReadSetting(eServerConfigStrings.phoneFormat10.ToString());
                    if (!string.IsNullOrEmpty(str))
                        phoneFormat10 = str;
                    else
                        phoneFormat10 = string.Empty;
                    return phoneFormat10;
                }
                catch
                {
                    phoneFormat10 = string.Empty;
                    return phoneFormat10;
                }

            }
        }
        public string PhoneFormat11
        {
            get
            {
                if (phoneFormat11 != null)
                    return phoneFormat11;
                try
                {
                    string str = Instance.ReadSetting(eServerConfigStrings.phoneFormat11.ToString());
                    if (!string.IsNullOrEmpty(str))
                        phoneFormat11 = str;
                    else
                        phoneFormat11 = string.Empty;
                    return phoneFormat11;
                }
                catch
                {
                    phoneFormat11 = string.Empty;
                    return phoneFormat11;
                }

            }
        }
        public string PhoneFormat12
        {
            get
            {
                if (phoneFormat12 != null)
                    return phoneFormat12;
                try
                {
                    string str = Instance.ReadSetting(eServerConfigStrings.phoneFormat12.ToString());
                    if (!string.IsNullOrEmpty(str))
                        phoneFormat12 = str;
                    else
                        phoneFormat12 = string.Empty;
                    return phoneFormat12;
                }
                catch
                {
                    phoneFormat12 = string.Empty;
                    return phoneFormat12;
                }

            }
        }
        public string PhoneFormat13
        {
            get
            {
                if (phoneFormat13 != null)
                    return phoneFormat13;
                try
                {
                    string str = Instance.ReadSetting(eServerConfigStrings.phoneFormat13.ToString());
                    if (!string.IsNullOrEmpty(str))
                        phoneFormat13 = str;
                    else
                        phoneFormat13 = string.Empty;
                    return phoneFormat13;
                }
                catch
                {
                    phoneFormat13 = string.Empty;
                    return phoneFormat13;
                }

            }
        }
        public string PhoneFormat14
        {
            get
            {
                if (phoneFormat14 != null)
                    return phoneFormat14;
                try
                {
                    string str = Instance.ReadSetting(eServerConfigStrings.phoneFormat14.ToString());
                    if (!string.IsNullOrEmpty(str))
                        phoneFormat14 = str;
                    else
                        phoneFormat14 = string.Empty;
                    return phoneFormat14;
                }
                catch
                {
                    phoneFormat14 = string.Empty;
                    return phoneFormat14;
                }

            }
        }
        public string PhoneFormat15
        {
            get
            {
                if (phoneFormat15 != null)
                    return phoneFormat15;
                try
                {
                    string str = Instance.ReadSetting(eServerConfigStrings.phoneFormat15.ToString());
                    if (!string.IsNullOrEmpty(str))
                        phoneFormat15 = str;
                    else
                        phoneFormat15 = string.Empty;
                    return phoneFormat15;
                }
                catch
                {
                    phoneFormat15 = string.Empty;
                    return phoneFormat15;
                }

            }
        }
        /// <summary>
        /// Same read-once pattern as PhoneFormat10, using the phoneFormat4 key and its own cache
        /// field.
        /// </summary>
        public string PhoneFormat4
        {
            get
            {
                if (phoneFormat4 != null)
                    return phoneFormat4;
                try
                {
                    string str = Instance.ReadSetting(eServerConfigStrings.phoneFormat4.ToString());
                    if (!string.IsNullOrEmpty(str))
                        phoneFormat4 = str;
                    else
                        phoneFormat4 = string.Empty;
                    return phoneFormat4;
                }
                catch
                {
                    phoneFormat4 = string.Empty;
                    return phoneFormat4;
                }

            }
        }
        public string PhoneFormat5
        {
            get
            {
                if (phoneFormat5 != null)
                    return phoneFormat5;
                try
                {
                    string str = Instance.ReadSetting(eServerConfigStrings.phoneFormat5.ToString());
                    if (!string.IsNullOrEmpty(str))
                        phoneFormat5 = str;
                    else
                        phoneFormat5 = string.Empty;
                    return phoneFormat5;
                }
                catch
                {
                    phoneFormat5 = string.Empty;
                    return phoneFormat5;
                }

            }
        }
        public string PhoneFormat6
        {
            get
            {
                if (phoneFormat6 != null)
                    return phoneFormat6;
                try
                {
                    string str = Instance.ReadSetting(eServerConfigStrings.phoneFormat6.ToString());
                    if (!string.IsNullOrEmpty(str))
                        phoneFormat6 = str;
                    else
                        phoneFormat6 = string.Empty;
                    return phoneFormat6;
                }
                catch
                {
                    phoneFormat6 = string.Empty;
                    return phoneFormat6;
                }

            }
        }
        public string PhoneFormat7
        {
            get
            {
                if (phoneFormat7 != null)
                    return phoneFormat7;
                try
                {
                    string str = Instance.ReadSetting(eServerConfigStrings.phoneFormat7.ToString());
                    if (!string.IsNullOrEmpty(str))
                        phoneFormat7 = str;
                    else
                        phoneFormat7 = string.Empty;
                    return phoneFormat7;
                }
                catch
                {
                    phoneFormat7 = string.Empty;
                    return phoneFormat7;
                }

            }
        }
        public string PhoneFormat8
        {
            get
            {
                if (phoneFormat8 != null)
                    return phoneFormat8;
                try
                {
                    string str = Instance.ReadSetting(eServerConfigStrings.phoneFormat8.ToString());
                    if (!string.IsNullOrEmpty(str))
                        phoneFormat8 = str;
                    else
                        phoneFormat8 = string.Empty;
                    return phoneFormat8;
                }
                catch
                {
                    phoneFormat8 = string.Empty;
                    return phoneFormat8;
                }

            }
        }
        public string PhoneFormat9
        {
            get
            {
                if (phoneFormat9 != null)
                    return phoneFormat9;
                try
                {
                    string str = Instance.ReadSetting(eServerConfigStrings.phoneFormat9.ToString());
                    if (!string.IsNullOrEmpty(str))
                        phoneFormat9 = str;
                    else
                        phoneFormat9 = string.Empty;
                    return phoneFormat9;
                }
                catch
                {
                    phoneFormat9 = string.Empty;
                    return phoneFormat9;
                }

            }
        }
        public string PreventPopupTelephoneNumber
        {
            get
            {
                // Not cached. Null becomes an empty string, and exceptions from ReadSetting are
                // not caught here.
                string str = ReadSetting(eServerConfigStrings.preventPopupTelephoneNumber.ToString());
                return str == null ? string.Empty : str;
            }
        }

        public string AlvoriaPriorityString
        {
            get
            {
                if (this.alvoriaPriorityString != null)
                    return this.alvoriaPriorityString;
                try
                {
                    string str = ReadSetting(eServerConfigStrings.ALVORIAPriorityString.ToString());
                    // Only null maps to an empty string; any other string, whitespace included, is
                    // cached unchanged. The two priority properties below follow the same rule for
                    // their own keys.
                    if (str != null)
                        alvoriaPriorityString = str;
                    else
                        alvoriaPriorityString = string.Empty;
                    return alvoriaPriorityString;
                }
                catch
                {
                    alvoriaPriorityString = string.Empty;
                    return alvoriaPriorityString;
                }

            }
        }
        public string AlvoriaPriorityInt
        {
            get
            {
                if (this.alvoriaPriorityInt != null)
                    return this.alvoriaPriorityInt;
                try
                {
                    string str = ReadSetting(eServerConfigStrings.ALVORIAPriorityInt.ToString());
                    if (str != null)
                        alvoriaPriorityInt = str;
                    else
                        alvoriaPriorityInt = string.Empty;
                    return alvoriaPriorityInt;
                }
                catch
                {
                    alvoriaPriorityInt = string.Empty;
                    return alvoriaPriorityInt;
                }

            }
        }
        public string AlvoriaPriorityDateTime
        {
            get
            {
                if (this.alvoriaPriorityDateTime != null)
                    return this.alvoriaPriorityDateTime;
                try
                {
                    String str = ReadSetting(eServerConfigStrings.ALVORIAPriorityDateTime.ToString());
                    if (str != null)
                        alvoriaPriorityDateTime = str;
                    else
                        alvoriaPriorityDateTime = string.Empty;
                    return alvoriaPriorityDateTime;
                }
                catch
                {
                    alvoriaPriorityDateTime = string.Empty;
                    return alvoriaPriorityDateTime;
                }

            }
        }
        public bool? EndCallEnabled
        {
            get
            {
                // Tri-state result. A cached true or false is returned directly, while null means
                // the setting is unset or unreadable. Null is never cached, so an unset setting is
                // read again on every call until it holds a parseable value.
                if (endCallEnabled != null)
                    return new bool?(endCallEnabled.Value);
                try
                {
                    string str = ReadSetting(eServerConfigStrings.endcallBtnEnabled.ToString());
                    // bool.Parse accepts only true/false text, ignoring case. Any other value
                    // throws into the catch, which returns null and leaves the cache empty.
                    if (!string.IsNullOrEmpty(str))
                        endCallEnabled = (bool?)bool.Parse(str);
                    else
                        return new bool?();
                    return new bool?(endCallEnabled.Value);
                }
                catch
                {
                    return new bool?();
                }

            }
        }
        public bool? AnswerBtnEnabled
        {
            get
            {
                // Same tri-state, null-not-cached behavior as EndCallEnabled, using the
                // answerBtnEnabled key.
                if (answerActivate != null)
                    return new bool?(answerActivate.Value);
                try
                {
                    string str = ReadSetting(eServerConfigStrings.answerBtnEnabled.ToString());
                    if (!string.IsNullOrEmpty(str))
                        answerActivate = (bool?)bool.Parse(str);
                    else
                        return new bool?();
                    return new bool?(answerActivate.Value);
                }
                catch
                {
                    return new bool?();
                }
            }
        }

        /// <summary>
        /// This function enable the RTL design across Titan.
        /// </summary>
        public bool RightToLeft
        {
            get
            {
                try
                {

                    // The cached value is returned first. An unset setting, any value whose
                    // upper-case form is not "TRUE", and any exception all cache false.
                    if (rightToLeft != null)
                        return (bool)rightToLeft;

                    string str = ReadSetting(eServerConfigStrings.RightToLeft.ToString());
                    if (string.IsNullOrEmpty(str))
                    {
                        rightToLeft = false;
                        return (bool)rightToLeft;
                    }

                    if (str.ToUpper() == "TRUE")
                    {
                        rightToLeft = true;
                        return (bool)rightToLeft;
                    }
                    else
                    {
                        rightToLeft = false;
                        return (bool)rightToLeft;
                    }
                }
                catch
                {
                    rightToLeft = false;
                    return (bool)rightToLeft;
                }
            }
        }

        /// <summary>
        /// Holds the retrieved settings entity. Null means it has not been fetched yet or was
        /// cleared by Reset.
        /// </summary>
        private ALVORIA.CrmDataProvider.Titan.Settings.SettingsEntity serverSettings;
        public ALVORIA.CrmDataProvider.Titan.Settings.SettingsEntity ServerSettings
        {
            get
            {
                // Fetched on first use with the ALVORIA product and TClient type through
                // UIController.Instance.ManagedConnection, which must be usable by then. If
                // retrieval returns null, the field stays null and the next access tries again.
                if (this.serverSettings == null)
                    this.serverSettings = ALVORIA.CrmDataProvider.Titan.Settings.SettingsEntity.RetrieveSettingsEntity(ALVORIA.CrmDataProvider.Titan.Settings.eProduct.ALVORIA, ALVORIA.CrmDataProvider.Titan.Settings.eProductType.TClient, UIController.Instance.ManagedConnection, false, false);
                return serverSettings;
            }
        }
        public string UndesiredActivities
        {
            get
            {
                // Read once and cached. A blank value or an exception caches an empty string.
                // UndesiredEntities below follows the same pattern with its own key.
                if (undesiredActivities != null)
                    return undesiredActivities;
                try
                {
                    string str = Instance.ReadSetting(eServerConfigStrings.UndesiredActivities.ToString());
                    if (!string.IsNullOrEmpty(str))
                        undesiredActivities = str;
                    else
                        undesiredActivities = string.Empty;
                    return undesiredActivities;
                }
                catch
                {
                    undesiredActivities = string.Empty;
                    return undesiredActivities;
                }

            }
        }
        public string UndesiredEntities
        {
            get
            {
                if (undesiredEntities != null)
                    return undesiredEntities;
                try
                {
                    string str = Instance.ReadSetting(eServerConfigStrings.UndesiredEntities.ToString());
                    if (!string.IsNullOrEmpty(str))
                        undesiredEntities = str;
                    else
                        undesiredEntities = string.Empty;
                    return undesiredEntities;
                }
                catch
                {
                    undesiredEntities = string.Empty;
                    return undesiredEntities;
                }

            }
        }

        public string BPM_customTxtfield
        {
            get
            {
                // Read-once cache for the first BPM field setting; a blank value or an exception
                // caches an empty string. The two properties after it do the same for the
                // ...txtnamefield2 and ...txtnamefield3 keys.
                if (bpmCustomTxtfield != null)
                    return bpmCustomTxtfield;
                try
                {
                    string retVal = Instance.ReadSetting(eServerConfigStrings.BPMCustomization_txtnamefield.ToString());
                    if (!string.IsNullOrEmpty(retVal))
                        bpmCustomTxtfield = retVal;
                    else
                        bpmCustomTxtfield = string.Empty;
                    return bpmCustomTxtfield;
                }
                catch
                {
                    bpmCustomTxtfield = string.Empty;
                    return bpmCustomTxtfield;
                }
            }
        }
        public string BPM_customTxtfield2
        {
            get
            {
                if (bpmCustomTxtfield2 != null)
                    return bpmCustomTxtfield2;
                try
                {
                    string retVal = Instance.ReadSetting(eServerConfigStrings.BPMCustomization_txtnamefield2.ToString());
                    if (!string.IsNullOrEmpty(retVal))
                        bpmCustomTxtfield2 = retVal;
                    else
                        bpmCustomTxtfield2 = string.Empty;
                    return bpmCustomTxtfield2;
                }
                catch
                {
                    bpmCustomTxtfield2 = string.Empty;
                    return bpmCustomTxtfield2;
                }
            }
        }
        public string BPM_customTxtfield3
        {
            get
            {
                if (bpmCustomTxtfield3 != null)
                    return bpmCustomTxtfield3;
                try
                {
                    string retVal = Instance.ReadSetting(eServerConfigStrings.BPMCustomization_txtnamefield3.ToString());
                    if (!string.IsNullOrEmpty(retVal))
                        bpmCustomTxtfield3 = retVal;
                    else
                        bpmCustomTxtfield3 = string.Empty;
                    return bpmCustomTxtfield3;
                }
                catch
                {
                    bpmCustomTxtfield3 = string.Empty;
                    return bpmCustomTxtfield3;
                }
            }
        }
        public bool UseCADP
        {
            get
            {
                // ReadSetting is called outside the try block, so its rethrown exceptions reach
                // the caller. A null or non-boolean value makes bool.Parse throw, and that
                // exception is caught here to give false. Nothing is cached, so the setting is
                // read on each call.
                string str = ReadSetting(eServerConfigStrings.useCADP.ToString());
                try
                {
                    return bool.Parse(str);
                }
                catch
                {

                }
                return false;
            }
        }

        public bool PDLExclusiveOwnership
        {
            get
            {
                try
                {
                    // TryParse failure, an unset value and any exception all cache false. Only
                    // text that parses as true caches true.
                    if (pDLExclusiveOwnership != null)
                        return (bool)pDLExclusiveOwnership;
                    string str = Instance.ReadSetting(eServerConfigStrings.PDLExclusiveOwnership.ToString());
                    if (!string.IsNullOrEmpty(str))
                    {
                        bool bResult = false;
                        if (bool.TryParse(str, out bResult))
                            pDLExclusiveOwnership = bResult;
                        else
                            pDLExclusiveOwnership = false;
                        return (bool)pDLExclusiveOwnership;
                    }
                    else
                    {
                        pDLExclusiveOwnership = false;
                        return (bool)pDLExclusiveOwnership;
                    }
                }
                catch
                {
                    pDLExclusiveOwnership = false;
                    return (bool)pDLExclusiveOwnership;
                }

            }
        }

        public bool UseFromToRegarding
        {
            get
            {
                try
                {
                    if (useFromToReciepientOrTo != null)
                        return (bool)useFromToReciepientOrTo;

                    string str = Instance.ReadSetting(eServerConfigStrings.useFromToRegarding.ToString());
                    if (!string.IsNullOrEmpty(str))
                    {
                        // bool.Parse throws on text such as "yes". That exception is caught below,
                        // which caches true, not false.
                        useFromToReciepientOrTo = bool.Parse(str);
                        return (bool)useFromToReciepientOrTo;
                    }
                    else
                    {
                        // When the setting is unset, the CRM version of the managed connection
                        // decides the value. For example 7.1 and 7.2 give true, 7.0 gives false,
                        // and 8.0 or 9.0 give true through the Major >= 8 branch. 6.x gives false.
                        var ver = UIController.Instance.ManagedConnection.CrmVersion;
                        if (ver.Major >= 7 && ver.Minor >= 1) useFromToReciepientOrTo = true; //use TO/FROM fields for addresses, attachments..
                        else if (ver.Major >= 8) useFromToReciepientOrTo = true; //use TO/FROM fields for addresses, attachments..
                        else useFromToReciepientOrTo = false;
                        return (bool)useFromToReciepientOrTo;
                    }
                }
                catch
                {
                    // Any failure in this getter, including a parse error or a missing connection,
                    // caches true.
                    useFromToReciepientOrTo = true;
                    return (bool)useFromToReciepientOrTo;
                }

            }
        }
        public bool PreferParentAccount
        {
            get
            {
                try
                {
                    if (preferParentAccount != null)
                        return (bool)preferParentAccount;
                    string str = Instance.ReadSetting(eServerConfigStrings.PreferParentAccount.ToString());
                    if (!string.IsNullOrEmpty(str))
                    {
                        // Text that bool.Parse rejects throws into the catch below, so false is
                        // cached for it too.
                        preferParentAccount = bool.Parse(str);
                        return (bool)preferParentAccount;
                    }
                    else
                    {
                        preferParentAccount = false;
                        return (bool)preferParentAccount;
                    }
                }
                catch
                {
                    preferParentAccount = false;
                    return (bool)preferParentAccount;
                }

            }
        }
        public bool UseNADP
        {
            get
            {
                // Same handling as UseCADP. Exceptions from ReadSetting escape, a null or
                // unparseable value gives false, and the result is not cached.
                string str = ReadSetting(eServerConfigStrings.useNADP.ToString());
                try
                {
                    return bool.Parse(str);
                }
                catch
                {

                }
                return false;
            }
        }

        public bool UseWindowsCallingParameters
        {
            get
            {
                string str = ReadSetting(eServerConfigStrings.useNADP.ToString());
                try
                {
                    return bool.Parse(str);
                }
                catch
                {

                }
                return false;
            }
        }
        public void InitiateWebService()
        {
        }

        #region ServerConfiguration
        /// <summary>
        /// Central lookup used by every property, each passing its enum member name. It returns
        /// null when the settings entity could not be retrieved, because of the null-conditional
        /// call. It also returns null when the lookup fails and no debugger exception was recorded.
        /// </summary>
        public string ReadSetting(string settingsName)
        {
            try
            {
                // Reading ServerSettings here triggers the lazy entity retrieval, so the first
                // setting read also pays for the server round trip.
                return ServerSettings?.GetValue(settingsName, string.Empty, false);
            }
             catch (AdalLogonEnforcedException)
            {
                //Let it flow up
                throw;
            }
            catch
            {
                // For failures other than the logon exception, the last exception recorded by
                // UserDebugger is thrown in place of the one just caught, if one exists. Getters
                // with their own catch-all still turn that into their default value. Getters
                // without a try block, such as AppId, pass it on.
                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.UserDebugger.LastException != null)
                    throw UserDebugger.LastException;
                return null;
            }
        }

        public void Reset()
        {
            // Only the entity is cleared. Properties that already hold a cached value keep
            // returning it, while uncached properties and properties not yet read fetch a new
            // entity on their next ReadSetting call.
            serverSettings = null;
        }


        #endregion

    }
}
