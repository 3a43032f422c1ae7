/*
 * Keeps the list of open chat tabs for a chat panel, tracks whether the host window is focused or
 * minimized, and from that state drives a taskbar overlay and a popup request. New chats come in
 * through AddNewLynConversation or CreateNew, which post the insert onto the UI thread and skip
 * any chat whose underlying Conversation object is already listed. Tabs leave through
 * DeleteChatCommand or RemoveConversation. RemoveConversation and the lookup helpers match tabs by
 * reference to their Conversation. The blink and attention flags on each chat feed
 * OnConversationPropertyChanged and NeedsFocus, which set WindowMustPopup or copy one of two
 * prebuilt TaskbarItemInfo templates into three bound taskbar properties. Further helpers create
 * chat or letter activity records through ControllerHelper and open the record's URL, and several
 * methods share a debugger wrapper that logs exceptions and swallows them unless
 * Debugger.ThrowOnException is set.
 */
using CTIWPFControls.Controller;
using CTIWPFControls.Model;
using CTIWPFControls.ViewModels;
using CTIWPFControls.Views.Lync;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Threading;
using Microsoft.Office.Uc;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;
using Microsoft.Lync.Model.Internal;
using ALVORIA.CrmDataProvider.Helper;
using ALVORIA.CrmDataProvider.PerfectCoding;
using ALVORIA.PluginInterfaces.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Web;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shell;
using NorreVio.Classes;
using NorreVio.Controller;
using NorreVio.Helper;
using CrmMetaDataObject = CTIWPFControls.Model.CrmMetaDataObject;
using RegistryController = NorreVio.Controller.RegistryController;
using UIController = NorreVio.Controller.UIController;
using Conversation = Microsoft.Lync.Model.Conversation.Conversation;
using Debugger = ALVORIA.CrmDataProvider.PerfectCoding.Debugger;

namespace CTIWPFControls.ViewModel
{
    public class LyncViewModel : BaseViewModel
    {
        /// <summary>
        /// Created first in the constructor, with this view model passed in. IsLyncConnected reads
        /// its connection state on every access.
        /// </summary>
        LyncController lyncController;

        /// <summary>
        /// Signature for LynClientConnectedEvent; the handler receives the view model itself as its
        /// only argument.
        /// </summary>
        public delegate void IamConnectedHandler(LyncViewModel datacontext);

        /// <summary>
        /// Backing list of chat tabs. AddConversationExecute adds to it only inside a UI-thread
        /// callback. Several methods guard against null because the public LyncConversations setter
        /// can replace the instance.
        /// </summary>
        ObservableCollection<MyConversationViewModel> lyncConversations = new ObservableCollection<MyConversationViewModel>();

        /// <summary>
        /// Only a change of value raises WindowMustPopup_PropertyChanged. Setting it to true twice
        /// in a row raises the event once, and it must go back to false before another true raises
        /// it again.
        /// </summary>
        bool windowMustPopup;

        /// <summary>
        /// Mirrored to RegistryController whenever ChosenWidth changes; the comparison is exact
        /// double equality.
        /// </summary>
        double chosenWidth;

        /// <summary>
        /// Mirrored to RegistryController whenever ExpanderOpen changes. A new tab in
        /// AddConversationExecute can also open it.
        /// </summary>
        bool expanderOpen;

        bool readyForDocking;

        bool isWindowFocused;

        /// <summary>
        /// Starts as true, so gaining focus alone does not clear the taskbar overlay until
        /// IsWindowMinimized has been set to false at least once.
        /// </summary>
        bool isWindowMinimized = true;

        /// <summary>
        /// Template for the attention state: a 24x24 overlay image, paused progress and a full
        /// progress value. SetTaskbarOverlay copies its values into the bound properties.
        /// </summary>
        TaskbarItemInfo taskbarItemInfoWithOverlay = new TaskbarItemInfo();

        /// <summary>
        /// Template for the quiet state: no overlay, no progress state and a value of zero.
        /// ClearTaskbarOverlay and the constructor copy from it.
        /// </summary>
        TaskbarItemInfo taskbarItemInfoEmpty = new TaskbarItemInfo();

        /// <summary>
        /// The bound taskbar values hold copies of one template's values, not the template itself,
        /// so every switch goes through the notifying setters below.
        /// </summary>
        ImageSource overlayProperty;

        TaskbarItemProgressState progressStateProperty;

        /// <summary>
        /// The initializer of 1 is replaced by the empty template's 0 in the constructor before any
        /// binding reads it.
        /// </summary>
        double progressValueProperty = 1d;

        /// <summary>
        /// Builds both taskbar templates and starts in the quiet state. Any failure is logged,
        /// reported to the first loaded plugin with the error flag set, and rethrown wrapped, so
        /// construction fails instead of returning a partly built view model.
        /// </summary>
        public LyncViewModel()
        {
            try
            {
                lyncController = new LyncController(this);

                // The overlay is a DrawingImage whose single ImageDrawing draws a bitmap into a
                // 24x24 rectangle. The bitmap URI comes from StringResolver and may be relative or
                // absolute.
                DrawingImage overlayImage = new DrawingImage();
                ImageDrawing overlayDrawing = new ImageDrawing();
                overlayDrawing.Rect = new System.Windows.Rect(0d, 0d, 24d, 24d);
                overlayDrawing.ImageSource = new BitmapImage(new Uri(StringResolver.Resolve(-1265901296), UriKind.RelativeOrAbsolute));
                overlayImage.Drawing = overlayDrawing;

                TaskbarItemInfoWithOverlay.Overlay = overlayImage;
                TaskbarItemInfoWithOverlay.ProgressState = TaskbarItemProgressState.Paused;
                TaskbarItemInfoWithOverlay.ProgressValue = 1d;

                TaskbarItemInfoEmpty.Overlay = null;
                TaskbarItemInfoEmpty.ProgressState = TaskbarItemProgressState.None;
                TaskbarItemInfoEmpty.ProgressValue = 0d;

                // The start state copies the empty template, so no overlay shows until some chat
                // asks to blink.
                OverlayProperty = TaskbarItemInfoEmpty.Overlay;
                ProgressStateProperty = TaskbarItemInfoEmpty.ProgressState;
                ProgressValueProperty = TaskbarItemInfoEmpty.ProgressValue;
            }
            catch (Exception ex)
            {
                UIController.Instance.DebugMsgForce(StringResolver.Resolve(-1265901402) + ex.Message, ex.StackTrace);
                UIController.Instance.OnPluginNotify(UIController.Instance.PluginManager.AllPlugins.FirstOrDefault(), StringResolver.Resolve(-1265901437), true);
                throw new Exception(StringResolver.Resolve(-1265901454), ex);
            }
        }

        /// <summary>
        /// Raised through CheckBeginInvokeOnUI with null event args, and only when WindowMustPopup
        /// actually changes value.
        /// </summary>
        public event PropertyChangedEventHandler WindowMustPopup_PropertyChanged;

        public event IamConnectedHandler LynClientConnectedEvent;

        public event PropertyChangedEventHandler VMPropertyChanged;

        /// <summary>
        /// Notifies bindings first, then writes the value to RegistryController, and does both only
        /// on a real change.
        /// </summary>
        public bool ExpanderOpen
        {
            get { return expanderOpen; }
            set
            {
                if (expanderOpen != value)
                {
                    expanderOpen = value;
                    OnPropertyChanged(() => ExpanderOpen);
                    RegistryController.Instance.LyncControlsExpanderOpen = value;
                }
            }
        }

        public double ChosenWidth
        {
            get { return chosenWidth; }
            set
            {
                if (chosenWidth != value)
                {
                    chosenWidth = value;
                    OnPropertyChanged(() => ChosenWidth);
                    RegistryController.Instance.LyncControlWidth = value;
                }
            }
        }

        /// <summary>
        /// Read-only pass-through to the controller. No change notification is raised here, so
        /// bindings see a new value only when something else raises one.
        /// </summary>
        public bool IsLyncConnected
        {
            get
            {
                return lyncController.IsConnected;
            }
        }

        /// <summary>
        /// The setter swaps the collection without raising change notification, so bound views keep
        /// the old instance until they read the property again.
        /// </summary>
        public ObservableCollection<MyConversationViewModel> LyncConversations
        {
            get { return lyncConversations; }
            set { lyncConversations = value; }
        }

        /// <summary>
        /// Notifies on every assignment, even when the value is unchanged.
        /// </summary>
        public bool ReadyForDocking
        {
            get { return readyForDocking; }
            set
            {
                readyForDocking = value;
                OnPropertyChanged(() => ReadyForDocking);
            }
        }

        /// <summary>
        /// Falls back to "en" only when reading the registry value throws. A null or empty value
        /// that is returned normally is passed through as is.
        /// </summary>
        public string LyncLanguage
        {
            get
            {
                try
                {
                    return RegistryController.Instance.LyncClientLanguage;
                }
                catch
                {
                    return "en";
                }
            }
        }

        /// <summary>
        /// The getter is computed from LyncConversations.Count, and the setter ignores its value
        /// and only raises notification. For example, setting HasConversations = false while two
        /// tabs remain still reads back true.
        /// </summary>
        public bool HasConversations
        {
            get
            {
                if (LyncConversations == null)
                {
                    return false;
                }

                if (LyncConversations.Count > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            set
            {
                OnPropertyChanged(() => HasConversations);
            }
        }

        /// <summary>
        /// The setter notifies on every assignment. Gaining focus stops the tab blink on each
        /// selected tab, and it clears the overlay only when the window is also not minimized.
        /// </summary>
        public bool IsWindowFocused
        {
            get { return isWindowFocused; }
            set
            {
                isWindowFocused = value;

                if (value && LyncConversations != null)
                {
                    foreach (MyConversationViewModel chat in LyncConversations)
                    {
                        if (chat.IsTabSelected)
                        {
                            chat.MustBlinkTab = false;
                        }
                    }
                }

                OnPropertyChanged(() => IsWindowFocused);

                if (value && !IsWindowMinimized)
                {
                    ClearTaskbarOverlay();
                }
            }
        }

        /// <summary>
        /// Restoring the window clears the overlay only when it is also focused. For example, if
        /// focus arrives while the window is minimized, the overlay stays until this turns false.
        /// </summary>
        public bool IsWindowMinimized
        {
            get { return isWindowMinimized; }
            set
            {
                isWindowMinimized = value;
                OnPropertyChanged(() => IsWindowMinimized);

                if (!value && IsWindowFocused)
                {
                    ClearTaskbarOverlay();
                }
            }
        }

        /// <summary>
        /// Handlers run on the UI thread: CheckBeginInvokeOnUI calls them at once when already on
        /// that thread and queues them otherwise.
        /// </summary>
        public bool WindowMustPopup
        {
            get { return windowMustPopup; }
            set
            {
                if (windowMustPopup != value)
                {
                    windowMustPopup = value;
                    OnPropertyChanged(() => WindowMustPopup);
                    if (WindowMustPopup_PropertyChanged != null)
                        DispatcherHelper.CheckBeginInvokeOnUI(() => WindowMustPopup_PropertyChanged(this, null));
                }
            }
        }

        /// <summary>
        /// Exposed read-only, but the objects themselves can be changed. The next Set or Clear of
        /// the overlay copies whatever values they then hold.
        /// </summary>
        public TaskbarItemInfo TaskbarItemInfoWithOverlay
        {
            get { return taskbarItemInfoWithOverlay; }
        }

        public TaskbarItemInfo TaskbarItemInfoEmpty
        {
            get { return taskbarItemInfoEmpty; }
        }

        /// <summary>
        /// This setter and the two below notify on every assignment. Set/ClearTaskbarOverlay assign
        /// them inside a UI-thread callback.
        /// </summary>
        public ImageSource OverlayProperty
        {
            get { return overlayProperty; }
            set
            {
                overlayProperty = value;
                OnPropertyChanged(() => OverlayProperty);
            }
        }

        public TaskbarItemProgressState ProgressStateProperty
        {
            get { return progressStateProperty; }
            set
            {
                progressStateProperty = value;
                OnPropertyChanged(() => ProgressStateProperty);
            }
        }

        public double ProgressValueProperty
        {
            get { return progressValueProperty; }
            set
            {
                progressValueProperty = value;
                OnPropertyChanged(() => ProgressValueProperty);
            }
        }

        /// <summary>
        /// Adds a tab for conversation unless a tab wrapping the same Conversation object is
        /// already listed. The check and the insert run in one UI-thread callback, so two calls
        /// cannot both pass the check before either adds. When called off the UI thread, the
        /// callback runs later, after this method has already logged success, and an exception
        /// inside it is not caught here.
        /// </summary>
        [MethodName("AddConversationExecute")]
        void AddConversationExecute(MyConversation conversation)
        {
            // Debugger pattern shared by several methods: a member trace opens only while
            // debugging is active, and every later log call checks both the flag and the trace
            // again.
            IDebugger userDebugger = null;
            if (Debugger.DebuggingIsActive)
                userDebugger = Debugger.UserDebugger.StartMemberDebugging();
            try
            {
                try
                {
                    // A null list or null argument returns quietly; the finally block still closes
                    // the trace.
                    if (lyncConversations == null || conversation == null)
                    {
                        return;
                    }

                    // Re-initialises the dispatcher helper when it has no dispatcher or that
                    // dispatcher's thread has ended. Initialize takes the calling thread's
                    // dispatcher, so the callback below then targets that thread.
                    if (DispatcherHelper.UIDispatcher == null || !DispatcherHelper.UIDispatcher.Thread.IsAlive)
                    {
                        DispatcherHelper.Initialize();
                    }

                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        // The view model is built before the duplicate check and is dropped when
                        // the chat is a duplicate or already marked as closing.
                        MyConversationViewModel newChatViewModel = new MyConversationViewModel { MyConversationObject = conversation, ParentViewModel = this };

                        // Duplicates are detected by reference equality between the existing
                        // chat's ConversationModel and the incoming conversation. Two
                        // wrappers around the same conversation therefore never produce two tabs.
                        bool alreadyExists = false;
                        foreach (MyConversationViewModel conVm in LyncConversations)
                        {
                            if (conVm.ConversationModel == conversation.GetConversation())
                            {
                                alreadyExists = true;
                                break;
                            }
                        }

                        if (!alreadyExists && !newChatViewModel.IsClosing)
                        {
                            LyncConversations.Add(newChatViewModel);
                            // Only raises notification; the getter already reads true from the new
                            // count.
                            HasConversations = true;
                            // Opens the expander so the new tab is visible. Through the
                            // ExpanderOpen setter this also writes the open state to
                            // RegistryController.
                            if (ExpanderOpen == false)
                            {
                                ExpanderOpen = true;
                            }

                            // A tab that is already selected has nothing to draw attention to, so
                            // its tab blink is switched off.
                            if (newChatViewModel.IsTabSelected)
                            {
                                newChatViewModel.MustBlinkTab = false;
                            }

                            // There are three outcomes here. A chat that already had initial focus
                            // needs no window blink. A chat that arrives while the window is
                            // minimized or unfocused is flagged to blink the window. Otherwise the
                            // window is focused and visible, so the blink flag is cleared.
                            if (newChatViewModel.InitialFocus)
                            {
                                newChatViewModel.MustBlinkWindow = false;
                            }
                            else if (IsWindowMinimized || !IsWindowFocused)
                            {
                                newChatViewModel.MustBlinkWindow = true;
                            }
                            else if (IsWindowFocused)
                            {
                                newChatViewModel.MustBlinkWindow = false;
                            }
                        }
                    });
                }
                catch (Exception innerEx)
                {
                    // Inner failures are logged with their stack trace and rethrown wrapped. The
                    // outer catch then decides whether they reach the caller.
                    UIController.Instance.DebugMsgForce(StringResolver.Resolve(-1265901553) + innerEx.Message, innerEx.StackTrace);
                    throw new Exception(StringResolver.Resolve(-1265917956), innerEx);
                }

                if (Debugger.DebuggingIsActive && userDebugger != null)
                    userDebugger.Information("Ausf√ºhrung erfolgreich abgeschlossen");
            }
            catch (Exception ex)
            {
                // Logs the exception and then each inner exception in turn, and keeps it as
                // LastException. Unless ThrowOnException is set, the exception is swallowed and
                // the caller sees a normal return.
                if (Debugger.DebuggingIsActive && userDebugger != null)
                {
                    userDebugger.Error(ex);
                    for (var e = ex.InnerException; e != null; e = e.InnerException)
                        userDebugger.InnerError(e);
                    userDebugger.LastException = ex;
                }
                if (Debugger.ThrowOnException)
                    throw ex;
                if (Debugger.DebuggingIsActive && userDebugger != null)
                    userDebugger.Information("Ausf√ºhrung abgeschlossen mit Hindernissen");
            }
            finally
            {
                // Closes the trace on every path, including the early return for null input.
                if (Debugger.DebuggingIsActive && userDebugger != null)
                    userDebugger.StopMemberDebugging();
            }
        }

        /// <summary>
        /// Always allows execution, so the command never disables itself.
        /// </summary>
        bool CanAddConversation(MyConversation conversation)
        {
            return true;
        }
        // create conversation
        public ICommand AddNewLynConversation
        {
            // A new RelayCommand is built on every read, so bindings and CreateNew each get a
            // separate instance.
            get { return new RelayCommand<MyConversation>(AddConversationExecute, CanAddConversation); }
        }

        /// <summary>
        /// Closes one chat tab: marks it as closing, removes it from the list, then ends its
        /// conversation. A null parameter, one that is not a MyConversationViewModel, or a chat
        /// that is not in the list is ignored.
        /// </summary>
        [MethodName("DeleteChatExecute")]
        void DeleteChatExecute(object parameter)
        {
            IDebugger userDebugger = null;
            if (Debugger.DebuggingIsActive)
                userDebugger = Debugger.UserDebugger.StartMemberDebugging();
            try
            {
                try
                {
                    if (parameter != null)
                    {
                        MyConversationViewModel chatToDelete = parameter as MyConversationViewModel;
                        if (chatToDelete != null && LyncConversations != null && LyncConversations.Contains(chatToDelete))
                        {
                            // IsClosing is set before removal, so handlers of the collection
                            // change, which run during Remove, already see the chat as closing.
                            chatToDelete.IsClosing = true;
                            LyncConversations.Remove(chatToDelete);
                            if (chatToDelete.ConversationModel != null)
                            {
                                try
                                {
                                    // Any exception from End is ignored, so the tab stays removed
                                    // even when ending the conversation fails.
                                    chatToDelete.ConversationModel.End();
                                }
                                catch (Exception) { }
                            }

                            // Both branches only raise notification; HasConversations reads its
                            // value from Count.
                            if (LyncConversations.Count == 0)
                            {
                                HasConversations = false;
                            }
                            else
                            {
                                HasConversations = true;
                            }
                        }
                    }
                }
                catch (Exception innerEx)
                {
                    // Logs the error, reports it to the first loaded plugin, and rethrows it
                    // wrapped for the outer debugger catch.
                    UIController.Instance.DebugMsgForce(StringResolver.Resolve(-1265918076) + innerEx.Message, innerEx.StackTrace);
                    UIController.Instance.OnPluginNotify(UIController.Instance.PluginManager.AllPlugins.FirstOrDefault(), StringResolver.Resolve(-1265918090), true);
                    throw new Exception(StringResolver.Resolve(-1265918134), innerEx);
                }

                if (Debugger.DebuggingIsActive && userDebugger != null)
                    userDebugger.Information("Ausf√ºhrung erfolgreich abgeschlossen");
            }
            catch (Exception ex)
            {
                if (Debugger.DebuggingIsActive && userDebugger != null)
                {
                    userDebugger.Error(ex);
                    for (var e = ex.InnerException; e != null; e = e.InnerException)
                        userDebugger.InnerError(e);
                    userDebugger.LastException = ex;
                }
                if (Debugger.ThrowOnException)
                    throw ex;
                if (Debugger.DebuggingIsActive && userDebugger != null)
                    userDebugger.Information("Ausf√ºhrung abgeschlossen mit Hindernissen");
            }
            finally
            {
                if (Debugger.DebuggingIsActive && userDebugger != null)
                    userDebugger.StopMemberDebugging();
            }
        }

        /// <summary>
        /// Disabled when the list is null or empty. The parameter itself is not examined.
        /// </summary>
        bool CanDeleteChat(object parameter)
        {
            if (LyncConversations == null)
            {
                return false;
            }

            if (LyncConversations.Count < 1)
            {
                return false;
            }

            return true;
        }

        public ICommand DeleteChatCommand
        {
            get { return new RelayCommand<object>(DeleteChatExecute, CanDeleteChat); }
        }

        public ICommand RemoveChatCommand
        {
            // CanExecute is always true, and RemoveChatExecute reads chat.MyConversationObject
            // directly.
            get { return new RelayCommand<MyConversationViewModel>(RemoveChatExecute, c => true); }
        }

        /// <summary>
        /// Reads the history of the chat's underlying conversation, cast from
        /// ConversationModel.InnerObject. Every non-empty line that starts with a fixed prefix is
        /// appended to txt, in history order.
        /// </summary>
        void SaveChatHistoryExecute(object parameter)
        {
            if (parameter != null)
            {
                MyConversationViewModel chatToDelete = parameter as MyConversationViewModel;
                ConversationHistory history;
                string txt = string.Empty;
                if (chatToDelete != null && chatToDelete.ConversationModel != null)
                {
                    history = (chatToDelete.ConversationModel.InnerObject as Microsoft.Office.Uc.Conversation).History;
                    if (history != null && history.CurrentHistory != null)
                    {
                        foreach (var h in history.CurrentHistory)
                        {
                            if (!string.IsNullOrEmpty(h) && h.StartsWith("ÂçÉÊÉ≥"))
                            {
                                txt += h;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same rule as CanDeleteChat: the command is enabled only while at least one tab exists,
        /// whatever the parameter.
        /// </summary>
        bool CanSaveChatHistory(object parameter)
        {
            if (LyncConversations == null)
            {
                return false;
            }

            if (LyncConversations.Count < 1)
            {
                return false;
            }

            return true;
        }

        public ICommand SaveChatHistory
        {
            get { return new RelayCommand<object>(SaveChatHistoryExecute, CanSaveChatHistory); }
        }

        /// <summary>
        /// Marks every tab whose ConversationModel is c as needing attention, and asks for a popup
        /// only when the window lacks focus. The loop does not stop at the first match. An error
        /// for one tab is written only to the debug trace, so the remaining tabs are still
        /// processed.
        /// </summary>
        [MethodName("NeedsFocus")]
        public void NeedsFocus(Conversation c)
        {
            IDebugger userDebugger = null;
            if (Debugger.DebuggingIsActive)
                userDebugger = Debugger.UserDebugger.StartMemberDebugging();
            try
            {
                if (lyncConversations != null)
                {
                    foreach (MyConversationViewModel chat in lyncConversations)
                    {
                        if (chat.ConversationModel == c)
                        {
                            try
                            {
                                chat.IsNeedingAttention = true;
                                // WindowMustPopup is assigned on every match. Because its setter
                                // acts only on change, a second match with the same focus state
                                // raises nothing new.
                                if (!IsWindowFocused)
                                {
                                    WindowMustPopup = true;
                                }
                                else
                                {
                                    WindowMustPopup = false;
                                }
                            }
                            catch (Exception ex1)
                            {
                                if (Debugger.DebuggingIsActive && userDebugger != null)
                                    userDebugger.Error(ex1.Message, ex1);
                            }
                        }
                    }
                }

                if (Debugger.DebuggingIsActive && userDebugger != null)
                    userDebugger.Information("Ausf√ºhrung erfolgreich abgeschlossen");
            }
            catch (Exception ex)
            {
                if (Debugger.DebuggingIsActive && userDebugger != null)
                {
                    userDebugger.Error(ex);
                    for (var e = ex.InnerException; e != null; e = e.InnerException)
                        userDebugger.InnerError(e);
                    userDebugger.LastException = ex;
                }
                if (Debugger.ThrowOnException)
                    throw ex;
                if (Debugger.DebuggingIsActive && userDebugger != null)
                    userDebugger.Information("Ausf√ºhrung abgeschlossen mit Hindernissen");
            }
            finally
            {
                if (Debugger.DebuggingIsActive && userDebugger != null)
                    userDebugger.StopMemberDebugging();
            }
        }

        // set all conversations for attention to false
        internal void ResetAttentionFlags()
        {
            // For a tab whose PropertyChanged is wired to OnConversationPropertyChanged, a raised
            // change of MustBlinkWindow to false leads to ClearTaskbarOverlay.
            if (LyncConversations != null)
            {
                foreach (MyConversationViewModel chat in LyncConversations)
                {
                    chat.MustBlinkWindow = false;
                    chat.IsNeedingAttention = false;
                }
            }
        }

        #region hilfsmethoden
        /// <summary>
        /// Goes through the command rather than calling AddConversationExecute directly. Errors
        /// from AddConversationExecute reach this catch only when Debugger.ThrowOnException is set;
        /// they are logged, reported under the name CreateNew and rethrown wrapped.
        /// </summary>
        public void CreateNew(MyConversation param)
        {
            try
            {
                if (lyncConversations == null)
                {
                    return;
                }

                AddNewLynConversation.Execute(param);
                
            }
            catch (Exception ex)
            {
                UIController.Instance.DebugMsgForce("Error in CreateNew in LyncViewModel: " + ex.Message, ex.StackTrace);
                UIController.Instance.OnPluginNotify(UIController.Instance.PluginManager.AllPlugins.FirstOrDefault(), "CreateNew", true);
                throw new Exception("Exception thrown in LyncViewModel.CreateNew. ", ex);
            }
        }

        /// <summary>
        /// Opens url in a new window through ControllerHelper. A failure is logged to the trace and
        /// swallowed unless ThrowOnException is set.
        /// </summary>
        [MethodName("OpenInBrowser")]
        public void OpenInBrowser(string url)
        {
            IDebugger userDebugger = null;
            if (Debugger.DebuggingIsActive)
                userDebugger = Debugger.UserDebugger.StartMemberDebugging();
            try
            {
                ControllerHelper.OpenUrlInInternetExplorer(url, RegistryController.PositionDirection.NewWindow, true);
 
                if (Debugger.DebuggingIsActive && userDebugger != null)
                    userDebugger.Information("Ausf√ºhrung erfolgreich abgeschlossen");
            }
            catch (Exception ex)
            {
                if (Debugger.DebuggingIsActive && userDebugger != null)
                {
                    userDebugger.Error(ex);
                    for (var e = ex.InnerException; e != null; e = e.InnerException)
                        userDebugger.InnerError(e);
                    userDebugger.LastException = ex;
                }
                if (Debugger.ThrowOnException)
                    throw ex;
                if (Debugger.DebuggingIsActive && userDebugger != null)
                    userDebugger.Information("Ausf√ºhrung abgeschlossen mit Hindernissen");
            }
            finally
            {
                if (Debugger.DebuggingIsActive && userDebugger != null)
                    userDebugger.StopMemberDebugging();
            }
        }

        /// <summary>
        /// Creates a chat activity through ControllerHelper and opens the new record. The steps
        /// are: copy the contact references, create the record, require a type code for "chat",
        /// build an absolute URL, and open it. An empty id or a missing type code throws a
        /// CustomException, which the outer catch swallows unless ThrowOnException is set.
        /// </summary>
        [MethodName("CreateChatActivity")]
        public void CreateChatActivity(string inSubject, string inDescription, string inID, List<CrmMetaDataObject> ContactsData, bool inIsOutgoingCall)
        {
            IDebugger userDebugger = null;
            if (Debugger.DebuggingIsActive)
                userDebugger = Debugger.UserDebugger.StartMemberDebugging();
            try
            {
                List<NorreVio.Classes.CrmMetaDataObject> lstContactsData = new List<NorreVio.Classes.CrmMetaDataObject>();
                // CRM references are copied into the NorreVio type that ControllerHelper
                // expects. Null entries are skipped, and a null list yields an empty one.
                if (ContactsData != null)
                {
                    foreach (CrmMetaDataObject cont in ContactsData)
                    {
                        if (cont != null)
                        {
                            NorreVio.Classes.CrmMetaDataObject newCont = new NorreVio.Classes.CrmMetaDataObject();
                            newCont.EntityGuid = cont.EntityGuid;
                            newCont.EntityObjectTypeCode = cont.EntityObjectTypeCode;
                            newCont.EntityObjectTypeName = cont.EntityObjectTypeName;
                            lstContactsData.Add(newCont);
                        }
                    }
                }

                // An empty Guid counts as failure and leads to CustomException 1307982 below.
                var phoneActivityId = ControllerHelper.CreateChatActivity(inSubject, inDescription, inID, lstContactsData, inIsOutgoingCall);
                if (phoneActivityId != Guid.Empty)
                {
                    ALVORIA.CrmDataProvider.Helper.Url url = null;
                    string phoneActivityURL = string.Empty;
                    // The type code is only checked for presence; the URL lookup below works by
                    // entity name and record id.
                    int? otc = UIController.Instance.MetaData.GetEntityTypeCodeFromName("chat");
                    if (otc != null)
                    {
                        short parsedOTC = short.Parse(otc.ToString());
                        phoneActivityURL = UIController.Instance.MetaData.GetRelativeEntityOpenUrlFromUrlList2011("chat", phoneActivityId);
                    }
                    else
                    {
                        throw new CustomException(1307981, "No OTC given for EntityTypeCode chat.");
                    }

                    // Turns the relative URL into an absolute one through the managed connection.
                    // If the result is null, nothing is opened, yet the method still logs success.
                    url = ALVORIA.CrmDataProvider.Helper.Url.CreateUrlFromRelativeSource(phoneActivityURL, UIController.Instance.ManagedConnection, false);
                    if (url != null)
                    {
                        // Opening order: with UseOutlookOnly, the program named by StringResolver
                        // is started with the encoded URL as its argument. Otherwise,
                        // UseDefaultBrowserOnly hands the encoded URL to the shell. Otherwise, the
                        // unencoded URL goes to ControllerHelper for a new window.
                        if (RegistryController.Instance.UseOutlookOnly)
                        {
                            Process.Start(StringResolver.Resolve(-1265898490), url.ToEncodedString());
                        }
                        else if (UIController.Instance.UseDefaultBrowserOnly)
                        {
                            Process.Start(url.ToEncodedString());
                        }
                        else
                        {
                            ControllerHelper.OpenUrlInInternetExplorer(url.ToString(), RegistryController.PositionDirection.NewWindow, true);
                        }
                    }
                }
                else
                {
                    throw new CustomException(1307982, "No phone activity created.");
                }

                if (Debugger.DebuggingIsActive && userDebugger != null)
                    userDebugger.Information("Ausf√ºhrung erfolgreich abgeschlossen");
            }
            catch (Exception ex)
            {
                if (Debugger.DebuggingIsActive && userDebugger != null)
                {
                    userDebugger.Error(ex);
                    for (var e = ex.InnerException; e != null; e = e.InnerException)
                        userDebugger.InnerError(e);
                    userDebugger.LastException = ex;
                }
                if (Debugger.ThrowOnException)
                    throw ex;
                if (Debugger.DebuggingIsActive && userDebugger != null)
                    userDebugger.Information("Ausf√ºhrung abgeschlossen mit Hindernissen");
            }
            finally
            {
                if (Debugger.DebuggingIsActive && userDebugger != null)
                    userDebugger.StopMemberDebugging();
            }
        }

        /// <summary>
        /// Same flow as CreateChatActivity for a "letter" record, with the regarding record's id
        /// and type passed through to ControllerHelper. Here the URL is built and opened only
        /// inside the branch where the type code was found.
        /// </summary>
        [MethodName("CreateLetterActivity")]
        public void CreateLetterActivity(string inSubject, string inDescription, List<CrmMetaDataObject> ContactsData, string RegardingGUID, string RegardingType, bool inIsOutgoingCall)
        {
            IDebugger userDebugger = null;
            if (Debugger.DebuggingIsActive)
                userDebugger = Debugger.UserDebugger.StartMemberDebugging();
            try
            {
                List<NorreVio.Classes.CrmMetaDataObject> lstContactsData = new List<NorreVio.Classes.CrmMetaDataObject>();
                if (ContactsData != null)
                {
                    foreach (CrmMetaDataObject cont in ContactsData)
                    {
                        if (cont != null)
                        {
                            NorreVio.Classes.CrmMetaDataObject newCont = new NorreVio.Classes.CrmMetaDataObject();
                            newCont.EntityGuid = cont.EntityGuid;
                            newCont.EntityObjectTypeCode = cont.EntityObjectTypeCode;
                            newCont.EntityObjectTypeName = cont.EntityObjectTypeName;
                            lstContactsData.Add(newCont);
                        }
                    }
                }

                // An empty Guid returned here leads to CustomException 1307982 in the final else
                // branch.
                var phoneActivityId = ControllerHelper.CreateLetterActivity(inSubject, inDescription, lstContactsData, RegardingGUID, RegardingType, inIsOutgoingCall);
                if (phoneActivityId != Guid.Empty)
                {
                    ALVORIA.CrmDataProvider.Helper.Url url = null;
                    int? otc = UIController.Instance.MetaData.GetEntityTypeCodeFromName("letter");
                    if (otc != null)
                    {
                        short parsedOTC = short.Parse(otc.ToString());
                        string untyped = UIController.Instance.MetaData.GetRelativeEntityOpenUrlFromUrlList2011("letter", phoneActivityId);
                        url = ALVORIA.CrmDataProvider.Helper.Url.CreateUrlFromRelativeSource(untyped, UIController.Instance.ManagedConnection, false);
                        if (url != null)
                        {
                            if (RegistryController.Instance.UseOutlookOnly)
                            {
                                Process.Start(StringResolver.Resolve(-1265898490), url.ToEncodedString());
                            }
                            else if (UIController.Instance.UseDefaultBrowserOnly)
                            {
                                Process.Start(url.ToEncodedString());
                            }
                            else
                            {
                                ControllerHelper.OpenUrlInInternetExplorer(url.ToString(), RegistryController.PositionDirection.NewWindow, true);
                            }
                        }
                    }
                    else
                    {
                        throw new CustomException(1307981, "No OTC given for EntityTypeCode letter.");
                    }
                }
                else
                {
                    throw new CustomException(1307982, "No phone activity created.");
                }

                if (Debugger.DebuggingIsActive && userDebugger != null)
                    userDebugger.Information("Ausf√ºhrung erfolgreich abgeschlossen");
            }
            catch (Exception ex)
            {
                if (Debugger.DebuggingIsActive && userDebugger != null)
                {
                    userDebugger.Error(ex);
                    for (var e = ex.InnerException; e != null; e = e.InnerException)
                        userDebugger.InnerError(e);
                    userDebugger.LastException = ex;
                }
                if (Debugger.ThrowOnException)
                    throw ex;
                if (Debugger.DebuggingIsActive && userDebugger != null)
                    userDebugger.Information("Ausf√ºhrung abgeschlossen mit Hindernissen");
            }
            finally
            {
                if (Debugger.DebuggingIsActive && userDebugger != null)
                    userDebugger.StopMemberDebugging();
            }
        }

        /// <summary>
        /// Appends crmParams to url as a single query value and launches IExplore.exe with the
        /// result. Each pair becomes Key##UrlEncode(Value) and pairs are joined with $$; keys are
        /// not encoded. For example, "p?a=1" with (id, "a b") and (t, "c") becomes
        /// "p?a=1&amp;__crmParams=id##a+b$$t##c".
        /// </summary>
        public void OpenInBrowser(string url, params KeyValuePair<string, string>[] crmParams)
        {
            string originalUrlString = url;
            try
            {
                // A call with a single string binds to the other OpenInBrowser overload, so
                // crmParams is null here only when null is passed explicitly. An empty array still
                // appends the bare "&__crmParams=".
                if (crmParams != null)
                {
                    url += "&__crmParams=";

                    for (int i = 0; i < crmParams.Length; i++)
                    {
                        if (i != 0)
                        {
                            url += "$$";
                        }

                        url = url + crmParams[i].Key + "##" + HttpUtility.UrlEncode(crmParams[i].Value);
                    }
                }

                // The full URL, parameter values included, is written to the debug log before the
                // launch.
                UIController.Instance.DebugMsgForce("kompletter url: " + url);
                Process.Start("IExplore.exe", url);
            }

            catch (Exception ex)
            {
                // On failure the error is logged and reported, and then the unmodified URL is
                // launched. An exception from that second launch propagates to the caller.
                UIController.Instance.DebugMsgForce("Exception in OpenInBrowser mit URL=" + url + ", Message=" + ex.Message + ", StackTrace=" + ex.StackTrace);
                UIController.Instance.OnPluginNotify(UIController.Instance.PluginManager.AllPlugins.FirstOrDefault(), "OpenInBrowser", true);

                // Start original on error
                Process.Start("IExplore.exe", originalUrlString);
            }
        }


        #endregion

        #region methoden
        /// <summary>
        /// Asks each tab's conversation window to close and ignores every error, both per tab and
        /// for the whole loop. Tabs are not removed from LyncConversations here.
        /// </summary>
        internal void CloseAllConversations()
        {
            try
            {
                if (LyncConversations == null || LyncConversations.Count < 1)
                {
                    return;
                }

                foreach (MyConversationViewModel chatEvm in LyncConversations)
                {
                    if (chatEvm != null && chatEvm.MyConversationObject != null)
                    {
                        try
                        {
                            chatEvm.MyConversationObject.GetConversationWindow().Close();
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Detaches the handlers of the first tab that wraps conversation and removes that tab. The
        /// break right after Remove is required: continuing a foreach over the collection after
        /// changing it makes the next MoveNext throw InvalidOperationException.
        /// </summary>
        internal void RemoveConversation(Conversation conversation)
        {
            try
            {
                if (LyncConversations == null || LyncConversations.Count < 1)
                {
                    return;
                }

                foreach (MyConversationViewModel chatEvm in LyncConversations)
                {
                    if (chatEvm.MyConversationObject.GetConversation() == conversation)
                    {
                        chatEvm.MyConversationObject.DetachHandlers(conversation);
                        chatEvm.PropertyChanged -= OnConversationPropertyChanged;
                        LyncConversations.Remove(chatEvm);
                        // Only raises notification; the getter still reports true when other tabs
                        // remain.
                        HasConversations = false;
                        break;
                    }

                }
            }
            catch (Exception ex)
            {
                // Errors are logged, reported and rethrown wrapped, unlike the lookup helpers
                // below, which return null.
                UIController.Instance.DebugMsgForce("Exception in Conversation_Disconnected: " + ex.Message, ex.StackTrace);
                UIController.Instance.OnPluginNotify(UIController.Instance.PluginManager.AllPlugins.FirstOrDefault(), "Conversation_Disconnected", true);
                throw new Exception("Exception in LyncViewModel.Conversation_Disconnected", ex);
            }
        }
        #endregion

        #region hilfs_methoden
        /// <summary>
        /// Linear scan over the tabs that compares Conversation objects by reference. A failure is
        /// logged and reported under the name CheckConversationExists, not thrown.
        /// </summary>
        internal MyConversation FindConversationModel(Conversation conversation)
        {
            try
            {
                if (LyncConversations != null && LyncConversations.Count > 0)
                {
                    foreach (MyConversationViewModel chatEvm in LyncConversations)
                    {
                        // This returns the first chat whose underlying Conversation is the given one. It
                        // returns null when none matches or when the lookup throws.
                        if (chatEvm.MyConversationObject.GetConversation() == conversation)
                        {
                            return chatEvm.MyConversationObject;
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                UIController.Instance.DebugMsgForce("Exception in CheckConversationExists: " + ex.Message, ex.StackTrace);
                UIController.Instance.OnPluginNotify(UIController.Instance.PluginManager.AllPlugins.FirstOrDefault(), "CheckConversationExists", true);
                return null;
            }

            return null;
        }

        /// <summary>
        /// Same scan as FindConversationModel, but returns the tab's view model. It returns null
        /// when the list is empty, when nothing matches, or when the scan throws.
        /// </summary>
        internal MyConversationViewModel FindConversationViewModel(Conversation conversation)
        {
            try
            {
                if (LyncConversations != null && LyncConversations.Count > 0)
                {
                    foreach (MyConversationViewModel chatEvm in LyncConversations)
                    {
                        if (chatEvm.MyConversationObject.GetConversation() == conversation)
                        {
                            return chatEvm;
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                UIController.Instance.DebugMsgForce("Exception in FindConversationViewModel: " + ex.Message, ex.StackTrace);
                UIController.Instance.OnPluginNotify(UIController.Instance.PluginManager.AllPlugins.FirstOrDefault(), "FindConversationViewModel", true);
                return null;
            }

            return null;
        }
        #endregion
        #region events
        /// <summary>
        /// Reacts only to MustBlinkWindow changes raised by a MyConversationViewModel. True while
        /// the window is minimized or unfocused shows the overlay; true while it is visible and
        /// focused is reset to false; false clears the overlay. Other errors are logged and
        /// rethrown to whoever raised the event.
        /// </summary>
        internal void OnConversationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e != null && !string.IsNullOrEmpty(e.PropertyName) && e.PropertyName == "MustBlinkWindow" && sender is MyConversationViewModel)
                {
                    if ((sender as MyConversationViewModel).MustBlinkWindow)
                    {
                        // When the window is visible and focused the flag is reset instead. If the
                        // chat raises a change for that reset, this handler runs again and takes
                        // the clearing branch.
                        if (IsWindowMinimized || !IsWindowFocused)
                        {
                            // aktiviere blinken im taskbar sonst keines
                            SetTaskbarOverlay();
                        }
                        else
                        {
                            (sender as MyConversationViewModel).MustBlinkWindow = false;
                        }
                    }
                    else
                    {
                        // Any tab that turns its blink off clears the overlay, even while another
                        // tab still has MustBlinkWindow set.
                        ClearTaskbarOverlay();
                    }
                }
            }
            catch (Exception ex)
            {
                UIController.Instance.DebugMsgForce("Exception in executing changed event in LyncController: " + ex.Message, ex.StackTrace);
                UIController.Instance.OnPluginNotify(UIController.Instance.PluginManager.AllPlugins.FirstOrDefault(), "DataProvider", true);
                throw new Exception("Exception in LyncViewModel.MyConversationVMChanged", ex);
            }
        }

        /// <summary>
        /// Copies the empty template's three values into the bound properties inside a UI-thread
        /// callback. The dispatcher helper is re-initialised first when it has no live dispatcher.
        /// </summary>
        void ClearTaskbarOverlay()
        {
            try
            {
                if (DispatcherHelper.UIDispatcher == null || !DispatcherHelper.UIDispatcher.Thread.IsAlive)
                {
                    DispatcherHelper.Initialize();
                }

                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    OverlayProperty = TaskbarItemInfoEmpty.Overlay;
                    ProgressStateProperty = TaskbarItemInfoEmpty.ProgressState;
                    ProgressValueProperty = TaskbarItemInfoEmpty.ProgressValue;
                });
            }
            catch (Exception ex)
            {
                UIController.Instance.DebugMsgForce("Exception in ClearTaskbarOverlay: " + ex.Message, ex.StackTrace);
                UIController.Instance.OnPluginNotify(UIController.Instance.PluginManager.AllPlugins.FirstOrDefault(), "ClearTaskbarOverlay", true);
                throw new Exception("Exception in ClearTaskbarOverlay", ex);
            }
        }

        /// <summary>
        /// Counterpart of ClearTaskbarOverlay that uses the overlay template instead: the image,
        /// the paused state and full progress.
        /// </summary>
        void SetTaskbarOverlay()
        {
            try
            {
                if (DispatcherHelper.UIDispatcher == null || !DispatcherHelper.UIDispatcher.Thread.IsAlive)
                {
                    DispatcherHelper.Initialize();
                }

                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    OverlayProperty = TaskbarItemInfoWithOverlay.Overlay;
                    ProgressStateProperty = TaskbarItemInfoWithOverlay.ProgressState;
                    ProgressValueProperty = TaskbarItemInfoWithOverlay.ProgressValue;
                });
            }
            catch (Exception ex)
            {
                UIController.Instance.DebugMsgForce("Exception in SetTaskbarOverlay: " + ex.Message, ex.StackTrace);
                UIController.Instance.OnPluginNotify(UIController.Instance.PluginManager.AllPlugins.FirstOrDefault(), "SetTaskbarOverlay", true);
                throw new Exception("Exception in SetTaskbarOverlay", ex);
            }
        }

        #endregion

        /// <summary>
        /// Finds a listed tab with the same ChatIDGuid as chat, detaches handlers from chat's own
        /// conversation, queues WindowMustPopup = true and stops. The tab stays in
        /// LyncConversations, nothing happens when no id matches, and no event is raised if
        /// WindowMustPopup is already true.
        /// </summary>
        void RemoveChatExecute(MyConversationViewModel chat)
        {
            foreach (MyConversationViewModel chatEvm in LyncConversations)
            {
                // Matching is by ChatIDGuid rather than by reference, so a different view model
                // instance with an equal id also counts as a match.
                if (chatEvm.MyConversationObject.ChatIDGuid == chat.MyConversationObject.ChatIDGuid)
                {
                    chat.MyConversationObject.DetachHandlers(chat.MyConversationObject.GetConversation());
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        WindowMustPopup = true;
                    });
                    return;
                }
            }
        }
    }
}
