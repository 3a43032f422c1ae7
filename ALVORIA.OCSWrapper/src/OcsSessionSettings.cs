/*
 * Holds one user's session settings for a UCC API wrapper: identity details, server connection
 * values, flags and the chosen audio capture and render devices. Values are loaded from a per-user
 * registry key whose path comes from the call controller, or filled from directory searches on the
 * current Windows user. SaveSettingsAndRestart writes them back to that key, then shuts the
 * wrapper down and initializes it again. FindMediaDevices turns the device ids read from the
 * registry into device objects taken from the media device manager. WriteLog sends progress and
 * errors to the call controller's debug output and to the config panel's log box.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using Microsoft.Win32;
using System.Threading;
using System.DirectoryServices;
using System.Linq;
using Microsoft.Office.Interop.UccApi;
using ALVORIA.OCSWrapper;
using ALVORIA.PluginInterfaces.Interfaces;

internal sealed class OcsSessionSettings
{
    private string userName;
    private string profileName;
    private string department;
    private string groupNames;
    private string serverName;
    private string phoneNumber;
    private string emailAddress;
    private string serverPort;
    private string location;
    private string manager;
    private OCSWrapper wrapper;
    /// <summary>
    /// Resolved by FindMediaDevices from audio capture devices whose Id equals primaryDeviceId;
    /// SaveSettingsAndRestart stores its Id.
    /// </summary>
    private IUccMediaDevice primaryDevice;
    private IUccMediaDevice secondaryDevice;
    /// <summary>
    /// Ids read from the registry; they only become device objects when FindMediaDevices finds a
    /// device with the same Id.
    /// </summary>
    private string secondaryDeviceId = string.Empty;
    private string primaryDeviceId = string.Empty;
    /// <summary>
    /// Set by LoadUserInfo or the IsInitialized setter, not by LoadRegistrySettings; while it is
    /// false, SaveSettingsAndRestart only logs and writes nothing.
    /// </summary>
    private bool isInitialized;
    private bool isEnabled;
    private bool isRegistered;
    private bool autoLogin;
    private string serviceUrl;
    private string realm;
    private string endpoint;
    /// <summary>
    /// Optional target for WriteLog; SaveSettingsAndRestart also calls RaisePluginUpdated on it, so
    /// a null panel there throws, the catch logs it, and the restart is skipped.
    /// </summary>
    private ucOCSConfigGUI configPanel;
    private bool loggingEnabled;

    /// <summary>
    /// The wrapper is stored before loading because LoadRegistrySettings gets the registry root
    /// through TeleHandler(), which goes through the wrapper.
    /// </summary>
    public OcsSessionSettings(OCSWrapper ORoot)
    {
        this.wrapper = ORoot;
        this.LoadRegistrySettings();
    }

    /// <summary>
    /// Leaves wrapper null, so TeleHandler() and anything that uses it throw a
    /// NullReferenceException until a wrapper is set; WriteLog checks for this first.
    /// </summary>
    public OcsSessionSettings()
    {
    }

    /// <summary>
    /// Each setting is exposed as a pair of same-named methods, a getter and a one-argument setter,
    /// which read or write the field directly without validation.
    /// </summary>
    public string UserName()
    {
        return this.userName;
    }

    public void UserName(string Value)
    {
        this.userName = Value;
    }

    public string ProfileName()
    {
        return this.profileName;
    }

    public void ProfileName(string Value)
    {
        this.profileName = Value;
    }

    public string Department()
    {
        return this.department;
    }

    public void Department(string Value)
    {
        this.department = Value;
    }

    public string GroupNames()
    {
        return this.groupNames;
    }

    public void GroupNames(string Value)
    {
        this.groupNames = Value;
    }

    public string ServerName()
    {
        return this.serverName;
    }

    public void ServerName(string Value)
    {
        this.serverName = Value;
    }

    public string PhoneNumber()
    {
        return this.phoneNumber;
    }

    public void PhoneNumber(string Value)
    {
        this.phoneNumber = Value;
    }

    public string EmailAddress()
    {
        return this.emailAddress;
    }

    public void EmailAddress(string Value)
    {
        this.emailAddress = Value;
    }

    public string ServerPort()
    {
        return this.serverPort;
    }

    public void ServerPort(string Value)
    {
        this.serverPort = Value;
    }

    public string Location()
    {
        return this.location;
    }

    public void Location(string Value)
    {
        this.location = Value;
    }

    public string Manager()
    {
        return this.manager;
    }

    public void Manager(string Value)
    {
        this.manager = Value;
    }

    public OCSWrapper Wrapper()
    {
        return this.wrapper;
    }

    public void Wrapper(OCSWrapper Value)
    {
        this.wrapper = Value;
    }

    public IUccMediaDevice PrimaryDevice()
    {
        return this.primaryDevice;
    }

    public void PrimaryDevice(IUccMediaDevice Value)
    {
        this.primaryDevice = Value;
    }

    public IUccMediaDevice SecondaryDevice()
    {
        return this.secondaryDevice;
    }

    public void SecondaryDevice(IUccMediaDevice Value)
    {
        this.secondaryDevice = Value;
    }

    /// <summary>
    /// Needs the wrapper's sessions to exist, since GetSessions() is dereferenced before the null
    /// check on the device manager; any failure is logged and swallowed.
    /// </summary>
    internal void FindMediaDevices()
    {
        try
        {
            // When GetMediaDeviceManager() is null, no device is resolved and both devices keep their earlier values.
            if (this.wrapper.GetSessions().GetMediaDeviceManager() != null)
            {
                // Init Microphone
                foreach (IUccMediaDevice device in this.wrapper.GetSessions().GetMediaDeviceManager().GetDevices(UCC_MEDIA_TYPES.UCCMT_AUDIO, UCC_MEDIA_DIRECTIONS.UCCMD_CAPTURE))
                {
                    // The first device with a matching Id wins; if none matches, the field keeps
                    // its previous value, which is null on a fresh instance.
                    if (device.Id == this.primaryDeviceId)
                    {
                        this.primaryDevice = device;
                        break;
                    }
                }

                // Init speaker
                foreach (IUccMediaDevice device in this.wrapper.GetSessions().GetMediaDeviceManager().GetDevices(UCC_MEDIA_TYPES.UCCMT_AUDIO, UCC_MEDIA_DIRECTIONS.UCCMD_RENDER))
                {
                    if (this.secondaryDeviceId == device.Id)
                    {
                        this.secondaryDevice = device;
                        break;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // A failure after the capture loop leaves primaryDevice updated and secondaryDevice
            // unchanged.
            this.WriteLog(StringLookup.bu(544021796) + ex.Message + StringLookup.bu(544017747) + ex.StackTrace, ex);
        }
    }

    /// <summary>
    /// Returns a directory property of the current Windows user, minus its first four characters,
    /// or an empty string on any failure.
    /// </summary>
    internal string LookupEmailAddress()
    {
        string mail;
        try
        {
            string username = Environment.UserName;
            // The searcher uses its default search root; the filter is a format string with the
            // user name inserted, and only one property is loaded to keep the result small.
            DirectorySearcher ds = new DirectorySearcher()
            {
                Filter = string.Format(StringLookup.bu(544021768), username),
                PropertiesToLoad = { StringLookup.bu(544021223) }
            };
            // FindOne returns null when nothing matches, and [0] throws when the property has no
            // values; both exceptions, and Remove on a value shorter than four characters, land in
            // the catch. A 20-character value yields its last 16.
            mail = ds.FindOne().Properties[StringLookup.bu(544021223)][0].ToString().Remove(0, 4);
        }
        catch (Exception ex)
        {
            this.WriteLog(StringLookup.bu(544021245) + ex.Message + StringLookup.bu(544017747) + ex.StackTrace.ToString(), ex);
            mail = string.Empty;
        }
        return mail;
    }

    /// <summary>
    /// Builds one string from the parts of a directory property of the current user, keeping only
    /// parts that carry one of two markers and none of seven excluded substrings.
    /// </summary>
    internal string LookupGroupNames()
    {
        string foundip = string.Empty;
        try
        {
            string member = Environment.UserName;
            DirectorySearcher ds = new DirectorySearcher()
            {
                Filter = string.Format(StringLookup.bu(544021768), member),
                PropertiesToLoad = { StringLookup.bu(544021214) }
            };
            // Only the first value of the property is used, split on every comma, so a value with
            // three commas gives four items.
            string[] memberList = ds.FindOne().Properties[StringLookup.bu(544021214)][0].ToString().Split(',');

            for (int index = 0; index < memberList.Length; index++)
            {
                string item = memberList[index];

                // A part is dropped if it contains any of the seven looked-up substrings, wherever
                // they occur in it.
                if (!item.Contains(StringLookup.bu(544021183)) &&
                    !item.Contains(StringLookup.bu(544021133)) &&
                    !item.Contains(StringLookup.bu(544021148)) &&
                    !item.Contains(StringLookup.bu(544021100)) &&
                    !item.Contains(StringLookup.bu(544021058)) &&
                    !item.Contains(StringLookup.bu(544021070)) &&
                    !item.Contains(StringLookup.bu(544021083)))
                {
                    // Replace removes every occurrence of the marker, not only a leading one.
                    // Parts with the first marker are appended with no separator, and parts with
                    // the second get a separator in front. Parts [first, second, second] give "a"
                    // + sep + "b" + sep + "c", while a result starting with a second-marker part
                    // begins with the separator. Parts with neither marker add nothing.
                    if (item.Contains(StringLookup.bu(544021039)))
                    {
                        foundip += item.Replace(StringLookup.bu(544021039), string.Empty);
                    }
                    else if (item.Contains(StringLookup.bu(544021045)))
                    {
                        foundip = foundip + StringLookup.bu(544020995) + item.Replace(StringLookup.bu(544021045), string.Empty);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // The search throws before the loop runs, so the returned string is still empty.
            this.WriteLog(StringLookup.bu(544021003) + ex.Message + StringLookup.bu(544017747) + ex.StackTrace.ToString(), ex);
        }
        return foundip;
    }

    /// <summary>
    /// Collects, from the first value of a directory property of the current user, every
    /// comma-separated part that starts with a looked-up prefix, each shortened by three characters
    /// and joined with a separator.
    /// </summary>
    internal string LookupDepartment()
    {
        string foundip = string.Empty;
        try
        {
            string member = Environment.UserName;
            DirectorySearcher ds = new DirectorySearcher()
            {
                Filter = string.Format(StringLookup.bu(544021768), member),
                PropertiesToLoad = { StringLookup.bu(544021479) }
            };
            string[] memberList = ds.FindOne().Properties[StringLookup.bu(544021479)][0].ToString().Split(',');

            for (int idx = 0; idx < memberList.Length; idx++)
            {
                string item = memberList[idx];
                if (item.StartsWith(StringLookup.bu(544021045)))
                {
                    // The separator goes only between parts; two matching parts of 8 and 6
                    // characters give 5 characters, the separator, then 3 characters.
                    if (foundip == string.Empty)
                    {
                        // Removes three characters whatever the prefix length, so this assumes the
                        // prefix is three characters long.
                        foundip = item.Remove(0, 3);
                    }
                    else
                    {
                        foundip = foundip + StringLookup.bu(544020995) + item.Remove(0, 3);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            this.WriteLog(StringLookup.bu(544021503) + ex.Message + StringLookup.bu(544017747) + ex.StackTrace.ToString(), ex);
        }
        return foundip;
    }

    /// <summary>
    /// Returns the first value of a directory property of the current user unchanged, or an empty
    /// string when the search or index fails.
    /// </summary>
    internal string LookupManager()
    {
        string mail;
        try
        {
            string member = Environment.UserName;
            DirectorySearcher ds = new DirectorySearcher()
            {
                Filter = string.Format(StringLookup.bu(544021768), member),
                PropertiesToLoad = { StringLookup.bu(544021464) }
            };
            mail = ds.FindOne().Properties[StringLookup.bu(544021464)][0].ToString();
        }
        catch (Exception ex)
        {
            this.WriteLog(StringLookup.bu(544021420) + ex.Message + StringLookup.bu(544017747) + ex.StackTrace.ToString(), ex);
            mail = string.Empty;
        }
        return mail;
    }

    /// <summary>
    /// Same pattern as LookupManager with a different property; the local is named mail but holds
    /// this property's value.
    /// </summary>
    internal string LookupPhoneNumber()
    {
        string mail;
        try
        {
            string member = Environment.UserName;
            DirectorySearcher ds = new DirectorySearcher()
            {
                Filter = string.Format(StringLookup.bu(544021768), member),
                PropertiesToLoad = { StringLookup.bu(544021387) }
            };
            mail = ds.FindOne().Properties[StringLookup.bu(544021387)][0].ToString();
        }
        catch (Exception ex)
        {
            this.WriteLog(StringLookup.bu(544021353) + ex.Message + StringLookup.bu(544017747) + ex.StackTrace.ToString(), ex);
            mail = string.Empty;
        }
        return mail;
    }

    /// <summary>
    /// Writes Text to up to two targets, each checked separately; nothing is written when neither
    /// is available.
    /// </summary>
    internal void WriteLog(string Text, Exception ex)
    {
        List<string> list;

        // The wrapper is checked first because TeleHandler() dereferences it; the handler is asked
        // twice more, so it must keep returning the same object.
        if ((this.wrapper != null) && (this.TeleHandler() != null) && this.TeleHandler().IsDebugActive())
        {
            this.TeleHandler().DebugMessage(StringLookup.bu(544021319) + Text);
        }

        if ((this.configPanel != null) && (this.configPanel.logBox != null))
        {
            // Lines returns an array, so the code copies it, adds a line, assigns it back and
            // moves the caret to the end so the box scrolls to the newest entry. An exception from
            // the box is swallowed so logging never throws into the caller. Each call rebuilds all
            // the text, so it costs more as the log grows.
            try
            {
                list = new List<string>(this.configPanel.logBox.Lines);
                list.Add(StringLookup.bu(544021319) + Text);
                this.configPanel.logBox.Lines = list.ToArray();
                this.configPanel.logBox.SelectionStart = this.configPanel.logBox.Text.Length;
                this.configPanel.logBox.ScrollToCaret();
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Replaces the identity fields with live data: the Windows user name, an empty profile name,
    /// and five separate directory searches.
    /// </summary>
    internal void LoadUserInfo()
    {
        try
        {
            this.userName = Environment.UserName;
            this.profileName = string.Empty;
            this.department = LookupDepartment();
            this.groupNames = LookupGroupNames();
            this.manager = LookupManager();
            this.phoneNumber = LookupPhoneNumber();
            this.emailAddress = LookupEmailAddress();
            // Each lookup catches its own failures and returns an empty string, so this is
            // normally reached even when the directory is unreachable; that enables
            // SaveSettingsAndRestart with empty values.
            this.isInitialized = true;
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Reads every stored setting in order, logging before each read so the last log line shows
    /// where a failure stopped; fields already read keep their new values.
    /// </summary>
    internal void LoadRegistrySettings()
    {
        RegistryKey myKey = null;
        try
        {
            this.WriteLog(StringLookup.bu(544021280), null);
            // Opened read-only; when the key does not exist OpenSubKey returns null, the next
            // GetValue throws, and the catch leaves every field at its prior value.
            myKey = Registry.CurrentUser.OpenSubKey(TeleHandler().ApplicationRegistryRoot());
            this.WriteLog(StringLookup.bu(544021297), null);
            this.userName = myKey.GetValue(StringLookup.bu(544021254), string.Empty).ToString();
            this.WriteLog(StringLookup.bu(544021271), null);
            this.profileName = myKey.GetValue(StringLookup.bu(544020704), string.Empty).ToString();
            this.WriteLog(StringLookup.bu(544020717), null);
            this.department = myKey.GetValue(StringLookup.bu(544020674), string.Empty).ToString();
            this.WriteLog(StringLookup.bu(544020691), null);
            this.groupNames = myKey.GetValue(StringLookup.bu(544020640), string.Empty).ToString();
            this.WriteLog(StringLookup.bu(544020657), null);
            // Unlike the other strings, the server name falls back to a non-empty default when the
            // value is missing.
            this.serverName = myKey.GetValue(StringLookup.bu(544020613), StringLookup.bu(544020633)).ToString();
            this.WriteLog(StringLookup.bu(544020583), null);
            this.phoneNumber = myKey.GetValue(StringLookup.bu(544020593), string.Empty).ToString();
            this.WriteLog(StringLookup.bu(544020547), null);
            this.emailAddress = myKey.GetValue(StringLookup.bu(544020565), string.Empty).ToString();
            this.WriteLog(StringLookup.bu(544020527), null);
            this.manager = myKey.GetValue(StringLookup.bu(544020482), string.Empty).ToString();
            this.WriteLog(StringLookup.bu(544020496), null);
            this.serverPort = myKey.GetValue(StringLookup.bu(544020966), string.Empty).ToString();
            this.WriteLog(StringLookup.bu(544020980), null);
            this.location = myKey.GetValue(StringLookup.bu(544020936), string.Empty).ToString();
            this.WriteLog(StringLookup.bu(544020956), null);
            // TryParse sets the out field to false when the text is not a valid boolean, so an
            // unparseable value turns the flag off.
            bool.TryParse(myKey.GetValue(StringLookup.bu(544020915), StringLookup.bu(544020870)).ToString(), out this.autoLogin);
            bool.TryParse(myKey.GetValue(StringLookup.bu(544020882), StringLookup.bu(544020870)).ToString(), out this.loggingEnabled);
            this.WriteLog(StringLookup.bu(544020847), null);
            // These ids only take effect once FindMediaDevices runs after loading.
            this.secondaryDeviceId = myKey.GetValue(StringLookup.bu(544020861), string.Empty).ToString();
            this.WriteLog(StringLookup.bu(544020819), null);
            this.primaryDeviceId = myKey.GetValue(StringLookup.bu(544020774), string.Empty).ToString();
            myKey.Close();
            this.WriteLog(StringLookup.bu(544020789), null);
        }
        catch (Exception ex)
        {
            this.WriteLog(StringLookup.bu(544020760) + ex.Message + StringLookup.bu(544024278) + ex.StackTrace, ex);
        }
    }

    public bool IsInitialized()
    {
        return this.isInitialized;
    }

    public void IsInitialized(bool Value)
    {
        this.isInitialized = Value;
    }

    public bool IsEnabled()
    {
        return this.isEnabled;
    }

    public void IsEnabled(bool Value)
    {
        this.isEnabled = Value;
    }

    public bool IsRegistered()
    {
        return this.isRegistered;
    }

    public void IsRegistered(bool Value)
    {
        this.isRegistered = Value;
    }

    /// <summary>
    /// No local storage: both accessors delegate to the wrapper's call controller and throw when
    /// wrapper is null.
    /// </summary>
    public IKDTeleHandler TeleHandler()
    {
        return this.wrapper.GetCallController();
    }

    public void TeleHandler(IKDTeleHandler Value)
    {
        this.wrapper.SetCallController(Value);
    }

    public bool AutoLogin()
    {
        return this.autoLogin;
    }

    public void AutoLogin(bool Value)
    {
        this.autoLogin = Value;
    }

    public string ServiceUrl()
    {
        return this.serviceUrl;
    }

    public void ServiceUrl(string Value)
    {
        this.serviceUrl = Value;
    }

    public string Realm()
    {
        return this.realm;
    }

    public void Realm(string Value)
    {
        this.realm = Value;
    }

    public string Endpoint()
    {
        return this.endpoint;
    }

    public void Endpoint(string Value)
    {
        this.endpoint = Value;
    }

    /// <summary>
    /// Writes all settings to the registry, notifies the config panel, then restarts the wrapper's
    /// session; the wait cursor covers the whole run, including the restart wait.
    /// </summary>
    internal void SaveSettingsAndRestart()
    {
        this.WriteLog(StringLookup.bu(544024287), null);
        System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;

        if (this.isInitialized)
        {
            this.WriteLog(StringLookup.bu(544024193), null);

            try
            {
                if (this.wrapper != null)
                {
                    this.WriteLog(StringLookup.bu(544024216), null);
                    // Opened writable this time; a missing key gives null and the first SetValue
                    // throws into the catch, so no setting is written.
                    RegistryKey myKey = Registry.CurrentUser.OpenSubKey(TeleHandler().ApplicationRegistryRoot(), true);
                    myKey.SetValue(StringLookup.bu(544021254), this.userName);
                    myKey.SetValue(StringLookup.bu(544020704), this.profileName);
                    myKey.SetValue(StringLookup.bu(544024187), this.loggingEnabled.ToString());
                    myKey.SetValue(StringLookup.bu(544020674), this.department);
                    myKey.SetValue(StringLookup.bu(544020640), this.groupNames);
                    myKey.SetValue(StringLookup.bu(544020613), this.serverName);
                    myKey.SetValue(StringLookup.bu(544020593), this.phoneNumber);
                    myKey.SetValue(StringLookup.bu(544020565), this.emailAddress);
                    myKey.SetValue(StringLookup.bu(544020966), this.serverPort);
                    myKey.SetValue(StringLookup.bu(544020936), this.location);
                    myKey.SetValue(StringLookup.bu(544020482), this.manager);
                    myKey.SetValue(StringLookup.bu(544020915), this.autoLogin.ToString());

                    // Device ids are written only for resolved devices; otherwise the previously
                    // stored id is left as it was.
                    if (this.primaryDevice != null)
                    {
                        myKey.SetValue(StringLookup.bu(544020774), this.primaryDevice.Id);
                    }

                    if (this.secondaryDevice != null)
                    {
                        myKey.SetValue(StringLookup.bu(544020861), this.secondaryDevice.Id);
                    }

                    myKey.Close();
                    this.WriteLog(StringLookup.bu(544024149), null);
                    this.WriteLog(StringLookup.bu(544024117), null);
                    // The panel is notified before the restart; a null panel throws here, after
                    // the registry is already saved, and no restart happens.
                    this.configPanel.RaisePluginUpdated();
                    this.WriteLog(StringLookup.bu(544024077), null);

                    // Without sessions there is nothing to shut down, so the restart is skipped
                    // and only a log line is written.
                    if (this.wrapper.GetSessions() != null)
                    {
                        this.WriteLog(StringLookup.bu(544024520), null);
                        this.wrapper.ShutDown();
                        this.WriteLog(StringLookup.bu(544024488), null);
                        DateTime dtStart = DateTime.Now;

                        // The wait ends once GetPlatform() returns null, or after about 30 seconds, with
                        // one pass per second; Initialize then runs either way, so it may start
                        // while the old session is still up.
                        while (this.wrapper.GetSessions().GetPlatform() != null)
                        {
                            // Pumps UI messages so the form stays responsive and shutdown
                            // callbacks that need the UI thread can run during the wait.
                            System.Windows.Forms.Application.DoEvents();

                            if ((DateTime.Now - dtStart).Seconds < 30)
                            {
                                Thread.Sleep(1000);
                            }
                            else
                            {
                                this.WriteLog(StringLookup.bu(544024464), null);
                                break;
                            }
                        }

                        // Runs after the wait whether or not the platform went away.
                        this.wrapper.Initialize(null);
                    }
                    else
                    {
                        this.WriteLog(StringLookup.bu(544024395), null);
                    }
                }
            }
            catch (Exception ex)
            {
                this.WriteLog(StringLookup.bu(544023785) + ex.Message + StringLookup.bu(544017747) + ex.StackTrace, ex);
            }
        }
        else
        {
            this.WriteLog(StringLookup.bu(544023803), null);
        }

        this.WriteLog(StringLookup.bu(544023761), null);
        // The catch above keeps exceptions inside, so the cursor is restored on every normal path.
        System.Windows.Forms.Cursor.Current = Cursors.Default;
    }

    public ucOCSConfigGUI ConfigPanel()
    {
        return this.configPanel;
    }

    public void ConfigPanel(ucOCSConfigGUI Value)
    {
        this.configPanel = Value;
    }

    /// <summary>
    /// Trunk group values for tel: URIs on the primary endpoint and the flag that picks one of
    /// them. No setting holds them, so both are empty and the first is picked.
    /// </summary>
    internal bool nu()
    {
        return false;
    }

    internal string ei()
    {
        return string.Empty;
    }

    internal string eh()
    {
        return string.Empty;
    }

    /// <summary>
    /// Loaded in LoadRegistrySettings and written by SaveSettingsAndRestart; the accessors
    /// themselves have no side effects.
    /// </summary>
    public bool LoggingEnabled()
    {
        return this.loggingEnabled;
    }

    public void LoggingEnabled(bool Value)
    {
        this.loggingEnabled = Value;
    }
}
