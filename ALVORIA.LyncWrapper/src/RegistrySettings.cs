/// <summary>
/// Holds a profile name and three flags for the plugin, loaded from and saved to a current-user
/// registry key whose path comes from the plugin's call controller. The constructor that takes the
/// plugin stores it before calling LoadSettings, because every registry access goes through
/// GetCallController, which reads _Plugin. SaveSettings writes all four values together, while
/// SetStartWithWindows writes its own value at once. The parameterless constructor leaves _Plugin
/// unset, so load and save only reach the registry after SetLyncWrapper.
/// </summary>
internal sealed class RegistrySettings
{
	private bool _Enabled;

	private bool _IsVisible;

	private bool _StartWithWindows;

	private ALVORIA.LyncWrapper.LyncWrapper _Plugin;

	public RegistrySettings(ALVORIA.LyncWrapper.LyncWrapper @_ApplicationInterface)
	{
		mProfileName = ResourceTextLookup.LookupText(-444486754);
		_Plugin = @_ApplicationInterface;
		LoadSettings();
	}

	private string mProfileName = ResourceTextLookup.LookupText(-444486754);

	public RegistrySettings()
	{
	}

	public string GetProfileName()
	{
		return mProfileName;
	}

	public void SetProfileName(string value)
	{
		mProfileName = value;
	}

	public bool GetEnabled()
	{
		return _Enabled;
	}

	public void SetEnabled(bool value)
	{
		if (_Enabled != value)
		{
			_Enabled = value;
		}
	}

	public bool GetIsVisible()
	{
		return _IsVisible;
	}

	public void SetIsVisible(bool value)
	{
		_IsVisible = value;
	}

	public bool GetStartWithWindows()
	{
		return _StartWithWindows;
	}

	public void SetStartWithWindows(bool value)
	{
		_StartWithWindows = value;
		// The key is opened writable and no try surrounds it, so a missing key or an unset plugin
		// throws straight to the caller.
		Microsoft.Win32.Registry.CurrentUser.OpenSubKey(GetCallController().ApplicationRegistryRoot(), true).SetValue(ResourceTextLookup.LookupText(-444486764), value);
	}

	public ALVORIA.LyncWrapper.LyncWrapper GetLyncWrapper()
	{
		return _Plugin;
	}

	public void SetLyncWrapper(ALVORIA.LyncWrapper.LyncWrapper value)
	{
		_Plugin = value;
	}

	public ALVORIA.PluginInterfaces.Interfaces.IKDTeleHandler GetCallController()
	{
		return _Plugin.CallController;
	}

	public void SetCallController(ALVORIA.PluginInterfaces.Interfaces.IKDTeleHandler value)
	{
		_Plugin.CallController = value;
	}

	internal void SaveSettings()
	{
		try
		{
			// If opening fails, or a later SetValue fails, the catch drops the rest of the save,
			// leaving any values already written in place.
			Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(GetCallController().ApplicationRegistryRoot(), true);
			registryKey.SetValue(ResourceTextLookup.LookupText(-444486730), mProfileName);
			registryKey.SetValue(ResourceTextLookup.LookupText(-444486690), GetEnabled());
			registryKey.SetValue(ResourceTextLookup.LookupText(-444486661), GetIsVisible());
			registryKey.SetValue(ResourceTextLookup.LookupText(-444486687), GetStartWithWindows());
		}
		catch
		{
		}
	}

	internal void LoadSettings()
	{
		try
		{
			Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(GetCallController().ApplicationRegistryRoot());
			SetProfileName(registryKey.GetValue(ResourceTextLookup.LookupText(-444486730), string.Empty).ToString());
			// A blank or whitespace-only stored name falls back to the default profile name.
			if (string.IsNullOrEmpty(GetProfileName()) || string.IsNullOrWhiteSpace(GetProfileName()))
			{
				SetProfileName(ResourceTextLookup.LookupText(-444486754));
			}
			string enabledText = registryKey.GetValue(ResourceTextLookup.LookupText(-444486690), ResourceTextLookup.LookupText(-444486897)).ToString();
			bool enabled = default(bool);
			// TryParse leaves false when the text isn't True or False in any letter case, so a
			// stored "1" loads as false.
			bool.TryParse(enabledText, out enabled);
			SetEnabled(enabled);
			string isVisibleText = registryKey.GetValue(ResourceTextLookup.LookupText(-444486661), ResourceTextLookup.LookupText(-444486897)).ToString();
			bool isVisible = default(bool);
			bool.TryParse(isVisibleText, out isVisible);
			SetIsVisible(isVisible);
			string startWithWindowsText = registryKey.GetValue(ResourceTextLookup.LookupText(-444486687), ResourceTextLookup.LookupText(-444486897)).ToString();
			bool startWithWindows = default(bool);
			bool.TryParse(startWithWindowsText, out startWithWindows);
			// Assigned directly, not through SetStartWithWindows, which would write back to the
			// registry during loading.
			_StartWithWindows = startWithWindows;
		}
		catch
		{
			// A missing key makes registryKey null, and the resulting exception lands here;
			// StartWithWindows keeps whatever was set before the failure.
			SetProfileName(ResourceTextLookup.LookupText(-444486754));
			SetEnabled(false);
			SetIsVisible(false);
		}
	}
}
