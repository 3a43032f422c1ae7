/*
 * Holds the SIP client's account, transport, NAT, port, audio device and codec settings, and
 * persists them under the current user's registry key. That key's path comes from the call
 * controller of the attached wrapper, so the wrapper must be set before loading, saving or reading
 * the codec list. LoadConfigFromRegistry fills the properties, and SaveConfigToRegistry writes
 * them back in matching formats. Audiocodecs builds its list once from a temporary softphone,
 * applies the stored enable flags, and caches the result for later saves. Load and save log their
 * progress when debugging is active and swallow any exception.
 */
using Microsoft.Win32;
using Ozeki.Common;
using Ozeki.Media;
using Ozeki.VoIP;
using ALVORIA.CrmDataProvider.PerfectCoding;
using ALVORIA.PluginInterfaces.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;


namespace ALVORIA.SIPClientWrapper
{
  /// <summary>
  /// A plain settings holder whose properties only read and write their backing fields; all parsing
  /// and defaulting happens in the registry load method.
  /// </summary>
  public class SIPClientConfigClass
  {
    /// <summary>
    /// Lock object for the lazy creation in Instance, so that concurrent first reads produce one
    /// shared object.
    /// </summary>
    private static readonly object padlock = new object();
    /// <summary>
    /// Created by Instance through the parameterless constructor, so it has no wrapper and loads
    /// nothing until a caller sets one.
    /// </summary>
    private static SIPClientConfigClass instance = null;

    private bool _useDomain = true;
    private string _domain;
    private SIPClientWrapper _isipClientPluginInterface;
    /// <summary>
    /// This default and the port and renew defaults below stay in effect when the registry key does
    /// not exist, because loading then assigns nothing.
    /// </summary>
    private int _sipServerPort = 5060;
    private string _password;
    private string _proxy;
    private int _renewFreq = 60;
    private TransportType _transportTypeValue;
    private SRTPMode _srtpModeValue;
    private string _username;
    private string _authRegisterName;
    private AudioDeviceInfo _microphone;
    private AudioDeviceInfo _speaker;
    private bool _autoDetectNAT;
    private string _stunServer;
    private string _stunServerUsername;
    private string _stunServerPassword;
    private NATTraversalType _natTraversalType;
    /// <summary>
    /// The RTP range bounds the ports the temporary softphone in Audiocodecs may use.
    /// </summary>
    private int _rtpPortMin = 20000;
    private int _rtpPortMax = 20500;
    private bool _registerDomain = false;
    private bool _useProxyAddress = false;
    private bool _alwaysRecord;
    /// <summary>
    /// Cache for Audiocodecs; once non-null it is returned as is, and setting it to null makes the
    /// next read rebuild it from a new softphone.
    /// </summary>
    public List<CodecInfo> _audiocodecs;
    private bool _playringback = true;

    /// <summary>
    /// Leaves every field at its initializer value, with no wrapper attached, so CallController
    /// returns null.
    /// </summary>
    public SIPClientConfigClass()
    {
    }

    /// <summary>
    /// The wrapper is assigned first because LoadConfigFromRegistry reaches the registry root
    /// through CallController.
    /// </summary>
    public SIPClientConfigClass(SIPClientWrapper wrapper):base()
    {
      this.SIPClientPluginIterfaceProp = wrapper;
      this.LoadConfigFromRegistry();
    }

    /// <summary>
    /// Locks on every read, not only the first, so each caller gets the same instance.
    /// </summary>
    public static SIPClientConfigClass Instance
    {
      get
      {
        lock (padlock)
        {
          if (instance == null)
          {
            instance = new SIPClientConfigClass();
          }
          return instance;
        }    
      }
    }

    /// <summary>
    /// Returns null while no wrapper is attached. Registry access through it then throws, and load
    /// and save catch and log that exception.
    /// </summary>
    public IKDTeleHandler CallController
    {
      get
      {
        return this.SIPClientPluginIterfaceProp == null ? null : this.SIPClientPluginIterfaceProp.CallController;
      }
    }

    public String Domain
    {
      get
      {
        return _domain;
      }

      set
      {
        _domain = value;
      }
    }

    public String Password
    {
      get
      {
        return _password;
      }

      set
      {
        _password = value;
      }
    }

    public String Proxy
    {
      get
      {
        return _proxy;
      }

      set
      {
        _proxy = value;
      }
    }

    public TransportType TransportTypeValue
    {
      get
      {
        return _transportTypeValue;
      }

      set
      {
        _transportTypeValue = value;
      }
    }

    public SRTPMode SRTPModeValue
    {
      get
      {
        return _srtpModeValue;
      }

      set
      {
        _srtpModeValue = value;
      }
    }

    public SIPClientWrapper SIPClientPluginIterfaceProp
    {
      get
      {
        return _isipClientPluginInterface;
      }

      set
      {
        _isipClientPluginInterface = value;
      }
    }

    public String Username
    {
      get
      {
        return _username;
      }

      set
      {
        _username = value;
      }
    }

    public String AuthRegisterName
    {
      get
      {
        return _authRegisterName;
      }

      set
      {
        _authRegisterName = value;
      }
    }

    public bool AutoDetectNAT
    {
      get
      {
        return _autoDetectNAT;
      }

      set
      {
        _autoDetectNAT = value;
      }
    }

    public bool RegisterDomain
    {
      get
      {
        return _registerDomain;
      }

      set
      {
        _registerDomain = value;
      }
    }

    public bool UseDomain
    {
      get
      {
        return _useDomain;
      }

      set
      {
        _useDomain = value;
      }
    }

    public bool UseProxyAddress
    {
      get
      {
        return _useProxyAddress;
      }

      set
      {
        _useProxyAddress = value;
      }
    }

    public bool AlwaysRecord
    {
      get
      {
        return _alwaysRecord;
      }
      set
      {
        _alwaysRecord = value;
      }
    }

    public bool PlayRingBack
    {
      get
      {
        return _playringback;
      }
      set
      {
        _playringback = value;
      }
    }

    public NATTraversalType NatTraversalTypeValue
    {
      get
      {
        return _natTraversalType;
      }
      set
      {
        _natTraversalType = value;
      }
    }

    public String StunServer
    {
      get
      {
        return _stunServer;
      }
      set
      {
        _stunServer = value;
      }
    }

    public String StunServerUsername
    {
      get
      {
        return _stunServerUsername;
      }
      set
      {
        _stunServerUsername = value;
      }
    }

    public String StunServerPassword
    {
      get
      {
        return _stunServerPassword;
      }
      set
      {
        _stunServerPassword = value;
      }
    }

    public AudioDeviceInfo Microphone
    {
      get
      {
        return _microphone;
      }
      set
      {
        _microphone = value;
      }
    }

    public AudioDeviceInfo Speaker
    {
      get
      {
        return _speaker;
      }
      set
      {
        _speaker = value;
      }
    }

    /// <summary>
    /// Queries the device list afresh on every read, so the result reflects devices present at that
    /// moment.
    /// </summary>
    public List<AudioDeviceInfo> MicrophonesList
    {
      get
      {
        List<AudioDeviceInfo> devlist;
        devlist = Ozeki.Media.Microphone.GetDevices();
        return devlist;
      }
    }

    public List<AudioDeviceInfo> SpeakersList
    {
      get
      {
        List<AudioDeviceInfo> devlist;
        devlist = Ozeki.Media.Speaker.GetDevices();
        return devlist;
      }
    }

    public int SipServerPort
    {
      get
      {
        return _sipServerPort;
      }
      set
      {
        _sipServerPort = value;
      }
    }

    public int RenewFreq
    {
      get
      {
        return _renewFreq;
      }
      set
      {
        _renewFreq = value;
      }
    }

    public int RTPPortMin
    {
      get
      {
        return _rtpPortMin;
      }
      set
      {
        _rtpPortMin = value;
      }
    }

    public int RTPPortMax
    {
      get
      {
        return _rtpPortMax;
      }
      set
      {
        _rtpPortMax = value;
      }
    }

    /// <summary>
    /// Builds the audio codec list from a softphone's defaults, overridden by the stored per-codec
    /// enable flags, and caches it.
    /// </summary>
    public List<CodecInfo> Audiocodecs
    {
      get
      {
        if (_audiocodecs != null)
        {
          return _audiocodecs;
        }
        ISoftPhone phone = null;
        try
        {
          // The softphone exists only to expose its codec table; it is bound to the local IP and
          // the configured RTP port range.
          phone = SoftPhoneFactory.CreateSoftPhone(SoftPhoneFactory.GetLocalIP(), this.RTPPortMin, this.RTPPortMax, null);
        }
        catch (Ozeki.Common.LicenseException le)
        {
          // On a license failure a license is set and creation is retried once; an exception from
          // the retry is not handled here and leaves the getter.
          if (le != null)
          {
            Ozeki.Common.LicenseManager.Instance.SetLicense("LICENSE_ID_PLACEHOLDER", "LICENSE_KEY_PLACEHOLDER");
            phone = SoftPhoneFactory.CreateSoftPhone(SoftPhoneFactory.GetLocalIP(), this.RTPPortMin, this.RTPPortMax, null);
          }
        }
        catch (Exception)
        {
          // Any other creation failure caches an empty list, so later reads and saves see no
          // codecs until the cache is reset.
          _audiocodecs = new List<CodecInfo>();
          return _audiocodecs;
        }
        // If the key is missing, the softphone's default enable states are used unchanged.
        RegistryKey rk = Registry.CurrentUser.OpenSubKey(CallController.ApplicationRegistryRoot());
        if (rk != null)
        {
          // Stored as entries separated by semicolons, each holding name, payload type and enabled
          // flag separated by pipes, as written by SaveConfigToRegistry.
          string customcodecs = rk.GetValue("SipClientAudioCodecs", string.Empty).ToString();
          if (!string.IsNullOrEmpty(customcodecs))
          {
            // The trailing semicolon written on save leaves an empty last element, which the empty
            // check below skips.
            List<string> storedcodecs = customcodecs.Split(';').ToList();
            phone.Codecs.Where(c => c.MediaType == CodecMediaType.AUDIO).ToList();
            foreach (string codecstring in storedcodecs)
            {
              if (!string.IsNullOrEmpty(codecstring))
              {
                // Each entry needs at least three fields; for example, N|8|False gives payload 8
                // and false, so codec 8 is disabled.
                string[] codecattr = codecstring.Split('|');
                string codecname = codecattr[0];
                string payloadtype = codecattr[1];
                string enabled = codecattr[2];
                bool isenabled = false;
                int payloadnumber = -1;
                // Codecs are switched by payload number, not by name. Entries whose number or flag
                // does not parse are ignored, and those codecs keep their default state.
                if (int.TryParse(payloadtype, out payloadnumber))
                {
                  if (bool.TryParse(enabled, out isenabled))
                  {
                    if (isenabled)
                    {
                      phone.EnableCodec(payloadnumber);
                    }
                    else
                    {
                      phone.DisableCodec(payloadnumber);
                    }
                  }
                }
              }
            }
          }
        }
        // Only audio codecs are kept, so saving never writes video codec entries.
        _audiocodecs = phone.Codecs.Where(c => c.MediaType == CodecMediaType.AUDIO).ToList();
        return _audiocodecs;
      }
    }

    /// <summary>
    /// Reads every setting from the registry key, falling back to defaults for missing values; if
    /// the key is absent, properties keep their current values.
    /// </summary>
    [MethodName("SIP_LoadConfigFromRegistry")]
    internal void LoadConfigFromRegistry()
    {
      IDebugger debugger = null;
      if (Debugger.DebuggingIsActive)
        debugger = Debugger.UserDebugger.StartMemberDebugging("SIP_LoadConfigFromRegistry", null);

      try
      {
        // Opened read-only; OpenSubKey returns null rather than creating the key when it does not
        // exist.
        RegistryKey rk = Registry.CurrentUser.OpenSubKey(CallController.ApplicationRegistryRoot());
        if (rk != null)
        {
          Username = rk.GetValue("SipClientUsername", "").ToString();
          // The fallback is the username read just above, so these two reads must stay in this
          // order.
          AuthRegisterName = rk.GetValue("SipClientRegisterName", Username).ToString();
          Password = rk.GetValue("SipClientPassword", "").ToString();
          Domain = rk.GetValue("SipClientDomain", "").ToString();
          Proxy = rk.GetValue("SipClientOutboundProxy", "").ToString();

          // Matched against the enum's ToString text as written on save; a missing or unrecognised
          // value, including an empty one, selects Udp.
          string transporttype = rk.GetValue("SipClientTransportType", "").ToString();
          if (transporttype == TransportType.Tcp.ToString())
          {
            TransportTypeValue = TransportType.Tcp;
          }
          else if (transporttype == TransportType.Tls.ToString())
          {
            TransportTypeValue = TransportType.Tls;
          }
          else
          {
            TransportTypeValue = TransportType.Udp;
          }

          // A value other than the Prefer or Force text selects None.
          string srtpmode = rk.GetValue("SipClientSRTPMode", "").ToString();
          if (srtpmode == SRTPMode.Prefer.ToString())
          {
            SRTPModeValue = SRTPMode.Prefer;
          }
          else if (srtpmode == SRTPMode.Force.ToString())
          {
            SRTPModeValue = SRTPMode.Force;
          }
          else
          {
            SRTPModeValue = SRTPMode.None;
          }

          // Devices are stored by product name. An empty value falls back to the system default
          // device's name before the lookup against current devices.
          String storedMicrophone = rk.GetValue("SipClientMicrophone", "").ToString();
          String storedSpeaker = rk.GetValue("SipClientSpeaker", "").ToString();

          if (string.IsNullOrEmpty(storedMicrophone))
          {
            Microphone microphone = Ozeki.Media.Microphone.GetDefaultDevice();
            if (microphone != null)
            {
              storedMicrophone = microphone.DeviceInfo.ProductName;
            }
          }
          if (string.IsNullOrEmpty(storedSpeaker))
          {
            Speaker speaker = Ozeki.Media.Speaker.GetDefaultDevice();
            if (speaker != null)
            {
              storedSpeaker = speaker.DeviceInfo.ProductName;
            }
          }

          // The first device whose product name equals the stored name is used; if none matches,
          // Microphone keeps its previous value, which is null on a fresh object.
          List<AudioDeviceInfo> mics = Ozeki.Media.Microphone.GetDevices();
          if (mics != null)
          {
            AudioDeviceInfo micInfo = mics.Find(x => x.ProductName == storedMicrophone);
            if (micInfo != null)
            {
              Microphone = micInfo;
            }
          }

          List<AudioDeviceInfo> speakers = Ozeki.Media.Speaker.GetDevices();
          if (speakers != null)
          {
            AudioDeviceInfo speakerInfo = speakers.Find(x => x.ProductName == storedSpeaker);
            if (speakerInfo != null)
            {
              Speaker = speakerInfo;
            }
          }

          // bool.TryParse sets its output to false on failure, so a stored value that is neither
          // True nor False makes RegisterDomain false despite the initial true. The same holds for
          // the flags below.
          string registerDomain = rk.GetValue("SipClientRegisterDomain", "true").ToString();
          if (registerDomain == null)
          {
            RegisterDomain = true;
          }
          else
          {
            bool rDomain = true;
            bool.TryParse(registerDomain, out rDomain);
            RegisterDomain = rDomain;
          }

          string useDomain = rk.GetValue("SipClientUseDomain", "true").ToString();
          if (useDomain == null)
          {
            UseDomain = true;
          }
          else
          {
            bool uDomain = true;
            bool.TryParse(useDomain, out uDomain);
            UseDomain = uDomain;
          }

          string useProxyAddress = rk.GetValue("SipClientUseProxyAddress", "false").ToString();
          if (useProxyAddress == null)
          {
            UseProxyAddress = false;
          }
          else
          {
            bool uProxyAddress = false;
            bool.TryParse(useProxyAddress, out uProxyAddress);
            UseProxyAddress = uProxyAddress;
          }

          string alwaysRecordStr = rk.GetValue("alwaysRecord", "false").ToString();
          if (alwaysRecordStr == null)
          {
            AlwaysRecord = false;
          }
          else
          {
            bool alwaysRecord = true;
            bool.TryParse(alwaysRecordStr, out alwaysRecord);
            AlwaysRecord = alwaysRecord;
          }

          string AutoDetectNATStr = rk.GetValue("SipClientAutoDetectNAT", "false").ToString();
          if (AutoDetectNATStr == null)
          {
            AutoDetectNAT = false;
          }
          else
          {
            bool detectNAT = false;
            bool.TryParse(AutoDetectNATStr, out detectNAT);
            AutoDetectNAT = detectNAT;
          }

          // The default text is None; STUN, TURN and ICE are matched by their enum names, and
          // anything else selects None.
          string natType = rk.GetValue("SipClientNATTraversal", "None").ToString();
          if (natType == NATTraversalType.STUN.ToString())
          {
            NatTraversalTypeValue = NATTraversalType.STUN;
          }
          else if (natType == NATTraversalType.TURN.ToString())
          {
            NatTraversalTypeValue = NATTraversalType.TURN;
          }
          else if (natType == NATTraversalType.ICE.ToString())
          {
            NatTraversalTypeValue = NATTraversalType.ICE;
          }
          else
          {
            NatTraversalTypeValue = NATTraversalType.None;
          }

          // The STUN server has a non-empty default, while its credentials default to empty.
          StunServer = rk.GetValue("SipClientSTUNServer", "stun.ekiga.net").ToString();
          StunServerUsername = rk.GetValue("SipClientSTUNServerUsername", "").ToString();
          StunServerPassword = rk.GetValue("SipClientSTUNServerPassword", "").ToString();

          int serverPort = 5060;
          // Ports are stored as numbers and read back through ToString. On a parse failure
          // int.TryParse sets the output to 0, so a corrupt value yields port 0, not 5060.
          int.TryParse(rk.GetValue("SipClientSipServerPort", "5060").ToString(), out serverPort);
          SipServerPort = serverPort;

          int minPort = 20000;
          int.TryParse(rk.GetValue("SipClientRTPPortMin", "20000").ToString(), out minPort);
          RTPPortMin = minPort;

          int maxPort = 20500;
          int.TryParse(rk.GetValue("SipClientRTPPortMax", "20500").ToString(), out maxPort);
          RTPPortMax = maxPort;

          int renewFreq = 60;
          int.TryParse(rk.GetValue("SipClientRenewFreq", "60").ToString(), out renewFreq);
          RenewFreq = renewFreq;

          // Unlike the flags above, PlayRingBack is assigned only when parsing succeeds, so an
          // unparseable value keeps the field's current value, initially true.
          bool result = true;
          if (bool.TryParse(rk.GetValue("SipPlayRingBack", "true").ToString(), out result))
          {
            this.PlayRingBack = result;
          }
        }

        if (Debugger.DebuggingIsActive && debugger != null)
        {
          // The password is replaced by asterisks so it never reaches the debug log.
          string contentstr = Username + ", "
          + AuthRegisterName + ", "
          + "********" + ", "
          + Domain + ", "
          + Proxy + ", "
          + TransportTypeValue + ", "
          + SRTPModeValue + ", "
          + AutoDetectNAT.ToString() + ", "
          + NatTraversalTypeValue + ", "
          + StunServer;
          debugger.Information(contentstr);
        }

        if (Debugger.DebuggingIsActive && debugger != null)
          debugger.Information("finished");

        return;
      }
      catch (Exception ex)
      {
        // Errors, including a null controller or registry access failures, are logged only while
        // debugging is active and are never rethrown, so callers cannot tell a failed load from a
        // successful one.
        if (Debugger.DebuggingIsActive && debugger != null)
          debugger.Error(ex);

        if (Debugger.DebuggingIsActive && debugger != null)
          debugger.Information("ExceptionHandling returning");

        return;
      }
      finally
      {
        // Stops member debugging on both the normal and the exception path, balancing the start at
        // the top of the method.
        if (Debugger.DebuggingIsActive)
        {
          if (debugger != null)
          {
            debugger.StopMemberDebugging();
          }
        }
      }
    }

    /// <summary>
    /// Writes every setting back in the formats the load method parses; an exception is logged and
    /// swallowed.
    /// </summary>
    [MethodName("SIP_SaveConfigToRegistry")]
    internal void SaveConfigToRegistry()
    {
      IDebugger debugger = null;
      if (Debugger.DebuggingIsActive)
        debugger = Debugger.UserDebugger.StartMemberDebugging("SIP_SaveConfigToRegistry", null);

      try
      {
        // Built before the key is opened, so the settings are logged even if writing fails.
        string contentstr = Username + ", "
          + AuthRegisterName + ", "
          + "********" + ", "
          + Domain + ", "
          + Proxy + ", "
          + TransportTypeValue + ", "
          + SRTPModeValue + ", "
          + AutoDetectNAT.ToString() + ", "
          + NatTraversalTypeValue + ", "
          + StunServer;
        if (Debugger.DebuggingIsActive && debugger != null)
          debugger.Information(contentstr);

        // Opened writable; when the key does not exist nothing is created and nothing is saved.
        RegistryKey rk = Registry.CurrentUser.OpenSubKey(CallController.ApplicationRegistryRoot(), true);
        if (rk != null)
        {
          rk.SetValue("SipClientUsername", Username);
          rk.SetValue("SipClientPassword", Password);
          rk.SetValue("SipClientDomain", Domain);
          rk.SetValue("SipClientOutboundProxy", Proxy);
          // Booleans are written through their ToString form, True or False, which bool.TryParse
          // reads back without regard to case.
          rk.SetValue("SipClientRegisterDomain", RegisterDomain);
          rk.SetValue("SipClientUseDomain", UseDomain);
          rk.SetValue("SipClientUseProxyAddress", UseProxyAddress);
          rk.SetValue("alwaysRecord", AlwaysRecord);
          rk.SetValue("SipClientTransportType", TransportTypeValue.ToString());
          rk.SetValue("SipClientSRTPMode", SRTPModeValue.ToString());


          // A null device leaves the previously stored name in place, so the next load falls back
          // to that name rather than the default device.
          if (Microphone != null)
          {
            rk.SetValue("SipClientMicrophone", Microphone.ProductName.ToString());
          }
          if (Speaker != null)
          {
            rk.SetValue("SipClientSpeaker", Speaker.ProductName.ToString());
          }
          rk.SetValue("SipClientRegisterName", AuthRegisterName);
          rk.SetValue("SipClientAutoDetectNAT", AutoDetectNAT);
          rk.SetValue("SipClientNATTraversal", NatTraversalTypeValue.ToString());
          rk.SetValue("SipClientSTUNServer", StunServer);
          rk.SetValue("SipClientSTUNServerUsername", StunServerUsername);
          rk.SetValue("SipClientSTUNServerPassword", StunServerPassword);
          rk.SetValue("SipClientSipServerPort", SipServerPort);
          rk.SetValue("SipClientRTPPortMin", RTPPortMin);
          rk.SetValue("SipClientRTPPortMax", RTPPortMax);
          // Unlike the ports, the renew interval is written as text; loading parses both forms the
          // same way.
          rk.SetValue("SipClientRenewFreq", RenewFreq.ToString());

          string customstring = string.Empty;
          // Reading Audiocodecs here creates a softphone if the list is not cached yet, so saving
          // can trigger codec discovery.
          foreach (CodecInfo codec in this.Audiocodecs)
          {
            // For example, codec N with payload type 8 enabled gives N|8|True; and the entries are
            // concatenated with no separator beyond their trailing semicolons.
            string codecstring = codec.CodecName + "|" + codec.PayloadType + "|" + codec.Enabled.ToString() + ";";
            customstring = customstring + codecstring;
          }
          rk.SetValue("SipClientAudioCodecs", customstring);
        }

        if (Debugger.DebuggingIsActive && debugger != null)
          debugger.Information("finished");

        return;
      }
      catch (Exception ex)
      {
        // As in loading, failures are only logged while debugging is active, and the method
        // returns normally.
        if (Debugger.DebuggingIsActive && debugger != null)
          debugger.Error(ex);

        if (Debugger.DebuggingIsActive && debugger != null)
          debugger.Information("ExceptionHandling returning");

        return;
      }
      finally
      {
        if (Debugger.DebuggingIsActive)
        {
          if (debugger != null)
          {
            debugger.StopMemberDebugging();
          }
        }
      }
    }
  }
}
