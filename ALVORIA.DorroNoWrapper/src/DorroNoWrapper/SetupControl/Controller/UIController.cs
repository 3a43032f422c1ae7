/*
 * Holds UI-side state through one shared instance: a TextBox for log output, a DorroNoCtrl
 * reference and a debug flag. DebugMsg does nothing until the flag is on, which CheckForDebugMode
 * sets from the app config with the registry as fallback. Once it is on, DebugMsg prepends each
 * message to the TextBox and appends a timestamped line to ProviderLogging.txt.
 * ReportUserrelevantError logs a message and then shows it to the user.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.IO;

namespace ALVORIA.DorroNoWrapper.SetupControl.Controller
{
    public sealed class UIController
    {
        private static readonly UIController _instance = new UIController();

        private UIController()
        {
        }

        private TextBox _logBox;
        public DorroNoCtrl CalloutTapi3Ctrl
        {
            set { _calloutTapi3Ctrl = value; }
            get { return _calloutTapi3Ctrl; }
        }

        public static UIController Instance
        {
            get
            {
                return _instance;
            }
        }

        public TextBox LogBox
        {
            get
            {
                return _logBox;
            }
            set
            {
                _logBox = value;
            }
        }

        /// <summary>
        /// Returns the appSettings entry as stored, even when it is empty; only an absent key
        /// yields defaultValue.
        /// </summary>
        public string ReadAppSetting(string valueID, string defaultValue)
        {
            string val = System.Configuration.ConfigurationSettings.AppSettings[valueID];
            if (val == null)
            {
                return defaultValue;
            }
            else
            {
                return val;
            }
        }

        /// <summary>
        /// The registry flag is the fallback: its bool.ToString form, "True" or "False", is
        /// lowercased before the comparison. With no debugMode setting, a registry value of true
        /// turns debug output on, and a debugMode entry of "TRUE" does as well. The registry is
        /// read even when the setting exists, because the default argument is evaluated first.
        /// </summary>
        public void CheckForDebugMode()
        {
            if (this.ReadAppSetting("debugMode", RegistryController.Instance.DebugMode.ToString()).ToLower().ToLower() == "true")
            {
                DebugMode = true;
            }
            else
            {
                DebugMode = false;
            }
        }

        /// <summary>
        /// Starts false, so DebugMsg writes nothing until CheckForDebugMode or the setter turns it
        /// on.
        /// </summary>
        private bool _debugMode = false;
        public bool DebugMode
        {
            get
            {
                return _debugMode;
            }
            set
            {
                _debugMode = value;
            }
        }
        // write a debug msg to the logbox
        public void DebugMsg(string as_text)
        {
            DebugMsg(as_text, false);
        }
        private DorroNoCtrl _calloutTapi3Ctrl;
        // write a debug msg to the logbox and file
        public void DebugMsg(string as_text, bool ab_create)
        {
            // Every exception is swallowed, so logging never breaks the caller. ab_create true
            // truncates the file before writing, and false appends to it.
            try
            {
                if (!this.DebugMode)
                {
                    return;
                }
                if (this.LogBox != null)
                {
                    // The newest message is placed at the top of the box.
                    this.LogBox.Text = as_text + System.Environment.NewLine + this.LogBox.Text;
                }
                // The setting, or else the installation path from RegistryController, is used as a
                // prefix with "ProviderLogging.txt" appended and no separator added, so it must
                // end with one; for example, C:\Logs\ gives C:\Logs\ProviderLogging.txt.
                string ls_debugFile = ReadAppSetting("debugFile", RegistryController.Instance.InstallationPath);
                if ((ls_debugFile == null) || (ls_debugFile == string.Empty))
                {
                    return;
                }
                try
                {
                    ls_debugFile = ls_debugFile + "ProviderLogging.txt";

                    FileStream fs = null;
                    if (ab_create == true)
                    {
                        fs = new FileStream(ls_debugFile,
                                FileMode.Create);
                    }
                    else
                    {
                        fs = new FileStream(ls_debugFile,
                                FileMode.Append);
                    }

                    // hh is the 12-hour clock and there is no date, so morning and evening entries
                    // carry the same-looking times.
                    as_text = System.DateTime.Now.ToString("hh:mm:ss.fff") + ":  " + as_text;

                    // Each entry starts with CRLF rather than ending with it, so the file begins
                    // with an empty line; GetBytes emits no byte-order mark even with
                    // UTF8Encoding(true).
                    byte[] l_byte = new System.Text.UTF8Encoding(true).GetBytes("\r\n" + as_text);
                    if (fs != null)
                    {
                        fs.Write(l_byte, 0, l_byte.Length);
                        fs.Close();
                    }
                    else
                    {
                        throw new ArgumentNullException("Filestream is null...");
                    }
                }
                catch
                {
                }
            }
            catch
            {
            }
        }

        // write a debug msg to the logbox and file and show it to the user
        public void ReportUserrelevantError(string msg)
        {
            // The message is logged only in debug mode, but the message box is always shown.
            DebugMsg(msg);
            IAMessageBox.Show(msg, "Hinweis");
        }

        /// <summary>
        /// Logs only the exception message, without its type or stack trace.
        /// </summary>
        private void OnLogError(Exception ex)
        {
            DebugMsg(ex.Message);
        }
    }
}
