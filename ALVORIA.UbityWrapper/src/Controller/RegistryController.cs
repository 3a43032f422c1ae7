using System;
using Microsoft.Win32;

namespace ALVORIA.UbityWrapper.Controller
{
    /// <summary>
    /// Registry access methods
    /// </summary>
    public sealed class RegistryController
    {
        #region Variables

        /// <summary>
        /// Member names double as registry value names, because callers use ToString() on them as
        /// the key name.
        /// </summary>
        internal enum eRegKeys
        {
            UbityKey,
            UbityExtension,
            UbityCheckStatusFrequence,
            UbityInternalSIPFlag,
            UbitySIPUsername,
            UbitySIPPassword,
            UbitySIPServer,
        }

        private enum eRegStates
        {
            locked,
            free,
        }



        private string _ubityKey;
        private string _ubityExt;
        private string _ubityCheckStatusFreq;
        private string _ubitySIPUsername;
        private string _ubitySIPpassword;
        private string _ubitySIServer;

        #endregion Variables
        
        public string const_callInfoRegKey;
        public string const_tapiRegKey;

        /// <summary>
        /// Singleton pattern instance
        /// </summary>
        private static readonly RegistryController instance = new RegistryController();


        /// <summary>
        /// Error delegate type
        /// </summary>
        /// <param name="ex">Exception</param>
        public delegate void ErrorOccuredDelegate(Exception ex);


        /// <summary>
        /// Outgoing call delegate type
        /// </summary>
        /// <param name="itemGuid">Number guid</param>
        /// <param name="itemType">Number type</param>
        public delegate void OutgoingCallDelegate(string itemGuid, string itemType);


        /// <summary>
        /// Raised when registry controller caught an error
        /// </summary>
        public event ErrorOccuredDelegate OnError;





        /// <summary>
        /// Singleton pattern class constructor
        /// </summary>
        RegistryController() { }


        /// <summary>
        /// Gets a registry controller instance
        /// </summary>
        public static RegistryController Instance
        {
            get
            {
                // Return registry controller
                return instance;
            }
        }

        /// <summary>
        /// Every read goes to the registry under RegistryRoot; any exception, including a null
        /// RegistryRoot, yields an empty string instead of propagating.
        /// </summary>
        public string UbityKey
        {
            get
            {
                try
                {
                    string val = ReadRegistryKey(RegistryController.eRegKeys.UbityKey.ToString(), RegistryRoot);
                    _ubityKey = val;
                    return _ubityKey;
                }
                catch
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Setting the root also redirects every overload without a path argument, since they all
        /// use const_callInfoRegKey.
        /// </summary>
        public string RegistryRoot
        {
            get { return this.registryRoot; }
            set
            {
                this.registryRoot = value;
                const_callInfoRegKey = registryRoot;
            }
        }
        
        private string registryRoot;


        /// <summary>
        /// Reads a value from the currently logged on telefone subkey HKCU - assumes one user can be logged on
        /// </summary>
        /// <param name="keyName">The subkey to be read from the currently logged on user tapi regkey</param>
        private string ReadRegistryKey(string keyName)
        {
            // Try to open a subkey which starts current telefone active call regkey path
            RegistryKey current_subkey = Registry.CurrentUser.OpenSubKey(const_callInfoRegKey);

            // Have our subkey
            if (current_subkey != null)
            {
                // That key is always a string data type
                if (current_subkey.GetValue(keyName) != null) return current_subkey.GetValue(keyName).ToString();

                // No data value
                return string.Empty;
            }

            // A missing subkey is reported through OnError and returns null, while a missing value
            // returns an empty string, so callers can tell the two apart.
            RaiseOnError(new ArgumentOutOfRangeException(keyName));
            return null;
        }


        
        /// <summary>
        /// Reads a value from the Local Machine registry
        /// </summary>
        /// <param name="keyName">key name</param>
        /// <returns>String</returns>
        private string ReadRegistryKeyLM(string keyName)
        {
            // Try to open a subkey which starts current telefone active call regkey path
            RegistryKey current_subkey = Registry.LocalMachine.OpenSubKey(const_callInfoRegKey);

            // Have our subkey
            if (current_subkey != null)
            {
                // That key is always a string data type
                if (current_subkey.GetValue(keyName) != null) return current_subkey.GetValue(keyName).ToString();

                // No data value
                return string.Empty;
            }

            // As with the HKCU read, null means the key itself is absent and an empty string means
            // the value is absent.
            RaiseOnError(new ArgumentOutOfRangeException(keyName));
            return null;
        }

        

        /// <summary>
        /// Writes a value to the registry
        /// </summary>
        /// <param name="keyName">The subkey to be written from the currently logged on user tapi regkey</param>
        /// <param name="inValue">Value to be written</param>
        internal void WriteRegistryKey(string keyName, string inValue)
        {
            // Try to open a subkey which starts current telefone active call regkey path
            RegistryKey current_subkey = Registry.CurrentUser.CreateSubKey(const_callInfoRegKey);

            // Have our subkey
            if (current_subkey != null)
            {
                // Values are always stored as strings; CreateSubKey creates the path if it is
                // absent, so the error branch is reached only when the call returns null.
                current_subkey.SetValue(keyName, inValue);

                return;
            }

            RaiseOnError(new ArgumentOutOfRangeException(keyName));
        }


        /// <summary>
        /// Writes a value to the registry
        /// </summary>
        /// <param name="keyName">The subkey to be written from the currently logged on user tapi regkey</param>
        /// <param name="inValue">Value to be written</param>
        /// <param name="path">path</param>
        internal void WriteRegistryKey(string keyName, string inValue, string path)
        {

            // Writes under the given path in HKCU regardless of RegistryRoot.
            RegistryKey current_subkey = Registry.CurrentUser.CreateSubKey(path);

            // Have our subkey
            if (current_subkey != null)
            {
                current_subkey.SetValue(keyName, inValue);

                return;
            }

            RaiseOnError(new ArgumentOutOfRangeException(keyName));
        }

        /// <summary>
        /// Writes a value to the registry
        /// </summary>
        /// <param name="keyName">The subkey to be written from the currently logged on user tapi regkey</param>
        /// <param name="inValue">Value to be written</param>
        internal void WriteRegistryKeyLM(string keyName, string inValue)
        {
            // Try to open a subkey which starts current telefone active call regkey path
            RegistryKey current_subkey = Registry.LocalMachine.CreateSubKey(const_callInfoRegKey);

            // Have our subkey
            if (current_subkey != null)
            {
                // Writing under HKLM normally needs administrative rights; without them
                // CreateSubKey throws rather than returning null, so OnError is not raised.
                current_subkey.SetValue(keyName, inValue);

                return;
            }

            RaiseOnError(new ArgumentOutOfRangeException(keyName));
        }


        /// <summary>
        /// Writes a value to the registry
        /// </summary>
        /// <param name="keyName">The subkey to be written from the currently logged on user tapi regkey</param>
        /// <param name="inValue">Value to be written</param>
        /// <param name="path">path</param>
        internal void WriteRegistryKeyLM(string keyName, string inValue, string path)
        {

            // Same as the HKCU overload but under LocalMachine; the path argument bypasses
            // RegistryRoot.
            RegistryKey current_subkey = Registry.LocalMachine.CreateSubKey(path);

            // Have our subkey
            if (current_subkey != null)
            {
                current_subkey.SetValue(keyName, inValue);

                return;
            }

            RaiseOnError(new ArgumentOutOfRangeException(keyName));
        }






        /// <summary>
        /// Reads a value from the currently logged on telefone subkey HKCU - assumes one user can be logged on
        /// </summary>
        /// <param name="keyName">The subkey to be read from the currently logged on user tapi regkey</param>
        /// <param name="path">Registry path</param>
        public string ReadRegistryKey(string keyName, string path)
        {
            // Try to open a subkey which starts current telefone active call regkey path
            RegistryKey current_subkey = Registry.CurrentUser.OpenSubKey(path);

            // Have our subkey
            if (current_subkey != null)
            {
                // That key is always a string data type
                if (current_subkey.GetValue(keyName) != null) return current_subkey.GetValue(keyName).ToString();

                // No data value
                return string.Empty;
            }

            // Public read used by the properties above; reports a missing path through OnError and
            // returns null.
            RaiseOnError(new ArgumentOutOfRangeException(keyName));
            return null;
        }

        /// <summary>
        /// Reads a value from the Local Machine registry
        /// </summary>
        /// <param name="keyName">key name</param>
        /// <param name="path">path</param>
        /// <returns>String</returns>
        public string ReadRegistryKeyLM(string keyName, string path)
        {
            // Try to open a subkey which starts current telefone active call regkey path
            RegistryKey current_subkey = Registry.LocalMachine.OpenSubKey(path);

            // Have our subkey
            if (current_subkey != null)
            {
                // That key is always a string data type
                if (current_subkey.GetValue(keyName) != null) return current_subkey.GetValue(keyName).ToString();

                // No data value
                return string.Empty;
            }

            // Returns null when the LocalMachine path is absent, after reporting it through
            // OnError.
            RaiseOnError(new ArgumentOutOfRangeException(keyName));
            return null;
        }

 

        /// <summary>
        /// Raises error event
        /// </summary>
        /// <param name="ex">Exception</param>
        private void RaiseOnError(Exception ex)
        {
            // With no subscriber the error is dropped silently, and the caller only sees the null
            // return.
            if (OnError != null) OnError(ex);
        }


        /// <summary>
        /// Reset the registry access cache
        /// </summary>
        public void ResetRegistryCache()
        {
        }
    }
}
