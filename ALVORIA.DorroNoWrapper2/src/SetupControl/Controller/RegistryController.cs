/*
 * Exposes one shared instance that reads and writes the application's settings as registry values,
 * mostly strings under a HKEY_CURRENT_USER subkey whose path comes from RegistryRoot. Typed
 * properties turn those strings into ints and bools, clamp a few of them, and fall back to fixed
 * defaults when a value is missing or cannot be parsed. Some string properties keep their first
 * non-null read in private fields, and ResetRegistryCache clears part of that cache. The dialing
 * settings (country code, area code, outside access) are read from a machine hardware key instead.
 * Failures to open or create a key go to OnError subscribers rather than being thrown, and a named
 * mutex guards the "locked"/"free" flag that claims the exchange.
 */
#region Using

using System;
using Microsoft.Win32;

#endregion

namespace ALVORIA.DorroNoWrapper2.SetupControl.Controller
{
    /// <summary>
    /// Description of RegistryController.
    /// </summary>
    public sealed class RegistryController
    {
        #region Properties

        /// <summary>
        /// Set RegistryRoot before using any property that goes through ReadCurrentUserValue or
        /// WriteCurrentUserValue, because this setter is what gives those helpers their subkey
        /// path.
        /// </summary>
        public string RegistryRoot
        {
            get
            {
                return registryRoot;
            }
            set
            {
                registryRoot = value;
                // The root becomes const_callInfoRegKey, the subkey path that both the
                // HKEY_CURRENT_USER and HKEY_LOCAL_MACHINE read and write helpers open.
                const_callInfoRegKey = registryRoot;
                const_tapiRegKey = const_tapiRegKey;
            }
        }

        /// <summary>
        /// Instance of the singleton.
        /// </summary>
        public static RegistryController Instance => instance;

        public string CallOutNumber
        {
            get
            {
                try
                {
                    // Uses ReadRegistryKey with an empty path rather than const_callInfoRegKey;
                    // any exception during the read is turned into an empty string.
                    return ReadRegistryKey(RegistryValueName.callOutNumber2.ToString(), string.Empty);
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        public string MsSQLServerName
        {
            get
            {
                // Lazy cache: a null read (key missing, reported through OnError) is not stored,
                // so the next call tries again. An empty string from a missing value is stored and
                // kept until ResetRegistryCache.
                if (msSqlServerName == null)
                {
                    msSqlServerName = ReadCurrentUserValue(RegistryValueName.MSSQL_Server_Name2.ToString());
                }
                return msSqlServerName;
            }
        }

        public string MsSQLCrmDbName
        {
            get
            {
                // Same lazy caching as MsSQLServerName; ResetRegistryCache clears it.
                if (msSqlCrmDbName == null)
                {
                    msSqlCrmDbName = ReadCurrentUserValue(RegistryValueName.MSSQL_CRM_DB_Name2.ToString());
                }
                return msSqlCrmDbName;
            }
        }

        public string CrmServerName
        {
            get
            {
                // Same lazy caching as MsSQLServerName; ResetRegistryCache clears it.
                if (crmServerName == null)
                {
                    crmServerName = ReadCurrentUserValue(RegistryValueName.CRM_Server_Name2.ToString());
                }
                return crmServerName;
            }
        }

        public string Language
        {
            get
            {
                // Same lazy caching as MsSQLServerName; ResetRegistryCache clears it.
                if (language == null)
                {
                    language = ReadCurrentUserValue(RegistryValueName.language2.ToString());
                }
                return language;
            }
        }

        public int BalloonX
        {
            get
            {
                try
                {
                    var pos = ReadCurrentUserValue(RegistryValueName.BalloonX.ToString());
                    // Values are clamped to a minimum of 258: "100" gives 258 and "300" gives 300.
                    if (int.Parse(pos) < 258)
                    {
                        return 258;
                    }
                    else
                    {
                        return int.Parse(pos);
                    }
                }
                catch
                {
                    // Reached when the key is missing (int.Parse throws on null) or the text is
                    // not an integer, so "abc" or "" also give 258.
                    return 258;
                }
            }
        }

        public string WindowParameter
        {
            get
            {
                try
                {
                    return ReadCurrentUserValue(RegistryValueName.window_param2.ToString());
                }
                catch
                {
                    return "Resizable=1,resizable=1,scrolling=1,dependent=1";
                }
            }
        }

        public int BalloonDelay
        {
            get
            {
                try
                {
                    var time = ReadCurrentUserValue(RegistryValueName.BalloonDelay.ToString());
                    // Values are capped at 100 with no lower bound: "250" gives 100 and "-5" gives
                    // -5.
                    if (int.Parse(time) > 100)
                    {
                        return 100;
                    }
                    else
                    {
                        return int.Parse(time);
                    }
                }
                catch
                {
                    // The fallback of 10 differs from the cap of 100 and is used for a missing
                    // key, an empty value or non-numeric text.
                    return 10;
                }
            }
        }

        public int BalloonY
        {
            get
            {
                try
                {
                    var pos = ReadCurrentUserValue(RegistryValueName.BalloonY.ToString());
                    // Values are clamped to a minimum of 280, and parse failures return the same
                    // 280.
                    if (int.Parse(pos) < 280)
                    {
                        return 280;
                    }
                    else
                    {
                        return int.Parse(pos);
                    }
                }
                catch
                {
                    return 280;
                }
            }
        }

        public int NumberOfLines
        {
            get
            {
                try
                {
                    // int.Parse throws on null or empty text, so a missing key or a missing value
                    // both yield 0.
                    return int.Parse(ReadCurrentUserValue(RegistryValueName.numOfLines.ToString()));
                }
                catch
                {
                    return 0;
                }
            }
            set
            {
                // Stored as decimal text under const_callInfoRegKey. There is no try here, so
                // exceptions from the write reach the caller, while a key that cannot be created
                // is only reported through OnError.
                WriteCurrentUserValue(RegistryValueName.numOfLines.ToString(), value.ToString());
            }
        }

        public int TapiLineID
        {
            get
            {
                try
                {
                    // Same parsing as NumberOfLines: a missing or non-numeric value gives line ID
                    // 0.
                    return int.Parse(ReadCurrentUserValue(RegistryValueName.tapiLineID2.ToString()));
                }
                catch
                {
                    return 0;
                }
            }
            set
            {
                WriteCurrentUserValue(RegistryValueName.tapiLineID2.ToString(), value.ToString());
            }
        }

        public string InstallationPath
        {
            get
            {
                try
                {
                    // Cached once it is non-null; ResetRegistryCache does not clear this field.
                    if (installationPath == null)
                    {
                        installationPath = ReadCurrentUserValue(RegistryValueName.path2.ToString());
                    }
                    return installationPath;
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        public string TapiInstallationPath
        {
            get
            {
                try
                {
                    // Reads path2 from the TAPI subkey rather than the main one. If that key is
                    // missing the result is null and not an exception, so the InstallationPath
                    // fallback applies only when something throws.
                    return ReadRegistryKey(RegistryValueName.path2.ToString(), const_tapiRegKey);
                }
                catch
                {
                    return InstallationPath;
                }
            }
        }

        public string RegisteredLineName
        {
            get
            {
                try
                {
                    // Returns null when the TAPI key is missing and "" when the key exists but has
                    // no line_name2 value.
                    return ReadRegistryKey(RegistryValueName.line_name2.ToString(), const_tapiRegKey);
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        public string RegisteredExtension
        {
            get
            {
                try
                {
                    // A missing key gives null here, because ReadCurrentUserValue reports it
                    // through OnError instead of throwing; the catch only covers exceptions.
                    return ReadCurrentUserValue(RegistryValueName.own_number2.ToString());
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        public bool IncomingCallOpen
        {
            get
            {
                try
                {
                    // bool.Parse ignores case, so "True" and "true" both work. A null, empty or
                    // other text throws, and the default is then true.
                    return bool.Parse(ReadCurrentUserValue(RegistryValueName.IC_open2.ToString()));
                }
                catch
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
                    // Defaults to true on a missing or unparsable value, like IncomingCallOpen.
                    return bool.Parse(ReadCurrentUserValue(RegistryValueName.IC_activity2.ToString()));
                }
                catch
                {
                    return true;
                }
            }
        }

        public int CallThreshold
        {
            get
            {
                try
                {
                    var val = ReadCurrentUserValue(RegistryValueName.CallThreshold2.ToString());
                    // Both a missing key (null) and a missing value ("") give 20. Non-numeric text
                    // such as "x" still throws and reaches the catch, which also gives 20.
                    if (string.IsNullOrEmpty(val))
                    {
                        return 20;
                    }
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
                    return bool.Parse(ReadCurrentUserValue(RegistryValueName.IC_open_new_acc2.ToString()));
                }
                catch
                {
                    // Unlike the two incoming-call flags above, this one defaults to false.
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
                    return bool.Parse(ReadCurrentUserValue(RegistryValueName.IC_gen_act2.ToString()));
                }
                catch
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
                    return bool.Parse(ReadCurrentUserValue(RegistryValueName.OC_activity2.ToString()));
                }
                catch
                {
                    // Outgoing activity defaults to true, while outgoing activity generation below
                    // defaults to false.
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
                    return bool.Parse(ReadCurrentUserValue(RegistryValueName.OC_gen_act2.ToString()));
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
                    // UIController.CheckForDebugMode passes this value as the default for the
                    // "debug" application setting, so the registry counts only when the config
                    // file has no such entry.
                    return bool.Parse(ReadCurrentUserValue(RegistryValueName.debug.ToString()));
                }
                catch
                {
                    return false;
                }
            }
        }

        public string CountryCode
        {
            get
            {
                // The value is found in two steps under HKEY_LOCAL_MACHINE: the SystemBiosVersion
                // value of the System key names a child subkey, and CountryID is read from that
                // child. If a value is missing, ToString on null throws and the empty catch leaves
                // the field null, so every later call reads again.
                if (countryCode == null)
                {
                    RegistryKey rk = null;
                    rk = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System");
                    if (rk != null)
                    {
                        try
                        {
                            // get SubKey (BIOS, sysdesc,...)
                            var nKey = string.Empty;
                            // The text of this value is used as the name of the subkey that is
                            // opened next.
                            nKey = rk.GetValue("SystemBiosVersion").ToString();

                            // open Hardware/Description/System/<nKey>
                            rk = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\" + nKey);
                            if (rk != null)
                            {
                                // Prefixed with "+", so a CountryID of 49 becomes "+49".
                                countryCode = "+" + rk.GetValue("CountryID").ToString();
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                return countryCode;
            }
        }

        public string AreaCode
        {
            get
            {
                if (areaCode == null)
                {
                    RegistryKey rk = null;
                    rk = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System");
                    if (rk != null)
                    {
                        try
                        {
                            // get SubKey (BIOS, sysdesc,...)
                            var nKey = string.Empty;
                            nKey = rk.GetValue("SystemBiosVersion").ToString();

                            // open Hardware/Description/System/<nKey>
                            rk = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\" + nKey);
                            if (rk != null)
                            {
                                areaCode = rk.GetValue("AreaCode").ToString();
                                // A leading zero is added when absent: "30" becomes "030" and
                                // "030" stays as it is. An empty AreaCode makes Substring throw
                                // after the field was already set to "", so "" is then cached.
                                if (areaCode.Substring(0, 1) != "0")
                                {
                                    areaCode = "0" + areaCode;
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                return areaCode;
            }
        }

        public string OutsideAccess
        {
            get
            {
                if (outsideAccess == null)
                {
                    RegistryKey rk = null;
                    rk = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System");
                    if (rk != null)
                    {
                        try
                        {
                            // get SubKey (BIOS, sysdesc,...)
                            var nKey = string.Empty;
                            nKey = rk.GetValue("SystemBiosVersion").ToString();

                            // open Hardware/Description/System/<nKey>
                            rk = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\" + nKey);
                            if (rk != null)
                            {
                                // Stored exactly as read, with no prefix added, and cached like
                                // the two properties above.
                                outsideAccess = rk.GetValue("OutsideAccess").ToString();
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                return outsideAccess;
            }
        }

        public int MinimumNumberLength
        {
            get
            {
                try
                {
                    // Missing or unparsable values give a minimum length of 4.
                    return int.Parse(ReadCurrentUserValue(RegistryValueName.Min_Num_Len2.ToString()));
                }
                catch
                {
                    return 4;
                }
            }
        }

        #endregion


        #region Event

        /// <summary>
        /// Lock-free subscribe: builds the combined list from the handler list it read, and swaps
        /// it in only if the field still holds that list. Otherwise it retries with the newer list,
        /// so concurrent subscriptions are not lost.
        /// </summary>
        public event ErrorOccuredDelegate OnError
        {
            add
            {
                var oldHandle = errorOccured;
                ErrorOccuredDelegate assumed;
                do
                {
                    assumed = oldHandle;
                    var newHandle = (ErrorOccuredDelegate)System.Delegate.Combine(assumed, value);
                    oldHandle = System.Threading.Interlocked.CompareExchange(ref errorOccured, newHandle, assumed);
                } while (oldHandle != assumed);
            }
            remove
            {
                var oldHandle = errorOccured;
                ErrorOccuredDelegate assumed;
                do
                {
                    assumed = oldHandle;
                    // The same compare-and-swap retry as add, so a removal racing with another add
                    // or remove still applies to the latest list.
                    var newHandle = (ErrorOccuredDelegate)System.Delegate.Remove(assumed, value);
                    oldHandle = System.Threading.Interlocked.CompareExchange(ref errorOccured, newHandle, assumed);
                } while (oldHandle != assumed);
            }
        }

        /// <summary>
        /// Backing list for OnError; it is null while there are no subscribers.
        /// </summary>
        private ErrorOccuredDelegate errorOccured;

        #endregion

        #region Registry ids

        /// <summary>
        /// Each member's ToString text is used as the exact registry value name, so renaming a
        /// member changes which value is read or written.
        /// </summary>
        internal enum RegistryValueName
        {
            MSSQL_Server_Name2,
            MSSQL_CRM_DB_Name2,
            CRM_Server_Name2,
            language2,
            IC_open2,
            IC_activity2,
            IC_open_new_acc2,
            IC_gen_act2,
            OC_activity2,
            OC_gen_act2,
            debug,
            window_param2,
            path2,
            Min_Num_Len2,
            CallThreshold2,
            BalloonX,
            BalloonY,
            BalloonDelay,
            exchgnStatus,
            exchngID,
            exchngType,
            line_name2,
            own_number2,
            callOutNumber2,
            numOfLines,
            tapiLineID2
        }

        #endregion

        #region private members

        public delegate void OutgoingCallDelegate(string itemGuid, string itemType);

        /// <summary>
        /// Handlers for OnError receive an ArgumentOutOfRangeException whose parameter name is the
        /// registry value or key name that failed.
        /// </summary>
        public delegate void ErrorOccuredDelegate(Exception ex);

        #region singleton stuff

        /// <summary>
        /// Constructor of RegistryController.
        /// </summary>
        private RegistryController()
        {
        }

        /// <summary>
        /// Created once when the type is initialized; with the constructor private, this is the
        /// only instance.
        /// </summary>
        private static readonly RegistryController instance = new RegistryController();

        #endregion

        /// <summary>
        /// Subkey path for the main settings, used under HKEY_CURRENT_USER and under
        /// HKEY_LOCAL_MACHINE. The RegistryRoot setter assigns it, but it is public and can also be
        /// written directly.
        /// </summary>
        public string const_callInfoRegKey;

        /// <summary>
        /// Subkey path under HKEY_CURRENT_USER used by TapiInstallationPath, RegisteredLineName and
        /// the exchange lock methods.
        /// </summary>
        public string const_tapiRegKey;

        /// <summary>
        /// Clears only these four cached strings; installationPath, areaCode, countryCode and
        /// outsideAccess keep their values for the life of the instance.
        /// </summary>
        public void ResetRegistryCache()
        {
            msSqlServerName = null;
            msSqlCrmDbName = null;
            crmServerName = null;
            language = null;
        }

        /// <summary>
        /// write in CURRENT_USER/const_callInfoRegKey/sName the value sValue;
        /// </summary>
        /// <param name="sName">Registry key name to set the value for</param>
        /// <param name="sValue">The value to write in the registry</param>
        internal void WriteCurrentUserValue(string sName, string sValue)
        {
            // CreateSubKey opens the key for writing and creates it if missing, so a key that does
            // not exist yet does not stop the write. A null result is reported through OnError.
            var callInfo = Registry.CurrentUser.CreateSubKey(const_callInfoRegKey);
            if (callInfo != null)
            {
                callInfo.SetValue(sName, sValue);
            }
            else
            {
                // The exception is handed to subscribers and not thrown; with no subscriber, the
                // failed write passes without notice.
                RaiseError(new ArgumentOutOfRangeException(sName));
            }
        }

        /// <summary>
        /// write in CURRENT_USER/path/sName the value sValue;
        /// </summary>
        /// <param name="sName">Registry key name to set the value for</param>
        /// <param name="sValue">The value to write in the registry</param>
        /// <param name="path">Path of the registry key</param>
        internal void WriteCurrentUserValueAt(string sName, string sValue, string path)
        {
            // Same pattern with the path given explicitly; the lock methods pass const_tapiRegKey
            // here.
            var childKey = Registry.CurrentUser.CreateSubKey(path);
            if (childKey != null)
            {
                childKey.SetValue(sName, sValue);
            }
            else
            {
                RaiseError(new ArgumentOutOfRangeException(sName));
            }
        }

        /// <summary>
        /// write in LOCAL_MACHINE/const_callInfoRegKey/sName the value sValue;
        /// </summary>
        /// <param name="sName">Registry key name to set the value for</param>
        /// <param name="sValue">The value to write in the registry</param>
        internal void WriteLocalMachineValue(string sName, string sValue)
        {
            // Writing under HKEY_LOCAL_MACHINE needs write access to that hive; without it
            // CreateSubKey throws, and nothing here catches that.
            var callInfo = Registry.LocalMachine.CreateSubKey(const_callInfoRegKey);
            if (callInfo != null)
            {
                callInfo.SetValue(sName, sValue);
            }
            else
            {
                RaiseError(new ArgumentOutOfRangeException(sName));
            }
        }

        /// <summary>
        /// write in LOCAL_MACHINE/sKey/sName the value sValue;
        /// </summary>
        /// <param name="sName">Registry key name to set the value for</param>
        /// <param name="sValue">The value to write in the registry</param>
        /// <param name="sKey">Path of the registry key</param>
        internal void WriteLocalMachineValueAt(string sName, string sValue, string sKey)
        {
            var childKey = Registry.LocalMachine.CreateSubKey(sKey);
            if (childKey != null)
            {
                childKey.SetValue(sName, sValue);
            }
            else
            {
                RaiseError(new ArgumentOutOfRangeException(sName));
            }
        }

        public string ReadRegistryKey(string keyName, string path)
        {
            // Has three outcomes that callers rely on: the value's text, "" when the key exists
            // without the value, and null after an OnError report when the key itself is missing.
            var callInfo = Registry.CurrentUser.OpenSubKey(path);
            if (callInfo != null)
            {
                // return registry value if exists, empty string otherwise.
                if (callInfo.GetValue(keyName) != null)
                {
                    // Values of any registry type are returned as ToString text, so a DWORD 5
                    // comes back as "5".
                    return callInfo.GetValue(keyName).ToString();
                }
                else
                {
                    return string.Empty;
                }
            }
            else
            {
                // Subscribers run before null is returned; if a handler throws, that exception
                // reaches the caller of ReadRegistryKey.
                RaiseError(new ArgumentOutOfRangeException(keyName));
                return null;
            }
        }

        /// <summary>
        /// Read a registry key from the given path for local machine.
        /// </summary>
        /// <param name="keyName"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public string ReadRegistryKeyLM(string keyName, string path)
        {
            // The HKEY_LOCAL_MACHINE counterpart of ReadRegistryKey, with the same value, "" or
            // null outcomes; the key is opened read-only.
            var callInfo = Registry.LocalMachine.OpenSubKey(path);
            if (callInfo != null)
            {
                // return registry value if exists, empty string otherwise.
                if (callInfo.GetValue(keyName) != null)
                {
                    return callInfo.GetValue(keyName).ToString();
                }
                else
                {
                    return string.Empty;
                }
            }
            else
            {
                RaiseError(new ArgumentOutOfRangeException(keyName));
                return null;
            }
        }

        /// <summary>
        /// Error occured delegate propagation.
        /// </summary>
        /// <param name="ex">The exception that caused the error</param>
        private void RaiseError(Exception ex)
        {
            // Fire error delegate to registered controllers 
            if (errorOccured != null)
            {
                // Handlers run synchronously on the calling thread, in the order they subscribed.
                errorOccured(ex);
            }
        }

        /// <summary>
        /// private parameters containing values read in once from the registry
        /// </summary>
        private string msSqlServerName;

        /// <summary>
        /// Null means the value has not been read yet; a failed read leaves it null, so the next
        /// access reads again.
        /// </summary>
        private string msSqlCrmDbName;
        private string crmServerName;
        private string language;

        /// <summary>
        /// Assigned only through the RegistryRoot setter.
        /// </summary>
        private string registryRoot;
        private string installationPath;
        private string areaCode;
        private string countryCode;
        private string outsideAccess;


        /// <summary>
        /// Reads a key value from registry branch CURRENT_USER/const_callInfoRegKey
        /// </summary>
        /// <param name="sKey">Registry key name to read the value from</param>
        /// <returns>Value of the registry key, either read from registry (HKEY_CURRENT_USER hive) or default value if exception occured.</returns>
        private string ReadCurrentUserValue(string sKey)
        {
            // Same three outcomes as ReadRegistryKey, with the path fixed to const_callInfoRegKey.
            // The typed properties use the fact that null and "" make int.Parse and bool.Parse
            // throw, and so reach their defaults.
            var callInfo = Registry.CurrentUser.OpenSubKey(const_callInfoRegKey);
            if (callInfo != null)
            {
                // return registry value if exists, empty string otherwise.
                if (callInfo.GetValue(sKey) != null)
                {
                    return callInfo.GetValue(sKey).ToString();
                }
                else
                {
                    return string.Empty;
                }
            }
            else
            {
                RaiseError(new ArgumentOutOfRangeException(sKey));
                return null;
            }
        }

        /// <summary>
        /// Reads a key value from registry branch LOCAL_MACHINE/const_callInfoRegKey
        /// </summary>
        /// <param name="sKey">Registry key name to read the value from</param>
        /// <returns>
        /// Value of the registry key, either read from registry (HKEY_LOCAL_MACHINE hive) or default value if exception occured.
        /// </returns>
        private string ReadLocalMachineValue(string sKey)
        {
            // The HKEY_LOCAL_MACHINE counterpart of ReadCurrentUserValue, with the same value, ""
            // or null outcomes.
            var callInfo = Registry.LocalMachine.OpenSubKey(const_callInfoRegKey);

            if (callInfo != null)
            {
                // return registry value if exists, empty string otherwise.
                if (callInfo.GetValue(sKey) != null)
                {
                    return callInfo.GetValue(sKey).ToString();
                }
                else
                {
                    return string.Empty;
                }
            }
            else
            {
                RaiseError(new ArgumentOutOfRangeException(sKey));
                return null;
            }
        }

        #endregion

        #region registry lock/unlock exchange

        /// <summary>
        /// Stored in the registry by ToString, so the flag holds the text "locked" or "free".
        /// </summary>
        private enum LockState
        {
            locked,
            free
        }

        /// <summary>
        /// A named mutex, created without an initial owner, that is shared by every thread and by
        /// other processes in the same session that open this name.
        /// </summary>
        private static readonly System.Threading.Mutex exchangeMutex =
            new System.Threading.Mutex(false, "ALVORIA.DorroNoWrapper.exchgnStatus");

        internal bool TryLockExchange()
        {
            // Any state other than "locked" counts as free, including a missing value or a missing
            // key that reads as null. The read and the write are separate calls, done while holding
            // a named mutex shared by all threads and processes.
            try
            {
                // AbandonedMutexException means a previous owner ended without releasing the
                // mutex. The wait still takes ownership, so the code carries on and the finally
                // block releases it.
                exchangeMutex.WaitOne();
            }
            catch (System.Threading.AbandonedMutexException)
            {
            }
            try
            {
                if (ReadRegistryKey(RegistryValueName.exchgnStatus.ToString(), const_tapiRegKey) !=
                    LockState.locked.ToString())
                {
                    // If the TAPI key did not exist, this write creates it through CreateSubKey,
                    // so the lock can be claimed on first use.
                    WriteCurrentUserValueAt(RegistryValueName.exchgnStatus.ToString(), LockState.locked.ToString(), const_tapiRegKey);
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
        /// Sets the flag back to "free" only when it reads "locked"; this method does not take
        /// exchangeMutex. It returns false when the flag is already "free", holds other text, or
        /// the key is missing (ReadRegistryKey gives null).
        /// </summary>
        internal bool TryUnlockExchange()
        {
            if (ReadRegistryKey(RegistryValueName.exchgnStatus.ToString(), const_tapiRegKey) ==
                LockState.locked.ToString())
            {
                WriteCurrentUserValueAt(RegistryValueName.exchgnStatus.ToString(), LockState.free.ToString(), const_tapiRegKey);
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion
    }
}
