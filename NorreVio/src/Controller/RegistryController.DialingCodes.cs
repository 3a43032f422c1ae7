/*
 * Exposes dialing settings and related flags as properties of RegistryController, each loaded on
 * first read and held in its own cache field for later reads. One read path opens the LocalMachine
 * settings key S, takes its cskey value as the name of a subkey, and reads named values from that
 * subkey. The other path passes an eRegKeys name to ReadRegistryKey, and a few properties ask
 * ServerSettingsController first. Setters store the new value in the cache field before writing
 * it, either through WriteRegistryCUKey or into the same LocalMachine subkey. Read failures become
 * fixed defaults, or leave the cache null so the next read retries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using Microsoft.Win32;

namespace NorreVio.Controller
{
    public sealed partial class RegistryController
    {
        #region BT&IC
        /// <summary>
        /// Get PureCountryCode
        /// </summary>
        public string PureCountryCode
        {
            // On the first read, opens S, reads its cskey value to name a subkey, then reads
            // PureCountryCode from that subkey and strips leading zeros: "001" becomes "1" and "0"
            // becomes an empty string.
            get
            {
                if(cachedPureCountryCode == null)
                {
                    RegistryKey regkey = null;
                    regkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\QuadaZo\\Melnono\\NorreVio\\S");
                    // If S itself is missing, the cache stays null and null is returned, so every
                    // later read tries the registry again.
                    if (regkey != null)
                    {
                        try
                        {
                            string settingkey = string.Empty;
                            // A missing cskey value makes GetValue return null, and calling
                            // ToString on it throws; the catch below turns that into an empty
                            // cached code.
                            settingkey = regkey.GetValue("cskey").ToString();
                            regkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\QuadaZo\\Melnono\\NorreVio\\S\\" + settingkey);
                            if (regkey != null)
                            {
                                // Reading with an empty-string default means a missing
                                // PureCountryCode value caches an empty string rather than null,
                                // so it is not looked up again.
                                cachedPureCountryCode = regkey.GetValue("PureCountryCode", string.Empty).ToString().TrimStart(new Char[] {'0'});
                            }
                        }
                        catch
                        {
                            cachedPureCountryCode = string.Empty;
                        }
                    }
                }
                return cachedPureCountryCode;
            }
        }
        /// <summary>
        ///  Get ExitCode from Registry.
        /// </summary>
        public string ExitCode
        {
            // The cache test uses IsNullOrEmpty, so an empty cached value counts as not loaded and
            // the registry is read again.
            get
            {
                if(!string.IsNullOrEmpty(cachedExitCode))
                    return cachedExitCode;
                try
                {
                    var key = eRegKeys.ExitCode;
                    var value = ReadRegistryKey(key.ToString());
                    // A missing or empty registry value, or any exception from ReadRegistryKey,
                    // yields the default "9".
                    if (string.IsNullOrEmpty(value))
                        cachedExitCode = "9";
                    else
                        cachedExitCode = value;
                }
                catch
                {
                    cachedExitCode = "9";
                }

                return cachedExitCode;
            }
            // The cache is updated before the write, so the getter returns the new value even if
            // WriteRegistryCUKey throws. Setting an empty string makes the next get re-read the
            // registry, and if the stored value there is also empty the getter yields "9".
            set
            {
                cachedExitCode = value;
                var key = eRegKeys.ExitCode;
                WriteRegistryCUKey(key.ToString(), cachedExitCode);
            }
        }

        /// <summary>
        ///  Gets Trunk Code from Registry.
        /// </summary>
        public string TrunkCode
        {
            // Follows the ExitCode pattern with "1" as the default: an empty cached value is
            // re-read, and an empty or failing read yields "1".
            get
            {
                if (!string.IsNullOrEmpty(cachedTrunkCode))
                    return cachedTrunkCode;
                try
                {
                    var key = eRegKeys.TrunkCode;
                    var value  = ReadRegistryKey(key.ToString());
                    if (string.IsNullOrEmpty(value))
                        cachedTrunkCode = "1";
                    else
                        cachedTrunkCode = value;
                }
                catch
                {
                    cachedTrunkCode = "1";
                }

                return cachedTrunkCode;
            }
            // Updates the cache first, then writes the value to the current-user store through
            // WriteRegistryCUKey.
            set
            {
                cachedTrunkCode = value;
                var key = eRegKeys.TrunkCode;
                WriteRegistryCUKey(key.ToString(), cachedTrunkCode);
            }
        }
        /// <summary>
        /// Gets the value indicating whether the Preprocessing is to be enabled.
        /// </summary>
        public bool BaicPreprocessing
        {
            // Once loaded, the nullable cache field holds the answer for the life of the instance;
            // only the setter changes it.
            get
            {
                if (cachedBaicPreprocessing != null)
                    return cachedBaicPreprocessing.Value;

                try
                {
                    var key = eRegKeys.Preprocessing;
                    var _preprocessingval = ReadRegistryKey(key.ToString());
                    if (string.IsNullOrEmpty(_preprocessingval))
                        cachedBaicPreprocessing = false;
                    bool preprocessingval;
                    // bool.TryParse accepts "true" or "false" in any letter case, so "TRUE" gives
                    // true, while "1", "yes", an empty value or a missing value all give false.
                    cachedBaicPreprocessing = bool.TryParse(_preprocessingval, out preprocessingval) ? preprocessingval : false;
                }
                catch
                {
                    cachedBaicPreprocessing = false;
                }
                return cachedBaicPreprocessing.Value;
            }
            set
            {
                cachedBaicPreprocessing = value;
                // Convert.ToBoolean on a bool returns it unchanged, so the stored text is "True"
                // or "False".
                Boolean boolValue = Convert.ToBoolean(value);
                var key = eRegKeys.Preprocessing;
                WriteRegistryCUKey(key.ToString(), boolValue.ToString());
            }
        }
        
        /// <summary>
        /// Read-only counterpart of BaicPreprocessing that reads the WYSIWYG_Preprocessing name
        /// with the same parsing: only "true" or "false" text in any case is honoured, and anything
        /// else, or a read failure, gives false.
        /// </summary>
        public bool WYSIWYG_Preprocessing
        {
            get
            {
                if (cachedWysiwygPreprocessing != null)
                    return cachedWysiwygPreprocessing.Value;

                try
                {
                    var key = eRegKeys.WYSIWYG_Preprocessing;
                    var _preprocessingval = ReadRegistryKey(key.ToString());
                    if (string.IsNullOrEmpty(_preprocessingval))
                        cachedWysiwygPreprocessing = false;
                    bool preprocessingval;
                    cachedWysiwygPreprocessing = bool.TryParse(_preprocessingval, out preprocessingval) ? preprocessingval : false;
                }
                catch
                {
                    cachedWysiwygPreprocessing = false;
                }
                return cachedWysiwygPreprocessing.Value;
            }
           
        }
        /// <summary>
        /// Gets the value indicating whether the Automatic Fill Regarding Field is to be enabled.
        /// </summary>
        public bool AutoFillRegarding
        {
            // Reads the literal value name AutoFillRegarding rather than an eRegKeys member.
            // Because the TryParse fallback is true, a missing, empty or unparsable value ends as
            // true, and so does an exception; only stored "false" text in any case gives false.
            get
            {
                if (cachedAutoFillRegarding != null)
                    return cachedAutoFillRegarding.Value;

                try
                {
                    string autoFillRegarding = ReadRegistryKey("AutoFillRegarding");
                    if (string.IsNullOrEmpty(autoFillRegarding))
                        cachedAutoFillRegarding = false;
                    bool autoFillRegardingPrefs;
                    cachedAutoFillRegarding = bool.TryParse(autoFillRegarding, out autoFillRegardingPrefs) ? autoFillRegardingPrefs : true;

                }
                catch
                {
                    cachedAutoFillRegarding = true;
                }
                return cachedAutoFillRegarding.Value;
            }
        }

        /// <summary>
        /// Get MulitpleAreaCodes from Registry.
        /// </summary>
        public string MultipleAreaCodes
        {
            // The server setting takes priority; the registry value is read only when ReadSetting
            // returns null or an empty string.
            get
            {
                if (cachedMultipleAreaCodes != null)
                    return cachedMultipleAreaCodes;
                try
                {
                    string value = null;
                    var key = eRegKeys.multipleAreaCodes;
                    ServerSettingsController serversetting = ServerSettingsController.Instance;
                    // ServerSettingsController.Instance is fetched inside the try, so a failure
                    // from it or from ReadSetting caches an empty string instead of reaching the
                    // caller.
                    String read_Serversetting_val = serversetting.ReadSetting(key.ToString());
                    if (string.IsNullOrEmpty(read_Serversetting_val))
                    {
                        key = eRegKeys.multipleAreaCodes;
                        value = ReadRegistryKey(key.ToString());
                    }
                    else
                    {
                        value = read_Serversetting_val;
                    }
                    if (!string.IsNullOrEmpty(value))
                        cachedMultipleAreaCodes = value;
                    else
                        cachedMultipleAreaCodes = string.Empty;

                }
                catch
                {
                    cachedMultipleAreaCodes = string.Empty;
                }
                // Filtering runs only when the value is loaded, not on cached reads. For example "
                // 212, 646,," loses its spaces through the regex to give "212,646,,", and the loop
                // trims trailing commas to "212,646"; a lone "," becomes an empty string.
                cachedMultipleAreaCodes = Regex.Replace(cachedMultipleAreaCodes, @"[^\d\,]", string.Empty);
                while (cachedMultipleAreaCodes.EndsWith(","))
                {
                    cachedMultipleAreaCodes = cachedMultipleAreaCodes.Substring(0, cachedMultipleAreaCodes.Length - 1);
                }
                return cachedMultipleAreaCodes;
            }
            // The value is cached and written as given, without the digit-and-comma filter, so a
            // get after a set returns the unfiltered text.
            set
            {
                cachedMultipleAreaCodes = value;
                var key = eRegKeys.multipleAreaCodes;
                WriteRegistryCUKey(key.ToString(), cachedMultipleAreaCodes);
            }
        }


        /// <summary>
        /// Gets the Area Code.
        /// </summary>
        public string AreaCode
        {
            // Reads AreaCode through the cskey subkey like PureCountryCode but keeps leading
            // zeros. A missing S key or a failed read leaves the cache null, so null is returned
            // and the next get tries again.
            get
            {
                
                if (cachedAreaCode == null)
                {

                    RegistryKey regkey = null;
                    regkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\QuadaZo\\Melnono\\NorreVio\\S");
                    if (regkey != null)
                    {
                        try
                        {
                            string settingkey = string.Empty;
                            settingkey = regkey.GetValue("cskey").ToString();
                            regkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\QuadaZo\\Melnono\\NorreVio\\S\\" + settingkey);
                            if (regkey != null)
                            {
                                cachedAreaCode = regkey.GetValue("AreaCode", string.Empty).ToString();
                            }
                        }
                        catch
                        {
                        }
                    }
                }
               return cachedAreaCode;
            }
            // Updates the cache, then opens the cskey subkey for writing and stores the value
            // under LocalMachine. Any exception inside the try is swallowed, and a missing S key
            // skips the write, so the cache can hold a value the registry does not.
            set
            {
                cachedAreaCode = value;
                RegistryKey regkey = null;
                regkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\QuadaZo\\Melnono\\NorreVio\\S");
                if (regkey != null)
                {
                    try
                    {
                        string settingkey = string.Empty;
                        settingkey = regkey.GetValue("cskey").ToString();

                        regkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\QuadaZo\\Melnono\\NorreVio\\S\\" + settingkey, true);
                        if (regkey != null)
                        {
                            regkey.SetValue("AreaCode", cachedAreaCode);
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }
        /// <summary>
        /// Gets the International Carrier Code.
        /// </summary>
        public string InternationalCarrierCode
        {
            get
            {
                // As with the other cskey reads, a missing S key or a failed read leaves the cache
                // null and the next get retries.
                if (cachedInternationalCarrierCode == null)
                {
                    RegistryKey regkey = null;
                    regkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\QuadaZo\\Melnono\\NorreVio\\S");
                    if (regkey != null)
                    {
                        try
                        {
                            string settingkey = string.Empty;
                            settingkey = regkey.GetValue("cskey").ToString();
                            regkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\QuadaZo\\Melnono\\NorreVio\\S\\" + settingkey);
                            if (regkey != null)
                            {
                                // Only leading zeros are trimmed, so a stored "0011" becomes "11"
                                // and "101" stays "101". The result is cached for the life of the
                                // instance.
                                cachedInternationalCarrierCode = regkey.GetValue("InternationalCarrierCode", string.Empty).ToString().TrimStart(new Char[] {'0'});
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                return cachedInternationalCarrierCode;
            }
        }

        /// <summary>
        /// Gets the Nxx area code to call.
        /// </summary>
        public string NXXAreaCodeToCall
        {
            // Reads NXXAreaCodeToCall from the NXXprecedingnumdial key nested under the cskey
            // subkey. The cskey subkey is opened first only to confirm it exists; the nested path
            // is then opened again from LocalMachine.
            get
            {
               // Because the cache test is IsNullOrEmpty, a missing or empty stored value is
               // looked up again on every get.
               if (string.IsNullOrEmpty(cachedNxxAreaCodeToCall))
                {
                    RegistryKey regkey = null;
                    RegistryKey r_Key = null;
                    regkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\QuadaZo\\Melnono\\NorreVio\\S");
                    if (regkey != null)
                    {
                        try
                        {
                            string settingkey = string.Empty;
                            settingkey = regkey.GetValue("cskey").ToString();
                            regkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\QuadaZo\\Melnono\\NorreVio\\S\\" + settingkey);
                            if (regkey != null)
                            {
                                r_Key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\QuadaZo\\Melnono\\NorreVio\\S\\" + settingkey + "\\NXXprecedingnumdial");
                                if (r_Key != null)
                                {
                                    cachedNxxAreaCodeToCall = r_Key.GetValue("NXXAreaCodeToCall", string.Empty).ToString();
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                return cachedNxxAreaCodeToCall;
            }
         }


        /// <summary>
        /// Gets the Nxx number to dial
        /// </summary>
        public string NXXNumberToDial
        {
            // Reads NXXNumberToDial from the same nested key and normalizes it through int.Parse,
            // so "0042" becomes "42".
            get
            {
                if (string.IsNullOrEmpty(cachedNxxNumberToDial))
                {
                    RegistryKey regkey = null;
                    RegistryKey r_Key = null;
                    regkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\QuadaZo\\Melnono\\NorreVio\\S");
                    if (regkey != null)
                    {
                        try
                        {
                            string settingkey = string.Empty;
                            settingkey = regkey.GetValue("cskey").ToString();
                            regkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\QuadaZo\\Melnono\\NorreVio\\S\\" + settingkey);
                            if (regkey != null)
                            {
                                r_Key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\QuadaZo\\Melnono\\NorreVio\\S\\" + settingkey + "\\NXXprecedingnumdial");
                                if (r_Key != null)
                                {
                                    cachedNxxNumberToDial = r_Key.GetValue("NXXNumberToDial", string.Empty).ToString();
                                    // int.Parse throws on empty or non-numeric text or on a number
                                    // outside the int range, and the catch swallows it. With an
                                    // empty stored value the cache stays empty, so the next get
                                    // reads the registry again.
                                    int _result = int.Parse(cachedNxxNumberToDial);
                                    cachedNxxNumberToDial = _result.ToString();
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                return cachedNxxNumberToDial;
            }
        }


        /// <summary>
        /// Gets the Nxx  prefixes.
        /// </summary>
        public string[] NXXPrefixes
        {
            // Returns the NXXNumberAddPrefixes value of the nested key, which must be a
            // multi-string value for the cast to string[] to succeed; any other value type throws
            // InvalidCastException, which the catch swallows, leaving the cache as it was.
            get
            {
                // A null or zero-length cached array counts as not loaded, so an absent value or
                // an empty multi-string value is looked up on every get.
                if (cachedNxxPrefixes == null || cachedNxxPrefixes.Length == 0)
                {
                    RegistryKey regkey = null;
                    RegistryKey r_Key = null;
                    regkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\QuadaZo\\Melnono\\NorreVio\\S");
                    if (regkey != null)
                    {
                        try
                        {
                            string settingkey = string.Empty;
                            settingkey = regkey.GetValue("cskey").ToString();
                            regkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\QuadaZo\\Melnono\\NorreVio\\S\\" + settingkey);
                            if (regkey != null)
                            {
                                r_Key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\QuadaZo\\Melnono\\NorreVio\\S\\" + settingkey + "\\NXXprecedingnumdial");
                                if (r_Key != null)
                                {
                                    object nxxPrefixesObj = r_Key.GetValue("NXXNumberAddPrefixes", null);
                                    if (nxxPrefixesObj != null)
                                    {
                                        cachedNxxPrefixes = (string[])nxxPrefixesObj;
                                    }
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                return cachedNxxPrefixes;
            }
        }

        /// <summary>
        /// Get LocalDialingNumberLength from Registry.
        /// </summary>
        public string LocalDialingNumberLength
        {
            // Keeps only characters for which Char.IsNumber is true, so a stored "10 digits"
            // becomes "10" and "7-10" becomes "710". An empty value or a read failure caches an
            // empty string, which is not null and so is not re-read.
            get
            {
                
                if(cachedLocalDialingNumberLength == null)
                {
                    try
                    {
                        var key = eRegKeys.lcplnl;
                        var value = ReadRegistryKey(key.ToString());
                        if (!string.IsNullOrEmpty(value))
                            cachedLocalDialingNumberLength = new string(value.Where(Char.IsNumber).ToArray());
                        else
                            cachedLocalDialingNumberLength = string.Empty;
                    }
                    catch
                    {
                        cachedLocalDialingNumberLength = string.Empty;
                    }
                }
                return cachedLocalDialingNumberLength;
            }
            // Caches and writes the value as given, so the digits-only filtering does not apply to
            // values set here.
            set
            {
                cachedLocalDialingNumberLength = value;
                var key = eRegKeys.lcplnl;
                WriteRegistryCUKey(key.ToString(), cachedLocalDialingNumberLength);
            }
        }

        /// <summary>
        ///Get Long Distance Access
        /// </summary>
        public string ALVORIALongDistanceCarrierCode
        {
            // Accepts the stored text only if short.TryParse succeeds, so a value within -32768 to
            // 32767 such as "101" is cached as read, while "99999" or "1a" becomes empty. Missing
            // values, whitespace-only values and failing reads also cache an empty string.
            get
            {
                if (cachedAlvoriaLongDistanceCarrierCode == null)
                {
                    try
                    {
                        var key = eRegKeys.LongDistanceAccess;
                        var value = ReadRegistryKey(key.ToString());
                        if (!string.IsNullOrWhiteSpace(value))
                        {
                            if (!string.IsNullOrEmpty(value))
                            {
                                short dummy;
                                if (short.TryParse(value, out dummy))
                                {
                                    cachedAlvoriaLongDistanceCarrierCode = value;
                                }
                                else
                                {
                                    cachedAlvoriaLongDistanceCarrierCode = string.Empty;
                                }
                            }
                        }
                        else
                        {
                            cachedAlvoriaLongDistanceCarrierCode = string.Empty;
                        }
                    }
                    catch
                    {
                        cachedAlvoriaLongDistanceCarrierCode = string.Empty;
                    }
                }
                return cachedAlvoriaLongDistanceCarrierCode;
            }
        }

        /// <summary>
        /// Gets the Long Distance Carrier Code.
        /// </summary>
        public string LongDistanceCarrierCode
        {
            // Reads LongDistanceCarrierCode through the cskey subkey. An exception caches an empty
            // string, while a missing S key leaves null so the next get retries.
            get
            {
                if (cachedLongDistanceCarrierCode == null)
                {

                    RegistryKey regkey = null;
                    regkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\QuadaZo\\Melnono\\NorreVio\\S");
                    if (regkey != null)
                    {
                        try
                        {
                            string settingkey = string.Empty;
                            settingkey = regkey.GetValue("cskey").ToString();
                            regkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\QuadaZo\\Melnono\\NorreVio\\S\\" + settingkey);
                            if (regkey != null)
                            {
                                // Only leading zeros are trimmed, so "1010" stays "1010".
                                cachedLongDistanceCarrierCode = regkey.GetValue("LongDistanceCarrierCode", string.Empty).ToString().TrimStart(new Char[] {'0'});
                            }
                        }
                        catch
                        {
                            cachedLongDistanceCarrierCode = string.Empty;
                        }
                    }
                }
                return cachedLongDistanceCarrierCode;
            }
        }

        /// <summary>
        /// Gets the Long Distance Access.
        /// </summary>
        public string LongDistanceAccess
        {
            // Reads the LongDistanceAccess value from the cskey subkey, which is a separate source
            // from ALVORIALongDistanceCarrierCode, since that property reads through
            // ReadRegistryKey.
            get
            {
                if (cachedLongDistanceAccess == null)
                {

                    RegistryKey regkey = null;
                    regkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\QuadaZo\\Melnono\\NorreVio\\S");
                    if (regkey != null)
                    {
                        try
                        {
                            string settingkey = string.Empty;
                            settingkey = regkey.GetValue("cskey").ToString();
                            regkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\QuadaZo\\Melnono\\NorreVio\\S\\" + settingkey);
                            if (regkey != null)
                            {
                                // Replace removes every zero, not only leading ones: "901" becomes
                                // "91" and "0" becomes an empty string. A failure leaves the cache
                                // null, so the next get retries.
                                cachedLongDistanceAccess = regkey.GetValue("LongDistanceAccess", string.Empty).ToString().Replace("0", string.Empty);
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                return cachedLongDistanceAccess;
            }
        }
        /// <summary>
        /// Gets the Phone Action Mode.
        /// </summary>
        public string PhoneActionMode
        {
            // Returns text, not a bool, because Boolean.Parse normalizes the stored value so
            // "true" becomes "True". Missing, whitespace-only or unparsable values such as "1" all
            // give "False".
            get
            {
                if (cachedPhoneActionMode != null) return cachedPhoneActionMode;
                try
                {
                    var key = eRegKeys.PhoneActionMode;
                    var value = ReadRegistryKey(key.ToString());
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        if (!string.IsNullOrEmpty(value))
                        {
                            cachedPhoneActionMode = Boolean.Parse(value).ToString();
                        }
                    }
                    else
                    {
                        cachedPhoneActionMode = "False";
                    }

                }
                catch
                {
                    cachedPhoneActionMode = "False";
                }
                return cachedPhoneActionMode;
            }
        }
        /// <summary>
        /// Gets the value indicating to Ignore Outside Access Number.
        /// </summary>
        public bool IgnoreOutsideAccessNumber
        {
            // Missing or whitespace-only values give false; unparsable text makes Boolean.Parse
            // throw, and that also gives false.
            get
            {
                if (cachedIgnoreOutsideAccessNumber != null) return cachedIgnoreOutsideAccessNumber.Value;
                try
                {
                    var key = eRegKeys.IgnoreOutsideAccessNumber;
                    var value = ReadRegistryKey(key.ToString());
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        if (!string.IsNullOrEmpty(value))
                        { 
                        cachedIgnoreOutsideAccessNumber = Boolean.Parse(value);
                        }
                    }
                    else
                    {
                        cachedIgnoreOutsideAccessNumber = false;
                    }

                }
                catch
                {
                    cachedIgnoreOutsideAccessNumber = false;
                }
                return cachedIgnoreOutsideAccessNumber.Value;
            }
            // The setter changes only the cache field and writes nothing, so the override lasts
            // for this instance. OutsideAccess checks this flag only while its own cache is null,
            // so set it before the first OutsideAccess read for it to take effect.
            set { cachedIgnoreOutsideAccessNumber = value; }
        }
        /// <summary>
        /// Gets the value indicating whether to override OutSideAccess number at time of click to dial.
        /// </summary>
        public bool InvokeSavePDL
        {
            // Defaults to true when the value is missing, whitespace-only or not parseable by
            // Boolean.Parse; only stored "false" text in any case gives false.
            get
            {
                if (cachedInvokeSavePdl != null) return cachedInvokeSavePdl.Value;
                try
                {
                    var key = eRegKeys.InvokeSavePDL;
                    var value = ReadRegistryKey(key.ToString());
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        if (!string.IsNullOrEmpty(value))
                        {
                            cachedInvokeSavePdl = Boolean.Parse(value);
                        }
                    }
                    else
                    {
                        cachedInvokeSavePdl = true;
                    }

                }
                catch
                {
                    cachedInvokeSavePdl = true;
                }
                return cachedInvokeSavePdl.Value;
            }
        }
        /// <summary>
        /// Gets the Outside Access.
        /// </summary>
        public string OutsideAccess
        {
            // When IgnoreOutsideAccessNumber is true on the first read, an empty string is cached
            // and returned without touching the registry. After that the cached value is returned
            // whatever the flag becomes.
            get
            {
                
                if (cachedOutsideAccess == null)
                {
                    if(IgnoreOutsideAccessNumber)
                    {
                        cachedOutsideAccess = string.Empty;
                        return cachedOutsideAccess;
                    }

                    RegistryKey regkey = null;
                    regkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\QuadaZo\\Melnono\\NorreVio\\S");
                    if (regkey != null)
                    {
                        try
                        {
                            string settingkey = string.Empty;
                            settingkey = regkey.GetValue("cskey").ToString();
                            regkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\QuadaZo\\Melnono\\NorreVio\\S\\" + settingkey);
                            if (regkey != null)
                            {
                                // Every zero is removed, so "90" becomes "9". A missing S key
                                // leaves the cache null for a retry, while an exception caches an
                                // empty string.
                                cachedOutsideAccess = regkey.GetValue("OutsideAccess", string.Empty).ToString().Replace("0", string.Empty);
                            }
                        }
                        catch
                        {
                            cachedOutsideAccess = string.Empty;
                        }
                    }
                }
                return cachedOutsideAccess;

            }
            // The value is cached as given, zeros included, and written to the cskey subkey under
            // LocalMachine, with exceptions swallowed after the cache has already changed. A value
            // set here is returned by the getter even when IgnoreOutsideAccessNumber is true.
            set
            {
                cachedOutsideAccess = value;
                RegistryKey regkey = null;
                regkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\QuadaZo\\Melnono\\NorreVio\\S");
                if (regkey != null)
                {
                    try
                    {
                        string settingkey = string.Empty;
                        settingkey = regkey.GetValue("cskey").ToString();
                        regkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\QuadaZo\\Melnono\\NorreVio\\S\\" + settingkey, true);
                        if (regkey != null)
                        {
                            regkey.SetValue("OutsideAccess", cachedOutsideAccess);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
        /// <summary>
        /// Gets the Outside Access Long Distance.
        /// </summary>
        public string OutsideAccessLD
        {
            // Performs the same read as OutsideAccess for the OutsideAccessLD value, with every
            // zero removed, but without the IgnoreOutsideAccessNumber check, and a failure leaves
            // the cache null.
            get
            {
                if (cachedOutsideAccessLD == null)
                {

                    RegistryKey regkey = null;
                    regkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\QuadaZo\\Melnono\\NorreVio\\S");
                    if (regkey != null)
                    {
                        try
                        {
                            string settingkey = string.Empty;
                            settingkey = regkey.GetValue("cskey").ToString();
                            regkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\QuadaZo\\Melnono\\NorreVio\\S\\" + settingkey);
                            if (regkey != null)
                            {
                                cachedOutsideAccessLD = regkey.GetValue("OutsideAccessLD", string.Empty).ToString().Replace("0", string.Empty);
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                return cachedOutsideAccessLD;

            }
            // Caches the value unchanged and writes it to the cskey subkey opened for writing; a
            // missing S key or any exception leaves the registry untouched.
            set
            {
                cachedOutsideAccessLD = value;
                RegistryKey regkey = null;
                regkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\QuadaZo\\Melnono\\NorreVio\\S");
                if (regkey != null)
                {
                    try
                    {
                        string settingkey = string.Empty;
                        settingkey = regkey.GetValue("cskey").ToString();
                        regkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\QuadaZo\\Melnono\\NorreVio\\S\\" + settingkey, true);
                        if (regkey != null)
                        {
                            regkey.SetValue("OutsideAccessLD", cachedOutsideAccessLD);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        
        /// <summary>
        /// Gets the Outside Access Int
        /// </summary>
        public string OutsideAccessInt
        {
            get
            {
                // A missing S key or a failed read leaves this cache null, so the lookup is
                // repeated on the next get.
                if (cachedOutsideAccessInt == null)
                {

                    RegistryKey regkey = null;
                    regkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\QuadaZo\\Melnono\\NorreVio\\S");
                    if (regkey != null)
                    {
                        try
                        {
                            string settingkey = string.Empty;
                            settingkey = regkey.GetValue("cskey").ToString();
                            regkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\QuadaZo\\Melnono\\NorreVio\\S\\" + settingkey);
                            if (regkey != null)
                            {
                                // This reads the InternationalCarrierCode value, the same one
                                // InternationalCarrierCode reads, with the same leading zeros trimmed,
                                // but it is kept in its own cache field, so setting one cache does
                                // not change the other.
                                cachedOutsideAccessInt = regkey.GetValue("InternationalCarrierCode", string.Empty).ToString().TrimStart(new Char[] {'0'});
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                return cachedOutsideAccessInt;
            }
        }


        /// <summary>
        /// Gets the Internal Domain List.
        /// </summary>
        public List<string> InternalDomainsList
        {
            // Builds a new list on every get and keeps no cache of its own, though it updates the
            // shared valueLoaded field as a side effect.
            get
            {
                List<string> domains;
                var key = eRegKeys.Internal_Domains;
                try
                {
                    domains = new List<string>();
                    ServerSettingsController serversetting = ServerSettingsController.Instance;
                    String read_Serversetting_val = serversetting.ReadSetting(key.ToString());
                    var domainsvalue = read_Serversetting_val;
                    // Only an empty string from ReadSetting triggers the registry fallback; a null
                    // result counts as loaded, skips the registry and produces an empty list.
                    valueLoaded = domainsvalue != String.Empty;
                    if (!valueLoaded)
                    {
                        key = eRegKeys.Internal_Domains;
                        domainsvalue = ReadRegistryKey(key.ToString());
                    }
                    if (domainsvalue != null && domainsvalue != String.Empty)
                    {
                        // Splitting keeps empty entries, so "a.com;b.com;" gives three items, the
                        // last one empty. With no value the list is empty rather than null; null
                        // is returned only when an exception occurs.
                        domains = new List<string>(domainsvalue.Split(';'));
                    }
                }
                catch(Exception)
                {
                    return null;
                }
                return domains;
            }
        }
        /// <summary>
        /// Gets the Internal Domain from Registry
        /// </summary>
        public string InternalDomains
        {
            // Returns the raw semicolon-separated text that InternalDomainsList splits. It prefers
            // the server setting, falls back to ReadRegistryKey, and sets valueLoaded the same
            // way.
            get
            {
                var key = eRegKeys.Internal_Domains;
                var serversetting_val = String.Empty;
                try
                {
                    ServerSettingsController serversetting = ServerSettingsController.Instance;
                    String read_Serversetting_val = serversetting.ReadSetting(key.ToString());
                    serversetting_val = read_Serversetting_val;
                }
                catch (Exception)
                {    
                }
                // An exception from ServerSettingsController is swallowed and leaves an empty
                // string, which sends the read to the registry. The registry read is outside any
                // try, so its exceptions reach the caller.
                valueLoaded = serversetting_val != String.Empty;
                if (!valueLoaded)
                {
                    key = eRegKeys.Internal_Domains;
                    serversetting_val = ReadRegistryKey(key.ToString());
                }
                return serversetting_val;
            }
            set
            {
                // A null value is ignored. The write goes through Instance.WriteCurrentUserKey
                // rather than WriteRegistryCUKey, and there is no cache to update because the
                // getter reads fresh each time.
                if (value != null)
                {
                    var key = eRegKeys.Internal_Domains;
                    Instance.WriteCurrentUserKey(key.ToString(), value.ToString());
                }
            }
        }
        /// <summary>
        /// Gets IvrControlsExpanderOpen value from Registry..
        /// </summary>
        public bool LyncControlsExpanderOpen
        {
            // Reads the IvrControlsExpanderOpen name and defaults to true: an empty,
            // whitespace-only or unparsable value, or any read failure, gives true, and only
            // stored "false" text gives false. Nothing is cached, so each get reads the registry.
            get
            {
                var key = eRegKeys.IvrControlsExpanderOpen;
                var value = string.Empty;
                try
                {
                    value = ReadRegistryKey(key.ToString());
                    if (!string.IsNullOrEmpty(value))
                    {
                        if (!string.IsNullOrWhiteSpace(value))
                            return Boolean.Parse(value);
                        return true;
                    }
                    return true;
                }
                catch
                {
                    return true;

                }
            }
            // Writes "True" or "False" through Instance.WriteCurrentUserKey; there is no cache
            // field to update.
            set
            {
                var key = eRegKeys.IvrControlsExpanderOpen;
                Instance.WriteCurrentUserKey(key.ToString(), value.ToString());
                
                
            }
        }

        #endregion
    }
}
