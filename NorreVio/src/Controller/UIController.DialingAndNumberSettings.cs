/*
 * Exposes UIController's dialing, number-handling and user-state options as lazily resolved
 * properties. Most getters check the server settings first and fall back to the registry. A few
 * read only one of the two sources, and PhoneActionMode reads the registry before the server. Each
 * getter that reads a source stores its result in its own cache field, including a default chosen
 * after empty text or an exception, and later reads return that value without touching either
 * source. Some setters also write to the registry, while others only replace the cached value.
 * Among the getters, only DisablePersonalPhoneBook lets an exception escape.
 */
using ALVORIA.CrmDataProvider.ADAL.Server2Server;

namespace NorreVio.Controller
{
    public partial class UIController
    {
        #region ReactOnLift

        /// <summary>
        /// Resolves the option once. A non-empty server setting wins and is parsed with bool.Parse;
        /// otherwise the registry's typed ReactOnLift value is used. bool.Parse accepts only true
        /// or false, case-insensitive, so a server value such as "1" lands in the catch and caches
        /// false. isServerOverride stays true in that case because it was set before the parse.
        /// </summary>
        public bool ReactOnLift
        {
            get
            {
                // Once the cache holds a value the sources are never read again, and the setter
                // cannot clear it because it only accepts a bool.
                if (cachedReactOnLift.HasValue)
                    return cachedReactOnLift.Value;
                try
                {
                    // Check first if server Config contains this value
                    string sValue = ServerSettingsController.Instance.ReadSetting(ServerSettingsController.eServerConfigStrings.ReactOnLift.ToString());

                    // isServerOverride is a shared field that ReactOnLift, PreventDialingPopups and
                    // UseDefaultBrowserOnly all overwrite, so it only reflects whichever getter
                    // filled its cache last.
                    isServerOverride = !string.IsNullOrEmpty(sValue);

                    if (isServerOverride)
                    {
                        cachedReactOnLift = bool.Parse(sValue);
                    }
                    else
                    {
                        // No string parsing happens here for the registry path, because
                        // RegistryController.Instance.ReactOnLift already yields a bool.
                        cachedReactOnLift = RegistryController.Instance.ReactOnLift;
                    }
                }
                catch
                {
                    // Any failure, from either source or from bool.Parse, is cached as false and
                    // is not retried on later reads.
                    cachedReactOnLift = false;
                }

                return cachedReactOnLift.Value;
            }
            set
            {
                // Only the cache changes: nothing is written to the server settings or the
                // registry, so the value lasts only as long as this cache field.
                cachedReactOnLift = value;
            }
        }
        #endregion

        #region PreventDialingPopups

        /// <summary>
        /// Uses the same server-then-registry order as ReactOnLift, with the same bool.Parse
        /// behaviour: a non-empty server value that is not true or false ends in the catch and
        /// yields false.
        /// </summary>
        public bool PreventDialingPopups
        {
            get
            {
                if (cachedPreventDialingPopups.HasValue)
                    return cachedPreventDialingPopups.Value;

                try
                {
                    string sValue = ServerSettingsController.Instance.ReadSetting(ServerSettingsController.eServerConfigStrings.PreventDialingPopups.ToString());

                    isServerOverride = !string.IsNullOrEmpty(sValue);

                    if (isServerOverride)
                    {
                        cachedPreventDialingPopups = bool.Parse(sValue);
                    }
                    else
                    {
                        cachedPreventDialingPopups = RegistryController.Instance.PreventDialingPopups;
                    }
                }
                catch
                {
                    // Both source failures and malformed server text end here and are cached as
                    // false.
                    cachedPreventDialingPopups = false;
                }

                return cachedPreventDialingPopups.Value;
            }
            set
            {
                // Cache-only assignment; nothing is persisted.
                cachedPreventDialingPopups = value;
            }
        }
        #endregion


        #region PhoneActionMode

        /// <summary>
        /// Unlike most options here, the registry is consulted first, and the server setting
        /// ActiveNumberAction only when the registry text is null, empty or whitespace-only. There
        /// is no setter, so once cached the value stays for the life of this object.
        /// </summary>
        public bool PhoneActionMode
        {
            get
            {

                if (cachedPhoneActionMode.HasValue)
                    return cachedPhoneActionMode.Value;

                try
                {

                    string r_value = RegistryController.Instance.PhoneActionMode;

                    // A registry value of "   " counts as absent, so the server value is used. A
                    // registry value of "yes" is not absent, so it skips the server and then fails
                    // TryParse, giving false.
                    if (string.IsNullOrEmpty(r_value) || string.IsNullOrWhiteSpace(r_value))

                        r_value = ServerSettingsController.Instance.ReadSetting(ServerSettingsController.eServerConfigStrings.ActiveNumberAction.ToString());

                    // TryParse also covers a null server result: null does not parse, so the
                    // option becomes false.
                    if (bool.TryParse(r_value, out var converted))
                        cachedPhoneActionMode = converted;
                    else
                        cachedPhoneActionMode = false;
                }
                catch
                {
                    cachedPhoneActionMode = false;
                }

                return cachedPhoneActionMode.Value;
            }
        }


        #endregion

        #region OpenRootPageBackgroundVisible

        /// <summary>
        /// Reads the server setting and falls back to the raw registry key text when the server
        /// returns null or empty. Unlike ReactOnLift, both sources go through TryParse, so
        /// malformed text from either gives false instead of an exception.
        /// </summary>
        public bool OpenRootPageBackgroundVisible
        {
            get
            {
                if (cachedOpenRootPageBackgroundVisible.HasValue)
                    return cachedOpenRootPageBackgroundVisible.Value;

                try
                {
                    string value = ServerSettingsController.Instance.ReadSetting(ServerSettingsController.eServerConfigStrings.OpenRootPageBackgroundVisible.ToString());

                    if (string.IsNullOrEmpty(value))
                        value = RegistryController.Instance.ReadRegistryKey(RegistryController.eRegKeys.OpenRootPageBackgroundVisible.ToString());

                    // Null or empty text reaches this check only when both sources were empty, and
                    // that case defaults to false.
                    if (!string.IsNullOrEmpty(value))
                    {
                        if (bool.TryParse(value, out var converted))
                            cachedOpenRootPageBackgroundVisible = converted;
                        else
                            cachedOpenRootPageBackgroundVisible = false;
                    }
                    else
                    {
                        cachedOpenRootPageBackgroundVisible = false;
                    }
                }
                catch
                {
                    cachedOpenRootPageBackgroundVisible = false;
                }

                return cachedOpenRootPageBackgroundVisible.Value;
            }
            set
            {
                cachedOpenRootPageBackgroundVisible = value;
            }
        }

        #endregion

        #region DisablePersonalPhoneBook

        /// <summary>
        /// Resolved like OpenRootPageBackgroundVisible, except for its separate handling of
        /// AdalLogonEnforcedException.
        /// </summary>
        public bool DisablePersonalPhoneBook
        {
            get
            {
                if (cachedDisablePersonalPhoneBook.HasValue)
                    return cachedDisablePersonalPhoneBook.Value;

                try
                {
                    string value = ServerSettingsController.Instance.ReadSetting(ServerSettingsController.eServerConfigStrings.DisablePersonalPhoneBook.ToString());

                    if (string.IsNullOrEmpty(value))
                        value = RegistryController.Instance.ReadRegistryKey(RegistryController.eRegKeys.DisablePersonalPhoneBook.ToString());

                    if (!string.IsNullOrEmpty(value))
                    {
                        if (bool.TryParse(value, out var converted))
                            cachedDisablePersonalPhoneBook = converted;
                        else
                            cachedDisablePersonalPhoneBook = false;
                    }
                    else
                    {
                        cachedDisablePersonalPhoneBook = false;
                    }
                }
                catch (AdalLogonEnforcedException)
                {
                    // The cache is cleared before rethrowing so that the next read tries both
                    // sources again instead of returning a cached false. The exception then
                    // propagates to whoever read the property.
                    cachedDisablePersonalPhoneBook = null;

                    throw;
                }
                catch
                {
                    // All other exceptions are cached as false, as in the other getters.
                    cachedDisablePersonalPhoneBook = false;
                }

                return cachedDisablePersonalPhoneBook.Value;
            }
            set
            {
                cachedDisablePersonalPhoneBook = value;
            }
        }

        #endregion

        #region DisableAddPhoneNumberToExistingRecord

        /// <summary>
        /// cachedDisableAddPhoneNumberToExistingRecord serves as the cache for this option; setting it only changes the cache and writes
        /// nothing to the registry.
        /// </summary>
        public bool DisableAddPhoneNumberToExistingRecord
        {
            set
            {
                cachedDisableAddPhoneNumberToExistingRecord = value;
            }

            // Server setting first, registry key second, with TryParse for either. Absent text,
            // unparseable text and any exception all give false.
            get
            {
                if (cachedDisableAddPhoneNumberToExistingRecord.HasValue)
                    return cachedDisableAddPhoneNumberToExistingRecord.Value;

                try
                {
                    string value = ServerSettingsController.Instance.ReadSetting(ServerSettingsController.eServerConfigStrings.DisableAddPhoneNumberToExistingRecord.ToString());

                    if (string.IsNullOrEmpty(value))
                        value = RegistryController.Instance.ReadRegistryKey(RegistryController.eRegKeys.DisableAddPhoneNumberToExistingRecord.ToString());

                    if (!string.IsNullOrEmpty(value))
                    {
                        if (bool.TryParse(value, out var converted))
                            cachedDisableAddPhoneNumberToExistingRecord = converted;
                        else
                            cachedDisableAddPhoneNumberToExistingRecord = false;
                    }
                    else
                    {
                        cachedDisableAddPhoneNumberToExistingRecord = false;
                    }
                }
                catch
                {
                    cachedDisableAddPhoneNumberToExistingRecord = false;
                }

                return cachedDisableAddPhoneNumberToExistingRecord.Value;
            }
        }

        #endregion

        #region DisableNumberAfterDialing

        /// <summary>
        /// Plain wrapper around disableNumberAfterDialing with no lazy read: the value is whatever
        /// was last assigned, or the field's initial value if nothing was.
        /// </summary>
        public bool DisableNumberAfterDialing
        {
            get
            {
                return disableNumberAfterDialing;
            }
            set
            {
                disableNumberAfterDialing = value;
            }
        }

        #endregion

        #region ShowRelatedActivities

        /// <summary>
        /// Registry-only option that uses bool.Parse rather than TryParse. A missing key (null)
        /// gives false directly. An empty or malformed string makes bool.Parse throw, and the catch
        /// also caches false, so every non-boolean text ends as false.
        /// </summary>
        public bool ShowRelatedActivities
        {
            get
            {
                if (cachedShowRelatedActivities.HasValue)
                    return cachedShowRelatedActivities.Value;

                try
                {
                    string configValue = RegistryController.Instance.ReadRegistryKey(RegistryController.eRegKeys.ShowRelatedActivities.ToString());
                    if (configValue != null)
                        cachedShowRelatedActivities = bool.Parse(configValue);
                    else
                        cachedShowRelatedActivities = false;
                }
                catch
                {
                    cachedShowRelatedActivities = false;
                }

                return cachedShowRelatedActivities.Value;
            }
            set
            {
                cachedShowRelatedActivities = value;
            }
        }
        #endregion

        #region ShowUserNotifications

        /// <summary>
        /// Defaults to true, not false: when neither source has a value, or when reading throws,
        /// notifications stay on. Only text that is present but not a boolean gives false. For
        /// example, a server value "on" yields false, while no server value and no registry key
        /// yields true.
        /// </summary>
        public bool ShowUserNotifications
        {
            get
            {
                if (cachedShowUserNotifications.HasValue)
                    return cachedShowUserNotifications.Value;

                try
                {
                    // Check first if server Config contains this value
                    string value = ServerSettingsController.Instance.ReadSetting(ServerSettingsController.eServerConfigStrings.ShowUserNotifications.ToString());

                    if (string.IsNullOrEmpty(value))
                        value = RegistryController.Instance.ReadRegistryKey(RegistryController.eRegKeys.ShowUserNotifications.ToString());

                    if (!string.IsNullOrEmpty(value))
                    {
                        if (bool.TryParse(value, out var converted))
                            cachedShowUserNotifications = converted;
                        else
                            cachedShowUserNotifications = false;
                    }
                    else
                    {
                        cachedShowUserNotifications = true;
                    }
                }
                catch
                {
                    cachedShowUserNotifications = true;
                }

                return cachedShowUserNotifications.Value;
            }
            set
            {
                cachedShowUserNotifications = value;
                // The setter persists the choice as "True" or "False", the forms bool.TryParse
                // reads back. A non-empty server setting still takes precedence over that registry
                // value on any later read that starts with an empty cache.
                RegistryController.Instance.WriteRegistryCUKey(RegistryController.eRegKeys.ShowUserNotifications.ToString(), value.ToString());
            }
        }
        #endregion

        #region UserState

        /// <summary>
        /// Registry-only flag with asymmetric defaults: a missing or empty key, or a failing read,
        /// gives true, but text that is present and not a boolean gives false.
        /// </summary>
        public bool UserState_Alt
        {
            get
            {

                if (cachedUserStateAlt.HasValue)
                    return cachedUserStateAlt.Value;

                try
                {

                    string _value = RegistryController.Instance.ReadRegistryKey(RegistryController.eRegKeys.UserState_Alt.ToString());
                    // The else below pairs with this outer if, not with the inner TryParse check,
                    // so it handles the missing-key case.
                    if (!string.IsNullOrEmpty(_value))
                        if (bool.TryParse(_value, out var converted))
                            cachedUserStateAlt = converted;
                        else
                            cachedUserStateAlt = false;

                    else
                        cachedUserStateAlt = true;

                }
                catch
                {
                    cachedUserStateAlt = true;
                }

                return cachedUserStateAlt.Value;
            }
            set
            {
                cachedUserStateAlt = value;
                // Writes value.ToString(), "True" or "False", so a later uncached read parses it
                // back to the same value. The cache is set before the write, so it keeps the new
                // value even if the write throws.
                RegistryController.Instance.WriteRegistryCUKey(RegistryController.eRegKeys.UserState_Alt.ToString(), value.ToString());
            }
        }

        /// <summary>
        /// Same shape as UserState_Alt, but every fallback is false, so Shift is off unless the
        /// registry explicitly holds true.
        /// </summary>
        public bool UserState_Shift
        {
            get
            {

                if (cachedUserStateShift.HasValue)
                    return cachedUserStateShift.Value;

                try
                {

                    string _value = RegistryController.Instance.ReadRegistryKey(RegistryController.eRegKeys.UserState_Shift.ToString());
                    if (!string.IsNullOrEmpty(_value))
                        if (bool.TryParse(_value, out var converted))
                            cachedUserStateShift = converted;
                        else
                            cachedUserStateShift = false;

                    else
                        cachedUserStateShift = false;

                }
                catch
                {
                    cachedUserStateShift = false;
                }

                return cachedUserStateShift.Value;
            }
            set
            {
                cachedUserStateShift = value;
                RegistryController.Instance.WriteRegistryCUKey(RegistryController.eRegKeys.UserState_Shift.ToString(), value.ToString());
            }
        }

        /// <summary>
        /// Same defaults as UserState_Alt: a missing key or a read failure gives true, and
        /// unparseable text gives false. With no registry entries at all, Alt and Control default
        /// to true and Shift to false.
        /// </summary>
        public bool UserState_Control
        {
            get
            {

                if (cachedUserStateControl.HasValue)
                    return cachedUserStateControl.Value;

                try
                {

                    string _value = RegistryController.Instance.ReadRegistryKey(RegistryController.eRegKeys.UserState_Control.ToString());
                    if (!string.IsNullOrEmpty(_value))
                        if (bool.TryParse(_value, out var converted))
                            cachedUserStateControl = converted;
                        else
                            cachedUserStateControl = false;

                    else
                        cachedUserStateControl = true;

                }
                catch
                {
                    cachedUserStateControl = true;
                }

                return cachedUserStateControl.Value;
            }
            set
            {
                cachedUserStateControl = value;
                RegistryController.Instance.WriteRegistryCUKey(RegistryController.eRegKeys.UserState_Control.ToString(), value.ToString());
            }
        }

        /// <summary>
        /// Returns the raw registry text for the key without validating it. A missing key (null)
        /// yields "F12", an empty string stored in the registry is kept as empty, and a failing
        /// read yields string.Empty. The cache test is != null and none of these results is null,
        /// so the first answer is kept even when empty; there is no setter.
        /// </summary>
        public string UserState_Key
        {
            get
            {

                if (cachedUserStateKey != null)
                    return cachedUserStateKey;

                try
                {

                    string _value = RegistryController.Instance.ReadRegistryKey(RegistryController.eRegKeys.UserState_Key.ToString());

                    cachedUserStateKey = _value == null ? "F12" : _value;

                }
                catch
                {
                    cachedUserStateKey = string.Empty;
                }

                return cachedUserStateKey;
            }
        }

        /// <summary>
        /// Server setting first, then the registry key when the server text is null or empty. Only
        /// a null result from both sources becomes string.Empty, so an empty registry string is
        /// returned as is. Every result is non-null and therefore cached for good.
        /// </summary>
        public string RemoveLeadingByResolving
        {
            get
            {

                if (removeLeadingByResolving != null)
                    return removeLeadingByResolving;

                try
                {

                    string value = ServerSettingsController.Instance.ReadSetting(ServerSettingsController.eServerConfigStrings.RemoveLeadingByResolving.ToString());

                    if (string.IsNullOrEmpty(value))

                        value = RegistryController.Instance.ReadRegistryKey(RegistryController.eRegKeys.RemoveLeadingByResolving.ToString());

                    if (value == null)

                        removeLeadingByResolving = string.Empty;
                    else

                        removeLeadingByResolving = value;

                    return removeLeadingByResolving;
                }
                catch
                {

                    removeLeadingByResolving = string.Empty;

                    return removeLeadingByResolving;

                }
            }
        }

        /// <summary>
        /// Resolved like RemoveLeadingByResolving, but the registry side comes from the typed
        /// RegistryController.ExitCode property. Null from both sources, or any exception, gives
        /// string.Empty.
        /// </summary>
        public string ExitCode
        {
            get
            {
                if (exitCode != null)
                    return exitCode;

                try
                {
                    string value = ServerSettingsController.Instance.ReadSetting(ServerSettingsController.eServerConfigStrings.ExitCode.ToString());

                    if (string.IsNullOrEmpty(value))

                        value = RegistryController.Instance.ExitCode;

                    if (value == null)

                        exitCode = string.Empty;
                    else

                        exitCode = value;
                }
                catch
                {
                    exitCode = string.Empty;
                }

                return exitCode;

            }
            set
            {
                // String equality compares by value, so assigning the current text again neither
                // touches the field nor writes the registry. Assigning null clears the cache, so
                // the next read resolves from the server and registry again.
                if (exitCode != value)
                {
                    exitCode = value;
                    RegistryController.Instance.WriteRegistryCUKey(ServerSettingsController.eServerConfigStrings.ExitCode.ToString(), exitCode);
                }
            }
        }

        /// <summary>
        /// Same server-then-registry order, but null from both sources or any exception gives "0"
        /// rather than an empty string. An empty string from the registry property is kept.
        /// </summary>
        public string TrunkCode
        {
            get
            {
                if (cachedTrunkCode != null)
                    return cachedTrunkCode;

                try
                {

                    string value = ServerSettingsController.Instance.ReadSetting(ServerSettingsController.eServerConfigStrings.TrunkCode.ToString());

                    if (string.IsNullOrEmpty(value))

                        value = RegistryController.Instance.TrunkCode;

                    if (value == null)

                        cachedTrunkCode = "0";
                    else

                        cachedTrunkCode = value;
                }
                catch
                {
                    cachedTrunkCode = "0";
                }

                return cachedTrunkCode;
            }
            set
            {
                cachedTrunkCode = value;
                // Writes through the typed RegistryController.TrunkCode property rather than
                // WriteRegistryCUKey. As with ExitCode, assigning null empties the cache and makes
                // the next read resolve again.
                RegistryController.Instance.TrunkCode = value;
            }
        }



        /// <summary>
        /// Text is returned unchanged from the server setting or, when that is null or empty, from
        /// the registry key; the order is not parsed here. Null from both sources, or an exception,
        /// becomes string.Empty, which is cached like any other result.
        /// </summary>
        public string ShowResultsEntityOrder
        {
            get
            {

                if (showResultsEntityOrder != null)
                    return showResultsEntityOrder;

                try
                {

                    string value = ServerSettingsController.Instance.ReadSetting(ServerSettingsController.eServerConfigStrings.ShowResultsEntityOrder.ToString());

                    if (string.IsNullOrEmpty(value))

                        value = RegistryController.Instance.ReadRegistryKey(RegistryController.eRegKeys.ShowResultsEntityOrder.ToString());

                    if (value == null)

                        showResultsEntityOrder = string.Empty;
                    else

                        showResultsEntityOrder = value;

                    return showResultsEntityOrder;
                }
                catch
                {

                    showResultsEntityOrder = string.Empty;

                    return showResultsEntityOrder;

                }
            }
        }


        #endregion

        #region ReplaceHiddenCaller

        /// <summary>
        /// Server-only setting with no registry fallback. Any non-null server text, including an
        /// empty string, is kept verbatim. Null or an exception gives string.Empty, and with no
        /// setter the first result is kept.
        /// </summary>
        public string ReplaceHiddenCaller
        {
            get
            {
                if (replaceHiddenCaller != null)
                    return replaceHiddenCaller;

                try
                {
                    string value = ServerSettingsController.Instance.ReadSetting(ServerSettingsController.eServerConfigStrings.ReplaceHiddenCaller.ToString());

                    if (value != null)
                        replaceHiddenCaller = value;
                    else
                        replaceHiddenCaller = string.Empty;
                }
                catch
                {
                    replaceHiddenCaller = string.Empty;
                }

                return replaceHiddenCaller;
            }
        }

        #endregion

        #region SearchPotentialMatches

        /// <summary>
        /// Registry-only flag read through the string-typed
        /// RegistryController.SearchPotentialMatches property. Null, empty or non-boolean text and
        /// any exception all give false.
        /// </summary>
        public bool SearchPotentialMatches
        {
            get
            {
                if (cachedSearchPotentialMatches.HasValue)
                    return cachedSearchPotentialMatches.Value;

                try
                {
                    string value = RegistryController.Instance.SearchPotentialMatches;

                    if (string.IsNullOrEmpty(value))
                    {
                        cachedSearchPotentialMatches = false;
                    }
                    else
                    {
                        if (bool.TryParse(value, out var converted))
                            cachedSearchPotentialMatches = converted;
                        else
                            cachedSearchPotentialMatches = false;
                    }
                }
                catch
                {
                    cachedSearchPotentialMatches = false;
                }

                return cachedSearchPotentialMatches.Value;
            }
            set
            {
                cachedSearchPotentialMatches = value;

                // Stored as the literal "True" or "False", which bool.TryParse in the getter reads
                // back.
                if (value == true)
                    RegistryController.Instance.SearchPotentialMatches = "True";
                else
                    RegistryController.Instance.SearchPotentialMatches = "False";
            }
        }
        #endregion

        #region TakeMaxRightDigitsFromIncomingNumber

        /// <summary>
        /// Integer read through the typed RegistryController property. Only an exception falls back
        /// to 2; any integer the property returns, including zero or a negative number, is cached
        /// as is.
        /// </summary>
        public int TakeMaxRightDigitsFromIncomingNumber
        {
            get
            {
                if (cachedTakeMaxRightDigitsFromIncomingNumber.HasValue)
                    return cachedTakeMaxRightDigitsFromIncomingNumber.Value;

                try
                {
                    cachedTakeMaxRightDigitsFromIncomingNumber = RegistryController.Instance.TakeMaxRightDigitsFromIncomingNumber;
                }
                catch
                {
                    cachedTakeMaxRightDigitsFromIncomingNumber = 2;
                }

                return cachedTakeMaxRightDigitsFromIncomingNumber.Value;
            }
            set
            {
                cachedTakeMaxRightDigitsFromIncomingNumber = value;
                // The cache is updated before the registry write, so if the write throws the cache
                // still holds the new value.
                RegistryController.Instance.TakeMaxRightDigitsFromIncomingNumber = value;
            }
        }
        #endregion

        #region TakeMaxRightDigits

        /// <summary>
        /// Same pattern as TakeMaxRightDigitsFromIncomingNumber, with its own cache field and
        /// registry property and the same fallback of 2 on an exception.
        /// </summary>
        public int TakeMaxRightDigitsFromOriginal
        {
            get
            {
                if (cachedTakeMaxRightDigitsFromOriginal.HasValue)
                    return cachedTakeMaxRightDigitsFromOriginal.Value;

                try
                {
                    cachedTakeMaxRightDigitsFromOriginal = RegistryController.Instance.TakeMaxRightDigitsFromOriginal;
                }
                catch
                {
                    cachedTakeMaxRightDigitsFromOriginal = 2;
                }

                return cachedTakeMaxRightDigitsFromOriginal.Value;
            }
            set
            {
                cachedTakeMaxRightDigitsFromOriginal = value;
                RegistryController.Instance.TakeMaxRightDigitsFromOriginal = value;
            }
        }
        #endregion

        #region PureCountryCode

        /// <summary>
        /// Returns pureCountryCode directly, typed as object. Nothing is read from the server or
        /// the registry, so it holds only what SetPureCountryCode last stored.
        /// </summary>
        public object PureCountryCode
        {
            get
            {
                return pureCountryCode;
            }
        }

        /// <summary>
        /// Internal, so only this assembly can change the value; countryCode is stored with no type
        /// check or conversion.
        /// </summary>
        internal void SetPureCountryCode(object countryCode)
        {
            this.pureCountryCode = countryCode;
        }



        #endregion

        #region UseDefaultBrowserOnly

        /// <summary>
        /// Resolved like ReactOnLift: a non-empty server value is parsed with bool.Parse, otherwise
        /// the registry's typed property is used, and any exception, including one from a malformed
        /// server value, caches false. The != null test on the nullable cache is equivalent to
        /// HasValue.
        /// </summary>
        public bool UseDefaultBrowserOnly
        {
            get
            {
                if (cachedUseDefaultBrowserOnly != null)
                    return cachedUseDefaultBrowserOnly.Value;

                try
                {
                    // Check first if server Config contains this value
                    string sValue = ServerSettingsController.Instance.ReadSetting(ServerSettingsController.eServerConfigStrings.UseDefaultBrowserOnly.ToString());

                    isServerOverride = !string.IsNullOrEmpty(sValue);

                    if (isServerOverride)
                    {
                        cachedUseDefaultBrowserOnly = bool.Parse(sValue);
                    }
                    else
                    {
                        cachedUseDefaultBrowserOnly = RegistryController.Instance.UseDefaultBrowserOnly;
                    }
                }
                catch
                {

                    cachedUseDefaultBrowserOnly = false;
                }

                return cachedUseDefaultBrowserOnly.Value;
            }
            set
            {
                // Only the cache changes; nothing is written to the server settings or the
                // registry.
                cachedUseDefaultBrowserOnly = value;
            }
        }


        #endregion
    }
}
