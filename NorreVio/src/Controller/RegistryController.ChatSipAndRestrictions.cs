/*
 * Resolves chat, SIP field, dialing, activity, popup and locale settings for the controller. Most
 * getters ask ServerSettingsController first and fall back to ReadRegistryKey when the server
 * returns exactly string.Empty. Read and parse failures are swallowed and turned into a
 * per-property default instead of being thrown. Some getters keep their first answer in nullable
 * cache fields, so later changes to the stored value are not seen through them. Many getters
 * overwrite the shared valueLoaded flag with whether their server setting was non-empty, so that
 * flag reflects only the most recent such read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace NorreVio.Controller
{
    public sealed partial class RegistryController
    {
        /// <summary>
        /// Reads only the registry, and caches the result after the first read; an empty, missing
        /// or unparsable value caches false.
        /// </summary>
        public bool IsChat2013Activated
        {
            get
            {
                // Once the cache has been set, by this getter or by the setter, it answers every
                // later read without touching the registry.
                if (chat2013ActivatedCache != null) return (bool) chat2013ActivatedCache;
                try
                {
                    var regKey = eRegKeys.Chat2013;
                    var value = ReadRegistryKey(regKey.ToString());
                    if (string.IsNullOrEmpty(value))
                    {
                        chat2013ActivatedCache = false;
                        return (bool) chat2013ActivatedCache;
                    }
                    // bool.Parse accepts only "true" or "false", ignoring case and surrounding
                    // whitespace; any other text throws, and the catch then caches false.
                    chat2013ActivatedCache = bool.Parse(value);
                    return (bool) chat2013ActivatedCache;
                }
                catch
                {
                    chat2013ActivatedCache = false;
                    return (bool) chat2013ActivatedCache;
                }
            }
            // The setter changes only the in-memory cache and writes nothing back, so the value
            // lasts only as long as this object.
            set { chat2013ActivatedCache = value; }
        }

        /// <summary>
        /// Uses the server setting first; the registry is read only when the server returns exactly
        /// string.Empty.
        /// </summary>
        public string RemoveLeadingChars
        {
            get
            {
                var regKey = eRegKeys.removeLeadingChars;
                var value = string.Empty;
                try
                {
                    // If ReadSetting throws, the catch returns string.Empty without trying the
                    // registry.
                    value = ServerSettingsController.Instance.ReadSetting(regKey.ToString());

                    // A null from ReadSetting is not equal to string.Empty, so it counts as
                    // loaded, skips the registry and is returned as null.
                    valueLoaded = value != string.Empty;
                    if (!valueLoaded)
                    {
                        regKey = eRegKeys.removeLeadingChars;
                        value = ReadRegistryKey(regKey.ToString());
                    }
                }
                catch
                {
                    value = string.Empty;
                }

                return value;
            }
        }

        /// <summary>
        /// Returns the server setting, or "telephone3" when it is null or empty or when the read
        /// throws; the registry is never consulted.
        /// </summary>
        public string sipAccountField
        {
            get
            {
                var regKey = eRegKeys.sipAccountField;
                var value = string.Empty;
                try
                {
                    value = ServerSettingsController.Instance.ReadSetting(regKey.ToString());

                    if (string.IsNullOrEmpty(value))
                    {
                        value = "telephone3";
                    }
                }
                catch
                {
                    value = "telephone3";
                }

                return value;
            }
        }

        /// <summary>
        /// Follows the same server-only lookup and "telephone3" default as sipAccountField, keyed
        /// by sipContactField.
        /// </summary>
        public string sipContactField
        {
            get
            {
                var regKey = eRegKeys.sipContactField;
                var value = string.Empty;
                try
                {
                    value = ServerSettingsController.Instance.ReadSetting(regKey.ToString());

                    if (string.IsNullOrEmpty(value))
                    {
                        value = "telephone3";
                    }
                }
                catch
                {
                    value = "telephone3";
                }

                return value;
            }
        }

        /// <summary>
        /// Follows the same server-only lookup and "telephone3" default, keyed by sipLeadField.
        /// </summary>
        public string sipLeadField
        {
            get
            {
                var regKey = eRegKeys.sipLeadField;
                var value = string.Empty;
                try
                {
                    value = ServerSettingsController.Instance.ReadSetting(regKey.ToString());

                    if (string.IsNullOrEmpty(value))
                    {
                        value = "telephone3";
                    }
                }
                catch
                {
                    value = "telephone3";
                }

                return value;
            }
        }


        /// <summary>
        /// Reads only the server setting and caches nothing; an unparsable value lands in the catch
        /// and yields false, the same as an empty one.
        /// </summary>
        public bool UseOutlookOnly
        {
            get
            {
                var regKey = eRegKeys.UseOutlookOnly;
                var value = string.Empty;
                var returnValue = false;
                try
                {
                    value = ServerSettingsController.Instance.ReadSetting(regKey.ToString());

                    if (string.IsNullOrEmpty(value))
                    {
                        returnValue = false;
                    }
                    else
                    {
                        returnValue = bool.Parse(value);
                    }
                }
                catch
                {
                    returnValue = false;
                }

                return returnValue;
            }
        }

        /// <summary>
        /// Caches its result after the first read. The server value wins only if it parses as a
        /// bool; an empty or unparsable server value falls through to the registry, and if that
        /// also fails the cache holds false.
        /// </summary>
        public bool UseDefaultBrowserOnly
        {
            get
            {
                if (defaultBrowserCache != null) return (bool) defaultBrowserCache;
                try
                {
                    var regKey = eRegKeys.UseDefaultBrowserOnly;
                    var value = string.Empty;
                    value = ServerSettingsController.Instance.ReadSetting(regKey.ToString());

                    if (!string.IsNullOrEmpty(value))
                    {
                        var boolValue = false;
                        if (bool.TryParse(value, out boolValue))
                        {
                            defaultBrowserCache = boolValue;
                            return (bool) defaultBrowserCache;
                        }
                    }

                    // Reached only when the server value was empty or did not parse as a bool.
                    regKey = eRegKeys.UseDefaultBrowserOnly;
                    value = ReadRegistryKey(regKey.ToString());
                    if (!string.IsNullOrEmpty(value))
                    {
                        var boolValue = false;
                        if (bool.TryParse(value, out boolValue))
                        {
                            defaultBrowserCache = boolValue;
                            return (bool) defaultBrowserCache;
                        }
                    }
                    defaultBrowserCache = false;
                    return false;
                }
                catch
                {
                    defaultBrowserCache = false;
                    return false;
                }
            }
            set
            {
                var regKey = eRegKeys.UseDefaultBrowserOnly;
                // Stores "True" or "False" through WriteCurrentUserKey, which both bool.Parse and
                // bool.TryParse read back.
                WriteCurrentUserKey(regKey.ToString(), value.ToString());
            }

        }

        /// <summary>
        /// Reads only the server setting, with no registry fallback and no cache.
        /// </summary>
        public bool UsePredictiveDialing
        {
            get
            {
                // The value found must parse as a bool; an empty one gives false.
                var regKey = eRegKeys.UsePredictiveDialing;
                var value = string.Empty;
                try
                {
                    value = ServerSettingsController.Instance.ReadSetting(regKey.ToString());

                    if (string.IsNullOrEmpty(value))
                    {
                        return false;
                    }

                    return bool.Parse(value);
                }
                catch
                {
                    return false;
                }
            }
        }

        public string AppId
        {
            get
            {
                // A cached string.Empty is not null, so a blank registry value is also read only
                // once.
                if (appIdCache != null) return appIdCache;
                var regKey = eRegKeys.AppId;
                var value = Instance.ReadRegistryKey(regKey.ToString());
                // Empty and whitespace-only values both cache string.Empty; any other text is
                // cached as it stands, untrimmed.
                if (string.IsNullOrEmpty(value) || string.IsNullOrWhiteSpace(value))
                {
                    appIdCache = string.Empty;
                }
                else
                {
                    appIdCache = value;
                }

                return appIdCache;
            }
            set
            {
                var regKey = eRegKeys.AppId;
                // The cache is updated before the registry write, so the getter returns the new
                // value at once without re-reading the registry.
                appIdCache = value;
                Instance.WriteCurrentUserKey(regKey.ToString(), appIdCache);
            }
        }

        /// <summary>
        /// Returns the keyGroups dictionary itself, the same object IsPartOfRestrictions fills, so
        /// entries added there appear here; a null list marks an entity that has no restrictions.
        /// </summary>
        public Dictionary<string, List<string>> DFRRestictionsDict => keyGroups;

        /// <summary>
        /// Treats null, empty and too-short numbers as internal. For a longer number, when
        /// InterpretPrefixAsInternal holds a ';'-separated list, the part before the last
        /// MinimumNumberLength characters must equal one entry exactly. With a minimum of 4 and the
        /// list "0;00", "0301234" gives "030" and is not internal, while "01234" gives "0" and is
        /// internal.
        /// </summary>
        public bool IsInternalNumber(string number)
        {
            if (string.IsNullOrEmpty(number) || number.Length < MinimumNumberLength) return true;
            if (!string.IsNullOrEmpty(ServerSettingsController.Instance.InterpretPrefixAsInternal))
            {
                // A number whose length equals MinimumNumberLength gives an empty leading part,
                // which matches only an empty entry, such as the one a trailing ';' leaves.
                return ServerSettingsController.Instance.InterpretPrefixAsInternal.Split(';')
                    .Any(prefix => number.Substring(0, number.Length - MinimumNumberLength) == prefix);
            }
            return false;
        }

        /// <summary>
        /// Reports whether dialToEntity is listed for dialFromEntity in the server setting "DFR_" +
        /// dialFromEntity, a ';'-separated list in which "*" matches any target. For example, the
        /// list "A;B" matches "B" but not "C".
        /// </summary>
        public bool IsPartOfRestrictions(string dialFromEntity, string dialToEntity)
        {
            // An entity already looked up is answered from keyGroups without another server read;
            // a cached null list always gives false.
            if (keyGroups.ContainsKey(dialFromEntity))
            {
                List<string> se = null;
                if (keyGroups.TryGetValue(dialFromEntity, out se))
                {
                    if (se != null && (se.Contains(dialToEntity) || se.Contains("*")))
                        return true;
                    return false;
                }

                return false;
            }

            try
            {
                var restrictions = ServerSettingsController.Instance.ReadSetting("DFR_" + dialFromEntity);
                if (string.IsNullOrEmpty(restrictions))
                {
                    // An empty or missing setting is cached as null, so later calls for this
                    // entity skip the server.
                    keyGroups.Add(dialFromEntity, null);
                    return false;
                }

                List<string> se = null;
                try
                {
                    // Entries are compared exactly, so a space after a ';' is part of the entry:
                    // "A; B" holds " B" and does not match "B".
                    se = new List<string>(restrictions.Split(';'));
                    keyGroups.Add(dialFromEntity, se);
                }
                catch
                {
                    keyGroups.Add(dialFromEntity, null);
                    return false;
                }

                if (se != null && (se.Contains(dialToEntity) || se.Contains("*")))
                    return true;
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Uses the server setting, or the registry when the server returns string.Empty. Blank
        /// text gives false, and unparsable text throws into the catch and also gives false.
        /// </summary>
        public bool FromCallActivityToCallActivity
        {
            get
            {
                var regKey = eRegKeys.FromCallActivityToCallActivity;
                var value = string.Empty;
                try
                {
                    value = ServerSettingsController.Instance.ReadSetting(regKey.ToString());

                    valueLoaded = value != string.Empty;
                    if (!valueLoaded)
                    {
                        regKey = eRegKeys.FromCallActivityToCallActivity;
                        value = ReadRegistryKey(regKey.ToString());
                    }
                    return !string.IsNullOrWhiteSpace(value) ? bool.Parse(value) : false;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Uses the same lookup as FromCallActivityToCallActivity, but blank and unparsable values
        /// default to true.
        /// </summary>
        public bool OutgoingCallOpenActivity
        {
            get
            {
                var regKey = eRegKeys.OC_activity;
                var value = string.Empty;
                try
                {
                    value = ServerSettingsController.Instance.ReadSetting(regKey.ToString());
                    valueLoaded = value != string.Empty;
                    if (!valueLoaded)
                    {
                        regKey = eRegKeys.OC_activity;
                        value = ReadRegistryKey(regKey.ToString());
                    }
                    return !string.IsNullOrWhiteSpace(value) ? bool.Parse(value) : true;
                }
                catch
                {
                    return true;
                }
            }
            set
            {
                var regKey = eRegKeys.OC_activity;
                WriteCurrentUserKey(regKey.ToString(), value.ToString());
            }
        }

        /// <summary>
        /// The setter stores "True" or "False" for the current user; the getter uses the
        /// server-then-registry lookup with a false default.
        /// </summary>
        public bool OutgoingCallGenerateActivity
        {
            set
            {
                var regKey = eRegKeys.OC_gen_act;
                WriteCurrentUserKey(regKey.ToString(), value.ToString());
            }
            get
            {
                var regKey = eRegKeys.OC_gen_act;
                var value = string.Empty;
                try
                {
                    value = ServerSettingsController.Instance.ReadSetting(regKey.ToString());
                    valueLoaded = value != string.Empty;
                    if (!valueLoaded)
                    {
                        regKey = eRegKeys.OC_gen_act;
                        value = ReadRegistryKey(regKey.ToString());
                    }
                    return !string.IsNullOrWhiteSpace(value) ? bool.Parse(value) : false;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Uses the server-then-registry lookup with a false default for blank or unparsable text;
        /// the setter writes the per-user value.
        /// </summary>
        public bool OpenActivityUnrecongized
        {
            get
            {
                var regKey = eRegKeys.openActivityUnrecongized;
                var value = string.Empty;
                try
                {
                    value = ServerSettingsController.Instance.ReadSetting(regKey.ToString());
                    valueLoaded = value != string.Empty;
                    if (!valueLoaded)
                    {
                        regKey = eRegKeys.openActivityUnrecongized;
                        value = ReadRegistryKey(regKey.ToString());
                    }
                    return !string.IsNullOrWhiteSpace(value) ? bool.Parse(value) : false;
                }
                catch
                {
                    return false;
                }
            }
            set
            {
                var regKey = eRegKeys.openActivityUnrecongized;
                WriteCurrentUserKey(regKey.ToString(), value.ToString());
            }
        }

        /// <summary>
        /// Reads only the registry and caches the result after the first read; blank and unparsable
        /// values cache false.
        /// </summary>
        public bool IgnoreNextPossibleDatePDL
        {
            get
            {
                if (ignoreNextDatePdlCache != null) return (bool) ignoreNextDatePdlCache;
                try
                {
                    var regKey = eRegKeys.IgnoreNextPossibleDatePDL;
                    var value = ReadRegistryKey(regKey.ToString());
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        ignoreNextDatePdlCache = bool.Parse(value);
                        return (bool) ignoreNextDatePdlCache;
                    }
                    ignoreNextDatePdlCache = false;
                    return false;
                }
                catch
                {
                    ignoreNextDatePdlCache = false;
                    return false;
                }
            }

            // Writes the value as "True" or "False" through WriteCurrentUserKey.
            set
            {
                var regKey = eRegKeys.IgnoreNextPossibleDatePDL;
                WriteCurrentUserKey(regKey.ToString(), value.ToString());
            }
        }

        /// <summary>
        /// Reads only the registry and caches nothing, so each access reads the registry again; any
        /// failure gives false.
        /// </summary>
        public bool DebugMode
        {
            get
            {
                var regKey = eRegKeys.DebugMode;
                var value = string.Empty;
                var debug = false;
                try
                {
                    value = ReadRegistryKey(regKey.ToString());
                    if (!string.IsNullOrWhiteSpace(value))
                        debug = bool.Parse(value);
                    else
                        debug = false;
                }
                catch
                {
                    debug = false;
                }

                return debug;
            }
        }

        /// <summary>
        /// Uses the server-then-registry lookup; blank or unparsable text gives false.
        /// </summary>
        public bool ForceIDF
        {
            get
            {
                var regKey = eRegKeys.forceIDF;
                var value = string.Empty;
                try
                {
                    value = ServerSettingsController.Instance.ReadSetting(regKey.ToString());

                    valueLoaded = value != string.Empty;
                    if (!valueLoaded)
                    {
                        regKey = eRegKeys.forceIDF;
                        value = ReadRegistryKey(regKey.ToString());
                    }
                    return !string.IsNullOrWhiteSpace(value) ? bool.Parse(value) : false;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns the raw text from the server or, when the server returns string.Empty, from the
        /// registry, without parsing it; a read failure gives string.Empty.
        /// </summary>
        public string DirectDialingIdentifier
        {
            get
            {
                var regKey = eRegKeys.directDialingIdentifier;
                var value = string.Empty;

                try
                {
                    value = ServerSettingsController.Instance.ReadSetting(regKey.ToString());

                    valueLoaded = value != string.Empty;
                    if (!valueLoaded)
                    {
                        regKey = eRegKeys.directDialingIdentifier;
                        value = ReadRegistryKey(regKey.ToString());
                    }

                    return value;
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Uses the same lookup and failure result as DirectDialingIdentifier, keyed by the prefix
        /// setting.
        /// </summary>
        public string DirectDialingIdentifierPrefix
        {
            get
            {
                var regKey = eRegKeys.directDialingIdentifierPrefix;
                var value = string.Empty;
                try
                {
                    value = ServerSettingsController.Instance.ReadSetting(regKey.ToString());

                    valueLoaded = value != string.Empty;
                    if (!valueLoaded)
                    {
                        regKey = eRegKeys.directDialingIdentifierPrefix;
                        value = ReadRegistryKey(regKey.ToString());
                    }

                    return value;
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Caches its result after the first read. Unlike most getters here, a null server value
        /// also triggers the registry fallback, and TryParse turns unparsable text into false
        /// without throwing.
        /// </summary>
        public bool UseSimpleBalloon
        {
                get
                {
                    if (cachedUseSimpleBalloon != null) return (bool) cachedUseSimpleBalloon;
                    var regKey = eRegKeys.useSimpleBalloon;
                    var strUseSimpleBalloon = string.Empty;
                    var boolUseSimpleBalloon = false;
                    try
                    {
                        strUseSimpleBalloon = ServerSettingsController.Instance.ReadSetting(regKey.ToString());
                        if (string.IsNullOrEmpty(strUseSimpleBalloon))
                            strUseSimpleBalloon = ReadRegistryKey(regKey.ToString());

                        boolUseSimpleBalloon = false;
                        Boolean.TryParse(strUseSimpleBalloon, out boolUseSimpleBalloon);
                        // The result is cached even when it is only the default, so later changes
                        // to either source are not seen.
                        cachedUseSimpleBalloon = boolUseSimpleBalloon;
                        return boolUseSimpleBalloon;
                    }
                    catch
                    {
                        cachedUseSimpleBalloon = false;
                        return (bool) cachedUseSimpleBalloon;
                    }
                }
        }

        /// <summary>
        /// Reads only the registry and caches nothing; a null or unparsable value leaves the false
        /// default.
        /// </summary>
        public bool ReturnEntitiesWithoutNumbers
        {
            get
            {
                var boolReturnEntities = false;
                var regKey = eRegKeys.returnEntitiesWithoutNumbers;
                string strReturnEntities = null;
                try
                {
                    strReturnEntities = ReadRegistryKey(regKey.ToString());
                    if (strReturnEntities != null)
                        Boolean.TryParse(strReturnEntities, out boolReturnEntities);

                    return boolReturnEntities;
                }
                catch
                {
                    return false;
                }
            }
            set
            {
                var regKey = eRegKeys.returnEntitiesWithoutNumbers;
                WriteCurrentUserKey(regKey.ToString(), value.ToString());
            }
        }

        /// <summary>
        /// Reads the server setting, but any non-null registry value replaces it, so the registry
        /// takes precedence. The server text is returned only when the registry read gives null.
        /// </summary>
        public string PopupBlockExceptionList
        {
            get
            {
                var regKey = eRegKeys.popupBlockExceptionList;
                var value = string.Empty;

                try
                {
                    value = ServerSettingsController.Instance.ReadSetting(regKey.ToString());

                    valueLoaded = value != string.Empty;
                    regKey = eRegKeys.popupBlockExceptionList;
                    var registryValue = ReadRegistryKey(regKey.ToString());
                    if (registryValue != null) value = registryValue;

                    return value;
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Applies the same registry-over-server precedence as PopupBlockExceptionList, then
        /// bool.Parse; a null or unparsable result throws into the catch and gives false.
        /// </summary>
        public bool LimitAllPpopupsToThreshhold
        {
            get
            {
                var regKey = eRegKeys.limitAllPopupsToThreshold;
                var value = string.Empty;

                try
                {
                    value = ServerSettingsController.Instance.ReadSetting(regKey.ToString());
                    valueLoaded = value != string.Empty;
                    regKey = eRegKeys.limitAllPopupsToThreshold;
                    var registryValue = ReadRegistryKey(regKey.ToString());
                    if (registryValue != null) value = registryValue;
                    return bool.Parse(value);
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Reads the server and registry values and writes them, or the exception message, to the
        /// debug log through UIController.Instance.DebugMsg.
        /// </summary>
        public bool UseWindowsCallingParameters
        {
            get
            {
                try
                {
                    UIController.Instance.DebugMsg("Try to read (1) LimitAllPpopupsToThreshhold from Registry!");
                    var regKey = eRegKeys.useWindowsCallingParameters;
                    var value = ServerSettingsController.Instance.ReadSetting(regKey.ToString());
                    UIController.Instance.DebugMsg("(1) LimitAllPpopupsToThreshhold value (value): " + value + ".");
                    regKey = eRegKeys.useWindowsCallingParameters;
                    value = ReadRegistryKey(regKey.ToString());
                    UIController.Instance.DebugMsg("(2) LimitAllPpopupsToThreshhold value (value): " + value + ".");
                    return true;
                }
                catch (Exception ex)
                {
                    UIController.Instance.DebugMsg("Could not read (1) LimitAllPpopupsToThreshhold from Registry!");
                    UIController.Instance.DebugMsg(ex.Message);
                    return true;
                }
            }
        }


        /// <summary>
        /// Derives a dialing country code from the machine's install language: the InstallLanguage
        /// value under Nls\Language names a subkey of Nls\Locale, and that subkey's iCountry value
        /// supplies the digits.
        /// </summary>
        public string CountryCode
        {
            get
            {
                // Only a successful lookup is cached; when a key is missing or a read fails, the
                // cache stays null, null is returned and the next access tries again.
                if (countryCodeCache != null) return countryCodeCache;
                RegistryKey rk;

                rk = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\Nls\\Language");
                if (rk != null)
                    try
                    {
                        var countryId = string.Empty;
                        // A missing InstallLanguage value makes GetValue return null, and the
                        // ToString call then throws into the empty catch.
                        countryId = rk.GetValue("InstallLanguage").ToString();

                        // An absent iCountry value falls back to string.Empty and yields just "0".
                        rk = Registry.LocalMachine.OpenSubKey(
                            "SYSTEM\\CurrentControlSet\\Control\\Nls\\Locale\\" + countryId);
                        // Leading '0's of iCountry are removed and a single "0" is prepended, so
                        // iCountry "49" becomes "049".
                        if (rk != null)
                            countryCodeCache = "0" +
                                          rk.GetValue("iCountry", string.Empty).ToString().TrimStart('0');
                    }
                    catch
                    {
                    }

                return countryCodeCache;
            }
        }
    }
}
