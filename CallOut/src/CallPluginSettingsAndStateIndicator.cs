/*
 * A telephony call-out plugin with its supporting pieces: a plugin base type, a status indicator
 * control, and a registry-backed settings singleton. CallPlugin drives a DorroNoCtrl that it
 * registers with and reads back from DiagnosticLog.ox(), taking the install directory and version
 * from Settings. Settings reads and writes string values under HKEY_CURRENT_USER, caches a few of
 * them in fields, and reports registry failures to its error handlers instead of throwing. Install
 * details come from two chained HKEY_LOCAL_MACHINE lookups. StateIndicator shows one of four
 * images from its image list next to a text label.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using ALVORIA.CrmDataProvider.DPController;
using ALVORIA.DorroNoWrapper;
using ALVORIA.PluginInterfaces.Interfaces;

/// <summary>
/// Every getter returns an empty string or null and every setter discards its value, so a subclass
/// that does not override a property behaves as if that property had no value.
/// </summary>
public class PluginBase
{
	public PluginBase()
	{
	}

	public virtual string DialNumber
	{
		get
		{
			return string.Empty;
		}
		set
		{
		}
	}

	public virtual string LineName
	{
		get
		{
			return string.Empty;
		}
		set
		{
		}
	}

	public virtual TextBox OutputBox
	{
		get
		{
			return null;
		}
		set
		{
		}
	}

	public virtual void Cleanup()
	{
	}
}
public sealed partial class StateIndicator : UserControl
{
	private IContainer components;

	private ImageList imageList;

	private Panel iconPanel;

	private PictureBox iconPictureBox;

	private Panel textPanel;

	private Label textLabel;

	/// <summary>
	/// Starts at ERROR, but the default constructor never calls SetState, so GetState reports ERROR
	/// while the icon stays blank until SetState is first called.
	/// </summary>
	private IndicatorState _state = IndicatorState.ERROR;

	public StateIndicator()
	{
		InitializeComponent();
		// Top docking makes several indicators added to the same container stack one under
		// another.
		base.Dock = DockStyle.Top;
	}

	public StateIndicator(IndicatorState state, string text)
	{
		InitializeComponent();
		// SetState needs InitializeComponent to have run first, because it uses imageList and
		// iconPictureBox.
		SetState(state);
		Text = text;
		base.Dock = DockStyle.Top;
	}

	public IndicatorState GetState()
	{
		return _state;
	}

	public void SetState(IndicatorState state)
	{
		_state = state;
		// The enum's integer value indexes the image list, which names four images (0 to 3).
		// IndicatorState members must therefore line up with the image order, and a value outside
		// 0..3 makes the indexer throw.
		iconPictureBox.Image = imageList.Images[(int)_state];
	}

	/// <summary>
	/// Display text lives in the inner label, so the UserControl's own Text storage is bypassed.
	/// </summary>
	public override string Text
	{
		get
		{
			return textLabel.Text;
		}
		set
		{
			textLabel.Text = value;
		}
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Builds a 340x24 control: a 24px panel docked left holds a 16x16 picture inside 4px padding,
	/// and a fill panel holds the label. The fill panel is added before the left panel, so the icon
	/// strip is laid out first and the text takes the remaining width.
	/// </summary>
	private void InitializeComponent()
	{
		components = new Container();
		System.ComponentModel.ComponentResourceManager componentResourceManager = new System.ComponentModel.ComponentResourceManager(typeof(StateIndicator));
		imageList = new ImageList(components);
		iconPanel = new Panel();
		iconPictureBox = new PictureBox();
		textPanel = new Panel();
		textLabel = new Label();
		iconPanel.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)iconPictureBox).BeginInit();
		textPanel.SuspendLayout();
		SuspendLayout();
		imageList.ImageStream = (ImageListStreamer)componentResourceManager.GetObject(StringDecoder.ie(1557720696));
		imageList.TransparentColor = Color.Transparent;
		imageList.Images.SetKeyName(0, StringDecoder.ie(1557720735));
		imageList.Images.SetKeyName(1, StringDecoder.ie(1557720744));
		imageList.Images.SetKeyName(2, StringDecoder.ie(1557720761));
		imageList.Images.SetKeyName(3, StringDecoder.ie(1557720779));
		iconPanel.Controls.Add(iconPictureBox);
		iconPanel.Dock = DockStyle.Left;
		iconPanel.Location = new Point(0, 0);
		iconPanel.Name = StringDecoder.ie(1557723717);
		iconPanel.Padding = new System.Windows.Forms.Padding(4);
		iconPanel.Size = new Size(24, 24);
		iconPanel.TabIndex = 0;
		iconPictureBox.Dock = DockStyle.Left;
		iconPictureBox.Location = new Point(4, 4);
		iconPictureBox.Name = StringDecoder.ie(1557719295);
		iconPictureBox.Size = new Size(16, 16);
		iconPictureBox.TabIndex = 1;
		iconPictureBox.TabStop = false;
		textPanel.Controls.Add(textLabel);
		textPanel.Dock = DockStyle.Fill;
		textPanel.Location = new Point(24, 0);
		textPanel.Name = StringDecoder.ie(1557723805);
		textPanel.Padding = new System.Windows.Forms.Padding(2);
		textPanel.Size = new Size(316, 24);
		textPanel.TabIndex = 1;
		textLabel.Dock = DockStyle.Fill;
		textLabel.Location = new Point(2, 2);
		textLabel.Name = StringDecoder.ie(1557719306);
		textLabel.Size = new Size(312, 20);
		textLabel.TabIndex = 2;
		textLabel.Text = StringDecoder.ie(1557724159);
		textLabel.TextAlign = ContentAlignment.MiddleLeft;
		AutoScaleDimensions = new SizeF(6f, 13f);
		AutoScaleMode = AutoScaleMode.Font;
		BackColor = Color.Transparent;
		Controls.Add(textPanel);
		Controls.Add(iconPanel);
		Name = StringDecoder.ie(1557719051);
		Size = new Size(340, 24);
		iconPanel.ResumeLayout(false);
		((System.ComponentModel.ISupportInitialize)iconPictureBox).EndInit();
		textPanel.ResumeLayout(false);
		ResumeLayout(false);
	}
}
/// <summary>
/// Single shared instance with a private constructor. Cached fields use null to mean "not read
/// yet".
/// </summary>
public sealed class Settings
{
	/// <summary>
	/// Member names are turned into registry value names with ToString(), so renaming a member
	/// changes which registry value is read or written.
	/// </summary>
	internal enum SettingKey
	{
		MSSQL_Server_Name,
		MSSQL_CRM_DB_Name,
		CRM_Server_Name,
		language,
		IC_open,
		IC_activity,
		IC_open_new_acc,
		IC_gen_act,
		OC_activity,
		OC_gen_act,
		debug,
		window_param,
		path,
		Min_Num_Len,
		CallThreshold,
		BalloonX,
		BalloonY,
		BalloonDelay,
		exchgnStatus,
		exchngID,
		exchngType,
		line_name,
		own_number,
		callOutNumber,
		numOfLines,
		tapiLineID
	}

	/// <summary>
	/// Stored in the registry as its member name text, "locked" or "free".
	/// </summary>
	private enum ExchangeStatus
	{
		locked,
		free
	}

	public delegate void ErrorHandler(Exception ex);

	public delegate void ValueHandler(string fieldName, string fieldValue);

	/// <summary>
	/// Multicast chain invoked by RaiseError. It is only changed through the compare-and-swap loops
	/// below.
	/// </summary>
	private ErrorHandler _errorHandler;

	/// <summary>
	/// Both fields start at the same root. RegistryRoot serves ReadValue and WriteValue, while
	/// AppRegistryRoot serves the lock and the line, own-number and path lookups. Because both are
	/// public, they can be pointed at different keys.
	/// </summary>
	public string RegistryRoot = DPRegistryController.ApplicationRegistryRoot;

	public string AppRegistryRoot = DPRegistryController.ApplicationRegistryRoot;

	private static readonly Settings _instance;

	private string _mssqlServerName;

	private string _mssqlDbName;

	private string _crmServerName;

	private string _language;

	private string _path;

	private string _installDir;

	private string _installPath;

	private string _installVersion;

	/// <summary>
	/// Combines the handler into a snapshot and stores the result only if the field still holds
	/// that snapshot; otherwise it retries with the newer value, so concurrent adds are not lost.
	/// </summary>
	public void AddErrorHandler(ErrorHandler handler)
	{
		ErrorHandler current = _errorHandler;
		ErrorHandler expected;
		do
		{
			expected = current;
			ErrorHandler combined = (ErrorHandler)Delegate.Combine(expected, handler);
			current = System.Threading.Interlocked.CompareExchange(ref _errorHandler, combined, expected);
		}
		while ((object)current != expected);
	}

	/// <summary>
	/// Same retry loop as AddErrorHandler. Removing a handler that is not in the chain leaves the
	/// chain as it was.
	/// </summary>
	public void RemoveErrorHandler(ErrorHandler handler)
	{
		ErrorHandler current = _errorHandler;
		ErrorHandler expected;
		do
		{
			expected = current;
			ErrorHandler remaining = (ErrorHandler)Delegate.Remove(expected, handler);
			current = System.Threading.Interlocked.CompareExchange(ref _errorHandler, remaining, expected);
		}
		while ((object)current != expected);
	}

	public static Settings GetInstance()
	{
		return _instance;
	}

	/// <summary>
	/// CreateSubKey opens the key or creates it, and the value is stored as a string. If the key is
	/// null, the error goes to the handlers and the write is dropped.
	/// </summary>
	internal void WriteValue(string name, string value)
	{
		RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(RegistryRoot);
		if (registryKey != null)
		{
			registryKey.SetValue(name, value);
			return;
		}
		RaiseError(new ArgumentOutOfRangeException(name));
	}

	/// <summary>
	/// The static constructor runs once before first use, so GetInstance returns the same object
	/// every time.
	/// </summary>
	static Settings()
	{
		_instance = new Settings();
	}

	private Settings()
	{
	}

	/// <summary>
	/// Returns the value's text, an empty string when the value is absent, or null when the key is
	/// missing (after raising an error). Numeric and boolean getters rely on Parse(null) throwing
	/// so they fall back to their defaults.
	/// </summary>
	private string ReadValue(string name)
	{
		RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(RegistryRoot);
		if (registryKey != null)
		{
			if (registryKey.GetValue(name) != null)
			{
				return registryKey.GetValue(name).ToString();
			}
			return string.Empty;
		}
		RaiseError(new ArgumentOutOfRangeException(name));
		return null;
	}

	/// <summary>
	/// Same three outcomes as ReadValue, but for an explicit key path under HKEY_CURRENT_USER.
	/// </summary>
	public string ReadValueFromKey(string name, string keyPath)
	{
		RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(keyPath);
		if (registryKey != null)
		{
			if (registryKey.GetValue(name) != null)
			{
				return registryKey.GetValue(name).ToString();
			}
			return string.Empty;
		}
		RaiseError(new ArgumentOutOfRangeException(name));
		return null;
	}

	internal void WriteValueToKey(string name, string value, string keyPath)
	{
		RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(keyPath);
		if (registryKey != null)
		{
			registryKey.SetValue(name, value);
		}
		else
		{
			RaiseError(new ArgumentOutOfRangeException(name));
		}
	}

	/// <summary>
	/// Example: an absent value reads as "", which differs from "locked", so the method writes
	/// "locked" and returns true. A second call then returns false until TryUnlock runs.
	/// </summary>
	internal bool TryLock()
	{
		if (ReadValueFromKey(SettingKey.exchgnStatus.ToString(), AppRegistryRoot) != ExchangeStatus.locked.ToString())
		{
			WriteValueToKey(SettingKey.exchgnStatus.ToString(), ExchangeStatus.locked.ToString(), AppRegistryRoot);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns true and writes "free" only when the stored text is exactly "locked".
	/// </summary>
	internal bool TryUnlock()
	{
		if (ReadValueFromKey(SettingKey.exchgnStatus.ToString(), AppRegistryRoot) == ExchangeStatus.locked.ToString())
		{
			WriteValueToKey(SettingKey.exchgnStatus.ToString(), ExchangeStatus.free.ToString(), AppRegistryRoot);
			return true;
		}
		return false;
	}

	/// <summary>
	/// With no handlers attached, the error is dropped and the caller only sees the null or skipped
	/// write.
	/// </summary>
	private void RaiseError(Exception exception)
	{
		if (_errorHandler != null)
		{
			_errorHandler(exception);
		}
	}

	/// <summary>
	/// Only these four fields are reset; _path and the install values stay cached.
	/// </summary>
	public void ClearCache()
	{
		_mssqlServerName = null;
		_mssqlDbName = null;
		_crmServerName = null;
		_language = null;
	}

	/// <summary>
	/// Reads from an empty key path rather than from RegistryRoot.
	/// </summary>
	public string GetCallOutNumber()
	{
		try
		{
			return ReadValueFromKey(SettingKey.callOutNumber.ToString(), string.Empty);
		}
		catch
		{
			return string.Empty;
		}
	}

	/// <summary>
	/// A missing key yields null, which is not cached, so the read is retried on the next call. An
	/// empty string, by contrast, is cached.
	/// </summary>
	public string GetServerName()
	{
		if (_mssqlServerName == null)
		{
			_mssqlServerName = ReadValue(SettingKey.MSSQL_Server_Name.ToString());
		}
		return _mssqlServerName;
	}

	public string GetDbName()
	{
		if (_mssqlDbName == null)
		{
			_mssqlDbName = ReadValue(SettingKey.MSSQL_CRM_DB_Name.ToString());
		}
		return _mssqlDbName;
	}

	public string GetCrmServerName()
	{
		if (_crmServerName == null)
		{
			_crmServerName = ReadValue(SettingKey.CRM_Server_Name.ToString());
		}
		return _crmServerName;
	}

	public string GetLanguage()
	{
		if (_language == null)
		{
			_language = ReadValue(SettingKey.language.ToString());
		}
		return _language;
	}

	/// <summary>
	/// Lower bound of 258: "100" gives 258 and "300" gives 300. A missing or non-numeric value
	/// makes Parse throw, which also gives 258.
	/// </summary>
	public int GetBalloonX()
	{
		try
		{
			string value = ReadValue(SettingKey.BalloonX.ToString());
			if (int.Parse(value) < 258)
			{
				return 258;
			}
			return int.Parse(value);
		}
		catch
		{
			return 258;
		}
	}

	/// <summary>
	/// ReadValue returns null rather than throwing when the key is missing, so this fallback
	/// applies only when registry access or an error handler throws.
	/// </summary>
	public string GetWindowParam()
	{
		try
		{
			return ReadValue(SettingKey.window_param.ToString());
		}
		catch
		{
			return StringDecoder.ie(1557724680);
		}
	}

	/// <summary>
	/// Upper cap only: "250" gives 100 and "-5" stays -5. A missing or unparsable value gives 10.
	/// </summary>
	public int GetBalloonDelay()
	{
		try
		{
			string value = ReadValue(SettingKey.BalloonDelay.ToString());
			if (int.Parse(value) > 100)
			{
				return 100;
			}
			return int.Parse(value);
		}
		catch
		{
			return 10;
		}
	}

	/// <summary>
	/// Lower bound of 280, with the same pattern as GetBalloonX.
	/// </summary>
	public int GetBalloonY()
	{
		try
		{
			string value = ReadValue(SettingKey.BalloonY.ToString());
			if (int.Parse(value) < 280)
			{
				return 280;
			}
			return int.Parse(value);
		}
		catch
		{
			return 280;
		}
	}

	/// <summary>
	/// A missing or unparsable value gives 0.
	/// </summary>
	public int GetNumOfLines()
	{
		try
		{
			return int.Parse(ReadValue(SettingKey.numOfLines.ToString()));
		}
		catch
		{
			return 0;
		}
	}

	public void SetNumOfLines(int value)
	{
		WriteValue(SettingKey.numOfLines.ToString(), value.ToString());
	}

	/// <summary>
	/// A missing or unparsable value gives 0.
	/// </summary>
	public int GetTapiLineId()
	{
		try
		{
			return int.Parse(ReadValue(SettingKey.tapiLineID.ToString()));
		}
		catch
		{
			return 0;
		}
	}

	public void SetTapiLineId(int value)
	{
		WriteValue(SettingKey.tapiLineID.ToString(), value.ToString());
	}

	/// <summary>
	/// Cached like the server getters; a null from a missing key is not kept.
	/// </summary>
	public string GetPath()
	{
		try
		{
			if (_path == null)
			{
				_path = ReadValue(SettingKey.path.ToString());
			}
			return _path;
		}
		catch
		{
			return string.Empty;
		}
	}

	/// <summary>
	/// Falls back to GetPath only when an exception is thrown. An absent value returns an empty
	/// string without falling back.
	/// </summary>
	public string GetRegistryPath()
	{
		try
		{
			return ReadValueFromKey(SettingKey.path.ToString(), AppRegistryRoot);
		}
		catch
		{
			return GetPath();
		}
	}

	public string GetLineName()
	{
		try
		{
			return ReadValueFromKey(SettingKey.line_name.ToString(), AppRegistryRoot);
		}
		catch
		{
			return string.Empty;
		}
	}

	public string GetOwnNumber()
	{
		try
		{
			return ReadValueFromKey(SettingKey.own_number.ToString(), AppRegistryRoot);
		}
		catch
		{
			return string.Empty;
		}
	}

	/// <summary>
	/// bool.Parse accepts "true" or "false" in any letter case; anything else, including empty or
	/// null, gives the default. The defaults are true for IC_open, IC_activity and OC_activity and
	/// false for the other flags.
	/// </summary>
	public bool GetIcOpen()
	{
		try
		{
			return bool.Parse(ReadValue(SettingKey.IC_open.ToString()));
		}
		catch
		{
			return true;
		}
	}

	public bool GetIcActivity()
	{
		try
		{
			return bool.Parse(ReadValue(SettingKey.IC_activity.ToString()));
		}
		catch
		{
			return true;
		}
	}

	/// <summary>
	/// Both "" and non-numeric text such as "abc" give 20.
	/// </summary>
	public int GetCallThreshold()
	{
		try
		{
			string value = ReadValue(SettingKey.CallThreshold.ToString());
			if (string.IsNullOrEmpty(value))
			{
				return 20;
			}
			return int.Parse(value);
		}
		catch
		{
			return 20;
		}
	}

	public bool GetIcOpenNewAcc()
	{
		try
		{
			return bool.Parse(ReadValue(SettingKey.IC_open_new_acc.ToString()));
		}
		catch
		{
			return false;
		}
	}

	public bool GetIcGenAct()
	{
		try
		{
			return bool.Parse(ReadValue(SettingKey.IC_gen_act.ToString()));
		}
		catch
		{
			return false;
		}
	}

	public bool GetOcActivity()
	{
		try
		{
			return bool.Parse(ReadValue(SettingKey.OC_activity.ToString()));
		}
		catch
		{
			return true;
		}
	}

	public bool GetOcGenAct()
	{
		try
		{
			return bool.Parse(ReadValue(SettingKey.OC_gen_act.ToString()));
		}
		catch
		{
			return false;
		}
	}

	public bool GetDebug()
	{
		try
		{
			return bool.Parse(ReadValue(SettingKey.debug.ToString()));
		}
		catch
		{
			return false;
		}
	}

	/// <summary>
	/// The first HKEY_LOCAL_MACHINE key supplies a value that is appended to a second key path, and
	/// a fixed prefix is put before the value read there. Any exception, such as GetValue returning
	/// null, is swallowed and leaves the field null, so the lookup is retried on the next call.
	/// </summary>
	public string GetInstallPath()
	{
		if (_installPath == null)
		{
			RegistryKey registryKey = null;
			registryKey = Registry.LocalMachine.OpenSubKey(StringDecoder.ie(1557724761));
			if (registryKey != null)
			{
				try
				{
					string text = string.Empty;
					text = registryKey.GetValue(StringDecoder.ie(1557724821)).ToString();
					registryKey = Registry.LocalMachine.OpenSubKey(StringDecoder.ie(1557724837) + text);
					if (registryKey != null)
					{
						_installPath = StringDecoder.ie(1557724922) + registryKey.GetValue(StringDecoder.ie(1557724915)).ToString();
					}
				}
				catch (Exception)
				{
				}
			}
		}
		return _installPath;
	}

	/// <summary>
	/// Prepends a fixed prefix when the first character differs from it. An empty stored value sets
	/// _installDir to "" before Substring throws, so "" is cached rather than null.
	/// </summary>
	public string GetInstallDir()
	{
		if (_installDir == null)
		{
			RegistryKey registryKey = null;
			registryKey = Registry.LocalMachine.OpenSubKey(StringDecoder.ie(1557724761));
			if (registryKey != null)
			{
				try
				{
					string text = string.Empty;
					text = registryKey.GetValue(StringDecoder.ie(1557724821)).ToString();
					registryKey = Registry.LocalMachine.OpenSubKey(StringDecoder.ie(1557724837) + text);
					if (registryKey != null)
					{
						_installDir = registryKey.GetValue(StringDecoder.ie(1557724929)).ToString();
						if (_installDir.Substring(0, 1) != StringDecoder.ie(1557724944))
						{
							_installDir = StringDecoder.ie(1557724944) + _installDir;
						}
					}
				}
				catch (Exception)
				{
				}
			}
		}
		return _installDir;
	}

	/// <summary>
	/// Same two-step lookup, reading a different value name from the second key.
	/// </summary>
	public string GetInstallVersion()
	{
		if (_installVersion == null)
		{
			RegistryKey registryKey = null;
			registryKey = Registry.LocalMachine.OpenSubKey(StringDecoder.ie(1557724761));
			if (registryKey != null)
			{
				try
				{
					string text = string.Empty;
					text = registryKey.GetValue(StringDecoder.ie(1557724821)).ToString();
					registryKey = Registry.LocalMachine.OpenSubKey(StringDecoder.ie(1557724837) + text);
					if (registryKey != null)
					{
						_installVersion = registryKey.GetValue(StringDecoder.ie(1557724968)).ToString();
					}
				}
				catch (Exception)
				{
				}
			}
		}
		return _installVersion;
	}

	/// <summary>
	/// A missing or unparsable value gives 4.
	/// </summary>
	public int GetMinNumLen()
	{
		try
		{
			return int.Parse(ReadValue(SettingKey.Min_Num_Len.ToString()));
		}
		catch
		{
			return 4;
		}
	}
}
/// <summary>
/// The expected call order is Initialize, then LoadLines, then setting LineName and ActivateLine,
/// then setting DialNumber and MakeCall. The line and call methods depend on the controller created
/// in Initialize.
/// </summary>
public sealed class CallPlugin : PluginBase
{
	private string _lineName = string.Empty;

	private string _dialNumber = string.Empty;

	private DorroNoCtrl _teleCtrl;

	private TextBox _outputBox;

	private string[] _lines;

	/// <summary>
	/// The log box goes to DiagnosticLog.ox(); _outputBox is left unset and stays null until
	/// OutputBox is assigned.
	/// </summary>
	public CallPlugin(TextBox logBox)
	{
		DiagnosticLog.ox().kh(true);
		DiagnosticLog.ox().kg(logBox);
	}

	public override string LineName
	{
		get
		{
			return _lineName;
		}
		set
		{
			_lineName = value;
		}
	}

	public override TextBox OutputBox
	{
		get
		{
			return _outputBox;
		}
		set
		{
			_outputBox = value;
		}
	}

	public override string DialNumber
	{
		get
		{
			return _dialNumber;
		}
		set
		{
			_dialNumber = value;
		}
	}

	/// <summary>
	/// Creates the controller with a null handler and the install directory, registers it, and
	/// reads it back. The five event handlers are attached only when the controller read back is
	/// non-null, and calling this again attaches them to a new controller.
	/// </summary>
	public bool Initialize()
	{
		DiagnosticLog.ox().kg(new DorroNoCtrl((IKDTeleHandler)null, Settings.GetInstance().GetInstallDir()));
		_teleCtrl = DiagnosticLog.ox().kg();
		if (_teleCtrl != null)
		{
			_teleCtrl.AppNewCall += OnAppNewCall;
			_teleCtrl.OnCallStateEvent += OnCallState;
			_teleCtrl.OnCallStateInfoEvent += OnCallStateInfo;
			_teleCtrl.OnLog += OnLog;
			_teleCtrl.OnError += OnError;
		}
		return _teleCtrl != null;
	}

	/// <summary>
	/// Reads the lines through DiagnosticLog.ox() rather than _teleCtrl, and returns true only for
	/// a non-null, non-empty array.
	/// </summary>
	public bool LoadLines()
	{
		_lines = DiagnosticLog.ox().kg().Lines;
		if (_lines != null && _lines.Length != 0)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// If Initialize was never called, _teleCtrl is null and the exception lands in the catch, so
	/// the method returns false just as it does for any other failure.
	/// </summary>
	public bool ActivateLine()
	{
		try
		{
			_teleCtrl.ActivateLine(LineName);
			if (DiagnosticLog.ox().kh())
			{
				DiagnosticLog.ox().kg(StringDecoder.ie(1557723335), false);
			}
			return true;
		}
		catch
		{
			if (DiagnosticLog.ox().kh())
			{
				DiagnosticLog.ox().kg(StringDecoder.ie(1557723391), false);
			}
		}
		return false;
	}

	/// <summary>
	/// The GetInstallVersion result is discarded; the call only fills its cache. An empty install
	/// directory still passes because only null fails.
	/// </summary>
	public bool CheckConfiguration()
	{
		Settings.GetInstance().GetInstallVersion();
		if (Settings.GetInstance().GetInstallDir() == null)
		{
			return false;
		}
		if (Settings.GetInstance().GetInstallPath() == null)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// The ow() result selects which MakeCall overload runs. A return of true only means no
	/// exception was thrown.
	/// </summary>
	public bool MakeCall()
	{
		try
		{
			if (DiagnosticLog.ox().ow())
			{
				_teleCtrl.MakeCall(_dialNumber, Settings.GetInstance().GetInstallVersion());
			}
			else
			{
				_teleCtrl.MakeCall(_dialNumber);
			}
			return true;
		}
		catch
		{
		}
		return false;
	}

	public override void Cleanup()
	{
	}

	/// <summary>
	/// Returns true unconditionally.
	/// </summary>
	public bool IsAvailable()
	{
		return true;
	}

	/// <summary>
	/// Writes two separate log entries when kh() is true.
	/// </summary>
	private void OnAppNewCall(int callId)
	{
		if (DiagnosticLog.ox().kh())
		{
			DiagnosticLog.ox().pa(StringDecoder.ie(1557723413));
		}
		if (DiagnosticLog.ox().kh())
		{
			DiagnosticLog.ox().pa(StringDecoder.ie(1557723451));
		}
	}

	/// <summary>
	/// The log entry is a fixed prefix followed by the state's enum name.
	/// </summary>
	private void OnCallState(int callId, LineCallState callState)
	{
		if (DiagnosticLog.ox().kh())
		{
			DiagnosticLog.ox().kg(StringDecoder.ie(1557723479) + callState.ToString(), false);
		}
	}

	/// <summary>
	/// Only the caller id goes to the output box; calledIdName and redirectedId are ignored.
	/// </summary>
	private void OnCallStateInfo(int callId, string callerId, string callerIdName, string calledId, string calledIdName, string connectedId, string redirectedId)
	{
		// Each event replaces the box text with the latest caller id. The name, called id and
		// connected id are logged with separate prefixes.
		if (callerId != null && _outputBox != null)
		{
			_outputBox.Text = callerId;
		}
		if (callerIdName != null && DiagnosticLog.ox().kh())
		{
			DiagnosticLog.ox().pa(StringDecoder.ie(1557723490) + callerIdName);
		}
		if (calledId != null && DiagnosticLog.ox().kh())
		{
			DiagnosticLog.ox().pa(StringDecoder.ie(1557723523) + calledId);
		}
		if (connectedId != null && DiagnosticLog.ox().kh())
		{
			DiagnosticLog.ox().pa(StringDecoder.ie(1557723552) + connectedId);
		}
	}

	/// <summary>
	/// Logs the message text only; the plugin argument is not included.
	/// </summary>
	private void OnLog(ILinePlugin pluginProvider, string message)
	{
		if (DiagnosticLog.ox().kh())
		{
			DiagnosticLog.ox().pa(StringDecoder.ie(1557723590) + message);
		}
	}

	/// <summary>
	/// Only the message text is logged; isFatal and the exception are left out.
	/// </summary>
	private void OnError(ILinePlugin pluginProvider, bool isFatal, string message, Exception exception)
	{
		if (DiagnosticLog.ox().kh())
		{
			DiagnosticLog.ox().pa(StringDecoder.ie(1557724334) + message);
		}
	}
}
