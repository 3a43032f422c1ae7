#region Using

using System;
using System.Windows.Forms;

#endregion

namespace ALVORIA.DorroNoWrapper2.SetupControl.Controller
{
    /// <summary>
    /// Description of UIController.
    /// </summary>
    public sealed class UIController
    {
        #region Properties

        public DorroNoCtrl2 CalloutTapi3Ctrl
        {
            get
            {
                return calloutTapi3Ctrl;
            }
            set
            {
                calloutTapi3Ctrl = value;
            }
        }

        /// <summary>
        /// Instance of the singleton.
        /// </summary>
        public static UIController Instance => instance;

        public TextBox LogBox { get; set; }

        /// <summary>
        /// Generic method that can read a string from AppSetting. returns defaultValue if valueID doesn't exist
        /// </summary>
        public string ReadAppSetting(string valueID, string defaultValue)
        {
            // AppSettings yields null for a missing key, and that null selects the default. An
            // entry that is present but empty is returned as it is.
            var value = System.Configuration.ConfigurationSettings.AppSettings[valueID];
            if (value == null)
            {
                return defaultValue;
            }
            return value;
        }

        #endregion


        #region public members

        public void CheckForDebugMode()
        {
            // The registry flag is only the fallback; a "debug" entry in the config file wins when
            // present. bool.ToString gives "True" or "False", so the comparison is done in lower
            // case.
            var readDebugMode = ReadAppSetting("debug", RegistryController.Instance.DebugMode.ToString());
            if (readDebugMode.ToLower().ToLower() == "true")
            {
                DebugMode = true;
            }
            else
            {
                DebugMode = false;
            }
        }

        public bool DebugMode { get; set; } = false;

        #endregion


        #region private members

        #region singleton stuff

        /// <summary>
        /// Constructor of UIController.
        /// </summary>
        private UIController()
        {
        }

        private static readonly UIController instance = new UIController();

        #endregion

        /// <summary>
        /// Write a dubug message to log window
        /// </summary>
        /// <param name="as_text">the "debug" message</param>
        public void DebugMsg(string as_text)
        {
            DebugMsg(as_text, false);
        }

        /// <summary>
        /// Write a dubug message to log window
        /// </summary>
        /// <param name="as_text">the "debug" message</param>
        /// <param name="ab_create"></param>
        public void DebugMsg(string as_text, bool ab_create)
        {
            // Logging must never throw into the caller, so every failure, including one in the
            // file write, is swallowed here.
            try
            {
                // Do not write if it's not required (set in .config file)
                if (!DebugMode)
                {
                    return;
                }
                // Show log to text box 
                if (LogBox != null)
                {
                    // The newest message goes on top, and the whole text is rebuilt on each call.
                    LogBox.Text = as_text + Environment.NewLine + LogBox.Text;
                }

                // get debug parameters
                var path = ReadAppSetting("AlvoriaDebugLogFilePath", RegistryController.Instance.InstallationPath);
                // An empty or missing path turns off the file log, while the text box has already
                // been written.
                if (path == null || path == string.Empty)
                {
                    return;
                }

                // write log
                try
                {
                    // The file name is appended directly, so the configured path must end with a
                    // directory separator.
                    path += @"logDebug.txt";
                    System.IO.FileStream fs = null;
                    // When ab_create is true the file is truncated and starts over; otherwise the
                    // entry is appended, and the file is created if it does not exist.
                    if (ab_create)
                    {
                        fs = new System.IO.FileStream(path, System.IO.FileMode.Create);
                    }
                    else
                    {
                        fs = new System.IO.FileStream(path, System.IO.FileMode.Append);
                    }
                    as_text = DateTime.Now.ToString("[dd.MM.yyyy,HH:mm:sss] ") + "- " + as_text;
                    var encoder = new System.Text.UTF8Encoding(true);
                    // Each entry begins with a line break, so entries are separated without a
                    // trailing newline.
                    var log = encoder.GetBytes("\r\n" + as_text);
                    if (fs != null)
                    {
                        fs.Write(log, 0, log.Length);
                        fs.Close();
                    }
                    else
                    {
                        throw new ArgumentNullException("ERR");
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

        /// <summary>
        /// Handel user relevant error and send error message to log window.
        /// </summary>
        /// <param name="msg">Message to be shown as error</param>
        public void ReportUserrelevantError(string msg)
        {
            // The message is logged before the modal box is shown, so the log has it even while
            // the box blocks.
            DebugMsg(msg);
            MessageBox.Show(msg, "Error");
        }

        /// <summary>
        /// Writes the message of an exception to the debug log.
        /// </summary>
        private void LogException(Exception ex)
        {
            // Only the message is logged; the stack trace and inner exceptions are dropped.
            DebugMsg(ex.Message);
        }

        private DorroNoCtrl2 calloutTapi3Ctrl;


        #endregion
    }
}
