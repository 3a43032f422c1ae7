/*
 * Exposes UIController's line, dialing, phone-call and search settings as lazily cached
 * properties. Most getters read the server settings through ServerSettingsController first. Some
 * of them then fall back to a registry key through RegistryController. Each getter parses the text
 * and stores the result in a nullable or null-able backing field, so later reads return the cached
 * value without touching either store again. Most getters catch read and parse failures and
 * replace them with a fixed default, which is cached as well. The telephony-provider flags have no
 * backing store and report false until other code assigns them, and a few members hand out
 * dictionaries, an application id and a CRM helper held in this partial class.
 */
using System;
using NorreVio.Controller;
using System.Collections.Generic;
using System.Windows;
using NorreVio.Model;
using Microsoft.Xrm.Sdk;
using ALVORIA.CrmDataProvider.MetaData;
using Microsoft.Xrm.Sdk.Metadata;
using System.Windows.Threading;
using NorreVio.Helper;


namespace NorreVio.Controller
    {
    public partial class UIController
        {
        /// <summary>
        /// Tells whether the lazy debugger is enabled. The server setting named by
        /// Debug.PdlEnableDebugToken decides. The registry key of the same name is read only when
        /// that setting is null or empty, and with both empty the answer is false. The try blocks
        /// surround only the parsing, so an exception thrown while reading either store reaches the
        /// caller and leaves the cache empty for the next read.
        /// </summary>
        public bool UseLazyDebugger
            {
            get
                {
                // Once a value is cached it answers every later read; nothing in this property
                // clears it.
                if ( cachedUseLazyDebugger.HasValue == true )
                    {
                    return cachedUseLazyDebugger.Value;
                    }

                // Server text wins. The registry is consulted only when ReadSetting returns null
                // or an empty string.
                var strType = ServerSettingsController.Instance.ReadSetting( Debug.PdlEnableDebugToken );
                if ( string.IsNullOrEmpty( strType ) == false )
                    {
                    try
                        {
                        cachedUseLazyDebugger = bool.Parse( strType );
                        }
                    catch
                        {
                        // Text that bool.Parse rejects, such as "yes", ends the lookup with false
                        // instead of falling through to the registry.
                        cachedUseLazyDebugger = false;
                        }
                    }
                else
                    {
                    strType = RegistryController.Instance.ReadRegistryKey( Debug.PdlEnableDebugToken );
                    if ( string.IsNullOrEmpty( strType ) == false )
                        {
                        try
                            {
                            cachedUseLazyDebugger = bool.Parse( strType );
                            }
                        catch
                            {
                            cachedUseLazyDebugger = false;
                            }
                        }
                    else
                        {
                        // Neither store holds a value, so the debugger stays off.
                        cachedUseLazyDebugger = false;
                        }
                    }
                return cachedUseLazyDebugger.Value;
                }
            }

        /// <summary>
        /// Returns the server setting SuppressNumber as its original text, not as the parsed
        /// number. The text is accepted only if short.TryParse succeeds. "0" or "-1" is kept, while
        /// "40000" lies outside the short range of -32768 to 32767 and, like null or non-numeric
        /// text, becomes an empty string. The empty string is cached too, so a rejected or missing
        /// setting is not looked up again.
        /// </summary>
        public string SuppressNumber
            {
            get
                {
                if ( suppressNumber != null )
                    {
                    return suppressNumber;
                    }
                try
                    {
                    ServerSettingsController.eServerConfigStrings setting = ServerSettingsController.eServerConfigStrings.SuppressNumber;
                    string value = ServerSettingsController.Instance.ReadSetting(setting.ToString());
                    short tempvalue;
                    if (short.TryParse (value, out tempvalue))
                        {
                        // The string itself is stored rather than tempvalue, so formatting
                        // survives: "007" parses as 7 but is returned as "007".
                        suppressNumber = value;
                        return suppressNumber;
                        }
                    else
                        {
                        suppressNumber = string.Empty;
                        return suppressNumber;
                        }
                    }
                catch
                    {
                    suppressNumber = string.Empty;
                    return suppressNumber;
                    }
                }
            set
                {
                // Null or empty input puts an empty string into the cache, which then answers
                // later reads; nothing is written to the server settings.
                if (string.IsNullOrEmpty (value) == true)
                    {
                    suppressNumber = string.Empty;
                    }
                }
            }
        /// <summary>
        /// In-memory flag with no backing store: it reads false until a caller assigns it, then
        /// returns whatever was assigned.
        /// </summary>
        public bool IsTAPI1Active
            {
            get
                {
                if ( isTapi1Active.HasValue == true )
                    {
                    return isTapi1Active.Value;
                    }
                return false;
                }
            set
                {
                isTapi1Active = value;
                }
            }

        /// <summary>
        /// The server setting UseUSD decides, and only a null result leads to the registry key
        /// UseUSD. The test is for null rather than empty, so an empty server value goes straight
        /// to bool.Parse. That value throws, and the catch caches false. A missing registry value
        /// makes bool.Parse throw on null, which also ends in false.
        /// </summary>
        public bool UseUSD
            {
            get
                {
                if ( cachedUseUsd.HasValue == true )
                    {
                    return cachedUseUsd.Value;
                    }
                try
                    {
                    ServerSettingsController.eServerConfigStrings setting = ServerSettingsController.eServerConfigStrings.UseUSD;
                    string value = ServerSettingsController.Instance.ReadSetting(setting.ToString());
                    if (value == null)
                        {
                        RegistryController.eRegKeys key = RegistryController.eRegKeys.UseUSD;
                        value = RegistryController.Instance.ReadRegistryKey(key.ToString());
                        cachedUseUsd = bool.Parse(value);
                        }
                    else
                        {
                        cachedUseUsd = bool.Parse(value);
                        }
                    return cachedUseUsd.Value;
                    }
                catch
                    {
                    cachedUseUsd = false;
                    return false;
                    }
                }
            }
        /// <summary>
        /// Text of the privatenumberlist registry key, read and cached on first use. Null, empty or
        /// whitespace-only content becomes an empty string, as does any exception during the read,
        /// and that empty string is cached so the key is not read again.
        /// </summary>
        public string PrivateNumberList
            {
            get
                {
                if ( privateNumberList != null )
                    {
                    return privateNumberList;
                    }
                try
                    {
                    // This local shadows the field of the same name, which is why the assignments
                    // below use this. to reach the cache.
                    string privateNumberList = RegistryController.Instance.ReadRegistryKey( RegistryController.eRegKeys.privatenumberlist.ToString() );
                    if ( string.IsNullOrEmpty( privateNumberList ) || string.IsNullOrWhiteSpace( privateNumberList ) )
                        {
                        this.privateNumberList = string.Empty;
                        return this.privateNumberList;
                        }
                    this.privateNumberList = privateNumberList;
                    return this.privateNumberList;

                    }
                catch
                    {
                    // The local declared inside the try block is out of scope here, so these lines
                    // set and return the field.
                    privateNumberList = string.Empty;
                    return privateNumberList;
                    }
                }
            set
                {
                // Writes to the registry happen only when the new value differs from the cached
                // one, so assigning the current value again causes no write. If the getter has
                // never run, the field is null and even an empty string counts as a change and is
                // written.
                if ( privateNumberList != value )
                    {
                    privateNumberList = value;
                    RegistryController.Instance.WriteRegistryCUKey( RegistryController.eRegKeys.privatenumberlist.ToString(), privateNumberList );
                    }
                }
            }
        /// <summary>
        /// Lower bound of the exceptional internal range, taken from the text before the hyphen.
        /// For "200-299" the split yields ["200","299"] and this returns 200. Empty entries are
        /// dropped, so "200--299" still gives two parts. "200" or "1-2-3" give one or three parts
        /// and fall back to int.MaxValue, as does any part that int.Parse rejects.
        /// </summary>
        public int ExceptStartNumber
            {
            get
                {
                if ( cachedExceptStartNumber.HasValue == true )
                    {
                    return cachedExceptStartNumber.Value;
                    }
                try
                    {
                    // The range text is read from
                    // ServerSettingsController.ExceptionalInternalRange once, and only its first
                    // part is kept by this getter.
                    string except = ServerSettingsController.Instance.ExceptionalInternalRange;
                    if ( string.IsNullOrEmpty( except ) == true || string.IsNullOrWhiteSpace( except ) == true )
                        {
                        // int.MaxValue here pairs with int.MaxValue - 3 in ExceptEndNumber. With
                        // no range configured the start lies above the end, so no number n
                        // satisfies start <= n <= end.
                        cachedExceptStartNumber = int.MaxValue;
                        }
                    else 
                        {
                        string[] splits = except.Split( new[] { "-" } , StringSplitOptions.RemoveEmptyEntries );
                        if ( splits != null && splits.Length == 2 )
                            {
                            cachedExceptStartNumber = int.Parse( splits[ 0 ] );
                            }
                        else
                            {
                            cachedExceptStartNumber = int.MaxValue;
                            }
                        }
                    }
                catch ( Exception ex )
                    {
                    cachedExceptStartNumber = int.MaxValue;
                    }
                return cachedExceptStartNumber.Value;
                }
            set
                {
                // Assigning overrides the cache directly; the setting is not re-read afterwards
                // and ExceptEndNumber is left unchanged.
                cachedExceptStartNumber = value;
                }
            }
        /// <summary>
        /// Upper bound, parsed from the text after the hyphen with the same rules as
        /// ExceptStartNumber; for "200-299" it returns 299. Every fallback is int.MaxValue - 3,
        /// which is 2147483644. The two getters split the text and cache their results
        /// independently.
        /// </summary>
        public int ExceptEndNumber
            {
            get
                {
                if ( cachedExceptEndNumber.HasValue == true )
                    {
                    return cachedExceptEndNumber.Value;
                    }
                try
                    {
                    string except = ServerSettingsController.Instance.ExceptionalInternalRange;
                    if ( string.IsNullOrEmpty( except ) == true || string.IsNullOrWhiteSpace( except ) == true )
                        {
                        cachedExceptEndNumber = int.MaxValue - 3;
                        }
                    else 
                        {
                        string[] splits = except.Split( new[] { "-" } , StringSplitOptions.RemoveEmptyEntries );
                        if ( splits != null && splits.Length == 2 )
                            {
                            cachedExceptEndNumber = int.Parse( splits[ 1 ] );
                            }
                        else
                            {
                            cachedExceptEndNumber = int.MaxValue - 3;
                            }
                        }
                    }
                catch ( Exception ex )
                    {
                    cachedExceptEndNumber = int.MaxValue - 3;
                    }
                return cachedExceptEndNumber.Value;
                }
            set
                {
                // Overrides only the upper bound; ExceptStartNumber keeps its own cached value.
                cachedExceptEndNumber = value;
                }
            }
        /// <summary>
        /// Set by other code; false until assigned, with nothing read from the server or the
        /// registry.
        /// </summary>
        public bool IsTAPI2Active {
            get
                {
                if ( isTapi2Active.HasValue == true )
                    {
                    return isTapi2Active.Value;
                    }
                return false;
                }
            set
                {
                isTapi2Active = value;
                }
            }
        /// <summary>
        /// Plain in-memory switch, false by default and never loaded from a store.
        /// </summary>
        public bool IsSkypeActive
            {
            get
                {
                if ( isSkypeActive.HasValue == true )
                    {
                    return isSkypeActive.Value;
                    }
                return false;
                }
            set
                {
                isSkypeActive = value;
                }
            }

        /// <summary>
        /// Holds whatever was last assigned, or false if nothing has been.
        /// </summary>
        public bool IsOCSActive
            {
            get
                {
                if ( isOcsActive.HasValue == true )
                    {
                    return isOcsActive.Value;
                    }
                return false;
                }
            set
                {
                isOcsActive = value;
                }
            }

        /// <summary>
        /// Same unloaded nullable pattern as the other provider flags: false until assigned.
        /// </summary>
        public bool IsLync2010Active
            {
            get
                {
                if ( isLync2010Active.HasValue == true )
                    {
                    return isLync2010Active.Value;
                    }
                return false;
                }
            set
                {
                isLync2010Active = value;
                }
            }

        /// <summary>
        /// False until assigned; no setting or registry key backs this flag.
        /// </summary>
        public bool IsLync2013Active
            {
            get
                {
                if ( isLync2013Active.HasValue == true )
                    {
                    return isLync2013Active.Value;
                    }
                return false;
                }
            set
                {
                isLync2013Active = value;
                }
            }
        /// <summary>
        /// In-memory only, false until a caller sets it.
        /// </summary>
        public bool IsSimulationActive
            {
            get
                {
                if ( isSimulationActive.HasValue == true )
                    {
                    return isSimulationActive.Value;
                    }
                return false;
                }
            set
                {
                isSimulationActive = value;
                }
            }

        /// <summary>
        /// Reports false until assigned; assigning false and never assigning read the same.
        /// </summary>
        public bool IsSDKAPIActive
            {
            get
                {
                if ( isSdkApiActive.HasValue == true )
                    {
                    return isSdkApiActive.Value;
                    }
                return false;
                }
            set
                {
                isSdkApiActive = value;
                }
            }

        /// <summary>
        /// The server setting is read first, and only a null or empty value leads to the registry
        /// key GenerateAutoCases. With neither set the result is false. A server value that
        /// bool.Parse rejects throws into the catch and yields false without the registry being
        /// tried.
        /// </summary>
        public bool GenerateAutoCases
            {
            get
                {
                if ( generateAutoCases.HasValue == true )
                    {
                    return generateAutoCases.Value;
                    }
                try
                    {
                    ServerSettingsController.eServerConfigStrings setting = ServerSettingsController.eServerConfigStrings.GenerateAutoCases;
                    string value = ServerSettingsController.Instance.ReadSetting(setting.ToString());
                    if (string.IsNullOrEmpty (value) == false)
                        {
                        generateAutoCases = bool.Parse(value);
                        return generateAutoCases.Value; 
                        }
                        // Reached only when the server text is null or empty; the registry text is
                        // parsed the same way.
                        value = RegistryController.Instance.ReadRegistryKey(RegistryController.eRegKeys.GenerateAutoCases.ToString());
                        if ( string.IsNullOrEmpty( value ) == false )
                            {
                            generateAutoCases = bool.Parse( value );
                            return generateAutoCases.Value;
                            }
                        generateAutoCases = false;
                        return generateAutoCases.Value;
                    }
                catch
                    {
                    generateAutoCases = false;
                    return false;
                    }
                }
            }

        /// <summary>
        /// Uses the same server-then-registry order as GenerateAutoCases, but the registry lookup
        /// reuses the server enum's name, pdlcallautomatically, as its key. There is no empty check
        /// before the registry parse, so a missing registry value makes bool.Parse throw and the
        /// catch caches false.
        /// </summary>
        public bool PDLcallautomatically
            {
            get
                {
                if ( pdlCallAutomatically.HasValue == true )
                    {
                    return pdlCallAutomatically.Value;
                    }
                try
                    {
                    ServerSettingsController.eServerConfigStrings setting =
                                                       ServerSettingsController.eServerConfigStrings.
                                                           pdlcallautomatically;
                    string value = ServerSettingsController.Instance.ReadSetting( setting.ToString() );
                    if ( string.IsNullOrEmpty( value ) == false )
                        {
                        pdlCallAutomatically = bool.Parse( value );
                        return pdlCallAutomatically.Value;
                        }
                    value = RegistryController.Instance.ReadRegistryKey( setting.ToString() );
                    pdlCallAutomatically = bool.Parse( value );
                    return pdlCallAutomatically.Value;
                    }
                catch
                    {
                    pdlCallAutomatically = false;
                    return false;
                    }
                }
            }
        /// <summary>
        /// Read from the server setting isiuiprocustomization only, with no registry fallback. A
        /// missing or unparsable value throws inside bool.Parse and is cached as false.
        /// </summary>
        public bool IsObnoNixCustomization
            {
            get
                {
                if ( isObnoNixCustomization.HasValue == true )
                    {
                    return isObnoNixCustomization.Value;
                    }
                try
                    {
                    ServerSettingsController.eServerConfigStrings setting =
                        ServerSettingsController.eServerConfigStrings.isiuiprocustomization;
                    string value = ServerSettingsController.Instance.ReadSetting( setting.ToString() );
                    isObnoNixCustomization = bool.Parse( value );
                    return isObnoNixCustomization.Value;
                    }
                catch
                    {
                    isObnoNixCustomization = false;
                    return false;
                    }
                }
            }
        /// <summary>
        /// Defaults to true, unlike most flags here. A non-empty server value is parsed; otherwise
        /// the registry key SetPhoneCallDateTime is read into the same variable. The second test
        /// then parses whichever text was found, so a server value is parsed twice with the same
        /// result. Nothing in either store, or any failure, caches true.
        /// </summary>
        public bool SetPhoneCallDateTime
            {
            get
                {
                if ( setPhoneCallDateTime.HasValue == true )
                    {
                    return setPhoneCallDateTime.Value;
                    }


                try
                    {
                    ServerSettingsController.eServerConfigStrings setting =
                                                       ServerSettingsController.eServerConfigStrings.SetPhoneCallDateTime;
                    string value = ServerSettingsController.Instance.ReadSetting( setting.ToString() );
                    if ( string.IsNullOrEmpty( value ) == false )
                        {
                        setPhoneCallDateTime = bool.Parse( value );
                        }
                    else
                        {
                        RegistryController.eRegKeys key = RegistryController.eRegKeys.SetPhoneCallDateTime;
                        value = RegistryController.Instance.ReadRegistryKey( key.ToString() );
                        }
                    if ( string.IsNullOrEmpty( value ) == false )
                        {
                        setPhoneCallDateTime = bool.Parse( value );
                        }
                    else
                        {
                        // Reached when both the server and the registry text are empty.
                        setPhoneCallDateTime = true;
                        }
                    return setPhoneCallDateTime.Value;
                    }
                catch
                    {
                    setPhoneCallDateTime = true;
                    return true;
                    }
                }
            }
        /// <summary>
        /// Server setting soldeliagroup only. Anything bool.Parse rejects, including a missing
        /// value, leaves false cached.
        /// </summary>
        public bool IsSoldeliaGroup
            {
            get
                {
                if ( isSoldeLiaGroup.HasValue == true )
                    {
                    return isSoldeLiaGroup.Value;
                    }
                try
                    {
                    ServerSettingsController.eServerConfigStrings setting = ServerSettingsController.eServerConfigStrings.soldeliagroup;
                    string value = ServerSettingsController.Instance.ReadSetting(setting.ToString());
                    isSoldeLiaGroup = bool.Parse(value);
                    return isSoldeLiaGroup.Value;
                    }
                catch
        {
                    isSoldeLiaGroup = false;
                    return false;
                    }
                }
            }

        /// <summary>
        /// Server setting MaskPhoneNumbers only, false when it is absent or unparsable.
        /// ClientFirstPhonePositionDictionary is served only while this is true, and reading that
        /// dictionary triggers this lookup on first use.
        /// </summary>
        public bool MaskPhoneNumbers
            {

            get
                {
                if ( maskPhoneNumbers.HasValue == true )
                    {
                    return maskPhoneNumbers.Value;
                    }
                try
                    {
                    ServerSettingsController.eServerConfigStrings setting = ServerSettingsController.eServerConfigStrings.MaskPhoneNumbers;
                    string value = ServerSettingsController.Instance.ReadSetting(setting.ToString());
                    maskPhoneNumbers = bool.Parse(value);
                    return maskPhoneNumbers.Value;
                        }
                catch
                    {
                    maskPhoneNumbers = false;
                    return maskPhoneNumbers.Value;
                    }
                }
            }
        /// <summary>
        /// Returns the setting contacttop1 as raw text, not parsed to a number. Null or empty
        /// becomes "5", and because that non-null result is cached the server is read once. There
        /// is no try block, so an exception from ReadSetting reaches the caller and leaves the
        /// field null, and the next read tries again.
        /// </summary>
        public string ContactTop1
            {
            get
                {
                if ( contactTop1 == null )
                    {
                    ServerSettingsController.eServerConfigStrings setting = ServerSettingsController.eServerConfigStrings.contacttop1;
                    contactTop1 = ServerSettingsController.Instance.ReadSetting( setting.ToString() );
                    if ( string.IsNullOrEmpty( contactTop1 ) )
                        {
                        contactTop1 = "5";
                        }
                    }
                return contactTop1;
                }
            }
        /// <summary>
        /// Same pattern as ContactTop1 for the accounttop1 setting, also defaulting to "5" and also
        /// unguarded by a try block.
        /// </summary>
        public string AccountTop1
            {
            get
                {
                if ( accountTop1 == null )
                    {
                    ServerSettingsController.eServerConfigStrings setting = ServerSettingsController.eServerConfigStrings.accounttop1;
                    accountTop1 = ServerSettingsController.Instance.ReadSetting( setting.ToString() );
                    if ( string.IsNullOrEmpty( accountTop1 ) )
                        {
                        accountTop1 = "5";
                        }
                    }
                return accountTop1;
                }
            }
        /// <summary>
        /// Same pattern again for leadtop1: raw text, "5" when the setting is null or empty, cached
        /// after the first read.
        /// </summary>
        public string LeadTop1
            {
            get
                {
                if ( leadTop1 == null )
                    {
                    ServerSettingsController.eServerConfigStrings setting = ServerSettingsController.eServerConfigStrings.leadtop1;
                    leadTop1 = ServerSettingsController.Instance.ReadSetting( setting.ToString() );
                    if ( string.IsNullOrEmpty( leadTop1 ) )
                        {
                        leadTop1 = "5";
                        }
                    }
                return leadTop1;
                }
            }
        /// <summary>
        /// Plain bool property over the setFocus field; no store is read and no caching logic
        /// applies.
        /// </summary>
        public bool SetFocus
            {
            get
                {
                return setFocus;
                }
            set
                {
                setFocus = value;
                }
            }
        /// <summary>
        /// Reads the server first, then the registry key SearchThroughCallIndexTable. The default
        /// is true when both are empty or on any failure. The single return after the try/catch
        /// serves every path because each branch sets the field.
        /// </summary>
        public bool SearchThroughCallIndexTable
            {
            get
                {
                if ( searchThroughCallIndexTable.HasValue == true )
                    {
                    return searchThroughCallIndexTable.Value;
                    }
                try
                    {
                    ServerSettingsController.eServerConfigStrings setting = ServerSettingsController.eServerConfigStrings.SearchThroughCallIndexTable;
                    string value = ServerSettingsController.Instance.ReadSetting(setting.ToString());
                    if (string.IsNullOrEmpty (value) == false)
                        {
                        searchThroughCallIndexTable = bool.Parse(value);
                        }
                    else 
                        {
                        value = RegistryController.Instance.ReadRegistryKey(RegistryController.eRegKeys.SearchThroughCallIndexTable.ToString());
                        if (string.IsNullOrEmpty (value) == false)
                            {
                            searchThroughCallIndexTable = bool.Parse(value);
                            }
                        else 
                            {
                            searchThroughCallIndexTable = true;
                            }
                        }
                    }
                catch
                    {
                    searchThroughCallIndexTable = true;
                    }
                return searchThroughCallIndexTable.Value;
                }
            }

        /// <summary>
        /// Same lookup order and true default as SearchThroughCallIndexTable, using the
        /// RemoveLocalAreaCodeByDialOut server setting and registry key.
        /// </summary>
        public bool RemoveLocalAreaCodeByDialOut
            {
            get
                {
                if ( removeLocalAreaCodeByDialOut.HasValue == true )
                    {
                    return removeLocalAreaCodeByDialOut.Value;
                    }
                try
                    {
                    ServerSettingsController.eServerConfigStrings setting = ServerSettingsController.eServerConfigStrings.RemoveLocalAreaCodeByDialOut;
                    string value = ServerSettingsController.Instance.ReadSetting(setting.ToString());
                    if (string.IsNullOrEmpty (value) == false)
                        {
                        removeLocalAreaCodeByDialOut = bool.Parse(value);
                        }
                    else 
                        {
                        value = RegistryController.Instance.ReadRegistryKey(RegistryController.eRegKeys.RemoveLocalAreaCodeByDialOut.ToString());
                        if (string.IsNullOrEmpty (value) == false)
                            {
                            removeLocalAreaCodeByDialOut = bool.Parse(value);
                            }
                        else 
                            {
                            removeLocalAreaCodeByDialOut = true;
                            }
                        }
                    }
                catch
                    {
                    removeLocalAreaCodeByDialOut = true;
                    }
                return removeLocalAreaCodeByDialOut.Value;
                }
            }

        /// <summary>
        /// Same lookup order and true default again, for the RemoveLocalCountryCodeByDialOut
        /// setting and key.
        /// </summary>
        public bool RemoveLocalCountryCodeByDialOut
            {
            get
                {
                if ( removeLocalCountryCodeByDialOut.HasValue == true )
                    {
                    return removeLocalCountryCodeByDialOut.Value;
                    }
                try
                    {
                    ServerSettingsController.eServerConfigStrings setting = ServerSettingsController.eServerConfigStrings.RemoveLocalCountryCodeByDialOut;
                    string value = ServerSettingsController.Instance.ReadSetting(setting.ToString());
                    if (string.IsNullOrEmpty (value) == false)
                        {
                        removeLocalCountryCodeByDialOut = bool.Parse(value);
                        }
                    else 
                        {
                        value = RegistryController.Instance.ReadRegistryKey(RegistryController.eRegKeys.RemoveLocalCountryCodeByDialOut.ToString());
                        if (string.IsNullOrEmpty (value) == false)
                            {
                            removeLocalCountryCodeByDialOut = bool.Parse(value);
                            }
                        else 
                            {
                            removeLocalCountryCodeByDialOut = true;
                            }
                        }
                    }
                catch
                    {
                    removeLocalCountryCodeByDialOut = true;
                    }
                return removeLocalCountryCodeByDialOut.Value;
                }
            }


        /// <summary>
        /// True when the call history entity has an attribute named from. The entity name is the
        /// CallHostoryEntityName value of the call history module in the server settings. When that
        /// value is empty, ServerSettingsController.CallHistoryDefaultEntityName is used instead.
        /// </summary>
        public bool HistoryHasLookups
            {
            get
                {
                if ( historyHasLookups.HasValue == true )
                {
                    return historyHasLookups.Value;
                    }

                string entityname = ServerSettingsController.Instance.ServerSettings.GetValue(ServerSettingsController.ModuleCallHistory, ServerSettingsController.CallHostoryEntityName);
                if (string.IsNullOrEmpty(entityname))
                    {
                    entityname = ServerSettingsController.CallHistoryDefaultEntityName;
                    }

                // The metadata collection is indexed by the lower-cased entity name. No try block
                // guards this lookup or the attribute request, so an exception here reaches the
                // caller and the cache stays empty for a retry.
                var pdlcallhistory = MyMetaDataCollection[entityname.ToLower()];
                // AttributeOnDemand is handed the collection and EntityFilters.All; only whether
                // its result is null matters here.
                var from = pdlcallhistory.AttributeOnDemand(MyMetaDataCollection,"from",EntityFilters.All);
                if (from != null)
                    {
                    historyHasLookups = true;
                    }
                else
                    {
                    historyHasLookups = false;
                    }
                return historyHasLookups.Value;
                }
            }

        /// <summary>
        /// Reads only the server setting donotclosepdlphonecallcompleted. A missing value makes
        /// bool.Parse throw on null, so an absent setting caches true, the same as unparsable text.
        /// </summary>
        public bool DoNotClosePDLPhoneCallasCompleted
            {
            get
                {
                // The test is inverted compared with the other getters: the store is read only
                // when nothing is cached, and both inner paths cache before returning.
                if ( doNotClosePdlPhoneCallAsCompleted.HasValue == false )
                    {
                    try
                        {
                        ServerSettingsController.eServerConfigStrings setting = ServerSettingsController.eServerConfigStrings.donotclosepdlphonecallcompleted;
                        string value = ServerSettingsController.Instance.ReadSetting(setting.ToString());
                        doNotClosePdlPhoneCallAsCompleted = bool.Parse(value);
                        return doNotClosePdlPhoneCallAsCompleted.Value;
                        }
                catch
                    {
                        doNotClosePdlPhoneCallAsCompleted = true;
                        return doNotClosePdlPhoneCallAsCompleted.Value;
                        }
                    }
                return doNotClosePdlPhoneCallAsCompleted.Value;				
                }
            }

		/// <summary>
		/// Created on first read with one entry, which maps Guid.Empty to
		/// UtilityMethods.LocalAppName. Assigning replaces the whole dictionary without adding that
		/// entry. Assigning null makes the next read rebuild the default.
		/// </summary>
		public Dictionary<System.Guid, String> AppModuleDictionary
			{
			get
				{
				if ( appModuleDictionary == null )
					{
					appModuleDictionary = new Dictionary<System.Guid, string>();
				    appModuleDictionary.Add(System.Guid.Empty, UtilityMethods.LocalAppName);
					}
				return appModuleDictionary;
				}
			set
				{
				appModuleDictionary = value;
				}
			}

		/// <summary>
		/// Taken from RegistryController.AppId on first read and cached. A null from the registry
		/// is not cached, so the registry is asked again on each read until it yields a value or
		/// the setter assigns one.
		/// </summary>
		public string AppID
			{
			get
				{
				if ( appId == null)
					{
					appId = RegistryController.Instance.AppId;

					}
				return appId;
				}
			set
				{
				appId = value;
				}
			}
		/// <summary>
		/// Returns the backing field as it stands, with no lazy creation; it holds whatever other
		/// code in the class put there.
		/// </summary>
		public Dictionary<string, string> ClientFirstPhoneNumberCallingDictionary
			{
			get
				{
                return clientFirstPhoneNumberCallingDictionary;
				}
			}

        /// <summary>
        /// Served only while MaskPhoneNumbers is true; otherwise the result is null. On the first
        /// read with masking on, ReadClientFirstMetadatas is called and the field is returned
        /// afterwards, so its content depends on what that call stored.
        /// </summary>
        public Dictionary<string, string> ClientFirstPhonePositionDictionary
            {
            get
                {
                if ( MaskPhoneNumbers == true )
                    {
                    if ( clientFirstPhonePositionDictionary == null )
                        {
                        ReadClientFirstMetadatas();
                        return clientFirstPhonePositionDictionary;
                        }
                    try
                        {
                        return clientFirstPhonePositionDictionary;
                        }
                    catch
                        {
                        return null;
                        }
                    }
                else
                    {
                    return null;
                    }
                }
            }

        /// <summary>
        /// Exposes the crmHelper field read-only, with no lazy creation or caching of its own.
        /// </summary>
        public CrmHelper CrmInfoHelper
            {
            get
                {
                return crmHelper;
                }
            }
        }
    }
