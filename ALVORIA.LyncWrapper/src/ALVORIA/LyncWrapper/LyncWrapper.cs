/*
 * Connects a running Lync client to the host's line-plugin interface, so the host can place,
 * answer, drop, transfer and watch Lync audio conversations as numbered calls. Initialize caches
 * the client, its managers and the user's own URI, then attaches ConversationAdded and
 * ConversationRemoved; a 60-second timer retries it, and it runs again when the client signs in.
 * Those two handlers and the call methods share the conversations table, keyed by call id, and the
 * single ActiveConversation, and they report every change to the host through AppNewCall,
 * OnCallStateEvent and OnCallStateInfoEvent. Each call id is extensionStartHandle plus a counter
 * that only grows. A call asked for before sign-in waits in pendingCall until the SignedIn state
 * change places it or a two-minute timer reports it as failed.
 */
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;
using Microsoft.Lync.Model.Conversation.AudioVideo;
using Microsoft.Lync.Model.Extensibility;
using ALVORIA.CrmDataProvider.PerfectCoding;
using ALVORIA.PluginInterfaces.Interfaces;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Timer = System.Timers.Timer;

namespace ALVORIA.LyncWrapper
{
   /// <summary>
   /// The main class that  builds the interface between the DorroNo, 
   /// PMC application, and Lync. 
   /// </summary>
   /// <remarks>
   /// You must install Lync and the Lync SDK for this class to function properly.
   /// </remarks>
   public class LyncWrapper : ILinePlugin
   {
      /// <summary>
      /// Delegate used to hold a call that is placed once the Lync client is signed in.
      /// </summary>
      /// <param name="target">The target to call.</param>
      /// <returns><c>true</c> if the call could be started.</returns>
      private delegate bool PendingCallHandler(string target);

      #region Fields
      /// <summary>
      /// Path of the loaded assembly, read when the object is built. PluginLocation reads it again
      /// only after a caller sets it to null or empty, and PluginSettings writes it as the first
      /// field.
      /// </summary>
      private string pluginLocation = Assembly.GetExecutingAssembly().Location;

      /// <summary>
      /// When true, Initialize returns false at once without touching the client and leaves the
      /// retry timer off. PluginSettings stores it as the third field.
      /// </summary>
      private bool disabled;
      private string logFileLocation = string.Empty;
      /// <summary>
      /// Initialize fills this with the client-not-found text whenever it cannot link to the
      /// client. Nothing in this class clears it after a later success, so the host may read a
      /// reason left by an earlier attempt.
      /// </summary>
      private string pluginFailedReason = string.Empty;
      /// <summary>
      /// Host controller shared by the call paths. MakeCall stores on it the extension digits it
      /// splits from a number, OnCallStateEventMethod sends and clears them, and MakeCallInternal
      /// asks it for the minimum number length.
      /// </summary>
      private IKDTeleHandler controller;
      /// <summary>
      /// Base for call ids: each new id is this value plus currentCallHandle after the counter's
      /// increment, so with the counter at 0 the first call gets 524289. It is also the lower bound
      /// that CallHandleIsValid accepts.
      /// </summary>
      private int extensionStartHandle = 524288;
      /// <summary>
      /// Inclusive upper bound, read only by CallHandleIsValid. With both defaults the accepted
      /// range holds 655359 - 524288 + 1 = 131072 ids.
      /// </summary>
      private int extensionEndHandle = 655359;
      /// <summary>
      /// The signed-in user's own URI, copied from Self by Initialize once the client is signed in.
      /// The conversation handlers compare participant URIs with it to tell the user from the other
      /// side. It stays empty until the first successful Initialize.
      /// </summary>
      private string myContactUri = string.Empty;
      /// <summary>
      /// Fourth field of PluginSettings; this class only stores and returns it.
      /// </summary>
      private bool isDefaultInterface;

      // Describes the current state of the wrapper.
      string status = "TBD";

      // main Lync objects
      // Lync client
      private LyncClient lyncClient = null;
      /// <summary>
      /// Initialize caches the manager, the contact manager and Self only when the client is
      /// SignedIn, and ShutDown sets them to null. MakeCallInternal, MakeThridPartyCall,
      /// TransferCallBlind and GetPresenceInfo use contactManager directly, so they work only after
      /// a successful Initialize.
      /// </summary>
      private ConversationManager conversationManager;
      private ContactManager contactManager;
      private Self self;
      // Lync Automation
      private Automation auto;

      /// <summary>
      /// Counter behind call ids. CreateNewLyncConversation, MakeCallInternal, MakeThridPartyCall
      /// and MockFailedOutgoingCall each raise it by one before use, and nothing resets it, so each
      /// new call in this object's life gets a new id. ILinePlugin.CallHandle returns this raw
      /// counter, not the full id.
      /// </summary>
      private int currentCallHandle;
      // A collection that stores the conversations that are in the conversation manager of Lync.
      private Dictionary<int, LyncConversation> conversations = new Dictionary<int, LyncConversation>();
      // master conversation of active call
      private LyncConversation activeConversation;
      // Timer to initialize the Lync Client.
      private Timer initTimer;
      // Timer that gives up on a call that waits for the Lync Client to sign in.
      private Timer retryTimer;
      // Call waiting for the Lync Client to sign in, and its target.
      private PendingCallHandler pendingCall;
      /// <summary>
      /// Target held with pendingCall. lyncClient_StateChanged places the held call only when this
      /// differs from the empty string, and the time-out path sets it to null.
      /// </summary>
      private string pendingCallTarget = string.Empty;

      /// <summary>
      /// Helper built in the constructor with this wrapper as its argument. GetEventHelper hands it
      /// out and SetEventHelper replaces it.
      /// </summary>
      private RegistrySettings registrySettings;

      // This is a pointer to a stream that stores the Lync image.
      private Stream eLyncImageStream;
      /// <summary>
      /// Position of the plugin's picture in a host image list; this class only stores and returns
      /// it.
      /// </summary>
      private int imageListOffset;

      private bool isCallingOut;
      private bool isReadyToExecuteConsultativeTransfer;
      private bool isChat2013Enabled;
      /// <summary>
      /// Starts true. PluginSettings writes it as the fifth field; when that field is missing or is
      /// not a Boolean, the setter keeps the current value.
      /// </summary>
      private bool isChat2010Enabled = true;

      #endregion

      #region Constructor
      /// <summary>
      /// Default constructor that initialize the plug-in and creates a timer for 
      /// detecting the Lync Client.
      /// </summary>
      /// <param name="inCallController">The controller item for the DorroNo system.</param>
      /// <param name="inLocalAreaCode">The local area code.</param>
      public LyncWrapper(IKDTeleHandler inCallController, string inLocalAreaCode)
      {
         // Set the default extension for lync.
         CallController = inCallController;

         // Set the default disabled and default interface values to false.
         disabled = false;
         isDefaultInterface = false;

         // The registry helper receives this wrapper. GetEventHelper returns this instance unless
         // SetEventHelper replaces it.
         registrySettings = new RegistrySettings(this);

         // There is no active conversation yet.
         ActiveConversation = null;

         // Set up a timer to check to see if the Lync client is present every 60 seconds.
         initTimer = new Timer(60000);
         // The timer is built switched off, and only a failed Initialize turns it on, so retries
         // begin only after the host's first Initialize has failed. AutoReset keeps its default,
         // so once on, the timer ticks every 60 seconds until Initialize switches it off.
         initTimer.Enabled = false;
         // A System.Timers.Timer without a synchronizing object raises Elapsed on a thread-pool
         // thread, so Initialize can run there at the same time as calls from the host.
         initTimer.Elapsed += OnInitializeTimer;
      }
      #endregion

      #region Events

      /// <summary>
      /// Used to let the host process a number before it is dialed.
      /// </summary>
      public event PluginNumberProcessing BeforeDial;

      /// <summary>
      /// Used to request localized strings from the host.
      /// </summary>
      public event LocalizedStringRequest OnTranslationRequest;

      /// <summary>
      /// Used for notifying the connection plugin of any new phone calls.
      /// </summary>
      public event NewCallEventHandler AppNewCall;

      /// <summary>
      /// Used for notifying the connection plugin of a change in the call state.
      /// </summary>
      public event CallStateEventHandler OnCallStateEvent;

      /// <summary>
      /// Used for notifying the connection plugin of changes in the Lync call state.
      /// </summary>
      public event CallStateInfoEventHandler OnCallStateInfoEvent;

      /// <summary>
      /// This event is used to report when an error has occurred to the ILineWrapper interface.
      /// </summary>
      public event WrapperErrorEventHandler OnError;

      /// <summary>
      /// This event is used to log messages, warnings, and errors to the ILineWrapper interface.
      /// </summary>
      public event LogEventHandler OnLog;

      /// <summary>
      /// This event is used when error messages and other notifications need to be shared with the ILineWrapper interface.
      /// </summary>
      public event NotifyEventHandler OnUserNotify;

      /// <summary>
      /// Used for notifying the connection plugin of plugin state changes.
      /// </summary>
      public event PluginStateChangedEventHandler OnPluginStateChanged;

      /// <summary>
      /// Used for notifying the connection plugin of a change in the default interface.
      /// </summary>
      public event DefaultPluginChangedEventHandler OnDefaultPluginChanged;

      /// <summary>
      /// Used for notifying the Lync controller when Lync has notify of a call recording ending.
      /// </summary>
      public event CallRecordingHandler CallRecordingEndedEvent;
      #endregion

      #region Plugin Management Properties

      /// <summary>
      /// Object used to control the DorroNo daughter boards.
      /// </summary>
      public IKDTeleHandler CallController
      {
         get
         {
            return controller;
         }
         set
         {
            controller = value;
         }
      }

      /// <summary>
      /// The conversation that is currently handled by the plugin.
      /// </summary>
      private LyncConversation ActiveConversation
      {
         get
         {
            return activeConversation;
         }
         set
         {
            activeConversation = value;
         }
      }

      /// <summary>
      /// The Lync client.  The client is looked up the first time it is needed.
      /// </summary>
      public LyncClient LyncClient
      {
         get
         {
            // Lazy lookup: the getter calls GetClient and, if that throws, calls it once more
            // inside the catch. Only when both attempts fail is the error traced and null
            // returned. A null result leaves the field null, so the next read tries again. Code
            // that reads the lyncClient field directly never starts this lookup.
            if (lyncClient == null)
            {
               try
               {
                  lyncClient = LyncClient.GetClient();
                  status = ResourceTextLookup.LookupText(-444486373);
               }
               catch
               {
                  try
                  {
                     lyncClient = LyncClient.GetClient();
                     status = ResourceTextLookup.LookupText(-444486373);
                  }
                  catch (Exception ex)
                  {
                     IDebugger debug = null;
                     if (Debugger.DebuggingIsActive)
                     {
                        // A debugger session is opened only while debugging is active; otherwise
                        // the second failure is dropped silently and the caller sees only null.
                        debug = Debugger.UserDebugger.StartMemberDebugging(ResourceTextLookup.LookupText(-444486392) + ex.Message, null);
                     }
                     if (debug != null)
                     {
                        debug.Error(ResourceTextLookup.LookupText(-444486351), ex);
                     }
                     return null;
                  }
               }
            }
            // Once set, the cached client is returned without any check of its state. ShutDown
            // clears it, and the next read then looks the client up again.
            return lyncClient;
         }
      }

      /// <summary>
      /// Returns the registry settings helper, creating one if needed.
      /// </summary>
      internal RegistrySettings GetEventHelper()
      {
         if (registrySettings == null)
         {
            // A helper without an owner is created only when the field is null. That happens only
            // after SetEventHelper(null), because the constructor always sets one.
            registrySettings = new RegistrySettings();
         }
         return registrySettings;
      }

      /// <summary>
      /// Sets the registry settings helper.
      /// </summary>
      internal void SetEventHelper(RegistrySettings value)
      {
         registrySettings = value;
      }
      #endregion

      #region Object Management Properties

      /// <summary>
      /// This property controls the disabled state of the Lync object.  When the value is true, the Lync plug-in stops responding
      /// to calls.
      /// </summary>
      public bool Disabled
      {
         get
         {
            return disabled;
         }
         set
         {
            disabled = value;
         }
      }

      /// <summary>
      /// This string points to the last log file used.  It may not be the current log file.
      /// </summary>
      public string LogFileLocation
      {
         get
         {
            return logFileLocation;
         }
         set
         {
            logFileLocation = value;
         }
      }

      /// <summary>
      /// This function retrieves a reference to the icon used for the plugin.
      /// </summary>
      public Icon Icon
      {
         get
         {
				// Each read builds a new bitmap and icon handle from the cached stream. The handle is
				// copied into an owned icon and then destroyed.
				using (Image sourceImage = LyncImage)
				using (Bitmap iconBitmap = new Bitmap(sourceImage))
				{
					IntPtr iconHandle = iconBitmap.GetHicon();
					// Icon.FromHandle does not take ownership of the handle, so the clone is what
					// stays valid after DestroyIcon below. Every read builds a new Icon, which the
					// caller owns and should dispose.
					Icon ownedIcon = (Icon)Icon.FromHandle(iconHandle).Clone();
					DestroyIcon(iconHandle);
					return ownedIcon;
				}
         }
      }

      /// <summary>
      /// Frees the unmanaged icon handle that Bitmap.GetHicon creates. Without this call, each read
      /// of Icon would leave one handle behind.
      /// </summary>
      [System.Runtime.InteropServices.DllImport("user32.dll")]
      private static extern bool DestroyIcon(IntPtr hIcon);

		/// <summary>
		/// This property returns an Image object containing the image for the plugin.
		/// </summary>
      public Image LyncImage
      {
         get
         {
            // The resource stream is opened on first use and kept open for the object's lifetime.
            // If no resource has this name, GetManifestResourceStream returns null and setting
            // Position below throws.
            if (eLyncImageStream == null)
            {
               eLyncImageStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ALVORIA.LyncWrapper.Images.lync2013_32.ico");
            }
            // Each read decodes the same stream from its start, so it must be rewound first.
            // Without this, a second read would begin at the end of the stream and fail.
            eLyncImageStream.Position = 0;
            using (Image sourceImage = Image.FromStream(eLyncImageStream))
            {
               // The decoded image is disposed when the using block ends, so an independent 16 by
               // 16 copy is returned. Each read gives the caller a new bitmap, and the Icon getter
               // disposes its copy after use.
               return new Bitmap(sourceImage, new Size(16, 16));
            }
         }
      }

      /// <summary>
      /// This property is used to determine if the wrapper is placing a call out.
      /// </summary>
      public bool IsCallingOut
      {
         get
         {
            return isCallingOut;
         }
         set
         {
            isCallingOut = value;
         }
      }

      /// <summary>
      /// For describing the wrapper.
      /// </summary>
      string ILinePlugin.CurrentState
      {
         get
         {
            // The status text changes as Initialize and the LyncClient getter move through their
            // steps. For example it reads Still Looking while the client cannot be found, Running
            // once it is found, and Shut Down when it is not signed in.
            return status;
         }
      }

      /// <summary>
      /// Settings required for this plugin.
      /// </summary>
      public string PluginSettings
      {
         get
         {
            // Joins five fields with '|' in the order the setter reads them. Boolean.ToString
            // writes True or False, which Boolean.Parse reads back.
            return PluginLocation + "|" + PluginTypeName + "|" + Disabled + "|" + IsDefaultInterface + "|" + IsChat2010Enabled;
         }
         set
         {
            // The settings string is "location|type|disabled|default|chat2010". An example is
            // "C:\p.dll|ALVORIA.LyncWrapper.LyncWrapper|False|True|True". Empty fields are
            // dropped, so an empty location shifts every later index down by one.
            string[] settings = value.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

            // Only fields 2 to 4 are read back; location and type name are ignored. With fewer
            // than four fields these indexes throw IndexOutOfRangeException. A field that is not
            // True or False makes Boolean.Parse throw FormatException. Both exceptions reach the
            // caller.
            Disabled = Boolean.Parse(settings[2]);
            IsDefaultInterface = Boolean.Parse(settings[3]);

            // The fifth field is optional. With only four fields, or with a bad value, the
            // exception is swallowed and IsChat2010Enabled keeps its value.
            try
            {
               IsChat2010Enabled = Boolean.Parse(settings[4]);
            }
            catch
            {
            }
         }
      }

      /// <summary>
      /// Location of the plugin.
      /// </summary>
      /// <remarks>
      /// <para>This function locates the plugin by using the executing assembly, and the assembly's location.</para>
      /// <para>This function also sets the value for the location value, so that the plugin is only looked up once.</para>
      /// </remarks>
      public string PluginLocation
      {
         get
         {
            // Recovers the path when a caller has set it to null or empty, so the settings string
            // never starts with a blank location from here.
            if (string.IsNullOrEmpty(pluginLocation))
            {
               pluginLocation = Assembly.GetExecutingAssembly().Location;
            }

            return pluginLocation;
         }
         set
         {
            pluginLocation = value;
         }
      }

      /// <summary>
      /// The plugin type name.
      /// </summary>
      /// <remarks>
      /// This value is used to create a new instance of this plugin, so that the configuration object can use
      /// it to reference software in this objects assembly that has not been loaded into the current domain.
      /// </remarks>
      public string PluginTypeName
      {
         get
         {
            // Always the full name of the runtime type, which for a subclass is the subclass. The
            // setter ignores its value, so a settings string cannot change it.
            return GetType().FullName;
         }
         set
         {
         }
      }

      /// <summary>
      /// This property sets the offset into the image list for the icon.
      /// </summary>
      public int ImageListOffset
      {
         get
         {
            return imageListOffset;
         }
         set
         {
            imageListOffset = value;
         }
      }

      /// <summary>
      /// Determines if call is active.
      /// </summary>
      bool ILinePlugin.CallActive
      {
         get
         {
            // Any set ActiveConversation counts as a call. This includes an outgoing call that has
            // not been answered and a consultation call made by MakeThridPartyCall.
            return ActiveConversation != null;
         }
      }

      /// <summary>
      /// Call handle currently tracked by Lyn plugin.
      /// </summary>
      int ILinePlugin.CallHandle
      {
         get
         {
            // This is the bare counter. The full id of the newest call is this value plus
            // MinimumCallHandleValue, which is how DropCall rebuilds it.
            return currentCallHandle;
         }
      }

      /// <summary>
      /// A minimum handle value.
      /// </summary>
      public int MinimumCallHandleValue
      {
         get
         {
            // Changing the base only affects ids made afterwards; calls already in the table keep
            // their ids.
            return extensionStartHandle;
         }
         set
         {
            extensionStartHandle = value;
         }
      }

      /// <summary>
      /// A maximum handle value.
      /// </summary>
      public int MaximumCallHandleValue
      {
         get
         {
            return extensionEndHandle;
         }
         set
         {
            extensionEndHandle = value;
         }
      }

      #endregion

      #region General Plugin Interface Events
      /// <summary>
      /// This function initializes the plugin on the client side.
      /// </summary>
      /// <param name="param">Any parameters that need to be sent to the plugin for initialization.</param>
      /// <returns><c>true</c> when the client is signed in and linked, otherwise <c>false</c>.</returns>
      /// <exception cref="System.Exception">When an exception occurs, this function sends an exception to the caller.</exception>
      /// <remarks>
      /// This function manages the initialization of the Lync client.  LyncClient is a singleton, so this function only initializes
      /// one instance of LyncClient.  
      /// 
      /// <para>If the initialization fails, the function preps the DorroNo portion of the plugin for a later attempt, then returns </para>
      /// 
      /// After the function has started the Lync client, it sets a handler for detecting changes to the conversation manager.  
      /// </remarks>
      [MethodName("Initialize")]
      public bool Initialize(object[] param)
      {
         // Each traced method follows this pattern. A debugger session is opened only while
         // debugging is active, every trace line checks both the flag and the session, and the
         // finally block closes the session with the text held in end.
         IDebugger debug = null;
         if (Debugger.DebuggingIsActive)
         {
            debug = Debugger.UserDebugger.StartMemberDebugging();
         }

         // The retry timer is switched off first, so OnInitializeTimer, which checks Enabled,
         // skips ticks that arrive while this runs. Each failure path below switches it back on,
         // and success leaves it off.
         initTimer.Enabled = false;
         bool retVal;
         // Closing text for the trace session; it is replaced by the return value when tracing is
         // on.
         string end = ResourceTextLookup.LookupText(-444488969);
         retVal = false;
         try
         {
            // A disabled plugin returns false and leaves the timer off, so no retry happens until
            // something calls Initialize again.
            if (Disabled)
            {
               retVal = false;
            }
            else
            {
               // Try to get the Lync Client
               try
               {
                  // Finding the client, starting it and attaching StateChanged happen only while
                  // no client is cached. After ShutDown clears lyncClient, this block runs again
                  // and the LyncClient property looks the client up anew.
                  if (lyncClient == null)
                  {
                     if (Debugger.DebuggingIsActive && debug != null)
                     {
                        debug.Information("About to call lLync Client getClient().");
                     }

                     // Is Lync running?
                     if (LyncClient != null)
                     {
                        // BeginInitialize is called only for an Uninitialized client. The two
                        // branches do the same work and differ only in the InSuppressedMode test,
                        // so together they cover every Uninitialized client. Other states skip
                        // straight to the handler setup. Completion is delivered to
                        // lyncClient_InitializeCompleted.
                        if (LyncClient.InSuppressedMode && LyncClient.State == ClientState.Uninitialized)
                        {
                           // Try to log in.  If we end up with an error during login, do something with it.  
                           try
                           {
                              status = "BeginInitialize(1)";
                              LyncClient.BeginInitialize(lyncClient_InitializeCompleted, null);
                           }
                           catch (LyncClientException lce)
                           {
                              status = "BeginInitialize(!2)";
                              if (OnUserNotify != null)
                              {
                                 OnUserNotify(this, GlobalLocalizedValues.LyncClientNotInitializable, true);
                              }
                              if (Debugger.DebuggingIsActive && debug != null)
                              {
                                 debug.Error("Lync Client Not Initialized", lce);
                              }

                              retVal = false;
                           }
                           catch (SystemException ex)
                           {
                              // If ExceptionClassifier treats a system exception as expected, it
                              // is only traced and this attempt carries on. Any other is rethrown
                              // and lands in the catch that ends the linking block, which reports
                              // it and turns the retry timer on.
                              if (ExceptionClassifier.IsExpectedException(ex))
                              {
                                 if (Debugger.DebuggingIsActive && debug != null)
                                 {
                                    debug.Error("Lync Initialzation terminated due to thread abort", ex);
                                 }
                              }
                              else
                              {
                                 throw;
                              }
                           }
                        }
                        else if (!LyncClient.InSuppressedMode && LyncClient.State == ClientState.Uninitialized)
                        {
                           // Same start-up as the suppressed-mode branch above, for a client that
                           // is not in suppressed mode.
                           try
                           {
                              status = "BeginInitialize(1)";
                              LyncClient.BeginInitialize(lyncClient_InitializeCompleted, null);
                           }
                           catch (LyncClientException lce)
                           {
                              status = "BeginInitialize(!2)";
                              if (OnUserNotify != null)
                              {
                                 OnUserNotify(this, GlobalLocalizedValues.LyncClientNotInitializable, true);
                              }
                              if (Debugger.DebuggingIsActive && debug != null)
                              {
                                 debug.Error("Lync Client Not Initialized", lce);
                              }

                              retVal = false;
                           }
                           catch (SystemException ex)
                           {
                              if (ExceptionClassifier.IsExpectedException(ex))
                              {
                                 if (Debugger.DebuggingIsActive && debug != null)
                                 {
                                    debug.Error("Lync Initialzation terminated due to thread abort", ex);
                                 }
                              }
                              else
                              {
                                 throw;
                              }
                           }
                        }

                        if (Debugger.DebuggingIsActive && debug != null)
                        {
                           debug.Information("Setting up handlers");
                        }

                        // Stop the timer and fire off the new event handlers.
                        initTimer.Enabled = false;
                        // StateChanged is removed before being added, so it stays attached only once.
                        // This branch runs only while no client is cached.
                        LyncClient.StateChanged -= lyncClient_StateChanged;
                        LyncClient.StateChanged += lyncClient_StateChanged;
                     }
                     else
                     {
                        // Cannot find the Lync Client.
                        status = "Still Looking";
                        if (OnUserNotify != null)
                        {
                           OnUserNotify(this, GlobalLocalizedValues.LyncClientNotFound, true);
                        }

                        // The reason is kept for the host and the timer is turned on, so
                        // OnInitializeTimer tries again after 60 seconds. This return skips the
                        // status checks below.
                        PluginFailedReason = GlobalLocalizedValues.LyncClientNotFound;
                        initTimer.Enabled = true;
                        return false;
                     }
                  }

                  if (Debugger.DebuggingIsActive && debug != null)
                  {
                     debug.Information("Checking LYnc Client");
                  }

                  // Reached both when the client was just found and when it was already cached;
                  // from here on, LyncClient is the cached object.
                  status = "Running";
                  // If the client is present but not yet SignedIn, including one still finishing
                  // BeginInitialize, ShutDown drops it and the timer is turned on. Because
                  // lyncClient is then null, the later SignedIn state change calls Initialize
                  // again and completes the link.
                  if (LyncClient.State != ClientState.SignedIn)
                  {
                     if (OnUserNotify != null)
                     {
                        // This notice reads the lyncClient field, which the LyncClient property
                        // has just filled.
                        OnUserNotify(this, "The Lync Client state is " + lyncClient.State + " and is not signed in.", true);
                     }

                     status = "Shut Down";
                     ShutDown();
                     initTimer.Enabled = true;
                     retVal = false;
                  }
                  else
                  {
                     if (Debugger.DebuggingIsActive && debug != null)
                     {
                        debug.Information("Sanity Check");
                     }
                     // Everything the call paths need is cached in one step. The user's URI is
                     // taken from Self.Contact for the participant checks in the conversation
                     // handlers.
                     conversationManager = LyncClient.ConversationManager;
                     contactManager = LyncClient.ContactManager;
                     self = LyncClient.Self;
                     auto = LyncClient.GetAutomation();
                     myContactUri = self.Contact.Uri.ToString();

                     // This would take place if the Lync Client was already present and initialized when
                     // the constructor for this client was started.
                     initTimer.Enabled = false;

                     status = "Part Two";
                     // Handlers are removed before being added, so repeated successful calls keep
                     // one subscription each. Any error while removing is ignored so that the
                     // adding below still runs.
                     try
                     {
                        if (Debugger.DebuggingIsActive && debug != null)
                        {
                           debug.Information("ConModD");
                        }
                        LyncClient.ConversationManager.ConversationAdded -= ConversationManager_ConversationAdded;
                        LyncClient.ConversationManager.ConversationRemoved -= ConversationManager_ConversationRemoved;
                     }
                     catch
                     {
                     }

                     if (Debugger.DebuggingIsActive && debug != null)
                     {
                        debug.Information("ConModR");
                     }

                     // lyncClient_InitializeCompleted attaches the same two handlers. Both places
                     // remove before adding, so the handlers are not doubled whichever runs last.
                     LyncClient.ConversationManager.ConversationAdded += ConversationManager_ConversationAdded;
                     LyncClient.ConversationManager.ConversationRemoved += ConversationManager_ConversationRemoved;
                     retVal = true;
                  }
               }
               catch (Exception ex)
               {
                  // Any failure in the linking block, including system exceptions rethrown above,
                  // is reported and recorded as client not found. The timer then retries, and the
                  // method returns false.
                  status = "Cannot initialize link with Lync Client.";
                  if (OnUserNotify != null)
                  {
                     OnUserNotify(this, GlobalLocalizedValues.LyncClientException, true);
                  }

                  if (Debugger.DebuggingIsActive && debug != null)
                  {
                     debug.Error("Cannot initialize link with Lync Client.", ex);
                  }

                  PluginFailedReason = GlobalLocalizedValues.LyncClientNotFound;
                  initTimer.Enabled = true;
                  retVal = false;
               }
            }

            // The return value is true only when the client is signed in and linked.
            if (Debugger.DebuggingIsActive && debug != null)
            {
               end = "Return Value:" + retVal;
            }
            return retVal;
         }
         catch (Exception ex)
         {
            // Reached only by exceptions raised outside the linking block, such as from a host
            // OnUserNotify handler called in the catch above. When tracing, the exception and its
            // inner chain are logged and a new exception is thrown. Otherwise it is rethrown only
            // when Debugger.ThrowOnException is set, and false is returned.
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Error(ex);
               Exception innerException = ex.InnerException;
               while (innerException != null)
               {
                  debug.InnerError(innerException);
                  innerException = innerException.InnerException;
               }
               debug.LastException = ex;
               throw new Exception("Lync Client Not Available", innerException);
            }

            if (Debugger.ThrowOnException)
            {
               throw ex;
            }
            if (Debugger.DebuggingIsActive && debug != null)
            {
               end = "Return Value:" + false;
            }

            return false;
         }
         finally
         {
            // Runs on every exit, including the early return after the client was not found, so
            // each session that was opened is closed.
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.StopMemberDebugging(end);
            }
         }
      }

      /// <summary>
      /// This function is called when the Lync client has initialized, and sets up the notification
      /// handlers for Lync conversations.
      /// </summary>
      /// <param name="result">The result value for the Lync client.</param>
      /// <remarks>
      /// This function assumes that the Lync client exists.
      /// </remarks>
      [MethodName("LyncClientInitialized")]
      private void lyncClient_InitializeCompleted(IAsyncResult result)
      {
         // Completion callback for BeginInitialize. It only attaches the conversation handlers;
         // Initialize caches the managers, Self and the user's URI once the client reports
         // SignedIn.
         IDebugger debug = null;
         if (Debugger.DebuggingIsActive)
         {
            debug = Debugger.UserDebugger.StartMemberDebugging();
         }

         try
         {
            try
            {
               if (Debugger.DebuggingIsActive && debug != null)
               {
                  debug.Information("ConModD");
               }
               // This uses the lazy LyncClient property, so it still reaches the client if
               // ShutDown cleared the field before the callback ran.
               LyncClient.ConversationManager.ConversationAdded -= ConversationManager_ConversationAdded;
               LyncClient.ConversationManager.ConversationRemoved -= ConversationManager_ConversationRemoved;
            }
            catch
            {
            }

            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Information("ConModR");
            }
            LyncClient.ConversationManager.ConversationAdded += ConversationManager_ConversationAdded;
            LyncClient.ConversationManager.ConversationRemoved += ConversationManager_ConversationRemoved;

            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Information("Event Handler End");
            }
         }
         catch (Exception ex)
         {
            // Errors here are traced. When Debugger.ThrowOnException is set they are rethrown from
            // the callback; otherwise the callback ends quietly.
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Error(ex);
               Exception innerException = ex.InnerException;
               while (innerException != null)
               {
                  debug.InnerError(innerException);
                  innerException = innerException.InnerException;
               }
               debug.LastException = ex;
            }

            if (Debugger.ThrowOnException)
            {
               throw ex;
            }
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Information("Event Handler End");
            }
         }
         finally
         {
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.StopMemberDebugging();
            }
         }
      }


      /// <summary>
      /// This function is called when the state of the <see cref="lyncClient"/> object is changed.
      /// </summary>
      /// <param name="sender">The object raising the state change event.</param>
      /// <param name="eventData">The event data for this method.  This data identifies the new state, and the previous state.</param>
      /// <exception cref="System.Exception">When errors occur, this exception is thrown.</exception>
      /// <remarks>
      /// This function handles the state changes when the state of the Lync client is changed.
      /// If the state is <see cref="ClientState.SignedIn"/>, the function
      /// calls the initialize function to check if we need to start the plugin.  If the state
      /// is <see cref="ClientState.Invalid"/>, <see cref="ClientState.SigningOut"/>, <see cref="ClientState.SignedOut"/>, or
      /// <see cref="ClientState.ShuttingDown"/>, the function shuts down.
      /// </remarks>
      [MethodName("lyncClient_StateChanged")]
      private void lyncClient_StateChanged(object sender, ClientStateChangedEventArgs eventData)
      {
         IDebugger debug = null;
         if (Debugger.DebuggingIsActive)
         {
            debug = Debugger.UserDebugger.StartMemberDebugging();
         }

         try
         {
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Information("Changed from [" + eventData.OldState.ToString() + "] to Lync client [" + eventData.NewState.ToString());
            }
            // Only SignedIn, Invalid and the three leaving states change plugin state. Every other
            // state, such as signing in, just produces a notice.
            if (eventData.NewState == ClientState.SignedIn)
            {
               if (OnUserNotify != null)
               {
                  OnUserNotify(this, GlobalLocalizedValues.LyncClientSignedIn, false);
               }

               // If the client state is signed in, and the value of the lyncClient variable
               // is null, it tries to bootstrap the entire plugin.
               if (lyncClient == null)
               {
                  if (Debugger.DebuggingIsActive && debug != null)
                  {
                     debug.Information("ShutDown and Reconnect");
                  }

                  // Runs Initialize on the event's thread. Now that the client is SignedIn,
                  // Initialize finds it through the LyncClient property, caches the managers and
                  // attaches the conversation handlers, returning true when all of that succeeds.
                  bool state = Initialize(null);
                  if (Debugger.DebuggingIsActive && debug != null)
                  {
                     debug.Information("Status:" + state);
                  }

                  // If the initialize succeeds, then the entire software stack is started.
                  if (state)
                  {
                     // The host is told the plugin changed, so it can read PluginReady again,
                     // which is now true. The retry timer is switched off, matching what
                     // Initialize did on success.
                     SetContactClientState();
                     initTimer.Enabled = false;
                  }

                  // Places the call that was waiting for the client to sign in.
                  if (state && pendingCall != null && pendingCallTarget != string.Empty)
                  {
                     if (Debugger.DebuggingIsActive && debug != null)
                     {
                        debug.Information("Calling KD Tel Event Handler");
                     }
                     // MakeCall has already reshaped the held target, splitting off the extension
                     // and removing characters, so it goes straight to MakeCallInternal.
                     bool returnValue = pendingCall(pendingCallTarget);
                     if (Debugger.DebuggingIsActive && debug != null)
                     {
                        debug.Information("Return Value of the CTi Integration:" + returnValue);
                     }
                     // The held call is cleared whatever the result, so a failed attempt is not
                     // retried. retryTimer keeps running; when it fires, OnTimeElapsedEvent finds
                     // no held call and only disposes the timer.
                     pendingCall -= MakeCallInternal;
                     pendingCallTarget = string.Empty;
                     pendingCall = null;
                  }
               }
               else
               {
                  // If the client state is signed-in, and the Lync variable is not null, then the plugin
                  // is still running, and can be reconnected.
                  if (Debugger.DebuggingIsActive && debug != null)
                  {
                     debug.Information(ResourceTextLookup.LookupText(-444487978));
                  }

                  // Already linked: caches and handlers are kept, and the host is only told to
                  // refresh.
                  SetContactClientState();
               }
            }
            else if (eventData.NewState == ClientState.Invalid)
            {
               // Drops the cached client and managers and turns the timer on. With lyncClient
               // null, the next tick or SignedIn event rebuilds the link through Initialize.
               ShutDown();
               initTimer.Enabled = true;
            }
            else if (eventData.NewState == ClientState.SigningOut || eventData.NewState == ClientState.SignedOut || eventData.NewState == ClientState.ShuttingDown)
            {
               // The client is signing out or shutting down.
               ShutDown();
               // Same clean-up as the Invalid case, plus a notice that the client is shutting
               // down.
               if (OnUserNotify != null)
               {
                  OnUserNotify(this, GlobalLocalizedValues.LyncClientShutdown, false);
               }
               initTimer.Enabled = true;
            }
            else
            {
               // Other states leave the plugin as it is; the host only gets a notice naming the
               // state.
               if (OnUserNotify != null)
               {
                  OnUserNotify(this, "The software has notified that Lync is currently in state " + eventData.NewState + ".", false);
               }
            }

            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Information("Event Handler End");
            }
         }
         catch (Exception ex)
         {
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Error(ex);
               Exception innerException = ex.InnerException;
               while (innerException != null)
               {
                  debug.InnerError(innerException);
                  innerException = innerException.InnerException;
               }
               debug.LastException = ex;
            }

            if (Debugger.ThrowOnException)
            {
               throw ex;
            }
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Information("Event Handler End");
            }
         }
         finally
         {
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.StopMemberDebugging();
            }
         }
      }
      #endregion

      #region Conversation Related Functions

      /// <summary>
      /// This function is used to associate methods with the conversation events.
      /// </summary>
      /// <param name="aConversation">Conversation to set a handler function for.</param>
      private void RegisterConversationEvents(LyncConversation aConversation)
      {
         // Attaches this wrapper to one conversation's four events, so its state changes,
         // participant info and drop requests reach the host. Each call adds one more
         // subscription, and UnregisterConversationEvents removes one.
         aConversation.SignalParticipantInfoEvent += SignalParticipantInfo;
         aConversation.ConvOnCallStateEvent += OnCallStateEventMethod;
         aConversation.ConvOnCallStateInfoEvent += OnCallStateInfoEventHandlerMethod;
         aConversation.RequestDropCallEvent += InvokedDropCall;
      }

      /// <summary>
      /// This function is used to deassociate methods with the conversation events.
      /// </summary>
      /// <param name="aConversation">Conversation to set a handler function for.</param>
      private void UnregisterConversationEvents(LyncConversation aConversation)
      {
         // Removes one subscription for each of the four events. Removing a handler that was never
         // attached has no effect.
         aConversation.SignalParticipantInfoEvent -= SignalParticipantInfo;
         aConversation.ConvOnCallStateEvent -= OnCallStateEventMethod;
         aConversation.ConvOnCallStateInfoEvent -= OnCallStateInfoEventHandlerMethod;
         aConversation.RequestDropCallEvent -= InvokedDropCall;
      }

      /// <summary>
      /// This function is used to pass a call state change event to the controller.
      /// </summary>
      /// <param name="callID">The call id for the change.</param>
      /// <param name="callState">The new call state for the call.</param>
      [MethodName("OnCallStateEventMethod")]
      private void OnCallStateEventMethod(int callID, LineCallState callState)
      {
         IDebugger debug = null;
         if (Debugger.DebuggingIsActive)
         {
            debug = Debugger.UserDebugger.StartMemberDebugging();
         }

         try
         {
            // With no host handler, the change is only traced and the extension digits are not
            // sent, because that step sits inside this branch.
            if (OnCallStateEvent != null)
            {
               if (Debugger.DebuggingIsActive && debug != null)
               {
                  debug.Information("LineCallState -- > " + callState);
               }

               // The host hears the new state before any digits are sent.
               OnCallStateEvent(callID, callState);

               // When the call is connected, send the extension digits to the Lync interface.
               if (callState == LineCallState.Connected && ActiveConversation != null && !string.IsNullOrEmpty(CallController.ExtensionSequence) && ActiveConversation.avModality != null && ActiveConversation.avModality.AudioChannel != null && ActiveConversation.avModality.AudioChannel.CanInvoke(ChannelAction.SendDtmf))
               {
                  // Sends the extension digits that MakeCall split off, once the active call
                  // connects. For example, a dialled number whose extension part is 42 sends 42
                  // here. All the null and CanInvoke tests above must pass; if one fails, the
                  // digits stay stored and go out on a later Connected event.
                  AsyncCallback callback = new AsyncCallback(ActiveConversation.avModality.AudioChannel.EndSendDtmf);
                  ActiveConversation.avModality.AudioChannel.BeginSendDtmf(CallController.ExtensionSequence, callback, null);
                  // Cleared as soon as sending starts, without waiting for EndSendDtmf, so a later
                  // Connected event does not send them again.
                  CallController.ExtensionSequence = null;
               }
            }
            else
            {
               if (Debugger.DebuggingIsActive && debug != null)
               {
                  debug.Information("Handler is not set up");
               }
            }
         }
         catch (Exception ex)
         {
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Error(ex);
               Exception innerException = ex.InnerException;
               while (innerException != null)
               {
                  debug.InnerError(innerException);
                  innerException = innerException.InnerException;
               }
               debug.LastException = ex;
            }

            if (Debugger.ThrowOnException)
            {
               throw ex;
            }
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Information("Event Handler End");
            }
         }
         finally
         {
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.StopMemberDebugging();
            }
         }
      }

      /// <summary>
      /// This function is used to pass a call state info change event to the controller.
      /// </summary>
      /// <param name="callID">Call id that changed.</param>
      /// <param name="newState">State that the call changed to.</param>
      /// <param name="callerNumber">Number of the person that initiated the phone call.</param>
      /// <param name="callerFullName">Full name of the individual that initiated the phone call.</param>
      /// <param name="calleeNumber">Phone number that the original target's call was redirected to.</param>
      /// <param name="CalleeFullName">Full name of the person that the original target's call was redirected to.</param>
      /// <param name="RemoteName">Name of the remote party.</param>
      [MethodName("OnCallStateInfoEventHandlerMethod")]
      private void OnCallStateInfoEventHandlerMethod(int callID, string newState, string callerNumber, string callerFullName, string calleeNumber, string CalleeFullName, string RemoteName)
      {
         IDebugger debug = null;
         if (Debugger.DebuggingIsActive)
         {
            debug = Debugger.UserDebugger.StartMemberDebugging();
         }

         try
         {
            // Trace only: the seven values are joined with a looked-up separator.
            if (Debugger.DebuggingIsActive && debug != null)
            {
               string separator = ResourceTextLookup.LookupText(-444488249);
               debug.Information("callID:[" + callID +
                                 separator + newState +
                                 separator + callerNumber +
                                 separator + callerFullName +
                                 separator + calleeNumber +
                                 separator + CalleeFullName +
                                 separator + RemoteName +
                                 "...");
            }
            // The values from the conversation are forwarded unchanged; without a host handler
            // they are dropped.
            if (OnCallStateInfoEvent != null)
            {
               OnCallStateInfoEvent(callID, newState, callerNumber, callerFullName, calleeNumber, CalleeFullName, RemoteName);
            }
            else
            {
               if (Debugger.DebuggingIsActive && debug != null)
               {
                  debug.Information("Handler is not set up");
               }
            }
         }
         catch (Exception ex)
         {
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Error(ex);
               Exception innerException = ex.InnerException;
               while (innerException != null)
               {
                  debug.InnerError(innerException);
                  innerException = innerException.InnerException;
               }
               debug.LastException = ex;
            }

            if (Debugger.ThrowOnException)
            {
               throw ex;
            }
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Information("Event Handler End");
            }
         }
         finally
         {
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.StopMemberDebugging();
            }
         }

      }

      /// <summary>
      /// This function is used to notify the controller of the caller and callee information.
      /// </summary>
      /// <param name="aParticipant">The participant data for the conversation.</param>
      [MethodName("SignalParticipantInfo")]
      private void SignalParticipantInfo(Participant aParticipant)
      {
         IDebugger debug = null;
         if (Debugger.DebuggingIsActive)
         {
            debug = Debugger.UserDebugger.StartMemberDebugging();
         }

         try
         {
            // The URI is read only for the trace. If a participant's contact cannot be read, the
            // message stays empty instead of stopping the handler.
            if (Debugger.DebuggingIsActive && debug != null)
            {
               string debugMessage = string.Empty;
               try
               {
                  if (aParticipant != null && aParticipant.Contact != null)
                  {
                     debugMessage = aParticipant.Contact.Uri;
                  }
               }
               catch
               {
               }

               debug.Information("Notification of a changed participant.  New participant is " + debugMessage);
            }
            // Nothing is sent while no call is active. Both URIs come from the active
            // conversation, not from aParticipant, so the argument matters only for the trace.
            if (ActiveConversation != null)
            {
               // For an incoming call, the participant URI goes in the second argument and the
               // self URI in the fourth. The outgoing branch below puts its self URI second and
               // the participant URI fourth.
               if (ActiveConversation.Direction == LyncConversation.eCallDirection.Incoming)
               {
                  if (Debugger.DebuggingIsActive && debug != null)
                  {
                     debug.Information(ResourceTextLookup.LookupText(-444488437));
                  }
                  string cUri = ActiveConversation.GetParticipantURI();
                  string sUri = ActiveConversation.GetSelfURI();

                  if (Debugger.DebuggingIsActive && debug != null)
                  {
                     debug.Information("Participant:" + cUri);
                     debug.Information("Self:" + sUri);
                  }

                  if (cUri != null)
                  {
                     // A URI containing MagicStrings.NotFound is replaced by the localized no-data
                     // text. Then, when MagicStrings.Semicolon is present, only the part before
                     // the first ';' is kept, so "a;b;c" becomes "a". A null URI skips this block
                     // and is passed on as null.
                     if (cUri.Contains(MagicStrings.NotFound))
                     {
                        cUri = GlobalLocalizedValues.NoUriData;
                     }

                     if (cUri.Contains(MagicStrings.Semicolon))
                     {
                        cUri = cUri.Split(new char[] { ';' })[0];
                     }
                     if (Debugger.DebuggingIsActive && debug != null)
                     {
                        debug.Information("decoded callee uri:" + cUri);
                     }
                  }

                  if (sUri != null)
                  {
                     if (sUri.Contains(MagicStrings.NotFound))
                     {
                        sUri = GlobalLocalizedValues.NoUriData;
                     }
                     if (sUri.Contains(MagicStrings.Semicolon))
                     {
                        sUri = sUri.Split(new char[] { ';' })[0];
                     }
                     if (Debugger.DebuggingIsActive && debug != null)
                     {
                        debug.Information("decoded originating uri:" + sUri);
                     }
                  }

                  if (Debugger.DebuggingIsActive && debug != null)
                  {
                     debug.Information("Sending the conversation:" + ActiveConversation.CallID + ResourceTextLookup.LookupText(-444488249) + cUri + "Originating uri:" + sUri + "...");
                  }
                  OnCallStateInfoEvent(ActiveConversation.CallID, cUri, null, sUri, null, null, null);
               }
               else
               {
                  if (Debugger.DebuggingIsActive && debug != null)
                  {
                     debug.Information(ResourceTextLookup.LookupText(-444488465));
                  }
                  // Same clean-up as the incoming branch, applied to the self URI first and then
                  // the participant URI.
                  string targetURI = ActiveConversation.GetSelfURI();
                  string remoteURI = ActiveConversation.GetParticipantURI();

                  if (Debugger.DebuggingIsActive && debug != null)
                  {
                     debug.Information("Participant:" + targetURI);
                     debug.Information("Self:" + remoteURI);
                  }

                  if (targetURI != null)
                  {
                     if (targetURI.Contains(MagicStrings.NotFound))
                     {
                        targetURI = GlobalLocalizedValues.NoUriData;
                     }
                     if (targetURI.Contains(MagicStrings.Semicolon))
                     {
                        targetURI = targetURI.Split(new char[] { ';' })[0];
                     }
                  }

                  if (remoteURI != null)
                  {
                     if (remoteURI.Contains(MagicStrings.NotFound))
                     {
                        remoteURI = GlobalLocalizedValues.NoUriData;
                     }
                     if (remoteURI.Contains(MagicStrings.Semicolon))
                     {
                        remoteURI = remoteURI.Split(new char[] { ';' })[0];
                     }
                  }

                  if (Debugger.DebuggingIsActive && debug != null)
                  {
                     debug.Information("decoded originating uri:" + remoteURI);
                     debug.Information("decoded callee uri:" + targetURI);
                  }

                  if (Debugger.DebuggingIsActive && debug != null)
                  {
                     debug.Information("Sending the conversation:" + ActiveConversation.CallID + ResourceTextLookup.LookupText(-444488249) + targetURI + "Originating uri:" + remoteURI + "...");
                  }
                  // As in the incoming branch, the third, fifth, sixth and seventh arguments are
                  // null.
                  OnCallStateInfoEvent(ActiveConversation.CallID, targetURI, null, remoteURI, null, null, null);
               }
            }

            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Information("Event Handler End");
            }
         }
         catch (Exception ex)
         {
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Error(ex);
               Exception innerException = ex.InnerException;
               while (innerException != null)
               {
                  debug.InnerError(innerException);
                  innerException = innerException.InnerException;
               }
               debug.LastException = ex;
            }

            if (Debugger.ThrowOnException)
            {
               throw ex;
            }
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Information("Event Handler End");
            }
         }
         finally
         {
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.StopMemberDebugging();
            }
         }

      }
      #endregion

      #region Presence Related Functions

      /// <summary>
      /// This function processes the initTimer event, and checks to see if the Lync Client is
      /// present after a certain threshold period.
      /// </summary>
      /// <param name="sender">The sender of the timer event.</param>
      /// <param name="e">The data for the timer event.</param>
      /// <remarks>
      /// This function does nothing while Lync is shutting down, ensuring that the plugin doesn't
      /// attempt to operate while shutting down.
      /// </remarks>
      private void OnInitializeTimer(object sender, System.Timers.ElapsedEventArgs e)
      {
         // Enabled doubles as the retry flag, so a tick that fires after Initialize switched the
         // timer off is ignored.
         if (initTimer.Enabled)
         {
            // When the client's Capabilities equal the value cast from -1, the host is told Lync
            // is shutting down and this tick is skipped. The timer stays on, and the next tick
            // checks again.
            if (LyncClient != null && LyncClient.Capabilities == (LyncClientCapabilityTypes)(-1))
            {
               if (OnUserNotify != null)
               {
                  OnUserNotify(this, "Lync is shutting down.", true);
               }
               return;
            }
            // The result is not used. Initialize turns the timer back on when it fails and leaves
            // it off when it succeeds, so the ticks stop after the first success.
            Initialize(null);
         }
      }

      private void MyEndPublish(IAsyncResult result)
      {
         // Completes the publication begun by ChangeAvailabilityToBusy or
         // ChangeAvailabilityToAvailable. It reads the lyncClient field.
         lyncClient.Self.EndPublishContactInformation(result);
      }

      /// <summary>
      /// This function changes the user's status from free to busy.
      /// </summary>
      public void ChangeAvailabilityToBusy()
      {
         try
         {
            // Only a Free user is moved to Busy; any other availability is left as it is. The cast
            // expects the returned value to be a ContactAvailability.
            if ((ContactAvailability)lyncClient.Self.Contact.GetContactInformation(ContactInformationType.Availability) != ContactAvailability.Free)
            {
               return;
            }
         }
         catch (LyncClientException ex)
         {
            // A client error while reading availability is written to the console and nothing is
            // published. Other exception types, including one from a null lyncClient, are not
            // caught here.
            Console.WriteLine(ex);
            return;
         }
         // Only availability is published; other contact fields stay as they are.
         Dictionary<PublishableContactInformationType, object> dictionary = new Dictionary<PublishableContactInformationType, object>();
         dictionary.Add(PublishableContactInformationType.Availability, ContactAvailability.Busy);
         try
         {
            lyncClient.Self.BeginPublishContactInformation(dictionary, MyEndPublish, null);
         }
         catch (Exception ex)
         {
            // A failure to start publishing is shown in a message box on the calling thread, which
            // blocks that thread until the box is closed.
            MessageBox.Show(ex.Message);
         }
      }

      /// <summary>
      /// This function changes the user's status from busy to free.
      /// </summary>
      public void ChangeAvailabilityToAvailable()
      {
         try
         {
            // Mirror of ChangeAvailabilityToBusy: Busy is moved back to Free, whether or not
            // ChangeAvailabilityToBusy set it.
            if ((ContactAvailability)lyncClient.Self.Contact.GetContactInformation(ContactInformationType.Availability) != ContactAvailability.Busy)
            {
               return;
            }
         }
         catch (LyncClientException ex)
         {
            Console.WriteLine(ex);
            return;
         }
         Dictionary<PublishableContactInformationType, object> dictionary = new Dictionary<PublishableContactInformationType, object>();
         dictionary.Add(PublishableContactInformationType.Availability, ContactAvailability.Free);
         try
         {
            lyncClient.Self.BeginPublishContactInformation(dictionary, MyEndPublish, null);
         }
         catch (Exception ex)
         {
            MessageBox.Show(ex.Message);
         }
      }
      #endregion

      #region Conversation Manager Handlers

      /// <summary>
      /// This function takes a Lync conversation and does the work to initialize it, adds it to the
      /// conversation table, and makes it the active conversation.
      /// </summary>
      /// <param name="aConversation">Conversation to process.</param>
      /// <returns>A new newly created LyncConversation object.</returns>
      [MethodName("CreateNewLyncConversation")]
      private LyncConversation CreateNewLyncConversation(Conversation aConversation)
      {
         IDebugger debug = null;
         if (Debugger.DebuggingIsActive)
         {
            debug = Debugger.UserDebugger.StartMemberDebugging();
         }

         try
         {
            // Wraps a Lync conversation, gives it the next call id, stores it in the table and
            // makes it the active call. Callers attach this wrapper's own handlers afterwards with
            // RegisterConversationEvents.
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Information("Starting Conversation");
            }
            LyncConversation lyncConversation = new LyncConversation(aConversation);
            // The counter is raised before the id is formed. With the counter at 4 and the default
            // base, the new id is 524288 + 5 = 524293.
            currentCallHandle++;
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Information("Conversation State:" + lyncConversation.avModality.State.ToString());
            }
            // A Notified audio modality, meaning an invitation waiting to be accepted, marks the
            // call Incoming; any other state marks it Outgoing.
            lyncConversation.Direction = (lyncConversation.avModality.State == ModalityState.Notified) ? LyncConversation.eCallDirection.Incoming : LyncConversation.eCallDirection.Outgoing;
            // A conversation that is already Connected while the table holds other calls is also
            // marked Incoming, overriding the test above.
            if (lyncConversation.avModality.State == ModalityState.Connected && conversations.Count > 0)
            {
               lyncConversation.Direction = LyncConversation.eCallDirection.Incoming;
            }
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Information("Direction: " + lyncConversation.Direction.ToString());
            }

            lyncConversation.CallID = extensionStartHandle + currentCallHandle;
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Information("CallID:" + lyncConversation.CallID);
            }

            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Information("Add to Table");
            }
            // Dictionary.Add throws ArgumentException if the id is already present. The catch
            // below then returns null, and ActiveConversation keeps its earlier value.
            conversations.Add(lyncConversation.CallID, lyncConversation);
            ActiveConversation = lyncConversation;

            // IsActiveConversation marks this wrapper as the live call. Other paths set it to
            // false when a call is replaced or released.
            ActiveConversation.IsActiveConversation = true;

            // Attaches the LyncConversation's own listeners to the Lync conversation. This is
            // separate from the wrapper-level RegisterConversationEvents that callers run.
            ActiveConversation.RegisterConversationEvents(aConversation);
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Information("Event Handler End");
            }
            return lyncConversation;
         }
         catch (Exception ex)
         {
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Error(ex);
               Exception innerException = ex.InnerException;
               while (innerException != null)
               {
                  debug.InnerError(innerException);
                  innerException = innerException.InnerException;
               }
               debug.LastException = ex;
            }

            if (Debugger.ThrowOnException)
            {
               throw ex;
            }
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Information("Event Handler End");
            }

            // On failure the caller receives null instead of a conversation, unless
            // ThrowOnException has rethrown the exception above.
            return null;
         }
         finally
         {
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.StopMemberDebugging();
            }
         }
      }

      /// <summary>
      /// The orignating conversation manager for a new lync conversation.
      /// </summary>
      /// <param name="sender">The object sending the event.</param>
      /// <param name="e">Conversation add event data.</param>
      [MethodName("ConversationManager_ConversationAdded")]
      private void ConversationManager_ConversationAdded(object sender, ConversationManagerEventArgs e)
      {
         IDebugger debug = null;
         if (Debugger.DebuggingIsActive)
         {
            debug = Debugger.UserDebugger.StartMemberDebugging(string.Empty);
         }

         try
         {
            if (Debugger.DebuggingIsActive && debug != null)
            {
               // Trace only. The filter below decides which new conversations, chats included,
               // become calls.
               debug.Information(e.Conversation.ToString());
            }

            // If the instant message modality is being set up, or there is no audio, then we want nothing to do with it.
            // Kick it back out.
            if (e.Conversation.Modalities[ModalityTypes.InstantMessage].State == ModalityState.Notified ||
                e.Conversation.Modalities[ModalityTypes.InstantMessage].State == ModalityState.Connecting ||
                e.Conversation.Modalities[ModalityTypes.InstantMessage].State == ModalityState.Forwarding ||
                e.Conversation.Modalities[ModalityTypes.AudioVideo].State == ModalityState.Disconnected)
            {
               try
               {
                  if (Debugger.DebuggingIsActive && debug != null)
                  {
                     debug.Information(ResourceTextLookup.LookupText(-444482692) + e.Conversation.Modalities[ModalityTypes.InstantMessage].State.ToString() + ResourceTextLookup.LookupText(-444482920));
                     debug.Information(ResourceTextLookup.LookupText(-444482692) + e.Conversation.Modalities[ModalityTypes.AudioVideo].State.ToString() + ResourceTextLookup.LookupText(-444482920));
                  }
               }
               catch
               {
               }
               // Returning here leaves the conversation untracked: it gets no call id and the host
               // hears nothing of it. The trace reads have their own try, so a modality read error
               // cannot stop this return.
               return;
            }

            // Trace only: lists each conversation in the manager with its state and every
            // participant's URI and audio state. A participant that cannot be read is skipped.
            if (conversationManager != null && conversationManager.Conversations != null && Debugger.DebuggingIsActive && debug != null)
            {
               debug.Information("Conversations:" + conversationManager.Conversations.Count);
               int convIndex = 1;
               string debugString = "\r\nActive Conversation #" + convIndex;
               foreach (Conversation conv in conversationManager.Conversations)
               {
                  debugString = debugString + "\r\n" + conv.State + " : participants:";
                  foreach (Participant p in conv.Participants)
                  {
                     try
                     {
                        debugString = debugString + p.Contact.Uri + " - " + p.Modalities[ModalityTypes.AudioVideo].State + "; ";
                     }
                     catch
                     {
                     }
                  }
               }

               debug.Information(debugString);
            }

            // Is this conversation an active or active ramp up conversation?
            if (ActiveConversation == null)
            {
               if (Debugger.DebuggingIsActive && debug != null)
               {
                  debug.Information("Adding new conversation");
               }

               // If there is no active conversation, create a new one and add it to the manager.
               ActiveConversation = CreateNewLyncConversation(e.Conversation);

               // Register all of the notification handlers.
               RegisterConversationEvents(ActiveConversation);

               // An incoming call is announced with Offering only when it has an audio channel. An
               // outgoing call is announced through AppNewCall with its new id. A conversation
               // added while ActiveConversation is already set takes the branch below instead;
               // MakeCallInternal sets it before calling AddConversation.
               if (ActiveConversation.Direction == LyncConversation.eCallDirection.Incoming)
               {
                  if (Debugger.DebuggingIsActive && debug != null)
                  {
                     debug.Information("We're an incoming call");
                  }

                  if (ActiveConversation.avModality != null && ActiveConversation.avModality.AudioChannel != null)
                  {
                     // Tell the controller a call is being offered.
                     OnCallStateEvent(ActiveConversation.CallID, LineCallState.Offering);
                  }
                  else
                  {
                     if (Debugger.DebuggingIsActive && debug != null)
                     {
                        debug.Information("Invalid AV channel");
                     }
                  }
               }
               else
               {
                  if (Debugger.DebuggingIsActive && debug != null)
                  {
                     debug.Information("Setting up the new conversation for [" + ActiveConversation.CallID + "]");
                  }

                  // Tell the outgoing call event we have a new call.
                  AppNewCall(ActiveConversation.CallID);
               }
            }
            else
            {
               if (Debugger.DebuggingIsActive && debug != null)
               {
                  debug.Information("This conversation already exists [" + ActiveConversation.CallID + "]");
               }

               // A second conversation has arrived while a call is active. If the active call is
               // in the table but not yet Active, and the new conversation is Active, the new one
               // takes over; otherwise the new one is left untracked.
               if (conversations.ContainsKey(ActiveConversation.CallID))
               {
                  if (conversations[ActiveConversation.CallID].MyConversation.State != ConversationState.Active && e.Conversation.State == ConversationState.Active)
                  {
                     if (Debugger.DebuggingIsActive && debug != null)
                     {
                        debug.Information("Promoting ramp up conversation");
                     }

                     // The earlier call is only marked inactive. It stays in the table, so
                     // ConversationRemoved can still match it later.
                     ActiveConversation.IsActiveConversation = false;
                     ActiveConversation = CreateNewLyncConversation(e.Conversation);
                     RegisterConversationEvents(ActiveConversation);

                     // Unlike the first-call path, no Offering or AppNewCall is raised for a call
                     // that takes over; only a missing audio channel is traced.
                     if (ActiveConversation.Direction == LyncConversation.eCallDirection.Incoming)
                     {
                        if (Debugger.DebuggingIsActive && debug != null)
                        {
                           debug.Information("We're an incoming call");
                        }

                        if ((ActiveConversation.avModality == null || ActiveConversation.avModality.AudioChannel == null) && Debugger.DebuggingIsActive && debug != null)
                        {
                           debug.Information("Invalid AV channel");
                        }
                     }
                  }
                  else
                  {
                     if (Debugger.DebuggingIsActive && debug != null)
                     {
                        debug.Information("Existing:" + ActiveConversation.CallID + ResourceTextLookup.LookupText(-444483252));
                        debug.Information("Connection Modality state: " + e.Conversation.Modalities[ModalityTypes.AudioVideo].State);
                     }
                     // The untracked conversation's participants are scanned only to word a
                     // notice. A participant in Connecting sets activecallURI and one in Notified
                     // sets owncallURI, using the user's own URI when the participant is the user.
                     // Later matches overwrite earlier ones, and a participant that cannot be read
                     // is skipped.
                     string activecallURI = string.Empty;
                     string owncallURI = string.Empty;

                     foreach (Participant p in e.Conversation.Participants)
                     {
                        try
                        {
                           if (p.Contact.Uri == myContactUri && p.Modalities[ModalityTypes.AudioVideo].State == ModalityState.Connecting)
                           {
                              activecallURI = myContactUri;
                           }
                           else if (p.Contact.Uri == myContactUri && p.Modalities[ModalityTypes.AudioVideo].State == ModalityState.Notified)
                           {
                              owncallURI = myContactUri;
                           }
                           else if (p.Contact.Uri != myContactUri && p.Modalities[ModalityTypes.AudioVideo].State == ModalityState.Connecting)
                           {
                              activecallURI = p.Contact.Uri;
                           }
                           else if (p.Contact.Uri != myContactUri && p.Modalities[ModalityTypes.AudioVideo].State == ModalityState.Notified)
                           {
                              owncallURI = p.Contact.Uri;
                           }
                        }
                        catch
                        {
                        }
                     }

                     // If no participant was Connecting, activecallURI stays empty and differs
                     // from myContactUri, so the first notice is shown with an empty URI.
                     if (activecallURI != myContactUri)
                     {
                        if (OnUserNotify != null)
                        {
                           OnUserNotify(this, "The other party has responded with " + activecallURI + " and is already present in the current conversation.", false);
                        }
                     }
                     else
                     {
                        // You were the initiating side receiving the acknowledgement from the other side that they have set up a conversation window.
                        if (OnUserNotify != null)
                        {
                           OnUserNotify(this, "The other party has responded with a new conversation to the current conversation." + owncallURI, false);
                        }
                     }
                  }
               }
            }

            // Writes the table to the trace in its own session; without tracing it does nothing.
            PrintActiveCallsInDebug();

            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Information("Event Handler End");
            }
         }
         catch (Exception ex)
         {
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Error(ex);
               Exception innerException = ex.InnerException;
               while (innerException != null)
               {
                  debug.InnerError(innerException);
                  innerException = innerException.InnerException;
               }
               debug.LastException = ex;
            }

            if (Debugger.ThrowOnException)
            {
               throw ex;
            }
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Information("Event Handler End");
            }
         }
         finally
         {
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.StopMemberDebugging();
            }
         }
      }

      /// <summary>
      /// Callback destructor for conversations for the Lync UCC stack.  This function uses the event information
      /// and the conversationManager to figure out when calls are dropped.  It keeps track of all of the call states,
      /// and tries to find the next conversation to use when a call has been dropped.  If there are no usable 
      /// conversations when a conversation has been dropped, the function clears the conversation table.
      /// </summary>
      /// <param name="sender">Object that invoked the call back.</param>
      /// <param name="e">Conversation Manager callback data.  This data contains information about what caused 
      /// the conversation to end.</param>
      [MethodName("ConversationManager_ConversationRemoved")]
      private void ConversationManager_ConversationRemoved(object sender, ConversationManagerEventArgs e)
      {
         IDebugger debug = null;
         if (Debugger.DebuggingIsActive)
         {
            debug = Debugger.UserDebugger.StartMemberDebugging();
         }

         try
         {
            // -1 means the conversation was never tracked, such as a chat ignored by
            // ConversationAdded or a call DropCall has already released. Those removals end in the
            // last branch and change nothing.
            int found = GetConversationCallHandle(e.Conversation);

            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Information("Conversation Callback - [" + found);
            }

            if (Debugger.DebuggingIsActive && debug != null)
            {
               // Trace only: finds the first participant whose URI differs from the user's own.
               Participant otherParticipant = null;
               foreach (Participant p in e.Conversation.Participants)
               {
                  if (!p.Contact.Uri.ToString().Equals(myContactUri))
                  {
                     otherParticipant = p;
                     break;
                  }
               }

               if (otherParticipant != null)
               {
                  if (otherParticipant.Contact != null)
                  {
                     debug.Information(ResourceTextLookup.LookupText(-444483457) + otherParticipant.Contact.Uri);
                  }
               }
               else
               {
                  debug.Information(ResourceTextLookup.LookupText(-444483483));
               }
            }

            PrintActiveCallsInDebug();

            string firstOutline;
            if (Debugger.DebuggingIsActive && debug != null)
            {
               firstOutline = "Conversation:";
               foreach (Participant p in e.Conversation.Participants)
               {
                  firstOutline = firstOutline + p.Contact.Uri + ",";
               }

               firstOutline += ResourceTextLookup.LookupText(-444481582);
               debug.Information(firstOutline);

               if (conversationManager != null)
               {
                  if (conversationManager.Conversations != null)
                  {
                     debug.Information(ResourceTextLookup.LookupText(-444481599) + conversationManager.Conversations.Count);
                  }
                  else
                  {
                     debug.Information(ResourceTextLookup.LookupText(-444481768));
                  }
                  debug.Information(ResourceTextLookup.LookupText(-444481749) + conversations.Count.ToString());
               }
            }

            // Check for the active call handle.
            if (ActiveConversation != null && ActiveConversation.MyConversation == e.Conversation && found != -1)
            {
               if (Debugger.DebuggingIsActive && debug != null)
               {
                  debug.Information("ActiveCallHandle: " + ActiveConversation.CallID + " ToBeRemoved: " + found + ":");
               }

               // Dropping the active call handle.
               if (ActiveConversation.CallID == found)
               {
                  if (Debugger.DebuggingIsActive && debug != null)
                  {
                     debug.Information("PSS - Disconnected 1 for " + ActiveConversation.CallID + ResourceTextLookup.LookupText(-444481854));
                  }
                  OnCallStateEvent(ActiveConversation.CallID, LineCallState.Disconnected);
               }

               if (Debugger.DebuggingIsActive && debug != null)
               {
                  debug.Information("Unregistering this handler");
               }
               // Detaches the LyncConversation's own listeners from the finished Lync conversation
               // before it leaves the table.
               ActiveConversation.UnregisterConversationEvents(e.Conversation);

               if (Debugger.DebuggingIsActive && debug != null)
               {
                  debug.Information("What is left?");
               }

               // Remove the conversation from the conversations table, but check to make sure it is
               // actually present first.
               if (conversations.ContainsKey(found))
               {
                  if (Debugger.DebuggingIsActive && debug != null)
                  {
                     debug.Information("Remove");
                  }
                  conversations.Remove(found);
               }
               else
               {
                  if (Debugger.DebuggingIsActive && debug != null)
                  {
                     debug.Information("Not Present");
                  }
               }

               // Iterate through the conversation manager, and find the next conversation.
               if (Debugger.DebuggingIsActive && debug != null)
               {
                  debug.Information("Conversations:" + conversationManager.Conversations.Count + ":Iteration");
               }
               // Looks for a successor among the conversations still in the Lync manager. For each
               // Active one, the tracked wrapper is picked if one exists. Because the loop does
               // not stop, the last match in the manager's order wins.
               LyncConversation newActiveConv = null;
               foreach (Conversation currConv in conversationManager.Conversations)
               {
                  if (Debugger.DebuggingIsActive && debug != null)
                  {
                     string outline = string.Empty;
                     foreach (Participant p in currConv.Participants)
                     {
                        if (!p.IsSelf && p.Contact != null)
                        {
                           outline = p.Contact.Uri;
                           break;
                        }
                     }
                     debug.Information("Conversation:Is In State" + currConv.State + " with " + outline);
                  }

                  // check for an active conversation
                  if (currConv.State == ConversationState.Active)
                  {
                     // Matching is by reference to the Lync conversation, as in
                     // GetConversationCallHandle.
                     foreach (LyncConversation conv in conversations.Values)
                     {
                        if (conv.MyConversation == currConv)
                        {
                           newActiveConv = conv;
                        }
                     }

                     if (newActiveConv == null)
                     {
                        if (ActiveConversation.MyConversation != e.Conversation)
                        {
                           newActiveConv = CreateNewLyncConversation(currConv);

                           newActiveConv.Direction = LyncConversation.eCallDirection.Incoming;
                           if (Debugger.DebuggingIsActive && debug != null)
                           {
                              debug.Information("new incoming");
                           }
                        }
                     }
                     else
                     {
                        if (Debugger.DebuggingIsActive && debug != null)
                        {
                           debug.Information("new master = " + newActiveConv.CallID);
                        }
                     }
                  }
               }


               if (Debugger.DebuggingIsActive && debug != null)
               {
                  debug.Information("Assigning");
               }
               // The active slot is emptied before a successor is chosen, so handlers raised by
               // the events below see either null or the new call.
               ActiveConversation = null;

               if (newActiveConv != null)
               {
                  if (Debugger.DebuggingIsActive && debug != null)
                  {
                     debug.Information(ResourceTextLookup.LookupText(-444482429) + newActiveConv.CallID);
                  }

                  // If the avmodality state is connected and the conversation state is active, the conversation takes over.
                  if (newActiveConv.avModality.State == ModalityState.Connected && newActiveConv.MyConversation.State == ConversationState.Active)
                  {
                     if (Debugger.DebuggingIsActive && debug != null)
                     {
                        debug.Information("PSS - Ringing 2 ");
                     }
                     // A successor that is Connected and Active is announced as Offering, then
                     // Connected, then its URIs through HandleIncomingTransfer, so the host tracks
                     // it as the live call.
                     ActiveConversation = newActiveConv;
                     OnCallStateEvent(ActiveConversation.CallID, LineCallState.Offering);
                     OnCallStateEvent(ActiveConversation.CallID, LineCallState.Connected);
                     HandleIncomingTransfer(ActiveConversation.CallID);
                  }
                  else
                  {
                     // Iterate through the ones we have and find the other connected one we have.  It should have been captured earlier.
                     if (Debugger.DebuggingIsActive && debug != null)
                     {
                        debug.Information("bah");
                     }
                     // Fallback: the first table entry that is Connected and Active becomes the
                     // live call, with the same three announcements. If none qualifies, no call
                     // stays active.
                     foreach (KeyValuePair<int, LyncConversation> kvp in conversations)
                     {
                        if (Debugger.DebuggingIsActive && debug != null)
                        {
                           debug.Information("Searching: " + kvp.Key + " - " + kvp.Value.CallID + " - " + kvp.Value.MyConversation.State.ToString() + " - " + kvp.Value.avModality.State.ToString());
                        }
                        if (kvp.Value.avModality.State == ModalityState.Connected && kvp.Value.MyConversation.State == ConversationState.Active)
                        {
                           if (Debugger.DebuggingIsActive && debug != null)
                           {
                              debug.Information("Found master:" + kvp.Value.CallID);
                           }
                           ActiveConversation = kvp.Value;
                           ActiveConversation.CallID = kvp.Value.CallID;
                           OnCallStateEvent(ActiveConversation.CallID, LineCallState.Offering);
                           OnCallStateEvent(ActiveConversation.CallID, LineCallState.Connected);
                           HandleIncomingTransfer(ActiveConversation.CallID);
                           break;
                        }
                     }
                  }
               }
               else
               {
                  if (Debugger.DebuggingIsActive && debug != null)
                  {
                     debug.Information("Clearing the table.");
                  }
                  // With no successor the table is emptied, and entries still in it are dropped
                  // without Disconnected events.
                  conversations.Clear();
               }
            }
            // Some other call was removed, and its handle needs to be removed from the table.  If the system is still
            // connect, there could be a change in the active conversation state.
            else if (ActiveConversation != null && ActiveConversation.MyConversation != e.Conversation && found != -1)
            {
               // A tracked call other than the active one has ended. The host gets Disconnected
               // for its id, its listeners are detached and it leaves the table; the active call
               // stays.
               if (found != -1 && conversations.ContainsKey(found))
               {
                  if (Debugger.DebuggingIsActive && debug != null)
                  {
                     debug.Information("Another active incoming call.  Hanging it up." + found + ResourceTextLookup.LookupText(-444484745));
                  }
                  OnCallStateEvent(found, LineCallState.Disconnected);
                  conversations[found].UnregisterConversationEvents(e.Conversation);
                  if (Debugger.DebuggingIsActive && debug != null)
                  {
                     debug.Information("Another active incoming call.  Dropping it." + found + ResourceTextLookup.LookupText(-444484880));
                  }
                  conversations.Remove(found);
               }

               PrintActiveCallsInDebug();

               // If we still have a connected conversation, report the active conversation again.
               if (conversations.Count > 0 && GetActiveConversationCallHandle() != -1)
               {
                  if (Debugger.DebuggingIsActive && debug != null)
                  {
                     debug.Information("There is an active conversation.");
                  }

                  // If some table entry is still Active and Connected, the active call is
                  // announced again as Offering, Connected and its URIs. The test only checks that
                  // such an entry exists, and the events name ActiveConversation.
                  OnCallStateEvent(ActiveConversation.CallID, LineCallState.Offering);
                  OnCallStateEvent(ActiveConversation.CallID, LineCallState.Connected);
                  HandleIncomingTransfer(ActiveConversation.CallID);
               }
            }
            else
            {
               // Untracked conversations, and removals while no call is active, only reach the
               // trace.
               if (Debugger.DebuggingIsActive && debug != null)
               {
                  debug.Information("Changing call states in the controller.");
               }

               PrintActiveCallsInDebug();
            }

            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Information("Event Handler End");
            }
         }
         catch (Exception ex)
         {
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Error(ex);
               Exception innerException = ex.InnerException;
               while (innerException != null)
               {
                  debug.InnerError(innerException);
                  innerException = innerException.InnerException;
               }
               debug.LastException = ex;
            }

            if (Debugger.ThrowOnException)
            {
               throw ex;
            }
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Information("Event Handler End");
            }
         }
         finally
         {
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.StopMemberDebugging();
            }
         }
      }

      /// <summary>
      /// Given a conversation, this function tries to find the call handle associated with a particular conversation.
      /// </summary>
      /// <param name="aConversation">LyncConversation to find the handle for.</param>
      /// <returns>The found LyncConversation value, or -1 if the conversation is not present.</returns>
      private int GetConversationCallHandle(Conversation aConversation)
      {
         // Linear search that compares Lync conversations by reference. Returns the first matching
         // key, or -1 for an empty table or no match.
         int retVal = -1;

         if (conversations != null && conversations.Count != 0)
         {
            foreach (KeyValuePair<int, LyncConversation> kvp in conversations)
            {
               if (kvp.Value.MyConversation == aConversation)
               {
                  retVal = kvp.Key;
                  break;
               }
            }
         }

         return retVal;
      }

      /// <summary>
      /// Given that the possibility that multiple conversations exist at the same time, this function
      /// tries to find the other active in progress call.
      /// </summary>
      /// <returns>The found LyncConversation, or -1 if it cannot be found.</returns>
      private int GetActiveConversationCallHandle()
      {
         // Returns the first key, in dictionary enumeration order, whose conversation is Active
         // with audio Connected, or -1. ConversationRemoved uses it to see whether a live call
         // remains.
         int retVal = -1;

         if (conversations != null && conversations.Count != 0)
         {
            foreach (KeyValuePair<int, LyncConversation> kvp in conversations)
            {
               if (kvp.Value.MyConversation.State == ConversationState.Active && kvp.Value.avModality.State == ModalityState.Connected)
               {
                  retVal = kvp.Key;
                  break;
               }
            }
         }
         return retVal;
      }

      /// <summary>
      /// This method notifies the host that the state of the plugin has changed.
      /// </summary>
      private void SetContactClientState()
      {
         // Raised only from lyncClient_StateChanged after sign-in, whether or not the link had to
         // be rebuilt.
         if (OnPluginStateChanged != null)
         {
            OnPluginStateChanged();
         }
      }

      #endregion

      #region LyncOnly Commands

      /// <summary>
      /// This function shuts down the Lync wrapper.
      /// </summary>
      public void ShutDown()
      {
         // Forgets the cached client and managers without signing out. ActiveConversation, the
         // table, the user's URI and the attached handlers are kept. With lyncClient null, the
         // next Initialize or SignedIn event fetches the client again and redoes the setup.
         conversationManager = null;
         contactManager = null;
         self = null;
         lyncClient = null;
      }

      #endregion

      #region Call Handling Functions

      /// <summary>
      /// Attempts to make an outbound phone call using the LyncClient.
      /// </summary>
      /// <param name="targetIdentifier">A contact identifier.</param>
      /// <returns><c>true</c> if the call is being attempted, otherwise it returns <c>false</c>.</returns>
      /// <remarks>
      /// If the Lync client is not signed in, the call is held until the client signs in or a timer gives up on it.
      /// </remarks>
      [MethodName("MakeCall")]
      public bool MakeCall(string targetIdentifier)
      {
         IDebugger debug = null;
         if (Debugger.DebuggingIsActive)
         {
            debug = Debugger.UserDebugger.StartMemberDebugging();
         }

         string end = "MakeCall";
         bool success = false;
         bool retVal;
         try
         {
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Information("Contact:[" + targetIdentifier);
            }
            retVal = false;

            // The target identifier needs to be massaged.  Remove any extensions and then compare to numbers. 
            if (!targetIdentifier.Contains(MagicStrings.SIPSymbol))
            {
               // Only targets without MagicStrings.SIPSymbol are reshaped. If the controller's
               // separator were "x", a target "5551234x42" would store "42" on the controller for
               // OnCallStateEventMethod to send as DTMF, and the call would continue with
               // "5551234".
               string seperator = CallController.ExtensionSeperator();
               string extension = string.Empty;

               // A separator at index 0 is not split off, since the test needs a position greater
               // than 0. A null or empty separator skips the split.
               if (!string.IsNullOrEmpty(seperator) && targetIdentifier.IndexOf(seperator) > 0)
               {
                  extension = targetIdentifier.Substring(targetIdentifier.IndexOf(seperator) + seperator.Length);
                  CallController.ExtensionSequence = extension;
                  targetIdentifier = targetIdentifier.Substring(0, targetIdentifier.IndexOf(seperator));
               }

               // Every match of MagicStrings.NonDigitCharRegex is then removed from what remains,
               // ignoring case.
               Regex removeChars = new Regex(MagicStrings.NonDigitCharRegex, RegexOptions.IgnoreCase | RegexOptions.Compiled);
               targetIdentifier = removeChars.Replace(targetIdentifier, string.Empty);
            }

            // This reads the field, not the lazy property, so a client that Initialize has not
            // linked yet counts as not signed in and the call is held.
            if (lyncClient != null && lyncClient.State == ClientState.SignedIn)
            {
               if (Debugger.DebuggingIsActive && debug != null)
               {
                  debug.Information("We are signed in");
               }
               retVal = MakeCallInternal(targetIdentifier);
            }
            else
            {
               if (OnUserNotify != null)
               {
                  OnUserNotify(this, GlobalLocalizedValues.LyncClientNotSignedIn, false);
               }

               // Only one call can wait. A new request drops the held call and its timer, so the
               // earlier target is lost without a failure report, and the two-minute wait starts
               // over.
               if (pendingCall != null)
               {
                  if (Debugger.DebuggingIsActive && debug != null)
                  {
                     debug.Information("We have already tried before");
                  }

                  try
                  {
                     pendingCall -= MakeCallInternal;
                  }
                  catch
                  {
                  }

                  pendingCall = null;
                  if (retryTimer != null)
                  {
                     try
                     {
                        retryTimer.Stop();
                        retryTimer.Enabled = false;
                        retryTimer.Close();
                        try
                        {
                           retryTimer.Dispose();
                        }
                        catch
                        {
                        }
                        retryTimer = null;
                        if (Debugger.DebuggingIsActive && debug != null)
                        {
                           debug.Information("EventCleared");
                        }
                     }
                     catch (Exception ex)
                     {
                        if (Debugger.DebuggingIsActive && debug != null)
                        {
                           debug.Error("Timer Stop Exception - 2 -", ex);
                        }
                     }
                  }
               }
               // lyncClient_StateChanged replays the held call after sign-in.
               pendingCall = new PendingCallHandler(MakeCallInternal);
               pendingCallTarget = targetIdentifier;
               if (Debugger.DebuggingIsActive && debug != null)
               {
                  debug.Information("Setting up timer - 2");
               }

               // With AutoReset off, the 120000 ms timer fires once, two minutes later.
               // OnTimeElapsedEvent then reports the call as failed unless sign-in placed it
               // first.
               retryTimer = new Timer(120000);
               retryTimer.Elapsed += OnTimeElapsedEvent;
               retryTimer.AutoReset = false;
               retryTimer.Enabled = true;
               // A held call returns false, even though it may still be placed later.
               retVal = false;
            }

            success = retVal;
            if (Debugger.DebuggingIsActive && debug != null)
            {
               end = "Return Value:" + success;
            }

            return success;
         }
         catch (Exception ex)
         {
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Error(ex);
               Exception innerException = ex.InnerException;
               while (innerException != null)
               {
                  debug.InnerError(innerException);
                  innerException = innerException.InnerException;
               }
               debug.LastException = ex;
            }

            if (Debugger.ThrowOnException)
            {
               throw ex;
            }

            return false;
         }
         finally
         {
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.StopMemberDebugging(end);
            }
         }
      }

      /// <summary>
      /// This function manages the starting of a conversation over the Lync client.
      /// </summary>
      /// <param name="contactLocation">Number (can be a PIN) to issue a call to.</param>
      /// <returns><c>true</c> if the contact was found and the call was attempted, otherwise it returns <c>false</c>.</returns>
      [MethodName("MakeCallInternal")]
      private bool MakeCallInternal(string contactLocation)
      {
         IDebugger debug = null;
         if (Debugger.DebuggingIsActive)
         {
            debug = Debugger.UserDebugger.StartMemberDebugging();
         }

         string end = "MakeCallInternal";
         bool success = false;
         bool retVal;

         try
         {
            // Only one call at a time: with a call active, this only traces and returns false.
            if (ActiveConversation != null)
            {
               if (Debugger.DebuggingIsActive && debug != null)
               {
                  debug.Information("Cannot make another call while there is an active call");
               }
            }
            else
            {
               if (Debugger.DebuggingIsActive && debug != null)
               {
                  debug.Information("Calling:" + contactLocation);
               }

               // A target equal to GlobalLocalizedValues.NoUriData, the text SignalParticipantInfo
               // puts in place of missing URIs, is refused with a notice.
               if (contactLocation.Equals(GlobalLocalizedValues.NoUriData))
               {
                  if (Debugger.DebuggingIsActive && debug != null)
                  {
                     debug.Information("Called with the null string");
                  }
                  OnUserNotify(this, ResourceTextLookup.LookupText(-444485598), false);
                  return false;
               }

               // If the number is not a lync address, try to make a phone call.
               if (!contactLocation.Contains(MagicStrings.SIPSymbol) && contactLocation.Length >= CallController.GetMinimumNumberLength())
               {
                  if (Debugger.DebuggingIsActive && debug != null)
                  {
                     debug.Information("Non Lync Number: " + contactLocation);
                  }
                  if (BeforeDial != null)
                  {
                     // The host may rewrite a non-SIP number before lookup. Numbers shorter than
                     // the controller's minimum length skip this step and are looked up as they
                     // are.
                     contactLocation = BeforeDial(this, contactLocation);
                  }
               }

               if (Debugger.DebuggingIsActive && debug != null)
               {
                  debug.Information("Modified target:" + contactLocation);
               }

               // Find the contact information so it can be used to set up a conversation.
               Contact contact = null;
               try
               {
                  // A LyncClientException here is reported as an invalid number or unknown contact
                  // and leaves contact null, so no conversation is started. A null contactManager
                  // gives a NullReferenceException, which the system-exception branch handles.
                  contact = contactManager.GetContactByUri(contactLocation);
               }
               catch (LyncClientException ex)
               {
                  if (OnUserNotify != null)
                  {
                     OnUserNotify(this, GlobalLocalizedValues.NumberInvalidOrContactNotOnList + contactLocation, true);
                  }
                  if (Debugger.DebuggingIsActive && debug != null)
                  {
                     debug.Error(ResourceTextLookup.LookupText(-444483657), ex);
                  }
                  success = false;
               }
               catch (SystemException ex)
               {
                  if (ExceptionClassifier.IsExpectedException(ex))
                  {
                     if (Debugger.DebuggingIsActive && debug != null)
                     {
                        debug.Error("Lync Client[ Abort]", ex);
                     }
                  }
                  else
                  {
                     throw;
                  }
               }

               // Everything below runs only for a resolved contact.
               if (contact != null)
               {
                  if (Debugger.DebuggingIsActive && debug != null)
                  {
                     debug.Information("Contact:" + contact.Uri + " -  - .");
                  }
                  Conversation aConversation = null;
                  try
                  {
                     // The new conversation is added to the conversation manager.  But isn't active yet until
                     // the other side has responded.
                     ActiveConversation = new LyncConversation();
                     aConversation = LyncClient.ConversationManager.AddConversation();
                  }
                  catch (LyncClientException ex)
                  {
                     // If AddConversation fails, any table entry under the placeholder's id is
                     // removed and the active slot is cleared, so a later call is not blocked.
                     if (conversations.ContainsKey(ActiveConversation.CallID))
                     {
                        if (Debugger.DebuggingIsActive && debug != null)
                        {
                           debug.Information("There is already a conversation for this id.  Removing.");
                        }
                        conversations.Remove(ActiveConversation.CallID);
                     }
                     else
                     {
                        if (Debugger.DebuggingIsActive && debug != null)
                        {
                           debug.Information("There wasn't an existing conversation with the active lync client.");
                        }
                     }
                     ActiveConversation = null;
                     if (OnUserNotify != null)
                     {
                        try
                        {
                           OnUserNotify(this, GlobalLocalizedValues.LyncClientCannotStartNewChat + contact.Uri.ToString(), true);
                        }
                        catch
                        {
                           OnUserNotify(this, GlobalLocalizedValues.UnknownLyncError, true);
                        }
                     }

                     if (Debugger.DebuggingIsActive && debug != null)
                     {
                        debug.Error(GlobalLocalizedValues.LyncClientCannotStartNewChat, ex);
                     }

                     success = false;
                  }
                  catch (SystemException ex)
                  {
                     if (ExceptionClassifier.IsExpectedException(ex))
                     {
                        if (Debugger.DebuggingIsActive && debug != null)
                        {
                           debug.Error("Lync Client Conversation[ Abort]", ex);
                        }
                     }
                     else
                     {
                        throw;
                     }
                  }

                  if (contact != null && aConversation != null)
                  {
                     if (Debugger.DebuggingIsActive && debug != null)
                     {
                        debug.Information("Non-null conversation");
                     }

                     try
                     {
                        if (Debugger.DebuggingIsActive && debug != null)
                        {
                           debug.Information("Setting up conversation");
                        }

                        // Initialize conversation
                        ActiveConversation = new LyncConversation(aConversation);
                        // The counter is raised after the wrapper is attached, for example from 7
                        // to 8, which gives id 524296 with the default base. The call enters the
                        // table only after the checks below.
                        RegisterConversationEvents(ActiveConversation);
                        currentCallHandle++;
                        ActiveConversation.CallID = extensionStartHandle + currentCallHandle;
                        ActiveConversation.Direction = LyncConversation.eCallDirection.Outgoing;

                        // Add the user to the conversation.
                        Participant participant = aConversation.AddParticipant(contact);

                        if (Debugger.DebuggingIsActive && debug != null)
                        {
                           debug.Information("AddedConversation:" + ActiveConversation.CallID + ":Int:" + currentCallHandle);
                        }

                        if (Debugger.DebuggingIsActive && debug != null)
                        {
                           debug.Information("Registering this conversation");
                        }

                        ActiveConversation.IsActiveConversation = true;
                        // Attaches the LyncConversation's own listeners; the wrapper-level ones
                        // were attached just above.
                        ActiveConversation.RegisterConversationEvents(ActiveConversation.MyConversation);

                        if (Debugger.DebuggingIsActive && debug != null)
                        {
                           debug.Information("Setting up delegate abnd hanlder creation");
                        }

                        // The callback passed to BeginConnect finishes the connect through the
                        // modality's EndConnect.
                        AsyncCallback connectCallback = new AsyncCallbackInvoker(new Action<IAsyncResult>(ActiveConversation.avModality.EndConnect)).InvokeCallback;
                        // If the audio modality cannot connect, the call is abandoned and the
                        // active conversation is cleared before this returns.
                        if (!ActiveConversation.avModality.CanInvoke(ModalityAction.Connect))
                        {
                           if (Debugger.DebuggingIsActive && debug != null)
                           {
                              debug.Information("Bad Modality");
                           }

                           OnUserNotify(this, ResourceTextLookup.LookupText(-444484260), true);
                           ActiveConversation.IsActiveConversation = false;
                           ActiveConversation.UnregisterConversationEvents(ActiveConversation.MyConversation);
                           ActiveConversation = null;
                           return false;
                        }

                        // Initialize the request to create a new Lync conversation.  The call state isn't started during
                        // this process.
                        ActiveConversation.avModality.BeginConnect(connectCallback, null);

                        if (Debugger.DebuggingIsActive && debug != null)
                        {
                           debug.Information("Proceeding on " + ActiveConversation.CallID + ":" + ActiveConversation.Direction + " - " + ActiveConversation.GetParticipantURI());
                        }

                        object inChat;
                        object inAV;


                        // The IsActive and Ringing modality properties decide the outcome: a SIP
                        // target needs IsActive, a phone target needs Ringing. Both values are
                        // cast straight to bool, so a property missing from the dictionary leaves
                        // null and the cast throws NullReferenceException, which the
                        // system-exception branch below handles.
                        if (ActiveConversation.avModality != null && ActiveConversation.avModality.AudioChannel != null && ActiveConversation.avModality.AudioChannel.Modality != null)
                        {
                           if (Debugger.DebuggingIsActive && debug != null)
                           {
                              debug.Information("PropertyChange:" + ActiveConversation.MyConversation.Modalities[ModalityTypes.AudioVideo].State);
                           }
                           inChat = null;
                           inAV = null;
                           ActiveConversation.avModality.Properties.TryGetValue(ModalityProperty.IsActive, out inChat);
                           ActiveConversation.avModality.Properties.TryGetValue(ModalityProperty.Ringing, out inAV);

                           bool ableToChat = (bool)inChat;
                           bool ableToAV = (bool)inAV;

                           if (contactLocation.Contains(MagicStrings.SIPSymbol) && ableToChat)
                           {
                              // For a SIP target the host gets AppNewCall and the participant
                              // info. The call enters the table only while audio is still Notified
                              // or Connecting.
                              AppNewCall(ActiveConversation.CallID);
                              SignalParticipantInfo(participant);
                              if (ActiveConversation.MyConversation.Modalities[ModalityTypes.AudioVideo].State == ModalityState.Notified || ActiveConversation.MyConversation.Modalities[ModalityTypes.AudioVideo].State == ModalityState.Connecting)
                              {
                                 conversations.Add(ActiveConversation.CallID, ActiveConversation);
                              }
                           }
                           else
                           {
                              if (contactLocation.Contains(MagicStrings.SIPSymbol) && !ableToChat)
                              {
                                 // A failed check clears the active slot and returns false so
                                 // another call can be made; the Lync conversation itself is not
                                 // ended here.
                                 OnUserNotify(this, ResourceTextLookup.LookupText(-444484400), true);
                                 ActiveConversation.IsActiveConversation = false;
                                 ActiveConversation.UnregisterConversationEvents(ActiveConversation.MyConversation);
                                 ActiveConversation = null;
                                 return false;
                              }

                              if (!contactLocation.Contains(MagicStrings.SIPSymbol) && ableToAV)
                              {
                                 AppNewCall(ActiveConversation.CallID);
                                 SignalParticipantInfo(participant);
                                 // For a phone target the call enters the table unless audio is
                                 // already Invalid or Disconnected.
                                 if (ActiveConversation.MyConversation.Modalities[ModalityTypes.AudioVideo].State != ModalityState.Invalid && ActiveConversation.MyConversation.Modalities[ModalityTypes.AudioVideo].State != ModalityState.Disconnected)
                                 {
                                    conversations.Add(ActiveConversation.CallID, ActiveConversation);
                                 }
                              }
                              else if (!contactLocation.Contains(MagicStrings.SIPSymbol) && !ableToAV)
                              {
                                 OnUserNotify(this, ResourceTextLookup.LookupText(-444484367), true);
                                 ActiveConversation.IsActiveConversation = false;
                                 ActiveConversation.UnregisterConversationEvents(ActiveConversation.MyConversation);
                                 ActiveConversation = null;
                                 return false;
                              }
                           }

                           PrintActiveCallsInDebug();
                        }
                        else
                        {
                           // Without an audio channel nothing is announced or added to the table,
                           // while ActiveConversation stays set.
                           if (Debugger.DebuggingIsActive && debug != null)
                           {
                              debug.Information("Connection not Active");
                           }
                        }
                     }
                     catch (LyncClientException ex)
                     {
                        if (Debugger.DebuggingIsActive && debug != null)
                        {
                           debug.Information(ResourceTextLookup.LookupText(-444484516) + ex.Message);
                        }
                        if (OnUserNotify != null)
                        {
                           try
                           {
                              OnUserNotify(this, GlobalLocalizedValues.LyncClientCannotStartNewChat + contact.Uri.ToString(), true);
                           }
                           catch
                           {
                              OnUserNotify(this, GlobalLocalizedValues.UnknownLyncError, true);
                           }
                        }

                        if (Debugger.DebuggingIsActive && debug != null)
                        {
                           debug.Error(GlobalLocalizedValues.LyncClientCannotStartNewChat, ex);
                        }

                        success = false;
                     }
                     catch (SystemException ex)
                     {
                        if (Debugger.DebuggingIsActive && debug != null)
                        {
                           debug.Information(ResourceTextLookup.LookupText(-444494853) + ex.Message);
                        }
                        if (ExceptionClassifier.IsExpectedException(ex))
                        {
                           if (Debugger.DebuggingIsActive && debug != null)
                           {
                              debug.Error("Lync Client[ Abort]", ex);
                           }
                        }
                        else
                        {
                           throw;
                        }
                     }
                  }

                  success = true;
               }
            }

            if (Debugger.DebuggingIsActive && debug != null)
            {
               end = "Return Value:" + success;
            }

            retVal = success;
            return retVal;
         }
         catch (Exception ex)
         {
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Error(ex);
               Exception innerException = ex.InnerException;
               while (innerException != null)
               {
                  debug.InnerError(innerException);
                  innerException = innerException.InnerException;
               }
               debug.LastException = ex;
            }

            if (Debugger.ThrowOnException)
            {
               throw ex;
            }
            if (Debugger.DebuggingIsActive && debug != null)
            {
               end = "Return Value:" + false;
            }

            return false;
         }
         finally
         {
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.StopMemberDebugging(end);
            }
         }
      }

       /// <summary>
       /// This function makes a three part call into the active conversation.
       /// </summary>
       /// <param name="contactLocation">Third party to conduct the call with.</param>
       /// <returns>Boolean value indicating the result of the call.</returns>
      [MethodName("MakeThridPartyCall")]
      private bool MakeThridPartyCall(string contactLocation)
      {
         IDebugger debug = null;
         if (Debugger.DebuggingIsActive)
         {
            debug = Debugger.UserDebugger.StartMemberDebugging();
         }

         string end = "MakeThridPartyCall";
         bool success = false;
         bool retVal;
         try
         {
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Information("Calling:" + contactLocation);
            }
            // A target equal to the looked-up text is refused with the same notice
            // MakeCallInternal uses.
            if (contactLocation.Equals(ResourceTextLookup.LookupText(-444495069)))
            {
               if (Debugger.DebuggingIsActive && debug != null)
               {
                  debug.Information("Called with the null string");
               }
               OnUserNotify(this, ResourceTextLookup.LookupText(-444485598), false);
               return false;
            }

            // Unlike MakeCall, the pattern here comes from ResourceTextLookup and is applied to
            // SIP and phone targets alike, and no extension is split off.
            Regex removeChars = new Regex(ResourceTextLookup.LookupText(-444485509), RegexOptions.IgnoreCase | RegexOptions.Compiled);
            contactLocation = removeChars.Replace(contactLocation, string.Empty);

            // If the number is not a lync address, try to make a phone call.
            if (contactLocation.Length > CallController.GetMinimumNumberLength() && !contactLocation.Contains(MagicStrings.SIPSymbol))
            {
               // This length test needs strictly more than the minimum, while MakeCallInternal
               // needs at least the minimum. A number exactly at the minimum therefore skips
               // BeforeDial here.
               if (Debugger.DebuggingIsActive && debug != null)
               {
                  debug.Information("Non Lync Number: " + contactLocation);
               }
               if (BeforeDial != null)
               {
                  contactLocation = BeforeDial(this, contactLocation);
               }
            }

            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Information("Modified target:" + contactLocation);
            }

            // Find the contact information so it can be used to set up a conversation.
            Contact contact = null;
            try
            {
               contact = contactManager.GetContactByUri(contactLocation);
            }
            catch (LyncClientException ex)
            {
               if (OnUserNotify != null)
               {
                  OnUserNotify(this, GlobalLocalizedValues.NumberInvalidOrContactNotOnList + contactLocation, true);
               }
               if (Debugger.DebuggingIsActive && debug != null)
               {
                  debug.Error(ResourceTextLookup.LookupText(-444483657), ex);
               }
               success = false;
            }
            catch (SystemException ex)
            {
               if (ExceptionClassifier.IsExpectedException(ex))
               {
                  if (Debugger.DebuggingIsActive && debug != null)
                  {
                     debug.Error("Lync Client[ Abort]", ex);
                  }
               }
               else
               {
                  throw;
               }
            }

            if (contact != null)
            {
               if (Debugger.DebuggingIsActive && debug != null)
               {
                  debug.Information(ResourceTextLookup.LookupText(-444495012));
               }

               Conversation aConversation = null;
               // Unlike MakeCallInternal, there is no check for an active call. The consultation
               // call replaces ActiveConversation below, while the original call stays in the
               // table under its own id.
               try
               {
                  // The new conversation is added to the conversation manager.  But isn't active yet until
                  // the other side has responded.
                  aConversation = LyncClient.ConversationManager.AddConversation();
               }
               catch (LyncClientException ex)
               {
                  if (OnUserNotify != null)
                  {
                     try
                     {
                        OnUserNotify(this, GlobalLocalizedValues.LyncClientCannotStartNewChat + contact.Uri.ToString(), true);
                     }
                     catch
                     {
                        OnUserNotify(this, GlobalLocalizedValues.UnknownLyncError, true);
                     }
                  }
                  if (Debugger.DebuggingIsActive && debug != null)
                  {
                     debug.Error(GlobalLocalizedValues.LyncClientCannotStartNewChat, ex);
                  }

                  success = false;
               }
               catch (SystemException ex)
               {
                  if (ExceptionClassifier.IsExpectedException(ex))
                  {
                     if (Debugger.DebuggingIsActive && debug != null)
                     {
                        debug.Error("Lync Client Conversation[ Abort]", ex);
                     }
                  }
                  else
                  {
                     throw;
                  }
               }

               if (contact != null && aConversation != null)
               {
                  if (Debugger.DebuggingIsActive && debug != null)
                  {
                     debug.Information("Non-null conversation");
                  }

                  try
                  {
                     if (Debugger.DebuggingIsActive && debug != null)
                     {
                        debug.Information("Setting up conversation");
                     }

                     // Initialize conversation
                     ActiveConversation = new LyncConversation(aConversation);
                     // Same id steps as MakeCallInternal: the counter is raised and added to the
                     // base, giving the consultation call the next id.
                     RegisterConversationEvents(ActiveConversation);
                     currentCallHandle++;
                     ActiveConversation.CallID = extensionStartHandle + currentCallHandle;
                     ActiveConversation.Direction = LyncConversation.eCallDirection.Outgoing;

                     // Add the user to the conversation.
                     Participant participant = aConversation.AddParticipant(contact);

                     if (Debugger.DebuggingIsActive && debug != null)
                     {
                        debug.Information("AddedConversation:" + ActiveConversation.CallID + ":Int:" + currentCallHandle);
                     }

                     if (Debugger.DebuggingIsActive && debug != null)
                     {
                        debug.Information("Registering this conversation");
                     }

                     ActiveConversation.IsActiveConversation = true;
                     ActiveConversation.RegisterConversationEvents(ActiveConversation.MyConversation);

                     if (Debugger.DebuggingIsActive && debug != null)
                     {
                        debug.Information("Setting up delegate abnd hanlder creation");
                     }

                     AsyncCallback connectCallback = new AsyncCallbackInvoker(new Action<IAsyncResult>(ActiveConversation.avModality.EndConnect)).InvokeCallback;

                     if (!ActiveConversation.avModality.CanInvoke(ModalityAction.Connect))
                     {
                        if (Debugger.DebuggingIsActive && debug != null)
                        {
                           debug.Information("Bad Modality");
                        }

                        // This and the later failure paths return false, which
                        // RequestTransferCallConsultative reports as a failed transfer.
                        // ActiveConversation still names the consultation wrapper afterwards.
                        OnUserNotify(this, ResourceTextLookup.LookupText(-444484260), true);
                        ActiveConversation.IsActiveConversation = false;
                        ActiveConversation.UnregisterConversationEvents(ActiveConversation.MyConversation);
                        return false;
                     }

                     // Initialize the request to create a new Lync conversation.  The call state isn't started during
                     // this process.
                     ActiveConversation.avModality.BeginConnect(connectCallback, null);
                     // success is set as soon as connecting starts. The later failure branches
                     // return false directly instead of resetting it.
                     success = true;

                     if (Debugger.DebuggingIsActive && debug != null)
                     {
                        debug.Information("Proceeding on " + ActiveConversation.CallID + ":" + ActiveConversation.Direction + " - " + ActiveConversation.GetParticipantURI());
                     }

                     object inChat;
                     object inAV;


                     if (ActiveConversation.avModality != null && ActiveConversation.avModality.AudioChannel != null && ActiveConversation.avModality.AudioChannel.Modality != null)
                     {
                        if (Debugger.DebuggingIsActive && debug != null)
                        {
                           debug.Information("PropertyChange:" + ActiveConversation.MyConversation.Modalities[ModalityTypes.AudioVideo].State);
                        }
                        inChat = null;
                        inAV = null;
                        ActiveConversation.avModality.Properties.TryGetValue(ModalityProperty.IsActive, out inChat);
                        ActiveConversation.avModality.Properties.TryGetValue(ModalityProperty.Ringing, out inAV);

                        bool ableToChat = (bool)inChat;
                        bool ableToAV = (bool)inAV;

                        if (contactLocation.Contains(MagicStrings.SIPSymbol) && ableToChat)
                        {
                           AppNewCall(ActiveConversation.CallID);
                           SignalParticipantInfo(participant);
                           if (ActiveConversation.MyConversation.Modalities[ModalityTypes.AudioVideo].State == ModalityState.Notified || ActiveConversation.MyConversation.Modalities[ModalityTypes.AudioVideo].State == ModalityState.Connecting)
                           {
                              conversations.Add(ActiveConversation.CallID, ActiveConversation);
                           }
                        }
                        else
                        {
                           if (contactLocation.Contains(MagicStrings.SIPSymbol) && !ableToChat)
                           {
                              OnUserNotify(this, ResourceTextLookup.LookupText(-444484400), true);
                              ActiveConversation.IsActiveConversation = false;
                              ActiveConversation.UnregisterConversationEvents(ActiveConversation.MyConversation);
                              return false;
                           }

                           if (!contactLocation.Contains(MagicStrings.SIPSymbol) && ableToAV)
                           {
                              AppNewCall(ActiveConversation.CallID);
                              SignalParticipantInfo(participant);
                              if (ActiveConversation.MyConversation.Modalities[ModalityTypes.AudioVideo].State != ModalityState.Invalid && ActiveConversation.MyConversation.Modalities[ModalityTypes.AudioVideo].State != ModalityState.Disconnected)
                              {
                                 conversations.Add(ActiveConversation.CallID, ActiveConversation);
                              }
                           }
                           else if (!contactLocation.Contains(MagicStrings.SIPSymbol) && !ableToAV)
                           {
                              OnUserNotify(this, ResourceTextLookup.LookupText(-444484367), true);
                              ActiveConversation.IsActiveConversation = false;
                              ActiveConversation.UnregisterConversationEvents(ActiveConversation.MyConversation);
                              return false;
                           }
                        }

                        PrintActiveCallsInDebug();
                     }
                     else
                     {
                        if (Debugger.DebuggingIsActive && debug != null)
                        {
                           debug.Information("Connection not Active");
                        }
                     }
                  }
                  catch (LyncClientException ex)
                  {
                     if (OnUserNotify != null)
                     {
                        try
                        {
                           OnUserNotify(this, GlobalLocalizedValues.LyncClientCannotStartNewChat + contact.Uri.ToString(), true);
                        }
                        catch
                        {
                           OnUserNotify(this, GlobalLocalizedValues.UnknownLyncError, true);
                        }
                     }

                     if (Debugger.DebuggingIsActive && debug != null)
                     {
                        debug.Error(GlobalLocalizedValues.LyncClientCannotStartNewChat, ex);
                     }

                     success = false;
                  }
                  catch (SystemException ex)
                  {
                     if (ExceptionClassifier.IsExpectedException(ex))
                     {
                        if (Debugger.DebuggingIsActive && debug != null)
                        {
                           debug.Error("Lync Client[ Abort]", ex);
                        }
                     }
                     else
                     {
                        throw;
                     }
                  }
               }
            }

            // RequestTransferCallConsultative uses this result to mark the transfer in progress.
            if (Debugger.DebuggingIsActive && debug != null)
            {
               end = "Return Value:" + success;
            }

            retVal = success;
            return retVal;
         }
         catch (Exception ex)
         {
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Error(ex);
               Exception innerException = ex.InnerException;
               while (innerException != null)
               {
                  debug.InnerError(innerException);
                  innerException = innerException.InnerException;
               }
               debug.LastException = ex;
            }

            if (Debugger.ThrowOnException)
            {
               throw ex;
            }
            if (Debugger.DebuggingIsActive && debug != null)
            {
               end = "Return Value:" + false;
            }

            return false;
         }
         finally
         {
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.StopMemberDebugging(end);
            }
         }
      }

      public void DialDTMF(string exp)
      {

      }
 
      /// <summary>
      /// This is not supported in this wrapper.
      /// </summary>
      /// <param name="flag">Value to set.</param>
      /// <returns>This function always throws.</returns>
      public bool SetDND(bool flag)
      {
         throw new NotSupportedException();
      }

      /// <summary>
      /// This call is not implemented in this version of the wrapper.
      /// </summary>
      /// <returns><c>false</c>.</returns>
      public bool GetDND()
      {
         return false;
      }

      /// <summary>
      /// This function is called when the user wants to answer the call.  It opens up the audio interface.
      /// </summary>
      /// <returns><c>true</c> when the function succeeds, otherwise it returns <c>false</c>.</returns>
      [MethodName("AnswerCall")]
      public bool AnswerCall()
      {
         IDebugger debug = null;
         if (Debugger.DebuggingIsActive)
         {
            debug = Debugger.UserDebugger.StartMemberDebugging();
         }

         string end = string.Empty;
         bool success = false;
         bool retVal;

         try
         {
            try
            {
               // The user is answering the phone via the software.  This causes the audio interface to be
               // opened.
               if (Debugger.DebuggingIsActive && debug != null)
               {
                  debug.Information("Answer Call");
               }
               // Answering connects the audio modality of the active call. A call that is already
               // Connected is left as it is and still counts as success.
               if (ActiveConversation != null)
               {
                  if (ActiveConversation.MyConversation.Modalities[ModalityTypes.AudioVideo].State != ModalityState.Connected)
                  {
                     AsyncCallback callback = new AsyncCallbackInvoker(new Action<IAsyncResult>(ActiveConversation.avModality.EndConnect)).InvokeCallback;
                     ActiveConversation.avModality.BeginConnect(callback, null);
                  }

                  // Assume that the conversation started, because its an active call.
                  success = true;
               }
               else
               {
                  if (Debugger.DebuggingIsActive && debug != null)
                  {
                     debug.Information("Active conversation is null");
                  }
                  // With no active call the notice is the not-signed-in text, the same one
                  // DropCall and InvokedDropCall send in that case.
                  if (OnUserNotify != null)
                  {
                     OnUserNotify(this, GlobalLocalizedValues.LyncClientNotSignedIn, false);
                  }
               }
            }
            catch (LyncClientException ex)
            {
               if (OnUserNotify != null)
               {
                  OnUserNotify(this, GlobalLocalizedValues.LyncClientActionFailed, true);
               }
               if (Debugger.DebuggingIsActive && debug != null)
               {
                  debug.Error(GlobalLocalizedValues.LyncClientActionFailed, ex);
               }

               success = false;
            }
            catch (SystemException ex)
            {
               if (ExceptionClassifier.IsExpectedException(ex))
               {
                  if (Debugger.DebuggingIsActive && debug != null)
                  {
                     debug.Error("Lync Client[ Abort]", ex);
                  }
               }
               else
               {
                  throw;
               }
            }

            if (Debugger.DebuggingIsActive && debug != null)
            {
               end = "Return Value:" + success;
            }

            retVal = success;
            return retVal;
         }
         catch (Exception ex)
         {
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Error(ex);
               Exception innerException = ex.InnerException;
               while (innerException != null)
               {
                  debug.InnerError(innerException);
                  innerException = innerException.InnerException;
               }
               debug.LastException = ex;
            }

            if (Debugger.ThrowOnException)
            {
               throw ex;
            }
            if (Debugger.DebuggingIsActive && debug != null)
            {
               end = "Return Value:" + false;
            }

            return false;
         }
         finally
         {
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.StopMemberDebugging(end);
            }
         }
      }

      /// <summary>
      /// This command causes us to drop the current call.
      /// </summary>
      /// <returns>Function will return <c>true</c> for a successful operation, otherwise it returns <c>false</c>.</returns>
      [MethodName("DropCall")]
      public bool DropCall()
      {
         IDebugger debug = null;
         if (Debugger.DebuggingIsActive)
         {
            debug = Debugger.UserDebugger.StartMemberDebugging();
         }

         string end = string.Empty;
         bool success = false;
         bool retVal;

         try
         {
            try
            {
               if (Debugger.DebuggingIsActive && debug != null)
               {
                  debug.Information("Answer Call");
               }
               PrintActiveCallsInDebug();
               if (ActiveConversation != null)
               {
                  if (Debugger.DebuggingIsActive && debug != null)
                  {
                     debug.Information("Terminating:" + ActiveConversation.CallID);
                     debug.Information("Conversation:" + ActiveConversation.MyConversation.Modalities[ModalityTypes.AudioVideo].State);
                  }

                  // Incoming call not answered,  reject the new call.
                  if (ActiveConversation.AvailableModalityActions.Contains(ModalityAction.Reject))
                  {
                     // Order matters: Reject is tried first, then Disconnect, then the Notified
                     // fallback. The first action the modality offers decides the path, and each
                     // path returns.
                     if (Debugger.DebuggingIsActive && debug != null)
                     {
                        debug.Information("Reject");
                     }
                     AsyncCallback asyncCallback = new AsyncCallbackInvoker(new Action<IAsyncResult>(ActiveConversation.avModality.EndDisconnect)).InvokeCallback;
                     if (Debugger.DebuggingIsActive && debug != null && asyncCallback != null)
                     {
                        debug.Information("Reject:Call back is not null");
                     }
                     // Reject is synchronous and declines the call with the Busy reason.
                     ActiveConversation.avModality.Reject(ModalityDisconnectReason.Busy);
                     if (Debugger.DebuggingIsActive && debug != null)
                     {
                        debug.Information(ResourceTextLookup.LookupText(-444495477));
                     }

                     // The host receives Connected and then Disconnected for the refused call, in
                     // that order.
                     OnCallStateEvent(ActiveConversation.CallID, LineCallState.Connected);
                     OnCallStateEvent(ActiveConversation.CallID, LineCallState.Disconnected);

                     // Each path releases the call itself, removing the table entry and clearing
                     // ActiveConversation, instead of waiting for ConversationRemoved. That
                     // handler then finds no entry (-1) and changes nothing.
                     ActiveConversation.IsActiveConversation = false;
                     if (conversations.ContainsKey(ActiveConversation.CallID))
                     {
                        if (Debugger.DebuggingIsActive && debug != null)
                        {
                           debug.Information("There is already a conversation for this id.  Removing.");
                        }
                        conversations.Remove(ActiveConversation.CallID);
                     }
                     else
                     {
                        if (Debugger.DebuggingIsActive && debug != null)
                        {
                           debug.Information("There wasn't an existing conversation with the active lync client.");
                        }
                     }

                     ActiveConversation = null;
                     return true;
                  }

                  if (ActiveConversation.AvailableModalityActions.Contains(ModalityAction.Disconnect))
                  {
                     // Already connected to the other party.  Disconnect it.
                     if (Debugger.DebuggingIsActive && debug != null)
                     {
                        debug.Information("Drop");
                     }
                     AsyncCallback asyncCallback = new AsyncCallbackInvoker(new Action<IAsyncResult>(ActiveConversation.avModality.EndDisconnect)).InvokeCallback;
                     if (Debugger.DebuggingIsActive && debug != null && asyncCallback != null)
                     {
                        debug.Information("Reject:Call back is not null");
                     }
                     // BeginDisconnect runs asynchronously, and Disconnected is raised at once
                     // without waiting for its callback.
                     ActiveConversation.avModality.BeginDisconnect(ModalityDisconnectReason.Busy, asyncCallback, null);
                     if (Debugger.DebuggingIsActive && debug != null)
                     {
                        debug.Information(ResourceTextLookup.LookupText(-444495573));
                     }
                     OnCallStateEvent(ActiveConversation.CallID, LineCallState.Disconnected);
                     ActiveConversation.IsActiveConversation = false;
                     if (conversations.ContainsKey(ActiveConversation.CallID))
                     {
                        if (Debugger.DebuggingIsActive && debug != null)
                        {
                           debug.Information("There is already a conversation for this id.  Removing.");
                        }
                        conversations.Remove(ActiveConversation.CallID);
                     }
                     else
                     {
                        if (Debugger.DebuggingIsActive && debug != null)
                        {
                           debug.Information("There wasn't an existing conversation with the active lync client.");
                        }
                     }

                     ActiveConversation = null;
                     return true;
                  }

                  if (ActiveConversation.MyConversation.Modalities[ModalityTypes.AudioVideo].State == ModalityState.Notified)
                  {
                     // The call has been offered but not connected.  Connect it, then drop it.
                     if (Debugger.DebuggingIsActive && debug != null)
                     {
                        debug.Information("Connected: " + ActiveConversation.MyConversation.State.ToString());
                     }

                     try
                     {
                        AsyncCallback asyncCallback = new AsyncCallbackInvoker(new Action<IAsyncResult>(ActiveConversation.avModality.EndConnect)).InvokeCallback;
                        ActiveConversation.avModality.BeginConnect(asyncCallback, null);
                        if (Debugger.DebuggingIsActive && debug != null)
                        {
                           debug.Information("Continue to connect");
                        }
                        // The nested DropCall does the release once connecting has started. Its
                        // result is not used, and this call returns true.
                        DropCall();
                        return true;
                     }
                     catch (Exception ex)
                     {
                        if (Debugger.DebuggingIsActive && debug != null)
                        {
                           debug.Error("AutodialFailure exception. ", ex);
                        }
                     }
                  }

                  // Last resort when no action applied. Only with tracing on are the available
                  // actions listed, and Disconnected and the autodial notice raised for the active
                  // id.
                  if (Debugger.DebuggingIsActive && debug != null)
                  {
                     debug.Information(ResourceTextLookup.LookupText(-444495743));
                     foreach (ModalityAction action in ActiveConversation.AvailableModalityActions)
                     {
                        debug.Information("MB Action Is:" + action);
                     }
                     OnCallStateEvent(ActiveConversation.CallID, LineCallState.Disconnected);
                     if (OnUserNotify != null)
                     {
                        OnUserNotify(this, GlobalLocalizedValues.AutodialFailure, false);
                     }
                  }
                  PrintActiveCallsInDebug();
                  if (Debugger.DebuggingIsActive && debug != null)
                  {
                     debug.Information("Event - FLEBelieve:" + currentCallHandle);
                  }
                  // Disconnected is raised for the newest id, MinimumCallHandleValue plus the
                  // counter, which may differ from the active call's id. For example, with the
                  // counter at 9 and the default base this is 524297.
                  OnCallStateEvent(currentCallHandle + MinimumCallHandleValue, LineCallState.Disconnected);

                  if (conversations.ContainsKey(ActiveConversation.CallID))
                  {
                     if (Debugger.DebuggingIsActive && debug != null)
                     {
                        debug.Information("There is already a conversation for this id.  Removing.");
                     }
                     conversations.Remove(ActiveConversation.CallID);
                  }
                  else
                  {
                     if (Debugger.DebuggingIsActive && debug != null)
                     {
                        debug.Information("There wasn't an existing conversation with the active lync client.");
                     }
                  }
                  // The call is released even though nothing was sent to Lync on this path.
                  ActiveConversation = null;
                  success = true;
               }
               else
               {
                  if (Debugger.DebuggingIsActive && debug != null)
                  {
                     debug.Information("Active conversation is null");
                  }
                  if (OnUserNotify != null)
                  {
                     OnUserNotify(this, GlobalLocalizedValues.LyncClientNotSignedIn, false);
                  }
                  PrintActiveCallsInDebug();
                  success = false;
               }
            }
            catch (LyncClientException ex)
            {
               if (OnUserNotify != null)
               {
                  OnUserNotify(this, GlobalLocalizedValues.LyncClientActionFailed, true);
               }
               if (Debugger.DebuggingIsActive && debug != null)
               {
                  debug.Error(GlobalLocalizedValues.LyncClientActionFailed, ex);
               }

               success = false;
            }
            catch (SystemException ex)
            {
               if (ExceptionClassifier.IsExpectedException(ex))
               {
                  if (Debugger.DebuggingIsActive && debug != null)
                  {
                     debug.Error("Lync Client[ Abort]", ex);
                  }
               }
               else
               {
                  throw;
               }
            }

            if (Debugger.DebuggingIsActive && debug != null)
            {
               end = "Return Value:" + success;
            }

            retVal = success;
            return retVal;
         }
         catch (Exception ex)
         {
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Error(ex);
               Exception innerException = ex.InnerException;
               while (innerException != null)
               {
                  debug.InnerError(innerException);
                  innerException = innerException.InnerException;
               }
               debug.LastException = ex;
            }

            if (Debugger.ThrowOnException)
            {
               throw ex;
            }
            if (Debugger.DebuggingIsActive && debug != null)
            {
               end = "Return Value:" + false;
            }

            return false;
         }
         finally
         {
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.StopMemberDebugging(end);
            }
         }
      }

      /// <summary>
      /// This command is invoked by a conversation when its call has been dropped.  It releases the active call.
      /// </summary>
      /// <returns>Function will return <c>true</c> for a successful operation, otherwise it returns <c>false</c>.</returns>
      [MethodName("InvokedDropCall")]
      public bool InvokedDropCall()
      {
         IDebugger debug = null;
         if (Debugger.DebuggingIsActive)
         {
            debug = Debugger.UserDebugger.StartMemberDebugging();
         }

         string end = string.Empty;
         bool success = false;
         bool retVal;

         try
         {
            try
            {
               // Raised through the active conversation's RequestDropCallEvent. Only bookkeeping
               // is done: Disconnected goes to the host, the table entry is removed and
               // ActiveConversation is cleared. Nothing is sent to Lync, and the active call is
               // the one released, whichever conversation raised the event.
               PrintActiveCallsInDebug();
               if (ActiveConversation != null)
               {
                  if (Debugger.DebuggingIsActive && debug != null)
                  {
                     debug.Information("Terminating:" + ActiveConversation.CallID);
                     debug.Information("Conversation:" + ActiveConversation.MyConversation.Modalities[ModalityTypes.AudioVideo].State);
                  }

                  OnCallStateEvent(ActiveConversation.CallID, LineCallState.Disconnected);

                  if (conversations.ContainsKey(ActiveConversation.CallID))
                  {
                     if (Debugger.DebuggingIsActive && debug != null)
                     {
                        debug.Information("There is already a conversation for this id.  Removing.");
                     }
                     conversations.Remove(ActiveConversation.CallID);
                  }
                  else
                  {
                     if (Debugger.DebuggingIsActive && debug != null)
                     {
                        debug.Information("There wasn't an existing conversation with the active lync client.");
                     }
                  }

                  ActiveConversation = null;
                  success = true;
               }
               else
               {
                  if (Debugger.DebuggingIsActive && debug != null)
                  {
                     debug.Information("Active conversation is null");
                  }
                  if (OnUserNotify != null)
                  {
                     OnUserNotify(this, GlobalLocalizedValues.LyncClientNotSignedIn, false);
                  }
                  PrintActiveCallsInDebug();
                  success = false;
               }
            }
            catch (LyncClientException ex)
            {
               if (OnUserNotify != null)
               {
                  OnUserNotify(this, GlobalLocalizedValues.LyncClientActionFailed, true);
               }
               if (Debugger.DebuggingIsActive && debug != null)
               {
                  debug.Error(GlobalLocalizedValues.LyncClientActionFailed, ex);
               }

               success = false;
            }
            catch (SystemException ex)
            {
               if (ExceptionClassifier.IsExpectedException(ex))
               {
                  if (Debugger.DebuggingIsActive && debug != null)
                  {
                     debug.Error("Lync Client[ Abort]", ex);
                  }
               }
               else
               {
                  throw;
               }
            }

            if (Debugger.DebuggingIsActive && debug != null)
            {
               end = "Return Value:" + success;
            }

            retVal = success;
            return retVal;
         }
         catch (Exception ex)
         {
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Error(ex);
               Exception innerException = ex.InnerException;
               while (innerException != null)
               {
                  debug.InnerError(innerException);
                  innerException = innerException.InnerException;
               }
               debug.LastException = ex;
            }

            if (Debugger.ThrowOnException)
            {
               throw ex;
            }
            if (Debugger.DebuggingIsActive && debug != null)
            {
               end = "Return Value:" + false;
            }

            return false;
         }
         finally
         {
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.StopMemberDebugging(end);
            }
         }
      }

      /// <summary>
      /// This function drops all of the calls.
      /// </summary>
      /// <returns><c>true</c> for a successful operation, <c>false</c> if the function fails.</returns>
      [MethodName("DropAllCalls")]
      public bool DropAllCalls()
      {
         IDebugger debug = null;
         if (Debugger.DebuggingIsActive)
         {
            debug = Debugger.UserDebugger.StartMemberDebugging();
         }

         string end = "DropAllCalls";
         // success starts true and turns false on the first failure. After that the && short
         // circuit skips DropCall, but Disconnected is still raised for each id.
         bool success = true;
         bool retVal;
         try
         {
            if (conversations != null)
            {
               if (Debugger.DebuggingIsActive && debug != null)
               {
                  debug.Information("Attempting to Terminating:");
               }

               // Loops over a copy because DropCall removes entries from the table during the
               // loop.
               foreach (KeyValuePair<int, LyncConversation> pair in new List<KeyValuePair<int, LyncConversation>>(conversations))
               {
                  try
                  {
                     // DropCall always acts on ActiveConversation; the pair supplies only the id
                     // for the Disconnected event that follows.
                     success = success && DropCall();
                     OnCallStateEvent(pair.Key, LineCallState.Disconnected);
                  }
                  catch (Exception ex)
                  {
                     success = false;
                     if (Debugger.DebuggingIsActive && debug != null)
                     {
                        debug.Error("Cannot drop call: " + pair.Key, ex);
                     }
                  }
               }
               // Entries that DropCall did not remove are discarded here.
               conversations.Clear();
            }

            if (ActiveConversation != null)
            {
               if (Debugger.DebuggingIsActive && debug != null)
               {
                  debug.Information("Conversations:" + ActiveConversation.CallID);
               }
               // If DropCall left an active call, it gets one more Disconnected.
               OnCallStateEvent(ActiveConversation.CallID, LineCallState.Disconnected);
            }

            // Make sure we reset our state before reinitializing
            ActiveConversation = null;

            if (conversationManager != null && conversationManager.Conversations != null && Debugger.DebuggingIsActive && debug != null)
            {
               debug.Information("Left in CM" + conversationManager.Conversations.Count + ".");
            }

            // Forgets and then relinks the client, so the handlers are re-attached. Initialize's
            // result is not part of the return value.
            ShutDown();
            Initialize(null);
            retVal = success;

            if (Debugger.DebuggingIsActive && debug != null)
            {
               end = "Return Value:" + success;
            }

            return retVal;
         }
         catch (Exception ex)
         {
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Error(ex);
               Exception innerException = ex.InnerException;
               while (innerException != null)
               {
                  debug.InnerError(innerException);
                  innerException = innerException.InnerException;
               }
               debug.LastException = ex;
            }

            if (Debugger.ThrowOnException)
            {
               throw ex;
            }
            if (Debugger.DebuggingIsActive && debug != null)
            {
               end = ResourceTextLookup.LookupText(-444493972);
            }

            return false;
         }
         finally
         {
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.StopMemberDebugging(end);
            }
         }
      }

      /// <summary>
      /// This command puts the call on hold on Lync.
      /// </summary>
      /// <returns>This function always returns <c>false</c>.</returns>
      public bool HoldCall()
      {
         return false;
      }

      /// <summary>
      /// This command takes the current call off hold on Lync.
      /// </summary>
      /// <returns>This function always returns <c>false</c>.</returns>
      public bool UnHoldCall()
      {
         return false;
      }

      /// <summary>
      /// This function records an active call to disk.
      /// </summary>
      /// <param name="filename">Location to store the recording to.</param>
      public void RecordCall(string filename)
      {
      }

      /// <summary>
      /// This function is a debugger call that shows all of the active calls.
      /// </summary>
      [MethodName("PrintActiveCallsInDebug")]
      private void PrintActiveCallsInDebug()
      {
         IDebugger debug = null;
         if (Debugger.DebuggingIsActive)
         {
            debug = Debugger.UserDebugger.StartMemberDebugging();
         }

         try
         {
            // With tracing on, writes one line per tracked call in the form
            // id:direction:conversation state: followed by the participant URIs, for example
            // 524289:Outgoing:Active: and then the URIs.
            if (Debugger.DebuggingIsActive && debug != null)
            {
               string outString;
               foreach (KeyValuePair<int, LyncConversation> pair in conversations)
               {
                  outString = pair.Key + ":" + pair.Value.Direction + ":" + pair.Value.MyConversation.State + ":";
                  foreach (Participant p in pair.Value.MyConversation.Participants)
                  {
                     outString = outString + p.Contact.Uri + " ";
                  }
                  debug.Information(outString);
               }
            }

            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Information("Event Handler End");
            }
         }
         catch (Exception ex)
         {
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Error(ex);
               Exception innerException = ex.InnerException;
               while (innerException != null)
               {
                  debug.InnerError(innerException);
                  innerException = innerException.InnerException;
               }
               debug.LastException = ex;
            }

            if (Debugger.ThrowOnException)
            {
               throw ex;
            }
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Information("Event Handler End");
            }
         }
         finally
         {
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.StopMemberDebugging();
            }
         }
      }

      /// <summary>
      /// This function checks to see if the string handle is a valid value.
      /// </summary>
      /// <param name="handle">Handle to check.</param>
      /// <returns><c>true</c> if the value is valid, otherwise it returns <c>false</c>.</returns>
      public bool CallHandleIsValid(int handle)
      {
         // Make sure the value is within the range of handles reserved for lync.
         return (handle >= MinimumCallHandleValue && handle <= MaximumCallHandleValue);
      }

      /// <summary>
      /// This function determines if the line is busy.
      /// </summary>
      /// <returns><c>true</c> if there is an active call.</returns>
      public bool LineBusy()
      {
         return ActiveConversation != null;
      }

      #endregion

      #region ILinePlugin Members

      /// <summary>
      /// This function returns the configuration control for the Lync plugin from this plugin.
      /// </summary>
      /// <returns>A reference to this plugin's ucLyncPlugin.</returns>
      IPluginConfiguration ILinePlugin.GetConfigControl()
      {
         // Each call creates a new configuration control bound to this wrapper. Its translation
         // requests go to FLELocalized, which passes them to the host.
         ucLyncPlugin retVal = new ucLyncPlugin(this);
         ((IPluginConfiguration)retVal).OnTranslationRequest += FLELocalized;
         return retVal;
      }

      /// <summary>
      /// This call returns a localized string.
      /// </summary>
      /// <param name="group">The group values for this object.</param>
      /// <param name="label">The label part of the group.</param>
      /// <returns>A string containing a localized value.</returns>
      private string FLELocalized(string group, string label)
      {
         string retVal = string.Empty;
         // Without a host handler the empty string is returned.
         if (OnTranslationRequest != null)
         {
            retVal = OnTranslationRequest(group, label);
         }
         return retVal;
      }

      /// <summary>
      /// This function is not implemented in this plugin.
      /// </summary>
      /// <returns>A null object.</returns>
      ISetupPlugin ILinePlugin.GetSetupPlugin()
      {
         return null;
      }

      /// <summary>
      /// This call returns the current call session.
      /// </summary>
      public object CurrentCall
      {
         get
         {
            return null;
         }
      }

      /// <summary>
      /// This call checks to see if the line is active
      /// </summary>
      bool ILinePlugin.IsCallActive
      {
         get
         {
            return ActiveConversation != null;
         }
      }

      /// <summary>
      /// This parameter detects if there is a consultive transfer call active.
      /// </summary>
      public bool IsConsultiveTransferCallActive
      {
         get
         {
            try
            {
               // The flag lives on the active conversation, so it follows whichever call is
               // active. With no active call, the getter gives false and the setter drops the
               // value.
               if (ActiveConversation != null)
               {
                  return ActiveConversation.TransferInProgress;
               }
            }
            catch
            {
            }
            return false;
         }
         set
         {
            if (ActiveConversation != null)
            {
               ActiveConversation.TransferInProgress = value;
            }
         }
      }

      /// <summary>
      /// Determines if the Lync 2013 chat is enabled.
      /// </summary>
      public bool IsChat2013Enabled
      {
         get
         {
            return isChat2013Enabled;
         }
         set
         {
            isChat2013Enabled = value;
         }
      }

      /// <summary>
      /// Determines if the Lync 2010 chat is enabled.
      /// </summary>
      public bool IsChat2010Enabled
      {
         get
         {
            return isChat2010Enabled;
         }
         set
         {
            isChat2010Enabled = value;
         }
      }

      /// <summary>
      /// Determines if a consultative transfer is ready to be executed.
      /// </summary>
      public bool IsReadyToExecuteConsultativeTransfer
      {
         get
         {
            return isReadyToExecuteConsultativeTransfer;
         }
         set
         {
            isReadyToExecuteConsultativeTransfer = value;
         }
      }

      /// <summary>
      /// This plugin supports presence information.
      /// </summary>
      public bool SupportsPresenceInfo
      {
         get
         {
            return true;
         }
      }
      #endregion

      #region ILinePlugin

      /// <summary>
      /// This property determines if this plugin should be the default plugin manager.  The default
      /// plugin manager is used for clicking on dialing a number on the Lync client.
      /// </summary>
      public bool IsDefaultInterface
      {
         get
         {
            return isDefaultInterface;
         }
         set
         {
            isDefaultInterface = value;
         }
      }

      /// <summary>
      /// This property returns the supported transfer modes for this plugin.
      /// </summary>
      public SupportedTransferModes SupportedTransferModes
      {
         get
         {
            return SupportedTransferModes.AttendedTransfer;
         }
      }

      /// <summary>
      /// This method is used to request a consultative transfer call with the name or identifier given as the target
      /// </summary>
      /// <param name="targetIdentifier">The target identifier for the conference.</param>
      /// <returns><c>true</c> if we process the request properly, otherwise it returns <c>false</c>.</returns>
      [MethodName("RequestTransferCallConsultative")]
      public bool RequestTransferCallConsultative(string targetIdentifier)
      {
         IDebugger debug = null;
         if (Debugger.DebuggingIsActive)
         {
            debug = Debugger.UserDebugger.StartMemberDebugging();
         }

         string end = "RequestTransferCallConsultative";
         bool success = false;

         try
         {
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Information("TargetIdentifier:[" + targetIdentifier);
            }
            // The flag is first cleared on the call that is active now. MakeThridPartyCall then
            // makes the consultation call active, so on success the result is stored on the new
            // call.
            IsConsultiveTransferCallActive = false;
            IsConsultiveTransferCallActive = MakeThridPartyCall(targetIdentifier);
            // Read back from whichever call is active, which gives false if no call is active.
            success = IsConsultiveTransferCallActive;
            if (Debugger.DebuggingIsActive && debug != null)
            {
               end = "Return Value:" + success;
            }
            if (OnUserNotify != null && !success)
            {
               OnUserNotify(this, GlobalLocalizedValues.TransferCallFailed, true);
            }

            return success;
         }
         catch (Exception ex)
         {
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Error(ex);
               Exception innerException = ex.InnerException;
               while (innerException != null)
               {
                  debug.InnerError(innerException);
                  innerException = innerException.InnerException;
               }
               debug.LastException = ex;
            }

            if (Debugger.ThrowOnException)
            {
               throw ex;
            }
            if (Debugger.DebuggingIsActive && debug != null)
            {
               end = "Return Value:" + false;
            }

            return false;
         }
         finally
         {
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.StopMemberDebugging(end);
            }
         }
      }

      /// <summary>
      /// This function is not supported by this plugin.
      /// </summary>
      /// <returns>This function always throws.</returns>
      public bool ConnectTransferCallConsultative()
      {
         throw new NotSupportedException(GlobalLocalizedValues.NotImplemented);
      }

      /// <summary>
      /// This function drops the consultative call.
      /// </summary>
      /// <returns><c>false</c>.</returns>
      public bool DropConsultativeCall()
      {
         return false;
      }

      /// <summary>
      /// This function transfers a call blind to the target given.
      /// </summary>
      /// <param name="inTarget">Phone number to transfer the call to.</param>
      /// <returns><c>true</c> if the command succeeds, otherwise it returns <c>false</c>.</returns>
      [MethodName("TransferCallBlind")]
      public bool TransferCallBlind(string inTarget)
      {
         IDebugger debug = null;
         if (Debugger.DebuggingIsActive)
         {
            debug = Debugger.UserDebugger.StartMemberDebugging();
         }

         Contact contact;
         string end = string.Empty;
         bool success = false;
         bool retVal;

         try
         {
            // Needs an active call. The target is resolved through contactManager, so a prior
            // successful Initialize is needed too.
            if (ActiveConversation != null && ActiveConversation.MyConversation != null)
            {
               contact = null;
               try
               {
                  // A target that does not resolve gives the invalid-number notice and a result of
                  // false.
                  contact = contactManager.GetContactByUri(inTarget);
               }
               catch (LyncClientException ex)
               {
                  if (OnUserNotify != null)
                  {
                     OnUserNotify(this, GlobalLocalizedValues.NumberInvalidOrContactNotOnList + inTarget, true);
                  }
                  if (Debugger.DebuggingIsActive && debug != null)
                  {
                     debug.Error("On Error Reported", ex);
                  }

                  success = false;
               }
               catch (SystemException ex)
               {
                  if (ExceptionClassifier.IsExpectedException(ex))
                  {
                     if (Debugger.DebuggingIsActive && debug != null)
                     {
                        debug.Error("Lync Client[ Abort]", ex);
                     }
                  }
                  else
                  {
                     throw;
                  }
               }

               if (contact != null)
               {
                  if (Debugger.DebuggingIsActive && debug != null)
                  {
                     debug.Information("Connecting to" + contact.Uri);
                  }

                  // These are OUT parameters that return back the transfer state and members.  
                  List<string> left = new List<string>();
                  // The state array carries the initial state, an empty member list and the
                  // modality. TransferModalityCallback unpacks them to call EndTransfer.
                  ActiveConversation.avModality.BeginTransfer(contact, TransferOptions.None, TransferModalityCallback, new object[] { ModalityState.Transferring, left, ActiveConversation.avModality });

                  // The transfer is marked in progress as soon as it starts. True means only that
                  // BeginTransfer was issued, not that the transfer completed.
                  ActiveConversation.TransferInProgress = true;
                  success = true;
               }
            }
            else
            {
               if (Debugger.DebuggingIsActive && debug != null)
               {
                  debug.Information("Active conversation is null");
               }
               if (OnUserNotify != null)
               {
                  OnUserNotify(this, GlobalLocalizedValues.LyncClientNotSignedIn, true);
               }
            }

            if (Debugger.DebuggingIsActive && debug != null)
            {
               end = "Return Value:" + success;
            }

            retVal = success;
            return retVal;
         }
         catch (Exception ex)
         {
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Error(ex);
               Exception innerException = ex.InnerException;
               while (innerException != null)
               {
                  debug.InnerError(innerException);
                  innerException = innerException.InnerException;
               }
               debug.LastException = ex;
            }

            if (Debugger.ThrowOnException)
            {
               throw ex;
            }
            if (Debugger.DebuggingIsActive && debug != null)
            {
               end = "Return Value:" + false;
            }

            return false;
         }
         finally
         {
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.StopMemberDebugging(end);
            }
         }
      }

      /// <summary>
      /// THis is a callback handler for the Lync client transfer modality function.
      /// </summary>
      /// <param name="result">The results from the Lync client.</param>
      [MethodName("TransferModalityCallback")]
      private void TransferModalityCallback(IAsyncResult result)
      {
         IDebugger debug = null;
         if (Debugger.DebuggingIsActive)
         {
            debug = Debugger.UserDebugger.StartMemberDebugging();
         }

         try
         {
            // Acts only on a completed result while a call is active, and clears the consultation
            // target first. The state and list read from AsyncState are only starting values,
            // which EndTransfer overwrites through its out parameters.
            if (result.IsCompleted && ActiveConversation != null)
            {
               ActiveConversation.ConsultTransferTargetConversation = null;
               object[] data = (object[])result.AsyncState;
               ModalityState state = (ModalityState)data[0];
               IList<String> memberList = (List<string>)data[1];
               ((AVModality)data[2]).EndTransfer(out state, out memberList, result);
               if (Debugger.DebuggingIsActive && debug != null)
               {
                  debug.Information("Transfered Member Call State: " + state.ToString());
               }
            }

            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Information("Event Handler End");
            }
         }
         catch (Exception ex)
         {
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Error(ex);
               Exception innerException = ex.InnerException;
               while (innerException != null)
               {
                  debug.InnerError(innerException);
                  innerException = innerException.InnerException;
               }
               debug.LastException = ex;
            }

            if (Debugger.ThrowOnException)
            {
               throw ex;
            }
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Information("Event Handler End");
            }
         }
         finally
         {
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.StopMemberDebugging();
            }
         }
      }

      #endregion

      #region Plugin Description Properties

      /// <summary>
      /// This function detects whether the current plugin is ready for action.
      /// </summary>
      public bool PluginReady
      {
         get
         {
            try
            {
               // Reading LyncClient may look the client up as a side effect. Ready means that
               // client is SignedIn, and any exception gives false.
               if (LyncClient != null)
               {
                  return lyncClient.State == ClientState.SignedIn;
               }
            }
            catch
            {
               return false;
            }
            return false;
         }
      }

      /// <summary>
      /// This string describes the reason that the plugin failed.
      /// </summary>
      public string PluginFailedReason
      {
         get
         {
            return pluginFailedReason;
         }
         set
         {
            pluginFailedReason = value;
         }
      }

      /// <summary>
      /// This function details the short name of the plugin.
      /// </summary>
      public string PluginName
      {
         get
         {
            return "Lync";
         }
      }

      /// <summary>
      /// This function returns the name that the plugin prefers to be called by.
      /// </summary>
      public string DisplayName
      {
         get
         {
            return "Microsoft Lync";
         }
      }

      /// <summary>
      /// This function returns the short name of the plugin.
      /// </summary>
      public string PluginShortName
      {
         get
         {
            return "Lync";
         }
      }

      /// <summary>
      /// This function returns the action name of the client.
      /// </summary>
      public string PluginActionName
      {
         get
         {
            // The English default is passed as the label, so the host can return it when it has no
            // translation. The group key is PluginName plus LyncClientAction, which gives
            // LyncLyncClientAction.
            string retVal = "Call using Lync ";
            if (OnTranslationRequest != null)
            {
               retVal = OnTranslationRequest(PluginName + "LyncClientAction", retVal);
            }
            return retVal;
         }
      }
      #endregion

      #region Transfer, Presence and Pending Call Functions

      /// <summary>
      /// This function reports the caller and callee information of a call that took over the line.
      /// </summary>
      /// <param name="callId">The call id of the conversation.</param>
      [MethodName("IncomingTransfer")]
      internal void HandleIncomingTransfer(int callId)
      {
         IDebugger debug = null;
         if (Debugger.DebuggingIsActive)
         {
            debug = Debugger.UserDebugger.StartMemberDebugging();
         }

         try
         {
            try
            {
               if (Debugger.DebuggingIsActive && debug != null)
               {
                  debug.Information(ResourceTextLookup.LookupText(-444494101));
               }
               if (Debugger.DebuggingIsActive && debug != null)
               {
                  debug.Information(ResourceTextLookup.LookupText(-444494105) + callId);
               }

               // Ids of 0 or less are ignored. For a tracked id both URIs are read. If the id is
               // not in the table or reading fails, both stay empty and the host still gets the
               // event with empty strings.
               if (callId > 0)
               {
                  string participantUri = string.Empty;
                  string selfUri = string.Empty;
                  if (conversations.ContainsKey(callId))
                  {
                     try
                     {
                        participantUri = conversations[callId].GetParticipantURI();
                        selfUri = conversations[callId].GetSelfURI();
                        if (Debugger.DebuggingIsActive && debug != null)
                        {
                           debug.Information(ResourceTextLookup.LookupText(-444494321) + participantUri);
                           debug.Information(ResourceTextLookup.LookupText(-444494275) + selfUri + ResourceTextLookup.LookupText(-444494301));
                        }
                     }
                     catch (Exception ex)
                     {
                        if (Debugger.DebuggingIsActive && debug != null)
                        {
                           debug.Error(ResourceTextLookup.LookupText(-444494263), ex);
                        }
                     }
                  }
                  else if (Debugger.DebuggingIsActive && debug != null)
                  {
                     debug.Information(ResourceTextLookup.LookupText(-444494238));
                     foreach (KeyValuePair<int, LyncConversation> kvp in conversations)
                     {
                        debug.Information(ResourceTextLookup.LookupText(-444494430) + kvp.Key + ResourceTextLookup.LookupText(-444494385) + kvp.Value.GetParticipantURI() + ResourceTextLookup.LookupText(-444494396));
                     }
                     debug.Information(ResourceTextLookup.LookupText(-444494340));
                  }

                  if (Debugger.DebuggingIsActive && debug != null)
                  {
                     string separator = ResourceTextLookup.LookupText(-444494385);
                     debug.Information(ResourceTextLookup.LookupText(-444494577) + callId + separator + participantUri + separator + participantUri + separator + selfUri + separator + selfUri + ResourceTextLookup.LookupText(-444494551));
                  }
                  // The participant URI fills the second and third arguments and the self URI the
                  // fourth and fifth, whereas SignalParticipantInfo sends null in the third and
                  // fifth.
                  OnCallStateInfoEvent(callId, participantUri, participantUri, selfUri, selfUri, null, null);
               }
            }
            catch (Exception ex)
            {
               // Any failure while raising the event is only traced, so ConversationRemoved
               // carries on after calling this.
               if (Debugger.DebuggingIsActive && debug != null)
               {
                  debug.Error(ResourceTextLookup.LookupText(-444494510), ex);
               }
            }

            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Information("Event Handler End");
            }
         }
         catch (Exception ex)
         {
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Error(ex);
               Exception innerException = ex.InnerException;
               while (innerException != null)
               {
                  debug.InnerError(innerException);
                  innerException = innerException.InnerException;
               }
               debug.LastException = ex;
            }

            if (Debugger.ThrowOnException)
            {
               throw ex;
            }
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Information("Event Handler End");
            }
         }
         finally
         {
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.StopMemberDebugging();
            }
         }
      }

      /// <summary>
      /// This call returns a localized string, unless the request would come back to this plugin.
      /// </summary>
      /// <param name="group">The group values for this object.</param>
      /// <param name="label">The label part of the group.</param>
      /// <returns>A string containing a localized value, or the label when the lookup fails.</returns>
      internal string TranslateSafe(string group, string label)
      {
         try
         {
            // Starts from a looked-up default. With a host handler the label becomes the fallback,
            // and the handler is asked only when its Target is not this wrapper, which keeps a
            // request from coming back here. For a list of handlers, Target is the last
            // subscriber's. Any exception returns the label.
            string retVal = ResourceTextLookup.LookupText(-444494523);
            if (OnTranslationRequest != null)
            {
               retVal = label;
               if (OnTranslationRequest.Target != this)
               {
                  retVal = OnTranslationRequest(group, label);
               }
            }
            return retVal;
         }
         catch
         {
            return label;
         }
      }

      /// <summary>
      /// This function returns the presence of a contact.
      /// </summary>
      /// <param name="inTarget">The contact to look up.</param>
      /// <returns>The presence state of the contact.</returns>
      [MethodName("GetPresenceInfo")]
      public PresenceInfoState GetPresenceInfo(string inTarget)
      {
         IDebugger debug = null;
         if (Debugger.DebuggingIsActive)
         {
            debug = Debugger.UserDebugger.StartMemberDebugging();
         }

         string end = string.Empty;
         PresenceInfoState state = PresenceInfoState.Unknown;
         Contact contact;

         try
         {
            contact = null;
            try
            {
               // Free and FreeIdle map to Available, Busy and BusyIdle to Busy, and DoNotDisturb
               // and Away to their own states. Any other availability, an unknown contact or a
               // lookup error leaves Unknown.
               contact = contactManager.GetContactByUri(inTarget);
               if (contact != null)
               {
                  switch ((ContactAvailability)contact.GetContactInformation(ContactInformationType.Availability))
                  {
                     case ContactAvailability.Free:
                     case ContactAvailability.FreeIdle:
                        state = PresenceInfoState.Available;
                        break;
                     case ContactAvailability.DoNotDisturb:
                        state = PresenceInfoState.DoNotDisturb;
                        break;
                     case ContactAvailability.Busy:
                     case ContactAvailability.BusyIdle:
                        state = PresenceInfoState.Busy;
                        break;
                     case ContactAvailability.Away:
                        state = PresenceInfoState.Away;
                        break;
                  }
               }
            }
            catch (LyncClientException ex)
            {
               if (OnUserNotify != null)
               {
                  OnUserNotify(this, GlobalLocalizedValues.NumberInvalidOrContactNotOnList + inTarget, true);
               }
               if (Debugger.DebuggingIsActive && debug != null)
               {
                  debug.Error("On Error Reported", ex);
               }
            }
            catch (SystemException ex)
            {
               if (ExceptionClassifier.IsExpectedException(ex))
               {
                  if (Debugger.DebuggingIsActive && debug != null)
                  {
                     debug.Error("Lync Client[ Abort]", ex);
                  }
               }
               else
               {
                  throw;
               }
            }

            if (Debugger.DebuggingIsActive && debug != null)
            {
               end = "Return Value:" + state;
            }

            return state;
         }
         catch (Exception ex)
         {
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Error(ex);
               Exception innerException = ex.InnerException;
               while (innerException != null)
               {
                  debug.InnerError(innerException);
                  innerException = innerException.InnerException;
               }
               debug.LastException = ex;
            }

            if (Debugger.ThrowOnException)
            {
               throw ex;
            }
            if (Debugger.DebuggingIsActive && debug != null)
            {
               end = "Return Value:" + PresenceInfoState.Unknown;
            }

            return PresenceInfoState.Unknown;
         }
         finally
         {
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.StopMemberDebugging(end);
            }
         }
      }

      /// <summary>
      /// This function gives up on a call that was waiting for the Lync client to sign in.
      /// </summary>
      /// <param name="sender">The sender of the timer event.</param>
      /// <param name="e">The data for the timer event.</param>
      [MethodName("OnTimeElapsedEvent")]
      private void OnTimeElapsedEvent(object sender, System.Timers.ElapsedEventArgs e)
      {
         IDebugger debug = null;
         if (Debugger.DebuggingIsActive)
         {
            debug = Debugger.UserDebugger.StartMemberDebugging();
         }

         try
         {
            // Fires once, two minutes after MakeCall held a call. If the call is still waiting,
            // MockFailedOutgoingCall shows the host that it failed and the held call is dropped.
            // Either way, the timer is then disposed.
            if (pendingCall != null)
            {
               if (OnUserNotify != null)
               {
                  OnUserNotify(this, ResourceTextLookup.LookupText(-444494673), false);
               }
               MockFailedOutgoingCall(pendingCallTarget);
               pendingCall -= MakeCallInternal;
               pendingCall = null;
               // Set to null rather than empty. lyncClient_StateChanged also needs pendingCall,
               // which is now null, so nothing is replayed.
               pendingCallTarget = null;
               if (Debugger.DebuggingIsActive && debug != null)
               {
                  debug.Information(ResourceTextLookup.LookupText(-444494644));
               }
            }

            if (retryTimer != null)
            {
               try
               {
                  retryTimer.Stop();
                  retryTimer.Enabled = false;
                  retryTimer.Close();
                  try
                  {
                     retryTimer.Dispose();
                  }
                  catch
                  {
                  }
                  retryTimer = null;
                  if (Debugger.DebuggingIsActive && debug != null)
                  {
                     debug.Information("EventCleared");
                  }
               }
               catch (Exception ex)
               {
                  if (Debugger.DebuggingIsActive && debug != null)
                  {
                     debug.Error("Timer Stop Exception - 2 -", ex);
                  }
               }
            }

            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Information("Event Handler End");
            }
         }
         catch (Exception ex)
         {
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Error(ex);
               Exception innerException = ex.InnerException;
               while (innerException != null)
               {
                  debug.InnerError(innerException);
                  innerException = innerException.InnerException;
               }
               debug.LastException = ex;
            }

            if (Debugger.ThrowOnException)
            {
               throw ex;
            }
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Information("Event Handler End");
            }
         }
         finally
         {
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.StopMemberDebugging();
            }
         }
      }

      /// <summary>
      /// This function reports a new outgoing call that is disconnected right away, so the host
      /// knows that the call could not be placed.
      /// </summary>
      /// <param name="target">The target of the call.</param>
      [MethodName("MockFailedOutgoingCall")]
      private void MockFailedOutgoingCall(string target)
      {
         IDebugger debug = null;
         if (Debugger.DebuggingIsActive)
         {
            debug = Debugger.UserDebugger.StartMemberDebugging();
         }

         try
         {
            // Uses a fresh id and plays a whole short call to the host: AppNewCall, the info event
            // with the target in the fourth argument, then Offering and Disconnected. With the
            // counter at 3 and the default base the id is 524292. Nothing is added to the table.
            currentCallHandle++;
            int callId = currentCallHandle + extensionStartHandle;
            AppNewCall(callId);
            OnCallStateInfoEvent(callId, ResourceTextLookup.LookupText(-444494798), null, target, null, null, null);
            OnCallStateEvent(callId, LineCallState.Offering);
            OnCallStateEvent(callId, LineCallState.Disconnected);

            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Information("Event Handler End");
            }
         }
         catch (Exception ex)
         {
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Error(ex);
               Exception innerException = ex.InnerException;
               while (innerException != null)
               {
                  debug.InnerError(innerException);
                  innerException = innerException.InnerException;
               }
               debug.LastException = ex;
            }

            if (Debugger.ThrowOnException)
            {
               throw ex;
            }
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Information("Event Handler End");
            }
         }
         finally
         {
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.StopMemberDebugging();
            }
         }
      }

      /// <summary>
      /// This function is not supported by this plugin.
      /// </summary>
      /// <param name="lineCallState">The call state to raise.</param>
      public void RaiseCallEvent(LineCallState lineCallState)
      {
         throw new NotSupportedException();
      }

      /// <summary>
      /// This function is not supported by this plugin.
      /// </summary>
      public void RaiseCallInfoEvent(string callerNumber, string callerFullName, string calleeNumber, string CalleeFullName)
      {
         throw new NotSupportedException();
      }
      #endregion
   }
}
