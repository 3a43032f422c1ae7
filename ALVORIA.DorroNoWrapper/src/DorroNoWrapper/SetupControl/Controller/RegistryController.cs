/*
 * Reads and writes application settings in the Windows registry through one shared instance. Most
 * values live under the HKCU key named by RegistryRoot, TAPI values under the key in
 * const_tapiRegKey, and dialing data under the Windows Telephony location keys in HKLM. Typed
 * properties use aj member names as value names, parse the stored text and fall back to fixed
 * defaults when parsing fails. Several string properties cache their first non-null result in
 * fields. The read and write helpers report a missing key through OnError and return null instead
 * of throwing, and LockCallSession uses a registry value as a session flag guarded by a named
 * mutex.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ALVORIA.DorroNoWrapper.SetupControl.Controller
{
    public sealed class RegistryController
    {
        /// <summary>
        /// Each member's name, obtained with ToString(), is used verbatim as a registry value name;
        /// for example, aj.numOfLines.ToString() gives "numOfLines". Renaming a member therefore
        /// changes which value is read or written.
        /// </summary>
        internal enum aj
        {
            MSSQL_Server_Name = 0,
            MSSQL_CRM_DB_Name = 1,
            CRM_Server_Name = 2,

            //TAPI DATA
            language = 3,
            IC_open = 4,
            IC_activity = 5,
            IC_open_new_acc = 6,
            IC_gen_act = 7,
            OC_activity = 8,
            OC_gen_act = 9,
            debug = 10,
            window_param = 11,
            path = 12,
            Min_Num_Len = 13,
            CallThreshold = 14,

            BalloonX = 15,
            BalloonY = 16,
            BalloonDelay = 17,
            exchgnStatus = 18,
            exchngID = 19,
            exchngType = 20,
            line_name = 21,
            own_number = 22,
            callOutNumber = 23,
            numOfLines = 24,
            tapiLineID = 25,
            OutsideAccess = 26,
            AreaCode = 27
        }

        /// <summary>
        /// The member names are the text stored in exchgnStatus: "locked" while a call session is
        /// held and "free" after it is released.
        /// </summary>
        private enum ak
        {
            locked,
            free
        }

        public delegate void OutgoingCallDelegate(string itemGuid, string itemType);
        public delegate void ErrorOccuredDelegate(Exception ex);

        /// <summary>
        /// Backing field for OnError; it is null while nothing is subscribed.
        /// </summary>
        private ErrorOccuredDelegate OnErrorOccuredDelegate;
        /// <summary>
        /// Custom add and remove make subscription lock-free. Each pass combines or removes the
        /// handler against a snapshot of the field and publishes the result with CompareExchange.
        /// If another thread changed the field in between, CompareExchange returns the newer value
        /// and the loop retries on it, so no concurrent subscription is lost.
        /// </summary>
        public event ErrorOccuredDelegate OnError
        {
            add
            {
                ErrorOccuredDelegate handler = OnErrorOccuredDelegate;
                ErrorOccuredDelegate previous;
                do
                {
                    previous = handler;
                    ErrorOccuredDelegate newErrorOccuredDelegate = (ErrorOccuredDelegate)System.Delegate.Combine(previous, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref OnErrorOccuredDelegate, newErrorOccuredDelegate, previous);
                }
                while (handler != previous);
            }
            remove
            {
                ErrorOccuredDelegate handler = OnErrorOccuredDelegate;
                ErrorOccuredDelegate previous;
                do
                {
                    previous = handler;
                    ErrorOccuredDelegate newErrorOccuredDelegate = (ErrorOccuredDelegate)System.Delegate.Remove(previous, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref OnErrorOccuredDelegate, newErrorOccuredDelegate, previous);
                }
                while (handler != previous);
            }
        }
 
        public static RegistryController Instance
        {
            get { return _instance; }
        }
        /// <summary>
        /// Setting this points every helper without a path argument at the new key. It must be set
        /// before the first such read or write, because OpenSubKey and CreateSubKey throw
        /// ArgumentNullException on a null name. Values already cached are not re-read.
        /// </summary>
        public string RegistryRoot
        {
            get { return _registryRoot; }
            set
            {
                _registryRoot = value;

                const_callInfoRegKey = _registryRoot;
                const_tapiRegKey = const_tapiRegKey;
            }
        }

        // memory variables for reading the registry
        private string _mssql_server_name;
        private string _mssql_crm_db_name;
        private string _crm_server_name;
        private string _language;
        /// <summary>
        /// This field and the three below are not cleared by ResetRegistryCache, so they keep their
        /// first non-null value for as long as the instance lives.
        /// </summary>
        private string _installationPath;
        private string _countryCode;
        private string _areaCode;
        private string _outsideAccess;

        /// <summary>
        /// Subkey path, relative to HKCU or HKLM, used by every read and write helper that takes no
        /// path; RegistryRoot sets it.
        /// </summary>
        public string const_callInfoRegKey;
        /// <summary>
        /// Subkey path under HKCU that holds the TAPI values and the exchgnStatus flag; while it is
        /// null, TapiInstallationPath and RegisteredLineName return empty.
        /// </summary>
        public string const_tapiRegKey;
        /// <summary>
        /// Created during type initialization; the private constructor does nothing, so the
        /// instance starts with every path and cache field null.
        /// </summary>
        private static readonly RegistryController _instance = new RegistryController();
        private string _registryRoot;
        private RegistryController()
        {
        }

        /// <summary>
        /// Opens const_callInfoRegKey under HKCU read-only and returns the named value as text. It
        /// returns an empty string when the key exists without that value. When the key itself is
        /// missing, it raises OnError with an ArgumentOutOfRangeException named after the value and
        /// returns null. Callers that parse the result therefore hit a parse exception in both
        /// missing cases and fall back to their defaults.
        /// </summary>
        private string ReadHKCURegistryKey(string keyName)
        {
            RegistryKey rk = Registry.CurrentUser.OpenSubKey(const_callInfoRegKey);
            if (rk != null)
            {
                if (rk.GetValue(keyName) != null)
                {
                    return rk.GetValue(keyName).ToString();
                }
                else
                {
                    return string.Empty;
                }
            }
            else
            {
                OnErrorOccur(new ArgumentOutOfRangeException(keyName));
                return null;
            }
        }

        /// <summary>
        /// Same contract as ReadHKCURegistryKey, but under HKLM.
        /// </summary>
        private string ReadHKLMRegistryKey(string keyName)
        {
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(const_callInfoRegKey);
            if (rk != null)
            {
                if (rk.GetValue(keyName) != null)
                {
                    return rk.GetValue(keyName).ToString();
                }
                else
                {
                    return string.Empty;
                }
            }
            else
            {
                OnErrorOccur(new ArgumentOutOfRangeException(keyName));
                return null;
            }
        }

        /// <summary>
        /// CreateSubKey opens const_callInfoRegKey for writing and creates it, along with any
        /// missing parents, when absent, so a write works on a fresh profile. SetValue stores val
        /// as a string value and replaces any existing one.
        /// </summary>
        internal void SetHKCURegistryStringValue(string keyName, string val)
        {
            RegistryKey rk = Registry.CurrentUser.CreateSubKey(const_callInfoRegKey);
            if (rk != null)
            {
                rk.SetValue(keyName, val);
            }
            else
            {
                OnErrorOccur(new ArgumentOutOfRangeException(keyName));
            }
        }

        /// <summary>
        /// Same as the overload above, but writes under the given path instead of
        /// const_callInfoRegKey; LockCallSession and ReleasCallSession use it with
        /// const_tapiRegKey.
        /// </summary>
        internal void SetHKCURegistryStringValue(string keyName, string val, string path)
        {
            RegistryKey rk = Registry.CurrentUser.CreateSubKey(path);
            if (rk != null)
            {
                rk.SetValue(keyName, val);
            }
            else
            {
                OnErrorOccur(new ArgumentOutOfRangeException(keyName));
            }
        }

        /// <summary>
        /// HKLM counterpart of SetHKCURegistryStringValue, using const_callInfoRegKey as the
        /// subkey.
        /// </summary>
        internal void SetHKLMRegistryStringValue(string keyName, string val)
        {
            RegistryKey rk = Registry.LocalMachine.CreateSubKey(const_callInfoRegKey);
            if (rk != null)
            {
                rk.SetValue(keyName, val);
            }
            else
            {
                OnErrorOccur(new ArgumentOutOfRangeException(keyName));
            }
        }

        internal void SetHKLMRegistryStringValue(string keyName, string val, string path)
        {
            RegistryKey rk = Registry.LocalMachine.CreateSubKey(path);
            if (rk != null)
            {
                rk.SetValue(keyName, val);
            }
            else
            {
                OnErrorOccur(new ArgumentOutOfRangeException(keyName));
            }
        }

        
        /// <summary>
        /// Public read with an explicit HKCU path and the same return contract as
        /// ReadHKCURegistryKey: the value text, empty when only the value is missing, and null plus
        /// OnError when the key is missing.
        /// </summary>
        public string ReadRegistryKey(string keyName, string path)
        {
            RegistryKey rk = Registry.CurrentUser.OpenSubKey(path);
            if (rk != null)
            {
                if (rk.GetValue(keyName) != null)
                {
                    return rk.GetValue(keyName).ToString();
                }
                else
                {
                    return string.Empty;
                }
            }
            else
            {
                OnErrorOccur(new ArgumentOutOfRangeException(keyName));
                return null;
            }
        }

        /// <summary>
        /// HKLM version of ReadRegistryKey, with the same return contract.
        /// </summary>
        public string ReadRegistryKeyLM(string keyName, string path)
        {
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(path);
            if (rk != null)
            {
                if (rk.GetValue(keyName) != null)
                {
                    return rk.GetValue(keyName).ToString();
                }
                else
                {
                    return string.Empty;
                }
            }
            else
            {
                OnErrorOccur(new ArgumentOutOfRangeException(keyName));
                return null;
            }
        }

        /// <summary>
        /// Raises OnError when a handler is subscribed; with no subscriber the error is dropped,
        /// and the caller only sees the null result or the skipped write.
        /// </summary>
        private void OnErrorOccur(Exception ex)
        {
            if (OnErrorOccuredDelegate != null)
            {
                OnErrorOccuredDelegate(ex);
            }
        }
        
        /// <summary>
        /// Clears only the four database and language caches so their next access re-reads the
        /// registry; the installation path and the Telephony values stay cached.
        /// </summary>
        public void ResetRegistryCache()
        {
            _mssql_server_name = null;
            _mssql_crm_db_name = null;
            _crm_server_name = null;
            _language = null;
        }

        /// <summary>
        /// Reads callOutNumber uncached, passing an empty path; any exception yields an empty
        /// string.
        /// </summary>
        public string CallOutNumber
        {
            get
            {
                try
                {
                    aj enCallOutNumber = aj.callOutNumber;
                    return this.ReadRegistryKey(enCallOutNumber.ToString(), string.Empty);
                }catch
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Cached after the first non-null read. When the key is missing the read returns null, so
        /// each access re-reads and raises OnError again. There is no try/catch here, so an
        /// exception such as the one from an unset RegistryRoot reaches the caller.
        /// </summary>
        public string MsSQLServerName
        {
            get
            {
                if (this._mssql_server_name == null)
                {
                    _mssql_server_name = ReadHKCURegistryKey(aj.MSSQL_Server_Name.ToString() );
                }
                return _mssql_server_name;
            }
        }

        /// <summary>
        /// Same caching and error behaviour as MsSQLServerName.
        /// </summary>
        public string MsSQLCrmDbName
        {
            get
            {
                if (this._mssql_crm_db_name == null)
                {
                    _mssql_crm_db_name = ReadHKCURegistryKey(aj.MSSQL_CRM_DB_Name.ToString() );
                }
                return _mssql_crm_db_name;
            }
        }

        public string CrmServerName
        {
            get
            {
                if (this._crm_server_name == null)
                {
                    _crm_server_name = ReadHKCURegistryKey(aj.CRM_Server_Name.ToString() );
                }
                return _crm_server_name;
            }
        }

        public string Language
        {
            get
            {
                if (this._language == null)
                {
                    _language = ReadHKCURegistryKey(aj.language.ToString() );
                }
                return _language;
            }
        }


        /// <summary>
        /// Parses BalloonX with a lower bound of 258: a stored "100" gives 258 and "300" gives 300.
        /// A missing, empty or non-numeric value makes int.Parse throw, which also yields 258.
        /// </summary>
        public int BalloonX
        {
            get
            {
                try
                {
                    string val = this.ReadHKCURegistryKey(aj.BalloonX.ToString());
                    if (int.Parse(val) < 258)
                        return 258;
                    else
                        return int.Parse(val);
                }
                catch
                {
                    // default
                    return 258;
                }
            }
        }

        /// <summary>
        /// Returns the raw string, which can be empty, or null when the key is missing;
        /// ConstantsCallCenter.windowParameter is used only when the read throws.
        /// </summary>
        public string WindowParameter
        {
            get
            {
                try
                {
                    return this.ReadHKCURegistryKey(aj.window_param.ToString());
                }
                catch
                {
                    return ProviderInterface.ConstantsCallCenter.windowParameter;
                }
            }
        }

        /// <summary>
        /// Caps the delay at 100 with no lower clamp: "250" gives 100 and "5" gives 5. The default
        /// of 10 applies only when parsing fails.
        /// </summary>
        public int BalloonDelay
        {
            get
            {
                try
                {
                    string val = this.ReadHKCURegistryKey(aj.BalloonDelay.ToString());
                    if (int.Parse(val) > 100)
                        return 100;
                    else
                        return int.Parse(val);
                }
                catch
                {
                    // default
                    return 10;
                }
            }
        }

        /// <summary>
        /// Same pattern as BalloonX, with a floor of 280: "200" gives 280 and "400" gives 400.
        /// </summary>
        public int BalloonY
        {
            get
            {
                try
                {
                    string val = this.ReadHKCURegistryKey(aj.BalloonY.ToString());
                    if (int.Parse(val) < 280)
                        return 280;
                    else
                        return int.Parse(val);
                }
                catch
                {
                    // default
                    return 280;
                }
            }
        }

        /// <summary>
        /// The getter parses the stored decimal text and returns 0 when the value is missing or
        /// invalid. The setter writes value.ToString() under const_callInfoRegKey, for example 2 as
        /// "2", which the getter reads back as 2.
        /// </summary>
        public int NumberOfLines
        {
            get
            {
                try
                {
                    aj enNumOfLines = aj.numOfLines;
                    return int.Parse( ReadHKCURegistryKey( enNumOfLines.ToString() ) );
                }catch
                {
                    return 0;
                }

            }
            set
            {
                this.SetHKCURegistryStringValue(aj.numOfLines.ToString(), value.ToString());
            }
        }

        /// <summary>
        /// Same round trip as NumberOfLines, for the tapiLineID value.
        /// </summary>
        public int TapiLineID
        {
            get
            {
                try
                {
                    aj enTapiLineID  = aj.tapiLineID;
                    return int.Parse( ReadHKCURegistryKey( enTapiLineID.ToString() ) );
                }catch
                {
                    return 0;
                }

            }
            set
            {
                this.SetHKCURegistryStringValue(aj.tapiLineID.ToString(), value.ToString());
            }
        }

        /// <summary>
        /// Caches the path value from const_callInfoRegKey. An empty result is cached, while a null
        /// result from a missing key causes a retry on each access. DebugMsg in UIController uses
        /// this as its default log directory.
        /// </summary>
        public string InstallationPath
        {
            get
            {
                try
                {
                    if (this._installationPath == null)
                    {
                        _installationPath = ReadHKCURegistryKey( aj.path.ToString() );
                    }
                    return _installationPath;
                }catch
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Reads path from the TAPI key rather than const_callInfoRegKey. It falls back to
        /// InstallationPath only when the read throws; a missing TAPI key returns null, after
        /// OnError, instead.
        /// </summary>
        public string TapiInstallationPath
        {
            get
            {
                try
                {
                    if (this.const_tapiRegKey != null)
                    {
                        aj enTapiInstallationPath  = aj.path;
                        return this.ReadRegistryKey( enTapiInstallationPath.ToString(), this.const_tapiRegKey);
                    }
                    else
                    {
                        return string.Empty;
                    }
                }catch
                {
                    return this.InstallationPath;
                }
            }
        }
        /// <summary>
        /// Reads line_name from the TAPI key. A null const_tapiRegKey or any exception gives an
        /// empty string, while a missing key gives null.
        /// </summary>
        public string RegisteredLineName
        {
            get
            {
                try
                {
                    if (this.const_tapiRegKey != null)
                    {
                        aj enRegisteredLineName = aj.line_name;
                        return this.ReadRegistryKey( enRegisteredLineName.ToString(), this.const_tapiRegKey);
                    }
                    else
                    {
                        return string.Empty;
                    }
                }catch
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Reads own_number from const_callInfoRegKey uncached. Exceptions give an empty string,
        /// but a missing key still gives null.
        /// </summary>
        public string RegisteredExtension
        {
            get
            {
                try
                {
                    aj enRegisteredExten = aj.own_number;
                    return ReadHKCURegistryKey( enRegisteredExten.ToString() );
                }catch
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// bool.Parse accepts "True" or "false" in any letter case, with surrounding whitespace;
        /// empty, null or other text throws, and the default applies. The defaults differ per flag:
        /// this one, IncomingCallActivity and OutgoingCallActivity default to true, while the
        /// new-account and generate-activity flags default to false.
        /// </summary>
        public bool IncomingCallOpen
        {
            get
            {
                try
                {
                    aj enIncomingCallOpen  = aj.IC_open;
                    return bool.Parse(ReadHKCURegistryKey( enIncomingCallOpen.ToString() ) );
                }catch
                {
                    return true;
                }
            }
        }

        public bool IncomingCallActivity
        {
            get
            {
                try
                {
                    aj enIncomingCallActivity = aj.IC_activity;
                    return bool.Parse(ReadHKCURegistryKey( enIncomingCallActivity.ToString() ) );
                }catch
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// An empty or null value short-circuits to 20 before parsing; non-numeric text reaches the
        /// catch and also gives 20.
        /// </summary>
        public int CallThreshold
        {
            get
            {
                try
                {
                    string val = this.ReadHKCURegistryKey(aj.CallThreshold.ToString());
                    if(string.IsNullOrEmpty(val))
                        return 20;

                    return int.Parse(val);
                }
                catch
                {
                    return 20;
                }
            }
        }

        public bool IncomingCallOpenNewAccount
        {
            get
            {
                try
                {
                    aj enIncomingCallOpenNewAccount = aj.IC_open_new_acc;
                    return bool.Parse( ReadHKCURegistryKey( enIncomingCallOpenNewAccount.ToString() ) );
                }catch
                {
                    return false;
                }
            }
        }

        public bool IncomingCallGenerateActivity
        {
            get
            {
                try
                {
                    aj enIncomingCall = aj.IC_gen_act;
                    return bool.Parse(ReadHKCURegistryKey( enIncomingCall.ToString() ) );
                }catch
                {
                    return false;
                }
            }
        }

        public bool OutgoingCallActivity
        {
            get
            {
                try
                {
                    aj enOutgoingCallActivity = aj.OC_activity;
                    return bool.Parse(ReadHKCURegistryKey( enOutgoingCallActivity.ToString() ) );
                }catch
                {
                    return true;
                }
            }
        }

        public bool OutgoingCallGenerateActivity
        {
            get
            {
                try
                {
                    aj enOutgoingCallGenerateActivity = aj.OC_gen_act;
                    return bool.Parse(ReadHKCURegistryKey( enOutgoingCallGenerateActivity.ToString() ) );
                }
                catch
                {
                    return false;
                }
            }
        }

        public bool DebugMode
        {
            get
            {
                try
                {
                    // don't cache this, otherwise changes will not be effective
                    aj enDebugMode = aj.debug;
                    return bool.Parse(ReadHKCURegistryKey( enDebugMode.ToString() ) );
                }
                catch
                {
                    //Debug Mode is off by default
                    return false;
                }
            }
        }

        /// <summary>
        /// Finds the current dialing location by reading CurrentLocation from the Telephony key and
        /// opening the Locations subkey with that name. It then prefixes that subkey's Country
        /// value with "+", so 49 becomes "+49". A missing value makes ToString throw a
        /// NullReferenceException, which is swallowed; the cache stays null, so the next access
        /// tries again.
        /// </summary>
        public string CountryCode
        {
            get
            {
                if (this._countryCode == null)
                {
                    RegistryKey rk = null;
                    rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Telephony");
                    if (rk != null)
                    {
                        try
                        {
                            String location = string.Empty;
                            location = rk.GetValue("CurrentLocation").ToString();

                            rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Telephony\Locations\" + location);
                            if (rk != null)
                            {
                                _countryCode = "+" + rk.GetValue("Country").ToString();
                            }

                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                return _countryCode;
            }
        }

        /// <summary>
        /// Same two-step location lookup as CountryCode, reading the AreaCode value of the current
        /// location.
        /// </summary>
        public string AreaCode
        {
            get
            {
                if (this._areaCode == null)
                {
                    RegistryKey rk = null;
                    rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Telephony");
                    if (rk != null)
                    {
                        try
                        {
                            String location = string.Empty;
                            location = rk.GetValue("CurrentLocation").ToString();
                            
                            rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Telephony\Locations\" + location);
                            if (rk != null)
                            {
                                aj enAreaCode = aj.AreaCode;
                                // Assigned before the prefix check: "30" becomes "+30" while "+30"
                                // stays as it is. An empty stored value makes Substring throw
                                // after this assignment, so the empty string is cached and
                                // returned from then on.
                                _areaCode = rk.GetValue(enAreaCode.ToString()).ToString();
                                //International
                                if (_areaCode.Substring(0, 1) != "+")
                                {
                                    _areaCode = "+" + _areaCode;
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                return _areaCode;
            }
        }

        /// <summary>
        /// Same location lookup, returning the OutsideAccess value unmodified and caching it once
        /// it is read.
        /// </summary>
        public string OutsideAccess
        {
            get
            {
                if (this._outsideAccess == null)
                {
                    RegistryKey rk = null;
                    rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Telephony");
                    if (rk != null)
                    {
                        try
                        {
                            String location = string.Empty;
                            location = rk.GetValue("CurrentLocation").ToString();

                            rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Telephony\Locations\" + location);
                            if (rk != null)
                            {
                                aj enOutsideAccess = aj.OutsideAccess;
                                _outsideAccess = rk.GetValue(enOutsideAccess.ToString()).ToString();
                            }

                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                return _outsideAccess;
            }
        }

        /// <summary>
        /// Defaults to 4 when the value is missing or not a number.
        /// </summary>
        public int MinimumNumberLength
        {
            get
            {
                try
                {
                    aj enMinimumNumberLength = aj.Min_Num_Len;
                    return int.Parse( ReadHKCURegistryKey(enMinimumNumberLength.ToString() ) );
                }
                catch
                {
                    return 4;
                }
            }
        }

        /// <summary>
        /// A named mutex, so every process in the same session that opens this name shares it. It
        /// is created without initial ownership, so LockCallSession must acquire it before each
        /// check-and-set.
        /// </summary>
        private static readonly System.Threading.Mutex exchangeMutex =
            new System.Threading.Mutex(false, "ALVORIA.DorroNoWrapper.exchgnStatus");

        /// <summary>
        /// Returns true when this call wrote "locked". Any other stored value, including a missing
        /// one, counts as free. The read and the write are two separate registry calls, done while
        /// holding a named mutex shared by all threads and processes.
        /// </summary>
        internal bool LockCallSession()
        {
            try
            {
                // If a previous holder exited without releasing, WaitOne throws
                // AbandonedMutexException, but the mutex is still granted to this thread. The code
                // therefore continues, and the finally releases it.
                exchangeMutex.WaitOne();
            }
            catch (System.Threading.AbandonedMutexException)
            {
            }
            try
            {
                // A missing TAPI key makes the read return null, which differs from "locked", so
                // the write below creates the key with exchgnStatus set to "locked".
                if (this.ReadRegistryKey(aj.exchgnStatus.ToString(), const_tapiRegKey) != ak.locked.ToString())
                {
                    this.SetHKCURegistryStringValue(aj.exchgnStatus.ToString(), ak.locked.ToString(), const_tapiRegKey);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            finally
            {
                exchangeMutex.ReleaseMutex();
            }
        }
        /// <summary>
        /// Sets exchgnStatus to "free" only when it currently reads "locked", and reports whether
        /// it did; a second release, or a release with no lock, returns false and writes nothing.
        /// </summary>
        internal bool ReleasCallSession()
        {
            if (this.ReadRegistryKey(aj.exchgnStatus.ToString(), const_tapiRegKey) == ak.locked.ToString())
            {
                this.SetHKCURegistryStringValue(aj.exchgnStatus.ToString(), ak.free.ToString(), const_tapiRegKey);
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
