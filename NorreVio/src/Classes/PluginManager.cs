/*
 * Loads call-handling line plugins from assemblies listed in the registry and keeps them available
 * for lookup by call id, name or type. RegisterAllPlugins reads a '|'-separated list of registry
 * keys and reads each key's "assembly|type" value. It passes each entry to RegisterPlugin(string,
 * ...), which loads the assembly, creates the instance and forwards its notices, then hands the
 * object to RegisterPlugin(ILinePlugin). That overload hooks error, translation and default-change
 * events, applies stored settings, initializes enabled plugins and assigns an image list offset.
 * It then files the plugin into RegisteredPlugins (enabled only) and AllPlugins (every one), and
 * chat-capable plugins also go into RegisteredChatPlugins. The plugin lists, DefaultPlugin and the
 * _OnUserNotify handler are shared by all of these paths, and SavePluginSettings writes a plugin's
 * settings back to the current-user registry key that registration reads first.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using ALVORIA.CrmDataProvider.DPController;
using ALVORIA.CrmDataProvider.PerfectCoding;
using ALVORIA.CrmDataProvider.Helper;
using ALVORIA.CrmDataProvider;
using NorreVio.Controller;
using NorreVio.ViewModel;
using System.Windows;
using ALVORIA.PluginInterfaces.Interfaces;
using GalaSoft.MvvmLight.Threading;

namespace NorreVio.Classes
{
    public partial class PluginManager
    {
        #region Events
        // call button clicked
        private PluginCallInitialized _OnCallButtonClicked;
        /// <summary>
        /// Custom accessors keep the handler chain in a plain field, so the class can test it for
        /// null and raise it directly while subscribers are added or removed lock-free from any
        /// thread.
        /// </summary>
        public event PluginCallInitialized OnCallButtonClicked
        {
            add
            {
                PluginCallInitialized expectedHandlers;
                PluginCallInitialized currentHandlers = _OnCallButtonClicked;
                do
                {
                    expectedHandlers = currentHandlers;
                    PluginCallInitialized updatedHandlers = (PluginCallInitialized)Delegate.Combine(expectedHandlers, value);
                    // CompareExchange stores the combined delegate only if the field still holds
                    // the value read into expectedHandlers; otherwise it returns the newer value and the loop
                    // retries against it.
                    currentHandlers = System.Threading.Interlocked.CompareExchange<PluginCallInitialized>(ref _OnCallButtonClicked, updatedHandlers, expectedHandlers);
                } while (currentHandlers != expectedHandlers);
            }
            // Same retry loop as add; Delegate.Remove drops the last matching occurrence of value,
            // and removing a handler that is not subscribed leaves the chain unchanged, so the
            // exchange still succeeds.
            remove
            {
                PluginCallInitialized expectedHandlers;
                PluginCallInitialized currentHandlers = _OnCallButtonClicked;
                do
                {
                    expectedHandlers = currentHandlers;
                    PluginCallInitialized updatedHandlers = (PluginCallInitialized)Delegate.Remove(expectedHandlers, value);
                    currentHandlers = System.Threading.Interlocked.CompareExchange<PluginCallInitialized>(ref _OnCallButtonClicked, updatedHandlers, expectedHandlers);
                } while (currentHandlers != expectedHandlers);
            }
        }
        // notify user
        private NotifyEventHandler _OnUserNotify;
        /// <summary>
        /// Shared sink for plugin notices: the forwarding delegates hooked in the registration
        /// methods raise _OnUserNotify with the sending line plugin, its message and a critical
        /// flag.
        /// </summary>
        public event NotifyEventHandler OnUserNotify
        {
            add
            {
                NotifyEventHandler expectedHandlers;
                NotifyEventHandler currentHandlers = _OnUserNotify;
                do
                {
                    expectedHandlers = currentHandlers;
                    NotifyEventHandler updatedHandlers = (NotifyEventHandler)Delegate.Combine(expectedHandlers, value);
                    currentHandlers = System.Threading.Interlocked.CompareExchange<NotifyEventHandler>(ref _OnUserNotify, updatedHandlers, expectedHandlers);
                } while (currentHandlers != expectedHandlers);
            }
            remove
            {
                NotifyEventHandler expectedHandlers;
                NotifyEventHandler currentHandlers = _OnUserNotify;
                do
                {
                    expectedHandlers = currentHandlers;
                    NotifyEventHandler updatedHandlers = (NotifyEventHandler)Delegate.Remove(expectedHandlers, value);
                    currentHandlers = System.Threading.Interlocked.CompareExchange<NotifyEventHandler>(ref _OnUserNotify, updatedHandlers, expectedHandlers);
                } while (currentHandlers != expectedHandlers);
            }
        }
        #endregion
        #region Properties
        // are chats enabled?
        private bool _AreChatsEnabled;
        /// <summary>
        /// Within this class it is only ever set to true, when a plugin with chat 2013 support
        /// registers enabled.
        /// </summary>
        public bool AreChatsEnabled
        {
            get { return _AreChatsEnabled; }
            set { _AreChatsEnabled = value; }
        }

        // registered plugins
        private List<ILinePlugin> _RegisteredPlugins;
        /// <summary>
        /// Lazily created; holds only plugins that were not Disabled when registered, in
        /// registration order, and the live list itself is returned so callers can change it.
        /// </summary>
        public List<ILinePlugin> RegisteredPlugins
        {
            get
            {
                if (_RegisteredPlugins == null)
                {
                    _RegisteredPlugins = new List<ILinePlugin>();
                }
                return _RegisteredPlugins;
            }
        }
        private List<ILinePlugin> _AllPlugins;
        /// <summary>
        /// Every plugin passed through RegisterPlugin(ILinePlugin), disabled ones included; its
        /// count before each add gives the next plugin's image list offset.
        /// </summary>
        public List<ILinePlugin> AllPlugins
        {
            get
            {
                if (_AllPlugins == null)
                {
                    _AllPlugins = new List<ILinePlugin>();
                }
                return _AllPlugins;
            }
        }

        // default plugin
        private ILinePlugin _DefaultPlugin;
        public ILinePlugin DefaultPlugin
        {
            get { return _DefaultPlugin; }
            set {
                // Null and the current value are ignored, so once a default is set it can be
                // replaced by another plugin but never cleared.
                if (_DefaultPlugin != value && value != null)
                {
                    _DefaultPlugin = value;
                }
            }
        }

        // IsAnyCallActive
        public bool IsAnyCallActive
        {
            get
            {
                // Only enabled plugins are asked; with no registered plugins the loop is skipped
                // and the result is false.
                foreach (ILinePlugin ilp in RegisteredPlugins)
                {
                    if (ilp.IsCallActive)
                        return true;
                }
                return false;
            }
        }

        // properties for 2013 chat plugins
        private List<IChatPlugin> _RegisteredChatPlugins;

        /// <summary>
        /// Gets an array of registered chat plugins
        /// </summary>
        public List<IChatPlugin> RegisteredChatPlugins
        {
            // Created on first read, so GetChatPlugin and RegisterChatPlugin(IChatPlugin) work
            // before any chat plugin exists.
            get
            {
                if (_RegisteredChatPlugins == null)
                    _RegisteredChatPlugins = new List<IChatPlugin>();
                return _RegisteredChatPlugins;
            }
        }
        #endregion
        #region CallController Management
        // gets the callcontroller associated with this call id
        public ILinePlugin GetPluginForCallID(int callID)
        {
            // First enabled plugin that claims the handle wins; if none does, the result is
            // DefaultPlugin, which is null until some plugin becomes default.
            foreach (ILinePlugin plugin in RegisteredPlugins)
            {
                if (plugin.CallHandleIsValid(callID))
                    return plugin;
            }
            return DefaultPlugin;
        }

        // returns the image offset for the call id
        public int GetImageListOffsetForCallID(int callID)
        {
            // Unlike GetPluginForCallID this searches AllPlugins, so disabled plugins can still
            // supply an offset. Without a claiming plugin the DefaultPlugin's offset is used, and
            // without a default plugin 0, the host's own images before the first plugin's (16).
            foreach (ILinePlugin callController in AllPlugins)
            {
                if (callController.CallHandleIsValid(callID))
                    return callController.ImageListOffset;
            }
            return DefaultPlugin == null ? 0 : DefaultPlugin.ImageListOffset;
        }
        #endregion
        #region chatplugins
        /// <summary>
        /// Registers a chat plugin and makes it accessible throughout the application
        /// </summary>
        /// <param name="plugin">IChatPlugin</param>
        public void RegisterChatPlugin(IChatPlugin plugin)
        {
            // A null plugin is ignored silently; duplicates are not checked, so the same plugin
            // can be listed twice.
            if (null != plugin)
                RegisteredChatPlugins.Add(plugin);
        }
        #endregion

        #region RegisterILinePlugin
        /// <summary>
        /// Wires up a created plugin and files it into the lists. Errors are caught by the outer
        /// handler and rethrown only when Debugger.ThrowOnException is set, so callers otherwise
        /// cannot tell success from failure.
        /// </summary>
        [MethodName("RegisterIlinePlugin")]
        public void RegisterPlugin(ILinePlugin plugin)
        {
            IDebugger Idebugger = null;

            #region declarations
            // Each call gets a fresh Guid, so every registration is traced under its own plugin
            // debugger session.
            if (Debugger.DebuggingIsActive)
                Idebugger = Debugger.PluginDebugger(System.Guid.NewGuid()).StartMemberDebugging("RegisterPlugin", null);
            #endregion

            try
            {
                #region reg plugin
                // load the registered plugin parameters from the registry

                if (plugin != null)
                {
                    try
                    {
                        if (Debugger.DebuggingIsActive && Idebugger != null)
                            Idebugger.Information(plugin.PluginName + "PluginAssemblyLocation: ");

                        // hook up appropriate events
                        plugin.OnError += new WrapperErrorEventHandler(plugin_OnError);
                        // Handlers are attached on every call, so registering the same object
                        // twice attaches each handler twice.
                        plugin.OnTranslationRequest += new LocalizedStringRequest(plugin_OnTranslationRequest);
                        plugin.OnDefaultPluginChanged += new ALVORIA.PluginInterfaces.Interfaces.DefaultPluginChangedEventHandler(plugin_OnDefaultPluginChanged);

                        // Settings are looked up under the plugin's type name, first with
                        // ReadRegistryKey and then with ReadRegistryLMKey when that yields null or
                        // empty; with neither present the plugin keeps whatever PluginSettings it
                        // already had.
                        string settings = RegistryController.Instance.ReadRegistryKey(plugin.PluginTypeName, DPRegistryController.ApplicationRegistryRoot);
                        if (String.IsNullOrEmpty(settings))
                        {
                            settings = RegistryController.Instance.ReadRegistryLMKey(plugin.PluginTypeName, DPRegistryController.ApplicationRegistryRoot);
                        }

                        if (!String.IsNullOrEmpty(settings))
                        {
                            plugin.PluginSettings = settings;
                        }
                        if (Debugger.DebuggingIsActive && Idebugger != null)
                            Idebugger.Information("Plugin settings: " + plugin.PluginSettings.Replace("<", " *- "));

                        // Settings are applied before Initialize so the plugin starts with them;
                        // the Boolean result is only logged and does not stop registration.
                        if (!plugin.Disabled)
                        {
                            if (Debugger.DebuggingIsActive && Idebugger != null)
                              Idebugger.Information("Attempt to initialize ilinePlugin");
                            bool result = plugin.Initialize(null);
                            if (Debugger.DebuggingIsActive && Idebugger != null)
                                Idebugger.Information("reg: Success ? " + result.ToString());
                        }

                        // now, go ahead and register the plugin

                        plugin.LogFileLocation = Path.Combine(RegistryController.Instance.InstallationPath, plugin.PluginName + "_panel.log");
                        // Computed before AllPlugins.Add below, so the count excludes this plugin:
                        // the first gets (0+1)*16 = 16, the third gets (2+1)*16 = 48, and disabled
                        // plugins still take up a slot.
                        plugin.ImageListOffset = (AllPlugins.Count + 1) * 16;

                        if (!plugin.Disabled)
                        {
                            RegisteredPlugins.Add(plugin);

                            // Each enabled plugin flagged as default replaces the previous one, so
                            // the last such plugin registered wins until a plugin raises
                            // OnDefaultPluginChanged.
                            if (plugin.IsDefaultInterface)
                                DefaultPlugin = plugin;

                            // Chat 2010 starts only when the plugin has it enabled, is the one
                            // with that exact name (case-sensitive) and the registry has it
                            // activated.
                            if (plugin.IsChat2010Enabled && plugin.PluginName.Equals("AlraNix Chats") && RegistryController.Instance.IsChat2010Activated)
                            {
                                // A ready plugin starts chats at once on the UI thread; otherwise
                                // starting waits for a state change that reports the plugin ready.
                                if (plugin.PluginReady)
                                {
                                    try
                                    {
                                        DispatcherHelper.CheckBeginInvokeOnUI(delegate()
                                        {
                                            ViewModelLocator._Main.StartChats();
                                        });
                                    }
                                    catch (Exception ex)
                                    {
                                        ViewModelLocator.MainStatic.ShowException(new Exception("Chat startup wan't finished - see following exception for details: ", ex));
                                    }
                                }
                                else
                                {
                                    // The anonymous handler is never detached, so every later
                                    // state change of a ready plugin starts chats again.
                                    plugin.OnPluginStateChanged += delegate()
                                    {
                                        if (plugin.PluginReady)
                                        {
                                            // Up to six attempts: a successful dispatch breaks
                                            // out, and an exception moves on to the next attempt,
                                            // so after six failures chats simply do not start.
                                            for (int y = 0; y < 6; y++)
                                            {
                                                try
                                                {
                                                    DispatcherHelper.CheckBeginInvokeOnUI(delegate() { ViewModelLocator._Main.StartChats(); });
                                                    break;
                                                }
                                                catch (Exception ex)
                                                {
                                                    continue;
                                                }
                                            }
                                        }
                                        
                                    };
                                }
                            }
                        }
                        // Reached for enabled and disabled plugins alike, so AllPlugins gains
                        // every plugin that gets this far without an exception.
                        AllPlugins.Add(plugin);

                        if (Debugger.DebuggingIsActive && Idebugger != null)
                            Idebugger.Information("Plugin correctly registered");
                    }
                    catch (PluginException pex)
                    {
                        if (plugin == null)
                            throw pex;
                        else
                            throw new Exception(plugin.PluginName + " - error adding plugin assembly from " + plugin.PluginLocation
                                                           + System.Environment.NewLine + pex.Message, pex);
                    }
                    catch (Exception ex)
                    {
                        if (plugin == null)
                            throw ex;
                        else
                            new Exception(plugin.PluginName + " - error adding plugin assembly from " + plugin.PluginLocation
                                                           + System.Environment.NewLine + ex.Message, ex);

                        new PluginException(10021, ex.Message, ex);
                    }
                }
                else
                {
                    if (Debugger.DebuggingIsActive && Idebugger != null)
                        Idebugger.Error("Error registering ilineplugin (was null)");
                    // Caught by the outer handler below, so a null plugin only surfaces to the
                    // caller when Debugger.ThrowOnException is set.
                    throw new Exception("Not an ILinePlugin");
                }
                #endregion

                if (Debugger.DebuggingIsActive && Idebugger != null)
                    Idebugger.Information("");

            }
            catch (Exception Ex)
            {
                // The whole InnerException chain is written to the debugger, outermost first, and
                // the top exception is kept as LastException.
                if (Debugger.DebuggingIsActive && Idebugger != null)
                {
                    Idebugger.Error(Ex);
                    Exception cEx = Ex.InnerException;
                    while (cEx != null)
                    {
                        Idebugger.InnerError(cEx);
                        cEx = cEx.InnerException;
                    }
                    Idebugger.LastException = Ex;
                }
                // now the unpublic parts
                if (Debugger.ThrowOnException)
                    throw Ex;

                // Without ThrowOnException the failure is swallowed and the method returns
                // normally.
                if (Debugger.DebuggingIsActive && Idebugger != null)
                    Idebugger.Information("Ex.");
                return;
            }
            finally
            {
                // Runs on every exit path, including the rethrow, so each StartMemberDebugging is
                // matched by a stop.
                if (Debugger.DebuggingIsActive && Idebugger != null)
                    Idebugger.StopMemberDebugging();
            }
        }

        /// <summary>
        /// Any registered plugin can make itself or another plugin the default; a null argument is
        /// dropped by the DefaultPlugin setter.
        /// </summary>
        void plugin_OnDefaultPluginChanged(ILinePlugin LinePlugin)
        {
            DefaultPlugin = LinePlugin;
        }

        /// <summary>
        /// The error text is only written to the debug log; a dialog appears only when
        /// showErrorDialog is set and an exception object was passed.
        /// </summary>
        void plugin_OnError(ILinePlugin sender, bool showErrorDialog, string error, Exception ex)
        {
            if (Debugger.DebuggingIsActive) 
                ManagedConnection.Instance.DebugMsg("error raised from ilineplugin " + sender.PluginName + ":" + error);
            if (showErrorDialog)
                if (ex != null)
                    ViewModelLocator.MainStatic.ShowException(ex);
        }

        // translation request handler
        string plugin_OnTranslationRequest(string text, string language)
        {
            // Lets plugins reuse the host's translator; the text and language come straight from
            // the plugin.
            return UIController.Instance.Translator.TranslateString(text, language);
        }


        #endregion
        #region RegisterChat2013Plugin
        /// <summary>
        /// Loads the assembly again and creates a separate instance through the constructor that
        /// takes the call handler and area code. The result is not added to RegisteredChatPlugins
        /// here; the caller decides what to do with it.
        /// </summary>
        public IChatPlugin RegisterChatPlugin(string assemblyLocation, string typeName, IKDTeleHandler inCallController, string inLocalAreaCode)
        {
            IChatPlugin chatInstance = null;

            try
            {
                // A missing file is not reported; the method just returns null.
                if (File.Exists(assemblyLocation))
                {
                    Assembly ilpAssembly = Assembly.LoadFile(assemblyLocation);
                    // Type name matching ignores case; if the created object does not implement
                    // IChatPlugin the cast throws and the catch below shows the error and returns
                    // null.
                    chatInstance = (IChatPlugin)ilpAssembly.CreateInstance(typeName, true, BindingFlags.Default, null,
                                                            new object[] { inCallController, inLocalAreaCode },
                                                            System.Globalization.CultureInfo.CurrentCulture, null);
                    if (chatInstance != null)
                        chatInstance.NotifyChatPluginEventDelegate += delegate(IChatPlugin Plugin, string Value, bool Critical)
                        {
                            // Chat notices go to the shared notify handler under the line plugin
                            // the chat plugin works with.
                            _OnUserNotify?.Invoke(Plugin.IlinePluginReference, Value, Critical);
                        };
                }
            }
            catch (Exception ex)
            {
                // Errors are shown to the user, not thrown, so callers only see a null return.
                Exception localEx = new Exception("Error adding plugin assembly from location" + Environment.NewLine + ex.Message, ex);
                ViewModelLocator.MainStatic.ShowException(localEx);
            }

            return chatInstance;
        }
        #endregion
        #region Register
        // register
        [MethodName("RegisterPlugin")]
        public ILinePlugin RegisterPlugin(string assemblyLocation, string typeName, IKDTeleHandler inCallController, string inLocalAreaCode)
        {
            #region declarations
            // Filled in near the end with the registration outcome and passed to
            // StopMemberDebugging in the finally block.
            string DebugTmp = string.Empty;
            IDebugger Idebugger = null;
            if (Debugger.DebuggingIsActive)
                Idebugger = Debugger.UserDebugger.StartMemberDebugging("RegisterPlugin", null);

            ILinePlugin linePlugin = null;
            ILinePlugin result = null;
            #endregion

            try
            {
                // The inner catch reports any load, cast or registration error to the user, and
                // the method still returns linePlugin, which may already be non-null.
                try
                {
                    #region reg2010plugin
                    // check whether the assemblylocation exists
                    if (File.Exists(assemblyLocation))
                    {
                        Assembly ilpAssembly = Assembly.LoadFile(assemblyLocation);
                        object itInstance = null;

                        try
                        {
                            // A failing constructor is only logged; itInstance stays null and the
                            // null branch below handles it.
                            itInstance = ilpAssembly.CreateInstance(typeName, true, BindingFlags.Default, null,
                                                                    new object[] { inCallController, inLocalAreaCode },
                                                                    System.Globalization.CultureInfo.CurrentCulture, null);
                        }
                        catch (Exception ex)
                        {
                            if (Debugger.DebuggingIsActive && Idebugger != null)
                            {
                                Idebugger.Parameters(assemblyLocation, typeName);
                                Idebugger.Error("Error instantiating plugin: " + ex.Message, ex);
                            }
                        }

                        // A null instance casts to null; an object that is not an ILinePlugin
                        // throws here and is reported by the inner catch.
                        linePlugin = (ILinePlugin)itInstance;

                        if (linePlugin == null)
                        {
                            if (Debugger.DebuggingIsActive && Idebugger != null)
                                Idebugger.Error("Couldn't instantiate plugin");
                            result = linePlugin;
                        }
                        else
                        {
                            // Set before RegisterPlugin(linePlugin) because that overload reads
                            // PluginTypeName to find the plugin's registry settings and puts
                            // PluginLocation into its error messages.
                            linePlugin.PluginLocation = assemblyLocation;
                            linePlugin.PluginTypeName = typeName;

                            // hook up events
                            linePlugin.OnUserNotify += delegate(ILinePlugin Plugin, string Value, bool Critical)
                            {
                                // Hooked before RegisterPlugin so that notices raised during
                                // Initialize already reach host subscribers; with no subscriber
                                // the null-conditional skips the call.
                                _OnUserNotify?.Invoke(Plugin, Value, Critical);
                            };

                            if (Debugger.DebuggingIsActive && Idebugger != null)
                                Idebugger.Information("Registering " + linePlugin.PluginName + "..");
                            // This overload swallows its own errors unless ThrowOnException is
                            // set, so the plugin is returned even when it never reached the lists.
                            RegisterPlugin(linePlugin);

                            // Only enabled plugins with chat 2013 support are treated as chat
                            // plugins, and the same object then serves as both line plugin and
                            // chat plugin.
                            if (linePlugin.IsChat2013Enabled && !linePlugin.Disabled)
                            {
                                // The object must also implement IChatPlugin; otherwise this cast
                                // throws, the inner catch shows the error, and the line plugin
                                // stays registered.
                                IChatPlugin chat = (IChatPlugin)itInstance;

                                chat.NotifyChatPluginEventDelegate += delegate(IChatPlugin Plugin, string Value, bool Critical)
                                {
                                    _OnUserNotify?.Invoke(linePlugin, Value, Critical);
                                };

                                // Links the chat side to its line plugin so other code can look up
                                // the line plugin from a chat plugin.
                                chat.IlinePluginReference = linePlugin;
                                RegisterChatPlugin(chat);

                                AreChatsEnabled = true;
                            }

                        }
                    }
                    else
                    {
                        if (Debugger.DebuggingIsActive && Idebugger != null)
                            Idebugger.Error("Error setting ilineplugin with location: " + assemblyLocation);
                    }
                    #endregion
                }
                catch (Exception ex)
                {
                    // The message names the type and the assembly path so a user can tell which
                    // registry entry failed.
                    Exception localEx = new Exception("Error adding plugin assembly " + typeName + " - " + Environment.NewLine + ex.Message
                                                                  + " with assemblyLocation and typeName: " + assemblyLocation + ":" + typeName, ex);
                    ViewModelLocator.MainStatic.ShowException(localEx);
                }

                // A non-null result means the object was created, not that it is enabled; disabled
                // plugins only land in AllPlugins.
                result = linePlugin;

                if (Debugger.DebuggingIsActive && Idebugger != null)
                {
                    if (result != null)
                        DebugTmp = " :: REGISTERED:" + result.ToString();
                    else
                        DebugTmp = " :: NOT REGISTERED";
                }
            }
            catch (Exception Ex)
            {
                if (Debugger.DebuggingIsActive && Idebugger != null)
                {
                    Idebugger.Error(Ex);
                    Exception cEx = Ex.InnerException;
                    while (cEx != null)
                    {
                        Idebugger.InnerError(cEx);
                        cEx = cEx.InnerException;
                    }
                    Idebugger.LastException = Ex;
                }
                // Reached only for errors outside the inner try, such as from debugger calls; the
                // caller then gets null.
                result = null;
            }
            finally
            {
                if (Debugger.DebuggingIsActive && Idebugger != null)
                    Idebugger.StopMemberDebugging(DebugTmp);
            }

            return result;
        }
        #endregion
        #region Registration
        // register all ilineplugins
        [MethodName("RegisterAllPlugins")]
        public void RegisterAllPlugins(IKDTeleHandler inCallController, string inLocalAreaCode)
        {
            #region declarations
            // Read from the current-user key first and from ReadRegistryLMKey as a fallback, the
            // same order used for each plugin's own entry below.
            string currentPluginsList = null;
            IDebugger Idebugger = null;
            if (Debugger.DebuggingIsActive)
                Idebugger = Debugger.UserDebugger.StartMemberDebugging("RegisterAllPlugins", null);
            #endregion

            try
            {
                #region reg 2010 plugin
                currentPluginsList = RegistryController.Instance.ReadRegistryKey(RegistryController.PluginsToLoad, DPRegistryController.ApplicationRegistryRoot);

                if (String.IsNullOrEmpty(currentPluginsList))
                {
                    currentPluginsList = RegistryController.Instance.ReadRegistryLMKey(RegistryController.PluginsToLoad, DPRegistryController.ApplicationRegistryRoot);
                }


                if (Debugger.DebuggingIsActive && Idebugger != null)
                    Idebugger.Information("Plugins - " + inLocalAreaCode + ":" + currentPluginsList);

                IChatPlugin chatPlugin;

                if (!String.IsNullOrEmpty(currentPluginsList))
                {
                    // Empty entries are dropped, so "A||B|" yields the two keys A and B and loads
                    // them in that order.
                    string[] pluginsToLoad = currentPluginsList.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < pluginsToLoad.Length; i++)
                    {
                        string pluginValues = null;
                        string currentPlugin = pluginsToLoad[i];

                        // Each list entry names another registry key whose value describes the
                        // plugin to load.
                        pluginValues = RegistryController.Instance.ReadRegistryKey(currentPlugin, DPRegistryController.ApplicationRegistryRoot);
                        if (String.IsNullOrEmpty(pluginValues))
                        {
                            pluginValues = RegistryController.Instance.ReadRegistryLMKey(currentPlugin, DPRegistryController.ApplicationRegistryRoot);
                        }

                        if (Debugger.DebuggingIsActive && Idebugger != null)
                            Idebugger.Information(currentPlugin + ": " + pluginValues);

                        // A missing entry is shown to the user and skipped, so the remaining
                        // plugins still load.
                        if (String.IsNullOrEmpty(pluginValues))
                        {
                            if (Debugger.DebuggingIsActive && Idebugger != null)
                                Idebugger.Error("Error loading plugin setup: " + currentPlugin);
                            Exception localEx = new Exception("Error loading plugin:" + Environment.NewLine
                                                    + "Loading " + currentPlugin + Environment.NewLine + Environment.NewLine);

                            ViewModelLocator.MainStatic.ShowException(localEx);
                            continue;
                        }

                        // load plugin values from registry
                        string[] values = pluginValues.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                        // The entry must hold at least two '|'-separated parts, e.g.
                        // "path.dll|Ns.Type|..." gives location "path.dll" and type "Ns.Type".
                        // With fewer parts the index throws outside the per-plugin try, and the
                        // outer catch ends the whole loop.
                        string assemblyLocation = values[0];
                        string typeName = values[1];
                        ILinePlugin linePlugin = null;

                        try
                        {
                            if (Debugger.DebuggingIsActive && Idebugger != null)
                            {
                                string debugTmp2 = "Plugin Assembly Location: " + assemblyLocation + Environment.NewLine +
                                                "Plugin Type name: " + typeName + Environment.NewLine +
                                                "LAC: " + inLocalAreaCode;
                                
                                Idebugger.Information(debugTmp2);
                            }
                            // Stored settings were already applied during registration; the next
                            // line then replaces PluginSettings with the full list entry,
                            // including its location and type parts.
                            linePlugin = RegisterPlugin(assemblyLocation, typeName, inCallController, inLocalAreaCode);

                            if (linePlugin != null)
                                linePlugin.PluginSettings = pluginValues;
                            else if (Debugger.DebuggingIsActive && Idebugger != null)
                                Idebugger.Information(typeName + "RESULT ILINEPLUGIN:" + linePlugin);
                        }
                        catch (Exception registerPluginEx)
                        {
                            if (Debugger.DebuggingIsActive && Idebugger != null)
                                Idebugger.Error("Error RegisterPlugin(assemblyLocation, typeName): " + registerPluginEx.Message, registerPluginEx);
                            // linePlugin is still null when RegisterPlugin throws, so subscribers
                            // receive a null plugin with the message.
                            if (_OnUserNotify != null)
                                _OnUserNotify(linePlugin, "Error loading plugin " + typeName, true);
                        }


                        // A second, separate chat instance is created from the same assembly and
                        // linked to the line plugin; it is not added to RegisteredChatPlugins,
                        // whereas the instance registered inside RegisterPlugin is.
                        if (linePlugin != null && linePlugin.IsChat2013Enabled)
                        {
                            chatPlugin = RegisterChatPlugin(assemblyLocation, typeName, inCallController, inLocalAreaCode);
                            if (chatPlugin != null)
                                chatPlugin.IlinePluginReference = linePlugin;
                        }
                    }
                }

                if (Debugger.DebuggingIsActive && Idebugger != null)
                    Idebugger.Information("");
                #endregion
            }
            catch (Exception Ex)
            {
                // Same logging and rethrow rule as in RegisterPlugin(ILinePlugin): without
                // ThrowOnException any failure that escapes the loop ends registration silently.
                if (Debugger.DebuggingIsActive && Idebugger != null)
                {
                    Idebugger.Error(Ex);
                    Exception cEx = Ex.InnerException;
                    while (cEx != null)
                    {
                        Idebugger.InnerError(cEx);
                        cEx = cEx.InnerException;
                    }
                    Idebugger.LastException = Ex;
                }
                // now the unpublic parts
                if (Debugger.ThrowOnException)
                    throw Ex;

                if (Debugger.DebuggingIsActive && Idebugger != null)
                    Idebugger.Information("Ex.");
                return;
            }
            finally
            {
                if (Debugger.DebuggingIsActive && Idebugger != null)
                    Idebugger.StopMemberDebugging();
            }
        }

        // Chat 2013 Plugin handling
        public IChatPlugin GetChatPlugin(string pluginName)
        {
            // Case-insensitive match by lower-casing both names. Reads the property, so it works
            // before any chat-plugin registration has created the list.
            if (!String.IsNullOrEmpty(pluginName))
            {
                // Returns the first match in registration order, or null for a null or empty name
                // or when nothing matches.
                foreach (IChatPlugin plugin in RegisteredChatPlugins)
                {
                    if (plugin.ChatPluginName.ToLower() == pluginName.ToLower())
                        return plugin;
                }
            }
            return null;
        }

        // ILinePlugin handling
        public ILinePlugin GetPlugin(string pluginName)
        {
            // Compares lower-cased names and searches only enabled plugins, so a disabled plugin
            // is never found by name.
            if (!String.IsNullOrEmpty(pluginName))
            {
                foreach (ILinePlugin plugin in RegisteredPlugins)
                {
                    if (plugin.PluginName.ToLower() == pluginName.ToLower())
                        return plugin;
                }
            }
            return null;
        }
        public ILinePlugin GetPlugin(Type pluginType)
        {
            // Exact runtime type comparison: a plugin whose type derives from pluginType does not
            // match.
            foreach (ILinePlugin plugin in RegisteredPlugins)
            {
                if (plugin.GetType() == pluginType)
                    return plugin;
            }
            return null;
        }
        public ILinePlugin GetPluginByTypeName(string pluginTypeName)
        {
            foreach (ILinePlugin plugin in RegisteredPlugins)
            {
                // Matches on the short runtime type name without its namespace, through the Like
                // extension, and returns the first enabled plugin that matches.
                if (plugin.GetType().Name.Like(pluginTypeName))
                    return plugin;
            }
            return null;
        }
        #endregion

        #region Helper functions
        public bool SavePluginSettings(ILinePlugin ilp)
        {
            string settings;

            try
            {
                // Written to the current-user key named by the type name, which registration reads
                // before the LMKey fallback, so a saved value takes effect at the next
                // registration; any exception, including a null plugin, gives false.
                settings = ilp.PluginSettings;
                RegistryController.Instance.WriteCurrentUserSubKey(ilp.PluginTypeName, settings, DPRegistryController.ApplicationRegistryRoot);
                return true;
            }
            catch
            {
            }
            return false;
        }

        public bool SaveAllPluginSettings()
        {
            ILinePlugin ilp;
            bool result = true;

            foreach (ILinePlugin plugin in RegisteredPlugins)
            {
                ilp = plugin;
                // The non-short-circuit &= still saves every plugin after a failure: with three
                // plugins where only the second fails, all three are written and the result is
                // false. Disabled plugins are not saved.
                result &= SavePluginSettings(ilp);
            }

            return result;
        }

        private bool FailedResize()
        {
            return false;
        }

        #endregion
    }
}
