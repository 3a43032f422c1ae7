/*
 * Connects a telephony host to a hosted call service through its HTTP API, turning its list of
 * active calls into line call-state events. A SIP client registers with the configured username,
 * password and server. Its incoming-call signal and a DispatcherTimer both trigger CheckStatus,
 * which fetches the calls list and hands the body to EvaluateResponse. EvaluateResponse picks the
 * earliest call involving the configured extension, maps its string id to an integer handle and
 * raises AppNewCall, OnCallStateEvent and OnCallStateInfoEvent; it also stores the id for
 * AnswerCall and DropCall to send back. The config object supplies the API URL, key, extension and
 * polling interval, so it must be set before any request is made.
 */
using ALVORIA.CrmDataProvider.PerfectCoding;
using ALVORIA.PluginInterfaces.Interfaces;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Threading;

namespace ALVORIA.UbityWrapper
{
	/// <summary>
	/// Call state lives in three fields that EvaluateResponse and DropCall set and clear together:
	/// _activeCallHandle (the integer reported to the host, 0 when none), _callActive, and
	/// _internalCallHandle (the service's call id).
	/// </summary>
	public class UbityWrapper : ILinePlugin
	{
		static readonly object Locker = new object();


		#region Constructors

		public UbityWrapper()
		{

		}

		/// <summary>
		/// Creates the config object with a reference back to this wrapper. The parameterless
		/// constructor leaves UbityConfigClassInstance null, so it must be assigned before
		/// UbityKey, UbityExtension or any API call is used; the username, password and server
		/// getters fall back to "N/A" instead.
		/// </summary>
		public UbityWrapper(IKDTeleHandler inCallController, string inLocalCode)
		{
			this.CallController = inCallController;

			UbityConfigClassInstance = new UbityConfigClass(this);

		}


		#endregion


		#region Variables

		/// <summary>
		/// Zero means no tracked call; otherwise it holds a value between the minimum and maximum
		/// handle, and it is reset to 0 on each reported disconnect.
		/// </summary>
		int _activeCallHandle = 0;
		bool _callActive;
		int _imageListOffset;
		Stream _imageStream;
		Stream imageStream;
		bool _isCallingOut;
		bool _pluginIsDefault;
		bool _pluginIsDisabled;
		bool _pluginIsReady;
		UbityConfigClass _ubityConfigClassInstance;
		/// <summary>
		/// Call id taken from the service's calls list. Empty or null means no call is tracked, and
		/// in that case DropCall sends nothing and returns false.
		/// </summary>
		string _internalCallHandle = string.Empty;

		#endregion


		#region Properties

		public IKDTeleHandler CallController { get; set; }

		public UbityConfigClass UbityConfigClassInstance
		{
			get { return _ubityConfigClassInstance; }
			set { _ubityConfigClassInstance = value; }
		}

		#endregion


		#region Events

		public event PluginNumberProcessing BeforeDial;
		public event LocalizedStringRequest OnTranslationRequest;
		public event NewCallEventHandler AppNewCall;
		public event CallStateEventHandler OnCallStateEvent;
		public event CallStateInfoEventHandler OnCallStateInfoEvent;
		public event WrapperErrorEventHandler OnError;
		public event LogEventHandler OnLog;
		public event NotifyEventHandler OnUserNotify;
		public event PluginStateChangedEventHandler OnPluginStateChanged;
		public event DefaultPluginChangedEventHandler OnDefaultPluginChanged;
		public event CallRecordingHandler CallRecordingEndedEvent;

		#endregion


		#region Access Methods

		public bool IsDefaultInterface
		{
			get
			{
				return _pluginIsDefault;
			}
			set
			{
				_pluginIsDefault = value;
			}
		}

		public SupportedTransferModes SupportedTransferModes
		{
			get { return SupportedTransferModes.RequestConsultativeTransferToPhone; }
		}

		public bool RequestTransferCallConsultative(string target)
		{
			return false;
		}

		public bool ConnectTransferCallConsultative()
		{
			return false;
		}

		public bool DropConsultativeCall()
		{
			return false;
		}

		public bool TransferCallBlind(string target)
		{
			throw new NotImplementedException();
		}

		public bool SupportsPresenceInfo
		{
			get { return false; }
		}

		public PresenceInfoState GetPresenceInfo(string inContact)
		{
			return PresenceInfoState.UndeterminedClient;
		}

		public bool PluginReady
		{
			get
			{
				return _pluginIsReady;
			}
			set
			{
				_pluginIsReady = value;
			}
		}

		string _pluginFailedReason = "unknown";
		public string PluginFailedReason
		{
			get
			{
				return _pluginFailedReason;
			}
			set
			{
				if (_pluginFailedReason != value)
				{
					_pluginFailedReason = value;
				}
			}
		}

		public string DisplayName
		{
			get { return "Ubity"; }
		}

		public string PluginName
		{
			get { return "Ubity"; }
		}

		public string PluginShortName
		{
			get { return "Ubity"; }
		}

		public string PluginActionName
		{
			get { return "Ubity dial"; }
		}

		public bool Disabled
		{
			get
			{
				return _pluginIsDisabled;
			}
			set
			{
				_pluginIsDisabled = value;
			}
		}

		public string LogFileLocation { get; set; } = string.Empty;

		Icon _icon;
		/// <summary>
		/// Built once from the 16x16 image and then cached. GetHicon creates an unmanaged icon
		/// handle that the returned Icon wraps, so the bitmap can be disposed right after.
		/// </summary>
		public Icon Icon
		{
			[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand)]
			get
			{
				if (_icon != null)
				{
					return _icon;
				}

				Bitmap objBitmap;
				objBitmap = new Bitmap(this.LyncImage);
				_icon = Icon.FromHandle(objBitmap.GetHicon());

				objBitmap.Dispose();
				return _icon;
			}
		}

		Image _lyncImage = null;
		/// <summary>
		/// Loads the embedded PNG on first read, scales a copy to 16x16 and caches it; the resource
		/// stream is kept in imageStream.
		/// </summary>
		public Image LyncImage
		{
			get
			{
				if (_lyncImage != null)
				{
					return _lyncImage;
				}

				if (imageStream == null)
				{
					imageStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ALVORIA.UbityWrapper.Resources.ubity.png");
				}

				var originalImage = Image.FromStream(imageStream);
				_lyncImage = new Bitmap(originalImage, new Size(16, 16));

				return _lyncImage;
			}
		}

		string _currentState = "N/A";
		public string CurrentState
		{
			get
			{
				return _currentState;
			}
			// The state-changed event fires on every assignment, even when the text is unchanged.
			// It carries no arguments, so handlers read CurrentState back.
			set
			{
				_currentState = value;

				if (this.OnPluginStateChanged != null)
				{
					OnPluginStateChanged();
				}
			}
		}

		/// <summary>
		/// Serialized as four pipe-separated fields: location, type name, disabled flag and default
		/// flag. Example: "plugin.dll|ALVORIA.UbityWrapper.UbityWrapper|False|True".
		/// </summary>
		public string PluginSettings
		{
			get
			{
				// could have used serializer but didn't work so had to create my own
				return PluginLocation + "|" + PluginTypeName + "|" + _pluginIsDisabled + "|" + IsDefaultInterface;

			}
			set
			{
				// RemoveEmptyEntries drops empty fields, so indices 2 and 3 hold the flags only
				// while location and type name are non-empty. Location and type name are not read
				// back. bool.Parse accepts the "True"/"False" text that bool produces.
				string[] data = value.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
				_pluginIsDisabled = bool.Parse(data[2]);
				_pluginIsDefault = bool.Parse(data[3]);
			}
		}

		/// <summary>
		/// Filled when the object is constructed, and refilled by the getter if it is later set to
		/// empty.
		/// </summary>
		string _pluginLocation = Assembly.GetExecutingAssembly().Location;
		public string PluginLocation {
			get
			{
				if (string.IsNullOrEmpty(_pluginLocation))
				{
					_pluginLocation = Assembly.GetExecutingAssembly().Location;
				}

				return _pluginLocation;
			}
			set
			{
				_pluginLocation = value;
			}
		}

		public string PluginTypeName
		{
			get { return this.GetType().FullName; }
			// The setter discards the value; the name always comes from the runtime type.
			set { }
		}

		public int ImageListOffset
		{
			get
			{
				return _imageListOffset;
			}
			set
			{
				_imageListOffset = value;
			}
		}

		public bool CallActive
		{
			get
			{
				return _callActive;
			}
		}

		/// <summary>
		/// Handles are assigned only inside this class, so the setter rejects outside writes.
		/// </summary>
		public int CallHandle
		{
			get
			{
				return _activeCallHandle;
			}
			set
			{
				throw new NotImplementedException("Not meant to be");
			}
		}

		/// <summary>
		/// Handles from EvaluateResponse are the minimum plus the id hash mod 131072, which spans
		/// exactly 1703936 to 1835007, the maximum below. RaiseCallEvent uses the minimum plus 1.
		/// </summary>
		int _minimumCallHandle = 1703936;
		public int MinimumCallHandleValue
		{
			get
			{
				return _minimumCallHandle;
			}
			// Assignments are ignored, so the handle range stays fixed.
			set
			{
			}
		}

		int _maximumCallHandle = 1835007;
		public int MaximumCallHandleValue
		{
			get
			{
				return _maximumCallHandle;
			}
			set
			{
			}
		}

		#endregion


		#region Methods

		/// <summary>
		/// The parameter is not read. Reading MySIPClient creates the client on first use, which
		/// StartOzekiSIPClient needs because it works on the backing field directly. Exceptions are
		/// logged and turned into false.
		/// </summary>
		[MethodName("Ubity_Initialize")]
		public bool Initialize(object[] param)
		{
			IDebugger debugger = null;
			if (Debugger.DebuggingIsActive)
			{
				debugger = Debugger.UserDebugger.StartMemberDebugging("Ubity_Initialize");
			}

			string logMessage = string.Empty;
			bool returnValue = false;

			try
			{
				var result = false;

				if (MySIPClient != null)
				{
					StartOzekiSIPClient();
					result = true;
				}
				else
				{
					result = false;
				}

				if (Debugger.DebuggingIsActive && debugger != null)
				{
					logMessage = "finished with " + result;
				}

				return result;
			}
			catch (Exception e)
			{
				returnValue = false;
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.Error(e);
					var innerE = e.InnerException;
					while (innerE != null)
					{
						debugger.InnerError(innerE);
						innerE = innerE.InnerException;
					}
					debugger.LastException = e;
				}
				logMessage = "ExceptionHandling returning defaultValue of " + returnValue;
				//eat the exception as we don't want a nasty pop-up error!!!
				return returnValue;
			}
			finally
			{
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.StopMemberDebugging(logMessage);
				}
			}
		}

		/// <summary>
		/// Subscribes the four client events before registering, so the registration result and
		/// incoming calls reach the handlers below. Those handlers either set CurrentState or
		/// trigger a status poll.
		/// </summary>
		public void StartOzekiSIPClient()
		{
			_mySipClient.IncomingCallEvent += new EventHandler(_mySipClient_IncomingCallEvent);
			_mySipClient.RegSuccedEvent += new EventHandler(_mySipClient_RegSuccedEvent);
			_mySipClient.RegFailedEvent += new EventHandler(_mySipClient_RegFailedEvent);
			_mySipClient.UnregisterEvent += new EventHandler(_mySipClient_UnregisterEvent);

			_mySipClient.InitializeSipAgent(UbityUsername, UbityPassword, UbityServer);
		}

		public void StopOzekiSIPClient()
		{
			// Removal matches because delegates built from the same instance method on the same
			// target compare equal.
			_mySipClient.IncomingCallEvent -= new EventHandler(_mySipClient_IncomingCallEvent);
			_mySipClient.RegSuccedEvent -= new EventHandler(_mySipClient_RegSuccedEvent);
			_mySipClient.RegFailedEvent -= new EventHandler(_mySipClient_RegFailedEvent);
			_mySipClient.UnregisterEvent -= new EventHandler(_mySipClient_UnregisterEvent);

			_mySipClient.InitializeSipAgent(UbityUsername, UbityPassword, UbityServer);
		}

		/// <summary>
		/// Drops the tracked call, if any, through the hangup request.
		/// </summary>
		public void ShutDown()
		{
			DropCall();

			var sipAgent = MySIPClient;
		}

		public bool SetDND(bool flag)
		{
			throw new NotImplementedException();
		}

		public bool GetDND()
		{
			return false;
		}

		/// <summary>
		/// Returns true once the dial request gets a response, even if reading that response or the
		/// follow-up poll fails. Returns false when the request itself throws, for example when
		/// GetResponse raises WebException on an HTTP error status.
		/// </summary>
		[MethodName("Ubity_MakeCall")]
		public bool MakeCall(string targetIdentifier)
		{
			IDebugger debugger = null;
			if (Debugger.DebuggingIsActive)
			{
				debugger = Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging("Ubity_MakeCall");
			}

			bool returnValue = false;

			try
			{
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.Information(targetIdentifier);
				}
				string plusedtarget = targetIdentifier;

				// Subscribers may rewrite the number before dialing. A null result is sent as an
				// empty number parameter.
				if (this.BeforeDial != null)
				{
					plusedtarget = this.BeforeDial(this, targetIdentifier);
				}

				// The number is escaped so it survives the query string. Example: "+1 2" is sent
				// as "%2B1%202".
				string strUrl = UbityConfigClassInstance.ApiUrl + @"/call?key=" + UbityKey + @"&exten=" + UbityExtension + @"&number=" + Uri.EscapeDataString(plusedtarget ?? string.Empty);

				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.Information(HideKey(strUrl));
				}

				// The flag is also cleared in the finally block, so incoming-call alerts resume
				// even if the request throws.
				DialoutAttempt = true;

				HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(strUrl);
				using (HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse())
				{

					long length = webResponse.ContentLength;

					using (StreamReader sr = new StreamReader(webResponse.GetResponseStream()))
					{
						try
						{
							// The body is read but not used. CheckStatus then polls the calls
							// list, so the newly placed call is picked up at once and timer
							// polling starts.
							sr.ReadToEnd();
							CheckStatus();
						}
						catch (Exception e)
						{
							if (Debugger.DebuggingIsActive && debugger != null)
							{
								debugger.Error(e.Message, e);
							}
						}
					}
				}

				DialoutAttempt = false;

				returnValue = true;

				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.Information("finished");
				}
			}
			catch (Exception e)
			{
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.Error(e);
					var innerE = e.InnerException;
					while (innerE != null)
					{
						debugger.InnerError(innerE);
						innerE = innerE.InnerException;
					}
					debugger.LastException = e;
				}
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.Information("ExceptionHandling returning");
				}
			}
			finally
			{
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.StopMemberDebugging();
				}
				DialoutAttempt = false;
			}

			return returnValue;
		}

		public void DialDTMF(string exp)
		{

		}

		/// <summary>
		/// Answers the call whose id EvaluateResponse stored; with no stored id, the call parameter
		/// is sent empty. The result is true on every path, and failures only reach the debugger.
		/// </summary>
		[MethodName("Ubity_AnswerCall")]
		public bool AnswerCall()
		{
			IDebugger debugger = null;

			if (Debugger.DebuggingIsActive)
			{
				debugger = Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging("Ubity_AnswerCall");
			}

			try
			{
				string strUrl = UbityConfigClassInstance.ApiUrl + @"/call_answer?key=" + UbityKey + @"&call=" + _internalCallHandle;

				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.Information(HideKey(strUrl));
				}

				HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(strUrl);
				using (HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					long length = webResponse.ContentLength;

					using (StreamReader sr = new StreamReader(webResponse.GetResponseStream()))
					{
						try
						{
							var json = sr.ReadToEnd();

							if (Debugger.DebuggingIsActive && debugger != null)
							{
								debugger.Information("response: " + json);
							}
						}
						catch (Exception e)
						{
							if (Debugger.DebuggingIsActive && debugger != null)
							{
								debugger.Error("using error:" + e.Message, e);
							}
						}
					}
				}

				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.Information("finished");
				}
			}
			catch (Exception e)
			{
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.Error(e);
					var innerE = e.InnerException;
					while (innerE != null)
					{
						debugger.InnerError(innerE);
						innerE = innerE.InnerException;
					}
					debugger.LastException = e;
				}
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.Information("ExceptionHandling returning");
				}
			}
			finally
			{
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.StopMemberDebugging();
				}
			}

			return true;
		}

		[MethodName("Ubity_DropCall")]
		public bool DropCall()
		{
			IDebugger debugger = null;
			if (Debugger.DebuggingIsActive)
			{
				debugger = Debugger.UserDebugger.StartMemberDebugging("Ubity_DropCall");
			}

			string logMessage = string.Empty;
			bool? returnValue = null;

			try
			{
				// Without a stored call id, nothing is sent and the result is false.
				if (!string.IsNullOrEmpty(_internalCallHandle))
				{
					string strUrl = UbityConfigClassInstance.ApiUrl + @"/call_hangup?key=" + UbityKey + @"&call=" + _internalCallHandle;

					if (Debugger.DebuggingIsActive && debugger != null)
					{
						debugger.Information("_drop : " + HideKey(strUrl));
					}

					HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(strUrl);
					using (HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse())
					{

						long length = webResponse.ContentLength;

						using (StreamReader sr = new StreamReader(webResponse.GetResponseStream()))
						{
							try
							{
								var json = sr.ReadToEnd(); 
								if (Debugger.DebuggingIsActive && debugger != null)
								{
									debugger.Information("response: " + json);
								}

								returnValue = true;
							}
							catch (Exception e)
							{
								if (Debugger.DebuggingIsActive && debugger != null)
								{
									debugger.Error(e.Message, e);
								}
								returnValue = false;
							}
						}

					}

					// Disconnected is reported with the old handle before it is cleared. This
					// reset happens even when reading the response failed; if the request itself
					// throws, control jumps to the catch and the call state is kept.
					OnCallStateEvent(_activeCallHandle, LineCallState.Disconnected);
					_activeCallHandle = 0;
					_callActive = false;
					_internalCallHandle = null;
				}
                else
                {
					returnValue = false;
				}

				if (Debugger.DebuggingIsActive && debugger != null)
				{
					if (returnValue.HasValue)
					{
						logMessage = "finished with " + returnValue;
					}
					else
					{
						logMessage = "finished with returnValue of NULL";
					}
				}

				// Both branches above have set returnValue by this point, so .Value has a value to
				// return.
				return returnValue.Value;
			}
			catch (Exception e)
			{
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.Error(e);
					var innerE = e.InnerException;
					while (innerE != null)
					{
						debugger.InnerError(innerE);
						innerE = innerE.InnerException;
					}
					debugger.LastException = e;
				}
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					if (returnValue.HasValue)
					{
						logMessage = "ExceptionHandling returning defaultValue of ";
					}
					else
					{
						logMessage = "ExceptionHandling returning defaultValue of null";
					}
				}
				//eat the exception otherwise we have recursion
				return false;
			}
			finally
			{
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.StopMemberDebugging(logMessage);
				}
			}
		}

		public bool HoldCall()
		{
			throw new NotImplementedException();
		}

		public bool UnHoldCall()
		{
			throw new NotImplementedException();
		}

		public void RecordCall(string filename)
		{

		}

		/// <summary>
		/// Drops the call, then runs ShutDown, whose own DropCall finds no stored id and returns
		/// false, then restarts the client through Initialize(null). Each step handles its own
		/// exceptions, so this catch sees only what escapes them.
		/// </summary>
		public bool DropAllCalls()
		{
			try
			{
				// drop any existing calls

				DropCall();

				// shutdown the plugin

				ShutDown();

				// reinitialize the plugin

				this.Initialize(null);

				// return success

				return true;
			}
			catch (Exception e)
			{
				OnUserNotify(this, "Reinitialization failed: " + e.Message, true);
				return false;
			}
		}

		/// <summary>
		/// Inclusive on both ends. Example: 1703936 and 1835007 are valid, 1703935 is not.
		/// </summary>
		public bool CallHandleIsValid(int handle)
		{
			if (handle >= MinimumCallHandleValue && handle <= MaximumCallHandleValue)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Reflects _callActive, which EvaluateResponse sets as soon as a call is offered, before
		/// it is answered.
		/// </summary>
		public bool LineBusy()
		{
			return _callActive;
		}

		public void ChangeAvailabilityToBusy()
		{
			throw new NotImplementedException();
		}

		public void ChangeAvailabilityToAvailable()
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Forwards the setup control's translation requests to this plugin's own
		/// OnTranslationRequest subscribers.
		/// </summary>
		public IPluginConfiguration GetConfigControl()
		{
			var setup = new SetupControl.ucUbityPlugin(this);

			((IPluginConfiguration)setup).OnTranslationRequest += isp_OnTranslationRequest;

			return setup;
		}

		public ISetupPlugin GetSetupPlugin()
		{
			throw new NotImplementedException("Not sure what to return");
		}

		public bool IsCallingOut
		{
			get
			{
				return _isCallingOut;
			}
			set
			{
				_isCallingOut = value;
			}
		}

		public bool IsCallActive
		{
			get
			{
				return _callActive;
			}
			set
			{
				_callActive = value;
			}
		}

		public bool IsConsultiveTransferCallActive
		{
			get
			{
				return false;
			}
			set
			{
				throw new NotImplementedException();
			}
		}

		public bool IsReadyToExecuteConsultativeTransfer
		{
			get
			{
				return false;
			}
			set
			{
				throw new NotImplementedException();
			}
		}

		public bool IsChat2013Enabled
		{
			get
			{
				return false;
			}
			set
			{
				throw new NotImplementedException();
			}
		}

		public bool IsChat2010Enabled
		{
			get
			{
				return false;
			}
			set
			{
				throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Lets other code drive the host directly. With no tracked call, the handle becomes the
		/// minimum plus 1, i.e. 1703937. DialTerm and Offered go out as AppNewCall only when it has
		/// a subscriber; other states go to OnCallStateEvent. Dialtone sets _callActive, and
		/// Disconnected clears it and zeroes the handle after the event is sent.
		/// </summary>
		public void RaiseCallEvent(LineCallState lineCallState)
		{
			if (_activeCallHandle == 0)
			{
				_activeCallHandle = MinimumCallHandleValue + 1;
			}

			if (lineCallState == LineCallState.Dialtone)
			{
				_callActive = true;
			}

			if (lineCallState == LineCallState.Disconnected)
			{
				_callActive = false;
			}

			if (lineCallState == LineCallState.DialTerm || lineCallState == LineCallState.Offered)
			{
				if (AppNewCall != null)
				{
					AppNewCall(CallHandle);

					// set our call state active to true so that it's dropped if we need to drop it before it's answered
					_callActive = true;
				}
			}
			else
			{
				OnCallStateEvent(CallHandle, lineCallState);
			}

			if (lineCallState == LineCallState.Disconnected)
			{
				//zero this out for the next call
				_activeCallHandle = 0;
			}
		}

		public void RaiseCallInfoEvent(string callerNumber, string callerFullName, string calleeNumber, string calleeFullName)
		{
			// Uses CallHandle, which is the current _activeCallHandle, and passes null for the
			// last two arguments.
			this.OnCallStateInfoEvent(CallHandle, callerNumber, callerFullName, calleeNumber, calleeFullName, null, null);
		}

		/// <summary>
		/// Returns an empty string when no host handler is attached.
		/// </summary>
		private string isp_OnTranslationRequest(string itemName, string defaultValue)
		{
			string returnValue = "";
			if (this.OnTranslationRequest != null)
			{
				returnValue = this.OnTranslationRequest(itemName, defaultValue);
			}

			return returnValue;
		}

		#endregion


		/// <summary>
		/// DispatcherTimer ticks on the dispatcher of the thread that created it, which is the
		/// thread constructing the wrapper. Its Tick runs CheckStatus periodically while calls are
		/// present.
		/// </summary>
		DispatcherTimer _timer = new DispatcherTimer();
		public DispatcherTimer Timer { 
			get 
			{ 
				return _timer; 
			} 
			set 
			{ 
				_timer = value; 
			}
		}

		SIPClient _mySipClient = null;
		/// <summary>
		/// Creates the client lazily on first read; the field stays null until then.
		/// </summary>
		public SIPClient MySIPClient
		{
			get
			{
				if (_mySipClient == null)
				{
					_mySipClient = new SIPClient();
				}

				return _mySipClient;

			}
			set
			{
				_mySipClient = value;
			}
		}

		private string _ubityUsername = "N/A";
		/// <summary>
		/// Each read refreshes the cached value from the config object. While no config object
		/// exists, it keeps the last value or "N/A"; the password and server getters follow the
		/// same pattern.
		/// </summary>
		public string UbityUsername
		{
			get
			{
				if(UbityConfigClassInstance != null)
				{
					_ubityUsername = UbityConfigClassInstance.Username;
				}

				return _ubityUsername;
			}
		}

		private string _ubityPassword = "N/A";
		public string UbityPassword
		{
			get
			{
				if (UbityConfigClassInstance != null)
				{
					_ubityPassword = UbityConfigClassInstance.Password;
				}

				return _ubityPassword;
			}
		}

		private string _ubityServer = "N/A";
		public string UbityServer
		{
			get
			{
				if (UbityConfigClassInstance != null)
				{
					_ubityServer = UbityConfigClassInstance.Server;
				}

				return _ubityServer;
			}
		}

		private void _mySipClient_UnregisterEvent(object sender, EventArgs e)
		{
			CurrentState = "sip client unregisterred";
		}

		private void _mySipClient_RegSuccedEvent(object sender, EventArgs e)
		{
			CurrentState = "sip client registerred";
		}

		private void _mySipClient_RegFailedEvent(object sender, EventArgs e)
		{
			if (this.OnUserNotify != null)
			{
				OnUserNotify(this, "sipclient failed to register", false);
			}

			CurrentState = "sip client could not register";
		}

		/// <summary>
		/// A SIP incoming-call signal only triggers a poll of the calls list. While MakeCall has
		/// DialoutAttempt set, the signal is ignored, and MakeCall runs its own poll after its
		/// request.
		/// </summary>
		private void _mySipClient_IncomingCallEvent(object sender, EventArgs e)
		{
			if (!DialoutAttempt)
			{
				CheckStatus();
			}

		}

		/// <summary>
		/// Removing the handler before adding it leaves exactly one Tick handler, even if an
		/// earlier stop left one attached.
		/// </summary>
		private void StartTimerIfNeeded()
		{
			try
			{
				if (!Timer.IsEnabled)
				{
					Timer.Tick -= new EventHandler(timer_Tick);
					Timer.Tick += new EventHandler(timer_Tick);
					int freq = 5;

					// TryParse sets freq to 0 on failure, so the reset is needed. Example: "abc"
					// and "0" both give 5 seconds, while "3" gives 3.
					if (!int.TryParse(_ubityConfigClassInstance.TimerFrequency, out freq) || freq <= 0)
					{
						freq = 5;
					}

					Timer.Interval = new TimeSpan(0, 0, freq);
					Timer.Start();
				}
			}
			catch (Exception e)
			{
				// Errors show a message box only in interactive sessions; otherwise they are
				// dropped.
				if (Environment.UserInteractive)
				{
					MessageBox.Show(e.Message, "StartTimeIfNeeded");
				}
			}

		}

		private void timer_Tick(object sender, EventArgs e)
		{
			CheckStatus();
		}

		/// <summary>
		/// Fetches the current calls for the key in one GET and passes the raw body to
		/// EvaluateResponse. Exceptions, including non-success statuses thrown by GetResponse, are
		/// logged and dropped unless Debugger.ThrowOnException is set; then they propagate to the
		/// caller, such as the timer tick or MakeCall.
		/// </summary>
		[MethodName("Ubity_CheckStatus")]
		private void CheckStatus()
		{
			IDebugger debugger = null;
			if (Debugger.DebuggingIsActive)
			{
				debugger = Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging("Ubity_CheckStatus");
			}

			try
			{
				string strUrl = UbityConfigClassInstance.ApiUrl + @"/calls?key=" + UbityKey;

				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.Information(HideKey(strUrl));
				}

				HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(strUrl);
				using (HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse())
				{

					long contentlength = webResponse.ContentLength;

					using (StreamReader sr = new StreamReader(webResponse.GetResponseStream()))
					{
						var json = sr.ReadToEnd();
						EvaluateResponse(json);
					}
				}

				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.Information("finished");
				}
			}
			catch (Exception e)
			{
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.Error(e);
					var innerE = e.InnerException;
					while (innerE != null)
					{
						debugger.InnerError(innerE);
						innerE = innerE.InnerException;
					}
					debugger.LastException = e;
				}
				if (Debugger.ThrowOnException)
				{
					throw e;
				}
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.Information("ExceptionHandling returning");
				}
			}
			finally
			{
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.StopMemberDebugging();
				}
			}
		}

		/// <summary>
		/// Runs checks in order on the raw text before any parsing. An empty body, an empty object,
		/// a body without any "answered" field, or a body lacking the stored call id each ends
		/// evaluation early.
		/// </summary>
		[MethodName("Ubity_EvaluateResponse")]
		private void EvaluateResponse(string json)
		{
			IDebugger debugger = null;
			if (Debugger.DebuggingIsActive)
			{
				debugger = Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging("Ubity_EvaluateResponse");
			}

			try
			{
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.Information("_internalCallHandle: " + _internalCallHandle + Environment.NewLine + json);
				}

				// Empty body: polling stops, and a tracked call is reported as disconnected.
				if (string.IsNullOrEmpty(json))
				{
					if (Timer != null && Timer.IsEnabled)
					{
						Timer.Stop();
						Timer.Tick -= new EventHandler(timer_Tick);
						Timer.IsEnabled = false;
					}

					// we didn't receive any response but our call in progress so drop it

					if (_activeCallHandle != 0)
					{
						OnCallStateEvent(_activeCallHandle, LineCallState.Disconnected);
						_activeCallHandle = 0;
						_callActive = false;
						_internalCallHandle = null;
					}
					return;
				}

				// Empty object: the disconnect is reported only when the timer was still running.
				// If the timer had already stopped, the tracked state is left as it is.
				if (json == "{}")
				{
					//timer isn't supposed to run so stop it
					if (Timer != null && Timer.IsEnabled)
					{
						Timer.Stop();
						Timer.Tick -= new EventHandler(timer_Tick);
						Timer.IsEnabled = false;

						// we didn't receive any response but our call in progress so drop it

						if (_activeCallHandle != 0)
						{
							OnCallStateEvent(_activeCallHandle, LineCallState.Disconnected);
							_activeCallHandle = 0;
							_callActive = false;
							_internalCallHandle = null;
						}
					}
					return;
				}

				// Without any "answered" key, no entry can pass the filters below, so only the
				// stored id is cleared. The timer and _activeCallHandle are left unchanged.
				if (!json.Contains("\"answered\""))
				{
					_internalCallHandle = null;
					return;
				}

				// The stored call id no longer appears anywhere in the text. Polling stops, a
				// disconnect is reported if a handle is active, and the id is forgotten in either
				// case.
				if (!string.IsNullOrEmpty(_internalCallHandle) && !json.Contains(_internalCallHandle))
				{
					//timer isn't supposed to run so stop it
					if (Timer != null && Timer.IsEnabled)
					{
						Timer.Stop();
						Timer.Tick -= new EventHandler(timer_Tick);
						Timer.IsEnabled = false;
					}

					//we didn't receive any response but our call in progress so drop it

					if (_activeCallHandle != 0)
					{
						OnCallStateEvent(_activeCallHandle, LineCallState.Disconnected);
						_activeCallHandle = 0;
						_callActive = false;
						_internalCallHandle = null;
					}
					else
					{
						_internalCallHandle = null;

					}
					return;
				}

				var serializer = new Newtonsoft.Json.JsonSerializer();
				var obj = Newtonsoft.Json.JsonConvert.DeserializeObject(json);

				// Parsed as a map from call id to Subitem. Entries with no answered value in the
				// JSON have a null answered and are filtered out below.
				var dictionary = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, Subitem>>(json);

				if (dictionary != null && dictionary.Count > 0)
				{
					// Both lists require the from and to numbers to differ, which excludes calls
					// from the extension to itself. Both sort by ts ascending, so index 0 is the
					// earliest. This list holds calls whose from number is the extension.
					var incomingReVerifiedCallsList = dictionary
							.Where(i => i.Value.from_callerid_num == UbityExtension && i.Value.from_callerid_num != i.Value.to_callerid_num && i.Value.answered.HasValue)
							.OrderBy(k => k.Value.ts)
							.Select(i => i)
							.ToList()
							;

					// Holds calls whose to number is the extension. It is used only when the first
					// list is empty, so calls from the extension take priority.
					var outgoingReVerifiedCallsList = dictionary
							.Where(i => i.Value.to_callerid_num == UbityExtension && i.Value.from_callerid_num != i.Value.to_callerid_num && i.Value.answered.HasValue)
							.Select(i => i)
							.OrderBy(k => k.Value.ts)
							.ToList()
							;

					int callHandle;

					if (incomingReVerifiedCallsList != null && incomingReVerifiedCallsList.Count > 0)
					{
						//we found calls that are in progress

						var keyValPair = incomingReVerifiedCallsList[0];

						//determine the call handle to send up to the switchboard
						//none of the call handle calculation logic has to be exact
						//just need to be the same everytime

						callHandle = keyValPair.Key.GetHashCode();
						callHandle = Math.Abs(callHandle);

						if (_activeCallHandle == 0)
						{
							// Example: a hash of -200000 becomes 200000, then 200000 % 131072 =
							// 68928, and adding the minimum gives 1772864. The handle and id are
							// set only while no call is tracked, so a later, different earliest
							// call does not replace them.
							if (callHandle >= 131072)
							{
								callHandle = callHandle % 131072;
							}
							_activeCallHandle = callHandle + _minimumCallHandle;
							_internalCallHandle = incomingReVerifiedCallsList[0].Key;


							if (Debugger.DebuggingIsActive && debugger != null)
							{
								debugger.Information("_minimumCallHandle: " + _minimumCallHandle);
							}

							if (Debugger.DebuggingIsActive && debugger != null)
							{
								debugger.Information("_maximumCallHandle: " + _maximumCallHandle);
							}

							if (Debugger.DebuggingIsActive && debugger != null)
							{
								debugger.Information("_activeCallHandle: " + _activeCallHandle);
							}
						}

						// On first sighting, this raises AppNewCall and then Offered. On later
						// polls, Connected is raised on every poll while answered is true and the
						// entry is still the tracked id.
						if (!_callActive)
						{
							AppNewCall(_activeCallHandle);

							// set our call state active to true so that it's dropped if we need to drop it before it's answered
							_callActive = true;
							OnCallStateEvent(_activeCallHandle, LineCallState.Offered);
						}
						else
						{
							bool? isAnswered = incomingReVerifiedCallsList[0].Value.answered;
							if (isAnswered.HasValue && isAnswered.Value == true && _internalCallHandle == incomingReVerifiedCallsList[0].Key)
							{
								OnCallStateEvent(_activeCallHandle, LineCallState.Connected);
							}
						}

						// Caller and callee details are re-sent on every poll while the earliest
						// entry is the tracked call.
						if (_internalCallHandle == incomingReVerifiedCallsList[0].Key)
						{
							OnCallStateInfoEvent(_activeCallHandle, incomingReVerifiedCallsList[0].Value.from_callerid_num, incomingReVerifiedCallsList[0].Value.from_callerid_name, incomingReVerifiedCallsList[0].Value.to_callerid_num, incomingReVerifiedCallsList[0].Value.to_callerid_num, incomingReVerifiedCallsList[0].Value.to_callerid_num, null);
						}
					}
					else if (outgoingReVerifiedCallsList != null && outgoingReVerifiedCallsList.Count > 0)
					{
						//we found calls that are in progress

						var keyValPair = outgoingReVerifiedCallsList[0];

						//determine the call handle to send up to the switchboard
						//none of the call handle calculation logic has to be exact
						//just need to be the same everytime

						callHandle = keyValPair.Key.GetHashCode();
						callHandle = Math.Abs(callHandle);

						if (_activeCallHandle == 0)
						{
							if (callHandle >= 131072)
							{
								callHandle = callHandle % 131072;
							}
							_activeCallHandle = callHandle + _minimumCallHandle;
							_internalCallHandle = outgoingReVerifiedCallsList[0].Key;
						}

						// A call ringing at our extension is offered, so the host takes it as
						// incoming.
						if (!_callActive)
						{
							_callActive = true;
							OnCallStateEvent(_activeCallHandle, LineCallState.Offering);
						}

						// Unlike the first branch, this check also runs on the poll that first
						// offers the call. An entry that is already answered therefore gets
						// Offering and Connected together.
						bool? isAnswered = outgoingReVerifiedCallsList[0].Value.answered;
						if (isAnswered.HasValue && isAnswered.Value == true && _internalCallHandle == outgoingReVerifiedCallsList[0].Key)
						{
							OnCallStateEvent(_activeCallHandle, LineCallState.Connected);
						}

						if (_internalCallHandle == outgoingReVerifiedCallsList[0].Key)
						{
							string from_callerid_num = outgoingReVerifiedCallsList[0].Value.from_callerid_num;
							string from_callerid_name = outgoingReVerifiedCallsList[0].Value.from_callerid_name;
							string to_callerid_num = outgoingReVerifiedCallsList[0].Value.to_callerid_num;
							string to_callerid_name = outgoingReVerifiedCallsList[0].Value.to_callerid_name;

							OnCallStateInfoEvent(_activeCallHandle, from_callerid_num, from_callerid_name, to_callerid_num, to_callerid_name, from_callerid_num, null);
						}
					}
					else
					{
						//there are no more calls so stop the timer
						if (Timer != null && Timer.IsEnabled)
						{
							Timer.Stop();
							Timer.Tick -= new EventHandler(timer_Tick);
							Timer.IsEnabled = false;
						}

						//there are no more calls so drop these calls if they are still here
						if (_activeCallHandle != 0)
						{
							OnCallStateEvent(_activeCallHandle, LineCallState.Disconnected);
							_activeCallHandle = 0;
							_callActive = false;
							_internalCallHandle = null;
							// Returning here skips StartTimerIfNeeded. When no handle was active,
							// control instead reaches StartTimerIfNeeded below, and polling starts
							// again.
							return;
						}
					}

					// make sure the timer is Running

					StartTimerIfNeeded();
				}

				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.Information("finished");
				}
			}
			catch (Exception e)
			{
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.Error(e);
					var innerE = e.InnerException;
					while (innerE != null)
					{
						debugger.InnerError(innerE);
						innerE = innerE.InnerException;
					}
					debugger.LastException = e;
				}
				// Rethrows to CheckStatus, which logs the exception again and rethrows it under
				// the same setting.
				if (Debugger.ThrowOnException)
				{
					throw e;
				}
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.Information("ExceptionHandling returning");
				}
			}
			finally
			{
				if (Debugger.DebuggingIsActive && debugger != null)
				{
					debugger.StopMemberDebugging();
				}
			}
		}


		/// <summary>
		/// Read straight from the config object, so UbityConfigClassInstance must be assigned
		/// first; UbityExtension below reads it the same way.
		/// </summary>
		public string UbityKey
		{
			get
			{
				return UbityConfigClassInstance.Key;
			}
		}

		public string UbityExtension
		{
			get
			{
				return UbityConfigClassInstance.Extension;
			}
		}

		/// <summary>
		/// Replaces every occurrence of the key before logging. Example: with key "k9",
		/// "…/calls?key=k9" is logged as "…/calls?key=***". A null URL, or a null or empty key,
		/// returns the input as it is.
		/// </summary>
		private string HideKey(string url)
		{
			string key = UbityKey;
			return string.IsNullOrEmpty(key) || url == null ? url : url.Replace(key, "***");
		}


		/// <summary>
		/// MakeCall sets this for the duration of its dial request and clears it in its finally
		/// block. While it is true, the SIP incoming-call signal does not poll.
		/// </summary>
		public bool DialoutAttempt { get; set; } = false;
	}
}
