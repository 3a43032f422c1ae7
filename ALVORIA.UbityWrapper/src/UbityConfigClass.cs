/*
 * Holds the Ubity plugin settings and copies them between these properties and the current user's
 * registry key, whose path comes from the call controller's ApplicationRegistryRoot. Loading and
 * saving both need UbityPluginIterfaceProp to be set, because CallController is reached through
 * it. The wrapper constructor sets it and loads at once, while the Instance singleton starts
 * without one.
 */
using Microsoft.Win32;
using ALVORIA.PluginInterfaces.Interfaces;
using System;
using System.Windows.Forms;

namespace ALVORIA.UbityWrapper
{
    public sealed class UbityConfigClass
    {
        public UbityConfigClass()
        {
        }

        /// <summary>
        /// Builds a separate, ready-loaded object; it is not the one returned by Instance.
        /// </summary>
        public UbityConfigClass(UbityWrapper wrapper)
        {
            this.UbityPluginIterfaceProp = wrapper;
            this.LoadConfigFromRegistry();
        }

        private static UbityConfigClass instance = null;
        private static readonly object padlock = new object();

        public static UbityConfigClass Instance
        {
            get
            {
                // The lock makes concurrent first reads create exactly one instance, built with
                // the parameterless constructor.
                lock (padlock)
                {
                    if (instance == null)
                    {
                        instance = new UbityConfigClass();
                    }
                    return instance;
                }
            }
        }
        private UbityWrapper _iUbityPluginInterface;

        public UbityWrapper UbityPluginIterfaceProp
        {
            get { return _iUbityPluginInterface; }
            set { _iUbityPluginInterface = value; }
        }

        /// <summary>
        /// Returns null until a wrapper is attached, so registry access stays unavailable until
        /// then.
        /// </summary>
        public IKDTeleHandler CallController
        {
            get
            {
                if (UbityPluginIterfaceProp != null)
                {
                    return this.UbityPluginIterfaceProp.CallController;
                }
                return null;
            }
        }

        public string Key { get; set; }
        public string Extension { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Server { get; set; }
        public string TimerFrequency { get; set; }
        /// <summary>
        /// Where the provider's web API answers; the setting UbityApiUrl points it elsewhere
        /// (e.g. at a stand-in on this machine).
        /// </summary>
        public string ApiUrl { get; set; } = "https://api.ubity.com";

        #region Load Save Registry

        /// <summary>
        /// When the key is missing, the properties keep their current values. When a value is
        /// missing, the fallback given here is used, for example TimerFrequency "5" and Extension
        /// "100". Any exception is swallowed, leaving the values read before it.
        /// </summary>
        internal void LoadConfigFromRegistry()
        {
            try
            {
                RegistryKey currentUserKey = Registry.CurrentUser.OpenSubKey(CallController.ApplicationRegistryRoot());
                if (!(currentUserKey is null))
                {
                    Key = currentUserKey.GetValue("UbityKey", "YOUR_UBITY_API_KEY").ToString();
                    Extension = currentUserKey.GetValue("UbityExtension", "100").ToString();
                    Server = currentUserKey.GetValue("UbityServer", "vgw9.ubity.com").ToString();
                    Username = currentUserKey.GetValue("UbityUsername", "").ToString();
                    Password = currentUserKey.GetValue("UbityPassword", "").ToString();
                    TimerFrequency = currentUserKey.GetValue("UbityTimerFrequency", "5").ToString();
                    // Passing the current ApiUrl as the fallback keeps the built-in address when
                    // no UbityApiUrl value is stored.
                    ApiUrl = currentUserKey.GetValue("UbityApiUrl", ApiUrl).ToString();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens the key writable; if it does not exist, nothing is written and no message is
        /// shown. ApiUrl is never written here. RegistryKey.SetValue rejects a null value, so a
        /// property that was never loaded stops the save partway.
        /// </summary>
        internal void SaveConfigToRegistry()
        {
            try
            {
                RegistryKey currentUserKey = Registry.CurrentUser.OpenSubKey(CallController.ApplicationRegistryRoot(), true);
                if (!(currentUserKey is null))
                {
                    currentUserKey.SetValue("UbityKey", Key);
                    currentUserKey.SetValue("UbityExtension", Extension);
                    currentUserKey.SetValue("UbityServer", Server);
                    currentUserKey.SetValue("UbityUsername", Username);
                    currentUserKey.SetValue("UbityPassword", Password);
                    currentUserKey.SetValue("UbityTimerFrequency", TimerFrequency);
                }
            }
            catch (Exception ex)
            {
                // The message box appears only in an interactive session; otherwise save errors
                // pass silently.
                if (Environment.UserInteractive)
                {
                    MessageBox.Show(ex.Message, "SaveConfigToRegistry");
                }
            }
        }

        #endregion Load Save Registry
    }
}
