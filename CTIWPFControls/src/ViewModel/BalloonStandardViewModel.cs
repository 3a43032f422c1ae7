/*
 * Drives a call and chat notification balloon. Call items from line plugins and chat items are
 * kept in observable collections, newest first. Three filtered CollectionViewSource views over the
 * call items feed the missed, answered and dialled lists. Offering, dialling and active call slots
 * feed HasActiveCall and the two visual-state enums the view binds to. Commands built in the
 * constructor send dial, answer, drop, hold, transfer, DTMF, record and CRM-search actions to
 * UIController's plugin manager. Each added call item is hooked to PropertyChangedHandler, so
 * later state changes re-run the slot and visual-state updates. CRM searches and browser launches
 * run off the UI thread; search results come back through DispatcherHelper.UIDispatcher.
 */
using CTIWPFControls.Controls;
using static CTIWPFControls.Controls.BusyIndicator;
using static CTIWPFControls.ViewStates.BalloonStandardViewStates;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Threading;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using ALVORIA.PluginInterfaces.Interfaces;
using static ALVORIA.PluginInterfaces.TAPI3LibComponents;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using NorreVio;
using NorreVio.Balloon;
using NorreVio.Classes;
using NorreVio.Controller;
using NorreVio.DAL;
using NorreVio.Helper;
using NorreVio.Models;
using NorreVio.ViewModel;
using WPFDynamicLocalization.Engine;

namespace CTIWPFControls.ViewModel
{
    public partial class BalloonStandardViewModel : INotifyPropertyChanged
    {
        #region "Events"

        /// <summary>
        /// Raised only through OnPropertyChanged. Setters that just assign their backing field give
        /// bindings no change notice, for example MustCloseBalloon, IsMouseOver, IsCallingOut,
        /// AutoCloseTimer and the collection setters.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// AddNewCallItem raises this after the item is inserted and selected, with the item as
        /// sender. AnnounceCallItem and AddCachedCalls do not raise it.
        /// </summary>
        public event EventHandler OnAddedNewCallItem;
        /// <summary>
        /// AddNewChatItem raises this after replacing predecessors and selecting the new chat, with
        /// the chat as sender.
        /// </summary>
        public event EventHandler OnAddedNewChatItem;
        /// <summary>
        /// PropertyChangedHandler invokes this when InitialCallState changes on an incoming missed
        /// call that is not marked as announced.
        /// </summary>
        public event Action<CallModelPluginData> ShowMissedTab;

        /// <summary>
        /// Raised by CloseBalloonCommand, and by the hang-up handler when the call being dropped is
        /// an offering call that is not yet active.
        /// </summary>
        public event EventHandler CloseBalloon;

        #endregion

        #region "Properties"

        /// <summary>
        /// Plain flag with no change notice. IsMouseOver resets it to false when the pointer leaves
        /// the balloon.
        /// </summary>
        private bool _MustCloseBalloon;
        public bool MustCloseBalloon
        {
            get
            {
                return _MustCloseBalloon;
            }
            set
            {
                _MustCloseBalloon = value;
            }
        }

        private bool _IsMouseOver;

        /// <summary>
        /// Only the change from true to false does extra work. For example, when the pointer leaves
        /// the balloon the capture flag is cleared, MustCloseBalloon is reset, and the auto-close
        /// countdown starts again.
        /// </summary>
        public bool IsMouseOver
        {
            get { return _IsMouseOver; }
            set
            {
                if (_IsMouseOver == true && value == false)
                {
                    if (IsMouseCaptureWithin == true)
                    {
                        IsMouseCaptureWithin = false;
                    }

                    // Leaving the balloon cancels any pending close request before the timer is
                    // restarted below.
                    MustCloseBalloon = false;

                    if (AutoCloseTimer != null)
                    {
                        // On a System.Timers.Timer, Stop followed by Start begins a fresh full
                        // interval. Each time the pointer leaves, the balloon therefore gets the
                        // whole auto-close delay again, not the remainder.
                        AutoCloseTimer.Stop();
                        AutoCloseTimer.Start();
                    }
                }
                // Stored after the transition check, so the check above compares the new value
                // with the old one.
                _IsMouseOver = value;
            }
        }

        private bool _IsMouseCaptureWithin;

        /// <summary>
        /// The guard only skips a redundant write. No change notice is raised.
        /// </summary>
        public bool IsMouseCaptureWithin
        {
            get { return _IsMouseCaptureWithin; }
            set
            {
                if (_IsMouseCaptureWithin != value)
                {
                    _IsMouseCaptureWithin = value;
                }
            }
        }

        /// <summary>
        /// Null until a caller assigns it; IsMouseOver and TriggerResetAutoCloseTimer skip all
        /// timer work while it is null. Being a System.Timers.Timer, its Elapsed handler runs on a
        /// thread-pool thread, not on the UI thread.
        /// </summary>
        private System.Timers.Timer _AutoCloseTimer;
        public System.Timers.Timer AutoCloseTimer
        {
            get
            {
                return _AutoCloseTimer;
            }
            set
            {
                _AutoCloseTimer = value;
            }
        }

        /// <summary>
        /// Starts true. TriggerResetAutoCloseTimer sets it to false when it starts the timer, and
        /// nothing in this class sets it back to true.
        /// </summary>
        bool autoCloseTimerIsManualyStopped = true;
        public bool AutoCloseTimerIsManualyStopped
        {
            get
            {
                return autoCloseTimerIsManualyStopped;
            }
            set
            {
                autoCloseTimerIsManualyStopped = value;
            }
        }

        /// <summary>
        /// The backing field is public, so writing it directly bypasses the setter and raises no
        /// change notice.
        /// </summary>
        public VisualStateGroupBalloonContentEnum _visualStateBalloonContent;
        public VisualStateGroupBalloonContentEnum VisualStateBalloonContent
        {

            get
            {
                return _visualStateBalloonContent;
            }

            set
            {
                // CheckVisualState writes this on every run. The equality guard keeps repeated
                // writes of the same state from re-raising the notice.
                if (_visualStateBalloonContent != value)
                {
                    _visualStateBalloonContent = value;
                    OnPropertyChanged("VisualStateBalloonContent");
                }
            }

        }

        /// <summary>
        /// Written by CheckVisualState from IsCallOffering and HasActiveCall.
        /// </summary>
        VisualStateGroupActiveCallEnum _visualStateActiveCall;
        public VisualStateGroupActiveCallEnum VisualStateActiveCall
        {

            get
            {
                return _visualStateActiveCall;
            }

            set
            {
                if (_visualStateActiveCall != value)
                {
                    _visualStateActiveCall = value;
                    OnPropertyChanged("VisualStateActiveCall");
                }
            }

        }

        /// <summary>
        /// Kept as the inverse of PreferredHorizontalTabAudio, normally set through
        /// PreferredHorizontalTab.
        /// </summary>
        private Boolean _PreferredHorizontalTabMessage;
        public Boolean PreferredHorizontalTabMessage
        {
            get
            {
                return _PreferredHorizontalTabMessage;
            }

            set
            {
                if (_PreferredHorizontalTabMessage != value)
                {
                    _PreferredHorizontalTabMessage = value;

                    // Turning the message tab on clears the audio field directly, so no
                    // PreferredHorizontalTabAudio notice is raised. Turning it off goes through
                    // the audio setter, which does raise one. For example, choosing Messages gives
                    // Message true and Audio false silently; switching back gives Message false
                    // and Audio true with a notice.
                    if (value == true)
                    {
                        _PreferredHorizontalTabAudio = false;
                    }
                    else
                    {
                        PreferredHorizontalTabAudio = true;
                    }

                    OnPropertyChanged("PreferredHorizontalTabMessage");
                }
            }
        }

        /// <summary>
        /// Defaults to true, so the audio tab is preferred until something selects messages.
        /// </summary>
        private Boolean _PreferredHorizontalTabAudio = true;
        public Boolean PreferredHorizontalTabAudio
        {
            get
            {
                return _PreferredHorizontalTabAudio;
            }

            set
            {
                if (_PreferredHorizontalTabAudio != value)
                {
                    _PreferredHorizontalTabAudio = value;
                    OnPropertyChanged("PreferredHorizontalTabAudio");
                }
            }
        }

        /// <summary>
        /// Starts collapsed. The constructor makes it visible when chats are enabled on the main
        /// view model.
        /// </summary>
        private Visibility _HorizontalTabMessagesVisibility = Visibility.Collapsed;
        public Visibility HorizontalTabMessagesVisibility
        {
            get
            {
                return _HorizontalTabMessagesVisibility;
            }
            set
            {
                if (_HorizontalTabMessagesVisibility != value)
                {
                    _HorizontalTabMessagesVisibility = value;
                    OnPropertyChanged("HorizontalTabMessagesVisibility");
                    // HideCallsTabItem has no backing field. This extra notice just tells bindings
                    // to read it again whenever the messages tab visibility changes.
                    OnPropertyChanged("HideCallsTabItem");
                }
            }
        }

        /// <summary>
        /// To prevent that calls tab becomes active if "Messages" shall be active but no chat is available
        /// </summary>
        public Boolean HideCallsTabItem
        {
            // The getter returns a constant true.
            get
            {
                return true;
            }
        }

        private PreferredHorizontalTab _PreferredHorizontalTab;
        /// <summary>
        /// To open a specific horizontal tab - e.g. if second incoming call or chat needs contact selection
        /// </summary>
        public PreferredHorizontalTab PreferredHorizontalTab
        {
            get
            {
                return _PreferredHorizontalTab;
            }

            set
            {
                if (_PreferredHorizontalTab != value)
                {
                    _PreferredHorizontalTab = value;

                    // Maps the enum onto the boolean pair. Messages sets the message flag. Any
                    // other value clears it, which sets the audio flag through its setter.
                    if (_PreferredHorizontalTab == PreferredHorizontalTab.Messages)
                    {
                        PreferredHorizontalTabMessage = true;
                    }
                    else
                    {
                        PreferredHorizontalTabMessage = false;
                    }

                    OnPropertyChanged("PreferredHorizontalTab");
                }
            }
        }

        private SplitButtonItem _SelectedPlugin;
        /// <summary>
        /// No equality guard, so every assignment raises a notice. Its Key overrides the default
        /// plugin name when CallCommandExecutedHandler picks the line to dial on.
        /// </summary>
        public SplitButtonItem SelectedPlugin
        {

            get
            {
                return _SelectedPlugin;
            }

            set
            {
                _SelectedPlugin = value;
                OnPropertyChanged("SelectedPlugin");
            }

        }

        private SplitButtonItem _SelectedAction;
        public SplitButtonItem SelectedAction
        {
            get
            {
                return _SelectedAction;
            }
            set
            {
                if (_SelectedAction != value)
                {
                    _SelectedAction = value;
                    OnPropertyChanged("SelectedCrmAction");
                }
            }
        }

        /// <summary>
        /// Shared text of the search and dial box. CallCommandExecutedHandler reads it and then
        /// clears it when it has neither a uid nor a selected item. The transfer and DTMF item
        /// events take their number from it.
        /// </summary>
        private String _findNumberTextBoxText = "TIClient";
        public String FindNumberTextBoxText
        {
            get
            {
                return _findNumberTextBoxText;
            }

            set
            {
                if (_findNumberTextBoxText != value)
                {
                    _findNumberTextBoxText = value;
                    OnPropertyChanged("FindNumberTextBoxText");
                }

            }
        }

        private List<CallModelBase> _CrmFindList;
        /// <summary>
        /// The guard compares references, so assigning the same list instance again raises no
        /// notice even if its contents changed.
        /// </summary>
        public List<CallModelBase> CrmFindList
        {

            get
            {
                return _CrmFindList;
            }

            set
            {
                if (_CrmFindList != value)
                {

                    _CrmFindList = value;

                    // A single result becomes SelectedCallItem, so a later dial with no number
                    // uses it. A null list, an empty list or several results leave the selection
                    // as it was.
                    if (_CrmFindList != null && _CrmFindList.Count == 1)
                    {
                        SelectedCallItem = _CrmFindList[0];
                    }

                    OnPropertyChanged("CrmFindList");

                }
            }

        }

        private String _DefaultCallPlugin;
        public String DefaultCallPlugin
        {
            get
            {
                return _DefaultCallPlugin;
            }
            set
            {
                if (value != _DefaultCallPlugin)
                {
                    _DefaultCallPlugin = value;
                    OnPropertyChanged("DefaultCallPlugin");
                }
            }
        }

        /// <summary>
        /// Set to IsBusy when a search is queued and to ShowInfo for a blank search. When results
        /// arrive it becomes NoResult or IsIdle.
        /// </summary>
        private StatusEnum _BusyIndicatorTabAreaStatus;
        public StatusEnum BusyIndicatorTabAreaStatus
        {

            get
            {
                return _BusyIndicatorTabAreaStatus;
            }
            set
            {
                if (value != _BusyIndicatorTabAreaStatus)
                {
                    _BusyIndicatorTabAreaStatus = value;
                    OnPropertyChanged("BusyIndicatorTabAreaStatus");
                }
            }
        }

        private StatusEnum _BusyIndicatorResolvingStatus = StatusEnum.IsBusy;
        public StatusEnum BusyIndicatorResolvingStatus
        {

            get
            {
                return _BusyIndicatorResolvingStatus;
            }
            set
            {
                if (value != _BusyIndicatorResolvingStatus)
                {
                    _BusyIndicatorResolvingStatus = value;
                    OnPropertyChanged("BusyIndicatorResolvingStatus");
                }
            }
        }

        /// <summary>
        /// Remembers the CRM record or call item the user chose to dial. When the outgoing call's
        /// CRM matches arrive, UpdateCrmResolveVisualState uses it to pick the record and then
        /// clears it.
        /// </summary>
        private CallModelBase _DialledCallItem;
        public CallModelBase DialledCallItem
        {
            get
            {
                return _DialledCallItem;
            }
            set
            {
                if (value != _DialledCallItem)
                {
                    _DialledCallItem = value;
                    OnPropertyChanged("DialledCallItem");
                }
            }
        }

        /// <summary>
        /// Fallback number source when CallCommandExecutedHandler gets no number, and the number
        /// that AddNumberToExistingRecord writes. Adding a call item selects it; RemoveCallItem
        /// clears it.
        /// </summary>
        private CallModelBase _selectedCallItem;
        public CallModelBase SelectedCallItem
        {
            get
            {
                return _selectedCallItem;
            }
            set
            {
                if (value != _selectedCallItem)
                {
                    _selectedCallItem = value;
                    OnPropertyChanged("SelectedCallItem");
                }
            }
        }

        /// <summary>
        /// Derived from SelectedCallItem with no notice of its own. Changing the selection does not
        /// tell bindings that this value changed.
        /// </summary>
        public string PhoneNumber
        {
            get
            {
                if (SelectedCallItem != null)
                {
                    return SelectedCallItem.PhoneNumber;
                }
                else
                {
                    return null;
                }
            }
        }

        private ChatModelBase _SelectedChatItem;
        /// <summary>
        /// The setter keeps IsCurrentlySelected true on the selected chat and false on every other
        /// chat in ChatItems. Setting null clears the flag on all of them.
        /// </summary>
        public ChatModelBase SelectedChatItem
        {
            get
            {
                return _SelectedChatItem;
            }
            set
            {
                if (value != _SelectedChatItem)
                {
                    _SelectedChatItem = value;


                    // The new item is flagged before the loop, and the loop skips it, so exactly
                    // one chat carries the flag when value is in the collection.
                    if (value != null)
                    {
                        _SelectedChatItem.IsCurrentlySelected = true;
                    }

                    // ChatItems resolves to one of two collections according to the registry flag.
                    // Only chats in the collection currently returned are un-flagged.
                    foreach (ChatModelBase chatitem in ChatItems)
                    {
                        if (chatitem != value)
                        {
                            chatitem.IsCurrentlySelected = false;
                        }
                    }

                    OnPropertyChanged("SelectedChatItem");
                }
            }
        }

        private Boolean _IsCallingOut = false;
        public Boolean IsCallingOut
        {
            get
            {
                return _IsCallingOut;
            }
            set
            {
                if (_IsCallingOut != value)
                {
                    _IsCallingOut = value;
                }
            }
        }

        /// <summary>
        /// Derived from the three call slots by UpdateHasActiveCall. The ActiveCallItem setter and
        /// UpdateVisualState also set it directly. Every real change re-runs CheckVisualState, so
        /// the view's active-call state follows this flag.
        /// </summary>
        private Boolean _HasActiveCall = false;
        public Boolean HasActiveCall
        {
            get
            {
                return _HasActiveCall;
            }
            set
            {
                if (_HasActiveCall != value)
                {
                    _HasActiveCall = value;
                    OnPropertyChanged("HasActiveCall");
                    CheckVisualState();
                }
            }
        }

        private CallModelPluginData _ActiveCallItem;
        /// <summary>
        /// Holds the call that is actually in progress. Hold, unhold, blind transfer and record all
        /// act on the plugin named by this item.
        /// </summary>
        public CallModelPluginData ActiveCallItem
        {
            get
            {
                return _ActiveCallItem;
            }
            set
            {
                // Example: when the active call is cleared while OfferingCallItem is still set,
                // the recount keeps HasActiveCall true. Only when all three slots are empty does
                // it become false.
                if (value != _ActiveCallItem)
                {
                    _ActiveCallItem = value;
                    OnPropertyChanged("ActiveCallItem");
                    UpdateHasActiveCall();

                    // This runs after UpdateHasActiveCall. A set ActiveCallItem forces HasActiveCall
                    // to true, otherwise the offering and dialling slots still count.
                    if (ActiveCallItem != null)
                    {
                        HasActiveCall = true;
                    }
                    else
                    {
                        UpdateHasActiveCall();
                    }
                }
            }
        }

        private CallModelPluginData _diallingCallItem;
        /// <summary>
        /// Filled by UpdateLastOutgoingCallProperties while a call is InProgress and cleared for
        /// any other state. Each change recomputes HasActiveCall.
        /// </summary>
        public CallModelPluginData DiallingCallItem
        {
            get
            {
                return _diallingCallItem;
            }
            set
            {
                if (_diallingCallItem != value)
                {
                    _diallingCallItem = value;
                    OnPropertyChanged("DiallingCallItem");
                    UpdateHasActiveCall();
                }
            }
        }

        private CallModelPluginData _OutgoingCallItemToResolve;
        /// <summary>
        /// Set when an outgoing call has several CRM matches and none is assigned, so the view can
        /// ask the user to pick one.
        /// </summary>
        public CallModelPluginData CallItemToResolve
        {
            get
            {
                return _OutgoingCallItemToResolve;
            }
            set
            {
                if (_OutgoingCallItemToResolve != value)
                {
                    _OutgoingCallItemToResolve = value;
                    OnPropertyChanged("CallItemToResolve");
                }
            }
        }

        private CallModelPluginData _OfferingCallItem;
        /// <summary>
        /// Set while an incoming call is Offering. After the offering ends it is kept only if CRM
        /// matches exist, so the resolve prompt can stay on screen. AnswerCallItem uses it to find
        /// the plugin to answer on.
        /// </summary>
        public CallModelPluginData OfferingCallItem
        {
            get
            {
                return _OfferingCallItem;
            }
            set
            {
                if (value != _OfferingCallItem)
                {
                    _OfferingCallItem = value;
                    OnPropertyChanged("OfferingCallItem");
                    UpdateHasActiveCall();
                }
            }
        }

        private Boolean _IsCallConnected;
        /// <summary>
        /// Raised with each real change. Also drives CheckVisualState.
        /// </summary>
        public Boolean IsCallConnected
        {
            get
            {
                return _IsCallConnected;
            }
            set
            {
                if (_IsCallConnected != value)
                {
                    _IsCallConnected = value;
                    OnPropertyChanged("IsCallConnected");
                    // Also raises a notice named SendDTMF, so bindings under that name re-read
                    // their value when the connection state flips.
                    OnPropertyChanged("SendDTMF");
                    CheckVisualState();
                }
            }
        }

        private Boolean _IsCallOffering;
        /// <summary>
        /// Takes precedence over HasActiveCall in CheckVisualState. While it is true the balloon
        /// shows the offering states.
        /// </summary>
        public Boolean IsCallOffering
        {
            get
            {
                return _IsCallOffering;
            }
            set
            {
                if (_IsCallOffering != value)
                {
                    _IsCallOffering = value;
                    OnPropertyChanged("IsCallOffering");
                    CheckVisualState();
                }
            }
        }

        private CallModelCrmData _callModelFromCrmCallButton;
        /// <summary>
        /// The record passed to CallCrmEntity. It becomes DialledCallItem when that method dials
        /// straight away.
        /// </summary>
        public CallModelCrmData CallModelFromCrmCallButton
        {
            get
            {
                return _callModelFromCrmCallButton;
            }
            set
            {
                if (_callModelFromCrmCallButton != value)
                {
                    _callModelFromCrmCallButton = value;
                    OnPropertyChanged("CallModelFromCrmCallButton");
                }
            }
        }

        /// <summary>
        /// Public re-entrancy flag for dialling. It is set while a dial is being started and
        /// cleared when the queued dial finishes. IgnoreCallItemInUse also clears it the first time
        /// it finds it set.
        /// </summary>
        public bool isCalling = false;

        /// <summary>
        /// Return record and persons of lync 2010
        /// </summary>
        public ObservableCollection<ChatModelBase> ChatItems
        {
            get
            {
                // The registry flag is read on every access, so flipping it switches which
                // collection bindings and the loops here see.
                if (NorreVio.Controller.RegistryController.Instance.IsLync2010Activated == true)
                {
                    return Lync2010ChatItems;
                }
                else
                {
                    return _ChatItems;
                }
            }
            // The setter puts the same instance into both backing fields, so after any assignment
            // the flag no longer matters.
            set
            {
                _ChatItems = value;
                Lync2010ChatItems = value;
            }
        }

        /// <summary>
        /// Two separate collections exist only until the ChatItems setter is used. Until then the
        /// registry flag decides which one receives chats.
        /// </summary>
        private ObservableCollection<ChatModelBase> _ChatItems = new ObservableCollection<ChatModelBase>();
        private ObservableCollection<ChatModelBase> Lync2010ChatItems = new ObservableCollection<ChatModelBase>();

        /// <summary>
        /// Stores the collection of CallItems
        /// </summary>
        private ObservableCollection<CallModelPluginData> _CallItems = new ObservableCollection<CallModelPluginData>();
        /// <summary>
        /// Newest first, because every add inserts at index 0. The three filtered views received
        /// this collection in the constructor, so a replacement assigned through the setter is not
        /// seen by them.
        /// </summary>
        public ObservableCollection<CallModelPluginData> CallItems
        {
            get
            {
                return _CallItems;
            }
            set
            {
                _CallItems = value;
            }
        }

        /// <summary>
        /// View over CallItems accepting incoming accepted calls. The filter is re-run for added
        /// items and on View.Refresh. A property change on an existing item needs a refresh, as
        /// done in UpdateFilterOnAddedCallitem.
        /// </summary>
        private CollectionViewSource _CallItemsAnswered = new CollectionViewSource();
        public CollectionViewSource CallItemsAnswered
        {
            get
            {
                return _CallItemsAnswered;
            }
            set
            {
                _CallItemsAnswered = value;
            }
        }

        /// <summary>
        /// View over CallItems accepting every outgoing call, whatever its archived state.
        /// </summary>
        private CollectionViewSource _CallItemsDialed = new CollectionViewSource();
        public CollectionViewSource CallItemsDialed
        {
            get
            {
                return _CallItemsDialed;
            }
            set
            {
                _CallItemsDialed = value;
            }
        }

        /// <summary>
        /// View over CallItems accepting incoming calls archived as missed.
        /// </summary>
        private CollectionViewSource _CallItemsMissed = new CollectionViewSource();
        public CollectionViewSource CallItemsMissed
        {
            get
            {
                return _CallItemsMissed;
            }
            set
            {
                _CallItemsMissed = value;
            }
        }

        #endregion

        #region "Commands"

        private RelayCommand<CallModelCrmData> _CallCrmEntityCommand;
        /// <summary>
        /// Wired to CallCrmEntity. CRM search results reach it through their dial event, via
        /// CallCrmButtonExecutedHanlder.
        /// </summary>
        public RelayCommand<CallModelCrmData> CallCrmEntityCommand
        {
            get
            {
                return _CallCrmEntityCommand;
            }
            private set
            {
                _CallCrmEntityCommand = value;
            }
        }

        private RelayCommand _CloseBalloonCommand;
        public RelayCommand CloseBalloonCommand
        {
            get
            {
                return _CloseBalloonCommand;
            }
            private set
            {
                _CloseBalloonCommand = value;
            }
        }

        private RelayCommand<String> _TestCommand;
        public RelayCommand<String> TestCommand
        {
            get
            {
                return _TestCommand;
            }
            private set
            {
                _TestCommand = value;
            }
        }

        private RelayCommand<String> _callCommand;
        public RelayCommand<String> CallCommand
        {
            get
            {
                return _callCommand;
            }
            private set
            {
                _callCommand = value;
            }
        }

        private RelayCommand<Object> _CloseChatCommand;
        public RelayCommand<Object> CloseChatCommand
        {
            get
            {
                return _CloseChatCommand;
            }
            private set
            {
                _CloseChatCommand = value;
            }
        }

        private RelayCommand _ShowLocalSettingCommand;
        public RelayCommand ShowLocalSettingCommand
        {
            get
            {
                return _ShowLocalSettingCommand;
            }
            private set
            {
                _ShowLocalSettingCommand = value;
            }
        }

        private RelayCommand<CallModelPluginData> _ShowRelatedCasesCommand;
        public RelayCommand<CallModelPluginData> ShowRelatedCasesCommand
        {
            get
            {
                return _ShowRelatedCasesCommand;
            }
            private set
            {
                _ShowRelatedCasesCommand = value;
            }
        }

        private RelayCommand _AnswerCommand;
        ///<summary>
        ///  Answer incoming call.
        ///</summary>
        public RelayCommand AnswerCommand
        {
            get
            {
                return _AnswerCommand;
            }
            set
            {
                _AnswerCommand = value;
            }
        }

        private RelayCommand _DeclineCallCommand;
        ///<summary>
        ///  Drop a active call.
        ///</summary>
        public RelayCommand DeclineCallCommand 
            {
            get
            {
                return _DeclineCallCommand;
            }
            private set
            {
                _DeclineCallCommand = value;
            }
        }

        private RelayCommand<String> _FindCrmEntitiesCommand;
        public RelayCommand<String> FindCrmEntitiesCommand
        {
            get
            {
                return _FindCrmEntitiesCommand;
            }
            private set
            {
                _FindCrmEntitiesCommand = value;
            }
        }

        private RelayCommand<String> _FindCrmEntitiesCommand2;
        public RelayCommand<String> FindCrmEntitiesCommand2
        {
            get
            {
                return _FindCrmEntitiesCommand2;
            }
            private set
            {
                _FindCrmEntitiesCommand2 = value;
            }
        }

        private RelayCommand<String> _AddNumberToPhoneBookCommand;
        public RelayCommand<String> AddNumberToPhoneBookCommand
        {
            get
            {
                return _AddNumberToPhoneBookCommand;
            }
            private set
            {
                _AddNumberToPhoneBookCommand = value;
            }
        }

        private RelayCommand<CallPluginModelResultData> _AddNumberToExistingRecordCommand;
        public RelayCommand<CallPluginModelResultData> AddNumberToExistingRecordCommand
        {
            get
            {
                return _AddNumberToExistingRecordCommand;
            }
            private set
            {
                _AddNumberToExistingRecordCommand = value;
            }
        }

        /// <summary>
        /// Inverse of the server-side OCE restriction switch, for bindings that need the opposite
        /// sense.
        /// </summary>
        public Boolean IsOCErestrictionDisabled
        {
            get
            {
                return !ServerSettingsController.Instance.OCErestrictions;
            }
        }

        private Boolean _CanSendDTMF_OCE = false;
        /// <summary>
        /// The getter computes the answer live whenever OCE restrictions are on. The backing field
        /// only caches the last answer, and the setter is the way to raise a notice.
        /// </summary>
        public Boolean CanSendDTMF_OCE
        {
            get
            {
                // Restrictions on: the answer is false with no linked data manager, no active
                // call, or a call that is not CS_CONNECTED. Restrictions off: the answer is false.
                if (ServerSettingsController.Instance.OCErestrictions == true)
                {
                    if (UIController.Instance.LinkedPluginDataManager == null)
                    {
                        _CanSendDTMF_OCE = false; return _CanSendDTMF_OCE;
                    }
                    if (UIController.Instance.LinkedPluginDataManager.ActiveCall == null)
                    {
                        _CanSendDTMF_OCE = false; return _CanSendDTMF_OCE;
                    }
                    if (UIController.Instance.LinkedPluginDataManager.ActiveCall.ActiveCallState != CALL_STATE.CS_CONNECTED)
                    {
                        _CanSendDTMF_OCE = false; return _CanSendDTMF_OCE;
                    }

                    // Example: with DTMF_MaxLength 4 and 3 digits already sent the answer is true.
                    // With 4 sent no branch assigns, so the last cached value is returned.
                    if (UIController.Instance.LinkedPluginDataManager.ActiveCall.SendedDTMFdigits < ServerSettingsController.Instance.DTMF_MaxLength)
                    {
                        _CanSendDTMF_OCE = true; return _CanSendDTMF_OCE;
                    }
                }
                else
                {
                    _CanSendDTMF_OCE = false; return _CanSendDTMF_OCE;
                }
                // Reached only when restrictions are on, the call is connected and the digit limit
                // is reached. It returns whatever was stored last, such as the value
                // UpdateVisualState wrote.
                return _CanSendDTMF_OCE;
            }
            // UpdateVisualState writes through here, so bindings are notified even though the
            // getter then recomputes.
            set
            {
                if (_CanSendDTMF_OCE != value)
                {
                    _CanSendDTMF_OCE = value;
                    OnPropertyChanged("CanSendDTMF_OCE");
                }

            }
        }

        private RelayCommand<string> _SendDTMFCommand;
        public RelayCommand<string> SendDTMFCommand
        {
            get
            {
                return _SendDTMFCommand;
            }
            private set
            {
                _SendDTMFCommand = value;
            }
        }

        private RelayCommand<string> _TransferCommand;
        public RelayCommand<string> TransferCommand
        {
            get
            {
                return _TransferCommand;
            }
            private set
            {
                _TransferCommand = value;
            }
        }

        private RelayCommand _HoldCommand;
        public RelayCommand HoldCommand
        {
            get
            {
                return _HoldCommand;
            }
            private set
            {
                _HoldCommand = value;
            }
        }

        private RelayCommand _UnHoldCommand;
        public RelayCommand UnHoldCommand
        {
            get
            {
                return _UnHoldCommand;
            }
            private set
            {
                _UnHoldCommand = value;
            }
        }

        private RelayCommand<string> _BlindTransferCommand;
        public RelayCommand<string> BlindTransferCommand
        {
            get
            {
                return _BlindTransferCommand;
            }
            private set
            {
                _BlindTransferCommand = value;
            }
        }

        private RelayCommand _RecordCommand;
        public RelayCommand RecordCommand
        {
            get
            {
                return _RecordCommand;
            }
            private set
            {
                _RecordCommand = value;
            }
        }

        #endregion

        #region "Constructor"

        /// <summary>
        /// All three views share the one CallItems collection, with a different filter each, so
        /// adding a call once feeds every list. Hold, unhold, blind transfer and record run under
        /// lock(this), the same monitor CallNumberCommandExecutedHandler takes, so these actions
        /// and a dial start never overlap.
        /// </summary>
        public BalloonStandardViewModel()
        {
            CallItemsMissed.Source = CallItems;
            CallItemsMissed.Filter += new FilterEventHandler(ItemsMissedFilterHandler);
            CallItemsAnswered.Source = CallItems;
            CallItemsAnswered.Filter += new FilterEventHandler(ItemsAnsweredFilterHandler);
            CallItemsDialed.Source = _CallItems;
            CallItemsDialed.Filter += new FilterEventHandler(ItemsDialedFilterHandler);

            FindCrmEntitiesCommand = new RelayCommand<string>(number => FindCrmEntitiesCommandExecutedHandler(number));
            // SendDTMF and Transfer have can-execute checks that also tell the default plugin why
            // a command is refused, as well as returning false.
            SendDTMFCommand = new RelayCommand<string>(number => SendDTMFCommandExecutedHandler(number), number => CanExecuteSendDTMFCommand(number));
            TransferCommand = new RelayCommand<string>(number => TransferCallItemCommandExecutedHandler(number), number => CanExecuteSendTransferCommand(number));
            DeclineCallCommand = new RelayCommand(() => HangupCallItemCommandExecutedHandler());
            AnswerCommand = new RelayCommand(() => AnswerCallItem());
            AddNumberToPhoneBookCommand = new RelayCommand<string>(AddNumberToPhoneBook);
            AddNumberToExistingRecordCommand = new RelayCommand<CallPluginModelResultData>(AddNumberToExistingRecord);
            TestCommand = new RelayCommand<string>(DoTest, CanDoTest);
            // CallCommand's can-execute predicate is IgnoreCallItemInUse, which reads and clears
            // isCalling.
            CallCommand = new RelayCommand<string>(number => CallNumberCommandExecutedHandler(number), number => IgnoreCallItemInUse(number));
            HoldCommand = new RelayCommand(() => { lock (this) { HoldActiveCall(); } }, CanHoldActiveCall);
            UnHoldCommand = new RelayCommand(() => { lock (this) { UnHoldActiveCall(); } }, CanUnHoldActiveCall);
            BlindTransferCommand = new RelayCommand<string>(number => { lock (this) { BlindTransferCallItem(number); } }, CanBlindTransferCallItem);
            RecordCommand = new RelayCommand(() => { lock (this) { RecordActiveCall(); } }, () => CanExecuteRecordCommand());
            CloseChatCommand = new RelayCommand<object>(CloseChat);
            ShowLocalSettingCommand = new RelayCommand(ShowLocalSettings);
            CloseBalloonCommand = new RelayCommand(() => CloseBalloonCommandExecutedHandler());
            ShowRelatedCasesCommand = new RelayCommand<CallModelPluginData>(ShowRelatedCases);
            CallCrmEntityCommand = new RelayCommand<CallModelCrmData>(CallCrmEntity);

            // Chats are shown only when the main view model reports them enabled when this object
            // is built. A later change is not picked up here.
            if (ViewModelLocator.MainStatic.AreChatsEnabled)
            {
                HorizontalTabMessagesVisibility = Visibility.Visible;
            }
        }

        #endregion

        #region "Methods"

        #region "Misc"

        public void DoTest(String s)
        {

        }

        public bool CanDoTest(String s)
        {
            return true;
        }

        /// <summary>
        /// When isCalling is set it is cleared and false is returned once, so that one query blocks
        /// a new dial and the next query allows it. Otherwise the command is allowed.
        /// </summary>
        private bool IgnoreCallItemInUse(String itemUid)
        {
            if (isCalling == true)
            {
                isCalling = false;
                return false;
            }
            else
            {
                return true;
            }
        }

        #endregion

        #region "Commands"

        /// <summary>
        /// Looks up the active call's plugin by name and asks UIController to hold that line. With
        /// no active call, or a name the plugin manager does not know, nothing happens.
        /// </summary>
        private void HoldActiveCall()
        {
            if (ActiveCallItem != null)
            {
                string pluginName = ActiveCallItem.CallPluginName;

                ILinePlugin plugin = UIController.Instance.PluginManager.GetPlugin(pluginName);

                if (plugin != null)
                {
                    UIController.Instance.HoldCall(plugin);
                }
            }
        }


        /// <summary>
        /// Same lookup as HoldActiveCall, but resumes the held line through UIController.
        /// </summary>
        private void UnHoldActiveCall()
        {
            if (ActiveCallItem != null)
            {
                string pluginName = ActiveCallItem.CallPluginName;

                ILinePlugin plugin = UIController.Instance.PluginManager.GetPlugin(pluginName);

                if (plugin != null)
                {
                    UIController.Instance.UnHoldCall(plugin);
                }
            }
        }

        /// <summary>
        /// Unlike hold and unhold, the transfer is handed to the plugin directly instead of going
        /// through UIController. The number is passed on unchecked.
        /// </summary>
        private void BlindTransferCallItem(String blindTransferNumber)
        {
            if (ActiveCallItem != null)
            {
                string pluginName = ActiveCallItem.CallPluginName;

                ILinePlugin plugin = UIController.Instance.PluginManager.GetPlugin(pluginName);

                if (plugin != null)
                {
                    plugin.TransferCallBlind(blindTransferNumber);
                }
            }
        }

        /// <summary>
        /// Recording is toggled only on a Connected call; the local IsRecording flag is flipped
        /// after the plugin call. For any other state of an existing active call the flag is reset
        /// to false, so a finished call does not show as recording.
        /// </summary>
        private void RecordActiveCall()
        {
            if (ActiveCallItem != null && ActiveCallItem.CallState == CallModelPluginData.CallStateEnum.Connected)
            {
                string pluginName = ActiveCallItem.CallPluginName;
                ILinePlugin plugin = UIController.Instance.PluginManager.GetPlugin(pluginName);

                if (plugin != null)
                {
                    bool isRecording = ActiveCallItem.IsRecording;
                    // The recording name is the phone number plus a direction suffix. Example:
                    // number 0123 on an outgoing call gives 0123_OUTG; an incoming call gives
                    // 0123_INCO.
                    plugin.RecordCall(ActiveCallItem.PhoneNumber + "_" + (ActiveCallItem.CallDirection == CallModelPluginData.CallDirectionEnum.Outgoing ? "OUTG" : "INCO"));
                    ActiveCallItem.IsRecording = !isRecording;
                }
            }
            else if (ActiveCallItem != null)
            {
                // Reached when there is an active call that is not Connected.
                ActiveCallItem.IsRecording = false;
            }
        }

        /// <summary>
        /// Enables the button from ActualCallState IsActive. RecordActiveCall itself checks
        /// CallState Connected, so the button can be enabled while the click only resets the flag.
        /// </summary>
        private bool CanExecuteRecordCommand()
        {
            if (ActiveCallItem == null)
            {
                return false;
            }

            if (ActiveCallItem.ActualCallState == CallModelPluginData.ActualCallStateEnum.IsActive)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The null check means a click does nothing when no one listens to CloseBalloon.
        /// </summary>
        private void CloseBalloonCommandExecutedHandler()
        {
            if (CloseBalloon != null)
            {
                CloseBalloon(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Answers on the plugin that owns the offering call. With no offering call, or an unknown
        /// plugin name, nothing happens.
        /// </summary>
        private void AnswerCallItem()
        {
            if (OfferingCallItem != null)
            {
                ILinePlugin plugin = UIController.Instance.PluginManager.GetPlugin(OfferingCallItem.CallPluginName);

                if (plugin != null)
                {
                    UIController.Instance.AnswerCall(plugin);
                }
            }
        }

        /// <summary>
        /// Entry point of CallCommand. The lock serialises it with the locked hold, transfer and
        /// record actions.
        /// </summary>
        private void CallNumberCommandExecutedHandler(string number)
        {
            lock (this)
            {
                // An empty or null number returns before any flag changes.
                if (string.IsNullOrEmpty(number))
                {
                    return;
                }

                // A dial starts only when no call slot is busy and no dial is already being
                // started. Otherwise the request is dropped silently.
                if (HasActiveCall == false && isCalling == false)
                {
                    isCalling = true;
                    UIController.Instance.DebugMsgForce(StringResolver.Resolve(-1265900135) + number);
                    UIController.Instance.DebugMsgForce(StringResolver.Resolve(-1265900202) + number + StringResolver.Resolve(-1265894451));
                    CallCommandExecutedHandler(number);
                }

                // Cleared once this method's work is done. The dial queued by
                // CallCommandExecutedHandler clears it again when it finishes on the UI thread.
                isCalling = false;
            }
        }

        /// <summary>
        /// Picks the plugin, picks the number, then queues the dial on the UI dispatcher, so it
        /// returns before the plugin starts dialling. GeneralDialCallEventHandler calls it
        /// directly, without going through CallCommand.
        /// </summary>
        private void CallCommandExecutedHandler(string callItemUid)
        {
            UIController.Instance.DebugMsgForce("Start CallCommand with callItemUid=" + (callItemUid == null ? "<NULL>" : callItemUid) + StringResolver.Resolve(-1265899128));

            // The null-conditional operator leaves pluginName null when no default plugin is
            // configured.
            string pluginName = UIController.Instance.PluginManager.DefaultPlugin?.PluginName;

            // A plugin chosen in the split button wins over the configured default.
            if (SelectedPlugin != null)
            {
                pluginName = SelectedPlugin.Key;
            }

            // Example: no selection, no default and AllPlugins holding two plugins, so the first
            // plugin is used. An empty or null list leaves pluginName empty and the dial is
            // abandoned below.
            if (string.IsNullOrEmpty(pluginName)) // fallback to the first plugin if no default plugin is set
            {
                if (UIController.Instance.PluginManager.AllPlugins != null && UIController.Instance.PluginManager.AllPlugins.Count > 0)
                {
                    pluginName = UIController.Instance.PluginManager.AllPlugins[0].PluginName;
                }
            }

            if (!string.IsNullOrEmpty(pluginName))
            {
                string normalizedNumber = string.Empty;
                // Number order: an explicit uid first, then the selected item's number, then the
                // search box text.
                if (string.IsNullOrEmpty(callItemUid) == true)
                {
                    if (SelectedCallItem == null)
                    {
                        UIController.Instance.DebugMsgForce("SelectedCallItem is NULL and callItemUid is NULL ==> Get normalized number from Public-Textbox");
                        // The box text is taken and then cleared, so the same typed number is not
                        // dialled twice.
                        normalizedNumber = FindNumberTextBoxText;
                        FindNumberTextBoxText = string.Empty;
                    }
                    else
                    {
                        if (SelectedCallItem != null)
                        {
                            UIController.Instance.DebugMsgForce("SelectedCallItem is not NULL and callItemUid is NULL ==> Get normalized number from SelectedCallItem.PhoneNumber (contact-selection) ");
                            normalizedNumber = SelectedCallItem.PhoneNumber;

                            // Remembering the selected item lets UpdateCrmResolveVisualState
                            // attach its record once the outgoing call's matches come back.
                            DialledCallItem = SelectedCallItem;
                        }
                    }
                }
                else
                {
                    normalizedNumber = callItemUid;
                }
                isCalling = true;
                string countryCode = StringResolver.Resolve(-1265899292);
                // The dial runs later on the UI thread; normalizedNumber and pluginName are
                // captured as they stand at this point.
                DispatcherHelper.UIDispatcher.BeginInvoke(new ThreadStart(() =>
                 {

                     UIController.Instance.CallNumber(normalizedNumber, pluginName);

                     isCalling = false;

                 }), null);

            }
            else
            {
                // With no usable plugin the attempt ends here and the re-entrancy flag is cleared.
                UIController.Instance.DebugMsgForce("pluginName for default plugin is emty - so no call happens");
                isCalling = false;
            }

        }

        /// <summary>
        /// Picks the line to drop in priority order. An offering call that is not yet active comes
        /// first, and also closes the balloon; then a dialling call; then the active call. With
        /// none set the name stays empty, and a drop happens only if GetPlugin returns a plugin for
        /// it.
        /// </summary>
        private void HangupCallItemCommandExecutedHandler()
        {
            string pluginName = "";

            if (OfferingCallItem != null && OfferingCallItem.ActualCallState != CallModelPluginData.ActualCallStateEnum.IsActive)
            {
                CloseBalloon(this, EventArgs.Empty);
                pluginName = OfferingCallItem.CallPluginName;
            }
            else if (DiallingCallItem != null)
            {
                pluginName = DiallingCallItem.CallPluginName;
            }
            else if (ActiveCallItem != null)
            {
                pluginName = ActiveCallItem.CallPluginName;
            }

            ILinePlugin plugin = UIController.Instance.PluginManager.GetPlugin(pluginName);

            if (plugin != null)
            {
                if (plugin.IsCallActive == true)
                {
                    UIController.Instance.DropCall(plugin);
                }
                else
                {
                    UIController.Instance.DropCall(plugin);
                }
            }
        }

        /// <summary>
        /// Handles a URL action for a call. A blank URL shows an error. A non-blank item uid is
        /// passed to CallNumber together with the URL. Otherwise the user is asked before the
        /// selected item's CRM page opens, and with no selection an error is shown.
        /// </summary>
        private void UrlCommandExecutedHandler(String url, String itemUid)
        {
            UIController.Instance.DebugMsgForce(StringResolver.Resolve(-1265899355) + url + StringResolver.Resolve(-1265899385) + itemUid);

            if (string.IsNullOrEmpty(url) == true || string.IsNullOrWhiteSpace(url) == true)
            {
                UIController.Instance.DebugMsgForce("url must not be empty, URL-Execution is stopped!");
                MessageBox.Show(LocalizeDictionary.Instance.GetLocalizedObject<string>("ErrorDialogMessageNoUrl", "Balloon"), StringResolver.Resolve(-1265895314));
            }
            else if (string.IsNullOrEmpty(itemUid) == false && string.IsNullOrWhiteSpace(itemUid) == false)
            {
                UIController.Instance.DebugMsgForce("itemUid has value (" + itemUid + StringResolver.Resolve(-1265899541) + url + StringResolver.Resolve(-1265894451));
                // The uid goes in as the number and the URL as CallNumber's second argument.
                UIController.Instance.CallNumber(itemUid, url);
                isCalling = false;
            }
            else if (SelectedCallItem != null)
            {
                UIController.Instance.DebugMsgForce("ASK because of destination list and single link needed");

                // Only a Yes answer opens the page and clears the dialling flag. No leaves
                // isCalling as it was.
                MessageBoxResult warnResult = MessageBox.Show(LocalizeDictionary.Instance.GetLocalizedObject<string>("ErrorDialogMessage", "Balloon"), StringResolver.Resolve(-1265895314), MessageBoxButton.YesNo);


                if (warnResult == MessageBoxResult.Yes)
                {
                    OpenInBrowser(SelectedCallItem);
                    isCalling = false;
                }
            }
            else
            {
                UIController.Instance.DebugMsgForce("SelectedCallItem is NULL - Url-Execution is stopped!");
                MessageBox.Show(LocalizeDictionary.Instance.GetLocalizedObject<string>("ErrorDialogMessageNoNumber", "Balloon"), StringResolver.Resolve(-1265895314));
                isCalling = false;
            }
        }

        /// <summary>
        /// Filters Calls with direction inbound and state missed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ItemsMissedFilterHandler(Object sender, FilterEventArgs e)
        {
            // Items that are not CallModelPluginData are rejected. Plugin calls pass only when
            // they are incoming and archived as missed.
            if (e.Item is CallModelPluginData)
            {
                var callModel = e.Item as CallModelPluginData;
                if (callModel.CallDirection == CallModelPluginData.CallDirectionEnum.Incoming
                    && callModel.ArchivedCallState == CallModelPluginData.ArchivedCallStatesEnum.MissedCall
                                        )
                {
                    e.Accepted = true;
                }
                else
                {
                    e.Accepted = false;
                }
            }
            else
            {
                e.Accepted = false;
            }
        }

        private void ItemsAnsweredFilterHandler(Object sender, FilterEventArgs e)
        {
            if (e.Item is CallModelPluginData)
            {
                var callModel = e.Item as CallModelPluginData;
                // The answered list needs both conditions. An incoming call in any other archived
                // state shows in neither this list nor the missed one.
                if (callModel.CallDirection == CallModelPluginData.CallDirectionEnum.Incoming
                    && callModel.ArchivedCallState == CallModelPluginData.ArchivedCallStatesEnum.AcceptedCall
                                        )
                {
                    e.Accepted = true;
                }
                else
                {
                    e.Accepted = false;
                }
            }
            else
            {
                e.Accepted = false;
            }
        }

        private void ItemsDialedFilterHandler(Object sender, FilterEventArgs e)
        {
            if (e.Item is CallModelPluginData)
            {
                var callModel = e.Item as CallModelPluginData;
                // Direction alone decides, so every outgoing call appears, answered or not.
                if (callModel.CallDirection == CallModelPluginData.CallDirectionEnum.Outgoing)
                {
                    e.Accepted = true;
                }
                else
                {
                    e.Accepted = false;
                }
            }
            else
            {
                e.Accepted = false;
            }
        }

        /// <summary>
        /// Starts a process synchronously on the caller's thread, with the URL appended to a
        /// resolved prefix string.
        /// </summary>
        public void OpenInBrowser(string url, RegistryController.PositionDirection positionDirection = RegistryController.PositionDirection.UpRight)
        {
            Process.Start(StringResolver.Resolve(-1265899860) + url);
        }

        /// <summary>
        /// Copies the params array into a list and forwards it. A null array becomes a null list,
        /// which the list overload treats as no parameters.
        /// </summary>
        public void OpenInBrowser(string url, RegistryController.PositionDirection positionDirection = RegistryController.PositionDirection.UpRight, params KeyValuePair<String, String>[] crmParams)
        {
            List<KeyValuePair<String, String>> parameterlist = null;
            if (crmParams != null)
            {
                parameterlist = new List<KeyValuePair<String, String>>(crmParams);
            }
            OpenInBrowser(url, parameterlist, positionDirection);
        }

        public void OpenInBrowser(string url, List<KeyValuePair<String, String>> crmParams, RegistryController.PositionDirection positionDirection = RegistryController.PositionDirection.UpRight)
        {
            // The URL is built and launched on a separate thread, so the caller is not blocked
            // while the browser or mail client starts.
            var thr = new Thread(() =>
              {
                  List<KeyValuePair<String, String>> parameterlist = null;
                  if (crmParams != null && crmParams.Count > 0)
                  {
                      parameterlist = new List<KeyValuePair<String, String>>();
                      // Parameters are ordered by key before encoding, so the URL comes out the
                      // same whatever order the caller used.
                      foreach (var param in crmParams.OrderBy(m => m.Key))
                      {
                          parameterlist.Add(new KeyValuePair<String, String>(param.Key, param.Value));
                      }
                      // Example: parameters (b, x y) and (a, 1) produce
                      // url&TAPI3_Parameterlist=1a%3D1%26b%3Dx+y. %3D and %26 are the encoded =
                      // and &, and UrlEncode turns the space into +.
                      url += "&TAPI3_Parameterlist=1";
                      for (int i = 0; i < parameterlist.Count; i++)
                      {
                          if (i != 0)
                          {
                              url += @"%26";
                          }
                          url += parameterlist[i].Key + "%3D" + System.Web.HttpUtility.UrlEncode(parameterlist[i].Value);
                      }
                  }
                  UIController.Instance.DebugMsgForce("start url = " + url);

                  // The app id is added only when parameters were supplied, no appid query exists
                  // yet, and UIController.Instance.AppID is non-empty and differs from Guid.Empty.
                  if (crmParams != null && crmParams.Count > 0)
                  {
                      if (!url.Contains("?appid="))
                      {
                          var appId = UIController.Instance.AppID;
                          if (!string.IsNullOrEmpty(appId) && appId.ToString() != Guid.Empty.ToString())
                          {
                              url = url + "?appid=" + appId;
                          }
                      }
                  }

                  // Launch target in order of precedence: the process named outlook with the URL
                  // as argument, then the shell default handler, then
                  // ControllerHelper.OpenUrlInInternetExplorer with the position hint.
                  if (RegistryController.Instance.UseOutlookOnly == true)
                  {
                      Process.Start("outlook", url);
                  }
                  else if (UIController.Instance.UseDefaultBrowserOnly == true)
                  {
                      Process.Start(url);
                  }
                  else
                  {
                      ControllerHelper.OpenUrlInInternetExplorer(url, positionDirection, true);
                  }
              });

            // SetApartmentState has to be called before Start. IsBackground lets the application
            // exit without waiting for the launch thread.
            thr.SetApartmentState(ApartmentState.STA);
            thr.IsBackground = true;
            thr.Start();

        }

        /// <summary>
        /// When the item is the live call, it forces a new CRM lookup with potential-match search.
        /// Any exception is swallowed: an item that is not CallModelPluginData, or a missing active
        /// call, just means nothing happens.
        /// </summary>
        public void TryToIdentify(CallModelBase callModel)
        {
            try
            {
                // Items are compared by plugin call id with the linked manager's active call. Only
                // a match resets CrmInfoRead and reads the CRM info again.
                if ((callModel as CallModelPluginData).PluginCallID == UIController.Instance.LinkedPluginDataManager.ActiveCall.UniqueCallIdentifier)
                {
                    UIController.Instance.SearchPotentialMatches = true;
                    UIController.Instance.LinkedPluginDataManager.ActiveCall.CrmInfoRead = false;
                    UIController.Instance.LinkedPluginDataManager.ActiveCall.ReadCRMInfo();
                }
            }
            catch
            { }
        }

        /// <summary>
        /// A plugin call opens the URL of its assigned CRM record, if it has one. A CRM record
        /// opens its own URL only when that URL is non-empty.
        /// </summary>
        public void OpenInBrowser(CallModelBase callModel, RegistryController.PositionDirection positonDirection = RegistryController.PositionDirection.UpRight)
        {
            CallModelPluginData callModelPluginData = callModel as CallModelPluginData;
            CallModelCrmData callModelCrmData = callModel as CallModelCrmData;

            if (callModelPluginData != null)
            {
                // AssignedData that is not CallModelCrmData is ignored, so calls tied to other
                // data open nothing.
                if (callModelPluginData.AssignedData != null && callModelPluginData.AssignedData as CallModelCrmData != null)
                {
                    string crmUrl = ((CallModelCrmData)callModelPluginData.AssignedData).CrmUrl;
                    OpenInBrowser(crmUrl, positonDirection);
                }
            }
            else if (callModelCrmData != null && string.IsNullOrEmpty(callModelCrmData.CrmUrl) == false)
            {
                OpenInBrowser(callModelCrmData.CrmUrl, positonDirection);
            }
        }

        /// <summary>
        /// Writes the selected call's number into the first empty search field of the chosen CRM
        /// record. It then attaches that record to the call, to cached calls with a matching number
        /// and to unassigned history calls. It needs a result, a result record and a selected call;
        /// without them it does nothing.
        /// </summary>
        private void AddNumberToExistingRecord(CallPluginModelResultData resultData)
        {
            if (resultData != null && resultData.result != null && SelectedCallItem != null)
            {
                string phoneNumber = SelectedCallItem.PhoneNumber;
                try
                {
                    Entity entity = null;
                    // The entity logical name comes from the result's type code. It is used to
                    // find the search setting and in the messages below.
                    string entityName = UIController.Instance.MetaData.GetEntityNameByTypeCode(resultData.result.ObjectTypeCode);
                    // Only the first search setting that matches the entity is used. Without one,
                    // nothing is written and no message is shown.
                    EntitySearchSetting searchSetting = EntitySearch.Instance.EntitySearchSettingsList.Where(setting => IsSearchSettingForEntity(setting, entityName)).FirstOrDefault();

                    if (searchSetting != null)
                    {
                        // The search fields also form the ColumnSet, so only those columns are
                        // fetched. In the CRM SDK, columns with null values are missing from the
                        // returned attributes.
                        List<string> searchFields = searchSetting.SearchFields.ToList();
                        if (searchFields != null && searchFields.Count > 0)
                        {
                            // The result's own type name is preferred when present; otherwise the
                            // name resolved from the type code is used.
                            if (string.IsNullOrEmpty(resultData.result.ObjectTypeName))
                            {
                                entity = UIController.Instance.ManagedConnection.CrmCommunicator.Retrieve(entityName, resultData.result.Id, new ColumnSet(searchFields.ToArray()));
                            }
                            else
                            {
                                entity = UIController.Instance.ManagedConnection.CrmCommunicator.Retrieve(resultData.result.ObjectTypeName, resultData.result.Id, new ColumnSet(searchFields.ToArray()));
                            }

                            if (entity != null)
                            {
                                bool isUpdated = false;

                                foreach (string searchField in searchFields)
                                {
                                    try
                                    {
                                        object value = null;
                                        // An absent attribute means the field is empty, so the
                                        // number goes there. Example: search fields telephone1 and
                                        // telephone2 with telephone1 filled put the number into
                                        // telephone2.
                                        if (!entity.Attributes.TryGetValue(searchField, out value))
                                        {
                                            entity.Attributes.Add(searchField, phoneNumber);
                                            UIController.Instance.ManagedConnection.CrmCommunicator.Update(entity);
                                            isUpdated = true;

                                            CrmMetaDataObject metaDataObject = new CrmMetaDataObject(entity);
                                            List<BaseMetaDataObject> metaDataList = new List<BaseMetaDataObject>();
                                            metaDataList.Add(metaDataObject);

                                            // The updated record is wrapped again so the call's
                                            // match list, display name and assignment all show the
                                            // new data at once.
                                            resultData.callModelPluginData.CallModelDataList = CrmMetaDataHelper.WrappCrmDataList(metaDataList);
                                            resultData.callModelPluginData.PrimaryName = metaDataObject.PrimaryValue;
                                            resultData.callModelPluginData.AssignedData = CrmMetaDataHelper.WrappCrmDataObject(metaDataObject);

                                            // The cache entry for this call gets its own wrapped
                                            // copy of the record, found by IndexOf; a missing
                                            // entry is skipped.
                                            int index = ViewModelLocator.MainStatic.CachedCallList.IndexOf(resultData.callModelPluginData);
                                            if (index >= 0)
                                            {
                                                ViewModelLocator.MainStatic.CachedCallList[index].AssignedData = CrmMetaDataHelper.WrappCrmDataObject(metaDataObject);
                                            }

                                            // Any other cached call without a record whose number
                                            // ends with this number is tied to the same record.
                                            // Example: a cached 0049301234 matches a selected
                                            // number of 301234.
                                            foreach (CallModelPluginData cachedCall in ViewModelLocator.MainStatic.CachedCallList)
                                            {
                                                if (cachedCall.AssignedData == null && !string.IsNullOrEmpty(cachedCall.PhoneNumber) && cachedCall.PhoneNumber.EndsWith(phoneNumber))
                                                {
                                                    cachedCall.AssignedData = CrmMetaDataHelper.WrappCrmDataObject(metaDataObject);
                                                }
                                            }

                                            // A failure while loading history calls is ignored,
                                            // because the record update has already happened. A
                                            // null result returns early, which also skips the
                                            // message below.
                                            try
                                            {
                                                EntityCollection unassignedCalls = NorreVio.DAL.History.GetUnassignedCalls(phoneNumber);
                                                if (unassignedCalls == null || unassignedCalls.Entities == null)
                                                {
                                                    return;
                                                }

                                                // History calls are assigned on a pool thread so the
                                                // UI thread does not wait on more CRM round trips.
                                                ThreadPool.QueueUserWorkItem(state => AssignUnassignedCalls(unassignedCalls, entityName, resultData));
                                            }
                                            catch
                                            {
                                            }

                                            // Only the first empty field is filled; the loop stops
                                            // once the record is updated.
                                            break;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // A failure on any field shows the exception and ends the
                                        // whole method, so later fields are not tried.
                                        ViewModelLocator.MainStatic.ShowException(ex);
                                        return;
                                    }
                                }

                                // Reached when every search field already held a value. The user
                                // is told no free field exists on this entity.
                                if (!isUpdated)
                                {
                                    MessageBox.Show(StringResolver.Resolve(-1265905620) + entityName.ToUpper() + StringResolver.Resolve(-1265905667) + phoneNumber + StringResolver.Resolve(-1265905697) + Environment.NewLine + StringResolver.Resolve(-1265905742) + phoneNumber + StringResolver.Resolve(-1265905882), StringResolver.Resolve(-1265905867) + entityName.ToUpper() + StringResolver.Resolve(-1265905950));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ViewModelLocator.MainStatic.ShowException(ex);
                }
            }
        }

        /// <summary>
        /// With one related case it opens that case's page; with several it shows their GUIDs in a
        /// message box, one per line. No assigned record, or an empty list, does nothing.
        /// </summary>
        private void ShowRelatedCases(CallModelPluginData callModel)
        {
            if (callModel != null && callModel.AssignedData != null)
            {
                CallModelCrmData crmData = callModel.AssignedData as CallModelCrmData;
                if (crmData != null && crmData.RelatedCasesGuids != null && crmData.RelatedCasesGuids.Count > 0)
                {
                    // The case URL joins the accessible server address, with the IFD override from
                    // server settings, and the relative open-URL for the entity.
                    if (crmData.RelatedCasesGuids.Count == 1)
                    {
                        string caseGuid = crmData.RelatedCasesGuids[0];
                        bool forceIfd = ServerSettingsController.Instance.ForceIFD;
                        string url = ALVORIA.CrmDataProvider.Helper.InitParameterExtensions.AccessibleCrmServerNameWithOrganisationOverrideWithCrossCheck(UIController.Instance.ManagedConnection.InitParameters, forceIfd) + UIController.Instance.MetaData.GetRelativeEntityOpenUrlFromUrlList2011(StringResolver.Resolve(-1265905460), new Guid(caseGuid));
                        // Passing null as the list picks the list overload with no parameters, so
                        // no parameter list and no app id are appended.
                        OpenInBrowser(url, null, RegistryController.PositionDirection.DownLeft);
                        return;
                    }

                    // Several cases are only listed as text here; nothing is opened in a browser.
                    string caseList = string.Empty;
                    foreach (string caseGuid in crmData.RelatedCasesGuids)
                    {
                        caseList = caseList + caseGuid + Environment.NewLine;
                    }
                    MessageBox.Show(caseList, StringResolver.Resolve(-1265900282));
                }
            }
        }

        /// <summary>
        /// Dials a CRM record chosen from a search result, or shows the number selection. A
        /// preselected number is dialled at once. A single number is dialled directly unless the
        /// UseDFR registry setting routes it through selection. Several numbers always show
        /// selection.
        /// </summary>
        private void CallCrmEntity(CallModelCrmData crmData)
        {
            UIController.Instance.DebugMsgForce(StringResolver.Resolve(-1265900262) + (crmData == null ? "<NULL>" : crmData.PhoneNumber));

            CallModelFromCrmCallButton = crmData;

            // Without a preselected number the record's number list decides. A null list only
            // stores the record and leaves the balloon state as it was.
            if (!crmData.HasPreselectedPhoneNumber)
            {
                // The content state is reset to default first, so each branch below starts from a
                // known state.
                if (crmData.PhoneNumberList != null)
                {
                    VisualStateBalloonContent = VisualStateGroupBalloonContentEnum.DefaultState;
                    UIController.Instance.DebugMsgForce(string.Concat(StringResolver.Resolve(-1265900322), crmData.PhoneNumberList.Count, StringResolver.Resolve(-1265900441), crmData.HasRelatedRecords.ToString()));

                    // Exactly one number. Example: a contact with one mobile number is dialled at
                    // once when UseDFR is off.
                    if (crmData.PhoneNumberList.Count == 1)
                    {
                        // With UseDFR on, a single number still goes through the selection flow
                        // unless the direct lookups have ended with no lookup records.
                        if (RegistryController.Instance.UseDFR)
                        {
                            if (crmData.EndSearchDirectLookups && crmData.LookupDataRecords.Count == 0)
                            {
                                // With CallNow set, the URL is blanked and the one number is
                                // dialled at once, skipping the selection state.
                                if (crmData.CallNow)
                                {
                                    UIController.Instance.DebugMsgForce(StringResolver.Resolve(-1265900430));
                                    crmData.CrmUrl = string.Empty;
                                    crmData.PhoneNumber = crmData.PhoneNumberList[0].PhoneNumber;
                                    CallCommand.Execute(crmData.PhoneNumber);
                                    return;
                                }

                                // Otherwise a StartCall handler is stored on the record and
                                // subscribed. When the record later raises TriggerStartCall, the
                                // number and record go to StartCrmEntityCall.
                                crmData._TriggerStartCallHandler = new CallModelCrmData.StartCall(number => StartCrmEntityCall(number, crmData));
                                crmData.TriggerStartCall += crmData._TriggerStartCallHandler;

                                if (VisualStateBalloonContent == VisualStateGroupBalloonContentEnum.DefaultState)
                                {
                                    VisualStateBalloonContent = VisualStateGroupBalloonContentEnum.OutgoingCallSelectCrmNumbersState;
                                }
                            }
                            else
                            {
                                VisualStateBalloonContent = VisualStateGroupBalloonContentEnum.OutgoingCallSelectCrmNumbersState;
                            }
                        }
                        else
                        {
                            // Without UseDFR the only number is copied onto the record, which
                            // becomes DialledCallItem before dialling, so the outgoing call can be
                            // tied back to it.
                            crmData.PhoneNumber = crmData.PhoneNumberList[0].PhoneNumber;
                            DialledCallItem = CallModelFromCrmCallButton;
                            UIController.Instance.DebugMsgForce(StringResolver.Resolve(-1265900483) + (crmData == null ? "<NULL>" : crmData.PhoneNumber) + StringResolver.Resolve(-1265894451));
                            CallCommand.Execute(crmData.PhoneNumber);
                        }
                    }
                    else
                    {
                        // Two or more numbers always switch to the selection state, whatever
                        // UseDFR says.
                        VisualStateBalloonContent = VisualStateGroupBalloonContentEnum.OutgoingCallSelectCrmNumbersState;
                    }
                }
            }
            else
            {
                // A preselected number is dialled as it stands, with the record remembered as
                // DialledCallItem.
                DialledCallItem = CallModelFromCrmCallButton;
                UIController.Instance.DebugMsgForce(StringResolver.Resolve(-1265900596) + (crmData == null ? "<NULL>" : crmData.PhoneNumber) + StringResolver.Resolve(-1265894451));
                CallCommand.Execute(crmData.PhoneNumber);
            }
        }

        #endregion

        #region "Collections"

        /// <summary>
        /// Add new Chatitem to the ChatItems collection
        /// </summary>
        /// <param name="chatItem"></param> the ChatItem to be added
        public void AddNewChatItem(ChatModelBase chatItem)
        {
            // ToList takes a snapshot, so removing predecessors from ChatItems inside the loop
            // does not disturb the enumeration.
            var predecessors = ChatItems.Where(IsChatItemToReplace).ToList();
            if (predecessors != null && predecessors.Count > 0)
            {
                foreach (var predecessor in predecessors)
                {
                    // Each replaced chat and its persons are unhooked before removal, so their
                    // events stop reaching handlers registered for them.
                    predecessor.OnDeleteOrder -= predecessor._OnDeleteOrderHandler;
                    foreach (var person in predecessor.MyChatPersons)
                    {
                        person.PropertyChanged -= person.PropertyChangedHandler;
                    }

                    // The underlying chat item's handlers are deregistered, and the reference is
                    // dropped.
                    HelperMethods.DeregisterChatItemHandlers(predecessor.OriginalCTIChatItem);
                    predecessor.OriginalCTIChatItem = null;

                    ChatItems.Remove(predecessor);
                }
            }
            // The new chat goes to the top and becomes the selection, which clears
            // IsCurrentlySelected on all the others.
            ChatItems.Insert(0, chatItem);
            SelectedChatItem = chatItem;

            if (OnAddedNewChatItem != null)
            {
                OnAddedNewChatItem(chatItem, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Add new call item to the collection being used by the listbox
        /// </summary>
        /// <param name="item"></param> the CallModel to be added
        public void AddNewCallItem(CallModelPluginData item)
        {
            // The change handler is hooked first. Later CallState, AssignedData and
            // InitialCallState changes on this item then run the slot and visual-state updates in
            // PropertyChangedHandler.
            item.PropertyChangedHandler = PropertyChangedHandler;
            item.PropertyChanged += item.PropertyChangedHandler;

            // The slots and active-call state are updated from the item's current state before it
            // is inserted, so the view shows the right state as soon as the item appears.
            UpdateLastOutgoingCallProperties(item);
            UpdateVisualState(item);

            // Inserting at index 0 keeps the newest call at the top, and the filtered views pick
            // it up.
            CallItems.Insert(0, item);

          
            // Each newly added call becomes the selection, replacing whatever was selected.
            SelectedCallItem = item;
            if (OnAddedNewCallItem != null)
            {
                OnAddedNewCallItem(item, EventArgs.Empty);
            }

            // Handlers are created only when missing, so a re-added item keeps the same delegate
            // instances and the -= in other places can remove them.
            if (item._OnDeleteOrderHandler == null)
            {
                item._OnDeleteOrderHandler = new EventHandler((c, e) =>
                {
                    // The delete handler unsubscribes itself before removing the item, so it runs
                    // once per subscription.
                    item.OnDeleteOrder -= item._OnDeleteOrderHandler;

                    CallModelPluginData model = c as CallModelPluginData;
                    if (model != null)
                    {
                        RemoveCallItem(model);
                    }
                });
            }

            // Dropping from an item's own button goes through the shared hang-up logic. The slots
            // decide which line is dropped, not this item.
            if (item._OnDropCallEventHandler == null)
            {
                item._OnDropCallEventHandler = new EventHandler((c, e) =>
                {
                    item.OnDropCallEvent -= item._OnDropCallEventHandler;

                    if (c as CallModelPluginData != null)
                    {
                        HangupCallItemCommandExecutedHandler();
                    }
                });
            }

            UpdateContractSelectionOnAddedCallItem(item);

            // Transfer from an item button uses the number typed in the shared search box.
            if (item._OnTransferCallEventHandler == null)
            {
                item._OnTransferCallEventHandler = new EventHandler((c, e) =>
                {
                    item.OnTransferCallEvent -= item._OnTransferCallEventHandler;

                    if (c as CallModelPluginData != null)
                    {
                        var number = FindNumberTextBoxText;
                        TransferCallItemCommandExecutedHandler(number);
                    }
                });
            }

            // Unlike the other three handlers, the DTMF handler does not unsubscribe itself. It
            // sends the box text on each event and does nothing for an empty box.
            if (item._OnDTMFEventHandler == null)
            {
                item._OnDTMFEventHandler = new EventHandler((c, e) =>
                {
                    var number = FindNumberTextBoxText;
                    if (!string.IsNullOrEmpty(number))
                    {
                        SendDTMFCommandExecutedHandler(number);
                    }
                });
            }

            // Subscribed only after the handlers are ready. For a Disconnected call the earlier
            // state update ran -= first, so those three events are still hooked afterwards.
            item.OnDeleteOrder += item._OnDeleteOrderHandler;
            item.OnDropCallEvent += item._OnDropCallEventHandler;
            item.OnTransferCallEvent += item._OnTransferCallEventHandler;
            item.OnDTMFEvent += item._OnDTMFEventHandler;
        }

        private void UpdateContractSelectionOnAddedCallItem(CallModelPluginData item)
        {
            // The dial handler is attached once per item. The -= before += stops the same delegate
            // being subscribed twice.
            if (item._OnDialCallEventHandler == null)
            {
                item._OnDialCallEventHandler = new EventHandler(GeneralDialCallEventHandler);
                item.OnDialCallEvent -= item._OnDialCallEventHandler;
                item.OnDialCallEvent += item._OnDialCallEventHandler;
            }
        }

        private void GeneralDialCallEventHandler(object sender, EventArgs e)
        {
            // Redials an item's number straight through CallCommandExecutedHandler, skipping
            // CallCommand and its isCalling check. Items without a number are ignored.
            CallModelPluginData callModel = sender as CallModelPluginData;
            if (callModel != null)
            {
                string phoneNumber = callModel.PhoneNumber;
                if (!string.IsNullOrEmpty(phoneNumber))
                {
                    if (callModel.AssignedData != null)
                    {
                        DialledCallItem = callModel.AssignedData;
                    }
                    // Any CRM record already attached to the item becomes DialledCallItem first,
                    // so the new outgoing call inherits it.
                    CallCommandExecutedHandler(phoneNumber);
                }
            }
        }

        /// <summary>
        /// Adds an announced call. It is marked, updates only the dialling and connected state, and
        /// goes to the top of the list. It is not selected, OnAddedNewCallItem is not raised, and
        /// only a delete handler is wired.
        /// </summary>
        public void AnnounceCallItem(CallModelPluginData item)
        {
            item.PropertyChangedHandler = PropertyChangedHandler;
            item.PropertyChanged += item.PropertyChangedHandler;

            // The flag is set before the state update. PropertyChangedHandler later reads it to
            // keep announced missed calls from opening the missed tab.
            item.IsAnnouncedCall = true;

            // Uses the announced variant, which never fills the offering slot and leaves the
            // item's action handlers alone.
            UpdateLastOutgoingAnnounceCallProperties(item);

            CallItems.Insert(0, item);

            if (item._OnDeleteOrderHandler == null)
            {
                item._OnDeleteOrderHandler = new EventHandler((c, e) =>
                {
                    item.OnDeleteOrder -= item._OnDeleteOrderHandler;
                    // Deleting an announced item also drops its dial handler before removal.
                    item.OnDialCallEvent -= item._OnDialCallEventHandler;
                    CallModelPluginData model = c as CallModelPluginData;
                    if (model != null)
                    {
                        RemoveCallItem(model);
                    }
                });
            }

            item.OnDeleteOrder += item._OnDeleteOrderHandler;
        }

        #region "Cachedvalues Management"

        /// <summary>
        /// This methode loads the cachedvaluesList to the ChatItems collection
        /// </summary>
        /// <param name="list"></param> list to be added
        public void AddCachedChats(List<ChatModelBase> list)
        {
            // Walks the list backwards while inserting at index 0, so the collection ends up in
            // list order above the existing chats. Example: A, B, C are inserted as C, B, A,
            // giving A, B, C with A selected. An empty list changes nothing.
            for (int i = list.Count; i > 0; i--)
            {
                var chatItem = list[i - 1];
                ChatItems.Insert(0, chatItem);
                // Each insert re-selects, so the first element of the list is the one left
                // selected.
                SelectedChatItem = chatItem;
            }
        }

        /// <summary>
        /// This methode loads the cachedvaluesList to the CallItems collection
        /// </summary>
        /// <param name="list"></param> list to be added
        public void AddCachedCalls(List<CallModelPluginData> list)
        {
            // Walks backwards with inserts at index 0, so cached calls keep their list order at
            // the top. Unlike AddNewCallItem, no drop, transfer or DTMF handlers are wired.
            for (int i = list.Count; i > 0; i--)
            {
                CallModelPluginData item = list[i - 1];
                item.PropertyChangedHandler = PropertyChangedHandler;
                item.PropertyChanged += item.PropertyChangedHandler;

                UpdateContractSelectionOnAddedCallItem(item);
                UpdateLastOutgoingCallProperties(item);

                // Only calls that are still active update the active slot. Finished cached calls
                // leave the visual state alone.
                if (item.ActualCallState == CallModelPluginData.ActualCallStateEnum.IsActive)
                {
                    UpdateVisualState(item);
                }

                CallItems.Insert(0, item);

                // Among active, connecting or offering calls, the one nearest the start of the
                // list is selected last and so stays selected. Example: active calls at indexes 2
                // and 0 end with index 0 selected.
                if (item.ActualCallState == CallModelPluginData.ActualCallStateEnum.IsActive || item.ActualCallState == CallModelPluginData.ActualCallStateEnum.IsConnecting || item.CallState == CallModelPluginData.CallStateEnum.Offering)
                {
                    SelectedCallItem = item;
                }

                // += combines with any delete handler the item already had instead of replacing
                // it.
                item._OnDeleteOrderHandler += new EventHandler((c, e) =>
                {
                    item.OnDeleteOrder -= item._OnDeleteOrderHandler;
                    CallModelPluginData model = c as CallModelPluginData;
                    if (model != null)
                    {
                        RemoveCallItem(model);
                    }
                });

                item.OnDeleteOrder += item._OnDeleteOrderHandler;
            }
        }

        internal void RemoveCallItem(CallModelPluginData model)
        {
            if (model != null)
            {
                // Items are matched by ID, not by reference, so a different instance with the same
                // ID removes the stored item. Only the first match is removed.
                for (int i = 0; i < CallItems.Count; i++)
                {
                    // All handlers are cleared on the stored instance; the delete handler is also
                    // removed from the instance passed in.
                    if (CallItems[i].ID == model.ID)
                    {
                        CallItems[i].DeregisterAllEventHandlers();
                        model.OnDeleteOrder -= model._OnDeleteOrderHandler;

                        CallItems.RemoveAt(i);
                        // The selection is cleared after a removal even when a different item was
                        // selected. A null model or an unknown ID changes nothing.
                        SelectedCallItem = null;
                        break;
                    }
                }
            }
        }

        public void DeleteChat(ChatModelBase chatItem)
        {
            // Needs a chat and a non-empty collection. The selection is cleared even when the chat
            // was not in the collection.
            if (chatItem != null && ChatItems != null && ChatItems.Count > 0)
            {
                ChatItems.Remove(chatItem);
                SelectedChatItem = null;
            }
        }

        #endregion Cachedvalues Management

        #endregion "Collections"

        #region "AddressResolutionMethods"

        private void FindCrmEntitiesCommandExecutedHandler(String callItemUid)
        {
            // A non-blank search shows the busy indicator, prefers the audio tab, and runs the
            // search on a pool thread. A blank one shows the info state.
            if (string.IsNullOrWhiteSpace(callItemUid) == false)
            {
                BusyIndicatorTabAreaStatus = StatusEnum.IsBusy;
                PreferredHorizontalTabMessage = false;
                // The search runs on the thread pool, so the UI stays responsive; results come
                // back through the dispatcher in SearchDelegateMethod.
                ThreadPool.QueueUserWorkItem(SearchDelegateMethod, callItemUid);
            }
            else
            {
                // A blank or whitespace search queues nothing.
                BusyIndicatorTabAreaStatus = StatusEnum.ShowInfo;
            }
        }

        /// <summary>
        /// Runs on a pool thread. It searches CRM, hooks dial events on each CRM result, then posts
        /// the result list and busy status to the UI thread. When the search fails, foundItems
        /// stays null and the UI side shows NoResult.
        /// </summary>
        private void SearchDelegateMethod(object searchText)
        {
            List<CallModelBase> foundItems = null;

            try
            {
                UIController.Instance.DebugMsg(string.Concat(StringResolver.Resolve(-1265900653), searchText));
                // The search text is split on a resolved separator, and empty pieces are dropped,
                // so several numbers can be searched at once.
                foundItems = EntitySearch.Instance.Search(((string)searchText).Split(new string[] { StringResolver.Resolve(-1265902085) }, StringSplitOptions.RemoveEmptyEntries));
                UIController.Instance.DebugMsg(StringResolver.Resolve(-1265900744) + (foundItems == null ? StringResolver.Resolve(-1265900889) : foundItems.Count.ToString()));

                // Only CallModelCrmData results get the dial-button and start-call handlers; other
                // result types are shown without them.
                foreach (CallModelBase foundItem in foundItems)
                {
                    CallModelCrmData crmData = foundItem as CallModelCrmData;
                    if (crmData != null)
                    {
                        crmData.OnDialCallEvent += new EventHandler(CallCrmButtonExecutedHanlder);
                        crmData.TriggerStartCall += new CallModelCrmData.StartCall(FindCrmEntitiesCommandExecutedHandler2);
                        crmData.TriggerStartCrmDataCall += new CallModelCrmData.StartCrmDataCall(FindCrmEntitiesCommandExecutedHandler2);
                    }
                }
            }
            catch (Exception ex)
            {
                // When the exception source equals a resolved name and the connection cannot
                // retrieve data, the connection is reset once and checked again. A custom error is
                // shown only if it still fails.
                if (ex.Source == StringResolver.Resolve(-1265900884))
                {
                    // If the connection still works, the failure is reported as a plain search
                    // error below.
                    if (!UIController.Instance.CrmConnection.CanRetrieveData())
                    {
                        UIController.Instance.ManagedConnection.ResetConnection();
                        if (!UIController.Instance.CrmConnection.CanRetrieveData())
                        {
                            ViewModelLocator.MainStatic.ShowException(new CustomException(404, StringResolver.Resolve(-1265900922)));
                        }
                    }
                    else
                    {
                        ViewModelLocator.MainStatic.ShowException(new Exception(StringResolver.Resolve(-1265900902), ex));
                    }
                }
                else
                {
                    ViewModelLocator.MainStatic.ShowException(new Exception(StringResolver.Resolve(-1265900902), ex));
                }
            }

            try
            {
                // CrmFindList and the status are bound to the view, so they are set on the UI
                // thread. A single result also becomes SelectedCallItem there.
                DispatcherHelper.UIDispatcher.BeginInvoke(new ThreadStart(() =>
                {
                    CrmFindList = foundItems;
                    // A null or empty result list shows NoResult; anything else returns the
                    // indicator to idle.
                    if (CrmFindList == null || CrmFindList.Count == 0)
                    {
                        BusyIndicatorTabAreaStatus = StatusEnum.NoResult;
                    }
                    else
                    {
                        BusyIndicatorTabAreaStatus = StatusEnum.IsIdle;
                    }
                }), null);
            }
            catch (Exception ex)
            {
                ViewModelLocator.MainStatic.ShowException(new Exception(StringResolver.Resolve(-1265900934), ex));
            }
        }

        /// <summary>
        /// Start-call path for a CRM result that brings its record. The record is stored as
        /// DialledCallItem before CallCommand runs, so the outgoing call can be tied to it.
        /// </summary>
        private void FindCrmEntitiesCommandExecutedHandler2(String normalizedPhoneNumber, CallModelCrmData crmData)
        {
            DialledCallItem = crmData;
            CallCommand.Execute(normalizedPhoneNumber);
        }

        /// <summary>
        /// Start-call path with a number only. No record is remembered for the outgoing call.
        /// </summary>
        private void FindCrmEntitiesCommandExecutedHandler2(String normalizedPhoneNumber)
        {
            CallCommand.Execute(normalizedPhoneNumber);
        }

        /// <summary>
        /// A CRM result's dial button is routed into CallCrmEntityCommand, so the single or
        /// multiple number logic in CallCrmEntity applies.
        /// </summary>
        private void CallCrmButtonExecutedHanlder(object sender, EventArgs e)
        {
            CallCrmEntityCommand.Execute(sender as CallModelCrmData);
        }

        #endregion "AddressResolutionMethods"

        #region "in-call-DTMF,Hold,Transfer"

        /// <summary>
        /// Sends the digits through the linked plugin data manager. With no manager nothing is
        /// sent, and exceptions are ignored.
        /// </summary>
        private void SendDTMFCommandExecutedHandler(String sendDTMFNumber)
        {
            try
            {
                UIController.Instance.DebugMsgForce("Started SendDTMF with number " + sendDTMFNumber);

                UIController.Instance.LinkedPluginDataManager?.SendDTMF(sendDTMFNumber);
            }
            catch
            {
                //ignore
            }
        }

        /// <summary>
        /// Transfers the call through the linked plugin data manager. With no manager nothing
        /// happens, and exceptions are ignored.
        /// </summary>
        private void TransferCallItemCommandExecutedHandler(String transferNumber)
        {
            try
            {
                UIController.Instance.DebugMsgForce("Started Transfer to number " + transferNumber);

                UIController.Instance.LinkedPluginDataManager?.Transfer(transferNumber);
            }
            catch
            {
                //ignore
            }
        }

        /// <summary>
        /// An empty number refuses quietly. A missing active call refuses and tells the default
        /// plugin why. An exception refuses with the exception message.
        /// </summary>
        private Boolean CanExecuteSendTransferCommand(String transferNumber)
        {
            try
            {
                if (string.IsNullOrEmpty(transferNumber) == true)
                {
                    return false;
                }
                if (UIController.Instance.LinkedPluginDataManager != null && UIController.Instance.LinkedPluginDataManager.ActiveCall != null)
                {
                    return true;
                }
                else
                {
                    UIController.Instance.OnPluginNotify(UIController.Instance.PluginManager.DefaultPlugin, StringResolver.Resolve(-1265899888), true);
                    return false;
                }
            }
            catch (Exception ex)
            {
                UIController.Instance.OnPluginNotify(UIController.Instance.PluginManager.DefaultPlugin, StringResolver.Resolve(-1265899905) + ex.Message, false);
                return false;
            }
        }

        /// <summary>
        /// An empty number, no active call, or a digit budget that would be exceeded refuses the
        /// command and tells the default plugin why. A DTMF_MaxLength of -1 means no limit.
        /// </summary>
        private Boolean CanExecuteSendDTMFCommand(String sendDTMFNumber)
        {
            try
            {
                if (string.IsNullOrEmpty(sendDTMFNumber) == true)
                {
                    UIController.Instance.OnPluginNotify(UIController.Instance.PluginManager.DefaultPlugin, StringResolver.Resolve(-1265899967), true);
                    return false;
                }
                if (UIController.Instance.LinkedPluginDataManager != null && UIController.Instance.LinkedPluginDataManager.ActiveCall != null)
                {
                    // The check counts the digits about to be sent. Example: with max 10 and 7
                    // already sent, 123 is allowed because it totals exactly 10, and 1234 is
                    // refused because it totals 11.
                    if (ServerSettingsController.Instance.DTMF_MaxLength == -1 || UIController.Instance.LinkedPluginDataManager.ActiveCall.SendedDTMFdigits + sendDTMFNumber.Length <= ServerSettingsController.Instance.DTMF_MaxLength)
                    {
                        return true;
                    }
                }
                UIController.Instance.OnPluginNotify(UIController.Instance.PluginManager.DefaultPlugin, StringResolver.Resolve(-1265899983), true);
                return false;
            }
            catch (Exception ex)
            {
                UIController.Instance.OnPluginNotify(UIController.Instance.PluginManager.DefaultPlugin, StringResolver.Resolve(-1265899905) + ex.Message, false);
                return false;
            }
        }

        #endregion

        #region "Lightweighted Methods"
        // Here the methods needed to reduce the code at the files but also at the main methods.


        #region "UpdateFilterMethods"

        /// <summary>
        /// Refreshes the views of the answered and missed calls
        /// </summary>
        /// <param name="call"></param>
        private void UpdateFilterOnAddedCallitem(CallModelPluginData call)
        {
            // Only the view whose filter accepts the call is refreshed. The dialled view is not
            // refreshed here.
            if(call.ArchivedCallState == CallModelPluginData.ArchivedCallStatesEnum.AcceptedCall && call.CallDirection == CallModelPluginData.CallDirectionEnum.Incoming)
            {
                CallItemsAnswered.View.Refresh();
            }
            else if(call.ArchivedCallState == CallModelPluginData.ArchivedCallStatesEnum.MissedCall && call.CallDirection == CallModelPluginData.CallDirectionEnum.Incoming)
            {
                CallItemsMissed.View.Refresh();
            }
        }

        #endregion "UpdateFilterMethods"

        #region "DisplayHandler"

        /// <summary>
        /// Updates the call state properties of the outgoing call
        /// and checks/updates the visual state
        /// </summary>
        /// <param name="call"></param>
        private void UpdateLastOutgoingCallProperties(CallModelPluginData call)
        {
            // Despite its name this handles every call direction. It maps the call's CallState
            // onto IsCallConnected, the offering slot and flag, and the dialling slot. Each setter
            // that changes recomputes HasActiveCall and the visual state.
            if (call.CallState == CallModelPluginData.CallStateEnum.Connected)
            {
                IsCallConnected = true;
            }

            // A disconnected call has its DTMF, transfer and drop handlers removed, so buttons on
            // a finished call item no longer act on the line.
            if (call.CallState == CallModelPluginData.CallStateEnum.Disconnected)
            {
                    IsCallConnected = false;

                call.OnDTMFEvent -= call._OnDTMFEventHandler;
                call.OnTransferCallEvent -= call._OnTransferCallEventHandler;
                call.OnDropCallEvent -= call._OnDropCallEventHandler;
            }

            // Example: a call going from Offering to Connected first fills the offering slot. Once
            // Connected, the offering flag drops and IsCallConnected becomes true. The slot
            // survives only if CRM matches exist.
            if (call.CallState == CallModelPluginData.CallStateEnum.Offering)
            {
                OfferingCallItem = call;
                IsCallConnected = false;
                IsCallOffering = true;
            }
            else
            {
                // The slot is emptied only when the offering call has no CRM matches. When matches
                // exist it stays, so the incoming resolve prompt keeps its data.
                if (OfferingCallItem != null)
                {
                    if (OfferingCallItem.CallModelDataList == null || OfferingCallItem.CallModelDataList.Count == 0)
                    {
                        OfferingCallItem = null;
                    }
                }
                IsCallOffering = false;
            }

            // Any other state empties the dialling slot, so it holds a call only while that call
            // is InProgress.
            if (call.CallState == CallModelPluginData.CallStateEnum.InProgress)
            {
                DiallingCallItem = call;
                IsCallConnected = false;
            }
            else
            {
                DiallingCallItem = null;
            }
        }

        /// <summary>
        /// Updates the call state properties of the outgoing announced call
        /// and checks/updates the visual state
        /// </summary>
        /// <param name="call"></param>
        private void UpdateLastOutgoingAnnounceCallProperties(CallModelPluginData call)
        {
            // Announced calls only affect the connected flag and the dialling slot. The offering
            // flag is forced off and the call's handlers are not touched.
            if (call.CallState == CallModelPluginData.CallStateEnum.Connected)
            {
                IsCallConnected = true;
            }

            if (call.CallState == CallModelPluginData.CallStateEnum.Disconnected)
            {
                    IsCallConnected = false;
            }

            // An announced call never counts as offering, even when its state is Offering.
            IsCallOffering = false;

            if (call.CallState == CallModelPluginData.CallStateEnum.InProgress)
            {
                DiallingCallItem = call;
                IsCallConnected = false;
            }
            else
            {
                DiallingCallItem = null;
            }
        }

        /// <summary>
        /// Shows the resolving state if several CRM records were found for the call
        /// </summary>
        /// <param name="call"></param>
        private void UpdateCrmResolveVisualState(CallModelPluginData call)
        {
            // Runs when the CRM match list of a call changes. A call with no matches changes
            // nothing.
            if (call.CallModelDataList != null && call.CallModelDataList.Count > 0)
            {
                // Incoming calls show the incoming resolve state while offering. After that, the
                // general resolve state shows only for a call that is not Disconnected and has
                // more than one match.
                if (call.CallDirection == CallModelPluginData.CallDirectionEnum.Incoming)
                {
                    if (IsCallOffering == true)
                    {
                        VisualStateBalloonContent = VisualStateGroupBalloonContentEnum.IncomingCallResolveCrmFoundsState;
                    }
                    else if (call.CallState != CallModelPluginData.CallStateEnum.Disconnected && call.CallModelDataList != null && call.CallModelDataList.Count > 1)
                    {
                        // Outgoing calls first try to pick a record from DialledCallItem before
                        // prompting.
                        VisualStateBalloonContent = VisualStateGroupBalloonContentEnum.CallResolveCrmFoundsState;
                    }
                }
                else if (call.CallDirection == CallModelPluginData.CallDirectionEnum.Outgoing)
                {
                    // DialledCallItem is used once and then cleared, so it applies only to the
                    // first outgoing call that reports matches after the dial.
                    if (DialledCallItem != null)
                    {
                        // When the dialled item is itself a call, its assigned record is copied
                        // over as it stands.
                        CallModelPluginData dialledPluginData = DialledCallItem as CallModelPluginData;
                        if (dialledPluginData != null)
                        {
                            call.AssignedData = dialledPluginData.AssignedData;
                        }
                        else
                        {
                            // Otherwise the matches are searched by ID. Example: a dialled contact
                            // with ID X and matches X and Y assigns X, and no prompt appears.
                            CallModelBase dialledItem = DialledCallItem;
                            if (dialledItem != null)
                            {
                                foreach (CallModelBase crmItem in call.CallModelDataList)
                                {
                                    if (crmItem.ID == dialledItem.ID)
                                    {
                                        call.AssignedData = crmItem;
                                        break;
                                    }
                                }
                            }
                        }
                        // Cleared whether or not a match was found.
                        DialledCallItem = null;
                    }

                    // The prompt appears only for an unassigned call with at least two matches.
                    // One unassigned match is left without a prompt.
                    if (call.AssignedData == null && call.CallModelDataList.Count > 1)
                    {
                        CallItemToResolve = call;
                        VisualStateBalloonContent = VisualStateGroupBalloonContentEnum.OutgoingCallResolveCrmFoundsState;
                    }
                }
            }
        }

        /// <summary>
        /// Checks and updates the Visualstate
        /// </summary>
        public void CheckVisualState()
        {
            // Rebuilds both states from scratch on every call, so any content state set elsewhere,
            // such as a selection or resolve state, goes back to default unless one of the
            // conditions below holds.
            VisualStateGroupBalloonContentEnum visualStateBalloonContent = VisualStateGroupBalloonContentEnum.DefaultState;
            VisualStateGroupActiveCallEnum visualStateActiveCall = VisualStateGroupActiveCallEnum.InActiveCallViewState;

            // Offering wins over active. An offering call shows the offering states even if
            // another call is active.
            if (IsCallOffering == true)
            {
                visualStateBalloonContent = VisualStateGroupBalloonContentEnum.OfferingCallState;
                visualStateActiveCall = VisualStateGroupActiveCallEnum.IsOfferingCallViewState;
            }
            else if (HasActiveCall == true)
            {
                visualStateActiveCall = VisualStateGroupActiveCallEnum.IsActiveCallViewState;
            }

            // An unassigned offering call with two or more matches replaces the content state with
            // the incoming resolve state, whatever the flags above set.
            if (OfferingCallItem != null && OfferingCallItem.AssignedData == null && OfferingCallItem.CallModelDataList != null && OfferingCallItem.CallModelDataList.Count > 1)
            {
                visualStateBalloonContent = VisualStateGroupBalloonContentEnum.IncomingCallResolveCrmFoundsState;
            }

            // The active-call group is written before the content group, so bindings see the call
            // state change first.
            VisualStateActiveCall = visualStateActiveCall;
            VisualStateBalloonContent = visualStateBalloonContent;
        }

        private void UpdateHasActiveCall()
        {
            // Any one of the three slots counts as an active call. For example, a ringing incoming
            // call alone makes HasActiveCall true.
            if (ActiveCallItem != null || OfferingCallItem != null || DiallingCallItem != null)
            {
                HasActiveCall = true;
            }
            else
            {
                HasActiveCall = false;
            }
        }

        protected void OnPropertyChanged(string name)
        {
            // Raises on the calling thread. The search results and the queued dial reach these
            // setters through the UI dispatcher.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Updates the visual state
        /// </summary>
        /// <param name="callModel"></param>
        private void UpdateVisualState(CallModelPluginData callModel)
        {
            // Runs when a call's assigned record changes and when a call is added. An active call
            // fills the active slot, and with OCE restrictions it also forces HasActiveCall and
            // the DTMF flag on.
            if (callModel.ActualCallState == CallModelPluginData.ActualCallStateEnum.IsActive)
            {
                ActiveCallItem = callModel;

                // CanSendDTMF_OCE is written only to raise its notice; the getter still computes
                // the real answer from the live call.
                if (ServerSettingsController.Instance.OCErestrictions == true)
                {
                    HasActiveCall = true;
                    CanSendDTMF_OCE = true;
                }
            }
            else
            {
                // For a call still offering, the offering slot and HasActiveCall are reset and the
                // announced mark is cleared. HasActiveCall is recomputed when ActiveCallItem is
                // set below.
                if (callModel.CallState == CallModelPluginData.CallStateEnum.Offering)
                {
                    OfferingCallItem = null;
                    HasActiveCall = false;
                    if (callModel.IsAnnouncedCall == true)
                    {
                        callModel.IsAnnouncedCall = false;
                    }
                }


                // Any call that is not active empties the active slot, which recomputes
                // HasActiveCall from the other two slots.
                ActiveCallItem = null;

                if (ServerSettingsController.Instance.OCErestrictions == true && callModel.CallState == CallModelPluginData.CallStateEnum.Offering)
                {
                    CanSendDTMF_OCE = false;
                }
            }
        }

        #endregion "DisplayHandler"

        /// <summary>
        /// Executes Methods based on happened PropertyChange
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            // Every added call item sends its changes here. The property name decides which update
            // runs.
            CallModelPluginData callModel = sender as CallModelPluginData;

            string txt = e.PropertyName;

            switch (txt)
            {
                // A state change re-maps the slots and flags.
                case "CallState":
                    UpdateLastOutgoingCallProperties(callModel);
                    break;
                // New CRM data can change whether the call counts as active, so the active slot is
                // re-evaluated.
                case "AssignedData":
                    UpdateVisualState(callModel);
                    break;
                // The initial state is handled once the call's history category is known. This
                // refreshes the answered or missed view and flags missed calls.
                case "InitialCallState":
                    // Only an offering call refreshes its filtered view. An offering call that is
                    // not an incoming missed call also restarts the auto-close timer.
                    if (callModel.CallState == CallModelPluginData.CallStateEnum.Offering)
                    {
                        UpdateFilterOnAddedCallitem(callModel);

                        if (!(callModel.ArchivedCallState == CallModelPluginData.ArchivedCallStatesEnum.MissedCall && callModel.CallDirection == CallModelPluginData.CallDirectionEnum.Incoming))
                        {
                            TriggerResetAutoCloseTimer();
                        }
                    }

                    // Incoming missed calls are flagged. Unless announced, they ask listeners to
                    // show the missed tab. Example: an unanswered ringing call archived as missed
                    // opens the missed tab; an announced one does not.
                    if (callModel.ArchivedCallState == CallModelPluginData.ArchivedCallStatesEnum.MissedCall && callModel.CallDirection == CallModelPluginData.CallDirectionEnum.Incoming)
                    {
                        callModel.IsActiveMissedCall = true;

                        if (callModel.IsAnnouncedCall == false && ShowMissedTab != null)
                        {
                            ShowMissedTab(callModel);
                        }
                    }
                    break;
                default:
                    // The two remaining names are resolved strings compared at runtime. One
                    // re-checks the CRM resolve state; the other is raised again on this view
                    // model, so bindings to that name update.
                    if (txt == StringResolver.Resolve(-1265900065))
                    {
                        UpdateCrmResolveVisualState(callModel);
                    }
                    else if (txt == StringResolver.Resolve(-1265900160))
                    {
                        OnPropertyChanged(txt);
                    }
                    break;
            }
        }

        /// <summary>
        /// Ends/Reset the AutoClose-Timer
        /// </summary>
        private void TriggerResetAutoCloseTimer()
        {
            // Does nothing until a timer is assigned. Marks the timer as not stopped by hand.
            if (AutoCloseTimer != null)
            {
                AutoCloseTimerIsManualyStopped = false;
                // While the pointer is over the balloon the timer is not started. The IsMouseOver
                // setter restarts it when the pointer leaves.
                if (IsMouseOver == false)
                {
                    AutoCloseTimer.Start();
                }
            }
        }

        #endregion "Lightweighted Methods"

        #endregion "Methods"
    }
}
