/*
 * Attaches a WPF Lync chat view model to the locally running Lync client and turns Lync
 * conversation events into view-model entries. The constructor gets the client and handles each
 * kind of failure by logging, notifying the chat plugin, rethrowing, or wrapping the exception.
 * Only when the client is already signed in does it call Subscribe, which wires the view-model
 * property change and the conversation added/removed events. An added instant-message conversation
 * becomes a MyConversation built from its participants and its conversation window and is handed
 * to refViewModel.CreateNew; later window attention requests and selection changes go back through
 * the view model to focus or dock that window. Most handlers share one debugging wrapper: they
 * start a member-debugging session, log, rethrow or suppress according to
 * Debugger.ThrowOnException, and stop the session in a finally block.
 */
using CTIWPFControls.Model;
using CTIWPFControls.ViewModel;
using GalaSoft.MvvmLight.Threading;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;
using Microsoft.Lync.Model.Extensibility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using NorreVio.Controller;
using ALVORIA.CrmDataProvider.PerfectCoding;

namespace CTIWPFControls.Controller
{
    /// <summary>
    /// Stays passive unless the constructor finds a signed-in client, because only then are its
    /// Lync and view-model handlers attached.
    /// </summary>
    public class LyncController
    {
        /// <summary>
        /// Receives new conversations through CreateNew, is queried and focused by
        /// OnNeedsAttention, and raises the VMPropertyChanged event that drives docking.
        /// </summary>
        private LyncViewModel refViewModel;

        /// <summary>
        /// Stays null when GetClient threw an exception the constructor handles and returns on,
        /// which is why IsConnected checks for null first.
        /// </summary>
        private LyncClient m_LyncClient;
        private Dictionary<Conversation, MyConversation> m_Conversations = new Dictionary<Conversation, MyConversation>();       
        /// <summary>
        /// Holds the window of the conversation that ShowNewConversation handled most recently;
        /// each new conversation overwrites it.
        /// </summary>
        private ConversationWindow conversationWindow;

        /// <summary>
        /// Every failure path returns or throws before Subscribe, so a controller built while Lync
        /// is missing or signed out never receives conversation or view-model events.
        /// </summary>
        public LyncController(LyncViewModel refVM)
        {
            refViewModel = refVM;
            
            try
            {
                // Attaches to the Lync process that is already running; the catch clauses below
                // decide whether a failure here is reported quietly, shown to the user or
                // rethrown.
                m_LyncClient = LyncClient.GetClient();
            }
            catch (ClientNotFoundException ce)
            {
                UIController.Instance.DebugMsgForce("Die Lync-Integration wurde deaktiviert \r\nFehlgeschlagener Versuch einer GetLyncClient(). Ursache: " + ce.Message, ce.StackTrace);
                // The notification goes to the first plugin with IsChat2013Enabled, or null is
                // passed when no plugin has that flag.
                UIController.Instance.OnPluginNotify(UIController.Instance.PluginManager.AllPlugins.FirstOrDefault(P => P.IsChat2013Enabled), "Lync-Integration wurde deaktiviert", true);
                return;
            }
            catch (NotStartedByUserException se)
            {
                UIController.Instance.DebugMsgForce("Die Lync-Integration wurde deaktiviert \r\nFehlgeschlagener Versuch einer GetLyncClient(). Ursache: " + se.Message, se.StackTrace);
                UIController.Instance.OnPluginNotify(UIController.Instance.PluginManager.AllPlugins.FirstOrDefault(P => P.IsChat2013Enabled), "Lync-Integration wurde deaktiviert", true);
                return;
            }
            catch (LyncClientException le)
            {
               UIController.Instance.DebugMsgForce("Die Lync-Integration wurde deaktiviert \r\nFehlgeschlagener Versuch einer GetLyncClient(). Ursache: " + le.Message, le.StackTrace);
               UIController.Instance.OnPluginNotify(UIController.Instance.PluginManager.AllPlugins.FirstOrDefault(P => P.IsChat2013Enabled), "Lync-Integration wurde deaktiviert", true);
               // This is the only handled failure that also interrupts the user with a dialog; the
               // two more specific Lync exceptions above only log and notify.
               MessageBox.Show(le.Message, "Lync-Integration wurde deaktiviert");
               return;
            }
            catch(SystemException se)
            {
                // SystemException types accepted by IsKnownSystemException are logged with message
                // and stack trace and end construction with no plugin notification; any other
                // SystemException is logged and rethrown with a bare throw, which keeps its
                // original stack trace.
                if (IsKnownSystemException(se))
                {
                    UIController.Instance.DebugMsgForce("Die Lync-Integration wurde deaktiviert \r\nFehlgeschlagener Versuch einer GetLyncClient(). Ursache: " + se.Message + Environment.NewLine + se.StackTrace, se.StackTrace);
                    return;
                }
                else
                {
                    UIController.Instance.DebugMsgForce("Die Lync-Integration wurde deaktiviert \r\nFehlgeschlagener Versuch einer GetLyncClient(). Ursache: " + se.Message, se.StackTrace);
                    throw;
                }
            }
            catch(Exception e)
            {
                UIController.Instance.DebugMsgForce("Die Lync-Integration wurde deaktiviert \r\nFehlgeschlagener Versuch einer GetLyncClient(). Ursache: " + e.Message, e.StackTrace);
                // Any other exception is wrapped so the caller gets a new exception whose
                // InnerException is the original failure.
                throw new Exception("GetLyncClient() meldet keine laufende Instanz von Lync. Es ist aber eine existent.",e);
            }

            // Reached only when GetClient succeeded; a client that exists but is not signed in is
            // reported to the plugin and construction ends before Subscribe.
            if (m_LyncClient.State != ClientState.SignedIn)
            {
                UIController.Instance.OnPluginNotify(UIController.Instance.PluginManager.AllPlugins.FirstOrDefault(P => P.IsChat2013Enabled), "Die Lync-Integration wurde deaktiviert.", true);
                Console.WriteLine("Lync Client ist offline. Wird überwacht, bis er online geht.");
                return;
            }

            Subscribe();
        }

        public LyncClient LyncClient
        {
            get
            {
                return m_LyncClient;
            }
        }

        /// <summary>
        /// Reads the client's live state on every call, so it is false for a null client or any
        /// state other than SignedIn and follows later sign-in changes.
        /// </summary>
        public Boolean IsConnected
        {
            get
            {
                if (m_LyncClient == null)
                {
                    return false;
                }
                else
                {
                    if (m_LyncClient.State == ClientState.SignedIn)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }

        

        /// <summary>
        /// Called only from the constructor; since += does not check for an existing subscription,
        /// a second call would make every handler run twice per event.
        /// </summary>
        private void Subscribe()
        {            
            refViewModel.VMPropertyChanged += this.OnViewModelPropertyChanged;
            m_LyncClient.ConversationManager.ConversationAdded += OnLyncConvAdded;
            m_LyncClient.ConversationManager.ConversationRemoved += OnLyncConvRemoved;
        }

        /// <summary>
        /// Removes exactly the three handlers that Subscribe adds, in the same order.
        /// </summary>
        private void Unsubscribe()
        {
            refViewModel.VMPropertyChanged -= this.OnViewModelPropertyChanged;
            m_LyncClient.ConversationManager.ConversationAdded -= OnLyncConvAdded;
            m_LyncClient.ConversationManager.ConversationRemoved -= OnLyncConvRemoved;
        }

        
        /// <summary>
        /// Removes this controller's window handlers from a conversation that Lync dropped. The
        /// innermost catch logs extra details to help find the source of a NullReferenceException,
        /// the middle catch logs and notifies the plugin, and the outer catch applies the shared
        /// debugger policy.
        /// </summary>
        [MethodName("OnLyncConvRemoved")]
        private void OnLyncConvRemoved(object sender, ConversationManagerEventArgs e)
        {
            // A debugging session exists only while debugging is active, so every later use checks
            // both the flag and null.
            IDebugger perfDebugger = null;
            if (Debugger.DebuggingIsActive)
            {
                perfDebugger = Debugger.UserDebugger.StartMemberDebugging("OnLyncConvRemoved");
            }

            try
            {
                try
                {
                    if (refViewModel != null)
                    {

                        try
                        {
                            if (e.Conversation == null)
                            {
                                // Returning here skips the "Debugging finished" message, but the
                                // finally block still stops the member-debugging session.
                                return;
                            }

                            try
                            {
                                // The window is fetched again through Automation rather than from
                                // the conversationWindow field, because the field may point to a
                                // later conversation.
                                Automation objAuto = LyncClient.GetAutomation();
                                ConversationWindow cw = objAuto.GetConversationWindow(e.Conversation);
                                // Removing a delegate that was never added has no effect on a .NET
                                // event, so this runs even for windows that never got these
                                // handlers.
                                cw.NeedsSizeChange -= HandleNeedsSizeChange;
                                cw.NeedsAttention -= OnNeedsAttention;
                            }
                            catch
                            {

                            }

                            Action action = () => 
                            {
                            };

                            // When the helper has no dispatcher or its thread has ended,
                            // Initialize binds it to the current thread's dispatcher so
                            // CheckBeginInvokeOnUI has a dispatcher to use.
                            if (DispatcherHelper.UIDispatcher == null || !DispatcherHelper.UIDispatcher.Thread.IsAlive)
                            {
                                DispatcherHelper.Initialize();
                            }

                            DispatcherHelper.CheckBeginInvokeOnUI(action);
                        }
                        catch (Exception ex)
                        {
                            UIController.Instance.DebugMsgForce("Lync-Problem beim Entfernen einer Conversation: " + ex.Message + Environment.NewLine + ex.StackTrace, ex.StackTrace);

                            // For a null reference, each object the removal path touches is
                            // checked and logged on its own line to show which one was missing.
                            if (ex is NullReferenceException)
                            {
                                if (refViewModel == null)
                                {
                                    UIController.Instance.DebugMsgForce("refviewmodel isnull", null);
                                }
                                if (e == null)
                                {
                                    UIController.Instance.DebugMsgForce("e.ISNULL", null);
                                }
                                if (e.Conversation == null)
                                {
                                    UIController.Instance.DebugMsgForce("e.Conversation == null", null);
                                }
                                if (DispatcherHelper.UIDispatcher == null || !DispatcherHelper.UIDispatcher.Thread.IsAlive)
                                {
                                    UIController.Instance.DebugMsgForce("UI Thread is Alive == false", null);
                                }
                            }
                        }
                        
                    }
                }
                catch (Exception ex)
                {
                    UIController.Instance.DebugMsgForce("Lync-Problem beim Entfernen einer Conversation: " + ex.Message + Environment.NewLine + ex.StackTrace, ex.StackTrace);
                    // Unlike the diagnostics above, a failure caught at this level also sends a
                    // short notice to the chat plugin.
                    UIController.Instance.OnPluginNotify(UIController.Instance.PluginManager.AllPlugins.FirstOrDefault(P => P.IsChat2013Enabled), "Lync...", true);
                }

                if (Debugger.DebuggingIsActive)
                {
                    if (perfDebugger != null)
                    {
                        perfDebugger.Information("Debugging finished." + Environment.NewLine);
                    }
                }
            }
            catch (Exception ex)
            {
                // Shared debugger policy: the exception and each nested InnerException are logged
                // in order, the top exception is stored as LastException, and it is then rethrown
                // when ThrowOnException is set or only logged as suppressed when it is not.
                if (Debugger.DebuggingIsActive)
                {
                    if (perfDebugger != null)
                    {
                        perfDebugger.Error(ex);
                        for (Exception tmpEx = ex.InnerException; tmpEx != null; tmpEx = tmpEx.InnerException)
                        {
                            perfDebugger.InnerError(tmpEx);
                        }
                        perfDebugger.LastException = ex;
                    }
                }
                if (Debugger.ThrowOnException)
                {
                    throw ex;
                }
                else
                {
                    if (Debugger.DebuggingIsActive)
                    {
                        if (perfDebugger != null)
                        {
                            perfDebugger.Information("Exception catched, throwing turned off." + Environment.NewLine);
                        }
                    }
                }
            }
            finally
            {
                // Runs on every exit path, including early returns and rethrows, so each
                // StartMemberDebugging call is matched by exactly one StopMemberDebugging.
                if (Debugger.DebuggingIsActive)
                {
                    if (perfDebugger != null)
                    {
                        perfDebugger.StopMemberDebugging();
                    }
                }
            }            
        }

        /// <summary>
        /// Admits only instant-message conversations that have no audio/video activity and passes
        /// them to ShowNewConversation. Example: an incoming chat has IM Notified and AV
        /// Disconnected, so it passes with isincommingcall set to true; a call whose AV modality is
        /// Notified returns at the second check.
        /// </summary>
        [MethodName("OnLyncConvAdded")]
        private void OnLyncConvAdded(object sender, ConversationManagerEventArgs e)
        {
            IDebugger perfDebugger = null;
            if (Debugger.DebuggingIsActive)
            {
                perfDebugger = Debugger.UserDebugger.StartMemberDebugging("OnLyncConvAdded");
            }

            try
            {
                try
                {
                    if (refViewModel != null)
                    {
                        if (e != null)
                        {
                            if (e.Conversation != null)
                            {
                                #region Incomming IMCall
                                // The IM modality must be Disconnected, Notified or Connected; any
                                // other IM state, such as Connecting, drops the conversation.
                                if (e.Conversation.Modalities[ModalityTypes.InstantMessage].State != ModalityState.Disconnected && 
                                    e.Conversation.Modalities[ModalityTypes.InstantMessage].State != ModalityState.Notified && 
                                    e.Conversation.Modalities[ModalityTypes.InstantMessage].State != ModalityState.Connected)
                                {
                                    return;
                                }

                                // Any audio/video activity at all excludes the conversation, so
                                // calls never become chat entries here.
                                if (e.Conversation.Modalities[ModalityTypes.AudioVideo].State != ModalityState.Disconnected)
                                {
                                    return;
                                }

                                //incoming call?
                                bool isincommingcall = false;
                                // Notified means an invitation is waiting for the local user;
                                // Connected and Disconnected are both treated as outgoing through
                                // IsOutgoing in ShowNewConversation.
                                if (e.Conversation.Modalities[ModalityTypes.InstantMessage].State == ModalityState.Notified)
                                {
                                    isincommingcall = true;
                                }
                                #endregion

                                try
                                {
                                    // The conversation is shown before the modality handlers are
                                    // attached; if showing fails, no modality handlers are
                                    // attached.
                                    this.ShowNewConversation(isincommingcall, e.Conversation);
                                    // Removing each handler before adding it keeps exactly one
                                    // subscription per modality even if the same conversation is
                                    // reported again.
                                    e.Conversation.Modalities[ModalityTypes.InstantMessage].ModalityStateChanged -= OnModalityStateChanged;
                                    e.Conversation.Modalities[ModalityTypes.InstantMessage].ModalityStateChanged += OnModalityStateChanged;
                                    e.Conversation.Modalities[ModalityTypes.AudioVideo].ModalityStateChanged -= OnXRMAppSharingStateChanged;
                                    e.Conversation.Modalities[ModalityTypes.AudioVideo].ModalityStateChanged += OnXRMAppSharingStateChanged;
                                }
                                catch (Exception ex)
                                {
                                    UIController.Instance.DebugMsgForce("Lync subscribe Error: " + ex.Message + Environment.NewLine + ex.StackTrace, ex.StackTrace);
                                    // The rewrapped exception is caught again by the catch below,
                                    // so this failure is logged twice and then sent to the plugin
                                    // as a notice.
                                    throw new Exception("Lync subscribe Error: " + ex.Message + Environment.NewLine + ex.StackTrace, ex);
                                }
                            }                        
                        }
                    }        
                }
                catch (Exception ex)
                {
                    UIController.Instance.DebugMsgForce("Lync-Problem beim Hinzufügen einer Conversation: " + ex.Message + Environment.NewLine + ex.StackTrace, ex.StackTrace);
                    UIController.Instance.OnPluginNotify(UIController.Instance.PluginManager.AllPlugins.FirstOrDefault(P => P.IsChat2013Enabled), "Lync...", true);
                }

                if (Debugger.DebuggingIsActive)
                {
                    if (perfDebugger != null)
                    {
                        perfDebugger.Information("Debugging finished." + Environment.NewLine);
                    }
                }
            }
            catch (Exception ex)
            {
                if (Debugger.DebuggingIsActive)
                {
                    if (perfDebugger != null)
                    {
                        perfDebugger.Error(ex);
                        for (Exception tmpEx = ex.InnerException; tmpEx != null; tmpEx = tmpEx.InnerException)
                        {
                            perfDebugger.InnerError(tmpEx);
                        }
                        perfDebugger.LastException = ex;
                    }
                }
                if (Debugger.ThrowOnException)
                {
                    throw ex;
                }
                else
                {
                    if (Debugger.DebuggingIsActive)
                    {
                        if (perfDebugger != null)
                        {
                            perfDebugger.Information("Exception catched, throwing turned off." + Environment.NewLine);
                        }
                    }
                }
            }
            finally
            {
                if (Debugger.DebuggingIsActive)
                {
                    if (perfDebugger != null)
                    {
                        perfDebugger.StopMemberDebugging();
                    }
                }
            }
        }

        private void OnModalityStateChanged(object sender, ModalityStateChangedEventArgs e)
        {
        }

        private void OnXRMAppSharingStateChanged(object sender, ModalityStateChangedEventArgs e)
        {
        }

        /// <summary>
        /// Builds a MyConversation from the participant list and the Lync conversation window,
        /// subscribes window attention, and hands the finished model to the view model. It reads
        /// the LyncClient property without a null check, so it relies on being reached only through
        /// handlers that Subscribe attached to a live client.
        /// </summary>
        private void ShowNewConversation(Boolean isIncommingCall, Conversation localConversationObject)
        {
            List<string> sipadrlist = new List<string>();
            List<string>  DisplayNameList = new List<string>();
            string contactsname = string.Empty;

            string myuri = string.Empty;
            string myname = string.Empty;

            string theiruri = string.Empty;

            if (localConversationObject.Participants != null)
            {
                foreach (Participant P in localConversationObject.Participants)
                {
                    if (P != null)
                    {
                        // A participant without a DisplayName property keeps an empty display
                        // name, and the as cast gives null when the property is not a string.
                        var disp = string.Empty;
                        var soruce = P.Contact.Uri.ToString();
                        if (P.Properties.ContainsKey(ParticipantProperty.DisplayName))
                        {
                            disp = P.Properties[ParticipantProperty.DisplayName] as string;
                        }
                        if (P.Properties.ContainsKey(ParticipantProperty.DisplayName))
                        {
                            soruce = P.Contact.Uri.ToString();
                        }

                        // Each non-null participant adds one entry to both lists, so index i in
                        // sipadrlist and DisplayNameList refers to the same participant, the local
                        // user included.
                        sipadrlist.Add(soruce);
                        DisplayNameList.Add(disp);
                        if (!P.IsSelf)
                        {
                            // theiruri keeps changing until a remote participant with a non-empty
                            // display name is found. Example: remote A without a name and then
                            // remote B named Bob give contactsname Bob and theiruri B; if no
                            // remote participant has a name, theiruri ends as the last remote
                            // participant's URI.
                            if (string.IsNullOrEmpty(contactsname))
                            {
                                if (P.Properties.ContainsKey(ParticipantProperty.DisplayName))
                                {
                                    contactsname = disp;
                                }
                                theiruri = soruce;
                            }
                        }
                        else
                        {
                            // The self participant supplies the local user's name and URI for the
                            // model.
                            myname = disp;
                            myuri = soruce;
                        }
                    }
                }
            }

            //external line
            if (localConversationObject.Properties.ContainsKey((ConversationProperty)0x00080001))
            {
              var externalline =   localConversationObject.Properties[(ConversationProperty)0x00080001];
            }
        

            Automation objAuto = LyncClient.GetAutomation();
            // The same window object is stored in the field and given to MyConversation, so both
            // refer to one window.
            conversationWindow = objAuto.GetConversationWindow(localConversationObject);

            MyConversation mc = new MyConversation(localConversationObject, conversationWindow);
            mc.MyName = myname;
            mc.MyUri = myuri;

            if (String.IsNullOrEmpty(contactsname))
            {
                // "unknown" is used only when no remote participant had a non-empty display name.
                contactsname = "unknown";
            }
            // The count includes the local user, so two remote people give 3 and the label
            // "Conference, participants: 3"; a one-to-one chat has 2 entries and keeps the
            // contact's name.
            if (DisplayNameList.Count > 2)
            {
                contactsname = "Conference, participants: " + DisplayNameList.Count;
            }
            mc.ContactsName = contactsname;
            mc.ContactsNames = DisplayNameList;


            #region check if it is a outgoing call
            // Follows only the Notified check in OnLyncConvAdded, so a conversation that is
            // already Connected when added counts as outgoing.
            mc.IsOutgoing = !isIncommingCall;
            #endregion
            mc.ContactsUri = theiruri;

            // An existing title on the model is kept; only an empty one is replaced with the
            // computed contact label.
            if (String.IsNullOrEmpty(mc.ConversationTitle))
            {
                mc.ConversationTitle = contactsname;
            }
            // Detach is called before Attach, the same remove-then-add order used for the modality
            // handlers.
            mc.DetachHandlers(localConversationObject);
            mc.AttachHandlers(localConversationObject);

            // After these lines this controller has at most one NeedsAttention subscription on the
            // window and no NeedsSizeChange subscription, because only attention is added back.
            conversationWindow.NeedsSizeChange -= HandleNeedsSizeChange;
            conversationWindow.NeedsAttention -= OnNeedsAttention;

            conversationWindow.NeedsAttention += OnNeedsAttention;            
            // Called last, so the view model receives a model whose names, URIs, title and
            // handlers are already set.
            refViewModel.CreateNew(mc);
        }

        

        /// <summary>
        /// Acts only on "SelectedConversation" raised by a MyConversationViewModel and docks that
        /// conversation's Lync window into the hosted Windows Forms child. A sender of another type
        /// makes the as cast yield null; the resulting NullReferenceException is caught and logged
        /// by the inner catch.
        /// </summary>
        [MethodName("OnLyncViewModelPropertyChanged")]
        internal void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IDebugger perfDebugger = null;
            if (Debugger.DebuggingIsActive)
            {
                perfDebugger = Debugger.UserDebugger.StartMemberDebugging("OnLyncViewModelPropertyChanged");
            }

            try
            {
                try
                {
                    if (e != null)
                    {
                        if (!String.IsNullOrEmpty(e.PropertyName))
                        {
                            if (e.PropertyName == "SelectedConversation")
                            {
                                if (sender != null)
                                {
                                    ConversationWindow info = (sender as MyConversationViewModel).MyConversationObject.GetConversationWindow();
                                    // Windows that are already docked are left alone, so choosing
                                    // the same conversation again does not dock it a second time.
                                    if (!info.IsDocked)
                                    {
                                        // The delay from RegistryController blocks the thread that
                                        // raised the property change before Dock runs.
                                        Thread.Sleep(RegistryController.Instance.LyncChatDockDelay);
                                        // Dock takes the native handle of the WindowsFormsHost
                                        // child, so that child control must already have a handle.
                                        info.Dock((sender as MyConversationViewModel).MyWindowsFormsHost.Child.Handle);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures here are only logged; unlike the conversation handlers, no plugin
                    // notice is sent.
                    UIController.Instance.DebugMsgForce("Exception in Lync ViewModel PropertyChanged event:" + ex.Message + Environment.NewLine + ex.StackTrace, ex.StackTrace);
                }

                if (Debugger.DebuggingIsActive)
                {
                    if (perfDebugger != null)
                    {
                        perfDebugger.Information("Debugging finished." + Environment.NewLine);
                    }
                }
            }
            catch (Exception ex)
            {
                if (Debugger.DebuggingIsActive)
                {
                    if (perfDebugger != null)
                    {
                        perfDebugger.Error(ex);
                        for (Exception tmpEx = ex.InnerException; tmpEx != null; tmpEx = tmpEx.InnerException)
                        {
                            perfDebugger.InnerError(tmpEx);
                        }
                        perfDebugger.LastException = ex;
                    }
                }
                if (Debugger.ThrowOnException)
                {
                    throw ex;
                }
                else
                {
                    if (Debugger.DebuggingIsActive)
                    {
                        if (perfDebugger != null)
                        {
                            perfDebugger.Information("Exception catched, throwing turned off." + Environment.NewLine);
                        }
                    }
                }
            }
            finally
            {
                if (Debugger.DebuggingIsActive)
                {
                    if (perfDebugger != null)
                    {
                        perfDebugger.StopMemberDebugging();
                    }
                }
            }
        }

        private void OnInitialContextReceived(object sender, InitialContextEventArgs e)
        {
        }

        private void OnContextDataReceived(object sender, InitialContextEventArgs e)
        {
        }

        private void OnContextReceived(object sender, InitialContextEventArgs e)
        {
            var applicationData = e.ApplicationData;
            var applicationId = e.ApplicationId;
        }

        /// <summary>
        /// Gets events only while subscribed to a window; ShowNewConversation and OnLyncConvRemoved
        /// both remove it from the windows they handle.
        /// </summary>
        [MethodName("HandleNeedsSizeChange")]
        private void HandleNeedsSizeChange(object sender, ConversationWindowNeedsSizeChangeEventArgs e)
        {
            
            IDebugger perfDebugger = null;
            if (Debugger.DebuggingIsActive)
            {
                perfDebugger = Debugger.UserDebugger.StartMemberDebugging("HandleNeedsSizeChange");
            }

            try
            {

                ConversationWindow convWindow = null;
                if (sender != null)
                {
                    if (sender is ConversationWindow)
                    {
                        convWindow = sender as ConversationWindow;
                        if (convWindow != null)
                        {
                            if (convWindow.IsDocked)
                            {
                                
                            }
                        }
                    }
                }            

                
            }
            catch (Exception ex)
            {
                if (Debugger.DebuggingIsActive)
                {
                    if (perfDebugger != null)
                    {
                        perfDebugger.Error(ex);
                        for (Exception tmpEx = ex.InnerException; tmpEx != null; tmpEx = tmpEx.InnerException)
                        {
                            perfDebugger.InnerError(tmpEx);
                        }
                        perfDebugger.LastException = ex;
                    }
                }
                if (Debugger.ThrowOnException)
                {
                    throw ex;
                }
                else
                {
                    if (Debugger.DebuggingIsActive)
                    {
                        if (perfDebugger != null)
                        {
                            perfDebugger.Information("Exception catched, throwing turned off." + Environment.NewLine);
                        }
                    }
                }                
            }
            finally
            {
                if (Debugger.DebuggingIsActive)
                {
                    if (perfDebugger != null)
                    {
                        perfDebugger.StopMemberDebugging();
                    }
                }
            }
        }

        /// <summary>
        /// Responds when a Lync conversation window asks for attention: it enlarges a collapsed
        /// window and then either ignores the request, moves focus to the conversation in the view
        /// model, or clears a one-shot suppression flag.
        /// </summary>
        [MethodName("OnNeedsAttention")]
        private void OnNeedsAttention(object sender, ConversationWindowNeedsAttentionEventArgs e)
        {

            IDebugger perfDebugger = null;
            if (Debugger.DebuggingIsActive)
            {
                perfDebugger = Debugger.UserDebugger.StartMemberDebugging("OnNeedsAttention");
            }

            try
            {
                 if (Debugger.DebuggingIsActive)
                {
                    if (perfDebugger != null)
                    {
                        perfDebugger.Information("OnNeedsAttention" + Environment.NewLine);
                    }
                }

                if (sender is ConversationWindow)
                {
                    ConversationWindow info = sender as ConversationWindow;

                    // A window shorter than 50 is resized to 150 by 150; for example, height 30
                    // becomes 150 by 150, while height 50 stays as it is. Resize failures are
                    // ignored so the focus logic still runs.
                    if (info.Height < 50)
                    {
                        try
                        {
                            info.Resize(150, 150);
                        }
                        catch
                        {

                        }
                     }
                    
                    if (info.Conversation != null)
                    {
                        // The model is found by the Lync conversation object; a conversation the
                        // view model does not know about gets the resize only.
                        MyConversation mc = refViewModel.FindConversationModel(info.Conversation);
                        if (mc != null)
                        {

                            // A window the user undocked on purpose is left alone; the early
                            // return skips "Debugging finished", but the finally block still stops
                            // the session.
                            if (mc.UndockedOnPurpose)
                            {
                                if (Debugger.DebuggingIsActive)
                                {
                                    if (perfDebugger != null)
                                    {
                                        perfDebugger.Information("OnNeedsAttention -> ignoring undocked ConversationWindow, because it is also undocked in app." + Environment.NewLine);
                                    }
                                }

                                return;
                            }
                            else if (!mc.IgnoreAttention)
                            {
                                refViewModel.FindConversationViewModel(info.Conversation);
                                // Focus moves to the conversation only while IgnoreAttention is
                                // false.
                                refViewModel.NeedsFocus(info.Conversation);
                            }
                            else
                            {
                                // IgnoreAttention is used up by one attention request: that
                                // request is ignored and the next one sets focus again.
                                mc.IgnoreAttention = false;
                            }
                            
                        }
                    }
                }

                if (Debugger.DebuggingIsActive)
                {
                    if (perfDebugger != null)
                    {
                        perfDebugger.Information("Debugging finished." + Environment.NewLine);
                    }
                }
            }
            catch (Exception ex)
            {
                if (Debugger.DebuggingIsActive)
                {
                    if (perfDebugger != null)
                    {
                        perfDebugger.Error(ex);
                        for (Exception tmpEx = ex.InnerException; tmpEx != null; tmpEx = tmpEx.InnerException)
                        {
                            perfDebugger.InnerError(tmpEx);
                        }
                        perfDebugger.LastException = ex;
                    }
                }
                if (Debugger.ThrowOnException)
                {
                    throw ex;
                }
                else
                {
                    if (Debugger.DebuggingIsActive)
                    {
                        if (perfDebugger != null)
                        {
                            perfDebugger.Information("Exception catched, throwing turned off." + Environment.NewLine);
                        }
                    }
                }
            }
            finally
            {
                if (Debugger.DebuggingIsActive)
                {
                    if (perfDebugger != null)
                    {
                        perfDebugger.StopMemberDebugging();
                    }
                }
            }
        }

        /// <summary>
        /// Uses is checks, so derived types also match: an ArgumentNullException counts through
        /// ArgumentException and returns true, while an OutOfMemoryException returns false and the
        /// constructor rethrows it.
        /// </summary>
        private bool IsKnownSystemException(SystemException se)
        {
            if (se is NotImplementedException)
            {
                return true;
            }
            if (se is ArgumentException)
            {
                return true;
            }
            if (se is NullReferenceException)
            {
                return true;
            }
            if (se is NotSupportedException)
            {
                return true;
            }
            if (se is ArgumentOutOfRangeException)
            {
                return true;
            }
            if (se is System.IndexOutOfRangeException)
            {
                return true;
            }
            if (se is System.InvalidOperationException)
            {
                return true;
            }
            if (se is TypeLoadException)
            {
                return true;
            }
            if (se is TypeInitializationException)
            {
                return true;
            }
            if (se is System.InvalidCastException)
            {
                return true;
            }
            return false;
        }

    }
}
