using Microsoft.Win32;
using ALVORIA.CrmDataProvider.DPController;
using System;

namespace ALVORIA.InInWrapper.SetupControl.Controller
{
    /// <summary>
    /// Singleton pattern class, provide registry methods.
    /// </summary>
    public sealed class RegistryController
    {
        #region fields
        private RegistryController.ErrorOccuredDelegate errorOccured;
        public delegate void OutgoingCallDelegate(string itemGuid, string itemType);
        public delegate void ErrorOccuredDelegate(System.Exception ex);
        private static readonly RegistryController instance = new RegistryController();
        #endregion

        #region event definition
        public event RegistryController.ErrorOccuredDelegate OnError
        {
            add
            {
				RegistryController.ErrorOccuredDelegate errorOccuredDelegate = this.errorOccured;
				RegistryController.ErrorOccuredDelegate errorOccuredDelegate2;
                do
                {
                    errorOccuredDelegate2 = errorOccuredDelegate;
                    // The add and remove accessors swap in the new delegate only if the field
                    // still holds the value just read. If another thread changed the field in
                    // between, the loop retries with the current value, so no subscription is
                    // lost.
                    RegistryController.ErrorOccuredDelegate value2 = (RegistryController.ErrorOccuredDelegate)System.Delegate.Combine(errorOccuredDelegate2, value);
                    errorOccuredDelegate = System.Threading.Interlocked.CompareExchange<RegistryController.ErrorOccuredDelegate>(ref this.errorOccured, value2, errorOccuredDelegate2);
                }
                while ((object)errorOccuredDelegate != (object)errorOccuredDelegate2);
            }
            remove
            {
				RegistryController.ErrorOccuredDelegate errorOccuredDelegate = this.errorOccured;
				RegistryController.ErrorOccuredDelegate errorOccuredDelegate2;
                do
                {
                    errorOccuredDelegate2 = errorOccuredDelegate;
                    RegistryController.ErrorOccuredDelegate value2 = (RegistryController.ErrorOccuredDelegate)System.Delegate.Remove(errorOccuredDelegate2, value);
                    errorOccuredDelegate = System.Threading.Interlocked.CompareExchange<RegistryController.ErrorOccuredDelegate>(ref this.errorOccured, value2, errorOccuredDelegate2);
                }
                while ((object)errorOccuredDelegate != (object)errorOccuredDelegate2);
            }
        }
        #endregion

        #region REGISTRY SETTINGS
        public string const_callInfoRegKey;
        public string const_tapiRegKey;

        /// <summary>
        /// ICE related registry settings
        /// </summary>
        internal enum RegistrySetting
        {
            IntegratedSecurity,
            UserName,
            Password,
            StationType,
            StationName,
            Number,
            debug,
            Server
        };

        /// <summary>
        /// Integrated security
        /// </summary>
        private bool integratedSecurity = false;
        /// <summary>
        /// Login username
        /// </summary>
        private string userName;
        /// <summary>
        /// Login password
        /// </summary>
        private string password;
        /// <summary>
        /// Station type
        /// </summary>
        private ucInInPlugin.StationType stationType;
        /// <summary>
        /// Station name
        /// </summary>
        private string stationName;
        /// <summary>
        /// Station number
        /// </summary>
        private string number;
        /// <summary>
        /// If debug mode enable
        /// </summary>
        private bool debugMode;
        /// <summary>
        /// Server name
        /// </summary>
        private string server = string.Empty;
        /// <summary>
        /// Register root
        /// </summary>
        private string registryRoot;
        #endregion

        /// <summary>
        /// Key head 
        /// </summary>
        private string keyHead = i.bq(718253918);		
		
        #region Constructor
        /// <summary>
        /// The constructor is private and the instance is created once by the static initializer,
        /// so every caller shares the same cached settings and OnError subscribers.
        /// </summary>
        private RegistryController()
        {
        }
        /// <summary>
        /// Get the single instance for the RegistryController
        /// </summary>
        public static RegistryController Instance
        {
            get
            {
                return RegistryController.instance;
            }
        }
        #endregion

        #region Public Methods - Accessors
        /// <summary>
        /// Registry root
        /// </summary>
        public string RegistryRoot
        {
            get
            {
                // A null or empty root falls back to the application root on every read, and
                // nothing is stored. This getter does not update const_callInfoRegKey.
                if ( string.IsNullOrEmpty(registryRoot) )
                {
                    return DPRegistryController.ApplicationRegistryRoot;
                }
                return registryRoot;
            }
            set
            {
                registryRoot = value;
                // The private read and write helpers use const_callInfoRegKey, not registryRoot.
                // Setting the root here keeps the two in step.
                const_callInfoRegKey = registryRoot;
            }
        }

        /// <summary>
        /// Read a value from Current User registry
        /// </summary>
        /// <param name="key">key</param>
        /// <returns>string</returns>
        private string ReadCurrentUserValue(string key)
        {
			RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(const_callInfoRegKey);
            if (registryKey != null)
            {
                // A missing value is returned as empty, while a missing key returns null after
                // raising OnError. Callers can tell "key absent" from "value absent" only by this
                // difference.
                if (registryKey.GetValue(keyHead + key) != null)
                {
                    return registryKey.GetValue(keyHead + key).ToString();
                }
                return string.Empty;
            }
            // The exception is passed to OnError, not thrown. Without subscribers, the only sign
            // of failure is the null return.
            RaiseError(new ArgumentOutOfRangeException(key));
            return null;
        }

        /// <summary>
        /// Read a value from Local Machine registry
        /// </summary>
        /// <param name="key">key</param>
        /// <returns>string</returns>
        private string ReadLocalMachineValue(string key)
        {
			RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(const_callInfoRegKey);
            if (registryKey != null)
            {
                if (registryKey.GetValue(keyHead + key) != null)
                {
                    return registryKey.GetValue(keyHead + key).ToString();
                }
                return string.Empty;
            }
            RaiseError(new ArgumentOutOfRangeException(key));
            return null;
        }
   
        /// <summary>
        /// Write a value to Current User registry
        /// </summary>
        /// <param name="key">key</param>
        /// <param name="val">value</param>
        internal void WriteCurrentUserValue(string key, string val)
        {
            // When the root was never set, write calls fall back to the application root and store
            // it. Later current-user and local-machine reads then use that root too.
            if (string.IsNullOrEmpty(const_callInfoRegKey))
            {
                const_callInfoRegKey = DPRegistryController.ApplicationRegistryRoot;
            }

			// The key is opened for writing but not created, so writes under a root that does not
			// yet exist in current user only raise OnError.
			RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(const_callInfoRegKey, true);
			
            if (registryKey != null)
            {
                registryKey.SetValue(keyHead + key, val);
                return;
            }
            RaiseError(new ArgumentOutOfRangeException(key));
        }

        /// <summary>
        /// Write a value to Current User registry
        /// </summary>
        /// <param name="key">key</param>
        /// <param name="val">value</param>
        /// <param name="reg">Registry path</param>
        internal void WriteCurrentUserValue(string key, string val, string reg)
        {
			// CreateSubKey opens the key, or creates it along the whole path, so this overload
			// works on a fresh profile. Unlike the overload without a path, it does not touch
			// const_callInfoRegKey.
			RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(reg);
            if (registryKey != null)
            {
                registryKey.SetValue(keyHead + key, val);
                return;
            }
            RaiseError(new ArgumentOutOfRangeException(key));
        }

        /// <summary>
        /// Write a value to Local Machine registry
        /// </summary>
        /// <param name="key">key</param>
        /// <param name="val">value</param>
        internal void WriteLocalMachineValue(string key, string val)
        {
			// This writes under const_callInfoRegKey without the fallback used for current user.
			// If that field is still null, the call does not reach the registry.
			RegistryKey registryKey = Registry.LocalMachine.CreateSubKey(const_callInfoRegKey);
            if (registryKey != null)
            {
                registryKey.SetValue(keyHead + key, val);
                return;
            }
            RaiseError(new ArgumentOutOfRangeException(key));
        }

        /// <summary>
        /// Write a value to Local Machine registry
        /// </summary>
        /// <param name="key">key</param>
        /// <param name="val">value</param>
        /// <param name="reg">Registry path</param>
        internal void WriteLocalMachineValue(string key, string val, string reg)
        {
			RegistryKey registryKey = Registry.LocalMachine.CreateSubKey(reg);
            if (registryKey != null)
            {
                registryKey.SetValue(keyHead + key, val);
                return;
            }
            RaiseError(new ArgumentOutOfRangeException(key));
        }

        /// <summary>
        /// Read a value from Current User or Local Machine registry with default key name head.
        /// </summary>
        /// <param name="keyName">key</param>
		/// <param name="path">Registry path</param>
        /// <returns>string</returns>
        public string ReadRegistryKey(string keyName, string path)
        {
            string val;
            try
            {
                // Any exception from the current-user read, including one thrown by an OnError
                // handler, falls through to the local-machine read. A current-user key that is
                // missing does not throw: ReadRegistryKeyCU raises OnError and returns null, and
                // local machine is then tried.
                val = ReadRegistryKeyCU(keyName, path);
            }
            catch
            {
                // The local-machine read is not guarded, so an exception here reaches the caller.
                // A missing key still comes back as null after OnError is raised.
                return ReadRegistryKeyLM(keyName, path);
            }
            return val ?? ReadRegistryKeyLM(keyName, path);
        }

        /// <summary>
        /// Read a value from Current User registry with default key name head.
        /// </summary>
        /// <param name="keyName">key</param>		
		/// <param name="path">Registry path</param>
        /// <returns>string</returns>
        public string ReadRegistryKeyCU(string keyName, string path)
        {
			RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(path);
			
            if (registryKey != null)
            {
                if (registryKey.GetValue(keyHead + keyName) != null)
                {
                    return registryKey.GetValue(keyHead + keyName).ToString();
                }
                return string.Empty;
            }
            RaiseError(new ArgumentOutOfRangeException(keyName));
            return null;
        }

        /// <summary>
        /// Read a value from Local Machine registry with default key name head.
        /// </summary>
        /// <param name="keyName">key</param>
		/// <param name="path">Registry path</param>
        /// <returns>string</returns>
        public string ReadRegistryKeyLM(string keyName, string path)
        {
			RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(path);
			
            if (registryKey != null)
            {
                if (registryKey.GetValue(keyHead + keyName) != null)
                {
                    return registryKey.GetValue(keyHead + keyName).ToString();
                }
                return string.Empty;
            }
            RaiseError(new ArgumentOutOfRangeException(keyName));
            return null;
        }

        /// <summary>
        /// Fire error/exception event
        /// </summary>
        /// <param name="ex">Exception</param>
        private void RaiseError(Exception ex)
        {
            // The field is read twice. A handler removed on another thread between the check and
            // the call can leave the call using null.
            if (errorOccured != null)
            {
                errorOccured(ex);
            }
        }

        public void ResetRegistryCache()
        {
		}
		#endregion

        #region Public Methods - Other functions
        /// <summary>
        /// Get currently integrated security status
        /// </summary>
        public bool IntegratedSecurity
        {
            get
            {
                try
                {
                    // bool.Parse accepts only "True" or "False", ignoring case and surrounding
                    // white space. Empty, null or any other text is caught and gives false.
                    string val = ReadRegistryKey(RegistrySetting.IntegratedSecurity.ToString(), RegistryRoot);
                    this.integratedSecurity = bool.Parse(val);
                    return this.integratedSecurity;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Get login username
        /// </summary>
        public string UserName
        {
            get
            {
                try
                {
                    // User name, number and server are read again on every get. A missing key
                    // yields null, not empty, because ReadRegistryKey does not throw for it.
                    string val = ReadRegistryKey(RegistrySetting.UserName.ToString(), RegistryRoot);
                    this.userName = val;
                    return this.userName;
                }
                catch
                {
                    return string.Empty;
                }

            }
        }

        /// <summary>
        /// Retrieve login password
        /// </summary>
        public string Password
        {
            get
            {
                try
                {
                    // Password is read once and then cached. A null read, such as a missing key,
                    // is retried on the next get, but an empty string is kept. Later registry
                    // changes are not seen.
                    if (this.password == null)
                    {
                        string val = ReadRegistryKey(RegistrySetting.Password.ToString(), RegistryRoot);
                        this.password = val;
                    }
                    return this.password;
                }
                catch
                {
                    return string.Empty;
                }

            }
        }

        /// <summary>
        /// Retrieve station name
        /// </summary>
        public string StationName
        {
            get
            {
                try
                {
                    // Station name is cached the same way as the password. Once a non-null value
                    // is read, it stays for the life of the singleton.
                    if (this.stationName == null)
                    {
                        string val = ReadRegistryKey(RegistrySetting.StationName.ToString(), RegistryRoot);
                        this.stationName = val;
                    }
                    return this.stationName;
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Station number
        /// </summary>
        public string Number
        {
            get
            {
                try
                {
                    string val = ReadRegistryKey(RegistrySetting.Number.ToString(), RegistryRoot);
                    this.number = val;
                    return this.number;
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Retrieve server name
        /// </summary>
        public string Server
        {
            get
            {
                try
                {
                    string val = ReadRegistryKey(RegistrySetting.Server.ToString(), RegistryRoot);
                    server = val;
                    return server;
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Get station type, default set to ucInInPlugin.StationType.ThisComputer
        /// </summary>
        public ucInInPlugin.StationType StationType
        {
            get
            {
                try
                {
                    // Enum.Parse also accepts numeric text and names not defined in the enum.
                    // Null, empty or unmatched names throw and fall back to ThisComputer.
                    ucInInPlugin.StationType result = (ucInInPlugin.StationType)Enum.Parse(typeof(ucInInPlugin.StationType), ReadRegistryKey(RegistrySetting.StationType.ToString(), RegistryRoot));
                    this.stationType = result;
                    return this.stationType;
                }
                catch
                {
                    return ucInInPlugin.StationType.ThisComputer;
                }
            }
        }
        /// <summary>
        /// Get debug mode, default is false
        /// </summary>
        public bool DebugMode
        {
            get
            {
                try
                {
                    // Debug mode is read only from current user under const_callInfoRegKey, not
                    // through RegistryRoot. It therefore depends on the root having been set or on
                    // a write having filled in the fallback.
                    string debugValue = ReadCurrentUserValue(RegistrySetting.debug.ToString());
                    // Null, from a missing key, and empty, from a missing value, both mean false.
                    // Text that is not boolean is caught and gives false too.
                    if (!string.IsNullOrEmpty(debugValue))
                    {
                        this.debugMode = bool.Parse(debugValue);
                    }
                    else
                    {
                        this.debugMode = false;
                    }
                    return this.debugMode;
                }
                catch
                {
                    this.debugMode = false;
                    return this.debugMode;
                }
            }
        }
        #endregion
    }
}
