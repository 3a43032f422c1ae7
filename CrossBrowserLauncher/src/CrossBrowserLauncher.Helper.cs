using Microsoft.Win32;
using System;
using ALVORIA.CrmDataProvider.DPController;

namespace CrossBrowserLauncher
{
    /// <summary>
    /// base class
    /// </summary>
    public abstract class Product
    {
        /// <summary>
        /// Receives the full link or command from args[0].
        /// </summary>
        public abstract void Perform(string parameter);

        /// <summary>
        /// method to initialize the debug mode
        /// </summary>
        public abstract void InitializeDebugging();

        /// <summary>
        /// Gets the prefix for the url for instance "mdl"
        /// </summary>
        /// <value>The prefix.</value>
        public abstract string UrlPrefix { get; }

        /// <summary>
        /// Turns the incoming parameter into the URL the product opens.
        /// </summary>
        public abstract string PrepareUrl(string parameter);

        #region public  props

        /// <summary>
        /// Gets or sets the product name.
        /// </summary>
        /// <value>The product name.</value>
        public string ProductName { get; set; }

        /// <summary>
        /// determines whether debugging should be enabled
        /// </summary>
        /// <value><c>true</c> if [debugging enabled]; otherwise, <c>false</c>.</value>
        public bool DebuggingEnabled
        {
            // The user setting wins: HKCU "debug" is used whenever present, and HKLM only when
            // HKCU has no value.
            get
            {
                RegistryKey rKeyLocalMachine = Registry.LocalMachine.OpenSubKey(DPRegistryController.ApplicationRegistryRoot, false);
                RegistryKey rKeyCurrentUser = Registry.CurrentUser.OpenSubKey(DPRegistryController.ApplicationRegistryRoot, false);
                string valueLocalMachine = "";

                if (rKeyCurrentUser != null)
                {
                    // Despite the variable name, this reads the current-user key.
                    valueLocalMachine = (string)rKeyCurrentUser.GetValue("debug", "NOTFOUND");
                    if (valueLocalMachine != "NOTFOUND")
                    {
                        // Convert.ToBoolean accepts only "True" or "False" in any case; any other
                        // string, such as "1", throws FormatException.
                        return Convert.ToBoolean(valueLocalMachine);
                    }
                }
                if (rKeyLocalMachine != null)
                {
                    valueLocalMachine = (string)rKeyLocalMachine.GetValue("debug", "NOTFOUND"); ;
                    if (valueLocalMachine != "NOTFOUND")
                    {

                        return Convert.ToBoolean(valueLocalMachine);
                    }
                }

                // With no key and no value in either hive, debugging is off.
                return false;
            }
        }

        #endregion public  props

        /// <summary>
        /// A non-virtual overload with no parameter that always returns an empty string; it is
        /// unrelated to the abstract PrepareUrl(string).
        /// </summary>
        public string PrepareUrl()
        {
            return "";
        }
    }
}
