/*
 * Reads and writes string values in the current-user and local-machine registry hives through one
 * shared instance. Setting RegistryRoot also sets const_callInfoRegKey, the subkey used by the
 * write and private read overloads that take no path, so it must be set before those are called. A
 * read returns the value as text, an empty string when the value is absent, or null when the
 * subkey cannot be opened. When a read cannot open its subkey, or CreateSubKey returns null on a
 * write, an ArgumentOutOfRangeException carrying the value name goes to OnError subscribers
 * instead of being thrown.
 */
using System;
using Microsoft.Win32;

namespace ALVORIA.SIPClientWrapper.SetupControl
{
    /// <summary>
    /// Contains function definitions relating to the regitry control
    /// </summary>
    public sealed class RegistryController 
    {

        public delegate void OutgoingCallDelegate(string itemGuid, string itemType);
        public delegate void ErrorOccuredDelegate(Exception ex);

#pragma warning disable IDE1006 // Naming Styles
        /// <summary>
        /// Receives the failures passed to RaiseOnError; with no subscriber they are dropped, and
        /// only a read's null return shows them.
        /// </summary>
        public event RegistryController.ErrorOccuredDelegate OnError;
        /// <summary>
        /// Subkey path, relative to the hive, that the path-less overloads use; RegistryRoot
        /// overwrites it each time it is assigned.
        /// </summary>
        public string const_callInfoRegKey;
        public string const_tapiRegKey;
#pragma warning restore IDE1006 // Naming Styles
        internal enum eRegKeys
        {
            Username = 0,
            Password = 1,
            Domain = 2,
            Proxy = 3,
            RegistrationRequired = 4,
            TransportType = 5,
            SRTPmode = 6,
            AutoDetectNAT = 7,
            NATTraversal = 8,
            STUNServer = 9
        }

        /// <summary>
        /// Built once when the class is first used; the private constructor keeps other code from
        /// making more, so all callers share one root and one set of OnError subscribers.
        /// </summary>
        private static readonly RegistryController instance = new RegistryController();
        private string registryRoot;

        private RegistryController()
        {
        }
        public static RegistryController Instance
        {
            get
            {
                return instance;
            }
        }

        public string RegistryRoot
        {
            get { return registryRoot; }
            set
            {
                // The assignment also redirects later path-less calls: with "Software\X" assigned,
                // WriteRegistryKey("A", "1") stores A under HKEY_CURRENT_USER\Software\X.
                registryRoot = value;
                this.const_callInfoRegKey = registryRoot;
            }
        }

        /// <summary>
        /// Opens the subkey read-only under HKEY_CURRENT_USER; callers must tell null (subkey
        /// missing, OnError raised) apart from empty (value missing).
        /// </summary>
        public string ReadRegistryKey(string keyName, string path)
        {
            object distObject;
            RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(path);
            if (registryKey != null)
            {
                distObject = registryKey.GetValue(keyName);
                if (distObject != null)
                {
                    return distObject.ToString();
                }
                return string.Empty;
            }
            this.RaiseOnError(new ArgumentOutOfRangeException(keyName));
            return null;
        }

        /// <summary>
        /// Same three outcomes as ReadRegistryKey, but under HKEY_LOCAL_MACHINE.
        /// </summary>
        public string ReadRegistryKeyLM(string keyName, string path)
        {
            object distObject;
            RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(path);
            if (registryKey != null)
            {
                distObject = registryKey.GetValue(keyName);
                if (distObject != null)
                {
                    return distObject.ToString();
                }
                return string.Empty;
            }
            this.RaiseOnError(new ArgumentOutOfRangeException(keyName));
            return null;
        }

        public void ResetRegistryCache()
        {
        }

        /// <summary>
        /// CreateSubKey opens the subkey or creates it with any missing parents, so the error
        /// branch runs only if it returns null; the string argument is stored as a string value.
        /// </summary>
        internal void WriteRegistryKey(string keyName, string inValue)
        {
            RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(this.const_callInfoRegKey);
            if (registryKey != null)
            {
                registryKey.SetValue(keyName, inValue);
                return;
            }
            this.RaiseOnError(new ArgumentOutOfRangeException(keyName));
        }

        internal void WriteRegistryKey(string keyName, string inValue, string path)
        {
            RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(path);
            if (registryKey != null)
            {
                registryKey.SetValue(keyName, inValue);
                return;
            }
            this.RaiseOnError(new ArgumentOutOfRangeException(keyName));
        }

        /// <summary>
        /// Writing under HKEY_LOCAL_MACHINE commonly needs elevated rights; an access exception
        /// from CreateSubKey reaches the caller, not OnError.
        /// </summary>
        internal void WriteRegistryKeyLM(string keyName, string inValue)
        {
            RegistryKey registryKey = Registry.LocalMachine.CreateSubKey(this.const_callInfoRegKey);
            if (registryKey != null)
            {
                registryKey.SetValue(keyName, inValue);
                return;
            }
            this.RaiseOnError(new ArgumentOutOfRangeException(keyName));
        }

        internal void WriteRegistryKeyLM(string keyName, string inValue, string path)
        {
            RegistryKey registryKey = Registry.LocalMachine.CreateSubKey(path);
            if (registryKey != null)
            {
                registryKey.SetValue(keyName, inValue);
                return;
            }
            this.RaiseOnError(new ArgumentOutOfRangeException(keyName));
        }

        /// <summary>
        /// Same outcomes as the public reader, with the path taken from const_callInfoRegKey.
        /// </summary>
        private string ReadRegistryKey(string keyName)
        {
            object distObject;
            RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(this.const_callInfoRegKey);
            if (registryKey != null)
            {
                distObject = registryKey.GetValue(keyName);
                if (distObject != null)
                {
                    return distObject.ToString();
                }
                return string.Empty;
            }
            this.RaiseOnError(new ArgumentOutOfRangeException(keyName));
            return null;
        }

        private string ReadRegistryKeyLM(string keyName)
        {
            object distObject;
            RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(this.const_callInfoRegKey);
            if (registryKey != null)
            {
                distObject = registryKey.GetValue(keyName);
                if (distObject != null)
                {
                    return distObject.ToString();
                }
                return string.Empty;
            }
            this.RaiseOnError(new ArgumentOutOfRangeException(keyName));
            return null;
        }

        /// <summary>
        /// Invokes OnError only when it has subscribers, so the failure paths never throw from
        /// here.
        /// </summary>
        private void RaiseOnError(Exception ex)
        {
            if (this.OnError != null)
            {
                this.OnError(ex);
            }
        }

        private enum eRegStates
        {
            locked,
            free
        }
    }
}
