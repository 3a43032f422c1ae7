/*
 * Holds one shared instance for logging and for dialing support in a Windows Forms app. Log
 * entries go to an optional text box, newest first, and are appended as RTF fragments to logs.rtf
 * in a configured folder, but only while the logging flag is on. That flag is set by
 * RefreshLoggingFlag, from app settings or from the debug value of the Settings singleton. The
 * phone helpers strip bracket characters, map a leading "+" to "011", and then rewrite the number
 * with the exit code, country code and dial prefix taken from Settings. Errors are mostly logged
 * or shown in message boxes rather than thrown.
 */
using System;
using System.Windows.Forms;
using System.Configuration;
using System.Text;
using System.Threading;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.Titan;
using ALVORIA.CrmDataProvider.Titan.Settings;
using ALVORIA.DorroNoWrapper;
using System.IO;
using System.Diagnostics;
using System.Reflection;


public sealed partial class DiagnosticLog {
    /// <summary>
    /// Created once when the type is first used; the private constructor stops any other instance
    /// from being made.
    /// </summary>
    private static readonly DiagnosticLog singelton = new DiagnosticLog();
    private TextBox logControl;
    private bool _traceOnOff = false;
    private bool _isLoggingEnabled = false;
    private DorroNoCtrl _DorroNoCtrl;

    /// <summary>
    /// A public field created together with the single instance, so every caller shares one
    /// connection object.
    /// </summary>
    public ManagedConnection Connection = ManagedConnection.GetManagedConnection(eProduct.PinnacleChat, eProductType.Partial);
    private string _assemblyFullName = string.Empty;

    private DiagnosticLog() {

    }

    public DorroNoCtrl GetTeleControl() {
        return _DorroNoCtrl;
    }

    public void SetTeleControl(DorroNoCtrl teleCtrl) {
        _DorroNoCtrl = teleCtrl;
    }


    public string GetAssemblyName() {
        if ((_assemblyFullName == null) || (_assemblyFullName.Length == 0)) {
            // The name is computed on the first call and reused after that.
            _assemblyFullName = Assembly.GetExecutingAssembly().FullName;
        }

        return _assemblyFullName;
    }


    public bool IsTraceEnabled() {
        return _traceOnOff;
    }

    public void SetTraceEnabled(bool traceOn) {
        _traceOnOff = traceOn;
    }


    public bool TryCreateDirectory(string directoryName) {
        bool success = false;
        try {
            Directory.CreateDirectory(directoryName);
            success = true;
        } catch (Exception exc) {
            IAMessageBox.Show(exc.Message);
        }
        return (success);
    }


    public static DiagnosticLog Instance() {
        return singelton;
    }



    public TextBox GetLogTextBox() {
        return logControl;
    }

    public void SetLogTextBox(TextBox textBox) {
        logControl = textBox;
    }


    public string GetSetting(string param, string defValue) {
        // Reads from the application's appSettings section; a missing key returns defValue.
        string ret = ConfigurationSettings.AppSettings[param];
        if (ret == null)
            return defValue;
        return ret;
    }


    public void RefreshLoggingFlag() {
        // The configured value overrides the default taken from Settings; any text other than
        // "true", in any letter case, turns logging off.
        string setting = GetSetting("Logging Enabled", Settings.GetInstance().GetDebug().ToString()).ToLower();
        if (setting.ToLower() == "true")
            SetLoggingEnabled(true);
        else
            SetLoggingEnabled(false);
    }


    public bool IsLoggingEnabled() {
        return _isLoggingEnabled;
    }

    public void SetLoggingEnabled(bool enabled) {
        _isLoggingEnabled = enabled;
    }


    public void Log(string msg) {
        WriteLog(msg, false);
    }


    public void WriteLog(string msg, bool bcreateOverwrite) {

        try {
            // The outer try makes logging swallow every failure, so a write error never reaches
            // the caller.
            if (!IsLoggingEnabled())
                return;

            if (GetLogTextBox() != null) {
                // New messages are put in front of the old text, so the newest entry is shown at
                // the top.
                GetLogTextBox().Text = msg + Environment.NewLine + GetLogTextBox().Text;
            }

            string strPath = GetSetting("LogFilePath", Settings.GetInstance().GetPath());
            // With no folder configured, the message only goes to the text box.
            if (strPath == null || strPath == string.Empty)
                return;

            try {
                strPath = strPath + "\\logs.rtf";
                FileStream fsout = null;

                // When bcreateOverwrite is true, logs.rtf is cleared and starts over; otherwise
                // the entry is added at the end.
                if (bcreateOverwrite) {
                    fsout = new FileStream(strPath, FileMode.Create);
                } else {
                    fsout = new FileStream(strPath, FileMode.Append);
                }

                msg = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss") + "|" + msg;
                // Each entry is written as its own RTF header fragment, followed by \par and a
                // newline, after a timestamp in the form "MM/dd/yyyy HH:mm:ss|".
                Byte[] by = new System.Text.UTF8Encoding(true).GetBytes(@"{\rtf1\ansi\ansicpg1252 " + msg + @"\par" + Environment.NewLine);
                if (fsout != null) {
                    fsout.Write(by, 0, by.Length);
                    fsout.Close();
                } else {
                    throw new ArgumentNullException("FileStream");
                }
            } catch {
                // ignored

            }

        } catch {
            // ignored
        }
    }


    public void OpenUrl(string url) {
        try {
            Process.Start("IExplore", url);
        } catch (Exception e) {
            MessageBox.Show(e.Message, url);
        }
    }


    /// <summary>
    /// For example, with exit code "011", country code "44" and dial prefix "9", "+44(20)79"
    /// becomes "011442079", then "+442079", then "2079", and the result is "92079".
    /// </summary>
    public string NormalizePath(string Number) {
        Number = CleanUpPhoneNo(Number);

        string PhoneCountryCode = Settings.GetInstance().GetInstallDir();
        string PhoneDialPrefix = Settings.GetInstance().GetInstallVersion();
        string PhoneExitCode = Settings.GetInstance().GetInstallPath();

        string contactNumber = Number;
        // A leading exit code is turned back into "+" so that the country code check below can
        // match it.
        if (PhoneExitCode.Length > 0 && contactNumber.Length >= PhoneExitCode.Length && contactNumber.Substring(0, PhoneExitCode.Length) == PhoneExitCode) {
            contactNumber = contactNumber.Substring(PhoneExitCode.Length);
            contactNumber = "+" + contactNumber;
        }

        if (PhoneCountryCode.Length > 0) {
            // A country code stored without "+" is given one so that it matches the form produced
            // by the step above.
            if (PhoneCountryCode.Substring(0, 1) != "+")
                PhoneCountryCode = "+" + PhoneCountryCode;

            if (contactNumber.Length >= PhoneCountryCode.Length && contactNumber.Substring(0, PhoneCountryCode.Length) == PhoneCountryCode)
                contactNumber = contactNumber.Substring(PhoneCountryCode.Length);
        }

        return PhoneDialPrefix + contactNumber;
    }

    private string CleanUpPhoneNo(string srcPhoneNo) {
        string strDestination = string.Empty;

        strDestination = srcPhoneNo.Replace(")", string.Empty);
        strDestination = strDestination.Replace("(", string.Empty);
        strDestination = strDestination.Replace("]", string.Empty);
        strDestination = strDestination.Replace("[", string.Empty);
        strDestination = strDestination.Replace("}", string.Empty);
        strDestination = strDestination.Replace("{", string.Empty);

        // Expects a non-empty number, because Substring(0, 1) throws on an empty string; a leading
        // "+" becomes the "011" exit code.
        if (strDestination.Substring(0, 1) == "+")
            strDestination = "011" + strDestination.Substring(1);

        return strDestination;
    }

    public bool TryProcessItem(string phoneNo, bool areaCode) {

        string strContactNumber;
        strContactNumber = Utils.GetValueFromDestinationString(phoneNo, ";");

        try {
            // An empty extracted number returns false without logging.
            if (strContactNumber.Length > 0) {
                if (areaCode == true) {
                    strContactNumber = CleanUpPhoneNo(strContactNumber);
                    // Only numbers longer than the configured minimum length are normalized;
                    // shorter numbers stay as they are after bracket removal.
                    if (Settings.GetInstance().GetMinNumLen() < strContactNumber.Length)
                        strContactNumber = NormalizePath(strContactNumber);
                }

                if (DiagnosticLog.Instance().IsLoggingEnabled()) {
                    DiagnosticLog.Instance().Log("NumberToDial[" + phoneNo + "] " + "FormattedNo[" + strContactNumber);
                }

                Settings.GetInstance().GetLineName();

                return true;
            }
        } catch (Exception ex) {
            // Any exception is logged and the method returns false.
            Log("Dial Failed " + ex.Message);
        }
        return false;
    }

    public void ShowMessage(string strMsg) {
        Log(strMsg);
        IAMessageBox.Show(strMsg, "CTI Dial NG Error");
    }


    public void RunInThread(ThreadStart baseClass) {

        // Each call starts a separate, named thread and returns without waiting for it.
        new Thread(baseClass) {
            Name = "CTI Dial NG " + baseClass.ToString()
        }.Start();
    }


    private void catchOnce(Exception exp) {
        Log(exp.Message);
    }
}
