/*
 * Exposes layout, search and internal-call settings as typed properties that read stored strings,
 * parse them and fall back to fixed defaults when a value is missing or cannot be parsed. Some
 * getters read only the local store through ReadRegistryKey. Others first ask
 * ServerSettingsController.Instance.ReadSetting and read a local key only when the server result
 * counts as missing. Most setters convert the value with ToString and write it through
 * Instance.WriteCurrentUserKey. Several getters keep nullable cache fields, so the first read
 * fixes the value for later reads until a setter replaces it. Server-backed getters also record in
 * the shared valueLoaded field whether the server supplied a value.
 */
using System;

namespace NorreVio.Controller
{
	public sealed partial class RegistryController
	{
		/// <summary>
		/// Reads the local key only. A missing or empty value gives false, and so does a value
		/// bool.Parse rejects, such as "yes", because it lands in the catch. The setter writes
		/// "True" or "False", which bool.Parse reads back because it ignores case.
		/// </summary>
		public bool InternalSearchExactMatchesINCOMING
		{
			get
			{
				RegistryController.eRegKeys eRegKey = RegistryController.eRegKeys.internSearch_Exact_Matches_INCOMING;
				string value = string.Empty;
				bool isSet;
				try
				{
					value = ReadRegistryKey(eRegKey.ToString());
					isSet = (string.IsNullOrEmpty(value) ? false : bool.Parse(value));
				}
				catch
				{
					isSet = false;
				}
				return isSet;
			}
			set
			{
				RegistryController.eRegKeys eRegKey = RegistryController.eRegKeys.internSearch_Exact_Matches_INCOMING;
				Instance.WriteCurrentUserKey(eRegKey.ToString(), value.ToString());
			}
		}

		/// <summary>
		/// Same read and write pattern as the incoming flag, but on the outgoing key, with a
		/// default of false.
		/// </summary>
		public bool InternalSearchExactMatchesOUTGOING
		{
			get
			{
				RegistryController.eRegKeys eRegKey = RegistryController.eRegKeys.internSearch_Exact_Matches_OUTGOING;
				string value = string.Empty;
				bool isSet;
				try
				{
					value = ReadRegistryKey(eRegKey.ToString());
					isSet = (string.IsNullOrEmpty(value) ? false : bool.Parse(value));
				}
				catch
				{
					isSet = false;
				}
				return isSet;
			}
			set
			{
				RegistryController.eRegKeys eRegKey = RegistryController.eRegKeys.internSearch_Exact_Matches_OUTGOING;
				Instance.WriteCurrentUserKey(eRegKey.ToString(), value.ToString());
			}
		}

		/// <summary>
		/// The expander counts as closed (false) unless the local key holds a value that parses to
		/// true.
		/// </summary>
		public bool PdlExpanderOpen
		{
			get
			{
				RegistryController.eRegKeys eRegKey = RegistryController.eRegKeys.cfg_PDL_Expander_Open;
				string value = string.Empty;
				bool isSet;
				try
				{
					value = ReadRegistryKey(eRegKey.ToString());
					isSet = (string.IsNullOrEmpty(value) ? false : bool.Parse(value));
				}
				catch
				{
					isSet = false;
				}
				return isSet;
			}
			set
			{
				RegistryController.eRegKeys eRegKey = RegistryController.eRegKeys.cfg_PDL_Expander_Open;
				Instance.WriteCurrentUserKey(eRegKey.ToString(), value.ToString());
			}
		}

		/// <summary>
		/// Width defaults to 300 when the key is empty or not a number. double.Parse and
		/// value.ToString both use the current culture, so a stored width reads back unchanged only
		/// while that culture stays the same.
		/// </summary>
		public double LyncControlWidth
		{
			get
			{
				RegistryController.eRegKeys eRegKey = RegistryController.eRegKeys.cfg_Lync_Control_Width;
				string value = string.Empty;
				double num;
				try
				{
					value = ReadRegistryKey(eRegKey.ToString());
					num = (string.IsNullOrEmpty(value) ? 300 : double.Parse(value));
				}
				catch
				{
					num = 300;
				}
				return num;
			}
			set
			{
				RegistryController.eRegKeys eRegKey = RegistryController.eRegKeys.cfg_Lync_Control_Width;
				Instance.WriteCurrentUserKey(eRegKey.ToString(), value.ToString());
			}
		}

		/// <summary>
		/// Same pattern as LyncControlWidth, with a default of 200.
		/// </summary>
		public double PdlDescriptWidth
		{
			get
			{
				RegistryController.eRegKeys eRegKey = RegistryController.eRegKeys.cfg_PDL_Descript_Width;
				string value = string.Empty;
				double num;
				try
				{
					value = ReadRegistryKey(eRegKey.ToString());
					num = (string.IsNullOrEmpty(value) ? 200 : double.Parse(value));
				}
				catch
				{
					num = 200;
				}
				return num;
			}
			set
			{
				RegistryController.eRegKeys eRegKey = RegistryController.eRegKeys.cfg_PDL_Descript_Width;
				Instance.WriteCurrentUserKey(eRegKey.ToString(), value.ToString());
			}
		}

		public string LyncClientLanguage
		{
			get
			{
				string value = string.Empty;
				string iETFLanguageTag;
				try
				{
					// Reads the Communicator UI language LCID from the current-user hive and turns
					// it into an IETF tag, for example 1031 becomes "de-DE". An empty value
					// returns an empty string without any culture lookup.
					value = ReadRegistryCUKey("Software\\Microsoft\\Communicator", "UILanguageLCID");
					if (string.IsNullOrEmpty(value))
					{
						iETFLanguageTag = string.Empty;
						return iETFLanguageTag;
					}
					int num = -1;
					try
					{
						// TryParse sets num to 0 when parsing fails, which overwrites the -1, and
						// its result is not checked. Any exception from GetCultureInfo falls to
						// the inner catch and yields an empty string.
						int.TryParse(value, out num);
						iETFLanguageTag = System.Globalization.CultureInfo.GetCultureInfo(num).IetfLanguageTag;
					}
					catch
					{
						iETFLanguageTag = string.Empty;
					}
				}
				catch
				{
					iETFLanguageTag = string.Empty;
				}
				return iETFLanguageTag;
			}
		}

		public int MinimumNumberLength
		{
			get
			{
				RegistryController.eRegKeys eRegKey = RegistryController.eRegKeys.cfg_Min_Number_Len;
				string value;
				try
				{
					// Here ReadSetting sits directly in the outer try, so if it throws, the getter
					// returns 4 without consulting the local Min_Num_Len key.
					value = ServerSettingsController.Instance.ReadSetting(eRegKey.ToString());
					// Only an empty string counts as missing. A null result sets valueLoaded to
					// true, skips the local key and then gives the default 4 through
					// IsNullOrEmpty.
					valueLoaded = value != string.Empty;
					if (!valueLoaded)
					{
						eRegKey = RegistryController.eRegKeys.Min_Num_Len;
						value = ReadRegistryKey(eRegKey.ToString());
					}
					return string.IsNullOrEmpty(value) ? 4 : int.Parse(value);
				}
				catch
				{
					return 4;
				}
			}
		}

		public int DisplayCRMValuesFontSize
		{
			get
			{
				string value = string.Empty;
				// The server value wins. An empty server value falls back to the local key
				// DisplayCRMValuesFontSize, which the setter writes.
				RegistryController.eRegKeys eRegKey = RegistryController.eRegKeys.cfg_Display_CRM_Values_Fontsize;
				try
				{
					try
					{
						// Exceptions from the server read are swallowed, so value stays empty and
						// the local key is read instead.
						value = ServerSettingsController.Instance.ReadSetting(eRegKey.ToString());
					}
					catch
					{
					}
					valueLoaded = value != string.Empty;
					if (!valueLoaded)
					{
						eRegKey = RegistryController.eRegKeys.DisplayCRMValuesFontSize;
						value = ReadRegistryKey(eRegKey.ToString());
					}
					// A missing value gives 18, but a value int.Parse rejects lands in the catch
					// and gives 11, so the two fallbacks return different sizes.
					return string.IsNullOrEmpty(value) ? 18 : int.Parse(value);
				}
				catch
				{
					return 11;
				}
			}
			set
			{
				RegistryController.eRegKeys eRegKey = RegistryController.eRegKeys.DisplayCRMValuesFontSize;
				Instance.WriteCurrentUserKey(eRegKey.ToString(), value.ToString());
			}
		}

		public int DisplayValueFontSize
		{
			get
			{
				string value = string.Empty;
				RegistryController.eRegKeys eRegKey = RegistryController.eRegKeys.cfg_Display_Values_Fontsize;
				try
				{
					try
					{
						value = ServerSettingsController.Instance.ReadSetting(eRegKey.ToString());
					}
					catch
					{
					}
					// Every server-backed getter overwrites the shared valueLoaded field, so it
					// reflects only the most recent such read.
					valueLoaded = value != string.Empty;
					if (!valueLoaded)
					{
						eRegKey = RegistryController.eRegKeys.DisplayValueFontSize;
						value = ReadRegistryKey(eRegKey.ToString());
					}
					// The default is 32 both when the value is empty and when it cannot be parsed.
					return string.IsNullOrEmpty(value) ? 32 : int.Parse(value);
				}
				catch
				{
					return 32;
				}
			}
			set
			{
				RegistryController.eRegKeys eRegKey = RegistryController.eRegKeys.DisplayValueFontSize;
				Instance.WriteCurrentUserKey(eRegKey.ToString(), value.ToString());
			}
		}

		public int X_Offset
		{
			get
			{
				string value = string.Empty;
				// The server key cfg_Offset_X takes priority, and the local X_Offset key that the
				// setter writes is the fallback. The default is 0.
				RegistryController.eRegKeys eRegKey = RegistryController.eRegKeys.cfg_Offset_X;
				try
				{
					try
					{
						value = ServerSettingsController.Instance.ReadSetting(eRegKey.ToString());
					}
					catch
					{
					}
					valueLoaded = value != string.Empty;
					if (!valueLoaded)
					{
						eRegKey = RegistryController.eRegKeys.X_Offset;
						value = ReadRegistryKey(eRegKey.ToString());
					}
					return string.IsNullOrEmpty(value) ? 0 : int.Parse(value);
				}
				catch
				{
					return 0;
				}
			}
			set
			{
				RegistryController.eRegKeys eRegKey = RegistryController.eRegKeys.X_Offset;
				Instance.WriteCurrentUserKey(eRegKey.ToString(), value.ToString());
			}
		}

		public int Y_Offset
		{
			get
			{
				string value = string.Empty;
				RegistryController.eRegKeys eRegKey = RegistryController.eRegKeys.cfg_Offset_Y;
				try
				{
					try
					{
						value = ServerSettingsController.Instance.ReadSetting(eRegKey.ToString());
					}
					catch
					{
					}
					valueLoaded = value != string.Empty;
					if (!valueLoaded)
					{
						eRegKey = RegistryController.eRegKeys.Y_Offset;
						value = ReadRegistryKey(eRegKey.ToString());
					}
					// With no stored value, the default depends on the default plugin: 100 when
					// its PluginName contains "4.0.xx.xx", otherwise 0, which also covers the case
					// where there is no default plugin. Any exception in this expression,
					// including one from PluginManager, returns 0.
					return string.IsNullOrEmpty(value) ? (UIController.Instance.PluginManager.DefaultPlugin == null || !UIController.Instance.PluginManager.DefaultPlugin.PluginName.Contains("4.0.xx.xx") ? 0 : 100) : int.Parse(value);
				}
				catch
				{
					return 0;
				}
			}
			set
			{
				RegistryController.eRegKeys eRegKey = RegistryController.eRegKeys.Y_Offset;
				Instance.WriteCurrentUserKey(eRegKey.ToString(), value.ToString());
			}
		}

		public bool isLyncChatEnabled
		{
			get
			{
				string value = string.Empty;
				// The server key and the local key share the name isLyncChatEnabled, so the
				// fallback reads that same name locally.
				RegistryController.eRegKeys eRegKey = RegistryController.eRegKeys.isLyncChatEnabled;
				bool isLyncChatEnabled;
				try
				{
					try
					{
						value = ServerSettingsController.Instance.ReadSetting(eRegKey.ToString());
					}
					catch
					{
					}
					valueLoaded = value != string.Empty;
					if (!valueLoaded)
					{
						eRegKey = RegistryController.eRegKeys.isLyncChatEnabled;
						value = ReadRegistryKey(eRegKey.ToString());
					}
					// A missing value means enabled (true), while an unparseable value or any
					// other exception means disabled (false).
					return string.IsNullOrEmpty(value) ? true : bool.Parse(value);
				}
				catch (Exception)
				{
					isLyncChatEnabled = false;
				}
				return isLyncChatEnabled;
			}
			set
			{
				RegistryController.eRegKeys eRegKey = RegistryController.eRegKeys.isLyncChatEnabled;
				Instance.WriteCurrentUserKey(eRegKey.ToString(), value.ToString());
			}
		}

		public bool InternalCall_ShowBalloon_IN
		{
			get
			{
				string value = string.Empty;
				RegistryController.eRegKeys eRegKey = RegistryController.eRegKeys.internCall_showBalloon_IN;
				// Once cached, the value is returned without touching the server or the registry.
				// The cache also stores defaults, so a first read that fell back to true keeps
				// returning true until the setter assigns a new value.
				if (cachedInternalCallShowBalloonIn.HasValue)
				{
					return cachedInternalCallShowBalloonIn.Value;
				}
				try
				{
					try
					{
						value = ServerSettingsController.Instance.ReadSetting(eRegKey.ToString());
					}
					catch
					{
					}
					valueLoaded = value != string.Empty;
					if (!valueLoaded)
					{
						eRegKey = RegistryController.eRegKeys.internCall_showBalloon_IN;
						value = ReadRegistryKey(eRegKey.ToString());
					}
					if (string.IsNullOrEmpty(value))
					{
						cachedInternalCallShowBalloonIn = true;
					}
					else
					{
						cachedInternalCallShowBalloonIn = new bool?(bool.Parse(value));
					}
					return cachedInternalCallShowBalloonIn.Value;
				}
				catch
				{
					cachedInternalCallShowBalloonIn = true;
					return cachedInternalCallShowBalloonIn.Value;
				}
			}
			set
			{
				RegistryController.eRegKeys eRegKey = RegistryController.eRegKeys.internCall_showBalloon_IN;
				// The cache is updated before the write, so later reads return the new value
				// without asking the server again.
				cachedInternalCallShowBalloonIn = new bool?(value);
				Instance.WriteCurrentUserKey(eRegKey.ToString(), value.ToString());
			}
		}

		/// <summary>
		/// Mirrors the incoming balloon flag on the OUT keys, with the same caching and the same
		/// default of true.
		/// </summary>
		public bool InternalCall_ShowBalloon_OUT
		{
			get
			{
				string value = string.Empty;
				RegistryController.eRegKeys eRegKey = RegistryController.eRegKeys.internCall_showBalloon_OUT;
				if (cachedInternalCallShowBalloonOut.HasValue)
				{
					return cachedInternalCallShowBalloonOut.Value;
				}
				try
				{
					try
					{
						value = ServerSettingsController.Instance.ReadSetting(eRegKey.ToString());
					}
					catch
					{
					}
					valueLoaded = value != string.Empty;
					if (!valueLoaded)
					{
						eRegKey = RegistryController.eRegKeys.internCall_showBalloon_OUT;
						value = ReadRegistryKey(eRegKey.ToString());
					}
					if (string.IsNullOrEmpty(value))
					{
						cachedInternalCallShowBalloonOut = true;
					}
					else
					{
						cachedInternalCallShowBalloonOut = new bool?(bool.Parse(value));
					}
					return cachedInternalCallShowBalloonOut.Value;
				}
				catch
				{
					cachedInternalCallShowBalloonOut = true;
					return true;
				}
			}
			set
			{
				RegistryController.eRegKeys eRegKey = RegistryController.eRegKeys.internCall_showBalloon_OUT;
				cachedInternalCallShowBalloonOut = new bool?(value);
				Instance.WriteCurrentUserKey(eRegKey.ToString(), value.ToString());
			}
		}

		/// <summary>
		/// Not cached: each read queries the server, then the local key if needed. The default is
		/// false.
		/// </summary>
		public bool InternalCall_NumberLookup_IN
		{
			get
			{
				string value = string.Empty;
				RegistryController.eRegKeys eRegKey = RegistryController.eRegKeys.internCall_NumberLookup_IN;
				bool isSet;
				try
				{
					try
					{
						value = ServerSettingsController.Instance.ReadSetting(eRegKey.ToString());
					}
					catch
					{
					}
					valueLoaded = value != string.Empty;
					if (!valueLoaded)
					{
						eRegKey = RegistryController.eRegKeys.internCall_NumberLookup_IN;
						value = ReadRegistryKey(eRegKey.ToString());
					}
					isSet = (string.IsNullOrEmpty(value) ? false : bool.Parse(value));
				}
				catch
				{
					isSet = false;
				}
				return isSet;
			}
			set
			{
				RegistryController.eRegKeys eRegKey = RegistryController.eRegKeys.internCall_NumberLookup_IN;
				Instance.WriteCurrentUserKey(eRegKey.ToString(), value.ToString());
			}
		}

		/// <summary>
		/// Same uncached pattern as the incoming lookup flag, on the OUT keys, with a default of
		/// false.
		/// </summary>
		public bool InternalCall_NumberLookup_OUT
		{
			get
			{
				string value = string.Empty;
				RegistryController.eRegKeys eRegKey = RegistryController.eRegKeys.internCall_NumberLookup_OUT;
				bool isSet;
				try
				{
					try
					{
						value = ServerSettingsController.Instance.ReadSetting(eRegKey.ToString());
					}
					catch
					{
					}
					valueLoaded = value != string.Empty;
					if (!valueLoaded)
					{
						eRegKey = RegistryController.eRegKeys.internCall_NumberLookup_OUT;
						value = ReadRegistryKey(eRegKey.ToString());
					}
					isSet = (string.IsNullOrEmpty(value) ? false : bool.Parse(value));
				}
				catch
				{
					isSet = false;
				}
				return isSet;
			}
			set
			{
				RegistryController.eRegKeys eRegKey = RegistryController.eRegKeys.internCall_NumberLookup_OUT;
				Instance.WriteCurrentUserKey(eRegKey.ToString(), value.ToString());
			}
		}

		public bool InternalCall_OpenIE_IN
		{
			get
			{
				string value = string.Empty;
				RegistryController.eRegKeys eRegKey = RegistryController.eRegKeys.internCall_OpenIExplorer_IN;
				bool isSet;
				try
				{
					try
					{
						value = ServerSettingsController.Instance.ReadSetting(eRegKey.ToString());
					}
					catch
					{
					}
					// Uses IsNullOrEmpty, unlike the other getters' comparison with string.Empty,
					// so a null server result also falls through to the local key.
					valueLoaded = !string.IsNullOrEmpty(value);
					if (!valueLoaded)
					{
						eRegKey = RegistryController.eRegKeys.internCall_OpenIExplorer_IN;
						value = ReadRegistryKey(eRegKey.ToString());
					}
					isSet = (string.IsNullOrEmpty(value) ? false : bool.Parse(value));
				}
				catch
				{
					isSet = false;
				}
				return isSet;
			}
			set
			{
				RegistryController.eRegKeys eRegKey = RegistryController.eRegKeys.internCall_OpenIExplorer_IN;
				Instance.WriteCurrentUserKey(eRegKey.ToString(), value.ToString());
			}
		}

		public bool InternalCall_OpenIE_OUT
		{
			get
			{
				string value = string.Empty;
				RegistryController.eRegKeys eRegKey = RegistryController.eRegKeys.internCall_OpenIExplorer_OUT;
				bool isSet;
				try
				{
					try
					{
						value = ServerSettingsController.Instance.ReadSetting(eRegKey.ToString());
					}
					catch
					{
					}
					valueLoaded = value != string.Empty;
					if (!valueLoaded)
					{
						eRegKey = RegistryController.eRegKeys.internCall_OpenIExplorer_OUT;
						value = ReadRegistryKey(eRegKey.ToString());
					}
					isSet = (string.IsNullOrEmpty(value) ? false : bool.Parse(value));
				}
				catch
				{
					isSet = false;
				}
				return isSet;
			}
			set
			{
				RegistryController.eRegKeys eRegKey = RegistryController.eRegKeys.internCall_OpenIExplorer_OUT;
				Instance.WriteCurrentUserKey(eRegKey.ToString(), value.ToString());
			}
		}

		/// <summary>
		/// Read-only and local. The first read parses the key and caches the number, using 15 when
		/// the value is missing or unparseable. Later reads return the cached number.
		/// </summary>
		public int ConnectionCheckInterval
		{
			get
			{
				RegistryController.eRegKeys eRegKey = RegistryController.eRegKeys.Connection_Check_Intervall;
				if (connectionCheckIntervalCache.HasValue)
				{
					return connectionCheckIntervalCache.Value;
				}
				try
				{
					string str = ReadRegistryKey(eRegKey.ToString());
					if (string.IsNullOrEmpty(str))
					{
						connectionCheckIntervalCache = 15;
					}
					else
					{
						connectionCheckIntervalCache = new int?(int.Parse(str));
					}
					return connectionCheckIntervalCache.Value;
				}
				catch
				{
					connectionCheckIntervalCache = 15;
					return connectionCheckIntervalCache.Value;
				}
			}
		}

		/// <summary>
		/// The cached flag is wrapped in a new nullable each time, so this getter returns a value,
		/// true by default, rather than null.
		/// </summary>
		public bool? AnswerBtnEnabled
		{
			get
			{
				RegistryController.eRegKeys eRegKey = RegistryController.eRegKeys.Cfg_AnswerCall_Button_Enabled;
				if (answerBtnEnabledCache.HasValue)
				{
					return new bool?(answerBtnEnabledCache.Value);
				}
				try
				{
					string str = ReadRegistryKey(eRegKey.ToString());
					if (string.IsNullOrEmpty(str))
					{
						answerBtnEnabledCache = true;
					}
					else
					{
						answerBtnEnabledCache = new bool?(bool.Parse(str));
					}
					return new bool?(answerBtnEnabledCache.Value);
				}
				catch
				{
					answerBtnEnabledCache = true;
					return new bool?(answerBtnEnabledCache.Value);
				}
			}
		}

		/// <summary>
		/// Same caching as AnswerBtnEnabled, but returned as a plain bool with a default of false
		/// (chat not suppressed).
		/// </summary>
		public bool SupressChat
		{
			get
			{
				RegistryController.eRegKeys eRegKey = RegistryController.eRegKeys.CFG_Supress_Message;
				if (cachedSuppressChat.HasValue)
				{
					return cachedSuppressChat.Value;
				}
				try
				{
					string str = ReadRegistryKey(eRegKey.ToString());
					if (string.IsNullOrEmpty(str))
					{
						cachedSuppressChat = false;
					}
					else
					{
						cachedSuppressChat = new bool?(bool.Parse(str));
					}
					return cachedSuppressChat.Value;
				}
				catch
				{
					cachedSuppressChat = false;
					return cachedSuppressChat.Value;
				}
			}
		}

		/// <summary>
		/// Same caching and default of true as AnswerBtnEnabled, on the end-call button key.
		/// </summary>
		public bool? EndcallBtnEnabled
		{
			get
			{
				RegistryController.eRegKeys eRegKey = RegistryController.eRegKeys.Cfg_EndCall_Button_Enabled;
				if (endcallBtnEnabledCache.HasValue)
				{
					return new bool?(endcallBtnEnabledCache.Value);
				}
				try
				{
					string str = ReadRegistryKey(eRegKey.ToString());
					if (string.IsNullOrEmpty(str))
					{
						endcallBtnEnabledCache = true;
					}
					else
					{
						endcallBtnEnabledCache = new bool?(bool.Parse(str));
					}
					return new bool?(endcallBtnEnabledCache.Value);
				}
				catch
				{
					endcallBtnEnabledCache = true;
					return new bool?(endcallBtnEnabledCache.Value);
				}
			}
		}

		public int SavingTimeInterval
		{
			get
			{
				string value = string.Empty;
				RegistryController.eRegKeys eRegKey = RegistryController.eRegKeys.cfg_Outlook_saving_time_intervall;
				int num;
				if (cachedSavingTimeInterval.HasValue)
				{
					num = cachedSavingTimeInterval.Value;
				}
				else
				{
					try
					{
						value = Instance.ReadRegistryKey(eRegKey.ToString());
						// Convert.ToInt16 accepts only -32768 to 32767. Larger numbers and empty
						// or non-numeric strings throw and cache 500, so for example "40000" gives
						// 500. A null string converts to 0 instead of throwing.
						cachedSavingTimeInterval = new int?(Convert.ToInt16(value));
						num = cachedSavingTimeInterval.Value;
					}
					catch
					{
						cachedSavingTimeInterval = 500;
						num = cachedSavingTimeInterval.Value;
					}
				}
				return num;
			}
		}

		public string SearchPotentialMatches
		{
			get
			{
				RegistryController.eRegKeys eRegKey = RegistryController.eRegKeys.cfg_searchPotentialMatch;
				string str;
				// null marks the cache as unloaded. An empty string is treated as a loaded result,
				// so an empty value is not looked up again.
				if (searchPotentialMatchesCache == null)
				{
					try
					{
						searchPotentialMatchesCache = ServerSettingsController.Instance.ReadSetting(eRegKey.ToString());
						valueLoaded = !string.IsNullOrEmpty(searchPotentialMatchesCache);
						if (!valueLoaded)
						{
							// The fallback reads the local SearchPotentialMatches key, while the
							// setter writes cfg_searchPotentialMatch through WriteRegistryCUKey. A
							// value set here is therefore served from the cache on later reads,
							// not from this fallback key.
							eRegKey = RegistryController.eRegKeys.SearchPotentialMatches;
							searchPotentialMatchesCache = Instance.ReadRegistryKey(eRegKey.ToString());
						}
						if (searchPotentialMatchesCache == null)
						{
							searchPotentialMatchesCache = string.Empty;
						}
						str = searchPotentialMatchesCache;
					}
					catch
					{
						searchPotentialMatchesCache = string.Empty;
						str = searchPotentialMatchesCache;
					}
				}
				else
				{
					str = searchPotentialMatchesCache;
				}
				return str;
			}
			set
			{
				RegistryController.eRegKeys eRegKey = RegistryController.eRegKeys.cfg_searchPotentialMatch;
				// Writes only when the value differs from the cache, so setting the same string
				// twice causes a single registry write. A set made before any read compares
				// against null.
				if (searchPotentialMatchesCache != value)
				{
					searchPotentialMatchesCache = value;
					Instance.WriteRegistryCUKey(eRegKey.ToString(), searchPotentialMatchesCache.ToString());
				}
			}
		}
	}
}
