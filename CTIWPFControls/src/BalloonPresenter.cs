/*
 * Keeps a shared cache of call and chat models on the main view model and mirrors it into a popup
 * balloon that is built only when needed. The public entry points (AddPhoneCall, AddChatitem,
 * DeleteCall, Show, SetFocusToInput) pass their work to the UI thread through DispatcherHelper.
 * There, the Process methods build a model, insert it at the front of a cached list, trim or
 * unlink older entries, and hand the new item to the balloon if one exists. OpenBalloon creates a
 * fresh BalloonStandard only while the isOpen flag is false, loads it from the caches and may
 * start an auto-close timer. CloseBalloon saves the size, stops the timer, clears the flag and
 * drops the balloon reference. The longer members wrap their steps in optional debug tracing that
 * logs each exception chain and rethrows only when the debugger setting asks for it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NorreVio.Balloon;
using NorreVio.Controller;
using NorreVio.Interfaces;
using NorreVio.ViewModel;
using NorreVio.Models;
using GalaSoft.MvvmLight.Threading;
using NorreVio.Classes;
using CTIWPFControls;
using CTIWPFControls.Classes;
using ALVORIA.PluginInterfaces.Interfaces;
using ALVORIA.CrmDataProvider.BrimeZa;
using ALVORIA.PluginInterfaces;

internal sealed class BalloonPresenter : IBalloonInterface
{
    /// <summary>
    /// Reports the isOpen flag that OpenBalloon and CloseBalloon maintain, not whether the WPF
    /// element is actually visible on screen.
    /// </summary>
    public bool GetIsOpen() { return isOpen; }
    public void SetIsOpen(bool value) { isOpen = value; }

    /// <summary>
    /// Returns null before the first open and again after every CloseBalloon, so each caller checks
    /// for null before touching the view model.
    /// </summary>
    BalloonStandard GetBalloon() { return balloon; }
    void SetBalloon(BalloonStandard value) { balloon = value; }

    /// <summary>
    /// Taken from the static locator when this object is built; the cached call and chat lists live
    /// here and outlast any single balloon instance.
    /// </summary>
    MainViewModel mainViewModel = ViewModelLocator.MainStatic;

    CTIWPFControls.BalloonStandard balloon;

    /// <summary>
    /// Guards OpenBalloon against building a second balloon; it is set true only after a successful
    /// show, or at once when showing is skipped.
    /// </summary>
    bool isOpen = false;

    public void DeleteCall(CTICallItem c)
    {
        // Precondition: c must not be null, because ProcessDeleteCall reads its identifier without
        // a check and would fail inside the dispatched action.
        DispatcherHelper.CheckBeginInvokeOnUI(() => ProcessDeleteCall(c));
    }

    public void AddPhoneCall(CTICallItem c)
    {
        // A null call is dropped silently, so nothing is queued to the UI thread.
        if (c != null)
        {
            // CheckBeginInvokeOnUI runs the action inline when already on the UI thread and
            // otherwise queues it, so the model lists are only changed on the UI thread.
            DispatcherHelper.CheckBeginInvokeOnUI(() => ProcessNewCall(c));
        }
    }

    public void AddChatitem(CTIChatItem c)
    {
        if (c != null)
        {
            // Same null filter and UI-thread hand-off as AddPhoneCall, for chat items.
            DispatcherHelper.CheckBeginInvokeOnUI(() => ProcessChatItem(c));
        }
    }

    // verwerkt inkomende CTI chat informatie
    void ProcessChatItem(CTIChatItem chatItem)
    {

        // nieuw object aanmaken voor de viewmodel
        ChatModelBase cm = HelperMethods.CreateChatModelItem(chatItem, UIController.Instance.PluginManager);

        // nieuw object toevoegen aan _cms
        mainViewModel.CachedChatList.Insert(0, cm);

        // verwijderen van chat indien er teveel in _cms staan
        List<ChatModelBase> _chatToDelete = mainViewModel.CachedChatList.FindAll(delegate (ChatModelBase element)
        {
            // Selects cached chats whose State equals any of eight call-state values; this runs
            // after the insert, so the new model is tested too.
            return element.State == (int)ALVORIACallState.IncomingTransfer
                || element.State == (int)ALVORIACallState.OnHold
                || element.State == (int)ALVORIACallState.Waiting
                || element.State == (int)ALVORIACallState.Dialing
                || element.State == (int)ALVORIACallState.TransferDialing
                || element.State == (int)ALVORIACallState.ToTransfer
                || element.State == (int)ALVORIACallState.Disconnecting
                || element.State == (int)ALVORIACallState.VoiceMailInboxUnavailable;
        });
        if (_chatToDelete != null && _chatToDelete.Count > 0)
        {
            foreach (var chat in _chatToDelete)
            {
                // The matched chats stay in the cached list; only their delete handler, their
                // persons' change handlers and the link to the CTI item are cut, so those items no
                // longer react to events.
                chat.OnDeleteOrder -= chat._OnDeleteOrderHandler;
                foreach (var person in chat.MyChatPersons)
                {
                    person.PropertyChanged -= person.PropertyChangedHandler;
                }
                HelperMethods.DeregisterChatItemHandlers(chat.OriginalCTIChatItem);
                chat.OriginalCTIChatItem = null;
            }
        }

        // verwijderen reeds afgehandelde chat (ivm additionele settings die kunnen veranderen)
        mainViewModel.CachedChatList.RemoveAll(delegate (ChatModelBase element)
        {
            // Runs after the insert, so a new chat that already arrives in the completed state is
            // removed from the cache again at once.
            return (element.State == (int)ALVORIAChatState.Completed);
        });

        // verplaats graag naar de tab 'verbindingen'
        mainViewModel.PreferredHorizontalTab = PreferredHorizontalTab.Chats;

        // With an open balloon, the chat is pushed straight into its view model and no tab or
        // selection change happens there.
        if (GetBalloon() != null && GetIsOpen())
        {
            // wanneer de balloon geopend is
            GetBalloon().ViewModel.AddNewChatItem(cm);
        }
        else
        {
            // ProcessChatItem already runs on the UI thread, so Show opens the balloon inline,
            // unless chat suppression or the IsAttachedToPDL flag stops it. OpenBalloon then
            // copies the cache, which already holds this model at index 0.
            Show(StringResolver.Resolve(-1265895358));
            if (GetBalloon() != null && GetBalloon().ViewModel != null)
            {
                // Reached with a balloon only if Show actually built one; when it was suppressed
                // the model just stays selected-less in the cache.
                GetBalloon().ViewModel.SelectedChatItem = cm;
            }
        }
        // The handler runs once: it clears itself and unsubscribes, and only acts while
        // its conversation id is not null.
        cm._OnDeleteOrderHandler = (x, e) =>
        {
            if (cm != null && cm.ConversationID != null)
            {
                HelperMethods.DeregisterChatItemHandlers(cm.OriginalCTIChatItem);
                cm.OriginalCTIChatItem = null;
                cm.OnDeleteOrder -= cm._OnDeleteOrderHandler;
                cm._OnDeleteOrderHandler = null;
            }
        };
        // The handler is stored on the model itself so that a later ProcessChatItem cleanup pass
        // can unsubscribe it through chat._OnDeleteOrderHandler.
        cm.OnDeleteOrder += cm._OnDeleteOrderHandler;
    }


    void ProcessDeleteCall(CTICallItem call)
    {
        CallModelPluginData matchedCall = null;

        foreach (CallModelPluginData item in mainViewModel.CachedCallList)
        {
            // Compares the absolute stored ID with the call's identifier: a stored ID of -42 or 42
            // matches a call with identifier 42. Only the first match is taken.
            if (Math.Abs(item.PluginCallID) == call.UniqueCallIdentifier) // Direct match
            {
                matchedCall = item;
                break;
            }
        }

        if (matchedCall != null)
        {
            // Already on the UI thread here, so this runs inline; the model stays in the cached
            // list but is marked disconnected and inactive.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                HelperMethods.DeregisterCTICallItemHandlers(matchedCall.OriginalCTICallItem);
                matchedCall.OriginalCTICallItem = null;
                // Zero is written here, while the delete handler in ProcessNewCall writes
                // InfoValues.NULL_CALL_ID instead.
                matchedCall.PluginCallID = 0;
                matchedCall.IsAlerting = 0;
                matchedCall.IsConnected = 0;
                matchedCall.State = (int)ALVORIACallState.Disconnected;
                matchedCall.IsActive = false;
                matchedCall.IsSelected = false;
            });
        }
    }

    void ProcessNewCall(CTICallItem call)
    {
        try
        {
            // Newest models go to index 0, so the oldest entries sit at the end of the list, which
            // the trimming loop below relies on.
            CallModelPluginData cm = HelperMethods.CreateCallModelItem(call, UIController.Instance.PluginManager);
            mainViewModel.CachedCallList.Insert(0, cm);

            // The variable must be assigned null first so the lambda can refer to itself and
            // unsubscribe from inside its own body.
            System.EventHandler _OnDeleteOrderHandler = null;
            _OnDeleteOrderHandler = (x, e) => {
                // The handler runs at most once in effect: after it sets PluginCallID to
                // NULL_CALL_ID, this test fails on any later invocation.
                if (cm != null && cm.PluginCallID > InfoValues.NULL_CALL_ID)
                {
                    HelperMethods.DeregisterCTICallItemHandlers(cm.OriginalCTICallItem);
                    cm.OriginalCTICallItem = null;
                    cm.PluginCallID = InfoValues.NULL_CALL_ID;
                    cm.IsAlerting = 0;
                    cm.IsConnected = 0;
                    cm.State = (int)ALVORIACallState.Disconnected;
                    cm.IsActive = false;
                    cm.IsSelected = false;
                    cm.OnDeleteOrder -= _OnDeleteOrderHandler;
                    _OnDeleteOrderHandler = null;
                }
            };
            // The handler is kept only in this local and the closure, so the model's own delete
            // order is the only thing that can remove it.
            cm.OnDeleteOrder += _OnDeleteOrderHandler;

            // apply max client calllist settings here
            try
            {
                // onderstaande code heeft een probleem met bepaalde threads en geeft
                // daar de volgende melding in de log:
                // The calling thread cannot access this object because a different thread owns it.
                //
                // momenteel opgelost met een try catch block

                // determine listsize
                int _listsize = mainViewModel.CachedCallList.Count;

                // check treshold
                if (call.UniqueCallIdentifier > 0)
                {
                    // Trimming applies only to positive call identifiers. For example, with a
                    // threshold of 10 and 11 items after the insert, one item is deleted; with 10
                    // items nothing is.
                    if (_listsize > UIController.Instance.CallTreshold)
                    {
                        // Walks from the oldest entry toward the newest, looking for the first
                        // item that may be deleted.
                        for (int i = _listsize - 1; i >= 0; i--)
                        {
                            // await disconnected item
                            if (UIController.Instance.CallTreshold_KeepCallsOnScreen && mainViewModel.CachedCallList[i].IsCallActive())
                            {
                                // With the keep-on-screen setting, active calls are skipped. If
                                // every call is active, nothing is deleted and the list stays
                                // above the threshold.
                                continue;
                            }
                            mainViewModel.CachedCallList[i].DeleteCommand.Execute(null);
                            // At most one item is removed per new call, so a list that is several
                            // items over the threshold shrinks one step per call.
                            break; // only delete one
                        }
                    }
                }
            }
            catch
            {

            }


            // Without a balloon the model waits in the cache until OpenBalloon copies the whole
            // list. A zero identifier takes the AddNewCallItem branch.
            if (GetBalloon() != null)
            {
                if (call.UniqueCallIdentifier < 0) // Het is een incoming call onthouden claim
                {
                    GetBalloon().ViewModel.AnnounceCallItem(cm);
                }
                else
                {
                    GetBalloon().ViewModel.AddNewCallItem(cm);
                }
            }
        }
        catch (Exception)
        {

        }
    }



    public void ResetControlFields()
    {
        // Assumes an existing balloon always has a view model; nothing happens when no balloon is
        // open.
        if (GetBalloon() != null) GetBalloon().ViewModel.isCalling = false;
    }

    [MethodName("StartCrmEntityCall")]
    public void StartCrmEntityCall(CallModelCrmData c)
    {
        // start debugging
        IDebugger debugger = null;
        // The debugger object exists only while debugging is active, so every later log call
        // checks both the flag and a non-null debugger.
        if (Debugger.DebuggingIsActive) debugger = Debugger.UserDebugger.StartMemberDebugging(StringResolver.Resolve(-1265895337), null);

        try
        {
            if (GetBalloon() != null)
            {
                if (c != null)
                {
                    // A null entity or a missing balloon does not raise an error; each case only
                    // writes a debug message.
                    GetBalloon().ViewModel.CallCrmEntityCommand.Execute(c);
                }
                else
                {
                    if (Debugger.DebuggingIsActive && debugger != null) debugger.Information(StringResolver.Resolve(-1265895378));
                }
            }
            else
            {
                if (Debugger.DebuggingIsActive && debugger != null) debugger.Information(StringResolver.Resolve(-1265895467));
            }

            #region Debugging
            if (Debugger.DebuggingIsActive && debugger != null) debugger.Information(StringResolver.Resolve(-1265907627));

            #endregion Debugging
        }
        catch (Exception ex)
        {
            #region debugging
            // log error
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                debugger.Error(ex);

                // run through all inner errors
                Exception innerEx = ex.InnerException;
                while (innerEx != null)
                {
                    debugger.InnerError(innerEx);

                    // update inner exception
                    innerEx = innerEx.InnerException;
                }

                // set last exception
                debugger.LastException = ex;
            }

            // throw exception (?)
            if (Debugger.ThrowOnException)
            {
                // Outside this setting the exception is logged at most and then swallowed, so
                // callers see a normal return.
                throw ex;
            }

            // log info
            if (Debugger.DebuggingIsActive && debugger != null) debugger.Information(StringResolver.Resolve(-1265907674));
            #endregion debugging
        }
        finally
        {
            #region debugging
            // stop debugging
            if (Debugger.DebuggingIsActive && debugger != null) debugger.StopMemberDebugging();
            #endregion debugging
        }
    }

    /// <summary>
    /// Mirrors the isOpen flag rather than the element's visibility, so a balloon opened without
    /// being shown still counts as visible.
    /// </summary>
    public bool Visible { get { return GetIsOpen(); } }

    /// <summary>
    /// The type string picks the mode: one resolved value opens without showing, any other value
    /// opens and shows. The value that ProcessChatItem passes can be vetoed by chat suppression.
    /// </summary>
    public void Show(string type)
    {
        Action act = null;

        // check if balloon suppressed by chat
        if ((type == StringResolver.Resolve(-1265895358)) && (UIController.Instance.SuppressBalloonByChat))
        {
            // Returns before any action is chosen, so a suppressed chat never opens a balloon.
            return;
        }

        if (type != StringResolver.Resolve(-1265895541))
        {
            act = OpenAndShowBalloon;
        }
        else
        {
            act = OpenBalloonWithoutShowing;
        }

        // When the IsAttachedToPDL flag is set, neither open mode runs and the call has no effect.
        if (!UIController.Instance.IsAttachedToPDL)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(act);
        }
    }

    public void SetSize()
    {
        // Reads the size that CloseBalloon last wrote to the registry and copies it into the
        // control's saved settings.
        int width = RegistryController.Instance.WindowWidth;
        int height = RegistryController.Instance.WindowHeight;

        // A zero or negative value in either dimension leaves the stored settings untouched.
        if (width > 0 && height > 0)
        {
            CTIWPFControls.Properties.Settings.Default.BalloonStandardSize = new System.Windows.Point(width, height);
            CTIWPFControls.Properties.Settings.Default.Save();
        }
    }

    public void SetFocusToInput()
    {
        // Uses the same IsAttachedToPDL guard and UI-thread hand-off as Show.
        Action act = FocusInput;

        if (!UIController.Instance.IsAttachedToPDL)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(act);
        }
    }

    void SetFocusToNumberInput()
    {
        if (GetBalloon() != null)
        {
            // Does nothing while no balloon exists.
            GetBalloon().SetFocusTo_tbxNumberInput();
        }
    }

    public void Close()
    {
        // Delegates to CloseBalloon, which also runs when no balloon is open and still closes the
        // custom balloon on the main view model.
        CloseBalloon();
    }

    void RegisterPlugins()
    {
        // Builds one name and default-flag entry per registered plugin, as OpenBalloon does.
        // GetBalloon() must be non-null when this is called.
        List<CallPluginClass> pluginClasses = new List<CallPluginClass>();

        foreach (ILinePlugin plugin in UIController.Instance.PluginManager.RegisteredPlugins)
        {
            pluginClasses.Add(new CallPluginClass()
            {
                PluginName = plugin.PluginName,
                IsDefault = plugin.IsDefaultInterface
            });
        }

        GetBalloon().SetRegisterdPlugins(pluginClasses);
    }

    [MethodName("OpenBalloon")]
    void OpenBalloon(bool doNotShowBalloonIfAttachedToLyncOrOutlook)
    {
        // start debugging
        IDebugger debugger = null;
        if (Debugger.DebuggingIsActive) debugger = Debugger.UserDebugger.StartMemberDebugging(StringResolver.Resolve(-1265895525), null);

        try
        {
            // The whole set-up is skipped while the flag is set, so repeated Show calls do not
            // stack balloons; an already open balloon keeps its state.
            if (!GetIsOpen())
            {

                // A new control is built on every open because CloseBalloon drops the reference,
                // so no earlier view model state carries over.
                SetBalloon(new BalloonStandard());

                // Taal van rechts naar links
                if (ServerSettingsController.Instance.RightToLeft)
                {
                    // Right-to-left layout is applied to the root before content is added, so
                    // child elements inherit the flow direction.
                    GetBalloon().FlowDirection = System.Windows.FlowDirection.RightToLeft;
                }

                if (Debugger.DebuggingIsActive && debugger != null) debugger.Information(StringResolver.Resolve(-1265895575));

                // Resolve interface settings
                List<CallPluginClass> pluginClasses = new List<CallPluginClass>();

                // Lists every registered plugin, including which one is the default, for the
                // balloon's plugin selection.
                foreach (ILinePlugin plugin in UIController.Instance.PluginManager.RegisteredPlugins)
                {
                    pluginClasses.Add(new CallPluginClass()
                    {
                        PluginName = plugin.PluginName,
                        IsDefault = plugin.IsDefaultInterface
                    });
                }

                if (Debugger.DebuggingIsActive && debugger != null) debugger.Information(StringResolver.Resolve(-1265895586));

                GetBalloon().SetRegisterdPlugins(pluginClasses);

                if (Debugger.DebuggingIsActive && debugger != null) debugger.Information(StringResolver.Resolve(-1265895670));

                // Prepare reference and de-reference
                EventHandler del = null;
                // Declared null first so the lambda can detach itself. It unsubscribes from the
                // sender view model after closing, so each balloon's event fires this handler
                // once.
                del = (s, k) =>
                {
                    // closeballoon call
                    CloseBalloon();

                    // remove delegate / eventhandler
                    (s as CTIWPFControls.ViewModel.BalloonStandardViewModel).CloseBalloon -= del;
                };

                // set eventhandler
                GetBalloon().ViewModel.CloseBalloon += del;

                #region Cached Items
                // Errors here are shown to the user and opening continues. The preferred tab is
                // passed to the balloon and then reset to Undefined, so a later open does not jump
                // to the same tab again.
                try
                {
                    // Add all cached calls
                    GetBalloon().ViewModel.AddCachedCalls(mainViewModel.CachedCallList);

                    // Add all cached chats
                    GetBalloon().ViewModel.AddCachedChats(mainViewModel.CachedChatList);

                    // select preferred tab
                    GetBalloon().ViewModel.PreferredHorizontalTab = mainViewModel.PreferredHorizontalTab;

                    // add handler for selectedtab changes
                    GetBalloon().CrmTabControl.SelectionChanged -= OnTabSelectionChanged;
                    // Removing before adding keeps at most one subscription of this handler on the
                    // tab control.
                    GetBalloon().CrmTabControl.SelectionChanged += OnTabSelectionChanged;

                    // reset preferred tab
                    mainViewModel.PreferredHorizontalTab = PreferredHorizontalTab.Undefined;

                    #region Debug
                    // only if debugging
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information(StringResolver.Resolve(-1265895702));

                        if ((mainViewModel != null) && (mainViewModel.CachedCallList != null))
                        {
                            debugger.Information(StringResolver.Resolve(-1265895732) + mainViewModel.CachedCallList.Count);
                        }
                    }
                    #endregion Debug
                }
                catch (Exception ex)
                {
                    #region Debug
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        // debug info
                        debugger.Error(StringResolver.Resolve(-1265895767), ex);
                    }
                    #endregion Debug

                    // The original error is kept as the inner exception of the wrapper shown
                    // through the main view model.
                    Exception ex2 = new Exception(StringResolver.Resolve(-1265895833), ex);

                    ViewModelLocator.MainStatic.ShowException(ex2);
                }
                #endregion

                #region Autoclose timer
                // Starting timer to autoClose the balloon
                int balloonDelay = UIController.Instance.BalloonDelay;

                // autoCloseBalloon always " clears" the delay
                if (UIController.Instance.AutoCloseBalloon)
                    balloonDelay = 0;

                // The delay is in seconds, so a value of 5 becomes a 5000 ms timer. The
                // AutoCloseBalloon setting forces the delay to 0, which means no timer is created
                // at all.
                if (balloonDelay > 0)
                {
                    if (Debugger.DebuggingIsActive && debugger != null) debugger.Information(StringResolver.Resolve(-1265895813) + balloonDelay + StringResolver.Resolve(-1265895848));

                    GetBalloon().ViewModel.AutoCloseTimer = new System.Timers.Timer(balloonDelay * 1000);
                    GetBalloon().ViewModel.AutoCloseTimer.Elapsed += AutoCloseTimerTick;
                    // With AutoReset the timer fires again every interval until CloseBalloon
                    // detaches and closes it. This matters when the mouse keeps the balloon open.
                    GetBalloon().ViewModel.AutoCloseTimer.AutoReset = true;
                    GetBalloon().ViewModel.AutoCloseTimer.Enabled = true;
                    GetBalloon().ViewModel.AutoCloseTimer.Start();
                }
                else
                {
                    if (Debugger.DebuggingIsActive && debugger != null) debugger.Information(StringResolver.Resolve(-1265895895));
                }
                #endregion

                #region Show baloon
                // Attaching balloon to lync or outlook
                if (!doNotShowBalloonIfAttachedToLyncOrOutlook)
                {
                    try
                    {
                        int x_offset = RegistryController.Instance.X_Offset;
                        int y_offset = RegistryController.Instance.Y_Offset;

                        if (Debugger.DebuggingIsActive && debugger != null) debugger.Information(StringResolver.Resolve(-1265895934));

                        // Shows the popup without animation at the offsets read from the registry.
                        ViewModelLocator.MainStatic.ShowCustomBalloon(GetBalloon(), System.Windows.Controls.Primitives.PopupAnimation.None, x_offset, y_offset);

                        if (Debugger.DebuggingIsActive && debugger != null) debugger.Information(StringResolver.Resolve(-1265895908));

                        // The flag is set only after the show call returns; if it throws, the flag
                        // stays false while the new balloon remains referenced.
                        SetIsOpen(true);
                    }
                    catch (Exception ex)
                    {
                        if (Debugger.DebuggingIsActive && debugger != null) debugger.Error(StringResolver.Resolve(-1265895946), ex);

                        SetIsOpen(false);
                    }
                }
                else
                {
                    // When showing is skipped the balloon is built and counted as open without
                    // being displayed.
                    SetIsOpen(true);
                }
                #endregion Show balloon
            }

            #region debugging
            if (Debugger.DebuggingIsActive && debugger != null) debugger.Information(StringResolver.Resolve(-1265907627));
            #endregion debugging
        }
        catch (OutOfMemoryException outOfMemory)
        {
            #region debugging
            // The out-of-memory error and its Data entries are logged and rethrown only while
            // debugging is active; otherwise it is swallowed here.
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                debugger.Error(StringResolver.Resolve(-1265895978) + outOfMemory.Message + StringResolver.Resolve(-1265896010) + outOfMemory.StackTrace, outOfMemory);

                // run through all outofmemory data dictionary
                if (outOfMemory.Data.Count > 0)
                {
                    debugger.Error(StringResolver.Resolve(-1265896003));
                    foreach (DictionaryEntry item in outOfMemory.Data)
                    {
                        debugger.Error(StringResolver.Resolve(-1265896092) + item.Key + StringResolver.Resolve(-1265896088) + item.Value);
                    }
                }

                // throw exception
                throw outOfMemory;
            }
            #endregion debugging
        }
        catch (Exception ex)
        {
            #region debugging
            // log error
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                // Logs the outer error and then each nested inner exception in order, and stores
                // the outer one as the last exception.
                debugger.Error(ex);

                // run through all inner errors
                Exception innerEx = ex.InnerException;
                while (innerEx != null)
                {
                    debugger.InnerError(innerEx);

                    // update inner exception
                    innerEx = innerEx.InnerException;
                }

                // set last exception
                debugger.LastException = ex;
            }

            // throw exception (?)
            if (Debugger.ThrowOnException)
            {
                throw ex;
            }

            // log info
            if (Debugger.DebuggingIsActive && debugger != null) debugger.Information(StringResolver.Resolve(-1265907674));
            #endregion debugging
        }
        finally
        {
            #region debugging
            // stop debugging
            if (Debugger.DebuggingIsActive && debugger != null) debugger.StopMemberDebugging();
            #endregion debugging
        }
    }

    /// <summary>
    /// Attached in OpenBalloon; its body is empty, so tab changes cause no action here.
    /// </summary>
    void OnTabSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
    }

    [MethodName("CloseBalloon")]
    void CloseBalloon()
    {
        // start debugging
        IDebugger debugger = null;
        if (Debugger.DebuggingIsActive) debugger = Debugger.UserDebugger.StartMemberDebugging(StringResolver.Resolve(-1265896122), null);

        try
        {
            // The size is stored only for an open, visible balloon. For example, an actual size of
            // 412.7 by 300.2 is truncated to 412 by 300 for the registry.
            if (GetIsOpen() && balloon != null && balloon.IsVisible)
            {
                // sla de balloonsize op
                balloon.SaveStandardBalloonSize();

                // schrijf grootte naar registry toe
                if (balloon != null && balloon.ActualHeight > 0.0 && balloon.ActualWidth > 0.0)
                {
                    RegistryController.Instance.WindowHeight = (int)balloon.ActualHeight;
                    RegistryController.Instance.WindowWidth = (int)balloon.ActualWidth;
                }
            }


            // Closing popup
            if (Debugger.DebuggingIsActive && debugger != null) debugger.Information(StringResolver.Resolve(-1265896109));

            // Called even when no balloon is open, so the main view model's popup is closed in
            // every case.
            ViewModelLocator.MainStatic.CloseCustomBalloon();

            // The Elapsed handler is removed before Close, so a tick that is already queued cannot
            // act on a balloon that is being torn down.
            if (GetBalloon() != null && GetBalloon().ViewModel.AutoCloseTimer != null)
            {
                GetBalloon().ViewModel.AutoCloseTimer.Elapsed -= AutoCloseTimerTick;
                try
                {
                    // sometimes occurs that the timer is allready disposed 'somewhere' else
                    GetBalloon().ViewModel.AutoCloseTimer.Close();
                }
                catch
                {
                    // nothing to do, just try to close the timer
                }
            }
            SetIsOpen(false);
            // The reference is cleared together with the flag, so the next OpenBalloon always
            // builds a new control.
            balloon = null;

            #region debugging
            if (Debugger.DebuggingIsActive && debugger != null) debugger.Information(StringResolver.Resolve(-1265907627));
            #endregion debugging
        }
        catch (Exception ex)
        {
            #region debugging
            // log error
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                debugger.Error(StringResolver.Resolve(-1265896179) + ex);

                // run through all inner errors
                Exception innerEx = ex.InnerException;
                while (innerEx != null)
                {
                    debugger.InnerError(innerEx);

                    // update inner exception
                    innerEx = innerEx.InnerException;
                }

                // set last exception
                debugger.LastException = ex;
            }

            // throw exception
            if (Debugger.ThrowOnException)
            {
                throw ex;
            }

            // log info
            if (Debugger.DebuggingIsActive && debugger != null) debugger.Information(StringResolver.Resolve(-1265907674));
            #endregion debugging
        }
        finally
        {
            #region debugging
            // stop debugging
            if (Debugger.DebuggingIsActive && debugger != null) debugger.StopMemberDebugging();
            #endregion debugging
        }
    }

    [MethodName("AutoCloseTimerTick")]
    public void AutoCloseTimerTick(object sender, EventArgs e)
    {
        // the balloon is a WPF element, so the tick is handled on the UI thread
        if (!DispatcherHelper.UIDispatcher.CheckAccess())
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the tick re-enters
            // itself on the UI dispatcher before touching WPF state.
            DispatcherHelper.CheckBeginInvokeOnUI(() => AutoCloseTimerTick(sender, e));
            return;
        }

        // start debugging
        IDebugger debugger = null;
        if (Debugger.DebuggingIsActive) debugger = Debugger.UserDebugger.StartMemberDebugging(StringResolver.Resolve(-1265896222), null);

        try
        {
            #region Debugging
            // first log entry
            if (Debugger.DebuggingIsActive && debugger != null) debugger.Information(StringResolver.Resolve(-1265896199));
            #endregion Debugging

            // With the mouse over the balloon, only the MustCloseBalloon flag is set. Because the
            // timer repeats, each later tick checks the mouse position again.
            if (GetBalloon() != null)
            {
                #region Debugging
                // second log entry
                if (Debugger.DebuggingIsActive && debugger != null) debugger.Information(StringResolver.Resolve(-1265896243));
                #endregion Debugging

                // Close balloon only when the mouse is not over the popup
                if (!GetBalloon().IsMouseOver)
                {
                    // closing 
                    GetBalloon().ViewModel.CloseBalloonCommand.Execute(null);
                }
                else
                {
                    // set the mustclose flag
                    // the actual closes wil be executed by OnMouseLeave
                    GetBalloon().ViewModel.MustCloseBalloon = true;

                    #region Debugging
                    // second log entry
                    if (Debugger.DebuggingIsActive && debugger != null) debugger.Information(StringResolver.Resolve(-1265896277));
                    #endregion Debugging
                }
            }

            #region debugging
            // last log entry
            if (Debugger.DebuggingIsActive && debugger != null) debugger.Information(StringResolver.Resolve(-1265907627));
            #endregion Debugging
        }
        catch (Exception ex)
        {
            #region debugging
            // log error
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                debugger.Error(ex);

                // run through all inner errors
                Exception innerEx = ex.InnerException;
                while (innerEx != null)
                {
                    debugger.InnerError(innerEx);

                    // update inner exception
                    innerEx = innerEx.InnerException;
                }

                // set last exception
                debugger.LastException = ex;
            }

            // throw exception
            if (Debugger.ThrowOnException)
            {
                throw ex;
            }

            // log info
            if (Debugger.DebuggingIsActive && debugger != null) debugger.Information(StringResolver.Resolve(-1265907674));
            #endregion debugging
        }
        finally
        {
            #region debugging
            // stop debugging
            if (Debugger.DebuggingIsActive && debugger != null) debugger.StopMemberDebugging();
            #endregion debugging
        }
    }

    public void CreateLyncChatVM()
    {
    }

    void OpenAndShowBalloon()
    {
        // A parameterless wrapper so the open-and-show mode fits the Action that Show dispatches.
        OpenBalloon(false);
    }

    void OpenBalloonWithoutShowing()
    {
        // A parameterless wrapper for the mode that builds the balloon and marks it open without
        // displaying it.
        OpenBalloon(true);
    }

    void FocusInput()
    {
        // Lets SetFocusToInput dispatch the focus change as an Action; it does nothing when no
        // balloon exists.
        SetFocusToNumberInput();
    }
}
