/*
 * Tracks the current phone call, a second parallel call and chat conversations, and turns typed
 * numbers into dial strings. RegisterPluginEvents and RegisterChatPluginEvent subscribe this
 * object's handlers to each enabled line or chat plugin. From then on, plugin events create,
 * update and clear the active and parallel call items and show them through the balloon interface
 * given to the constructor. Before a plugin dials, ProcessNumberBeforeDial picks a number
 * translation by registry flags and plugin type name. Settings are read from the registry,
 * server-settings and UI controller singletons, and several members also write them back.
 */
using ALVORIA.CrmDataProvider.PerfectCoding;
using ALVORIA.CrmDataProvider.Helper;
using ALVORIA.PluginInterfaces.Interfaces;
using static ALVORIA.PluginInterfaces.TAPI3LibComponents;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using NorreVio.Controller;
using NorreVio.Helper;
using NorreVio.Interfaces;
using NorreVio.ViewModel;

namespace NorreVio.Classes
{
	public partial class PluginDataManager : IKDTeleHandler
	{
		/// <summary>
		/// Direction of a call item. CurrentCallNumber reads the caller number for Incoming and
		/// Unknown and the called number for Outgoing, and CreateNewCall routes every value other
		/// than Incoming to the outgoing-call path.
		/// </summary>
		public enum CallDirection
		{
			Unknown = 0,
			Incoming = 1,
			Outgoing = 2
		}

		/// <summary>
		/// Signature of the handlers that Instance_OutgoingCallRecognized invokes with the new
		/// active call item once an outgoing call has been set up.
		/// </summary>
		public delegate void NewActiveCallDelegate(CTICallItem x);

		/// <summary>
		/// Cache for ExtensionSeperator. It is filled on the first call and not reread, so a
		/// changed server setting only shows up in a new instance. TranslateNumberFailover reads
		/// the setting itself and does not use this cache.
		/// </summary>
		private string _ExtensionSepatator;

		/// <summary>
		/// Backing field of ActiveCTICall. Write through the property, because the setter switches
		/// plugin availability on the transitions between no call and a call; assigning the field
		/// directly would skip that.
		/// </summary>
		private CTICallItem _liveCallItem;

		/// <summary>
		/// Second call item, used for incoming calls that arrive with a negative id. When the
		/// active call disconnects while this one is still offering, DorroNoCallStateEvent promotes
		/// it to the active call.
		/// </summary>
		private CTICallItem _parallelCallItem;

		/// <summary>
		/// Set before a dial-out that starts from CRM data. Instance_OutgoingCallRecognized reads
		/// it on the instance linked in UIController, calls SetCRMInfoOnce on the new call and
		/// resets it to false, so it applies to one call only.
		/// </summary>
		public bool IsCallingOutFromCRM;

		/// <summary>
		/// GUI owner passed to the constructor. New call and chat items are added to it, and
		/// CreateNewCall and icp_NewChatEvent skip the GUI step when it is null.
		/// </summary>
		private IBalloonInterface _balloonInterface;

		/// <summary>
		/// Copy of _balloonInterface. It is taken each time a call or chat is added, and
		/// DorroNoCallStateEvent later closes the balloon and deletes calls through it. It stays
		/// null until one of those methods has copied it.
		/// </summary>
		private IBalloonInterface _balloonIntTmp;

		/// <summary>
		/// Public delegate field that is separate from the NewActiveCallCreated event. The event is
		/// raised through _OnNewActiveCall, not through this field.
		/// </summary>
		public NewActiveCallDelegate OnNewActiveCallDelegateHandler;

		/// <summary>
		/// Backing delegate of NewActiveCallCreated. The event accessors replace it only by
		/// compare-and-swap, and Instance_OutgoingCallRecognized invokes it directly.
		/// </summary>
		private NewActiveCallDelegate _OnNewActiveCall;

		private bool _isOnHibernate;

		/// <summary>
		/// Chat items created by icp_NewChatEvent. The chat handlers find the item for an event by
		/// comparing its ConversationObject with the event's conversation object.
		/// </summary>
		private List<CTIChatItem> _activeChatItems = new List<CTIChatItem>();

		private DateTime _hibernateBegininingTime = DateTime.Now;

		/// <summary>
		/// Stores the GUI owner and subscribes no plugin events. RegisterPluginEvents and
		/// RegisterChatPluginEvent must be called afterwards before any calls or chats are tracked.
		/// </summary>
		public PluginDataManager(IBalloonInterface inGuiOwner)
		{
			_balloonInterface = inGuiOwner;
		}

		/// <summary>
		/// Lock-free accessors. Each builds a new combined or reduced delegate from the current
		/// value and installs it with Interlocked.CompareExchange, so two threads adding or
		/// removing handlers at the same time do not lose each other's change.
		/// </summary>
		public event NewActiveCallDelegate NewActiveCallCreated
		{
			add
			{
				NewActiveCallDelegate currentHandlers = _OnNewActiveCall;
				NewActiveCallDelegate expectedHandlers;
				do
				{
					expectedHandlers = currentHandlers;
					NewActiveCallDelegate updatedHandlers = (NewActiveCallDelegate)System.Delegate.Combine(expectedHandlers, value);
					// CompareExchange returns the value that was actually in the field. If that is
					// not expectedHandlers, another thread changed the list in between, and the
					// loop retries from the fresh value. Delegate.Combine never changes the old
					// list, so a retry starts from a valid value.
					currentHandlers = System.Threading.Interlocked.CompareExchange(ref _OnNewActiveCall, updatedHandlers, expectedHandlers);
				}
				while (currentHandlers != expectedHandlers);
			}
			remove
			{
				NewActiveCallDelegate currentHandlers = _OnNewActiveCall;
				NewActiveCallDelegate expectedHandlers;
				do
				{
					expectedHandlers = currentHandlers;
					// Removing a handler that is not in the list returns the list unchanged, and
					// removing the last handler yields null. The same retry rule as in add keeps
					// concurrent changes.
					NewActiveCallDelegate updatedHandlers = (NewActiveCallDelegate)System.Delegate.Remove(expectedHandlers, value);
					currentHandlers = System.Threading.Interlocked.CompareExchange(ref _OnNewActiveCall, updatedHandlers, expectedHandlers);
				}
				while (currentHandlers != expectedHandlers);
			}
		}

		/// <summary>
		/// Read-only alias of ActiveCTICall. Reading it never triggers the availability logic of
		/// the setter.
		/// </summary>
		public CTICallItem ActiveCall => ActiveCTICall;

		/// <summary>
		/// Plain get and set with no side effects, unlike ActiveCTICall. Assigning null here does
		/// not close or remove the call in the GUI.
		/// </summary>
		public CTICallItem ParallelCall
		{
			get
			{
				return _parallelCallItem;
			}
			set
			{
				_parallelCallItem = value;
			}
		}

		public List<CTIChatItem> ActiveChatItems => _activeChatItems;

		/// <summary>
		/// Current main call. The setter acts only on transitions: null to a call marks matching
		/// plugins busy, and a call to null marks them available. Replacing one call with another,
		/// or null with null, changes only the field.
		/// </summary>
		public CTICallItem ActiveCTICall
		{
			get
			{
				return _liveCallItem;
			}
			[MethodName("ActiveCTICall_set")]
			set
			{
				// Every traced member here opens a debug session with a new id when debugging is
				// on and closes it in finally. iDebugger stays null when debugging is off, which
				// is why every log line checks both flags.
				IDebugger iDebugger = null;
				if (Debugger.DebuggingIsActive)
				{
					iDebugger = Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging("ActiveCTICall_set", null);
				}
				try
				{
					// Plugin availability is touched only when this registry option is on. The
					// field assignment further down runs in every case.
					if (RegistryController.Instance.AffectLyncAvailability)
					{
						if (value == null && _liveCallItem != null)
						{
							ILinePlugin iLinePlugin = null;
							foreach (ILinePlugin registeredPlugin in UIController.Instance.PluginManager.RegisteredPlugins)
							{
								iLinePlugin = registeredPlugin;
								// Only ready plugins whose lower-cased name contains the text
								// tested here are changed. An exception from one plugin is
								// swallowed so that the loop still reaches the others.
								if (iLinePlugin != null && iLinePlugin.PluginName.ToLower().Contains("lync") && iLinePlugin.PluginReady)
								{
									try
									{
										iLinePlugin.ChangeAvailabilityToAvailable();
									}
									catch
									{
									}
								}
							}
						}
						else if (value != null && _liveCallItem == null)
						{
							ILinePlugin iLinePlugin = null;
							foreach (ILinePlugin registeredPlugin in UIController.Instance.PluginManager.RegisteredPlugins)
							{
								iLinePlugin = registeredPlugin;
								if (iLinePlugin != null && iLinePlugin.PluginName.ToLower().Contains("lync") && iLinePlugin.PluginReady)
								{
									try
									{
										iLinePlugin.ChangeAvailabilityToBusy();
									}
									catch
									{
									}
								}
							}
						}
					}
					// Assigned after the plugin loops on purpose: the transition tests above
					// compare the new value with the old one, which must still be in the field
					// while they run.
					_liveCallItem = value;
					if (Debugger.DebuggingIsActive && iDebugger != null)
					{
						iDebugger.Information((value == null) ? "null" : value.UniqueCallIdentifier.ToString());
					}
					if (Debugger.DebuggingIsActive && iDebugger != null)
					{
						iDebugger.Information("STATUSCODE_ACTIVE");
					}
				}
				catch (Exception e)
				{
					// Logs the exception and its whole inner-exception chain. Unless
					// ThrowOnException is set, the setter then returns normally; if the failure
					// came before the assignment, _liveCallItem keeps its old value.
					if (Debugger.DebuggingIsActive && iDebugger != null)
					{
						iDebugger.Error(e);
						for (Exception innerException = e.InnerException; innerException != null; innerException = innerException.InnerException)
						{
							iDebugger.InnerError(innerException);
						}
						iDebugger.LastException = e;
					}
					if (Debugger.ThrowOnException)
					{
						throw e;
					}
					if (Debugger.DebuggingIsActive && iDebugger != null)
					{
						iDebugger.Information("STATUSCODE_TERMINATE");
					}
				}
				finally
				{
					if (Debugger.DebuggingIsActive && iDebugger != null)
					{
						iDebugger.StopMemberDebugging();
					}
				}
			}
		}

		/// <summary>
		/// Null when no call is active. Example: an incoming call from 5550100 to 200 returns
		/// 5550100, and an outgoing call from 200 to 5550100 also returns 5550100, because the
		/// called number is used for Outgoing.
		/// </summary>
		public string CurrentCallNumber
		{
			get
			{
				string callNumber = null;
				if (ActiveCall != null)
				{
					if (ActiveCall.CallDirection == CallDirection.Incoming)
					{
						callNumber = ActiveCall.CallerNumber;
					}
					else if (ActiveCall.CallDirection == CallDirection.Outgoing)
					{
						callNumber = ActiveCall.CalledNumber;
					}
					else if (ActiveCall.CallDirection == CallDirection.Unknown)
					{
						callNumber = ActiveCall.CallerNumber;
					}
				}
				return callNumber;
			}
		}

		/// <summary>
		/// Stored on the UIController singleton rather than in this class. This lets
		/// TranslateNumberFailover set it while the number is prepared and lets
		/// DorroNoCallStateEvent dial and clear it when the call connects.
		/// </summary>
		public string ExtensionSequence
		{
			get
			{
				return UIController.Instance.ExtensionSequence;
			}
			set
			{
				UIController.Instance.ExtensionSequence = value;
			}
		}

		public bool IsHibernate
		{
			get
			{
				return _isOnHibernate;
			}
			set
			{
				_isOnHibernate = value;
			}
		}

		public RegistryController RegControllerInst => RegistryController.Instance;

		/// <summary>
		/// Also kept on UIController. PrepareNumberForCalling and TranslateNumberFailover switch it
		/// off after using it once, and DialingRulesTranslation switches it off when no suppress
		/// number is set.
		/// </summary>
		public bool SuppressMode
		{
			get
			{
				return UIController.Instance.SuppressNumberMode;
			}
			set
			{
				UIController.Instance.SuppressNumberMode = value;
			}
		}

		/// <summary>
		/// When suppression mode is on and this text is non-empty, the number translators use it in
		/// place of the outside access prefix for the next number only.
		/// </summary>
		public string SuppressNumber
		{
			get
			{
				return UIController.Instance.SuppressNumber;
			}
			set
			{
				UIController.Instance.SuppressNumber = value;
			}
		}

		/// <summary>
		/// Returns the empty text for null or empty input and on any exception. Example with no
		/// optional dial-out strings: "+1 (555) 010-20" loses its brackets, dashes and spaces to
		/// become "+155501020", and the leading '+' then becomes "00", giving "00155501020".
		/// </summary>
		public static string ClearTelephoneNumber(string inNumber)
		{
			string optionalDialOutStrings;
			string number = inNumber;
			if (inNumber == string.Empty || inNumber == null)
			{
				return string.Empty;
			}
			try
			{
				// The setting is a ';'-separated list. Empty entries are dropped by the split, and
				// each remaining entry is removed wherever it occurs in the number, not only at
				// the start.
				optionalDialOutStrings = ServerSettingsController.Instance.OptionalDialOutStrings;
				if (optionalDialOutStrings != null && optionalDialOutStrings != string.Empty)
				{
					string[] dialOutStrings = optionalDialOutStrings.Split(new char[1]
					{
						';'
					}, StringSplitOptions.RemoveEmptyEntries);
					foreach (string dialOutString in dialOutStrings)
					{
						number = number.Replace(dialOutString, string.Empty);
					}
				}
				number = number.Replace("(", string.Empty);
				number = number.Replace(")", string.Empty);
				number = number.Replace("-", string.Empty);
				number = number.Replace("/", string.Empty);
				number = number.Replace(" ", string.Empty);
				number = number.Replace(" ", string.Empty);
				// A leading '+' always becomes "00" here, whatever exit code is configured. A
				// number that is empty after the removals above throws at Substring and ends in
				// the catch, which gives the empty text.
				if (number.Substring(0, 1) == "+")
				{
					number = "00" + number.Substring(1);
				}
				return number;
			}
			catch
			{
			}
			return string.Empty;
		}

		public string ApplicationRegistryRoot()
		{
			return ALVORIA.CrmDataProvider.DPController.DPRegistryController.ApplicationRegistryRoot;
		}

		public void DebugMessage(string msg)
		{
			if (UIController.Instance.DebugMode)
			{
				UIController.Instance.DebugMsg(msg);
			}
		}

		/// <summary>
		/// Passes the password text straight to the helper. Encrypt below passes the password as
		/// UTF-8 bytes instead, so the two calls reach the helper with different argument types.
		/// </summary>
		public string Decrypt(string cipherText, string password)
		{
			return CryptoHelper.DecryptText(cipherText, password);
		}

		/// <summary>
		/// A missing setting, or text that bool.Parse rejects, gives false. bool.Parse accepts
		/// "true" and "false" in any letter case.
		/// </summary>
		public bool DoForceEventDrops()
		{
			bool result = default(bool);
			try
			{
				result = bool.Parse(ServerSettingsController.Instance.ReadSetting("DoForceEventDrops"));
				return result;
			}
			catch
			{
			}
			return false;
		}

		/// <summary>
		/// Null or empty clear text gives the empty text without calling the helper. Any other text
		/// is encrypted with the UTF-8 bytes of the password.
		/// </summary>
		public string Encrypt(string clearText, string password)
		{
			if (!string.IsNullOrEmpty(clearText))
			{
				return CryptoHelper.EncryptText(clearText, System.Text.Encoding.UTF8.GetBytes(password));
			}
			return string.Empty;
		}

		/// <summary>
		/// Falls back to "---" when the setting is null or empty. Whatever value is chosen, the
		/// fallback included, is cached in _ExtensionSepatator on the first call.
		/// </summary>
		public string ExtensionSeperator()
		{
			if (_ExtensionSepatator == null)
			{
				string separator = ServerSettingsController.Instance.ReadSetting("ExtensionSeperator");
				if (string.IsNullOrEmpty(separator))
				{
					separator = "---";
				}
				_ExtensionSepatator = separator;
				return _ExtensionSepatator;
			}
			return _ExtensionSepatator;
		}

		public void FireCustomException(int errorCode, string msq)
		{
			ViewModelLocator.MainStatic.ShowException(new CustomException(errorCode, msq));
		}

		/// <summary>
		/// Unsubscribes every handler by passing each entry of the invocation list through the
		/// event's remove accessor. The list is read once before the loop, so a handler added by
		/// another thread meanwhile stays subscribed.
		/// </summary>
		public void FreeHandlerOn_NewActiveCallCreated()
		{
			if (_OnNewActiveCall != null)
			{
				System.Delegate[] invocationList = _OnNewActiveCall.GetInvocationList();
				if (invocationList != null)
				{
					foreach (System.Delegate handler in invocationList)
					{
						NewActiveCallCreated -= (NewActiveCallDelegate)handler;
					}
				}
			}
		}

		public IBalloonInterface GetGUI()
		{
			return _balloonInterface;
		}

		/// <summary>
		/// Any exception while reading the registry gives the empty text. A value that reads as
		/// null is passed back as null.
		/// </summary>
		public string GetLocalSettingValue(string inName)
		{
			string result = default(string);
			try
			{
				result = RegistryController.Instance.ReadRegistryKey(inName);
				return result;
			}
			catch
			{
			}
			return string.Empty;
		}

		public int GetMinimumNumberLength()
		{
			return RegistryController.Instance.MinimumNumberLength;
		}

		public string GetPreventPopupTelephoneNumber()
		{
			return ServerSettingsController.Instance.PreventPopupTelephoneNumber;
		}

		/// <summary>
		/// Same pattern as GetLocalSettingValue, but for server settings: an exception gives the
		/// empty text, and a null value is returned as null.
		/// </summary>
		public string GetSettingsValue(string inName)
		{
			string result = default(string);
			try
			{
				result = ServerSettingsController.Instance.ReadSetting(inName);
				return result;
			}
			catch
			{
			}
			return string.Empty;
		}

		public void InitiateBallonClosing()
		{
		}

		public bool IsCallActive()
		{
			return ActiveCall != null;
		}

		/// <summary>
		/// True only for an active call that has been connected at least once. A call that is still
		/// offering or ringing gives false.
		/// </summary>
		public bool IsCallConnected()
		{
			if (ActiveCall != null && ActiveCall.HadConnection)
			{
				return true;
			}
			return false;
		}

		public bool IsDebugActive()
		{
			return UIController.Instance.DebugMode;
		}

		/// <summary>
		/// Returns false when no call is active. Otherwise the plugin argument is replaced by the
		/// plugin that owns the active call's id, and that plugin answers the call when it reports
		/// ready.
		/// </summary>
		public bool OpenPendingCall(ILinePlugin plugin, int repeat)
		{
			if (UIController.Instance.DebugMode)
			{
				UIController.Instance.DebugMsg("CRM:OpenPendingCall");
			}
			if (ActiveCall != null)
			{
				plugin = UIController.Instance.PluginManager.GetPluginForCallID(ActiveCall.UniqueCallIdentifier);
				if (UIController.Instance.DebugMode)
				{
					UIController.Instance.DebugMsg("CRM:OpenPendingCall:AnswerCall->");
				}
				if (plugin.PluginReady)
				{
					plugin.AnswerCall();
					return true;
				}
				// Fallback when the owning plugin is not ready: the first registered plugin that
				// is a different object answers, whether or not it is ready itself, and the method
				// returns true after that one call.
				foreach (ILinePlugin registeredPlugin in UIController.Instance.PluginManager.RegisteredPlugins)
				{
					if (registeredPlugin != plugin)
					{
						registeredPlugin.AnswerCall();
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Builds a dial string from the registry's country, area, trunk and access codes. The own
		/// country code is stripped first. The number is then classed as local, long distance or
		/// international, and the matching access prefix is put in front. On an exception it
		/// returns dialString, which is still empty unless the failure came after the final
		/// assignment.
		/// </summary>
		[MethodName("PrepareNumberForCalling")]
		public string PrepareNumberForCalling(string number)
		{
			IDebugger iDebugger = null;
			if (Debugger.DebuggingIsActive)
			{
				iDebugger = Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging("PrepareNumberForCalling", null);
			}
			bool useOutsideAccessNumber = false;
			string dialString = string.Empty;
			try
			{
				string areaCode = RegistryController.Instance.AreaCode;
				if (areaCode == null)
				{
					areaCode = string.Empty;
				}
				string outsideAccess = RegistryController.Instance.OutsideAccess;
				if (outsideAccess == null)
				{
					outsideAccess = string.Empty;
				}
				string outsideAccessLD = RegistryController.Instance.OutsideAccessLD;
				if (outsideAccessLD == null)
				{
					outsideAccessLD = string.Empty;
				}
				string outsideAccessInt = RegistryController.Instance.OutsideAccessInt;
				if (outsideAccessInt == null)
				{
					outsideAccessInt = string.Empty;
				}
				string countryCode = RegistryController.Instance.CountryCode;
				if (countryCode == null)
				{
					countryCode = string.Empty;
				}
				string dialNumber = number;
				if (number == null)
				{
					dialNumber = string.Empty;
				}
				// The trunk code defaults to '-' when the registry value is empty or '~'. All
				// trunk tests below then compare against '-'.
				string trunkCode = "-";
				string configuredTrunkCode = RegistryController.Instance.TrunkCode;
				if (!string.IsNullOrEmpty(configuredTrunkCode) && configuredTrunkCode != "~")
				{
					trunkCode = configuredTrunkCode;
				}
				// Defaults to true. A missing or unparsable setting keeps that default, because
				// the exception from bool.Parse is swallowed.
				bool removeLeadingChars = true;
				try
				{
					removeLeadingChars = bool.Parse(ServerSettingsController.Instance.ReadSetting("RemoveLeadingChars"));
				}
				catch (Exception)
				{
				}
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("AreaCode:" + areaCode + " OutsideAccess:" + outsideAccess + " OutsideAccessLD:" + outsideAccessLD + " CountryCode:" + countryCode + " TrunkCode:" + trunkCode + " Number:" + number);
					iDebugger.Information("RemoveLeadingChars:" + removeLeadingChars.ToString());
				}
				// Suppression replaces both the local and the long-distance outside access with
				// the suppress number and switches the mode off, so it applies to this number
				// only.
				if (UIController.Instance.SuppressNumberMode && !string.IsNullOrEmpty(UIController.Instance.SuppressNumber))
				{
					outsideAccess = (outsideAccessLD = UIController.Instance.SuppressNumber);
					UIController.Instance.SuppressNumberMode = false;
				}
				useOutsideAccessNumber = false;
				// isInternational marks a number that was dialled internationally (exit code or '+'). A match
				// on the own country code below clears it again, so own-country numbers are
				// dialled domestically.
				bool isInternational = number.StartsWith(UIController.Instance.ExitCode) || number.StartsWith("+");
				// Example: country code "0011", trunk "0", number "0011301234". The country code
				// is cut to give "301234". With removeLeadingChars on and the registry ignore
				// option off, the trunk is added to give "0301234", and the long-distance access
				// is selected.
				if (countryCode.Length > 0 && dialNumber.Length >= countryCode.Length && dialNumber.Substring(0, countryCode.Length) == countryCode)
				{
					dialNumber = dialNumber.Substring(countryCode.Length);
					if (removeLeadingChars && !RegistryController.Instance.IgnoreOutsideAccessNumber)
					{
						dialNumber = trunkCode + dialNumber;
					}
					useOutsideAccessNumber = true;
					isInternational = false;
				}
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("Number:" + dialNumber + " AreaCode:" + areaCode + " TrunkCode:" + trunkCode);
				}
				// With removeLeadingChars on, the area code is given the trunk in front when it
				// lacks it, so "30" becomes "030" with trunk "0". Every comparison below uses this
				// trunk-prefixed form.
				if (areaCode.Length > 0)
				{
					if (removeLeadingChars && areaCode.Substring(0, 1) != trunkCode)
					{
						areaCode = trunkCode + areaCode;
					}
					if (dialNumber.Length >= areaCode.Length)
					{
						// Local case: the number starts with the trunk and with the full own area
						// code, for example "030123456" with area "030". The area code is cut when
						// RemoveLocalAreaCodeByDialOut is on, and the plain outside access is
						// used.
						if (!string.IsNullOrEmpty(trunkCode) && dialNumber.StartsWith(trunkCode) && dialNumber.Substring(0, areaCode.Length) == areaCode)
						{
							if (Debugger.DebuggingIsActive && iDebugger != null)
							{
								iDebugger.Information("Local call detected");
							}
							if (UIController.Instance.RemoveLocalAreaCodeByDialOut)
							{
								if (Debugger.DebuggingIsActive && iDebugger != null)
								{
									iDebugger.Information("Removing area code " + areaCode + " from " + dialNumber);
								}
								dialNumber = dialNumber.Substring(areaCode.Length);
							}
							useOutsideAccessNumber = false;
						}
						else if (!string.IsNullOrEmpty(trunkCode) && dialNumber.StartsWith(trunkCode) && dialNumber.Substring(0, areaCode.Length) != areaCode)
						{
							if (Debugger.DebuggingIsActive && iDebugger != null)
							{
								iDebugger.Information("Long distance call detected");
							}
							useOutsideAccessNumber = true;
						}
						else if (!string.IsNullOrEmpty(trunkCode) && !dialNumber.StartsWith(trunkCode))
						{
							if (Debugger.DebuggingIsActive && iDebugger != null)
							{
								iDebugger.Information("Attaching trunk code " + trunkCode + " to " + dialNumber);
							}
							// areaCodeWithoutTrunk is the area code without its first character, i.e. without
							// the trunk code. It matches national numbers that were entered
							// without the trunk, such as "30123456".
							string areaCodeWithoutTrunk = areaCode.Substring(1, areaCode.Length - 1);
							// Throws if the number is shorter than areaCodeWithoutTrunk. That exception is
							// handled by the outer catch, which returns the empty text.
							if (dialNumber.Substring(0, areaCodeWithoutTrunk.Length) == areaCodeWithoutTrunk)
							{
								// The number is in the own area but was typed without the trunk.
								// With area "030", "30123456" becomes "123456" when the area code
								// is to be removed, and "030123456" when only removeLeadingChars
								// is on. Either way the local access is used.
								if (UIController.Instance.RemoveLocalAreaCodeByDialOut)
								{
									dialNumber = dialNumber.Substring(areaCodeWithoutTrunk.Length);
								}
								else if (removeLeadingChars)
								{
									dialNumber = trunkCode + dialNumber;
								}
								useOutsideAccessNumber = false;
							}
							else
							{
								// Any other number without the trunk is taken to be in another
								// area. With trunk "0", "40123456" becomes "040123456", and the
								// long-distance access is selected.
								if (removeLeadingChars)
								{
									dialNumber = trunkCode + dialNumber;
								}
								useOutsideAccessNumber = true;
							}
						}
					}
				}
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					string outsideAccessInfo = null;
					if (useOutsideAccessNumber)
					{
						outsideAccessInfo = "OutsideAccessNo:" + outsideAccessLD;
					}
					else
					{
						outsideAccessInfo = "OutsideAccessNo:" + outsideAccess;
					}
					iDebugger.Information("UsingOutsideAccess:" + outsideAccessInfo + " Number:" + dialNumber);
				}
				// useOutsideAccessNumber selects the long distance access. isInternational selects exit code
				// + international access. Otherwise the local outside access is used. The
				// international case is checked before the local one.
				if (useOutsideAccessNumber && !isInternational)
				{
					dialString = outsideAccessLD + dialNumber;
				}
				else if (isInternational)
				{
					// With an international access configured, a leading '+' or exit code is cut,
					// and the exit code plus the international access go in front. Example with
					// exit "00" and access "9": "+4411" becomes "00" + "9" + "4411" = "0094411".
					// Without an international access the number is dialled as it stands.
					if (!string.IsNullOrEmpty(outsideAccessInt))
					{
						if (dialNumber.StartsWith("+"))
						{
							dialNumber = dialNumber.Substring(1);
						}
						else if (dialNumber.StartsWith(UIController.Instance.ExitCode))
						{
							dialNumber = dialNumber.Substring(UIController.Instance.ExitCode.Length);
						}
						dialString = UIController.Instance.ExitCode + outsideAccessInt + dialNumber;
					}
					else
					{
						dialString = dialNumber;
					}
				}
				else if (!useOutsideAccessNumber)
				{
					dialString = outsideAccess + dialNumber;
				}
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("Finished:" + dialString);
				}
				return dialString;
			}
			catch (Exception e)
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Error(e);
					for (Exception innerException = e.InnerException; innerException != null; innerException = innerException.InnerException)
					{
						iDebugger.InnerError(innerException);
					}
					iDebugger.LastException = e;
				}
				if (Debugger.ThrowOnException)
				{
					throw e;
				}
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("STATUSCODE_TERMINATE");
				}
				return dialString;
			}
			finally
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.StopMemberDebugging();
				}
			}
		}

		public bool PreventEventDrops()
		{
			return RegistryController.Instance.PreventEventDrops;
		}

		/// <summary>
		/// Subscribes the six chat handlers on each chat plugin whose linked line plugin exists and
		/// is not disabled. Each call adds another subscription, so calling it twice makes every
		/// chat event run its handler twice.
		/// </summary>
		public void RegisterChatPluginEvent()
		{
			foreach (IChatPlugin registeredChatPlugin in UIController.Instance.PluginManager.RegisteredChatPlugins)
			{
				IChatPlugin iChatPlugin = registeredChatPlugin;
				if (iChatPlugin != null && iChatPlugin.IlinePluginReference != null && !iChatPlugin.IlinePluginReference.Disabled)
				{
					iChatPlugin.NewChatEvent += icp_NewChatEvent;
					iChatPlugin.ConversationPresenceEvent += icp_ConversationPresenceEvent;
					iChatPlugin.ConversationParticipantChangedEvent += icp_ConversationParticipantChangedEvent;
					iChatPlugin.PersonSentMessageEvent += icp_PersonSentMessageEvent;
					iChatPlugin.ConversationIDChangedEvent += Icp_ConversationIDChangedEvent;
					iChatPlugin.ConversationWindowHandleEvent += Icp_ConversationWindowHandleEvent;
				}
			}
		}

		/// <summary>
		/// For each enabled line plugin, sets the UIController flag for its name and subscribes the
		/// new-call, state, state-info, before-dial and recording handlers. Disabled plugins get no
		/// handlers. As with chats, calling this a second time doubles the subscriptions.
		/// </summary>
		public void RegisterPluginEvents()
		{
			foreach (ILinePlugin registeredPlugin in UIController.Instance.PluginManager.RegisteredPlugins)
			{
				ILinePlugin iLinePlugin = registeredPlugin;
				if (!iLinePlugin.Disabled)
				{
					SetPluginTypeProperties(iLinePlugin);
					iLinePlugin.AppNewCall += ilp_CreateNewCall;
					iLinePlugin.OnCallStateEvent += DorroNoCallStateEvent;
					iLinePlugin.OnCallStateInfoEvent += DorroNoCallStateInfoEvent;
					iLinePlugin.BeforeDial += ProcessNumberBeforeDial;
					iLinePlugin.CallRecordingEndedEvent += IlinePlugin_CallRecordingEndedEvent;
				}
			}
		}

		public string RetrieveTapiLine()
		{
			return RegistryController.Instance.LineName;
		}

		public string RetrieveTapiLine2()
		{
			return RegistryController.Instance.LineName2;
		}

		/// <summary>
		/// Sends the digits only while the active call is connected, through the plugin that owns
		/// its id; otherwise only an error is logged. Exceptions from the plugin are caught by the
		/// inner handler, so they never reach the outer ThrowOnException check.
		/// </summary>
		[MethodName("SendDTMF")]
		public void SendDTMF(string expr)
		{
			IDebugger iDebugger = null;
			if (Debugger.DebuggingIsActive)
			{
				iDebugger = Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging("SendDTMF", null);
			}
			try
			{
				try
				{
					if (Debugger.DebuggingIsActive && iDebugger != null)
					{
						iDebugger.Information("SendDTMF:" + expr);
					}
					if (ActiveCall != null && ActiveCall.ActiveCallState == CALL_STATE.CS_CONNECTED)
					{
						if (Debugger.DebuggingIsActive && iDebugger != null)
						{
							iDebugger.Information("SendDTMF:" + expr + " From ActiveCall");
						}
						UIController.Instance.PluginManager.GetPluginForCallID(ActiveCall.UniqueCallIdentifier).DialDTMF(expr);
						return;
					}
					if (Debugger.DebuggingIsActive && iDebugger != null)
					{
						iDebugger.Error("No ActiveCTICall found");
					}
				}
				catch (Exception ex)
				{
					if (Debugger.DebuggingIsActive && iDebugger != null)
					{
						iDebugger.Error(ex);
					}
				}
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("STATUSCODE_ACTIVE");
				}
			}
			catch (Exception e)
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Error(e);
					for (Exception innerException = e.InnerException; innerException != null; innerException = innerException.InnerException)
					{
						iDebugger.InnerError(innerException);
					}
					iDebugger.LastException = e;
				}
				if (Debugger.ThrowOnException)
				{
					throw e;
				}
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("STATUSCODE_TERMINATE");
				}
			}
			finally
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.StopMemberDebugging();
				}
			}
		}

		/// <summary>
		/// Exceptions from the registry write are swallowed, so the caller gets no sign that a
		/// write failed.
		/// </summary>
		public void SetCUSettingValue(string keyPath, string val, string path)
		{
			try
			{
				RegistryController.Instance.WriteCurrentUserSubKey(keyPath, val, path);
			}
			catch
			{
			}
		}

		public void SetPopupPrevent()
		{
		}

		public void SetTapiLine(string name)
		{
			RegistryController.Instance.LineName = name;
		}

		public void SetTapiLine2(string name)
		{
			RegistryController.Instance.LineName2 = name;
		}

		/// <summary>
		/// Transfers the connected active call only when its plugin reports exactly Blind as its
		/// supported transfer mode; every other value is just logged. Unlike most traced members,
		/// exceptions here are logged and never rethrown.
		/// </summary>
		[MethodName("Transfer")]
		public void Transfer(string expr)
		{
			IDebugger iDebugger = null;
			if (Debugger.DebuggingIsActive)
			{
				iDebugger = Debugger.UserDebugger.StartMemberDebugging("Transfer", null);
			}
			try
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("Transfer:" + expr);
				}
				if (ActiveCall != null && ActiveCall.ActiveCallState == CALL_STATE.CS_CONNECTED)
				{
					ILinePlugin linePlugin = UIController.Instance.PluginManager.GetPluginForCallID(ActiveCall.UniqueCallIdentifier);
					if (linePlugin != null && linePlugin.SupportedTransferModes == SupportedTransferModes.Blind)
					{
						linePlugin.TransferCallBlind(expr);
					}
					else if (Debugger.DebuggingIsActive && iDebugger != null)
					{
						iDebugger.Information("Transfer From " + linePlugin.DisplayName + " not supported");
					}
				}
				else if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("No ActiveCTICall found");
				}
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("STATUSCODE_ACTIVE");
				}
			}
			catch (Exception ex)
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Error(ex);
				}
			}
			finally
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.StopMemberDebugging();
				}
			}
		}

		/// <summary>
		/// Translates a number using the server's area-code format. It splits off an extension,
		/// returns foreign international numbers early, removes optional dial-out strings, splits
		/// the number into country, area and subscriber parts by the format's separators, then puts
		/// international, long-distance or local prefixes in front of the subscriber part. Any
		/// exception returns the number as far as it was rewritten, and ThrowOnException is not
		/// consulted.
		/// </summary>
		[MethodName("TranslateNumberFailover")]
		public string TranslateNumberFailover(string number)
		{
			IDebugger iDebugger = null;
			if (Debugger.DebuggingIsActive)
			{
				iDebugger = Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging("TranslateNumberFailover", null);
			}
			try
			{
				bool localAssumption = false;
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("NumberFailover Processing Start : " + number);
				}
				// Only trailing spaces are trimmed here; leading spaces stay until the later
				// Replace calls. A null number ends in the outer catch and comes back as null.
				if (number != null)
				{
					number = number.TrimEnd();
				}
				// Read directly from the server settings, so an empty setting turns the extension
				// split off instead of using the "---" fallback that ExtensionSeperator applies.
				string extensionSeperator = ServerSettingsController.Instance.ReadSetting("ExtensionSeperator");
				string extension = string.Empty;
				try
				{
					// The extension is split off only if no extension sequence is pending and the
					// separator occurs after position 0. The part after the separator is stored to
					// be dialled as DTMF when the call connects (see DorroNoCallStateEvent). For example, with
					// separator "---", "5551234---22" dials "5551234" and stores "22".
					if (string.IsNullOrEmpty(UIController.Instance.ExtensionSequence) && !string.IsNullOrEmpty(extensionSeperator) && number.IndexOf(extensionSeperator) > 0)
					{
						extension = number.Substring(number.IndexOf(extensionSeperator) + extensionSeperator.Length);
						number = number.Substring(0, number.IndexOf(extensionSeperator));
						UIController.Instance.ExtensionSequence = extension;
					}
				}
				catch (Exception exExtension)
				{
					if (Debugger.DebuggingIsActive && iDebugger != null)
					{
						iDebugger.Error("Error on extension:" + exExtension.Message + " StackTrace:" + exExtension.StackTrace, exExtension);
					}
				}
				// When the setting is empty, one of two built-in format names is chosen by a
				// UIController flag. Neither name contains a bracketed group, so the slot split
				// below finds no slots for them.
				string areaCodeFormat = ServerSettingsController.Instance.ReadSetting("AreaCodeFormat");
				if (string.IsNullOrEmpty(areaCodeFormat))
				{
					if (UIController.Instance.IsFENDELINCustomization)
					{
						areaCodeFormat = "AREA_CODE_FORMAT_CUSTOM";
					}
					else
					{
						areaCodeFormat = "AREA_CODE_FORMAT_DEFAULT";
					}
				}
				string optionalDigitsExchangeExtNumber = ServerSettingsController.Instance.ReadSetting("OptionalDigitsExchangeExtNumber");
				bool removeLeadingChars = true;
				try
				{
					removeLeadingChars = bool.Parse(ServerSettingsController.Instance.ReadSetting("RemoveLeadingChars"));
				}
				catch (Exception)
				{
				}
				// True only when the setting reads "TRUE" in any letter case. Empty, missing or
				// any other text gives false, and an exception while reading keeps false.
				bool allowOptionalDigits = false;
				string allowOptionalDigitsSetting = string.Empty;
				try
				{
					allowOptionalDigitsSetting = ServerSettingsController.Instance.ReadSetting("AllowOptionalDigitsInPhoneNumberInternalExt");
					if (string.IsNullOrEmpty(allowOptionalDigitsSetting))
					{
						allowOptionalDigits = false;
					}
					else if (allowOptionalDigitsSetting.ToUpper() == "TRUE")
					{
						allowOptionalDigits = true;
					}
					else
					{
						allowOptionalDigits = false;
					}
				}
				catch
				{
				}
				// The exchange list is wrapped in brackets so that "[" + three digits + "]" can be
				// searched below. This match is only reliable if the setting itself separates
				// its entries with "][".
				optionalDigitsExchangeExtNumber = "[" + optionalDigitsExchangeExtNumber + "]";
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("AreaCodeFormat:" + areaCodeFormat + " OptionalDigitsExchangeExtNumber:" + optionalDigitsExchangeExtNumber);
				}
				// Most codes come from the registry, but the exit code and trunk code here are
				// read from UIController. PrepareNumberForCalling, by contrast, reads its trunk
				// code from the registry.
				string areaCode = RegistryController.Instance.AreaCode;
				string longDistanceAccess = RegistryController.Instance.LongDistanceAccess;
				string longDistanceCarrierCode = RegistryController.Instance.LongDistanceCarrierCode;
				string alvoRiaLongDistanceCarrierCode = RegistryController.Instance.ALVORIALongDistanceCarrierCode;
				// When the second carrier-code registry value is non-empty, it replaces the first
				// one for the rest of this method.
				if (!string.IsNullOrEmpty(alvoRiaLongDistanceCarrierCode))
				{
					longDistanceCarrierCode = alvoRiaLongDistanceCarrierCode;
				}
				string countryCode = RegistryController.Instance.CountryCode;
				string internationalCarrierCode = RegistryController.Instance.InternationalCarrierCode;
				string outsideAccess = RegistryController.Instance.OutsideAccess;
				string pureCountryCode = RegistryController.Instance.PureCountryCode;
				string exitCode = UIController.Instance.ExitCode;
				string trunkCode = UIController.Instance.TrunkCode;
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("AreaCode is set to:" + areaCode);
					iDebugger.Information("LongDistanceCode is set to:" + longDistanceAccess);
					iDebugger.Information("LongDistanceCarrierCode is set to:" + longDistanceCarrierCode);
					iDebugger.Information("CountryCode is set to:" + countryCode);
					iDebugger.Information("InternationalCarrierCode is set to:" + internationalCarrierCode);
					iDebugger.Information("OutSideAccess is set to:" + outsideAccess);
					iDebugger.Information("ExitCode is set to:" + exitCode);
					iDebugger.Information("PureCountryCode is set to:" + pureCountryCode);
					iDebugger.Information("TrunkCode is set to:" + trunkCode);
				}
				// Only the outside access is replaced here. The long-distance and international
				// prefixes stay as configured. The mode is switched off so that only this number
				// is affected.
				if (UIController.Instance.SuppressNumberMode && !string.IsNullOrEmpty(UIController.Instance.SuppressNumber))
				{
					outsideAccess = UIController.Instance.SuppressNumber;
					UIController.Instance.SuppressNumberMode = false;
					if (Debugger.DebuggingIsActive && iDebugger != null)
					{
						iDebugger.Information("Number Suppression Mode on! Changed OutsideAccess to " + outsideAccess);
					}
				}
				bool isForeignNumber = true;
				// A number starting with the exit code or '+' is compared against the own pure
				// country code. isForeignNumber stays true when the country differs; despite its log label,
				// it means "foreign".
				if (number.IndexOf(exitCode) == 0 || number.IndexOf("+") == 0)
				{
					if (Debugger.DebuggingIsActive && iDebugger != null)
					{
						iDebugger.Information("Starts with exit code");
					}
					if (number.IndexOf(exitCode) == 0)
					{
						// The prefix is searched anywhere in the number, not only at its start.
						// Example with exit "00" and pure country "12": "00345" does not contain
						// "0012" and counts as foreign, while "001245" does not.
						isForeignNumber = number.IndexOf(exitCode + pureCountryCode) < 0;
					}
					else
					{
						isForeignNumber = number.IndexOf("+" + pureCountryCode) < 0;
					}
					if (Debugger.DebuggingIsActive && iDebugger != null)
					{
						iDebugger.Information("IsLongDistance:" + isForeignNumber.ToString());
					}
					if (isForeignNumber)
					{
						try
						{
							string useCentralIntAccessCode = ServerSettingsController.Instance.ReadSetting("UseCentralizedInternationalDialingAccessCode");
							if (Debugger.DebuggingIsActive && iDebugger != null)
							{
								iDebugger.Information("UseCentralizedInternationalDialingAccessCode:" + useCentralIntAccessCode);
							}
							// Foreign numbers return here unless centralised international access
							// is enabled. In that case they continue to the format-based handling
							// with their prefix kept. If reading the setting or ToLower throws,
							// the catch returns the number unchanged.
							if (useCentralIntAccessCode.ToLower() != "true")
							{
								if (Debugger.DebuggingIsActive && iDebugger != null)
								{
									iDebugger.Information("Not using Centralized Access Code! Stripping leading international country code if it exists.");
								}
								string translatedNumber = string.Empty;
								// Every '+' becomes the exit code, and the international carrier
								// code, when set, takes the place of the outside access. Example
								// with outside "0", exit "00" and no carrier: "+3345" becomes "0"
								// + "003345" = "0003345" before ClearTelephoneNumber strips
								// punctuation.
								translatedNumber = ((string.IsNullOrEmpty(internationalCarrierCode)) ? (outsideAccess + number.Replace("+", exitCode)) : (internationalCarrierCode + number.Replace("+", exitCode)));
								if (Debugger.DebuggingIsActive && iDebugger != null)
								{
									iDebugger.Information("phoneNumber to translate:" + translatedNumber);
								}
								translatedNumber = ClearTelephoneNumber(translatedNumber);
								if (Debugger.DebuggingIsActive && iDebugger != null)
								{
									iDebugger.Information("Cleared phoneNumber returning as final format:" + translatedNumber);
								}
								return translatedNumber;
							}
						}
						catch (Exception ex)
						{
							if (Debugger.DebuggingIsActive && iDebugger != null)
							{
								iDebugger.Error("Error in UseCentralizedInternationalDialingAccessCode:" + ex.Message, ex);
							}
							return number;
						}
					}
				}
				// The same ';'-separated removal as in ClearTelephoneNumber. An error is logged
				// and translation continues with the number as it stands.
				string optionalDialOutStrings = ServerSettingsController.Instance.OptionalDialOutStrings;
				try
				{
					if (optionalDialOutStrings != null && optionalDialOutStrings != string.Empty)
					{
						if (Debugger.DebuggingIsActive && iDebugger != null)
						{
							iDebugger.Information("Optional Dial Out Format found:" + optionalDialOutStrings);
						}
						string[] dialOutStrings = optionalDialOutStrings.Split(new char[1]
						{
							';'
						}, StringSplitOptions.RemoveEmptyEntries);
						foreach (string dialOutString in dialOutStrings)
						{
							number = number.Replace(dialOutString, string.Empty);
						}
					}
				}
				catch (Exception ex)
				{
					if (Debugger.DebuggingIsActive && iDebugger != null)
					{
						iDebugger.Error("Error on Optional Dial Out Format:" + ex.Message, ex);
					}
				}
				// A pure country code of "0000" switches on the local assumption (localAssumption). That
				// enables the fixed-position split and the 11-digit trimming below.
				if (pureCountryCode == "0000")
				{
					if (Debugger.DebuggingIsActive && iDebugger != null)
					{
						iDebugger.Information("No Country Code Set using Local Assumption");
					}
					localAssumption = true;
				}
				// Under the local assumption, an 11-digit number that starts with '1' loses that
				// digit, so "15550102030" becomes "5550102030". The copy without '(' is kept only
				// in that case; otherwise number keeps its brackets.
				string numberWithoutParenthesis = number.Replace("(", string.Empty);
				if (numberWithoutParenthesis.Length == 11 && numberWithoutParenthesis.IndexOf("1") == 0 && localAssumption)
				{
					number = numberWithoutParenthesis.Substring(1);
				}
				bool formatStartsWithPlus = true;
				char[] formatChars = areaCodeFormat.ToCharArray();
				string[] formatSlots = new string[5];
				string slotText = null;
				int slotIndex = 0;
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("foramtting onlyCADP");
				}
				try
				{
					// Splits the area code format into at most five slots of formatSlots. Each
					// bracketed group, with any text before it, fills one slot, and the text
					// between a ']' and the next '[' fills the following slot. j-- leaves j on the
					// '[' so the for loop's j++ does not skip it. For "+[cc] ([aaa]) [nnn]" the
					// slots are "+[cc]", " (", "[aaa]", ") ", "[nnn]".
					for (int j = 0; j < areaCodeFormat.Length; j++)
					{
						// A format without a leading '+' has no country slot. Slot 0 stays unset
						// and the first bracketed group goes to slot 1, so slots 1 and 3 are still
						// the separators used below.
						if (j == 0 && formatChars[j] != '+')
						{
							formatStartsWithPlus = false;
							slotIndex = 1;
						}
						// When fewer than five slots get filled, a search loop runs past the end
						// of the format text. The exception is caught below, and the slots filled
						// up to then are kept.
						while (formatChars[j] != ']')
						{
							slotText += formatChars[j];
							j++;
						}
						slotText += formatChars[j];
						j++;
						formatSlots[slotIndex] = slotText;
						slotText = string.Empty;
						slotIndex++;
						if (slotIndex >= formatSlots.Length)
						{
							break;
						}
						while (formatChars[j] != '[')
						{
							slotText += formatChars[j];
							j++;
						}
						j--;
						formatSlots[slotIndex] = slotText;
						slotText = string.Empty;
						slotIndex++;
					}
				}
				catch (Exception ex)
				{
					if (Debugger.DebuggingIsActive && iDebugger != null)
					{
						iDebugger.Error("Exception in formatting : " + ex.Message, ex);
					}
				}
				string countryPart = null;
				string areaCodePart = null;
				string subscriberPart = null;
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("isPlus:" + formatStartsWithPlus.ToString() + " onlyCADP:" + localAssumption.ToString());
					iDebugger.Information("new Number:" + number);
					iDebugger.Information("areaCode_parts[1] + areaCode_parts[3]:" + formatSlots[1] + "(" + formatSlots[3]);
				}
				int areaCodeStart = -1;
				int subscriberStart = -1;
				if (localAssumption && !string.IsNullOrEmpty(number))
				{
					// formatSlots[1] and formatSlots[3] are the separators around the area code. areaCodeStart is
					// where the country part ends and subscriberStart is where the subscriber part begins.
					// The search for subscriberStart starts after areaCodeStart, so a separator that appears twice is
					// not matched at the same place.
					areaCodeStart = number.IndexOf(formatSlots[1]);
					subscriberStart = number.IndexOf(formatSlots[3], areaCodeStart + 1);
				}
				// Only the first separator was found. The area part then runs from the start of
				// the number up to that separator, and the subscriber part starts at it.
				if (localAssumption && subscriberStart < 0 && areaCodeStart >= 0)
				{
					subscriberStart = areaCodeStart;
					areaCodeStart = 0;
				}
				// No separator was found. Only the digits are kept, the own area code is put in
				// front when fewer than ten digits remain, and the number is split at fixed
				// positions 0 and 3. Example with area "555": "010-2030" becomes "0102030", then
				// "5550102030", with area part "555" and subscriber part "0102030".
				if (areaCodeStart < 0 && subscriberStart < 0 && localAssumption)
				{
					string digits = string.Empty;
					foreach (char character in number.ToCharArray())
					{
						if (char.IsDigit(character))
						{
							digits += character.ToString();
						}
					}
					number = digits;
					if (number.Length < 10)
					{
						number = areaCode + number;
					}
					areaCodeStart = 0;
					subscriberStart = 3;
				}
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("first >> end : " + areaCodeStart + " >> " + subscriberStart);
				}
				// Without the local assumption a format mismatch leaves areaCodeStart at -1. The number is
				// then returned with its punctuation stripped and no other rewriting.
				if (areaCodeStart < 0)
				{
					number = number.Replace("(", string.Empty);
					number = number.Replace(")", string.Empty);
					number = number.Replace("/", string.Empty);
					number = number.Replace("-", string.Empty);
					number = number.Replace(" ", string.Empty);
					number = number.Replace("?", string.Empty);
					return number;
				}
				// The country part is taken only for formats that start with '+': the text before
				// the area code, without dashes and spaces. Under the local assumption an empty
				// country part means the own country and is written as the exit code plus the pure
				// country code.
				if (formatStartsWithPlus)
				{
					countryPart = number.Substring(0, areaCodeStart).Replace("-", string.Empty).Replace(" ", string.Empty)
						.Trim();
					if (string.IsNullOrEmpty(countryPart) && localAssumption)
					{
						countryPart = exitCode + pureCountryCode;
					}
				}
				areaCodePart = number.Substring(areaCodeStart, subscriberStart - areaCodeStart).Replace("-", string.Empty).Replace(" ", string.Empty)
					.Trim();
				// A leading trunk digit is removed from both area codes so that the equality test
				// below compares like with like. For example, "030" and "30" with trunk "0"
				// both become "30".
				if (areaCodePart.Substring(0, 1) == trunkCode)
				{
					areaCodePart = areaCodePart.Substring(1);
				}
				if (areaCode.Substring(0, 1) == trunkCode)
				{
					areaCode = areaCode.Substring(1);
				}
				// The subscriber part starts at the second separator, so it can still hold
				// separator characters. The Replace calls at the end remove brackets, slashes and
				// question marks from the finished dial string.
				subscriberPart = number.Substring(subscriberStart).Replace("-", string.Empty).Replace(" ", string.Empty)
					.Trim();
				if (optionalDigitsExchangeExtNumber.IndexOf("[" + subscriberPart.Substring(0, 3) + "]") > -1 && Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("Contains one of the exchanges for DID:clearing to 3 digits");
				}
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("personGatewayAccessWithAreaCodeLocl:");
					iDebugger.Information("countryCode:" + countryPart);
					iDebugger.Information("areaCode:" + areaCodePart);
					iDebugger.Information("areaCode:" + subscriberPart);
				}
				string dialString = outsideAccess;
				// The comparison rewrites '+' as the exit code, so with exit "00" and pure country
				// "12" both "+12" and "0012" count as the own country. A foreign country gets the
				// international carrier code, the country part and the area part without a leading
				// trunk digit. The outside access is not used in this case.
				if (countryPart.Replace("+", exitCode) != exitCode + pureCountryCode)
				{
					if (Debugger.DebuggingIsActive && iDebugger != null)
					{
						iDebugger.Information("dialing international");
					}
					dialString = internationalCarrierCode + countryPart.Replace("+", exitCode);
					if (areaCodePart.Substring(0, 1) == trunkCode)
					{
						dialString += areaCodePart.Substring(1);
					}
					else
					{
						dialString += areaCodePart;
					}
					if (Debugger.DebuggingIsActive && iDebugger != null)
					{
						iDebugger.Information("personGatewayAccessWithAreaCodeLocl:" + dialString);
					}
				}
				// Own country but another area: the long-distance access, the carrier code and the
				// trunk go before the area part, and the outside access is not used.
				if (areaCodePart != areaCode && countryPart.Replace("+", exitCode) == exitCode + pureCountryCode)
				{
					if (Debugger.DebuggingIsActive && iDebugger != null)
					{
						iDebugger.Information("dialing long distance");
					}
					dialString = longDistanceAccess + longDistanceCarrierCode + trunkCode + areaCodePart;
					if (Debugger.DebuggingIsActive && iDebugger != null)
					{
						iDebugger.Information("newNumber:" + dialString);
					}
				}
				// Own area: with removeLeadingChars and optional digits both on, the result is
				// outside access + carrier + trunk + area; with only removeLeadingChars, outside +
				// trunk + area; with only optional digits, outside + carrier; with neither, the
				// outside access alone, so the area code is left out.
				if (areaCodePart == areaCode && countryPart.Replace("+", exitCode) == exitCode + pureCountryCode)
				{
					if (removeLeadingChars)
					{
						if (allowOptionalDigits)
						{
							dialString = outsideAccess + longDistanceCarrierCode + trunkCode + areaCodePart;
						}
						else
						{
							dialString = outsideAccess + trunkCode + areaCodePart;
						}
					}
					else if (allowOptionalDigits)
					{
						dialString = outsideAccess + longDistanceCarrierCode;
					}
					else
					{
						dialString = outsideAccess;
					}
				}
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("newNumber:" + dialString);
				}
				// The subscriber part is appended in every case. Example for the own area with
				// only removeLeadingChars: outside "0", trunk "0", area "30" and subscriber
				// "1234567" give "0" + "0" + "30" + "1234567" = "00301234567".
				dialString += subscriberPart;
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("newNumber:" + dialString);
				}
				dialString = dialString.Replace("-", string.Empty);
				dialString = dialString.Replace(" ", string.Empty);
				dialString = dialString.Replace("(", string.Empty);
				dialString = dialString.Replace(")", string.Empty);
				dialString = dialString.Replace("/", string.Empty);
				dialString = dialString.Replace("?", string.Empty);
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("newNumber:" + dialString);
				}
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("STATUSCODE_ACTIVE");
				}
				return dialString;
			}
			catch (Exception ex)
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Error(ex);
					for (Exception innerException = ex.InnerException; innerException != null; innerException = innerException.InnerException)
					{
						iDebugger.InnerError(innerException);
					}
					iDebugger.LastException = ex;
				}
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("NumberFailover Processing Stop : " + number);
				}
				return number;
			}
			finally
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.StopMemberDebugging();
				}
			}
		}

		public void UpdateDelayedCall()
		{
			UpdateCallOutTapiCall(false);
		}

		public bool UseIDF()
		{
			return RegistryController.Instance.ForceIDF;
		}

		/// <summary>
		/// Null gives the empty text. Otherwise optional dial-out strings and punctuation are
		/// removed, a leading '+' becomes the exit code, and a number made only of zeros becomes
		/// empty. Input that is empty, or empty after cleaning, throws at the Substring below, and
		/// this method does not catch that.
		/// </summary>
		internal string CleanDialedNumber(string inNumber)
		{
			string number = inNumber;
			if (inNumber == null)
				return string.Empty;

			if (UIController.Instance.DebugMode)
				UIController.Instance.DebugMsg("MapDialingRulesOut:" + number);

			// 1. Optional Dial-Out Strings:
			try
			{
				string optionalDialOutStrings = ServerSettingsController.Instance.OptionalDialOutStrings;
				if (!string.IsNullOrEmpty(optionalDialOutStrings))
				{
					string[] split = optionalDialOutStrings.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
					foreach (string token in split)
						if (token != string.Empty)
							number = number.Replace(token, string.Empty);
				}
			}
			catch (Exception ex)
			{
				if (UIController.Instance.DebugMode)
					UIController.Instance.DebugMsg("Error on Optional Dial Out Format:" + ex.Message);
			}

			if (UIController.Instance.DebugMode)
				UIController.Instance.DebugMsg("<" + number);

			// 2. Remove non-numeric characters:
			number = number.Replace("(", string.Empty);
			number = number.Replace(")", string.Empty);
			number = number.Replace(".", string.Empty);
			number = number.Replace("-", string.Empty);
			number = number.Replace("/", string.Empty);
			number = number.Replace(" ", string.Empty);
			number = number.Replace("?", string.Empty);
			number = number.Replace("\t", string.Empty);
			number = number.Replace("[", string.Empty);
			number = number.Replace(",", string.Empty);

			// 3. Handle "+" exit code:
			if (number.Substring(0, 1) == "+")
			{
				// An empty exit code is set to "00" on the UIController singleton itself, so every
				// later reader of ExitCode sees "00" as well.
				if (string.IsNullOrEmpty(UIController.Instance.ExitCode))
					UIController.Instance.ExitCode = "00";
				number = UIController.Instance.ExitCode + number.Substring(1);
			}

			if (UIController.Instance.DebugMode)
				UIController.Instance.DebugMsg("<" + number);

			try
			{
				// The pattern matches only a whole number made of one or more zeros. "000" becomes
				// empty, while "0300" and "300" stay unchanged.
				Regex rex = new Regex(@"^(0{1,})$", RegexOptions.Compiled | RegexOptions.IgnoreCase);
				number = rex.Replace(number, string.Empty);
			}
			catch
			{
			}

			if (UIController.Instance.DebugMode)
				UIController.Instance.DebugMsg("<" + number);

			return number;
		}

		/// <summary>
		/// Prefix rules behind the outside access. Null, empty and numbers shorter than six
		/// characters come back unchanged, '+' becomes the exit code, and the trunk and own area
		/// code are added as needed. Example with outside "0", trunk "0" and area "030": the area
		/// becomes "30", no prefix matches "1234567", and the result is "0" + "0" + "30" +
		/// "1234567" = "00301234567". An exception returns the input.
		/// </summary>
		[MethodName("BasicPreprocessing")]
		private string MapDialingRulesOut_basicProcessingEnabled(string inNumber)
		{
			IDebugger iDebugger = null;
			if (Debugger.DebuggingIsActive)
			{
				iDebugger = Debugger.UserDebugger.StartMemberDebugging("BasicPreprocessing", null);
			}
			try
			{
				string areaCode = RegistryController.Instance.AreaCode;
				string pureCountryCode = RegistryController.Instance.PureCountryCode;
				string trunkCode = RegistryController.Instance.TrunkCode;
				string exitCode = RegistryController.Instance.ExitCode;
				string outsideAccess = RegistryController.Instance.OutsideAccess;
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("Processing Begin for " + inNumber);
					iDebugger.Information("outsideAccess:" + outsideAccess + " exitCode:" + exitCode + " pureCountryCode:" + pureCountryCode + " trunkCode:" + trunkCode + " areaCode:" + areaCode + "Processing End");
				}
				string dialString = inNumber;
				if (string.IsNullOrEmpty(inNumber))
				{
					return inNumber;
				}
				if (inNumber.Length < 6)
				{
					return inNumber;
				}
				if (areaCode.StartsWith(trunkCode))
				{
					areaCode = areaCode.Remove(0, trunkCode.Length);
				}
				if (inNumber.StartsWith("+"))
				{
					// Replace changes every '+' in the number, not only the first one, into the
					// exit code.
					dialString = inNumber.Replace("+", exitCode);
					dialString = outsideAccess + dialString;
					return dialString;
				}
				if (inNumber.StartsWith(exitCode))
				{
					dialString = outsideAccess + inNumber;
					return dialString;
				}
				// Reached only when the area code still starts with the trunk after the one
				// removal above, for example area "0030" with trunk "0", which leaves "030".
				if (areaCode.StartsWith(trunkCode))
				{
					if (inNumber.StartsWith(areaCode))
					{
						dialString = outsideAccess + inNumber;
						return dialString;
					}
					string areaCodeWithoutTrunk = areaCode.Remove(0, trunkCode.Length);
					if (inNumber.StartsWith(areaCodeWithoutTrunk))
					{
						dialString = outsideAccess + trunkCode + inNumber;
						return dialString;
					}
				}
				// Numbers already in national form pass unchanged behind the outside access. With
				// area "30" and trunk "0", "0301234567" matches here.
				if (inNumber.StartsWith(trunkCode + areaCode))
				{
					dialString = outsideAccess + inNumber;
					return dialString;
				}
				if (inNumber.StartsWith(areaCode))
				{
					dialString = outsideAccess + trunkCode + inNumber;
					return dialString;
				}
				// Any other number that starts with the trunk is taken to be a national number
				// from another area and only gets the outside access.
				if (inNumber.StartsWith(trunkCode))
				{
					dialString = outsideAccess + inNumber;
					return dialString;
				}
				dialString = outsideAccess + trunkCode + areaCode + inNumber;
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("Processed Number:" + dialString);
				}
				return dialString;
			}
			catch (Exception e)
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Error(e);
					for (Exception innerException = e.InnerException; innerException != null; innerException = innerException.InnerException)
					{
						iDebugger.InnerError(innerException);
					}
					iDebugger.LastException = e;
				}
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("STATUSCODE_TERMINATE");
				}
				return inNumber;
			}
			finally
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.StopMemberDebugging();
				}
			}
		}

		/// <summary>
		/// Uses the same front checks as the basic mode, but a number that starts with the trunk is
		/// rewritten to international form. Example with outside "0", exit "00", pure country "12"
		/// and trunk "0": "0301234" becomes "0" + "00" + "12" + "301234" = "00012301234". An
		/// exception returns the input.
		/// </summary>
		[MethodName("WYSIWYG_Preprocessing")]
		private string MapDialingRulesOut_WYSIWYG_Processing(string inNumber)
		{
			IDebugger iDebugger = null;
			if (Debugger.DebuggingIsActive)
			{
				iDebugger = Debugger.UserDebugger.StartMemberDebugging("WYSIWYG_Preprocessing", null);
			}
			try
			{
				string areaCode = RegistryController.Instance.AreaCode;
				string pureCountryCode = RegistryController.Instance.PureCountryCode;
				string trunkCode = RegistryController.Instance.TrunkCode;
				string exitCode = RegistryController.Instance.ExitCode;
				string outsideAccess = RegistryController.Instance.OutsideAccess;
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("Processing Begin for " + inNumber);
					iDebugger.Information("outsideAccess:" + outsideAccess + " exitCode:" + exitCode + " pureCountryCode:" + pureCountryCode + " trunkCode:" + trunkCode + " areaCode:" + areaCode + "Processing End");
				}
				string dialString = inNumber;
				if (string.IsNullOrEmpty(inNumber))
				{
					return inNumber;
				}
				if (inNumber.Length < 6)
				{
					return inNumber;
				}
				if (areaCode.StartsWith(trunkCode))
				{
					areaCode = areaCode.Remove(0, trunkCode.Length);
				}
				if (inNumber.StartsWith("+"))
				{
					dialString = inNumber.Replace("+", exitCode);
					dialString = outsideAccess + dialString;
					if (Debugger.DebuggingIsActive && iDebugger != null)
					{
						iDebugger.Information("Processed Number:" + dialString);
					}
					return dialString;
				}
				if (inNumber.StartsWith(exitCode))
				{
					dialString = outsideAccess + inNumber;
					if (Debugger.DebuggingIsActive && iDebugger != null)
					{
						iDebugger.Information("Processed Number:" + dialString);
					}
					return dialString;
				}
				if (inNumber.StartsWith(trunkCode))
				{
					dialString = inNumber.Substring(trunkCode.Length);
					dialString = outsideAccess + exitCode + pureCountryCode + dialString;
					if (Debugger.DebuggingIsActive && iDebugger != null)
					{
						iDebugger.Information("Processed Number:" + dialString);
					}
					return dialString;
				}
				// Remaining numbers get the trunk and the own area code, which had its trunk
				// removed above. With outside "0", trunk "0" and area "30", "1234567" becomes
				// "00301234567".
				dialString = outsideAccess + trunkCode + areaCode + inNumber;
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("Processed Number:" + dialString);
				}
				return dialString;
			}
			catch (Exception e)
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Error(e);
					for (Exception innerException = e.InnerException; innerException != null; innerException = innerException.InnerException)
					{
						iDebugger.InnerError(innerException);
					}
					iDebugger.LastException = e;
				}
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("STATUSCODE_TERMINATE");
				}
				return inNumber;
			}
			finally
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.StopMemberDebugging();
				}
			}
		}

		/// <summary>
		/// Clears the caller number of the active call only when force is true and a call exists.
		/// </summary>
		private void UpdateCallOutTapiCall(bool force)
		{
			if (ActiveCall != null && force)
			{
				ActiveCall.ResetCallerNumber();
			}
		}

		/// <summary>
		/// Creates or adopts a call item for a plugin event. Every direction other than Incoming
		/// goes to Instance_OutgoingCallRecognized with the UIController's call-out name and type.
		/// Incoming calls fill the parallel slot or the active slot, using prepareCall when one is
		/// given, take the owning plugin's name, move from idle to offering, and are added to the
		/// balloon.
		/// </summary>
		[MethodName("CreateNewCall")]
		private void CreateNewCall(int uniqueCallId, CallDirection callerDirection, bool isParallelCall, CTICallItem prepareCall)
		{
			IDebugger iDebugger = null;
			if (Debugger.DebuggingIsActive)
			{
				iDebugger = Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging("CreateNewCall", null);
			}
			try
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					string newValue = ((prepareCall != null) ? prepareCall.UniqueCallIdentifier.ToString() : "null");
					iDebugger.Information("CreateNewCall:" + uniqueCallId + "," + callerDirection.ToString() + "," + isParallelCall + "," + newValue + "," + UIController.Instance.CTIVersion);
				}
				CTICallItem _activeCallItem = ActiveCall;
				if (isParallelCall)
				{
					_activeCallItem = ParallelCall;
				}
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("Calling:" + (isParallelCall ? "ParallelCall" : "ActiveCall") + " . " + ((_activeCallItem != null) ? ("_activeCallItem=" + _activeCallItem.UniqueCallIdentifier) : "null"));
				}
				// The chosen slot holds a different call, so the event is ignored. An event for
				// the same id passes this check and creates a new item for that id.
				if (_activeCallItem != null && _activeCallItem.UniqueCallIdentifier != uniqueCallId)
				{
					if (Debugger.DebuggingIsActive && iDebugger != null)
					{
						iDebugger.Information(string.Format("Still some activeCallItem({0}) inside CTICallsRepository --- and it is not the same {1}", ActiveCall.UniqueCallIdentifier, uniqueCallId));
					}
					return;
				}
				try
				{
					// The outgoing path returns right after the call. Its exception is logged in
					// debug mode and rethrown to the catch below, which logs it without
					// rethrowing.
					if (callerDirection != CallDirection.Incoming)
					{
						try
						{
							Instance_OutgoingCallRecognized(uniqueCallId, UIController.Instance.CallOutName, UIController.Instance.CallOutType);
						}
						catch (Exception ex)
						{
							if (UIController.Instance.DebugMode)
							{
								UIController.Instance.DebugMsg("DialOut-Call fails->" + ex.Message + Environment.NewLine + ex.StackTrace);
							}
							throw ex;
						}
						return;
					}
					if (isParallelCall)
					{
						ParallelCall = new CTICallItem(uniqueCallId, this, callerDirection, isParallelCall);
						_activeCallItem = ParallelCall;
					}
					else
					{
						if (prepareCall != null)
						{
							ActiveCTICall = prepareCall;
						}
						else
						{
							ActiveCTICall = new CTICallItem(uniqueCallId, this, callerDirection, false);
						}
						_activeCallItem = ActiveCall;
					}
					ILinePlugin pluginForCallID = UIController.Instance.PluginManager.GetPluginForCallID(ActiveCTICall.UniqueCallIdentifier);
					if (pluginForCallID != null)
					{
						_activeCallItem.PluginName = pluginForCallID.PluginName;
					}
					// Only a new item that is still idle is moved to offering. An adopted
					// prepareCall in another state keeps its state.
					if (callerDirection == CallDirection.Incoming && _activeCallItem.ActiveCallState == CALL_STATE.CS_IDLE)
					{
						_activeCallItem.ActiveCallState = CALL_STATE.CS_OFFERING;
					}
					// GUI failures are swallowed so that the call item stays in its slot even when
					// the balloon cannot show it.
					if (_balloonInterface != null)
					{
						try
						{
							_balloonIntTmp = _balloonInterface;
							if (_balloonIntTmp != null)
							{
								if (Debugger.DebuggingIsActive && iDebugger != null)
								{
									iDebugger.Information("creating balloon for parallelCall:" + isParallelCall.ToString());
								}
								try
								{
									if (isParallelCall)
									{
										_balloonIntTmp.AddPhoneCall(ParallelCall);
									}
									else
									{
										_balloonIntTmp.AddPhoneCall(ActiveCTICall);
									}
								}
								catch
								{
								}
							}
						}
						catch (Exception ex)
						{
							if (Debugger.DebuggingIsActive && iDebugger != null)
							{
								iDebugger.Error(ex);
							}
						}
					}
				}
				catch (Exception e)
				{
					if (Debugger.DebuggingIsActive && iDebugger != null)
					{
						iDebugger.Error(e);
					}
				}
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("STATUSCODE_ACTIVE");
				}
			}
			catch (Exception e)
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Error(e);
					for (Exception innerException = e.InnerException; innerException != null; innerException = innerException.InnerException)
					{
						iDebugger.InnerError(innerException);
					}
					iDebugger.LastException = e;
				}
				if (Debugger.ThrowOnException)
				{
					throw e;
				}
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("STATUSCODE_TERMINATE");
				}
			}
			finally
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.StopMemberDebugging();
				}
			}
		}

		/// <summary>
		/// Entry point for a plugin's new-call event. Negative ids are taken as incoming parallel
		/// calls. Other ids create an outgoing call only while no call is active, and are ignored
		/// while one is.
		/// </summary>
		[MethodName("ilp_CreateNewCall")]
		private void ilp_CreateNewCall(int uniqueCallId)
		{
			IDebugger iDebugger = null;
			if (Debugger.DebuggingIsActive)
			{
				iDebugger = Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging("ilp_CreateNewCall", null);
			}
			try
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("ilp_CreateNewCall=" + uniqueCallId);
				}
				if (uniqueCallId < 0)
				{
					CreateNewCall(uniqueCallId, CallDirection.Incoming, true, null);
				}
				else if (ActiveCTICall == null)
				{
					CreateNewCall(uniqueCallId, CallDirection.Outgoing, false, null);
				}
				else if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("Turn Off CallOut!");
				}
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("STATUSCODE_ACTIVE");
				}
			}
			catch (Exception e)
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Error(e);
					for (Exception innerException = e.InnerException; innerException != null; innerException = innerException.InnerException)
					{
						iDebugger.InnerError(innerException);
					}
					iDebugger.LastException = e;
				}
				if (Debugger.ThrowOnException)
				{
					throw e;
				}
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("STATUSCODE_TERMINATE");
				}
			}
			finally
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.StopMemberDebugging();
				}
			}
		}

		private void Icp_ConversationIDChangedEvent(string oldConversationId, string newConversationId)
		{
		}

		/// <summary>
		/// Finds the chat by conversation object. A present participant who is already known by URI
		/// is marked present again. An unknown one is added, and when it is not the user and its
		/// domain is not internal, CRM data is read. A change is then raised for the assigned
		/// object, or for CrmData holding more than one entry. A leaving participant gets a leave
		/// date and two change notifications.
		/// </summary>
		[MethodName("icp_ConversationParticipantChangedEvent")]
		private void icp_ConversationParticipantChangedEvent(object sender, string contactUri, string contactName, bool isPresent, bool isSelf)
		{
			ChatEventContext chatEventContext = new ChatEventContext();
			chatEventContext.senderObject = sender;
			chatEventContext.contactUri = contactUri;
			IDebugger iDebugger = null;
			if (Debugger.DebuggingIsActive)
			{
				iDebugger = Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging("icp_ConversationParticipantChangedEvent", null);
			}
			try
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information(chatEventContext.contactUri + "," + contactName + "," + isPresent.ToString() + "," + isSelf.ToString());
				}
				CTIChatItem chatItem = ActiveChatItems.Where(chatEventContext.MatchesChat).FirstOrDefault();
				if (chatItem == null)
				{
					if (Debugger.DebuggingIsActive && iDebugger != null)
					{
						iDebugger.Error("No chat item found for conversation");
					}
				}
				else if (isPresent)
				{
					ChatPerson existingPerson = chatItem.ChatPersons.Where(chatEventContext.MatchesPerson).FirstOrDefault();
					if (existingPerson != null)
					{
						existingPerson.PersonIsPresent = true;
						chatItem.RaiseCtiChatParticipantsChanged(existingPerson, "PersonIsPresent");
					}
					else
					{
						ChatPerson chatPerson = new ChatPerson();
						chatPerson.ArriveDate = DateTime.Now;
						chatPerson.ContactName = contactName;
						chatPerson.ContactURI = chatEventContext.contactUri;
						chatPerson.PersonIsPresent = isPresent;
						chatPerson.IsSelf = isSelf;
						chatItem.ChatPersons.Add(chatPerson);
						if (Debugger.DebuggingIsActive && iDebugger != null)
						{
							iDebugger.Information("New chat person:" + contactName + "," + chatEventContext.contactUri);
						}
						if (!isSelf)
						{
							DomainContext domainContext = new DomainContext();
							// The domain is the text after the first '@'. A URI without '@' gives
							// IndexOf -1, so Substring(0) uses the whole URI as the domain.
							domainContext.domainName = chatEventContext.contactUri.Substring(chatEventContext.contactUri.IndexOf('@') + 1);
							// MatchesDomain compares case-insensitively, so "Example.com" in the
							// internal list matches "example.com" in the URI. No match means an
							// external contact, whose CRM data is read.
							if (RegistryController.Instance.InternalDomainsList.Count(domainContext.MatchesDomain) == 0)
							{
								if (Debugger.DebuggingIsActive && iDebugger != null)
								{
									iDebugger.Information("Reading CRM data for external contact:" + chatEventContext.contactUri);
								}
								chatPerson.ReadCrmData();
							}
							if (chatPerson.AssignedDataObject != null)
							{
								chatItem.RaiseCtiChatParticipantsChanged(chatPerson, "AssignedDataObject");
							}
							else if (chatPerson.CrmData != null && chatPerson.CrmData.Count > 1)
							{
								chatItem.RaiseCtiChatParticipantsChanged(chatPerson, "CrmData");
							}
						}
					}
				}
				else
				{
					ChatPerson leavingPerson = chatItem.ChatPersons.Where(chatEventContext.MatchesLeavingPerson).FirstOrDefault();
					if (leavingPerson != null)
					{
						leavingPerson.LeaveDate = DateTime.Now;
						leavingPerson.PersonIsPresent = false;
						chatItem.RaiseCtiChatParticipantsChanged(leavingPerson, "PersonIsPresent");
						chatItem.RaiseCtiChatParticipantsChanged(leavingPerson, "LeaveDate");
					}
				}
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("STATUSCODE_ACTIVE");
				}
			}
			catch (Exception e)
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Error(e);
					for (Exception innerException = e.InnerException; innerException != null; innerException = innerException.InnerException)
					{
						iDebugger.InnerError(innerException);
					}
					iDebugger.LastException = e;
				}
				if (Debugger.ThrowOnException)
				{
					throw e;
				}
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("STATUSCODE_TERMINATE");
				}
			}
			finally
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.StopMemberDebugging();
				}
			}
		}

		/// <summary>
		/// Copies the new active flag to the chat whose conversation object matches. An unknown
		/// conversation is only logged.
		/// </summary>
		[MethodName("icp_ConversationPresenceEvent")]
		private void icp_ConversationPresenceEvent(object conversation, bool isActive)
		{
			PresenceContext presenceContext = new PresenceContext();
			presenceContext.presenceTarget = conversation;
			IDebugger iDebugger = null;
			if (Debugger.DebuggingIsActive)
			{
				iDebugger = Debugger.UserDebugger.StartMemberDebugging("icp_ConversationPresenceEvent", null);
			}
			try
			{
				CTIChatItem chatItem = ActiveChatItems.Where(presenceContext.MatchesChat).FirstOrDefault();
				if (chatItem != null)
				{
					if (Debugger.DebuggingIsActive && iDebugger != null)
					{
						iDebugger.Information("IsActive:" + chatItem.IsActive.ToString() + " new:" + isActive.ToString());
					}
					chatItem.IsActive = isActive;
				}
				else if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("No chat item found for conversation");
				}
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("STATUSCODE_ACTIVE");
				}
			}
			catch (Exception e)
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Error(e);
					for (Exception innerException = e.InnerException; innerException != null; innerException = innerException.InnerException)
					{
						iDebugger.InnerError(innerException);
					}
					iDebugger.LastException = e;
				}
				if (Debugger.ThrowOnException)
				{
					throw e;
				}
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("STATUSCODE_TERMINATE");
				}
			}
			finally
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.StopMemberDebugging();
				}
			}
		}

		/// <summary>
		/// Stores the window handle and the full handle list on the matching chat. An unknown
		/// conversation is ignored silently.
		/// </summary>
		private void Icp_ConversationWindowHandleEvent(object conversation, IntPtr windowHandle, List<IntPtr> windowHandles)
		{
			ConversationWindowContext conversationWindowContext = new ConversationWindowContext();
			conversationWindowContext.conversationObject = conversation;
			CTIChatItem chatItem = ActiveChatItems.Where(conversationWindowContext.MatchesChat).FirstOrDefault();
			if (chatItem != null)
			{
				chatItem.ConversationWindowHandle = windowHandle;
				chatItem.ConversationWindowHandleList = windowHandles;
			}
		}

		/// <summary>
		/// Chats are dropped when the registry suppression option is set. The item is listed in
		/// ActiveChatItems only when a balloon interface exists, so without one the later chat
		/// events find no item. The item is listed before AddChatitem runs, so it stays listed even
		/// if the GUI call throws.
		/// </summary>
		private void icp_NewChatEvent(object conversation)
		{
			if (RegistryController.Instance.SupressChat)
			{
				return;
			}
			CTIChatItem chatItem = new CTIChatItem();
			chatItem.ConversationObject = conversation;
			chatItem.IsActive = true;
			if (_balloonInterface != null)
			{
				try
				{
					_balloonIntTmp = _balloonInterface;
					if (_balloonIntTmp != null)
					{
						try
						{
							ActiveChatItems.Add(chatItem);
							_balloonIntTmp.AddChatitem(chatItem);
						}
						catch
						{
						}
					}
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Stores a message in the sender's MessageDict under the current UTC tick count and raises
		/// a change. The sender is found by the contact URI held in messageText. Messages for an
		/// unknown conversation or an unknown sender are dropped.
		/// </summary>
		[MethodName("icp_PersonSentMessageEvent")]
		private void icp_PersonSentMessageEvent(object conversation, string contactUri, string message)
		{
			MessageContext messageContext = new MessageContext();
			messageContext.messageSender = conversation;
			messageContext.messageText = contactUri;
			IDebugger iDebugger = null;
			if (Debugger.DebuggingIsActive)
			{
				iDebugger = Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging("icp_PersonSentMessageEvent", null);
			}
			try
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information(messageContext.messageText + "," + message);
				}
				CTIChatItem chatItem = ActiveChatItems.Where(messageContext.MatchesChat).FirstOrDefault();
				if (chatItem != null)
				{
					ChatPerson chatPerson = chatItem.ChatPersons.Where(messageContext.MatchesPerson).FirstOrDefault();
					if (chatPerson != null)
					{
						long ticks = DateTime.Now.ToUniversalTime().Ticks;
						if (message.EndsWith(Environment.NewLine))
						{
							// Only messages that end in a newline are cleaned: every double
							// newline is removed and the text trimmed. With NewLine "\r\n",
							// "hi\r\n\r\n" becomes "hi".
							message = message.Replace(Environment.NewLine + Environment.NewLine, string.Empty).Trim();
						}
						chatPerson.MessageDict.Add(ticks, message);
						chatItem.RaiseCtiChatParticipantsChanged(chatPerson, "MessageDict");
					}
				}
				else if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Error("No chat item found for conversation");
				}
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("STATUSCODE_ACTIVE");
				}
			}
			catch (Exception e)
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Error(e);
					for (Exception innerException = e.InnerException; innerException != null; innerException = innerException.InnerException)
					{
						iDebugger.InnerError(innerException);
					}
					iDebugger.LastException = e;
				}
				if (Debugger.ThrowOnException)
				{
					throw e;
				}
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("STATUSCODE_TERMINATE");
				}
			}
			finally
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.StopMemberDebugging();
				}
			}
		}

		/// <summary>
		/// Static translator driven by its arguments, plus the pure country code, carrier codes and
		/// internal-number check read from the singletons. Input is trimmed and reduced to digits
		/// and '+'. Without _usingNADP it branches on length, exit code, '+', trunk and area code.
		/// With it, it handles international prefixes first and then 7, 10 and 11-digit numbers.
		/// Any exception returns the original input.
		/// </summary>
		[MethodName("DialingRulesTranslation")]
		public static string DialingRulesTranslation(string number, bool _usingNADP, string _AccessCode, string _AccessCodeLD, string _ExitCode, string _CountryCode, string _TrunkCode, string _AreaCode, int _SubscriptionNumberLength = 7, bool _alwaysDialWithAreaCode = true, bool _alwaysDialWithAreaCodeWithTrunkCode = true)
		{
			IDebugger iDebugger = null;
			if (Debugger.DebuggingIsActive)
			{
				iDebugger = Debugger.UserDebugger.StartMemberDebugging("DialingRulesTranslation", null);
			}
			if (Debugger.DebuggingIsActive && iDebugger != null)
			{
				iDebugger.Parameters(new object[] { number, _usingNADP, _AccessCode, _AccessCodeLD, _ExitCode, _CountryCode, _TrunkCode, _AreaCode, _SubscriptionNumberLength, _alwaysDialWithAreaCode, _alwaysDialWithAreaCodeWithTrunkCode });
			}
			string originalNumber = number;
			string result = string.Empty;
			string pureCountryCode = RegistryController.Instance.PureCountryCode;
			try
			{
				if (string.IsNullOrEmpty(number) || string.IsNullOrWhiteSpace(number))
				{
					return string.Empty;
				}
				number = number.Trim();
				number = number.Replace("(", string.Empty);
				number = Regex.Replace(number, @"\s+", string.Empty);
				// After these steps only digits and '+' remain. Example: "+1 (555) 010-2030"
				// becomes "+15550102030".
				number = Regex.Replace(number, "[^0-9+]", string.Empty);
				if (!_usingNADP)
				{
					// Numbers that UIController treats as internal are returned without any
					// prefix.
					if (UIController.Instance.IsInternalNumber(number))
					{
						return number;
					}
					// Numbers up to _SubscriptionNumberLength characters, 7 by default, get only
					// the local access. With access "9", "0102030" becomes "90102030".
					if (number.Length <= _SubscriptionNumberLength)
					{
						result = _AccessCode + number;
					}
					else if (number.StartsWith(_ExitCode))
					{
						string withoutExitCode = number.Substring(_ExitCode.Length);
						if (withoutExitCode.StartsWith(pureCountryCode))
						{
							string nationalNumber = withoutExitCode.Substring(pureCountryCode.Length);
							if (nationalNumber.StartsWith(_AreaCode))
							{
								result = _AccessCode + nationalNumber;
							}
							else
							{
								result = _AccessCodeLD + nationalNumber;
							}
						}
						else
						{
							result = _AccessCodeLD + number;
						}
					}
					else if (number.StartsWith("+"))
					{
						string withoutPlus = number.Substring(1);
						if (withoutPlus.StartsWith(pureCountryCode))
						{
							string nationalNumber = withoutPlus.Substring(pureCountryCode.Length);
							if (nationalNumber.StartsWith(_AreaCode))
							{
								if (_alwaysDialWithAreaCode)
								{
									if (_alwaysDialWithAreaCodeWithTrunkCode)
									{
										result = _AccessCode + _TrunkCode + nationalNumber;
									}
									else
									{
										result = _AccessCode + withoutPlus;
									}
								}
								else
								{
									result = _AccessCode + nationalNumber.Substring(_AreaCode.Length);
								}
							}
							else if (!nationalNumber.StartsWith(_TrunkCode))
							{
								result = _AccessCodeLD + _TrunkCode + nationalNumber;
							}
							else
							{
								result = _AccessCodeLD + nationalNumber;
							}
						}
						else
						{
							number = number.Replace("+", _ExitCode);
							result = _AccessCodeLD + number;
						}
					}
					else if (number.StartsWith(_TrunkCode) && number.Substring(0, _TrunkCode.Length).StartsWith(_TrunkCode))
					{
						// A national number with the trunk. In the own area it follows the two
						// flags: with trunk "0", area "555" and both on, "05550102" becomes "9" +
						// "0" + "5550102". Another area gets the long-distance access before the
						// whole number.
						string withoutTrunkCode = number.Substring(_TrunkCode.Length);
						if (withoutTrunkCode.StartsWith(_AreaCode))
						{
							if (_alwaysDialWithAreaCode)
							{
								if (_alwaysDialWithAreaCodeWithTrunkCode)
								{
									result = _AccessCode + _TrunkCode + withoutTrunkCode;
								}
								else
								{
									result = _AccessCode + withoutTrunkCode;
								}
							}
							else
							{
								result = _AccessCode + withoutTrunkCode.Substring(_AreaCode.Length);
							}
						}
						else
						{
							result = _AccessCodeLD + number;
						}
					}
					else if (number.StartsWith(_AreaCode))
					{
						// A number that starts with the own area code but has no trunk. With both
						// flags on, "5550102030" becomes "9" + "0" + "5550102030". Without the
						// area-code flag only the local part behind the area code is dialled.
						string localNumber = number.Substring(_AreaCode.Length);
						if (_alwaysDialWithAreaCode)
						{
							if (_alwaysDialWithAreaCodeWithTrunkCode)
							{
								result = _AccessCode + _TrunkCode + number;
							}
							else
							{
								result = _AccessCode + number;
							}
						}
						else
						{
							result = _AccessCode + localNumber;
						}
					}
					else if (_alwaysDialWithAreaCodeWithTrunkCode)
					{
						result = _AccessCodeLD + _TrunkCode + number;
					}
					else
					{
						result = _AccessCodeLD + number;
					}
					// Filtering after the parts are joined also removes any characters other than
					// digits, '*' and '#' that the configured access codes contain.
					result = new string(result.Where(CharFilters.Instance.IsDialStringChar).ToArray());
				}
				else
				{
					if (number != null)
					{
						number = number.TrimEnd();
					}
					string longDistanceCarrierCode = RegistryController.Instance.LongDistanceCarrierCode;
					string alvoRiaLongDistanceCarrierCode = RegistryController.Instance.ALVORIALongDistanceCarrierCode;
					if (!string.IsNullOrEmpty(alvoRiaLongDistanceCarrierCode))
					{
						longDistanceCarrierCode = alvoRiaLongDistanceCarrierCode;
					}
					string internationalCarrierCode = RegistryController.Instance.InternationalCarrierCode;
					string nadpCountryCode = RegistryController.Instance.PureCountryCode;
					string exitCode = _ExitCode;
					string trunkCode = _TrunkCode;
					// Suppression is only switched off here when no suppress number is set. The
					// suppress number itself is not applied anywhere in this method.
					if (UIController.Instance.SuppressNumberMode && string.IsNullOrEmpty(UIController.Instance.SuppressNumber))
					{
						UIController.Instance.SuppressNumberMode = false;
					}
					bool isForeignNumber = true;
					if (number.IndexOf(exitCode) == 0 || number.IndexOf("+") == 0)
					{
						if (number.IndexOf(exitCode) == 0)
						{
							isForeignNumber = number.IndexOf(exitCode + nadpCountryCode) < 0;
						}
						else
						{
							isForeignNumber = number.IndexOf("+" + nadpCountryCode) < 0;
						}
						// A foreign number gets the long-distance access, or the international
						// carrier code when one is set, and every '+' becomes the exit code. If
						// cleaning throws, the number is returned as it stands.
						if (isForeignNumber)
						{
							try
							{
								string internationalNumber = string.Empty;
								if (string.IsNullOrEmpty(internationalCarrierCode))
								{
									internationalNumber = _AccessCodeLD + number.Replace("+", exitCode);
								}
								else
								{
									internationalNumber = internationalCarrierCode + number.Replace("+", exitCode);
								}
								internationalNumber = ClearTelephoneNumber(internationalNumber);
								return internationalNumber;
							}
							catch (Exception)
							{
								return number;
							}
						}
						// The number of characters removed equals the length of the leading exit
						// code or '+', followed by the pure country code.
						string countryPrefix = ((number.IndexOf(exitCode) == 0) ? exitCode : "+") + nadpCountryCode;
						number = number.Substring(countryPrefix.Length);
						// Own-country example with exit "011", pure country "1", long-distance
						// access "9" and trunk "1": "+15550102030" loses "+1", giving
						// "5550102030", and then "9" + "1" + "5550102030" = "915550102030".
						number = _AccessCodeLD + _TrunkCode + number;
						number = ClearTelephoneNumber(number);
						return number;
					}
					// From here the digit count decides. Counts of 7, 10 and 11 have their own
					// rules, and any other count below 10 is handled last. Twelve or more digits
					// leave result empty, so the empty text is returned.
					string digits = new string(number.Where(CharFilters.Instance.IsNumberChar).ToArray());
					int digitCount = digits.Length;
					// Seven digits form a subscriber number. With access "9", trunk "1" and area
					// "555", "0102030" becomes "915550102030" when the area code is always
					// dialled, and "90102030" otherwise.
					if (digitCount == 7)
					{
						string subscriberNumber = digits;
						if (_alwaysDialWithAreaCode)
						{
							result = _AccessCode + _TrunkCode + _AreaCode + subscriberNumber;
						}
						else
						{
							result = _AccessCode + subscriberNumber;
						}
						return result;
					}
					// Ten digits are split into a 3-digit area code and a 7-digit subscriber
					// number. An area code other than the own one gets the long-distance access,
					// the trunk and all ten digits.
					if (digitCount == 10)
					{
						string areaCode = digits.Substring(0, 3);
						string subscriberNumber = digits.Substring(3, 7);
						if (areaCode == _AreaCode)
						{
							if (_alwaysDialWithAreaCode)
							{
								result = _AccessCode + trunkCode + digits;
							}
							else
							{
								// A 10-digit number in the own area, when the area code is not
								// always dialled, uses the local access with only the
								// 7-digit subscriber part.
								result = _AccessCode + subscriberNumber;
							}
						}
						else
						{
							result = _AccessCodeLD + trunkCode + digits;
						}
						return result;
					}
					// Eleven digits starting with the trunk and the own area code get the
					// long-distance access alone. Every other 11-digit number also gets the
					// long-distance carrier code. With trunk "1" and area "555", "15550102030"
					// becomes the long-distance access plus "15550102030".
					if (digitCount == 11)
					{
						string leadingDigit = digits.Substring(0, 1);
						string areaCode = digits.Substring(1, 3);
						if (leadingDigit == _TrunkCode && areaCode == _AreaCode)
						{
							result = _AccessCodeLD + digits;
						}
						else
						{
							result = _AccessCodeLD + longDistanceCarrierCode + digits;
						}
						return result;
					}
					// Eight, nine, or fewer than seven digits get the local access and the trunk
					// in front. Seven and ten digits never reach this branch, because they
					// returned above.
					if (digitCount < 10)
					{
						result = _AccessCode + trunkCode + digits;
					}
				}
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information(string.Format("DialingRulesTranslation: {0} translated to {1}", originalNumber, result));
				}
				return result;
			}
			catch (Exception e)
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Error(e);
					for (Exception innerException = e.InnerException; innerException != null; innerException = innerException.InnerException)
					{
						iDebugger.InnerError(innerException);
					}
					iDebugger.LastException = e;
				}
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("DialingRulesTranslation failed for " + originalNumber);
				}
				return originalNumber;
			}
			finally
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.StopMemberDebugging();
				}
			}
		}

		/// <summary>
		/// Subscribed to each line plugin's BeforeDial; the text it returns is what the plugin
		/// dials. When the registry's basic-preprocessing flag is set, every plugin goes through
		/// DialingRulesTranslation with registry values, and the method returns there. Otherwise
		/// the plugin type name selects a translation, and an unknown type name leaves the number
		/// unchanged.
		/// </summary>
		private string ProcessNumberBeforeDial(ILinePlugin plugin, string inNumber)
		{
			string number = inNumber;
			if (RegistryController.Instance.BaicPreprocessing)
			{
				bool useNADP = RegistryController.Instance.UseNADP;
				string outsideAccess = RegistryController.Instance.OutsideAccess;
				string outsideAccessLD = RegistryController.Instance.OutsideAccessLD;
				string exitCode = RegistryController.Instance.ExitCode;
				string countryCode = RegistryController.Instance.CountryCode;
				string trunkCode = RegistryController.Instance.TrunkCode;
				string areaCode = RegistryController.Instance.AreaCode;
				string localDialingNumberLength = RegistryController.Instance.LocalDialingNumberLength;
				// A null length text converts to 0, so every non-empty number is longer than the
				// subscription length. A non-numeric text throws FormatException, which this
				// method does not catch.
				int subscriptionNumberLength = Convert.ToInt32(localDialingNumberLength);
				bool alwaysDialAreaCode = RegistryController.Instance.AlwaysDialAreaCode;
				bool alwaysDialAreaCodeWithTrunkCode = RegistryController.Instance.AlwaysDialAreaCodeWithTrunkCode;
				number = DialingRulesTranslation(inNumber, useNADP, outsideAccess, outsideAccessLD, exitCode, countryCode, trunkCode, areaCode, subscriptionNumberLength, alwaysDialAreaCode, alwaysDialAreaCodeWithTrunkCode);
				return number;
			}
			if (plugin.PluginTypeName == "plugin_type_01")
			{
				if (RegistryController.Instance.BaicPreprocessing)
				{
					number = MapDialingRulesOut_basicProcessingEnabled(number);
				}
				else
				{
					number = TAPIPreProcessing(plugin, number);
				}
			}
			else if (plugin.PluginTypeName == "plugin_type_02")
			{
				number = TAPIPreProcessing(plugin, number);
			}
			else if (plugin.PluginTypeName == "plugin_type_03")
			{
				// When NADP is on, this type runs TAPIPreProcessing first and then
				// SkypePreProcessing on its result.
				if (UIController.Instance.UseNADP)
				{
					number = TAPIPreProcessing(plugin, number);
				}
				if (RegistryController.Instance.BaicPreprocessing)
				{
					number = MapDialingRulesOut_basicProcessingEnabled(number);
				}
				else
				{
					number = SkypePreProcessing(plugin, number);
				}
			}
			else if (plugin.PluginTypeName == "plugin_type_04")
			{
				number = OCSPreProcessing(plugin, number);
			}
			else if (plugin.PluginTypeName == "plugin_type_05")
			{
				number = LyncPreProcessing(plugin, number);
			}
			else if (plugin.PluginTypeName == "plugin_type_06")
			{
				if (RegistryController.Instance.BaicPreprocessing)
				{
					number = MapDialingRulesOut_basicProcessingEnabled(number);
				}
				else
				{
					number = LyncPreProcessing(plugin, number);
				}
			}
			else if (plugin.PluginTypeName == "plugin_type_07")
			{
				if (RegistryController.Instance.BaicPreprocessing)
				{
					number = MapDialingRulesOut_basicProcessingEnabled(number);
				}
				else if (RegistryController.Instance.WYSIWYG_Preprocessing)
				{
					number = MapDialingRulesOut_WYSIWYG_Processing(number);
				}
				else if (!string.IsNullOrEmpty(number))
				{
					// Numbers made only of digits get the TAPI translation, and any others the
					// Lync one. Null or empty numbers are passed through unchanged.
					if (number.All(char.IsDigit))
					{
						number = TAPIPreProcessing(plugin, number);
					}
					else
					{
						number = LyncPreProcessing(plugin, number);
					}
				}
			}
			else if (plugin.PluginTypeName == "plugin_type_08")
			{
				number = TAPIPreProcessing(plugin, number);
			}
			else if (plugin.PluginTypeName == "plugin_type_09")
			{
				if (RegistryController.Instance.BaicPreprocessing)
				{
					number = MapDialingRulesOut_basicProcessingEnabled(number);
				}
				else
				{
					number = TAPIPreProcessing(plugin, number);
				}
			}
			else if (plugin.PluginTypeName == "plugin_type_10")
			{
				if (RegistryController.Instance.BaicPreprocessing)
				{
					number = MapDialingRulesOut_basicProcessingEnabled(number);
				}
				else if (RegistryController.Instance.WYSIWYG_Preprocessing)
				{
					number = MapDialingRulesOut_WYSIWYG_Processing(number);
				}
				else
				{
					number = TAPIPreProcessing(plugin, number);
				}
			}
			else if (plugin.PluginTypeName == "plugin_type_11")
			{
				number = TAPIPreProcessing(plugin, number);
			}
			else if (plugin.PluginTypeName == "plugin_type_12")
			{
				if (RegistryController.Instance.BaicPreprocessing)
				{
					number = MapDialingRulesOut_basicProcessingEnabled(number);
				}
				else
				{
					number = TAPIPreProcessing(plugin, number);
				}
			}
			return number;
		}

		/// <summary>
		/// Attaches the recording file name as an annotation to the active call's activity. Nothing
		/// happens without an active call or when its activity id is Guid.Empty.
		/// </summary>
		private void IlinePlugin_CallRecordingEndedEvent(string filename)
		{
			if (ActiveCall == null)
			{
				return;
			}
			Guid activityGUID = ActiveCall.ActivityGUID;
			if (!(activityGUID == Guid.Empty))
			{
				ControllerHelper.CreateAnnotation("Call Attachment", filename, activityGUID);
			}
		}

		/// <summary>
		/// Sets up a new outgoing active call for callId. An existing call is ended first: a held
		/// call without asking, any other one only after the user confirms in a message box, and
		/// Cancel keeps the old call and returns. A plugin that reports call handle 0 clears the
		/// new call again. Otherwise the CRM flag is used up, new-call handlers run, the balloon
		/// shows the call, and the UIController call-out fields are cleared.
		/// </summary>
		[MethodName("Instance_OutgoingCallRecognized")]
		private void Instance_OutgoingCallRecognized(int callId, string displayName, string displayType)
		{
			IDebugger iDebugger = null;
			if (Debugger.DebuggingIsActive)
			{
				iDebugger = Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging("Instance_OutgoingCallRecognized_PluginDataManager", null);
			}
			try
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("ENTER_2 Instance_OutgoingCallRecognized:" + callId + "," + displayName + "," + displayType);
				}
				if (ActiveCall != null)
				{
					if (ActiveCall.ActiveCallState == CALL_STATE.CS_HOLD)
					{
						ActiveCall.ManualDisconnect();
						ActiveCTICall = null;
						UIController.Instance.PluginManager.GetPluginForCallID(callId).DropCall();
					}
					else if (System.Windows.Forms.MessageBox.Show("You cannot perform a new dialing, if there is an active call.\r\nShould we dial this number and hangup the active call, in this case?", "Warning!", System.Windows.Forms.MessageBoxButtons.OKCancel) == System.Windows.Forms.DialogResult.OK)
					{
						ActiveCall.ManualDisconnect();
						ActiveCTICall = null;
						UIController.Instance.PluginManager.GetPluginForCallID(callId).DropCall();
					}
					else
					{
						return;
					}
				}
				// This clear runs even when no call existed, so the assignment on the next line is
				// always a null-to-call transition, and the setter marks matching plugins busy.
				ActiveCTICall = null;
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("TAPICallRepository is Null->create new one.");
				}
				CTICallItem cTICallItem = new CTICallItem(callId, this, CallDirection.Outgoing, false);
				ActiveCTICall = cTICallItem;
				ILinePlugin pluginForCallID = UIController.Instance.PluginManager.GetPluginForCallID(ActiveCall.UniqueCallIdentifier);
				if (pluginForCallID != null)
				{
					if (Debugger.DebuggingIsActive && iDebugger != null)
					{
						iDebugger.Information("CallHandle is:" + pluginForCallID.CallHandle);
					}
					if (pluginForCallID.CallHandle == 0)
					{
						if (Debugger.DebuggingIsActive && iDebugger != null)
						{
							iDebugger.Information("Call is completly ended->Exit_1");
						}
						ActiveCTICall = null;
						return;
					}
				}
				if (UIController.Instance.LinkedPluginDataManager.IsCallingOutFromCRM)
				{
					if (Debugger.DebuggingIsActive && iDebugger != null)
					{
						iDebugger.Information("iscallingoutfromcrm==set");
					}
					ActiveCTICall.SetCRMInfoOnce();
					UIController.Instance.LinkedPluginDataManager.IsCallingOutFromCRM = false;
				}
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("ActiveCall.UniqueCallIdentifier:" + ActiveCTICall.UniqueCallIdentifier);
				}
				// Handlers run on this thread through the backing delegate. An exception from a
				// handler goes to the outer catch and skips the balloon step and the call-out
				// cleanup below.
				if (_OnNewActiveCall != null)
				{
					_OnNewActiveCall(ActiveCall);
				}
				if (_balloonInterface != null)
				{
					try
					{
						_balloonIntTmp = _balloonInterface;
						if (_balloonIntTmp != null)
						{
							if (Debugger.DebuggingIsActive && iDebugger != null)
							{
								iDebugger.Information("setting balloon OK!");
							}
							_balloonIntTmp.AddPhoneCall(ActiveCTICall);
						}
					}
					catch (Exception ex)
					{
						if (Debugger.DebuggingIsActive && iDebugger != null)
						{
							iDebugger.Error(ex.Message, ex);
						}
					}
				}
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("EXIT_2 Instance_OutgoingCallRecognized");
				}
				// Unless the call-out type equals the default outbound type text, the name, type
				// and number are saved to the Tmp fields before the live fields are cleared. For
				// the default type the Tmp fields are cleared as well.
				if (UIController.Instance.CallOutType != "SolvovelDefaultOutboundType")
				{
					UIController.Instance.CallOutTmpName = UIController.Instance.CallOutName;
					UIController.Instance.CallOutTmpType = UIController.Instance.CallOutType;
					UIController.Instance.CallOutTmpNumber = UIController.Instance.CallOutNumber;
				}
				else
				{
					UIController.Instance.CallOutName = (UIController.Instance.CallOutTmpName = null);
					UIController.Instance.CallOutType = (UIController.Instance.CallOutTmpType = null);
					UIController.Instance.CallOutNumber = (UIController.Instance.CallOutTmpNumber = null);
				}
				UIController.Instance.CallOutName = null;
				UIController.Instance.CallOutType = null;
				UIController.Instance.CallOutNumber = null;
				UIController.Instance.CallOutOriginalName = null;
				UIController.Instance.CallOutOriginalType = null;
				UIController.Instance.CallOutOriginalNumber = null;
				UIController.Instance.CallOutAppID = null;
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("STATUSCODE_ACTIVE");
				}
			}
			catch (Exception e)
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Error(e);
					for (Exception innerException = e.InnerException; innerException != null; innerException = innerException.InnerException)
					{
						iDebugger.InnerError(innerException);
					}
					iDebugger.LastException = e;
				}
				if (Debugger.ThrowOnException)
				{
					throw e;
				}
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("STATUSCODE_TERMINATE");
				}
			}
			finally
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.StopMemberDebugging();
				}
			}
		}

		/// <summary>
		/// True when no other registered plugin reports an active call; the given plugin's own
		/// state is not checked. A null plugin gives false.
		/// </summary>
		private bool isKdtl(ILinePlugin _pl)
		{
			if (_pl != null)
			{
				foreach (ILinePlugin registeredPlugin in UIController.Instance.PluginManager.RegisteredPlugins)
				{
					if (registeredPlugin.IsCallActive && registeredPlugin != _pl)
					{
						return false;
					}
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Applies caller and called details from a plugin to the call items. Events whose positive
		/// id differs from the active call are dropped, and nothing is applied while no call is
		/// active. Negative ids update the parallel call or conference members, depending on the
		/// redirectedID text. Other ids update the active call's redirected id, numbers and names.
		/// </summary>
		[MethodName("DorroNoCallStateInfoEvent")]
		private void DorroNoCallStateInfoEvent(int uniqueCallId, string callerNumber, string callerName, string calledNumber, string calledName, string originalCalledNumber, string redirectedID)
		{
			IDebugger iDebugger = null;
			if (Debugger.DebuggingIsActive)
			{
				iDebugger = Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging("DorroNoCallStateInfoEvent_PluginDataManager", null);
			}
			try
			{
				try
				{
					if (Debugger.DebuggingIsActive && iDebugger != null)
					{
						iDebugger.Information(string.Format("DorroNoCallStateInfoEvent:{0},{1},{2},{3},{4},{5},{6}", uniqueCallId.ToString(), (callerNumber != null) ? callerNumber.ToString() : "-", (callerName != null) ? callerName.ToString() : "-", (calledNumber != null) ? calledNumber.ToString() : "-", (calledName != null) ? calledName.ToString() : "-", (originalCalledNumber != null) ? originalCalledNumber.ToString() : "-", (redirectedID != null) ? redirectedID.ToString() : "-"));
					}
				}
				catch (Exception ex)
				{
					if (Debugger.DebuggingIsActive && iDebugger != null)
					{
						iDebugger.Error("DorroNoCallStateInfoEvent:OnDebug:Error->" + ex.Message, ex);
					}
				}
				if (ActiveCall != null)
				{
					if (Debugger.DebuggingIsActive && iDebugger != null)
					{
						iDebugger.Information(string.Format("kdtl:DorroNoCallStateInfoEvent_Begin:{0},{1},{2},{3},{4},{5},{6}", ActiveCall.UniqueCallIdentifier, ActiveCall.CallerNumber, ActiveCall.CallerName, ActiveCall.CalledNumber, ActiveCall.CalledName, "null", "null"));
					}
					// An id of 0 or below passes this filter even when it differs from the active
					// call, because negative ids carry parallel and conference events.
					if (ActiveCall.UniqueCallIdentifier != uniqueCallId && uniqueCallId > 0)
					{
						if (Debugger.DebuggingIsActive && iDebugger != null)
						{
							iDebugger.Information(string.Format("Received DorroNoCallStateInfoEvent, but still some activeCall({0}) inside TAPICallRepository - and it is not the same {1}", ActiveCall.UniqueCallIdentifier, uniqueCallId));
						}
						return;
					}
				}
				try
				{
					if (ActiveCall != null)
					{
						if (uniqueCallId < 0)
						{
							if (ParallelCall?.UniqueCallIdentifier == uniqueCallId)
							{
								if (Debugger.DebuggingIsActive && iDebugger != null)
								{
									iDebugger.Information("ParallelCallInfo:" + uniqueCallId);
								}
								// For the parallel call, the text ON_HOLD ends it and clears its
								// slot. Any other text copies the caller number and name onto it.
								if ((redirectedID ?? string.Empty).Like("ON_HOLD"))
								{
									ParallelCall.ActiveCallState = CALL_STATE.CS_DISCONNECTED;
									ParallelCall = null;
								}
								else
								{
									ParallelCall.CallerNumber = callerNumber;
									ParallelCall.CallerName = callerName;
								}
							}
							else
							{
								if (Debugger.DebuggingIsActive && iDebugger != null)
								{
									iDebugger.Information("Starting new thread to update crm for conference");
								}
								// Negative ids that do not belong to the parallel call are
								// conference members. JOINED-CONF adds one, using the original
								// called number when present and the caller name, or else the
								// number, as its display text. LEAVING-CONF removes the member by
								// id.
								if ((redirectedID ?? string.Empty).Like("JOINED-CONF"))
								{
									ActiveCall.AddConferenceParticipant(uniqueCallId, originalCalledNumber ?? callerNumber, callerName ?? callerNumber);
								}
								else if ((redirectedID ?? string.Empty).Like("LEAVING-CONF"))
								{
									ActiveCall.RemoveConferenceParticipant(uniqueCallId);
								}
							}
						}
						else
						{
							try
							{
								if (!string.IsNullOrEmpty(redirectedID))
								{
									if (Debugger.DebuggingIsActive && iDebugger != null)
									{
										iDebugger.Information("Set RedirectedID to: " + redirectedID);
									}
									ActiveCall.RedirectedID = redirectedID;
								}
								if (Debugger.DebuggingIsActive && iDebugger != null)
								{
									iDebugger.Information("ActiveCall.CallDirection = " + ActiveCall.CallDirection);
								}
								// An empty caller number, but not a null one, is replaced by the
								// configured hidden-caller text. A null number skips the update
								// below.
								if (callerNumber == string.Empty && !string.IsNullOrEmpty(UIController.Instance.ReplaceHiddenCaller))
								{
									callerNumber = UIController.Instance.ReplaceHiddenCaller;
								}
								// Only incoming calls store the new caller number, after the
								// configured leading characters have been removed when that option
								// is on. For other directions the number is not stored, but the
								// balloon update still runs.
								if (!string.IsNullOrEmpty(callerNumber) && ActiveCall.CallerNumber != callerNumber)
								{
									if (ActiveCall.CallDirection == CallDirection.Incoming)
									{
										if (Debugger.DebuggingIsActive && iDebugger != null)
										{
											iDebugger.Information("balloonIsDisplayed:callerNumber:" + callerNumber);
										}
										if (RegistryController.Instance.RemoveLeadingCharIncoming)
										{
											callerNumber = RemoveLeadingCharacter(callerNumber);
										}
										ActiveCall.CallerNumber = callerNumber;
									}
									UpdateCTICallItemIfBalloonDisplayed();
								}
								if (ActiveCall != null && !string.IsNullOrEmpty(callerName) && ActiveCall.CallerName != callerName)
								{
									ActiveCall.CallerName = callerName;
									UpdateCTICallItemIfBalloonDisplayed();
								}
								// Only outgoing calls store the called number. The called name is
								// checked only inside this block, so a new called name is applied
								// only when the called number changed too.
								if (ActiveCall != null && !string.IsNullOrEmpty(calledNumber) && ActiveCall.CalledNumber != calledNumber)
								{
									if (ActiveCall.CallDirection == CallDirection.Outgoing)
									{
										if (Debugger.DebuggingIsActive && iDebugger != null)
										{
											iDebugger.Information("balloonIsDisplayed:calledNumber" + calledNumber);
										}
										if (RegistryController.Instance.RemoveLeadingCharOutgoing)
										{
											calledNumber = RemoveLeadingCharacter(calledNumber);
										}
										ActiveCall.CalledNumber = calledNumber;
									}
									if (!string.IsNullOrEmpty(calledName) && ActiveCall.CalledName != calledName)
									{
										ActiveCall.CalledName = calledName;
										UpdateCTICallItemIfBalloonDisplayed();
									}
									UpdateCTICallItemIfBalloonDisplayed();
								}
								if (Debugger.DebuggingIsActive && iDebugger != null && ActiveCall != null)
								{
									iDebugger.Information("calledNumber::" + calledNumber + "::Direction::" + ActiveCall.CallDirection);
									iDebugger.Information("calledNumber::" + callerNumber + "::Direction::" + ActiveCall.CallDirection);
								}
							}
							catch (Exception ex)
							{
								if (Debugger.DebuggingIsActive && iDebugger != null)
								{
									iDebugger.Error(ex);
								}
								// Failures while updating the call details are shown to the user
								// through the main view model as well as logged, and processing of
								// this event then ends.
								Exception exc = new Exception("Could not update call information for area code, este error no nos deja actualizar otra informacion sobre la llamada. Error:" + ex.Message, ex);
								ViewModelLocator.MainStatic.ShowException(exc);
							}
						}
					}
					else if (Debugger.DebuggingIsActive && iDebugger != null)
					{
						iDebugger.Information("Exit_2 DorroNoCallStateInfoEvent (call item empty)");
					}
				}
				catch (Exception ex)
				{
					if (Debugger.DebuggingIsActive && iDebugger != null)
					{
						iDebugger.Error(ex);
					}
				}
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("STATUSCODE_ACTIVE");
				}
			}
			catch (Exception e)
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Error(e);
					for (Exception innerException = e.InnerException; innerException != null; innerException = innerException.InnerException)
					{
						iDebugger.InnerError(innerException);
					}
					iDebugger.LastException = e;
				}
				if (Debugger.ThrowOnException)
				{
					throw e;
				}
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("STATUSCODE_TERMINATE");
				}
			}
			finally
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.StopMemberDebugging();
				}
			}
		}

		/// <summary>
		/// Turns a number without '#' into '+'-prefixed international form from the registry codes;
		/// a number containing '#' comes back only with the area-code handling skipped. Country
		/// code "+1" or "1" uses one rule set. Any other country uses another, where the server's
		/// UseCADP option replaces the country prefix with the outside access. An exception returns
		/// null unless ThrowOnException is set.
		/// </summary>
		[MethodName("LyncPreProcessing")]
		private string LyncPreProcessing(ILinePlugin plugin, string inStrippedNumber)
		{
			IDebugger iDebugger = null;
			if (Debugger.DebuggingIsActive)
			{
				iDebugger = Debugger.UserDebugger.StartMemberDebugging("LyncPreProcessing", null);
			}
			string methodResult = string.Empty;
			string processedNumber = inStrippedNumber;
			try
			{
				if (UIController.Instance.DebugMode)
				{
					UIController.Instance.DebugMsg("LyncPreProcessing:" + inStrippedNumber);
				}
				string areaCode = "";
				string countryCode = "";
				string outsideAccess = "";
				if (RegistryController.Instance.AreaCode != null)
				{
					areaCode = RegistryController.Instance.AreaCode;
				}
				if (RegistryController.Instance.CountryCode != null)
				{
					countryCode = RegistryController.Instance.CountryCode;
				}
				if (RegistryController.Instance.OutsideAccess != null)
				{
					outsideAccess = RegistryController.Instance.OutsideAccess;
				}
				if (UIController.Instance.DebugMode)
				{
					UIController.Instance.DebugMsg("Lync-AreaCode:" + countryCode + " TApiAreaCode:" + outsideAccess + " TApiCountryCode:" + areaCode);
				}
				// Only the text after the first '-' of the area code is used. A code without '-'
				// is kept whole, because IndexOf gives -1 and Substring then starts at 0.
				areaCode = areaCode.Substring(areaCode.IndexOf("-") + 1);
				bool useCADP = ServerSettingsController.Instance.UseCADP;
				if (!inStrippedNumber.Contains("#"))
				{
					if (UIController.Instance.DebugMode)
					{
						UIController.Instance.DebugMsg("No Lync Signs preprocessing will be done");
					}
					inStrippedNumber = inStrippedNumber.Replace(".", string.Empty);
					inStrippedNumber = inStrippedNumber.Replace("(", string.Empty);
					inStrippedNumber = inStrippedNumber.Replace(")", string.Empty);
					inStrippedNumber = inStrippedNumber.Replace(Convert.ToChar(8211).ToString(), string.Empty);
					inStrippedNumber = inStrippedNumber.Replace("-", string.Empty);
					inStrippedNumber = inStrippedNumber.Replace("/", string.Empty);
					inStrippedNumber = inStrippedNumber.Replace("x", string.Empty);
					inStrippedNumber = inStrippedNumber.Replace(";", string.Empty);
					inStrippedNumber = inStrippedNumber.Replace(" ", string.Empty);
					inStrippedNumber = inStrippedNumber.Replace("?", string.Empty);
					inStrippedNumber = inStrippedNumber.Trim();
					if (UIController.Instance.DebugMode)
					{
						UIController.Instance.DebugMsg("After cleaning number from Lync signs, now number is: " + inStrippedNumber);
					}
					// Example with country "1" and area "555": "0102030" is shorter than nine
					// characters, so it becomes "5550102030" and then "+15550102030". A number
					// starting with "00" has those two characters replaced by '+'.
					if (countryCode == "+1" || countryCode == "1")
					{
						if (UIController.Instance.DebugMode)
						{
							UIController.Instance.DebugMsg("RegSetting for CADP is set to 'true'");
						}
						if (!inStrippedNumber.StartsWith("+") && !inStrippedNumber.StartsWith("00"))
						{
							if (UIController.Instance.DebugMode)
							{
								UIController.Instance.DebugMsg("inStrippedNumber does not start with '+' AND with '00'");
							}
							if (inStrippedNumber.Length < 9)
							{
								if (UIController.Instance.DebugMode)
								{
									UIController.Instance.DebugMsg("Number has a length which is smaller than 9 digits: next inStrippedNumber gets a AreaCode at the beginning");
								}
								inStrippedNumber = areaCode.TrimStart('0') + inStrippedNumber;
							}
							if (UIController.Instance.DebugMode)
							{
								UIController.Instance.DebugMsg("Now: adding AccessCode + Region");
							}
							inStrippedNumber = "+" + countryCode.TrimStart('0') + inStrippedNumber;
						}
						else if (inStrippedNumber.StartsWith("00"))
						{
							if (UIController.Instance.DebugMode)
							{
								UIController.Instance.DebugMsg("Number starts with the '00' sign; will be replaced by '+' sign");
							}
							inStrippedNumber = "+" + inStrippedNumber.Substring(2);
						}
						else if (UIController.Instance.DebugMode)
						{
							UIController.Instance.DebugMsg("Number starts with the '+' sign; number will be returned as it is");
						}
					}
					else
					{
						if (UIController.Instance.DebugMode)
						{
							UIController.Instance.DebugMsg("RegSetting for CADP is set to 'false'");
						}
						if (!inStrippedNumber.StartsWith("+"))
						{
							if (UIController.Instance.DebugMode)
							{
								UIController.Instance.DebugMsg("number does not start with the + sign");
							}
							if (inStrippedNumber.StartsWith("00"))
							{
								if (UIController.Instance.DebugMode)
								{
									UIController.Instance.DebugMsg("number begins with '00' - this sign will be removed");
								}
								// TrimStart removes every leading zero, not only two, so "0044"
								// becomes "+44".
								inStrippedNumber = "+" + inStrippedNumber.TrimStart('0');
							}
							else if (inStrippedNumber.StartsWith("0"))
							{
								if (!useCADP)
								{
									if (UIController.Instance.DebugMode)
									{
										UIController.Instance.DebugMsg("number starts with a '0' - we use here the country code");
									}
									// Example with country "12": "0301234" loses its leading zero
									// and becomes "+12" + "301234" = "+12301234". With UseCADP on,
									// the outside access is put in front of "0301234" instead.
									inStrippedNumber = "+" + countryCode.TrimStart('0') + inStrippedNumber.Substring(1);
								}
								else
								{
									if (UIController.Instance.DebugMode)
									{
										UIController.Instance.DebugMsg("number starts with a '0' - we use here the outside access");
									}
									inStrippedNumber = outsideAccess + inStrippedNumber;
								}
							}
							else
							{
								if (UIController.Instance.DebugMode)
								{
									UIController.Instance.DebugMsg("number does not start with the '+' - no crappy sign in front of that, we use the countryCode");
								}
								if (!useCADP)
								{
									// With area "030" and country "12", "1234567" starts with
									// neither "30" nor "030", so it becomes "+12" + "30" +
									// "1234567" = "+12301234567".
									if (!inStrippedNumber.StartsWith(areaCode.TrimStart('0')) && !inStrippedNumber.StartsWith(areaCode))
									{
										if (UIController.Instance.DebugMode)
										{
											UIController.Instance.DebugMsg("number does not start with the area code - adding country code and area code");
										}
										inStrippedNumber = "+" + countryCode.TrimStart('0') + areaCode.TrimStart('0') + inStrippedNumber;
									}
									else
									{
										if (UIController.Instance.DebugMode)
										{
											UIController.Instance.DebugMsg("number starts with the area code - adding country code");
										}
										inStrippedNumber = "+" + countryCode.TrimStart('0') + inStrippedNumber;
									}
								}
								else
								{
									if (UIController.Instance.DebugMode)
									{
										UIController.Instance.DebugMsg("CADP is used - adding outside access");
									}
									inStrippedNumber = outsideAccess + inStrippedNumber;
								}
							}
						}
					}
				}
				if (UIController.Instance.DebugMode)
				{
					UIController.Instance.DebugMsg("LyncPreProcessing Result:" + inStrippedNumber);
				}
				processedNumber = inStrippedNumber;
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					methodResult = ((processedNumber != null) ? ("Result:" + processedNumber.ToString()) : "null");
				}
				return processedNumber;
			}
			catch (Exception ex)
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Error(ex);
					for (Exception innerException = ex.InnerException; innerException != null; innerException = innerException.InnerException)
					{
						iDebugger.InnerError(innerException);
					}
					iDebugger.LastException = ex;
				}
				if (Debugger.ThrowOnException)
				{
					throw ex;
				}
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					methodResult = ((processedNumber != null) ? "EndsWITHException" : "null");
				}
				// A failure returns null, and ProcessNumberBeforeDial then hands null on as the
				// dial string.
				return null;
			}
			finally
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.StopMemberDebugging(methodResult);
				}
			}
		}

		/// <summary>
		/// True when the first character of the number occurs anywhere in the configured identifier
		/// text. A null setting gives false. A null or empty number throws at Substring, and the
		/// catch gives false.
		/// </summary>
		private bool DirectDialingIDFisExisting(string _phoneNumber)
		{
			try
			{
				string directDialingIdentifier = RegistryController.Instance.DirectDialingIdentifier;
				if (directDialingIdentifier != null)
				{
					return directDialingIdentifier.IndexOf(_phoneNumber.Substring(0, 1)) != -1;
				}
				return false;
			}
			catch
			{
			}
			return false;
		}

		/// <summary>
		/// Uses the same rules as LyncPreProcessing, but without the UseCADP option and the outside
		/// access: numbers without '#' become '+'-prefixed from the registry country and area
		/// codes. On an exception, the input as cleaned so far is returned, not null.
		/// </summary>
		[MethodName("OCSPreProcessing")]
		private string OCSPreProcessing(ILinePlugin plugin, string inStrippedNumber)
		{
			IDebugger iDebugger = null;
			if (Debugger.DebuggingIsActive)
			{
				iDebugger = Debugger.UserDebugger.StartMemberDebugging("OCSPreProcessing", null);
			}
			string methodResult = "OCSPreProcessing";
			try
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("OCSPreProcessing:" + inStrippedNumber);
				}
				string configuredAreaCode = "";
				string countryCode = "";
				if (RegistryController.Instance.AreaCode != null)
				{
					configuredAreaCode = RegistryController.Instance.AreaCode;
				}
				if (RegistryController.Instance.CountryCode != null)
				{
					countryCode = RegistryController.Instance.CountryCode;
				}
				string areaCode = configuredAreaCode.Substring(configuredAreaCode.IndexOf("-") + 1);
				if (!inStrippedNumber.Contains("#"))
				{
					if (Debugger.DebuggingIsActive && iDebugger != null)
					{
						iDebugger.Information("No OCS Signs");
					}
					inStrippedNumber = inStrippedNumber.Replace(".", string.Empty);
					inStrippedNumber = inStrippedNumber.Replace("(", string.Empty);
					inStrippedNumber = inStrippedNumber.Replace(")", string.Empty);
					inStrippedNumber = inStrippedNumber.Replace(Convert.ToChar(8211).ToString(), string.Empty);
					inStrippedNumber = inStrippedNumber.Replace("-", string.Empty);
					inStrippedNumber = inStrippedNumber.Replace("/", string.Empty);
					inStrippedNumber = inStrippedNumber.Replace("x", string.Empty);
					inStrippedNumber = inStrippedNumber.Replace(";", string.Empty);
					inStrippedNumber = inStrippedNumber.Replace(" ", string.Empty);
					inStrippedNumber = inStrippedNumber.Replace("?", string.Empty);
					inStrippedNumber = inStrippedNumber.Trim();
					if (Debugger.DebuggingIsActive && iDebugger != null)
					{
						iDebugger.Information("No OCS Signs_Cleaned:" + inStrippedNumber);
					}
					if (countryCode == "+1" || countryCode == "1")
					{
						if (Debugger.DebuggingIsActive && iDebugger != null)
						{
							iDebugger.Information("PersonUseCADP is true");
						}
						if (!inStrippedNumber.StartsWith("+") && !inStrippedNumber.StartsWith("00"))
						{
							if (Debugger.DebuggingIsActive && iDebugger != null)
							{
								iDebugger.Information("PersonUseCADP is true-> String not start with + and 00");
							}
							if (inStrippedNumber.Length < 9)
							{
								if (Debugger.DebuggingIsActive && iDebugger != null)
								{
									iDebugger.Information("Number length < 9 ->");
								}
								inStrippedNumber = areaCode.TrimStart('0') + inStrippedNumber;
							}
							if (Debugger.DebuggingIsActive && iDebugger != null)
							{
								iDebugger.Information("Number_1010:");
							}
							inStrippedNumber = "+" + countryCode.TrimStart('0') + inStrippedNumber;
						}
						else if (inStrippedNumber.StartsWith("00"))
						{
							if (Debugger.DebuggingIsActive && iDebugger != null)
							{
								iDebugger.Information("personUseCADP is true->replace 00 by +");
							}
							inStrippedNumber = "+" + inStrippedNumber.Substring(2);
						}
						else if (Debugger.DebuggingIsActive && iDebugger != null)
						{
							iDebugger.Information("number is as it is");
						}
					}
					else
					{
						if (Debugger.DebuggingIsActive && iDebugger != null)
						{
							iDebugger.Information("PersonUseCADP is False");
						}
						if (!inStrippedNumber.StartsWith("+"))
						{
							if (Debugger.DebuggingIsActive && iDebugger != null)
							{
								iDebugger.Information("Number does not start with the + ");
							}
							if (inStrippedNumber.StartsWith("00"))
							{
								if (Debugger.DebuggingIsActive && iDebugger != null)
								{
									iDebugger.Information("00 is replaced by +");
								}
								inStrippedNumber = "+" + inStrippedNumber.TrimStart('0');
							}
							else if (inStrippedNumber.StartsWith("0"))
							{
								if (Debugger.DebuggingIsActive && iDebugger != null)
								{
									iDebugger.Information("0 is replaced by + countrycode");
								}
								inStrippedNumber = "+" + countryCode.TrimStart('0') + inStrippedNumber.Substring(1);
							}
							else
							{
								if (Debugger.DebuggingIsActive && iDebugger != null)
								{
									iDebugger.Information("+ is replaced by + + countrycode + areacode");
								}
								if (!inStrippedNumber.StartsWith(areaCode.TrimStart('0')) && !inStrippedNumber.StartsWith(areaCode))
								{
									if (Debugger.DebuggingIsActive && iDebugger != null)
									{
										iDebugger.Information("adding countrycode and areacode");
									}
									inStrippedNumber = "+" + countryCode.TrimStart('0') + areaCode.TrimStart('0') + inStrippedNumber;
								}
								else
								{
									if (Debugger.DebuggingIsActive && iDebugger != null)
									{
										iDebugger.Information("adding countrycode");
									}
									inStrippedNumber = "+" + countryCode.TrimStart('0') + inStrippedNumber;
								}
							}
						}
					}
				}
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("Result:" + inStrippedNumber);
				}
				return inStrippedNumber;
			}
			catch (Exception ex)
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Error(ex);
					for (Exception innerException = ex.InnerException; innerException != null; innerException = innerException.InnerException)
					{
						iDebugger.InnerError(innerException);
					}
					iDebugger.LastException = ex;
				}
				if (Debugger.ThrowOnException)
				{
					throw ex;
				}
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					methodResult = "EndsWITHException";
				}
				return inStrippedNumber;
			}
			finally
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.StopMemberDebugging(methodResult);
				}
			}
		}

		private void UpdateCTICallItemIfBalloonDisplayed()
		{
			if (ActiveCTICall == null || ActiveCTICall.CallIsDisplayed)
			{
				return;
			}
			if (_balloonInterface != null)
			{
				_balloonIntTmp = _balloonInterface;
			}
		}

		/// <summary>
		/// Removes each optional dial-out string from the number. '(' is removed only when the
		/// setting is non-empty. Errors are logged in debug mode, and the number is returned as far
		/// as it was changed.
		/// </summary>
		private string RemoveOptionalDialOutStrings_skypePreProcessing(string inNumber)
		{
			if (UIController.Instance.DebugMode)
			{
				UIController.Instance.DebugMsg("SkypePreProcessingInput:" + inNumber);
			}
			try
			{
				string optionalDialOutStrings = ServerSettingsController.Instance.OptionalDialOutStrings;
				if (optionalDialOutStrings != null && optionalDialOutStrings != string.Empty)
				{
					string[] dialOutStrings = optionalDialOutStrings.Split(new char[1]
					{
						';'
					}, StringSplitOptions.RemoveEmptyEntries);
					foreach (string dialOutString in dialOutStrings)
					{
						if (dialOutString != string.Empty)
						{
							inNumber = inNumber.Replace(dialOutString, string.Empty);
						}
					}
					inNumber = inNumber.Replace("(", string.Empty);
				}
			}
			catch (Exception ex)
			{
				if (UIController.Instance.DebugMode)
				{
					UIController.Instance.DebugMsg("Error on Optional Dial Out Format:" + ex.Message);
				}
			}
			return inNumber;
		}

		/// <summary>
		/// Creates a non-parallel call only when no active call exists. Otherwise the request is
		/// ignored.
		/// </summary>
		private void CreateNewCall(int uniqueCallId, CallDirection callerDirection)
		{
			if (ActiveCTICall == null)
			{
				CreateNewCall(uniqueCallId, callerDirection, false, null);
			}
		}

		/// <summary>
		/// Handles call-state changes from line plugins. Events whose id has no plugin, or that
		/// come while another plugin has an active call, are ignored. Connected marks the first
		/// connection and dials a pending extension. Disconnected and Idle end the active call and
		/// run the kdtl_telephony plugin's reloadNewCall. Offering creates or re-marks a call, and
		/// DialTone and Conferenced set state flags.
		/// </summary>
		[MethodName("ProcessCallStateEvents")]
		private void DorroNoCallStateEvent(int uniqueCallId, LineCallState callState)
		{
			IDebugger iDebugger = null;
			if (Debugger.DebuggingIsActive)
			{
				iDebugger = Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging("ProcessCallStateEvents", null);
			}
			try
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					string activeCallInfo = (ActiveCall != null) ? ("ActiveCall:" + ActiveCall.UniqueCallIdentifier.ToString()) : "no ActiveCall";
					iDebugger.Information(uniqueCallId + "," + callState.ToString() + "," + activeCallInfo);
				}
				try
				{
					ILinePlugin linePlugin = UIController.Instance.PluginManager.GetPluginForCallID(uniqueCallId);
					if (linePlugin == null)
					{
						return;
					}
					if (isKdtl(linePlugin))
					{
						if (Debugger.DebuggingIsActive && iDebugger != null)
						{
							iDebugger.Information("Plugin " + linePlugin.PluginName + " handles the call");
						}
					}
					else
					{
						if (Debugger.DebuggingIsActive && iDebugger != null)
						{
							iDebugger.Information("Plugin " + linePlugin.PluginName + " ignored");
						}
						return;
					}
					switch (callState)
					{
					case LineCallState.Connected:
						if (ActiveCall != null)
						{
							if (Debugger.DebuggingIsActive && iDebugger != null)
							{
								iDebugger.Information("HadConnection:" + ActiveCall.HadConnection.ToString());
							}
							// Only the first Connected event of a call dials the stored extension
							// sequence, and the sequence is cleared after it is sent, so a later
							// reconnect does not send it again. A later Connected while offering
							// only restores the connected state.
							if (!ActiveCall.HadConnection)
							{
								ActiveCall.ActiveCallState = CALL_STATE.CS_CONNECTED;
								if (!string.IsNullOrEmpty(UIController.Instance.ExtensionSequence))
								{
									ILinePlugin pluginForCallID = UIController.Instance.PluginManager.GetPluginForCallID(ActiveCall.UniqueCallIdentifier);
									if (pluginForCallID != null)
									{
										if (Debugger.DebuggingIsActive && iDebugger != null)
										{
											iDebugger.Information("Dialing extension sequence:" + UIController.Instance.ExtensionSequence);
										}
										pluginForCallID.DialDTMF(UIController.Instance.ExtensionSequence);
										UIController.Instance.ExtensionSequence = null;
									}
								}
							}
							else if (ActiveCall.ActiveCallState == CALL_STATE.CS_OFFERING)
							{
								ActiveCall.ActiveCallState = CALL_STATE.CS_CONNECTED;
							}
						}
						break;
					case LineCallState.Disconnected:
						// Only a disconnect for the active call's own id ends it; disconnects for
						// other ids are ignored. The call is archived as missed before its state
						// is set to disconnected.
						if (ActiveCall?.UniqueCallIdentifier == uniqueCallId)
						{
							try
							{
								if (ActiveCall != null)
								{
									ActiveCall.ArchiveCallState = CTICallItem.ArchivedCallStates.MissedCall;
									ActiveCall.ActiveCallState = CALL_STATE.CS_DISCONNECTED;
								}
							}
							catch
							{
							}
							ActiveCTICall = null;
							try
							{
								ILinePlugin pluginByTypeName = UIController.Instance.PluginManager.GetPluginByTypeName("kdtl_telephony");
								MethodInfo methodInfo = null;
								if (pluginByTypeName != null)
								{
									// The method is looked up by name as a public instance method.
									// When the plugin has none, nothing is invoked, and exceptions
									// from the call are swallowed.
									methodInfo = pluginByTypeName.GetType().GetMethod("reloadNewCall", BindingFlags.Instance | BindingFlags.Public);
									if (methodInfo != null)
									{
										methodInfo.Invoke(pluginByTypeName, null);
									}
								}
							}
							catch
							{
							}
							// The balloon is closed only when auto-close is on and the copy made
							// when a call was added is still visible.
							if (UIController.Instance.AutoCloseBalloon && _balloonIntTmp != null && _balloonIntTmp.Visible)
							{
								_balloonIntTmp.Close();
							}
							if (ActiveCTICall == null && ParallelCall != null && ParallelCall.ActiveCallState == CALL_STATE.CS_OFFERING)
							{
								// Parallel calls carry negative ids (see CreateNewCall). Taking the
								// absolute value gives the id the plugin uses for the same call as
								// a main call.
								ParallelCall.UniqueCallIdentifier = System.Math.Abs(ParallelCall.UniqueCallIdentifier);
								// A temporary item carrying only the id removes the parallel
								// call's balloon entry. The incoming call is then re-created as
								// the active call under the positive id. ParallelCall must stay
								// set until the replay below has read its number and name, and
								// only then is it cleared.
								CTICallItem toRemoveCall = new CTICallItem
								{
									UniqueCallIdentifier = ParallelCall.UniqueCallIdentifier
								};
								_balloonIntTmp.DeleteCall(toRemoveCall);
								CreateNewCall(ParallelCall.UniqueCallIdentifier, CallDirection.Incoming, false, null);
								DorroNoCallStateInfoEvent(ParallelCall.UniqueCallIdentifier, ParallelCall.CallerNumber, ParallelCall.CallerName, string.Empty, string.Empty, string.Empty, string.Empty);
								ParallelCall = null;
								if (ActiveCTICall != null)
								{
									ActiveCTICall.ActiveCallState = CALL_STATE.CS_CONNECTED;
								}
							}
						}
						break;
					// Unlike Disconnected, the id is not compared here, and the call is not
					// archived as missed. Any active call is ended.
					case LineCallState.Idle:
						if (ActiveCall != null)
						{
							ActiveCall.ActiveCallState = CALL_STATE.CS_DISCONNECTED;
							ActiveCTICall = null;
							try
							{
								ILinePlugin pluginByTypeName = UIController.Instance.PluginManager.GetPluginByTypeName("kdtl_telephony");
								if (pluginByTypeName != null)
								{
									MethodInfo methodInfo = pluginByTypeName.GetType().GetMethod("reloadNewCall", BindingFlags.Instance | BindingFlags.Public);
									if (methodInfo != null)
									{
										methodInfo.Invoke(pluginByTypeName, null);
									}
								}
							}
							catch
							{
							}
						}
						break;
					// Creates an incoming call when none is active. Otherwise the existing active
					// call is marked as offering again, even if its id differs.
					case LineCallState.Offering:
						if (ActiveCTICall == null)
						{
							CreateNewCall(uniqueCallId, CallDirection.Incoming);
						}
						else
						{
							ActiveCTICall.ActiveCallState = CALL_STATE.CS_OFFERING;
						}
						break;
					case LineCallState.DialTone:
						if (ActiveCall != null)
						{
							ActiveCTICall.ActiveCallState = CALL_STATE.CS_INPROGRESS;
						}
						break;
					case LineCallState.Conferenced:
						if (ActiveCall != null)
						{
							ActiveCTICall.IsConference = true;
						}
						break;
					}
				}
				catch (Exception ex)
				{
					// Errors in the state handling go to the forced debug output and are not
					// rethrown.
					UIController.Instance.DebugMsgForce(ex.Message, ex.StackTrace);
				}
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("STATUSCODE_ACTIVE");
				}
			}
			catch (Exception e)
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Error(e);
					for (Exception innerException = e.InnerException; innerException != null; innerException = innerException.InnerException)
					{
						iDebugger.InnerError(innerException);
					}
					iDebugger.LastException = e;
				}
				if (Debugger.ThrowOnException)
				{
					throw e;
				}
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("STATUSCODE_TERMINATE");
				}
			}
			finally
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.StopMemberDebugging();
				}
			}
		}

		/// <summary>
		/// Null gives the empty text. Dashes are removed, and every '+' becomes the exit code, or
		/// "00" when none is set. With the registry option on, a single leading '0' is cut when no
		/// prefix list is set. Otherwise each ';'-separated prefix the number starts with at that
		/// moment is cut, in list order: with list "9;0", "90301234" becomes "0301234" and then
		/// "301234".
		/// </summary>
		[MethodName("RemoveLeadingCharacter")]
		private string RemoveLeadingCharacter(string numberParam)
		{
			IDebugger iDebugger = null;
			if (Debugger.DebuggingIsActive)
			{
				iDebugger = Debugger.UserDebugger.StartMemberDebugging("RemoveLeadingCharacter", null);
			}
			string methodResult = string.Empty;
			string number = numberParam;
			try
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("RemoveLeadingCharacter:" + numberParam);
				}
				if (number == null)
				{
					number = string.Empty;
				}
				else
				{
					if (number.Contains("-"))
					{
						number = number.Replace("-", string.Empty);
					}
					// Contains is used rather than StartsWith, so a '+' in the middle of the
					// number is replaced too.
					if (number.Contains("+"))
					{
						number = ((string.IsNullOrEmpty(UIController.Instance.ExitCode)) ? number.Replace("+", "00") : number.Replace("+", UIController.Instance.ExitCode));
						if (Debugger.DebuggingIsActive && iDebugger != null)
						{
							iDebugger.Information("Replaced Result(+):" + number);
						}
					}
					if (RegistryController.Instance.RemoveLeadingCharacterOnNumber)
					{
						if (Debugger.DebuggingIsActive && iDebugger != null)
						{
							iDebugger.Information("Entering with:" + number);
						}
						string removeLeadingChars = RegistryController.Instance.RemoveLeadingChars;
						if (Debugger.DebuggingIsActive && iDebugger != null)
						{
							iDebugger.Information("SettingsToRemove:" + removeLeadingChars + " Start");
						}
						if (string.IsNullOrEmpty(removeLeadingChars))
						{
							if (number.StartsWith("0"))
							{
								number = number.Substring(1);
							}
						}
						else
						{
							string[] prefixes = removeLeadingChars.Split(new char[1]
							{
								';'
							}, StringSplitOptions.RemoveEmptyEntries);
							string internationalCarrierCode = RegistryController.Instance.InternationalCarrierCode;
							foreach (string prefix in prefixes)
							{
								if (number.IndexOf(prefix) == 0)
								{
									number = number.Substring(prefix.Length);
									// Cutting the international carrier code puts "00" in front of
									// the rest, so the number keeps an international form.
									if (!string.IsNullOrEmpty(internationalCarrierCode) && prefix.Equals(internationalCarrierCode))
									{
										number = "00" + number;
									}
								}
							}
						}
						if (Debugger.DebuggingIsActive && iDebugger != null)
						{
							iDebugger.Information("Post Process:" + number);
						}
					}
					if (Debugger.DebuggingIsActive && iDebugger != null)
					{
						iDebugger.Information("Returning:" + number);
					}
				}
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					methodResult = ((number != null) ? ("Result_1:" + number.ToString()) : "null");
				}
				return number;
			}
			catch (Exception ex)
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Error(ex);
					for (Exception innerException = ex.InnerException; innerException != null; innerException = innerException.InnerException)
					{
						iDebugger.InnerError(innerException);
					}
					iDebugger.LastException = ex;
				}
				if (Debugger.ThrowOnException)
				{
					throw ex;
				}
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					methodResult = ((number != null) ? "EndsWITHException_1" : "null");
				}
				return null;
			}
			finally
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.StopMemberDebugging(methodResult);
				}
			}
		}

		/// <summary>
		/// Sets one UIController flag for each known plugin name. The flags are only ever set to
		/// true here, and a name not listed leaves every flag unchanged.
		/// </summary>
		private void SetPluginTypeProperties(ILinePlugin plugin)
		{
			if (plugin != null)
			{
				string pluginName = plugin.PluginName;
				if (pluginName != null)
				{
					switch (pluginName)
					{
					case "TI TAPI Pure 4":
						UIController.Instance.IsTAPI1Active = true;
						break;
					case "TI TAPI HiPath":
						UIController.Instance.IsTAPI2Active = true;
						break;
					case "BRIREFEN CTI Skype 4":
						UIController.Instance.IsSkypeActive = true;
						break;
					case "BRIREFEN CTI OCS 2007":
						UIController.Instance.IsOCSActive = true;
						break;
					case "TI Lync 2010":
						UIController.Instance.IsLync2010Active = true;
						break;
					case "TI Lync 2013":
						UIController.Instance.IsLync2013Active = true;
						break;
					case "Simulation Plugin":
						UIController.Instance.IsSimulationActive = true;
						break;
					case "Simulation Plugin (Test)":
						UIController.Instance.IsSimulationActive = true;
						break;
					}
				}
			}
		}

		/// <summary>
		/// A number that does not start with '+' and whose first character is not a digit is
		/// returned unchanged. Other numbers not starting with '#' or '+' get the registry country
		/// code in front, after a leading '-' has been cut, and then have optional dial-out strings
		/// removed. Empty input throws at index 0 and returns null.
		/// </summary>
		[MethodName("SkypePreProcessing")]
		private string SkypePreProcessing(ILinePlugin plugin, string inStrippedNumber)
		{
			IDebugger iDebugger = null;
			if (Debugger.DebuggingIsActive)
			{
				iDebugger = Debugger.UserDebugger.StartMemberDebugging("SkypePreProcessing", null);
			}
			string methodResult = string.Empty;
			string processedNumber = null;
			string areaCode = null;
			try
			{
				areaCode = RegistryController.Instance.AreaCode;
				string countryCode = RegistryController.Instance.CountryCode;
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information(inStrippedNumber + " TAPIAreaCode:" + areaCode + " TAPICountryCode:" + countryCode);
				}
				areaCode = areaCode.Substring(areaCode.IndexOf("-") + 1);
				string translatedNumber = string.Empty;
				int firstDigit;
				if (!inStrippedNumber.StartsWith("+") && !int.TryParse(inStrippedNumber[0].ToString(), out firstDigit))
				{
					translatedNumber = inStrippedNumber;
				}
				else
				{
					if (!inStrippedNumber.StartsWith("#") && !inStrippedNumber.StartsWith("+"))
					{
						if (inStrippedNumber.StartsWith("-"))
						{
							inStrippedNumber = countryCode + inStrippedNumber.Substring(inStrippedNumber.IndexOf("-") + 1);
						}
						else if (inStrippedNumber.StartsWith(areaCode))
						{
							inStrippedNumber = countryCode + inStrippedNumber;
						}
						else if (inStrippedNumber.StartsWith("-" + areaCode))
						{
							inStrippedNumber = countryCode + inStrippedNumber;
						}
						else
						{
							inStrippedNumber = countryCode + inStrippedNumber;
						}
					}
					if (Debugger.DebuggingIsActive && iDebugger != null)
					{
						iDebugger.Information("Skype_WYSIWYG_Reprocessed:" + inStrippedNumber);
					}
					translatedNumber = RemoveOptionalDialOutStrings_skypePreProcessing(inStrippedNumber);
				}
				processedNumber = translatedNumber;
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					methodResult = ((processedNumber == null) ? "null" : ("Result_2:" + processedNumber.ToString()));
				}
				return processedNumber;
			}
			catch (Exception ex)
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Error(ex);
					for (Exception innerException = ex.InnerException; innerException != null; innerException = innerException.InnerException)
					{
						iDebugger.InnerError(innerException);
					}
					iDebugger.LastException = ex;
				}
				if (Debugger.ThrowOnException)
				{
					throw ex;
				}
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					methodResult = ((processedNumber == null) ? "null" : "EndsWITHException_2");
				}
				return null;
			}
			finally
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.StopMemberDebugging(methodResult);
				}
			}
		}

		/// <summary>
		/// Writes the message to the debug output when debug mode is on, and always shows it in a
		/// message box.
		/// </summary>
		private void ExceptionOccureDebugingAndUIMessage(Exception exc)
		{
			if (UIController.Instance.DebugMode)
			{
				UIController.Instance.DebugMsg(exc.Message);
			}
			System.Windows.Forms.MessageBox.Show(exc.Message);
		}

		/// <summary>
		/// Removes newlines first. A number whose first character is a direct-dialling identifier
		/// loses that character, or gets the configured prefix in front of the whole number. With
		/// NADP, internal numbers are kept, and external ones go through TranslateNumberFailover
		/// or, when the server option is on, the plugin's own LyncPreProcessing. Without NADP,
		/// CleanDialedNumber runs, followed by PrepareNumberForCalling for external numbers.
		/// </summary>
		[MethodName("TAPIPreProcessing")]
		private string TAPIPreProcessing(ILinePlugin plugin, string inStrippedNumber)
		{
			IDebugger iDebugger = null;
			if (Debugger.DebuggingIsActive)
			{
				iDebugger = Debugger.UserDebugger.StartMemberDebugging("TAPIPreProcessing", null);
			}
			string methodResult = string.Empty;
			string processedNumber = string.Empty;
			try
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("TAPIPreProcessing to process:" + inStrippedNumber);
				}
				inStrippedNumber = inStrippedNumber.Replace(Environment.NewLine, string.Empty);
				string number = inStrippedNumber;
				if (DirectDialingIDFisExisting(number))
				{
					if (Debugger.DebuggingIsActive && iDebugger != null)
					{
						iDebugger.Information("DirectDialingIdentifier found in:" + number);
					}
					string directDialingIdentifierPrefix = RegistryController.Instance.DirectDialingIdentifierPrefix;
					if (Debugger.DebuggingIsActive && iDebugger != null)
					{
						iDebugger.Information("DirectDialingIdentifierPrefix is: " + directDialingIdentifierPrefix);
					}
					if (string.IsNullOrEmpty(directDialingIdentifierPrefix))
					{
						return number.Substring(1);
					}
					return directDialingIdentifierPrefix + number;
				}
				if (UIController.Instance.UseNADP)
				{
					if (Debugger.DebuggingIsActive && iDebugger != null)
					{
						iDebugger.Information("personUseNADP");
					}
					if (!UIController.Instance.IsInternalNumber(number))
					{
						// With NADP and the Lync option, only a plugin type matching "KdtlPlugin"
						// gets its own LyncPreProcessing via reflection. A null result falls back
						// to TranslateNumberFailover on the original number.
						if (ServerSettingsController.Instance.ReadSetting("ActivateNADPwithLync").ToLower() == "true")
						{
							if (Debugger.DebuggingIsActive && iDebugger != null)
							{
								iDebugger.Information("NADP is activated for LYNC-but ->");
							}
							string originalNumber = number;
							// With the option on but a plugin type that does not match, the number
							// is returned unchanged.
							if (plugin.GetType().Name.Like("KdtlPlugin"))
							{
								if (Debugger.DebuggingIsActive && iDebugger != null)
								{
									iDebugger.Information("Processing nadp-plugin specific number:" + number);
								}
								MethodInfo method = plugin.GetType().GetMethod("LyncPreProcessing", BindingFlags.Instance | BindingFlags.Public);
								if (method != null)
								{
									// "as string" gives null for a result that is not a string,
									// and that null takes the fallback below.
									number = (method.Invoke(plugin, new object[1]
									{
										number
									}) as string);
								}
								if (Debugger.DebuggingIsActive && iDebugger != null)
								{
									iDebugger.Information("NADP number returned:" + number);
								}
								if (number == null)
								{
									number = originalNumber;
									number = TranslateNumberFailover(number);
									number = number.Replace("(", string.Empty);
								}
							}
						}
						else
						{
							number = TranslateNumberFailover(number);
							number = number.Replace("(", string.Empty);
						}
					}
					else if (Debugger.DebuggingIsActive && iDebugger != null)
					{
						iDebugger.Information("The number is located inside a NADP, so we don't need any processing!");
					}
				}
				else
				{
					if (Debugger.DebuggingIsActive && iDebugger != null)
					{
						iDebugger.Information("NO NADP - classic way:" + number);
					}
					// The non-NADP path starts again from the newline-free input, so any
					// direct-dialling check result above plays no part here.
					number = CleanDialedNumber(inStrippedNumber);
					if (Debugger.DebuggingIsActive && iDebugger != null)
					{
						iDebugger.Information("MapDialingRulesOut Results:" + number);
					}
					if (!UIController.Instance.IsInternalNumber(number))
					{
						number = PrepareNumberForCalling(number);
					}
				}
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("MapDialingRulesOut Results:" + number);
				}
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Information("TAPIPreProcessing:input:" + inStrippedNumber + ":output:" + number);
				}
				processedNumber = number;
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					methodResult = ((processedNumber == null) ? "null" : ("Result_2TAPI:" + processedNumber.ToString()));
				}
				return processedNumber;
			}
			catch (Exception e)
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.Error(e);
					for (Exception innerException = e.InnerException; innerException != null; innerException = innerException.InnerException)
					{
						iDebugger.InnerError(innerException);
					}
					iDebugger.LastException = e;
				}
				if (Debugger.ThrowOnException)
				{
					throw e;
				}
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					methodResult = ((processedNumber == null) ? "null" : "EndsWITHException_2TAPI");
				}
				return null;
			}
			finally
			{
				if (Debugger.DebuggingIsActive && iDebugger != null)
				{
					iDebugger.StopMemberDebugging(methodResult);
				}
			}
		}

		private sealed partial class CharFilters
		{
			/// <summary>
			/// Single shared instance whose methods serve as predicates for LINQ Where over the
			/// characters of a string.
			/// </summary>
			public static readonly CharFilters Instance = new CharFilters();

			// Digits and the keypad characters a dial string may hold.
			internal bool IsDialStringChar(char c)
			{
				return char.IsDigit(c) || c == '*' || c == '#';
			}

			internal bool IsNumberChar(char c)
			{
				// char.IsDigit also accepts decimal digits from non-Latin scripts, not only '0' to
				// '9'.
				return char.IsDigit(c);
			}
		}

		private sealed partial class ChatEventContext
		{
			/// <summary>
			/// Conversation object the event came from. Equals falls back to reference identity
			/// unless the object's type overrides it.
			/// </summary>
			public object senderObject;

			public string contactUri;

			internal bool MatchesChat(CTIChatItem chatItem)
			{
				return Equals(chatItem.ConversationObject, senderObject);
			}

			internal bool MatchesPerson(ChatPerson person)
			{
				// Exact, case-sensitive URI comparison, so two URIs that differ only in letter
				// case count as different people.
				return person.ContactURI == contactUri;
			}

			internal bool MatchesLeavingPerson(ChatPerson person)
			{
				return person.ContactURI == contactUri;
			}
		}

		private sealed partial class DomainContext
		{
			public string domainName;

			internal bool MatchesDomain(string domain)
			{
				// Case-insensitive ordinal comparison of the whole domain text. Subdomains do not
				// match their parent domain.
				return string.Equals(domain, domainName, StringComparison.OrdinalIgnoreCase);
			}
		}

		private sealed partial class ConversationWindowContext
		{
			public object conversationObject;

			internal bool MatchesChat(CTIChatItem chatItem)
			{
				// Matches the chat whose conversation object equals the one given with the
				// window-handle event.
				return Equals(chatItem.ConversationObject, conversationObject);
			}
		}

		private sealed partial class PresenceContext
		{
			public object presenceTarget;

			internal bool MatchesChat(CTIChatItem chatItem)
			{
				// Matches the chat whose conversation object equals the one given with the
				// presence event.
				return Equals(chatItem.ConversationObject, presenceTarget);
			}
		}

		private sealed partial class MessageContext
		{
			public object messageSender;

			public string messageText;

			internal bool MatchesChat(CTIChatItem chatItem)
			{
				// Matches the chat whose conversation object equals the one the message came from.
				return Equals(chatItem.ConversationObject, messageSender);
			}

			// messageText holds the sender's contact URI.
			internal bool MatchesPerson(ChatPerson person)
			{
				return person.ContactURI == messageText;
			}
		}
	}
}
