using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Messaging;
using ALVORIA.CrmDataProvider.PerfectCoding;
using NorreVio.Classes;
using NorreVio.Classes.ModelPDL;
using NorreVio.Controller;
using NorreVio.DAL;
using NorreVio.Helper;
using NorreVio.Models;
using NorreVio.ViewModel;

namespace CTIWPFControls.ViewModel
{
    public partial class PDPreviewItem : ViewModels.BaseViewModel
    {
        /// <summary>
        /// When false, the outcome commands store the typed text through SaveTextCommand, provided
        /// it changed, instead of asking the web control to save.
        /// </summary>
        private bool allowCrmInteraction;
        private double chosenWidth;
        /// <summary>
        /// The call this item has claimed and works on. The Finished state, the Connected timer and
        /// most command handlers dereference it directly, so they require it to be set.
        /// </summary>
        private PlannedPhoneCall claimedPhoneCall;
        /// <summary>
        /// A call already claimed ahead of time by the task that the ClaimedPhoneCall setter
        /// queues. ProceedToNextCall promotes it instead of running a new claim pass.
        /// </summary>
        private PlannedPhoneCall potentiallyClaimedPhoneCall;
        private bool ctiEnabled;
        private string description;
        /// <summary>
        /// Backing field of DialerState. The timer handlers read it directly, and ResetState and
        /// the PDLChanged branch write fields directly, which bypasses the setter's IsListAttached
        /// gate and the per-state side effects.
        /// </summary>
        private DialerStateEnum dialerState;
        private string inputTextBox;
        private bool inputTextBoxChanged;
        private bool isAutoSchedule;
        /// <summary>
        /// Until this is true the DialerState setter drops every assignment, so no state branch
        /// runs for a list that is not attached. OnNewActiveCallCreated checks it as well.
        /// </summary>
        private bool isListAttached;
        private bool isPaused;
        private bool itemExtended;
        private PDList myPDList;
        private bool pausePossible;
        /// <summary>
        /// Seconds counted during the current pause. PauseTimerTimer adds one per tick, and leaving
        /// the pause resets it to 0.
        /// </summary>
        private int pauseTimer;
        private string pdlListChangeText;
        private bool pdlListIsChanged;
        /// <summary>
        /// Post-processing seconds: the countdown start in auto mode and the count-up limit in
        /// manual mode.
        /// </summary>
        private int postProcessingTime;
        /// <summary>
        /// Pre-call seconds: the Autocalling countdown start and the Precalling count-up limit.
        /// </summary>
        private int preProcessingTime;
        private bool preventIncoming_;
        private bool preventOutgoing_;
        private bool section1And3Hide;
        private bool rescheduleAvailable;
        private int statisticCallsClaimed;
        private int statisticCallsLeft;
        private int statisticCallsProcessed;
        private int statisticCallsRescheduled;
        private int statisticCallsFailed;
        private int statisticCallsSuccessful;
        private int statisticTotalCalls;
        /// <summary>
        /// Manual post-processing count-up in seconds. The Postprocessing state resets it to 0
        /// before the timer starts.
        /// </summary>
        private int timeAfterCall;
        /// <summary>
        /// Manual Precalling count-up in seconds. Precalling resets it to 0 on entry.
        /// </summary>
        private int timeBeforeCall;
        private double timeDuration;
        /// <summary>
        /// Auto-mode countdown to dialing. The Autocalling timer acts only when it reaches exactly
        /// 0.
        /// </summary>
        private int timeLeftToCall;
        private bool timeLeftToCallNeedToBlink;
        /// <summary>
        /// Auto-mode post-processing countdown. StartAutoPostprocessingTimer acts only when it
        /// reaches exactly 0.
        /// </summary>
        private int timeLeftToProcess;
        private bool timeLeftToProcessNeedToBlink;
        /// <summary>
        /// One timer per item, reused for every pause. IsPaused attaches and detaches its Tick
        /// handler and starts and stops it.
        /// </summary>
        private DispatcherTimer pauseTimerTimer;
        private bool expanderOpen;
        private DateTime nextPossibleCall;
        private int numberOfProcessedCalls;
        private bool webControlVisible;
        /// <summary>
        /// The CTI call that appeared after this item dialed. OnNewActiveCallCreated sets it and
        /// OnDialedCallStateChanged clears it on disconnect.
        /// </summary>
        private CTICallItem dialedcall_;
        private SourceDomain origin_;
        /// <summary>
        /// While true, CanExecuteNextCallCommand and CanExecuteSkipCallCommand both return false.
        /// </summary>
        public bool _nextCallCommandClicked;
        /// <summary>
        /// Whether the claimed call has something to dial. CanExecutePDLCallCommand returns it
        /// after recomputing it.
        /// </summary>
        private bool dialingPossible;
        /// <summary>
        /// When false, GetPDListStatisticsAsync skips its query and the counters keep their last
        /// values.
        /// </summary>
        private bool statisticsModeOn;

        /// <summary>
        /// Sets the same defaults as the PDList constructor but binds no list and does not
        /// subscribe to PDLListChanged. It also leaves the pause timer interval at
        /// DispatcherTimer's default and does not set dialerState, so the enum's default value
        /// stays.
        /// </summary>
        public PDPreviewItem()
        {
            this.description = string.Empty;
            this.inputTextBox = string.Empty;
            this.myPDList = new PDList();
            this.pausePossible = true;
            this.pdlListChangeText = string.Empty;
            this.postProcessingTime = 30;
            this.preProcessingTime = 30;
            this.rescheduleAvailable = true;
            // -1 is also what GetPDListStatisticsAsync publishes when no call states come back, so
            // a count of -1 means no data. NumberOfProcessedCalls is derived from these counters.
            this.statisticCallsClaimed = -1;
            this.statisticCallsLeft = -1;
            this.statisticCallsProcessed = -1;
            this.statisticCallsRescheduled = -1;
            this.statisticCallsFailed = -1;
            this.statisticCallsSuccessful = -1;
            this.statisticTotalCalls = -1;
            this.pauseTimerTimer = new System.Windows.Threading.DispatcherTimer();
            // DateTime.MinValue moved forward by 992 years. GetPDListStatisticsAsync later
            // replaces it with the queried value, or with DateTime.MinValue when its query yields
            // nothing.
            this.NextPossibleCall = DateTime.MinValue.AddYears(992);
            this.webControlVisible = true;
            this.statisticsModeOn = true;
        }

        /// <summary>
        /// Static, so every PDPreviewItem shares this one lock. Only OnCallRescheduleCommand takes
        /// it, around clearing rescheduleAvailable and registering for the date message.
        /// </summary>
        private static readonly object syncLockItem = new object();

        /// <summary>
        /// Builds the view model for one PDList. It copies the list's origin, scheduling mode, CRM
        /// interaction flag and pre- and post-processing seconds, starts a statistics query, and
        /// subscribes to list changes.
        /// </summary>
        public PDPreviewItem(PDList item)
        {
            this.description = string.Empty;
            this.inputTextBox = string.Empty;
            this.myPDList = new PDList();
            this.pausePossible = true;
            this.pdlListChangeText = string.Empty;
            this.postProcessingTime = 30;
            this.preProcessingTime = 30;
            this.rescheduleAvailable = true;
            this.statisticCallsClaimed = -1;
            this.statisticCallsLeft = -1;
            this.statisticCallsProcessed = -1;
            this.statisticCallsRescheduled = -1;
            this.statisticCallsFailed = -1;
            this.statisticCallsSuccessful = -1;
            this.statisticTotalCalls = -1;
            this.pauseTimerTimer = new System.Windows.Threading.DispatcherTimer();
            this.NextPossibleCall = DateTime.MinValue.AddYears(992);
            this.webControlVisible = true;
            this.statisticsModeOn = true;
            // Origin is set before the statistics query below, because GetPDListStatisticsAsync
            // picks its PredictiveDialer queries by Origin.
            this.Origin = item.Origin;
            this.MyPDList = item;
            // Written to the field directly. The DialerState setter would drop the value here
            // because IsListAttached is still false.
            this.dialerState = DialerStateEnum.Idle;
            // The setters below raise change notifications, but only when the values differ from
            // the defaults above.
            this.IsAutoSchedule = item.IsAutoSchedule;
            this.AllowCrmInteraction = item.AllowCrmInteractions;
            this.PreProcessingTime = item.PreprocessingSeconds;
            this.PostProcessingTime = item.PostprocessingSeconds;
            // One-second ticks make PauseTimer count seconds for PauseTimerDisplay.
            this.pauseTimerTimer.Interval = TimeSpan.FromMilliseconds(1000);
            this.Description = item.Description;
            // Read into the field, so the ChosenWidth setter does not write the same value
            // straight back to the registry.
            this.chosenWidth = RegistryController.Instance.PdlDescriptWidth;
            // Runs on a BackgroundWorker, so the counters stay at -1 until its completion handler
            // runs on the UI thread.
            this.GetPDListStatisticsAsync();
            // OnPdlListChanged receives every modify or remove notification for PDLists and
            // filters them by this list's ID.
            UIController.Instance.PDLListChanged += new UIController.PDLListChangedEvent(this.OnPdlListChanged);
        }

        /// <summary>
        /// Passed through from the wrapped list on every read.
        /// OpenListContainerCommandExecutionBlock opens this URL.
        /// </summary>
        public string ActivityCampaignUrl
        {
            get
            {
                return myPDList.ActivityCampaignUrl;
            }
        }

        public bool AllowCrmInteraction
        {
            // Copied from PDList.AllowCrmInteractions in the constructor. The three outcome
            // command blocks consult it before saving.
            get
            {
                return this.allowCrmInteraction;
            }

            set
            {
                if (this.allowCrmInteraction != value)
                {
                    this.allowCrmInteraction = value;
                    this.OnPropertyChanged(() => this.AllowCrmInteraction);
                }
            }
        }

        public CTICallItem dialedcall
        {
            // The CTI call linked to this item. OnDialedCallStateChanged reads it to remove its
            // own subscription.
            get { return this.dialedcall_; }
            set
            {
                this.dialedcall_ = value;
            }
        }
        public int AllPlannedCalls
        {
            // Read through from the wrapped PDList each time, so it always reflects the list's
            // current value.
            get
            {
                return myPDList.AllPlannedCalls;
            }

            set
            {
            }
        }

        public double ChosenWidth
        {
            // A change is also stored in RegistryController.PdlDescriptWidth, which the PDList
            // constructor reads for every new item.
            get
            {
                return this.chosenWidth;
            }

            set
            {
                if (this.chosenWidth != value)
                {
                    this.chosenWidth = value;
                    this.OnPropertyChanged(() => this.ChosenWidth);
                    RegistryController.Instance.PdlDescriptWidth = value;
                }
            }
        }

        public PlannedPhoneCall ClaimedPhoneCall
        {
            get
            {
                return this.claimedPhoneCall;
            }

            // A new call marks dialing as possible right away, then queues a task that prefetches
            // the following call and verifies that this client really holds the claim.
            set
            {
                if (this.claimedPhoneCall != value)
                {
                    this.claimedPhoneCall = value;
                    // Set optimistically. The queued task lowers it again if the claim belongs to
                    // another agent, and CheckDialingPossibility may also lower it.
                    DialingPossible = true;
                    this.OnPropertyChanged(() => this.ClaimedPhoneCall);
                    // A null assignment, as Start makes first, only clears the call. No prefetch
                    // or claim check is queued.
                    if (value != null)
                    {
                        // TaskScheduler.FromCurrentSynchronizationContext runs the task on the
                        // setter's synchronization context, which is the WPF dispatcher when
                        // called from the UI. The prefetch and the notification therefore run on
                        // the UI thread after the setter returns. Called from a thread without a
                        // synchronization context, the scheduler call throws.
                        Task.Factory.StartNew(() =>
                            {
                                // Claims the following call in advance, so ProceedToNextCall can
                                // switch without waiting for CRM. When the list has nothing left,
                                // this becomes null.
                                this.PotentiallyClaimedPhoneCall = GetNextCall();
                                // Reads back who claimed the call last, because another agent may
                                // have claimed the same record between the claim and now.
                                if (!PredictiveDialer.IsLastClaimFromMe(value.PhoneCallID))
                                {
                                    this.DialingPossible = false;
                                    // The German text tells the user that another agent already
                                    // handled this number. No dialing happens for it, and the next
                                    // entry follows once the selected task is closed.
                                    ViewModelLocator.MainStatic.ShowUserNotify(
                                    "Eintrag für " + value.PhoneNumber +
                                    " wurde bereits von einem anderen Bearbeiter abgearbeitet.\r\nDie Klingeltonwahl wird daher nicht vorgenommen und nach Schließen der ausgewählten Aufgabe wird der nächste Eintrag bearbeitet.", "Anruf konnte nicht gestartet werden.", true);
                                }
                            }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
                    }
                }
            }
        }

        public PlannedPhoneCall PotentiallyClaimedPhoneCall
        {
            get
            {
                return this.potentiallyClaimedPhoneCall;
            }

            // Raises no change notification; only ProceedToNextCall reads this value.
            set
            {
                if (this.potentiallyClaimedPhoneCall != value)
                {
                    this.potentiallyClaimedPhoneCall = value;
                }
            }
        }

        public bool CtiEnabled
        {
            get
            {
                return this.ctiEnabled;
            }

            set
            {
                this.ctiEnabled = value;
            }
        }

        public SourceDomain Origin
        {
            // Selects which PredictiveDialer queries GetNextCall and GetPDListStatisticsAsync use.
            // Any value other than PowerDialerList or PowerdialerCampaign makes both skip their
            // query, so no call is claimed and the counters stay at -1.
            get { return this.origin_; }
            set
            {
                this.origin_ = value;
            }
        }

        /// <summary>
        /// Copied from PDList.Description in the constructor. HasDescription is derived from it.
        /// </summary>
        public string Description
        {
            get
            {
                return description;
            }

            set
            {
                if (this.description != value)
                {
                    this.description = value;
                    this.OnPropertyChanged(() => this.Description);
                }
            }
        }

        public bool ExpanderOpen
        {
            get
            {
                return this.expanderOpen;
            }

            // Changes are also written to RegistryController.PdlExpanderOpen.
            set
            {
                if (this.expanderOpen != value)
                {
                    this.expanderOpen = value;
                    this.OnPropertyChanged(() => this.ExpanderOpen);
                    RegistryController.Instance.PdlExpanderOpen = value;

                }
            }
        }

        public bool HasDescription
        {
            // IsNullOrWhiteSpace already covers null and empty, so null, "" and "   " all give
            // false, and any visible character gives true.
            get
            {
                if (string.IsNullOrEmpty(this.Description) || string.IsNullOrWhiteSpace(this.Description))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        public string InputTextBox
        {
            get
            {
                return this.inputTextBox;
            }

            // Holds the text that SaveTextCommandExecutionBlock writes as the phone call's
            // description.
            set
            {
                if (this.inputTextBox != value)
                {
                    this.inputTextBox = value;
                    this.OnPropertyChanged(() => this.InputTextBox);
                }
            }
        }

        public bool InputTextBoxChanged
        {
            get
            {
                return this.inputTextBoxChanged;
            }

            // The only condition CanExecuteSaveTextCommand checks. SaveTextCommandExecutionBlock
            // clears it before writing.
            set
            {
                if (this.inputTextBoxChanged != value)
                {
                    this.inputTextBoxChanged = value;
                    this.OnPropertyChanged(() => this.InputTextBoxChanged);
                }
            }
        }

        public bool IsAutoSchedule
        {
            get
            {
                return this.isAutoSchedule;
            }

            // Switches the whole flow between countdowns (auto) and count-ups (manual). Start,
            // ProceedToNextCall, the Postprocessing state, both save-time methods and the display
            // properties all branch on it.
            set
            {
                if (this.isAutoSchedule != value)
                {
                    this.isAutoSchedule = value;
                    this.OnPropertyChanged(() => this.IsAutoSchedule);
                }
            }
        }

        public bool IsListAttached
        {
            get
            {
                return this.isListAttached;
            }

            // Gates the DialerState setter and OnNewActiveCallCreated. While false, neither state
            // changes nor CTI calls reach this item.
            set
            {
                if (this.isListAttached != value)
                {
                    this.isListAttached = value;
                    this.OnPropertyChanged(() => this.IsListAttached);
                }
            }
        }
        public bool NextCallCommandClicked
        {
            get
            {
                return this._nextCallCommandClicked;
            }

            // Set by the next-call and skip commands. Start clears it, and ProceedToNextCall
            // clears it once a call is found. When no call is left it stays set, so both commands
            // remain disabled until Start runs again.
            set
            {
                if (this._nextCallCommandClicked != value)
                {
                    this._nextCallCommandClicked = value;
                    this.OnPropertyChanged(() => this.NextCallCommandClicked);
                }
            }
        }

        public bool IsPaused
        {
            get
            {
                return this.isPaused;
            }

            // Pausing does not stop the state timers by itself. Precalling skips its ticks while
            // paused, the Autocalling countdown keeps running and only its move to Precalling is
            // held back, and the outcome and call commands refuse to execute.
            set
            {
                if (this.isPaused != value)
                {
                    this.isPaused = value;
                    // The display is refreshed first, because PauseTimerDisplay returns an empty
                    // string while not paused.
                    if (isPaused)
                    {
                        this.OnPropertyChanged(() => this.PauseTimerDisplay);
                        // Removing before adding keeps exactly one handler attached, so a repeated
                        // pause never counts two seconds per tick.
                        this.pauseTimerTimer.Tick -= this.PauseTimerTimer;
                        this.pauseTimerTimer.Tick += this.PauseTimerTimer;
                        this.pauseTimerTimer.Start();
                    }
                    else
                    {
                        this.pauseTimerTimer.Tick -= this.PauseTimerTimer;
                        this.pauseTimerTimer.Stop();
                        // Resets the counter, so the next pause starts again at 00:00. The display
                        // is already empty at this point because the field reads false.
                        this.PauseTimer = 0;
                    }
                    // Announced last, after the pause timer has been started or stopped.
                    this.OnPropertyChanged(() => this.IsPaused);
                }
            }
        }

        /// <summary>
        /// Indicates, whether a planned phone call item of the pdlist item view model 
        /// is extended to full size
        /// </summary>
        public bool ItemExtended
        {
            get
            {
                return this.itemExtended;
            }

            set
            {
                if (this.itemExtended != value)
                {
                    this.itemExtended = value;
                    this.OnPropertyChanged(() => this.ItemExtended);
                }
            }
        }

        public PDList MyPDList
        {
            // Replacing the list raises only MyPDList. Derived properties such as Owner,
            // PdListName, AllPlannedCalls and the campaign URLs are not re-announced.
            get
            {
                return this.myPDList;
            }

            set
            {
                if (this.myPDList != value)
                {
                    this.myPDList = value;
                    this.OnPropertyChanged(() => this.MyPDList);
                }
            }
        }

        public DateTime NextPossibleCall
        {
            // Filled by the statistics query with the first possible call time that
            // PredictiveDialer reports for this list's origin.
            get
            {
                return this.nextPossibleCall;
            }

            set
            {
                if (this.nextPossibleCall != value)
                {
                    this.nextPossibleCall = value;
                    this.OnPropertyChanged(() => this.NextPossibleCall);
                }
            }
        }

        public int NumberOfProcessedCalls
        {
            // Derived on every read as total minus left. For example, 40 total and 25 left give
            // 15, and both still at -1 give 0.
            get
            {
                return this.StatisticTotalCalls - StatisticCallsLeft;
            }

            set
            {
                if (this.numberOfProcessedCalls != value)
                {
                    this.numberOfProcessedCalls = value;
                    this.OnPropertyChanged(() => this.NumberOfProcessedCalls);
                }
            }
        }

        public string Owner
        {
            // Reads and writes through to the wrapped PDList, so a change lands on the shared list
            // object itself.
            get
            {
                return this.myPDList.Owner;
            }

            set
            {
                if (this.myPDList.Owner != value)
                {
                    this.myPDList.Owner = value;
                    this.OnPropertyChanged(() => this.Owner);
                }
            }
        }

        public bool DialingPossible
        {
            get
            {
                return this.dialingPossible;
            }

            // Written by the ClaimedPhoneCall setter, its queued task, CheckDialingPossibility and
            // PhoneNumberChanged. CanExecutePDLCallCommand returns it.
            set
            {
                if (this.dialingPossible != value)
                {
                    this.dialingPossible = value;
                    this.OnPropertyChanged(() => this.DialingPossible);
                }
            }
        }

        public bool PausePossible
        {
            get
            {
                return this.pausePossible;
            }

            // Written as a side effect of CanExecutePauseCommand, and set to false by the
            // PDLChanged state.
            set
            {
                if (this.pausePossible != value)
                {
                    this.pausePossible = value;
                    this.OnPropertyChanged(() => this.PausePossible);
                }
            }
        }

        /// <summary>
        /// Gets or sets the pause timer.
        /// </summary>
        /// <value>
        /// The pause timer.
        /// </value>
        public int PauseTimer
        {
            get
            {
                return this.pauseTimer;
            }

            // A change announces PauseTimerDisplay only; the number itself is never announced.
            set
            {
                if (this.pauseTimer != value)
                {
                    this.pauseTimer = value;
                    this.OnPropertyChanged(() => this.PauseTimerDisplay);
                }
            }
        }

        /// <summary>
        /// Gets or sets the pause timer string Display.
        /// </summary>
        /// <value>
        /// The pause timer string Display.
        /// </value>
        public string PauseTimerDisplay
        {
            // Formats the pause seconds by adding them to DateTime(1,1,1) and printing the time of
            // day. 75 gives "01:15". From 3600 on the hour is included, so 3725 gives "01:02:05".
            // hh is the 12-hour specifier, and days are not shown.
            get
            {
                if (!this.IsPaused)
                {
                    return string.Empty;
                }

                string StringDateFormat = @"mm\:ss";
                if (this.pauseTimer >= 3600)
                {
                    StringDateFormat = @"hh\:mm\:ss";
                }

                // Negative counts show nothing, since AddSeconds with a negative value from
                // DateTime(1,1,1) would throw ArgumentOutOfRangeException.
                if (this.pauseTimer < 0)
                {
                    return string.Empty;
                }

                DateTime date1 = new DateTime(1, 1, 1);
                date1 = date1.AddSeconds(this.pauseTimer);

                return date1.ToString(StringDateFormat);
            }
        }

        public string PdListName
        {
            get
            {
                // Null-safe on read. The setter writes into the list object without a null check
                // and always raises a change, even for the same value.
                return this.myPDList != null ? this.myPDList.PdListName : string.Empty;
            }

            set
            {
                this.myPDList.PdListName = value;
                this.OnPropertyChanged(() => this.PdListName);
            }
        }

        public string PdlListChangeText
        {
            get
            {
                return this.pdlListChangeText;
            }

            // Set by OnPdlListChanged, in German or English depending on the current thread
            // culture. Raised on every assignment.
            set
            {
                this.pdlListChangeText = value;
                this.OnPropertyChanged(() => this.PdlListChangeText);
            }
        }

        public bool PdlListIsChanged
        {
            get
            {
                return this.pdlListIsChanged;
            }

            // Raised on every assignment. Only a dialer in Precalling switches to PDLChanged at
            // once. In other states the flag is acted on later by GetNextCall and by both PDL call
            // commands, which route to PDLChanged when it is set.
            set
            {
                this.pdlListIsChanged = value;
                this.OnPropertyChanged(() => this.PdlListIsChanged);
                if (this.DialerState == DialerStateEnum.Precalling)
                {
                    // Entering PDLChanged clears this flag again through its field, frees the
                    // claimed calls and hides sections 1 and 3.
                    this.DialerState = DialerStateEnum.PDLChanged;
                }
            }
        }

        public int PostProcessingTime
        {
            get
            {
                return this.postProcessingTime;
            }

            // Copied from PDList.PostprocessingSeconds in the constructor. In auto mode it is also
            // the reference for the wrap-up seconds that SavePostprocessingTimeAsync stores.
            set
            {
                if (this.postProcessingTime != value)
                {
                    this.postProcessingTime = value;
                    this.OnPropertyChanged(() => this.PostProcessingTime);
                }
            }
        }

        public int PreProcessingTime
        {
            get
            {
                return this.preProcessingTime;
            }

            // Copied from PDList.PreprocessingSeconds in the constructor. In auto mode
            // SavePreprocessingTimeAsync subtracts the remaining countdown from it.
            set
            {
                if (this.preProcessingTime != value)
                {
                    this.preProcessingTime = value;
                    this.OnPropertyChanged(() => this.PreProcessingTime);
                }
            }
        }

        public bool PreventIncoming
        {
            get { return preventIncoming_; }
            set { preventIncoming_ = value; }
        }

        public bool PreventOutgoing
        {
            get { return preventOutgoing_; }
            set { preventOutgoing_ = value; }
        }

        public string RegardingCampaignName
        {
            get
            {
                return myPDList.RegardingCampaignName;
            }
        }

        public string RegardingCampaignUrl
        {
            get
            {
                return myPDList.CampaignUrl;
            }
        }

        public bool Section1And3Hide
        {
            get
            {
                return this.section1And3Hide;
            }

            // Set to true when the dialer enters PDLChanged, and reset by ResetState.
            set
            {
                if (this.section1And3Hide != value)
                {
                    this.section1And3Hide = value;
                    this.OnPropertyChanged(() => this.Section1And3Hide);
                }
            }
        }

        public int StatisticCallsClaimed
        {
            get
            {
                return this.statisticCallsClaimed;
            }

            // Counts states equal to PDCallState.Claimed in the latest statistics result.
            set
            {
                if (this.statisticCallsClaimed != value)
                {
                    this.statisticCallsClaimed = value;
                    this.OnPropertyChanged(() => this.StatisticCallsClaimed);
                }
            }
        }

        public int StatisticCallsLeft
        {
            get
            {
                return this.statisticCallsLeft;
            }

            // Besides itself, this setter announces the two counters that depend on it.
            set
            {
                if (this.statisticCallsLeft != value)
                {
                    this.statisticCallsLeft = value;
                    this.OnPropertyChanged(() => this.StatisticCallsLeft);
                    // StatisticCallsProcessed is announced here as well, although its own value is
                    // assigned separately.
                    this.OnPropertyChanged(() => this.StatisticCallsProcessed);
                    // NumberOfProcessedCalls is re-announced only here, and only when the total is
                    // positive. Both completion handlers assign StatisticTotalCalls before
                    // StatisticCallsLeft, so this check already sees the new total.
                    if (this.StatisticTotalCalls > 0)
                        this.OnPropertyChanged(() => this.NumberOfProcessedCalls);
                }
            }
        }

        public int StatisticCallsProcessed
        {
            get
            {
                return this.statisticCallsProcessed;
            }

            // Counts only states equal to PDCallState.Finished, not successful or failed ones.
            set
            {
                if (this.statisticCallsProcessed != value)
                {
                    this.statisticCallsProcessed = value;
                    this.OnPropertyChanged(() => this.StatisticCallsProcessed);
                }
            }
        }


        public int StatisticCallsSuccessful
        {
            get
            {
                return this.statisticCallsSuccessful;
            }

            set
            {
                if (this.statisticCallsSuccessful != value)
                {
                    this.statisticCallsSuccessful = value;
                    this.OnPropertyChanged(() => this.StatisticCallsSuccessful);
                }
            }
        }

        public int StatisticCallsFailed
        {
            get
            {
                return this.statisticCallsFailed;
            }

            set
            {
                if (this.statisticCallsFailed != value)
                {
                    this.statisticCallsFailed = value;
                    this.OnPropertyChanged(() => this.StatisticCallsFailed);
                }
            }
        }

        public int StatisticCallsRescheduled
        {
            get
            {
                return this.statisticCallsRescheduled;
            }

            set
            {
                if (this.statisticCallsRescheduled != value)
                {
                    this.statisticCallsRescheduled = value;
                    this.OnPropertyChanged(() => this.StatisticCallsRescheduled);
                }
            }
        }

        public int StatisticTotalCalls
        {
            get
            {
                return this.statisticTotalCalls;
            }

            // A new total alone does not refresh NumberOfProcessedCalls; that refresh happens
            // through StatisticCallsLeft.
            set
            {
                if (this.statisticTotalCalls != value)
                {
                    this.statisticTotalCalls = value;
                    this.OnPropertyChanged(() => this.StatisticTotalCalls);
                }
            }
        }

        public bool StatisticsModeOn
        {
            get
            {
                return this.statisticsModeOn;
            }

            // Toggled by TurnStatisticOnOffCommand. GetPDListStatisticsAsync reads it at every
            // call.
            set
            {
                if (this.statisticsModeOn != value)
                {
                    this.statisticsModeOn = value;
                    this.OnPropertyChanged(() => this.StatisticsModeOn);
                }
            }
        }

        public int TimeAfterCall
        {
            get
            {
                return this.timeAfterCall;
            }

            // TimeLeftToProcessDisplay shows this value in manual mode, so that display is
            // announced as well.
            set
            {
                if (this.timeAfterCall != value)
                {
                    this.timeAfterCall = value;
                    this.OnPropertyChanged(() => this.TimeAfterCall);
                    this.OnPropertyChanged(() => this.TimeLeftToProcessDisplay);
                }
            }
        }

        public int TimeBeforeCall
        {
            get
            {
                return this.timeBeforeCall;
            }

            set
            {
                if (this.timeBeforeCall != value)
                {
                    this.timeBeforeCall = value;
                    this.OnPropertyChanged(() => this.TimeBeforeCall);
                    this.OnPropertyChanged(() => this.TimeBeforeCallDisplay);
                }
            }
        }

        public string TimeBeforeCallDisplay
        {
            get
            {
                // Manual mode only. Auto mode shows its countdown through TimeLeftToCallDisplay.
                if (this.IsAutoSchedule)
                {
                    return string.Empty;
                }

                string StringDateFormat = @"mm\:ss";
                if (this.timeBeforeCall >= 3600)
                {
                    StringDateFormat = @"hh\:mm\:ss";
                }

                // Negative values show nothing. Otherwise 45 seconds give "00:45", and 3725 give
                // "01:02:05" through the hour format chosen above.
                if (this.timeBeforeCall < 0)
                {
                    return string.Empty;
                }

                DateTime date1 = new DateTime(1, 1, 1);
                date1 = date1.AddSeconds(this.timeBeforeCall);

                return date1.ToString(StringDateFormat);
            }
        }

        public double TimeDuration
        {
            get
            {
                return this.timeDuration;
            }

            // Reset to 0 when dialing starts. SavePostprocessingTimeAsync turns its whole seconds
            // into minutes.
            set
            {
                if (this.timeDuration != value)
                {
                    this.timeDuration = value;
                    this.OnPropertyChanged(() => this.TimeDuration);
                }
            }
        }

        public int TimeLeftToCall
        {
            get
            {
                return this.timeLeftToCall;
            }

            set
            {
                if (this.timeLeftToCall != value)
                {
                    this.timeLeftToCall = value;
                    this.OnPropertyChanged(() => this.TimeLeftToCall);
                    this.OnPropertyChanged(() => this.TimeLeftToCallDisplay);
                    // Blinks at 30 seconds left and below, including zero and negative values. 31
                    // and above stop it.
                    if (this.timeLeftToCall < 31)
                    {
                        this.TimeLeftToCallNeedToBlink = true;
                    }
                    else
                    {
                        this.TimeLeftToCallNeedToBlink = false;
                    }
                }
            }
        }

        public string TimeLeftToCallDisplay
        {
            get
            {
                // Auto mode only. Manual mode shows TimeBeforeCallDisplay instead.
                if (!this.IsAutoSchedule)
                {
                    return string.Empty;
                }

                string StringDateFormat = @"mm\:ss";
                // The hour format is chosen from postProcessingTime, not from the countdown
                // itself. With the default 30 post-processing seconds, the countdown is printed as
                // mm:ss.
                if (this.postProcessingTime >= 3600)
                {
                    StringDateFormat = @"hh\:mm\:ss";
                }

                // 90 gives "01:30", 0 gives "--:--" and -5 gives "-00:05". The absolute value
                // keeps AddSeconds from going below DateTime(1,1,1).
                if (this.timeLeftToCall > 0)
                {
                    DateTime date1 = new DateTime(1, 1, 1);
                    date1 = date1.AddSeconds(this.timeLeftToCall);

                    return date1.ToString(StringDateFormat);
                }
                else if (this.timeLeftToCall == 0)
                {
                    return "--:--";
                }
                else
                {
                    DateTime date1 = new DateTime(1, 1, 1);
                    date1 = date1.AddSeconds(Math.Abs(this.timeLeftToCall));

                    var displayString = date1.ToString(StringDateFormat);

                    return "-"+displayString;
                }
            }
        }

        public bool TimeLeftToCallNeedToBlink
        {
            get
            {
                return this.timeLeftToCallNeedToBlink;
            }

            set
            {
                if (this.timeLeftToCallNeedToBlink != value)
                {
                    this.timeLeftToCallNeedToBlink = value;
                    this.OnPropertyChanged(() => this.TimeLeftToCallNeedToBlink);
                }
            }
        }

        public int TimeLeftToProcess
        {
            get
            {
                return this.timeLeftToProcess;
            }

            set
            {
                // Unlike most setters, this one always raises, so every countdown tick refreshes
                // the display and the blink state.
                this.timeLeftToProcess = value;
                this.OnPropertyChanged(() => this.TimeLeftToProcess);
                this.OnPropertyChanged(() => this.TimeLeftToProcessDisplay);
                // Same threshold as the call countdown: 30 seconds and below blink.
                if (this.timeLeftToProcess < 31)
                {
                    this.TimeLeftToProcessNeedToBlink = true;
                }
                else
                {
                    this.TimeLeftToProcessNeedToBlink = false;
                }
            }
        }

        public string TimeLeftToProcessDisplay
        {
            get
            {
                // Manual mode shows the elapsed TimeAfterCall counting up. Auto mode shows the
                // remaining TimeLeftToProcess counting down.
                if (!this.IsAutoSchedule)
                {
                    string StringDateFormat = @"mm\:ss";
                    if (this.timeAfterCall >= 3600)
                    {
                        StringDateFormat = @"hh\:mm\:ss";
                    }

                    // In manual mode a negative elapsed value prints "--:--" rather than a minus
                    // sign.
                    if (this.timeAfterCall < 0)
                    {
                        return "--:--";
                    }

                    DateTime date1 = new DateTime(1, 1, 1);
                    date1 = date1.AddSeconds(this.timeAfterCall);

                    return date1.ToString(StringDateFormat);
                }
                else
                {
                    string StringDateFormat = @"mm\:ss";
                    if (this.timeLeftToProcess >= 3600)
                    {
                        StringDateFormat = @"hh\:mm\:ss";
                    }

                    // Same rules as TimeLeftToCallDisplay, but here the hour format follows the
                    // countdown itself. 3725 gives "01:02:05", 0 gives "--:--" and -12 gives
                    // "-00:12".
                    if (this.timeLeftToProcess > 0)
                    {
                        DateTime date1 = new DateTime(1, 1, 1);
                        date1 = date1.AddSeconds(this.timeLeftToProcess);

                        return date1.ToString(StringDateFormat);
                    }
                    else if (this.timeLeftToProcess == 0)
                    {
                        return "--:--";
                    }
                    else
                    {
                        DateTime date1 = new DateTime(1, 1, 1);
                        date1 = date1.AddSeconds(Math.Abs(this.timeLeftToProcess));

                        var displayString = date1.ToString(StringDateFormat);

                        return "-" + displayString;
                    }
                }
            }
        }

        public bool TimeLeftToProcessNeedToBlink
        {
            get
            {
                return this.timeLeftToProcessNeedToBlink;
            }

            set
            {
                if (this.timeLeftToProcessNeedToBlink != value)
                {
                    this.timeLeftToProcessNeedToBlink = value;
                    this.OnPropertyChanged(() => this.TimeLeftToProcessNeedToBlink);
                }
            }
        }

        public bool WebControlVisible
        {
            get
            {
                return this.webControlVisible;
            }

            set
            {
                // InvokeSave hides it while the web control saves. Precalling and
                // OnNewActiveCallCreated show it again.
                if (this.webControlVisible != value)
                {
                    this.webControlVisible = value;
                    this.OnPropertyChanged(() => this.WebControlVisible);
                }
            }
        }
        public ICommand CallFailedCommand
        {
            get
            {
                // Each read builds a new RelayCommand around the same handlers, so the command's
                // state lives in this view model. This RelayCommand ties CanExecuteChanged to
                // CommandManager, so the guard is asked again after
                // CommandManager.InvalidateRequerySuggested.
                return new GalaSoft.MvvmLight.CommandWpf.RelayCommand(this.OnCallFailedCommand, this.CanExecuteCallFailedCommand);
            }
        }

        public ICommand CallRescheduleCommand
        {
            get
            {
                // OnCallRescheduleCommand only asks for a date. The outcome is written once
                // OnRescheduleDateReceived gets a date.
                return new GalaSoft.MvvmLight.CommandWpf.RelayCommand(this.OnCallRescheduleCommand, this.CanExecuteCallRescheduleCommand);
            }
        }

        public ICommand CallSuccessCommand
        {
            get
            {
                // Guarded like the failed command: not paused, and the claimed call still in
                // Claimed state.
                return new GalaSoft.MvvmLight.CommandWpf.RelayCommand(this.OnCallSuccessCommand, this.CanExecuteCallSuccessCommand);
            }
        }
        /// <summary>
        /// Checks the configuration for the custom text fields and checks, whether those text fields are not empty
        /// Inverted!!! If the configuration says, that the certain text field should be there, the user cannot switch the record to the status finished 
        /// </summary>
        /// <returns>Value, that indicates, if saving of PhoneCall is possible.</returns>
        private bool InvokeSaveCheckAllCustomTextFields()
        {
            #region Check text field 1
            // No field configured means no requirement, so the outcome may proceed. This first
            // field guards the reschedule command.
            if (string.IsNullOrEmpty(ServerSettingsController.Instance.BPM_customTxtfield))
            {
                return true;
            }
            else
            {
                try
                {
                    // Fetches only the configured column of the claimed phone call. Any exception
                    // here, including one caused by ClaimedPhoneCall being null, reaches the catch
                    // below, which allows the outcome.
                    var retrievedPhoneCall = UIController.Instance.ManagedConnection.CrmCommunicator.Retrieve("phonecall", this.ClaimedPhoneCall.PhoneCallID, new Microsoft.Xrm.Sdk.Query.ColumnSet(ServerSettingsController.Instance.BPM_customTxtfield));
                    if (retrievedPhoneCall != null)
                    {
                        if (retrievedPhoneCall.Attributes != null)
                        {
                            object readValueAsObject = null;
                            // A field with no value can be absent from the returned attributes, so
                            // a missing key blocks the outcome just like an empty string.
                            if (retrievedPhoneCall.Attributes.TryGetValue(ServerSettingsController.Instance.BPM_customTxtfield, out readValueAsObject))
                            {
                                // The cast expects a string column. Another value type throws
                                // InvalidCastException, which the catch below turns into allowing
                                // the outcome.
                                if (string.IsNullOrEmpty((string)readValueAsObject))
                                {
                                    UIController.Instance.OnPluginNotify(UIController.Instance.PluginManager.DefaultPlugin, "Unable to save phone call, because CRM text field " + ServerSettingsController.Instance.BPM_customTxtfield, true);
                                    return false;
                                }
                            }
                            else
                            {
                                UIController.Instance.OnPluginNotify(UIController.Instance.PluginManager.DefaultPlugin, "Unable to save phone call, because CRM text field " + ServerSettingsController.Instance.BPM_customTxtfield, true);
                                // Returning false stops the command before the focus request and
                                // before any state is written.
                                return false;
                            }
                        }
                    }
                    // If we cant read the record itself, we skip the check
                    return true;

                }
                catch (Exception)
                {
                    // If anything happens, we do not stop the progress and assume as if the record could be saved
                    return true;
                }
            }

            #endregion
        }

        /// <summary>
        /// Checks the configuration for the custom text fields and checks, whether those text fields are not empty
        /// Inverted!!! If the configuration says, that the certain text field should be there, the user cannot switch the record to the status finished 
        /// </summary>
        /// <returns>Value, that indicates, if saving of PhoneCall is possible.</returns>
        private bool InvokeSaveCheckAllCustomTextFields2()
        {
            #region Check text field 2
            // Same check for the second configured field, which guards the success command. Unlike
            // the first, a failure is reported to the user before the outcome is allowed.
            if (string.IsNullOrEmpty(ServerSettingsController.Instance.BPM_customTxtfield2))
            {
                return true;
            }
            else
            {
                try
                {
                    var retrievedPhoneCall = UIController.Instance.ManagedConnection.CrmCommunicator.Retrieve("phonecall", this.ClaimedPhoneCall.PhoneCallID, new Microsoft.Xrm.Sdk.Query.ColumnSet(ServerSettingsController.Instance.BPM_customTxtfield2));
                    if (retrievedPhoneCall != null)
                    {
                        if (retrievedPhoneCall.Attributes != null)
                        {
                            object readValueAsObject = null;
                            if (retrievedPhoneCall.Attributes.TryGetValue(ServerSettingsController.Instance.BPM_customTxtfield2, out readValueAsObject))
                            {
                                if (string.IsNullOrEmpty((string)readValueAsObject))
                                {
                                    UIController.Instance.OnPluginNotify(UIController.Instance.PluginManager.DefaultPlugin, "Unable to save phone call, because CRM text field " + ServerSettingsController.Instance.BPM_customTxtfield2, true);
                                    return false;
                                }
                            }
                            else
                            {
                                UIController.Instance.OnPluginNotify(UIController.Instance.PluginManager.DefaultPlugin, "Unable to save phone call, because CRM text field " + ServerSettingsController.Instance.BPM_customTxtfield2, true);
                                return false;
                            }
                        }
                    }
                    // If we cant read the record itself, we skip the check
                    return true;
                }
                catch(Exception e)
                {
                    // The prefix text comes from StringResolver and is followed by the exception
                    // message.
                    UIController.Instance.OnPluginNotify(UIController.Instance.PluginManager.DefaultPlugin, StringResolver.Resolve(-1265922248) + e.Message, true);
                    // If anything happens, we do not stop the progress and assume as if the record could be saved
                    return true;

                }
            }

            #endregion
        }
        /// <summary>
        /// Checks the configuration for the custom text fields and checks, whether those text fields are not empty
        /// Inverted!!! If the configuration says, that the certain text field should be there, the user cannot switch the record to the status finished 
        /// </summary>
        /// <returns>Value, that indicates, if saving of PhoneCall is possible.</returns>
        private bool InvokeSaveCheckAllCustomTextFields3()
        {
            #region Check text field 3
            // Third configured field, checked before a call may be marked failed. Failures are
            // reported and then allowed, like the second field.
            if (string.IsNullOrEmpty(ServerSettingsController.Instance.BPM_customTxtfield3))
            {
                return true;
            }
            else
            {
                try
                {
                    var retrievedPhoneCall = UIController.Instance.ManagedConnection.CrmCommunicator.Retrieve("phonecall", this.ClaimedPhoneCall.PhoneCallID, new Microsoft.Xrm.Sdk.Query.ColumnSet(ServerSettingsController.Instance.BPM_customTxtfield3));
                    if (retrievedPhoneCall != null)
                    {
                        if (retrievedPhoneCall.Attributes != null)
                        {
                            object readValueAsObject = null;
                            if (retrievedPhoneCall.Attributes.TryGetValue(ServerSettingsController.Instance.BPM_customTxtfield3, out readValueAsObject))
                            {
                                if (string.IsNullOrEmpty((string)readValueAsObject))
                                {
                                    UIController.Instance.OnPluginNotify(UIController.Instance.PluginManager.DefaultPlugin, "Unable to save phone call, because CRM text field " + ServerSettingsController.Instance.BPM_customTxtfield3, true);
                                    return false;
                                }
                            }
                            else
                            {
                                UIController.Instance.OnPluginNotify(UIController.Instance.PluginManager.DefaultPlugin, "Unable to save phone call, because CRM text field " + ServerSettingsController.Instance.BPM_customTxtfield3, true);
                                return false;
                            }
                        }
                    }
                    // If we cant read the record itself, we skip the check
                    return true;
                }
                catch(Exception e)
                {
                    UIController.Instance.OnPluginNotify(UIController.Instance.PluginManager.DefaultPlugin, StringResolver.Resolve(-1265922278) + e.Message, true);
                    // If anything happens, we do not stop the progress and assume as if the record could be saved
                    return true;

                }
            }

            #endregion
        }

        /// <summary>
        /// Gets or sets this State of this Dialer
        /// </summary>
        public DialerStateEnum DialerState
        {
            get
            {
                return this.dialerState;
            }

            set
            {
                // Assignments are dropped while no list is attached and when the value equals the
                // current one. The second rule is why the Dialing branch passes through Idle
                // before it dials again.
                if (this.dialerState != value && this.IsListAttached)
                {
                    // Wenn sich der Status der PowerDialerwert ändert werden zugehörige Elemente angepasst
                    this.dialerState = value;
                    // The field is updated before the switch. Nested assignments inside a branch,
                    // such as Finished moving on to Postprocessing, re-enter this setter and
                    // compare against the new state.
                    this.OnPropertyChanged(() => this.DialerState);
                    // Called for the side effect of CanExecutePauseCommand, which writes
                    // PausePossible for the new state. The returned value is not used.
                    this.PauseCommand.CanExecute(null);
                    // Makes WPF query every command's CanExecute again, since most guards depend
                    // on the dialer state.
                    CommandManager.InvalidateRequerySuggested();

                    switch (value)
                    {
                        // Empty and Startup only announce the state. States with no case at all,
                        // such as Idle or CampaignCancelled, likewise only announce themselves.
                        case DialerStateEnum.Empty:
                            {
                                break;
                            }

                        case DialerStateEnum.Startup:
                            {
                                break;
                            }

                        case DialerStateEnum.Autocalling:
                            {
                                // The countdown starts at PreProcessingTime. With 30 seconds,
                                // Precalling follows about 30 ticks later if the dialer is not
                                // paused at that moment.
                                this.TimeLeftToCall = this.PreProcessingTime;
                                // A new timer is created per entry into Autocalling. The handler
                                // removes itself, so the timer never outlives the state.
                                DispatcherTimer timerAutocalling = new DispatcherTimer();
                                timerAutocalling.Interval = TimeSpan.FromMilliseconds(1000);
                                EventHandler timerAutocalling_ = null;
                                
                                timerAutocalling_ = (s, e) =>
                                {
                                    // Leaving Autocalling by any other route cancels this
                                    // countdown on its next tick.
                                    if (this.dialerState != DialerStateEnum.Autocalling)
                                    {
                                        timerAutocalling.Tick -= timerAutocalling_;
                                        timerAutocalling.Stop();
                                        return;
                                    }

                                    this.TimeLeftToCall--;

                                    // Only an exact 0 ends the countdown, so a start value of 0
                                    // keeps counting into negative numbers. ProceedToNextCall
                                    // chooses Autocalling only when PreProcessingTime is above
                                    // zero.
                                    if (this.TimeLeftToCall == 0)
                                    {
                                        // The timer stops in both cases. A paused dialer stays in
                                        // Autocalling with 0 seconds left and no countdown
                                        // running.
                                        if(!this.IsPaused)
                                        {
                                            this.DialerState = DialerStateEnum.Precalling;
                                        }
                                        else
                                        {
                                            this.TimeLeftToCall = 0;
                                        }
                                        timerAutocalling.Tick -= timerAutocalling_;
                                        timerAutocalling.Stop();
                                    }
                                };
                                timerAutocalling.Tick += timerAutocalling_;
                                timerAutocalling.Start();
                                break;
                            }

                        case DialerStateEnum.Precalling:
                            {
                                // Zeige WebControl kurz vor Alarm
                                this.WebControlVisible = true;

                                // set the time to 0, because it takes some time to load contact, because maybe there is webcontrol content from before 
                                this.TimeBeforeCall = 0;
                                // A fresh timer counts TimeBeforeCall up each second. It detaches
                                // itself when the state changes or dialing begins.
                                DispatcherTimer timerPrecalling = new DispatcherTimer();
                                timerPrecalling.Interval = TimeSpan.FromMilliseconds(1000);
                                EventHandler timerPrecalling_ = null;

                                timerPrecalling_ = (s, e) =>
                                {
                                    if (this.dialerState != DialerStateEnum.Precalling)
                                    {
                                        timerPrecalling.Tick -= timerPrecalling_;
                                        timerPrecalling.Stop();
                                        return;
                                    }

                                    // Paused ticks are skipped entirely, so the pre-call time does
                                    // not grow during a pause.
                                    if (this.IsPaused) return;

                                    this.TimeBeforeCall++;

                                    // The dialer dials once TimeBeforeCall reaches
                                    // PreProcessingTime. With a value of 30, dialing happens on
                                    // the 30th unpaused tick; with 0, on the first.
                                    if (this.TimeBeforeCall < this.PreProcessingTime)
                                    {
                                        if (this.dialerState == DialerStateEnum.PDLChanged || this.dialerState == DialerStateEnum.Ignored)
                                        {
                                            timerPrecalling.Tick -= timerPrecalling_;
                                            timerPrecalling.Stop();
                                            if (this.DialerState != DialerStateEnum.Ignored)
                                            {
                                                this.DialerState = DialerStateEnum.PDLChanged;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        timerPrecalling.Tick -= timerPrecalling_;
                                        timerPrecalling.Stop();
                                        if (!this.IsPaused)
                                        {
                                            this.DialerState = DialerStateEnum.Dialing;
                                        }
                                        else
                                        {
                                            this.TimeBeforeCall = 0;
                                        }
                                    }
                                };

                                timerPrecalling.Tick += timerPrecalling_;
                                timerPrecalling.Start();
                                break;
                            }

                        case DialerStateEnum.Dialing:
                            {
                                // Each dialing attempt starts with a call duration of zero.
                                this.TimeDuration = 0;
                                this.PDLEndCallCommand.CanExecute(null);
                                // Stores how long the user prepared for this call, computed from
                                // the current counters by SavePreprocessingTimeAsync.
                                if (ClaimedPhoneCall != null && ClaimedPhoneCall.PhoneCallID != Guid.Empty)
                                {
                                    this.SavePreprocessingTimeAsync(this.ClaimedPhoneCall.PhoneCallID);
                                }

                                if (this.ClaimedPhoneCall != null)
                                {
                                    // The German text tells the user that no phone number is
                                    // stored and that one must be added to the entry. The dialer
                                    // then stays in Dialing without placing a call.
                                    if (string.IsNullOrEmpty(this.ClaimedPhoneCall.SelectedPhoneNumber) || string.IsNullOrWhiteSpace(this.ClaimedPhoneCall.SelectedPhoneNumber))
                                    {
                                        this.ShowMessageBox("Niemand ruft an: Es ist keine Telefonnummer hinterlegt.Markieren Sie den Discussion Mode Eintrag in der Discussion Mode Telefonliste und fügen Sie eine Telefonnummer hinzu.");
                                    }
                                }

                                if (this.ClaimedPhoneCall != null && !string.IsNullOrEmpty(this.ClaimedPhoneCall.SelectedPhoneNumber))
                                {
                                    // Hands NewActiveCallCreated over to this item: remove
                                    // whatever handler is stored, store this item's handler,
                                    // remove it again in case an equal delegate was already
                                    // subscribed, then subscribe it. This leaves one subscription,
                                    // which OnNewActiveCallCreated drops when it fires.
                                    UIController.Instance.LinkedPluginDataManager.FreeHandlerOn_NewActiveCallCreated();

                                    UIController.Instance.LinkedPluginDataManager.NewActiveCallCreated -= UIController.Instance.LinkedPluginDataManager.OnNewActiveCallDelegateHandler;
                                    UIController.Instance.LinkedPluginDataManager.OnNewActiveCallDelegateHandler =
                                        new PluginDataManager.NewActiveCallDelegate(this.OnNewActiveCallCreated);
                                    UIController.Instance.LinkedPluginDataManager.NewActiveCallCreated -= UIController.Instance.LinkedPluginDataManager.OnNewActiveCallDelegateHandler;
                                    UIController.Instance.LinkedPluginDataManager.NewActiveCallCreated += UIController.Instance.LinkedPluginDataManager.OnNewActiveCallDelegateHandler;

                                    // Dials only when no call is active. Otherwise the user
                                    // chooses between retrying and cancelling.
                                    if (!UIController.Instance.IsActiveCall)
                                    {
                                        try
                                        {
                                            UIController.Instance.CallNumber(this.ClaimedPhoneCall.SelectedPhoneNumber);
                                        }
                                        catch (Exception e)
                                        {
                                            // A failure to set up the call is shown with its
                                            // message and stack trace, and the dialer stays in
                                            // Dialing.
                                            this.ShowMessageBox("The Call could not be set up. Exception: " + e.Message + "\r\n" + e.StackTrace);
                                        }
                                    }
                                    else
                                    {
                                        // Going through Idle makes the later Dialing assignment a
                                        // real change. A retry therefore runs this branch again,
                                        // asking again if a call is still active, or dialing.
                                        this.DialerState = DialerStateEnum.Idle;
                                        // The German box says a connection already exists and
                                        // asks, with Retry and Cancel, whether to start dialing
                                        // again.
                                        System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show("Es besteht bereits eine Verbindung." + Environment.NewLine + "Einleiten einer weiteren Verbindung nicht empfohlen. Eventuell handelt es sich hier auch um eine nicht zu hebende Leckleitung." + Environment.NewLine + "Erneutes Wählen einleiten?", "Es besteht bereits eine Verbindung", System.Windows.Forms.MessageBoxButtons.RetryCancel);
                                        if (result == System.Windows.Forms.DialogResult.Retry)
                                        {
                                            try
                                            {
                                                this.DialerState = DialerStateEnum.Dialing;
                                            }
                                            catch
                                            {
                                                // we have an exception which we want to ignore. But if we just want try and call, the user will not get
                                                // any help to finish up the situation, so we force him to use the exact button, so that he maybe will see
                                                // this message box again
                                            }
                                        }
                                        if (result == System.Windows.Forms.DialogResult.Cancel)
                                        {
                                            try
                                            {
                                                // Cancel ends the attempt through Finished, which
                                                // drops the active call and may continue to
                                                // Postprocessing.
                                                this.DialerState = DialerStateEnum.Finished;
                                            }
                                            catch
                                            {
                                            }
                                        }
                                    }
                                }
                                break;
                            }

                        case DialerStateEnum.Connected:
                            {
                                // A one-shot timer on the MVVM Light UI dispatcher waits one
                                // second after the connection before acting.
                                var dispatcherTimerConnected = new System.Windows.Threading.DispatcherTimer(DispatcherPriority.Normal, GalaSoft.MvvmLight.Threading.DispatcherHelper.UIDispatcher);
                                dispatcherTimerConnected.Interval = TimeSpan.FromSeconds(1);
                                System.EventHandler dispatcherTimerConnected_ = null;
                                dispatcherTimerConnected_ = (s, e) =>
                                {
                                    // Stops and unsubscribes first, so the handler runs only once.
                                    dispatcherTimerConnected.Stop();
                                    dispatcherTimerConnected.IsEnabled = false;
                                    dispatcherTimerConnected.Tick -= dispatcherTimerConnected_;

                                    // Looks up a metadata object for the claimed call's activity
                                    // ID. When one is found, its record opens in a browser window
                                    // at the top center.
                                    var dataObj = UIController.Instance.FindMetaDataObjectByUniqueProperties("phonecall", "activityid", ClaimedPhoneCall.PhoneCallID);
                                    if (dataObj != null)
                                    {
                                        UIController.Instance.OpenBrowserWindow(dataObj.GetOpenUrlFromMetaDataObject(),
                                            false, RegistryController.PositionDirection.TopCenter, false);
                                    }

                                    // If any planned call of the list is no longer in the active
                                    // activity state, the dialer switches to CampaignCancelled,
                                    // which has no branch of its own.
                                    if (this.myPDList.PlannedPhoneCallsList.Any(p => p.ActivityStateCode != ActivityStateCode.StateActive))
                                    {
                                        this.DialerState = DialerStateEnum.CampaignCancelled;
                                        return;
                                    }
                                };

                                dispatcherTimerConnected.Tick += (dispatcherTimerConnected_);
                                dispatcherTimerConnected.IsEnabled = true;
                                dispatcherTimerConnected.Start();
                                break;
                            }

                        case DialerStateEnum.Finished:
                            {
                                // Marks the first number still ready for a call as the next to
                                // try, so EstablishSelectedPhoneNumber can pick it on the next
                                // manual dial. This branch requires a claimed call.
                                foreach (var r in ClaimedPhoneCall.RichPhoneNumbersList)
                                {
                                    if (r.ReadyForCall)
                                    {
                                        r.TryToSelect = true;
                                        break;
                                    }
                                }
                                ALVORIA.PluginInterfaces.Interfaces.ILinePlugin pl = UIController.Instance.PluginManager.DefaultPlugin;
                                // Hangs up an active call on the default line plugin. Failures are
                                // ignored so the state change completes.
                                if (UIController.Instance.IsActiveCall)
                                {
                                    try
                                    {
                                        UIController.Instance.DropCall(pl);
                                    }
                                    catch
                                    {
                                    }
                                }

                                // Post-processing starts only once no number is ready any more.
                                // Otherwise the dialer stays in Finished, where another number can
                                // be dialed or PDLGoToPostProcessingCommand forces the move.
                                if (!ClaimedPhoneCall.RichPhoneNumbersList.Any(x => x.ReadyForCall))
                                {
                                    this.DialerState = DialerStateEnum.Postprocessing;
                                }
                                break;
                            }

                        case DialerStateEnum.Postprocessing:
                            {
                                // Auto mode counts PostProcessingTime down to 0, and manual mode
                                // counts TimeAfterCall up to PostProcessingTime. Both end in
                                // SkippingCall.
                                if (this.IsAutoSchedule)
                                {
                                    this.TimeLeftToProcess = this.PostProcessingTime;
                                    // CheckBeginInvokeOnUI runs the start directly when already on
                                    // the UI thread and queues it there otherwise. The
                                    // parameterless DispatcherTimer binds to the current thread's
                                    // dispatcher, so it is created on the UI thread.
                                    GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(this.StartAutoPostprocessingTimer);
                                }
                                else
                                {
                                    this.TimeAfterCall = 0;
                                    GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(this.StartManualPostprocessingTimer);
                                }

                                break;
                            }

                        case DialerStateEnum.PDLChanged:
                            {
                                // The field is cleared directly. The setter would raise a change
                                // and check the state once more.
                                this.pdlListIsChanged = false;
                                // This runs after the setter's PauseCommand.CanExecute call, which
                                // had just set PausePossible to true for this state.
                                this.PausePossible = false;
                                this.Section1And3Hide = true;
                                try
                                {
                                    // Releases every claim of this list locally and in
                                    // PredictiveDialer, then refreshes the counters. Errors are
                                    // ignored so the state still shows.
                                    this.FreeClaimedCalls();
                                    this.GetPDListStatisticsAsync();
                                }
                                catch
                                {
                                }

                                break;
                            }

                        case DialerStateEnum.SkippingCall:
                            {
                                var dispatcherTimerSkippedCall = new DispatcherTimer();
                                // After 1.2 seconds the next call is fetched, unless the dialer
                                // has already left SkippingCall in the meantime.
                                dispatcherTimerSkippedCall.Interval = TimeSpan.FromMilliseconds(1200);
                                EventHandler dispatcherTimerSkippedCall_ = null;
                                dispatcherTimerSkippedCall_ = (s, e) =>
                                {
                                    dispatcherTimerSkippedCall.Tick -= dispatcherTimerSkippedCall_;
                                    dispatcherTimerSkippedCall.Stop();
                                    // The execution block is called directly, because the skip
                                    // command locks the next-call command through its flag.
                                    if (this.dialerState == DialerStateEnum.SkippingCall)
                                    {
                                        this.NextCallCommandExecutionBlock();
                                    }
                                };
                                dispatcherTimerSkippedCall.Tick += dispatcherTimerSkippedCall_;
                                dispatcherTimerSkippedCall.Start();
                                break;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the actual statistic numbers of calls from the PDL in CRM
        /// </summary>
        public void GetPDListStatisticsAsyncLocal()
        {
            // Counts from the in-memory list instead of querying PredictiveDialer. The three
            // locals are preset, and those preset values are what the completion handler publishes
            // when myPDList is null or a count throws.
            var Totalcalls = 505;
            var Claimedcalls = 505;
            var Leftcalls = 505;
            var Bw = new BackgroundWorker();
            // RunWorkerCompleted is raised on the synchronization context that was current at
            // RunWorkerAsync, so a start from the UI changes the properties on the UI thread.
            Bw.RunWorkerCompleted += delegate (object sender, RunWorkerCompletedEventArgs e)
            {
                this.StatisticTotalCalls = Totalcalls;
                this.StatisticCallsClaimed = Claimedcalls;
                this.StatisticCallsLeft = Leftcalls;
            };
            Bw.DoWork += delegate (object sender, DoWorkEventArgs e)
            {
                #region try to get claimed calls
                try
                {
                    if (this.myPDList != null)
                    {
                        Totalcalls = TotalMyPlannedPhoneCalls();
                        Leftcalls = LeftMyPlannedPhoneCalls();
                        Claimedcalls = ClaimedMyPlannedPhoneCalls();
                    }
                }
                catch (Exception)
                {
                }
                #endregion
            };
            Bw.RunWorkerAsync();
        }
        /// <summary>
        /// Total: entries that GetNextCall has already looked at (AlreadyCheckedOnce). Null entries
        /// are ignored.
        /// </summary>
        int TotalMyPlannedPhoneCalls() { return MyPDList.PlannedPhoneCallsList.Count(p => p != null && p.AlreadyCheckedOnce == true); }
        /// <summary>
        /// Left: looked-at entries that were not skipped. With 10 looked at and 3 skipped, left is
        /// 7.
        /// </summary>
        int LeftMyPlannedPhoneCalls() { return MyPDList.PlannedPhoneCallsList.Count(p => p != null && p.AlreadyCheckedOnce == true && p.PhoneCall_State != PDCallState.Skipped); }
        /// <summary>
        /// Claimed: looked-at entries whose local state is Claimed.
        /// </summary>
        int ClaimedMyPlannedPhoneCalls() { return MyPDList.PlannedPhoneCallsList.Count(p => p != null && p.AlreadyCheckedOnce == true && p.PhoneCall_State == PDCallState.Claimed); }
        /// <summary>
        /// Queries CRM in a background worker thread for the statistic of calls, done for this PDL.
        /// </summary>
        [MethodName("GetPDListStatisticsAsync")]
        public void GetPDListStatisticsAsync()

        {
            // A trace scope is opened only while tracing is active. Every later log call checks ed
            // for null before using it.
            IDebugger ed = null;
            if (Debugger.DebuggingIsActive)
            {
                ed = Debugger.UserDebugger.StartMemberDebugging("GetPDListStatisticsAsync", null);
            }

            try
            {
                // With statistics off, nothing is queried and the counters keep their values.
                if (this.StatisticsModeOn)
                {
                    // These start values, -1 and DateTime.MinValue, are published when the query
                    // fails or returns no states.
                    var Totalcalls = -1;
                    var Claimedcalls = -1;
                    var Leftcalls = -1;
                    var CallsRescheduled = -1;
                    var CallsProcessed = -1;
                    var CallsSuccessful = -1;
                    var CallsFailed = -1;
                    var NextPossibleCall = DateTime.MinValue;
                    var Bw = new BackgroundWorker();
                    // Assigns every counter on completion. StatisticTotalCalls precedes
                    // StatisticCallsLeft, so the Left setter sees the new total when it decides
                    // about NumberOfProcessedCalls.
                    Bw.RunWorkerCompleted += delegate (object sender, RunWorkerCompletedEventArgs e)
                    {
                        this.StatisticTotalCalls = Totalcalls;
                        this.StatisticCallsClaimed = Claimedcalls;
                        this.StatisticCallsLeft = Leftcalls;
                        this.StatisticCallsRescheduled = CallsRescheduled;
                        this.StatisticCallsProcessed = CallsProcessed;
                        this.StatisticCallsSuccessful = CallsSuccessful;
                        this.StatisticCallsFailed = CallsFailed;
                        this.NextPossibleCall = NextPossibleCall;
                        if (Debugger.DebuggingIsActive && ed != null)
                        {
                            if (this.myPDList != null)
                            {
                                ed.Information("Updating PDList " + this.myPDList.PdListName);
                            }
                            else
                            {
                                ed.Information("Updating PDList is null");
                            }
                        }

                        if (Debugger.DebuggingIsActive && ed != null)
                        {
                            ed.Information("PDListe " + this.PdListName + ", total claimed: " + this.StatisticCallsClaimed + ", left:" + this.StatisticCallsLeft + ", total:" + this.StatisticTotalCalls);
                            ed.Information("PDListe " + this.PdListName + ", calls processed: " + this.StatisticCallsProcessed);
                            ed.Information("PDListe " + this.PdListName + ", calls rescheduled: " + this.StatisticCallsRescheduled);
                            ed.Information("PDListe " + this.PdListName + ", next possible call time: " + this.NextPossibleCall.ToShortDateString());
                        }
                    };

                    Bw.DoWork += delegate (object sender, DoWorkEventArgs e)
                    {
                        #region Try to get more statistic
                        try
                        {
                            if (this.myPDList != null)
                            {
                                if (Debugger.DebuggingIsActive && ed != null)
                                {
                                    ed.Information("Retrieving statistic of pdl " + this.myPDList.PdListName + ", ID " + this.myPDList.ID);
                                }

                                // Each origin uses its own pair of PredictiveDialer queries, one
                                // for the next possible date and one for the call states.
                                if (this.Origin == SourceDomain.PowerDialerList)
                                {
                                    NextPossibleCall = PredictiveDialer.GetFirstNextPossibleDateOfCampaign(this.myPDList.ID);
                                    // GetNextCall takes the same lock on this item while claiming,
                                    // so on different threads a count and a claim pass do not
                                    // overlap.
                                    lock (this)
                                    {
                                        var calls = PredictiveDialer.GetStatesOfAllCallsOfCampaign(this.myPDList.ID);
                                        if (calls != null && calls.Count > 0)
                                        {
                                            // Example: 10 states with 2 Claimed, 1 Rescheduled, 3
                                            // Finished, 2 Successful and 1 Unsuccessful give total
                                            // 10, processed 3 and left 7. Left subtracts only
                                            // Finished, not the successful or unsuccessful states.
                                            Totalcalls = calls.Count;
                                            Claimedcalls = calls.Count(p => p == PDCallState.Claimed);
                                            CallsRescheduled = calls.Count(p => p == PDCallState.Rescheduled);
                                            CallsProcessed = calls.Count(p => p == PDCallState.Finished);
                                            CallsSuccessful = calls.Count(p => p == PDCallState.Successful);
                                            CallsFailed = calls.Count(p => p == PDCallState.Unsuccessful);
                                            Leftcalls = Totalcalls - CallsProcessed;
                                        }
                                    }
                                }
                                else if (this.Origin == SourceDomain.PowerdialerCampaign)
                                {
                                    NextPossibleCall = PredictiveDialer.GetFirstNextPossibleDate(this.myPDList.ID);
                                    lock (this)
                                    {
                                        var calls = PredictiveDialer.GetStatesOfAllCallsOfPowerDialerList(this.myPDList.ID);
                                        if (calls != null && calls.Count > 0)
                                        {
                                            Totalcalls = calls.Count;
                                            Claimedcalls = calls.Count(p => p == PDCallState.Claimed);
                                            CallsRescheduled = calls.Count(p => p == PDCallState.Rescheduled);
                                            CallsProcessed = calls.Count(p => p == PDCallState.Finished);
                                            CallsSuccessful = calls.Count(p => p == PDCallState.Successful);
                                            CallsFailed = calls.Count(p => p == PDCallState.Unsuccessful);
                                            Leftcalls = Totalcalls - CallsProcessed;
                                        }
                                    }
                                }

                                if (Debugger.DebuggingIsActive && ed != null)
                                {
                                    ed.Information("Statistic for pdl " + this.myPDList.PdListName + ": claimed calls:" + Claimedcalls + ", calls left:" + Leftcalls + ", total calls:" + Totalcalls + ", next possible call:" +
                                             NextPossibleCall.ToShortDateString());
                                }
                            }
                            else
                            if (Debugger.DebuggingIsActive && ed != null)
                            {
                                ed.Information("PdListe was null");
                            }
                        }
                        catch (Exception f)
                        {
                            // Errors only reach the trace. The completion handler still publishes
                            // whatever values were set before the failure.
                            if (Debugger.DebuggingIsActive && ed != null)
                            {
                                ed.Error(f.Message + "\r\n" + f.StackTrace);
                            }
                        }
                        #endregion
                    };

                    // Returns as soon as the worker has started; callers never wait for the
                    // counts.
                    Bw.RunWorkerAsync();
                }
                else
                {
                    if (Debugger.DebuggingIsActive && ed != null)
                    {
                        ed.Information("Statistics mode is off! Call is ended.");
                    }
                }

                if (Debugger.DebuggingIsActive && ed != null)
                {
                    ed.Information(Debugger.GoodByeMessage);
                }
            }
            catch (Exception exception)
            {
                // The trace records the exception and then each inner exception in turn.
                if (Debugger.DebuggingIsActive && ed != null)
                {
                    ed.Error(exception);

                    var ex = exception.InnerException;
                    while (ex != null)
                    {
                        ed.InnerError(ex);
                        ex = ex.InnerException;
                    }

                    ed.LastException = exception;
                }
                // With ThrowOnException set, the exception is rethrown with throw exception, which
                // restarts its stack trace in this method. Otherwise it is swallowed and the
                // method returns normally.
                if (Debugger.ThrowOnException)
                {
                    throw exception;
                }
                else
                {
                    if (Debugger.DebuggingIsActive && ed != null)
                    {
                        ed.Information(Debugger.ByeMessageWithException);
                    }
                }
            }
            finally
            {
                if (Debugger.DebuggingIsActive && ed != null)
                {
                    ed.StopMemberDebugging();
                }
            }
        }

        /// <summary>
        /// Sends a message to the WebControl, the webcontrol calls its JS-routine Save
        /// </summary>
        [MethodName("InvokeSave")]
        public void InvokeSave()
        {
            IDebugger db = null;
            if (Debugger.DebuggingIsActive)
            {
                db = Debugger.UserDebugger.StartMemberDebugging("InvokeSave", null);
            }

            try
            {
                // The web control is hidden while it saves. Precalling or a newly linked CTI call
                // shows it again.
                this.WebControlVisible = false;
                // Sends the save request to whatever registered for the WebControlMessage token on
                // MVVM Light's default messenger. The save runs there, so the outcome commands
                // wait a configurable delay before moving on.
                WebControlMsq msq = new WebControlMsq("OpenAndSaveFirst");
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(msq, "WebControlMessage");
                if (Debugger.DebuggingIsActive && db != null)
                {
                    db.Information(Debugger.GoodByeMessage);
                }
            }
            catch (Exception exception)
            {
                if (Debugger.DebuggingIsActive && db != null)
                {
                    db.Error(exception);

                    var ex = exception.InnerException;
                    while (ex != null)
                    {
                        db.InnerError(ex);
                        ex = ex.InnerException;
                    }

                    db.LastException = exception;
                }
                if (Debugger.ThrowOnException)
                {
                    throw exception;
                }
                else
                {
                    if (Debugger.DebuggingIsActive && db != null)
                    {
                        db.Information(Debugger.ByeMessageWithException);
                    }
                }
            }
            finally
            {
                if (Debugger.DebuggingIsActive && db != null)
                {
                    db.StopMemberDebugging();
                }
            }
        }

        /// <summary>
        /// Start this Pdlist with an attempt to get the next call
        /// </summary>
        [MethodName("Start")]
        public void Start()
        {
            IDebugger db = null;
            if (Debugger.DebuggingIsActive)
            {
                db = Debugger.UserDebugger.StartMemberDebugging("Start", null);
            }

            try
            {
                // Unpausing first stops the pause timer and resets its counter.
                this.IsPaused = false;
                // Clearing first makes the next assignment a change for the setter even when
                // GetNextCall returns the same object, so its prefetch and claim check run.
                this.ClaimedPhoneCall = null;
                // Reopens the next-call and skip commands.
                this.NextCallCommandClicked = false;
                // GetNextCall may switch the dialer to PDLChanged itself and return null when the
                // list was flagged as changed.
                this.ClaimedPhoneCall = this.GetNextCall();

                // Updates DialingPossible from the new call's numbers before a state is chosen.
                this.CheckDialingPossibility();
                if (Debugger.DebuggingIsActive && db != null)
                {
                    db.Information("ClaimedPhoneCall set to ");
                }
                // A PDLChanged state set by GetNextCall takes priority over Empty.
                if (this.DialerState == DialerStateEnum.PDLChanged)
                {
                    if (Debugger.DebuggingIsActive && db != null)
                    {
                        db.Information("DialerState is PDLChanged!");
                    }
                    return;
                }

                if (this.ClaimedPhoneCall == null)
                {
                    if (Debugger.DebuggingIsActive && db != null)
                    {
                        db.Information("ClaimedPhoneCall is null! DialerState is set to empty!");
                    }
                    this.DialerState = DialerStateEnum.Empty;
                }
                else
                {
                    if (Debugger.DebuggingIsActive && db != null)
                    {
                        db.Information("ClaimedPhoneCall was attained. DialerState is set to either Autocalling or Precalling!");
                    }
                    // Auto mode counts down first, and manual mode goes straight to the Precalling
                    // count-up. Unlike ProceedToNextCall, Start does not check PreProcessingTime
                    // here.
                    if (this.IsAutoSchedule)
                    {
                        this.DialerState = DialerStateEnum.Autocalling;
                    }
                    else
                    {
                        this.DialerState = DialerStateEnum.Precalling;
                    }
                }
                if (Debugger.DebuggingIsActive && db != null)
                {
                    db.Information(Debugger.GoodByeMessage);
                }
            }
            catch (Exception exception)
            {
                if (Debugger.DebuggingIsActive && db != null)
                {
                    db.Error(exception);

                    var ex = exception.InnerException;
                    while (ex != null)
                    {
                        db.InnerError(ex);
                        ex = ex.InnerException;
                    }

                    db.LastException = exception;
                }
                if (Debugger.ThrowOnException)
                {
                    throw exception;
                }
                else
                {
                    if (Debugger.DebuggingIsActive && db != null)
                    {
                        db.Information(Debugger.ByeMessageWithException);
                    }
                }
            }
            finally
            {
                if (Debugger.DebuggingIsActive && db != null)
                {
                    db.StopMemberDebugging();
                }
            }
        }

        internal void FreeClaimedCalls()
        {
            // Resets the local list first, then releases this client's claims on the list's ID
            // through PredictiveDialer. Afterwards GetNextCall may offer every call again.
            this.FreeAllMyInternalPlannedPhoneCallsList();
            PredictiveDialer.FreeMyClaimedCalls(MyPDList.ID);
        }

        /// <summary>
        /// Free all my Internal Planned Phone Calls list. (Of the Powerdialerlist item view model)
        /// </summary>
        [MethodName("FreeAllMyInternalPlannedPhoneCallsList")]
        internal void FreeAllMyInternalPlannedPhoneCallsList()
        {
            IDebugger db = null;
            if (Debugger.DebuggingIsActive)
            {
                db = Debugger.UserDebugger.StartMemberDebugging("FreeAllMyInternalPlannedPhoneCallsList", null);
            }

            try
            {
                // Clearing AlreadyCheckedOnce lets GetNextCall consider each entry again. The
                // chosen number and the rich list are rebuilt on the next claim, and only Claimed
                // entries go back to Unclaimed, so recorded outcomes stay.
                foreach (var call in this.MyPDList.PlannedPhoneCallsList)
                {
                    call.AlreadyCheckedOnce = false;
                    call.SelectedPhoneNumber = null;
                    call.RichPhoneNumbersList.Clear();
                    if (call.PhoneCall_State == PDCallState.Claimed)
                    {
                        call.PhoneCall_State = PDCallState.Unclaimed;
                    }
                }

                if (Debugger.DebuggingIsActive && db != null)
                {
                    db.Information(Debugger.GoodByeMessage);
                }
            }
            catch (Exception exception)
            {
                if (Debugger.DebuggingIsActive && db != null)
                {
                    db.Error(exception);

                    var ex = exception.InnerException;
                    while (ex != null)
                    {
                        db.InnerError(ex);
                        ex = ex.InnerException;
                    }

                    db.LastException = exception;
                }
                if (Debugger.ThrowOnException)
                {
                    throw exception;
                }
                else
                {
                    if (Debugger.DebuggingIsActive && db != null)
                    {
                        db.Information(Debugger.ByeMessageWithException);
                    }
                }
            }
            finally
            {
                if (Debugger.DebuggingIsActive && db != null)
                {
                    db.StopMemberDebugging();
                }
            }
        }

        /// <summary>
        /// Gets the next call.
        /// </summary>
        /// <returns>A Claimed Call from CRM</returns>
        [MethodName("GetNextCall")]
        internal PlannedPhoneCall GetNextCall()
        {
            IDebugger db = null;
            if (Debugger.DebuggingIsActive)
            {
                db = Debugger.UserDebugger.StartMemberDebugging("GetNextCall", null);
            }
            try
            {
                // A flagged list change stops claiming at once: the dialer goes to PDLChanged and
                // no call is returned.
                if (this.PdlListIsChanged)
                {
                    this.DialerState = DialerStateEnum.PDLChanged;
                    if (Debugger.DebuggingIsActive && db != null)
                    {
                        db.Information("GetNextCall:PDLIstChange is changed true");
                    }
                    return null;
                }
                PlannedPhoneCall toCall = null;
                // Claim passes and the statistics count both lock this item, so on different
                // threads they do not walk or change the list at the same time.
                lock (this)
                {
                    // No list or no entries means nothing to claim. On this path the statistics
                    // are not refreshed either.
                    if (this.myPDList == null || this.myPDList.PlannedPhoneCallsList == null || this.myPDList.PlannedPhoneCallsList.Count == 0)
                    {
                        if (Debugger.DebuggingIsActive && db != null)
                        {
                            db.Information("GetNextCall:PDLIst or PDLIst.PlannedPhoneCallsList is empty");
                        }

                        return null;
                    }

                    if (this.Origin == SourceDomain.PowerDialerList)
                    {
                        // Asks PredictiveDialer which call IDs of this list are still available.
                        // Only entries whose ID is in this set are candidates.
                        var availableCall = PredictiveDialer.GetAllAvailablePhoneCalls(this.myPDList.ID, StringResolver.Resolve(-1265922926));
                        if (availableCall != null && availableCall.Count > 0)
                        {
                            // Walks the local list in order, so an entry that SetPdStateInList
                            // moved to the front is tried first.
                            foreach (var plannedPhoneCall in this.myPDList.PlannedPhoneCallsList)
                            {
                                // The entry is marked as checked before the claim attempt. A
                                // failed or lost claim is therefore not retried until
                                // FreeAllMyInternalPlannedPhoneCallsList clears the mark.
                                if (!plannedPhoneCall.AlreadyCheckedOnce && availableCall.Contains(plannedPhoneCall.PhoneCallID))
                                {
                                    plannedPhoneCall.AlreadyCheckedOnce = true;
                                    if (Debugger.DebuggingIsActive && db != null)
                                    {
                                        db.Information("GetNextCall:AlreadyCheck of nondialedcalls with" + plannedPhoneCall.PhoneNumber + " was false, we proceed!");
                                    }

                                    // An entry already claimed by anyone is skipped. Otherwise the
                                    // claim is written to PredictiveDialer and mirrored in the
                                    // local state.
                                    if (!(PredictiveDialer.GetPDState(plannedPhoneCall.PhoneCallID) == PDCallState.Claimed))
                                    {
                                        if (Debugger.DebuggingIsActive && db != null)
                                        {
                                            db.Information("GetNextCall: was not claimed! Now claiming! " + plannedPhoneCall.PhoneNumber);
                                        }
                                        PredictiveDialer.SetPDState(plannedPhoneCall.PhoneCallID, PDCallState.Claimed);
                                        plannedPhoneCall.PhoneCall_State = PDCallState.Claimed;
                                        // Reading back who claimed last detects another agent
                                        // claiming the same call at the same moment. If the claim
                                        // is not this client's, the loop tries the next entry.
                                        if (PredictiveDialer.IsLastClaimFromMe(plannedPhoneCall.PhoneCallID))
                                        {
                                            // claimed properly
                                            toCall = plannedPhoneCall;
                                            if (Debugger.DebuggingIsActive && db != null)
                                            {
                                                db.Information("GetNextCall: was claimed properly and passed on! " + plannedPhoneCall.PhoneNumber);
                                            }

                                            break;
                                        }
                                        else
                                        {
                                            if (Debugger.DebuggingIsActive && db != null)
                                            {
                                                db.Information("GetNextCall: was not claimed properly!");
                                            }
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        if (Debugger.DebuggingIsActive && db != null)
                                        {
                                            db.Error("GetNextCall:" + plannedPhoneCall.PhoneNumber + " was already claimed!");
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (Origin == SourceDomain.PowerdialerCampaign)
                    {
                        // Campaign origin: same claim procedure with its own availability query,
                        // but without logging already claimed entries.
                        var availableCall = PredictiveDialer.GetAllAvailablePhoneCalls(this.myPDList.ID, StringResolver.Resolve(-1265923231));
                        if (availableCall != null && availableCall.Count > 0)
                        {
                            foreach (var plannedPhoneCall in this.myPDList.PlannedPhoneCallsList)
                            {
                                if (!plannedPhoneCall.AlreadyCheckedOnce && availableCall.Contains(plannedPhoneCall.PhoneCallID))
                                {
                                    plannedPhoneCall.AlreadyCheckedOnce = true;


                                    if (!(PredictiveDialer.GetPDState(plannedPhoneCall.PhoneCallID) == PDCallState.Claimed))
                                    {
                                        PredictiveDialer.SetPDState(plannedPhoneCall.PhoneCallID, PDCallState.Claimed);
                                        plannedPhoneCall.PhoneCall_State = PDCallState.Claimed;
                                        if (PredictiveDialer.IsLastClaimFromMe(plannedPhoneCall.PhoneCallID))
                                        {
                                            // claimed properly
                                            toCall = plannedPhoneCall;
                                            if (Debugger.DebuggingIsActive && db != null)
                                            {
                                                db.Information("GetNextCall: was claimed properly and passed on! " + plannedPhoneCall.PhoneNumber);
                                            }

                                            break;
                                        }
                                        else
                                        {
                                            if (Debugger.DebuggingIsActive && db != null)
                                            {
                                                db.Information("GetNextCall: was not claimed properly!");
                                            }
                                            continue;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (Debugger.DebuggingIsActive && db != null)
                    {
                        if (toCall == null)
                        {
                            db.Information("GetNextCall: no more call available!");
                        }
                        else
                        {
                            db.Information("GetNextCall: call available: " + toCall.PhoneCallID);
                            db.Information("GetNextCall: phone number " + toCall.PhoneNumber);
                            db.Information("GetNextCall: state " + toCall.PhoneCall_State.ToString());
                            db.Information("GetNextCall: Subject " + toCall.Subject);
                            db.Information("GetNextCall: Next possible call " + toCall.NextPossibleCall.ToString() + " Kind:" + toCall.NextPossibleCall.Kind);
                            db.Information("GetNextCall: already checked " + toCall.AlreadyCheckedOnce.ToString());
                            db.Information("GetNextCall: description " + toCall.Description);
                            db.Information("GetNextCall: calling party " + (toCall.CallingParty == null ? "null" : toCall.CallingParty.PrimaryValue));
                        }
                    }

                    // Refreshes the counters after each claim pass, whether or not a call was
                    // found.
                    this.GetPDListStatisticsAsync();
                    // Empties the calling party's own number list so that it is read again below.
                    // A null call is ignored.
                    this.Toggle_RichPhoneNumberList(toCall);
                    // Puts the phone call's CRM primary number first in the call's rich list. This
                    // runs outside the inner try, so a CRM error here reaches the outer handler of
                    // this method.
                    SyncPrimaryPhoneNumber(toCall);

                    if (Debugger.DebuggingIsActive && db != null)
                    {
                        db.Information("Finished Richnumbers handling, starting Phone numbers handling");
                    }

                    if (toCall != null)
                    {
                        try
                        {
                            // Known calling party: take its record URL, load its details only when
                            // none are cached, read its phone fields again, then merge the numbers
                            // the call's list does not hold yet.
                            if (toCall != null && toCall.CallingParty != null)
                            {
                                toCall.PhoneCallURL = toCall.CallingParty.PhoneCallURL;
                                if (Debugger.DebuggingIsActive && db != null)
                                {
                                    db.Information("GetNextCall: got URL");
                                }

                                if (toCall.CallingParty.CrmValues == null || toCall.CallingParty.CrmValues.Count == 0)
                                {
                                    toCall.CallingParty.ReadDetailsFromCRM();
                                }

                                toCall.CallingParty.ReadPhoneFieldsFromCRM();

                                // Duplicates are detected by exact PhoneNumber text, so "0123 45"
                                // and "012345" are both kept.
                                foreach (var phone in toCall.CallingParty.RichPhoneNumbersList)
                                {
                                    if (toCall.RichPhoneNumbersList.FirstOrDefault(x => x.PhoneNumber == phone.PhoneNumber) == null)
                                        toCall.RichPhoneNumbersList.Add(phone);
                                }

                            }
                            else if (toCall != null && toCall.CallingParty == null)
                            {
                                if (Debugger.DebuggingIsActive && db != null)
                                {
                                    db.Information("GetNextCall: starting to get all the PDL stuff!");
                                }
                                // Without a calling party, one is fetched from PredictiveDialer by
                                // the phone call ID.
                                toCall.CallingParty = PredictiveDialer.GetCallingPartyFromCall(toCall.PhoneCallID);
                                if (toCall != null)
                                {
                                    if (toCall.CallingParty == null)
                                    {
                                        // Still without a calling party, the record URL is built
                                        // from the accessible server name, honoring ForceIFD, plus
                                        // the relative open URL of the phone call.
                                        if (string.IsNullOrEmpty(toCall.PhoneCallURL))
                                        {
                                            bool force = NorreVio.Controller.ServerSettingsController.Instance.ForceIFD;
                                            toCall.PhoneCallURL = ALVORIA.CrmDataProvider.Helper.InitParameterExtensions.AccessibleCrmServerNameWithOrganisationOverrideWithCrossCheck(UIController.Instance.ManagedConnection.InitParameters, force) + UIController.Instance.MetaData.GetRelativeEntityOpenUrlFromUrlList2011("phonecall", toCall.PhoneCallID);
                                        }

                                        if (Debugger.DebuggingIsActive && db != null)
                                        {
                                            db.Error("GetNextCall: GetActualCallingPartyFromCall(toCall.PhoneCallID) Returned null, PhoneCallURL = " + toCall.PhoneCallURL);
                                        }
                                    }
                                    else if (toCall.CallingParty != null && string.IsNullOrEmpty(toCall.PhoneCallURL))
                                    {
                                        toCall.PhoneCallURL = toCall.CallingParty.PhoneCallURL;
                                    }

                                    if (toCall.CallingParty.CrmValues == null || toCall.CallingParty.CrmValues.Count == 0)
                                    {
                                        toCall.CallingParty.ReadDetailsFromCRM();
                                    }

                                    toCall.CallingParty.ReadPhoneFieldsFromCRM();

                                    foreach (var phone in toCall.CallingParty.RichPhoneNumbersList)
                                    {
                                        if (toCall.RichPhoneNumbersList.FirstOrDefault(x => x.PhoneNumber == phone.PhoneNumber) == null)
                                            toCall.RichPhoneNumbersList.Add(phone);
                                    }

                                }
                                else
                                {
                                    if (Debugger.DebuggingIsActive && db != null)
                                    {
                                        db.Information("Contactnumbers of _CallingPartiesList were not null");
                                    }
                                }
                            }

                            // A call without a primary number takes the first of the calling
                            // party's numbers, trimmed.
                            if (toCall != null && string.IsNullOrEmpty(toCall.PhoneNumber) && toCall.CallingParty != null)
                            {
                                if (Debugger.DebuggingIsActive && db != null)
                                {
                                    db.Information("toCall.PhoneNumber was empty");
                                }

                                if (toCall.CallingParty.RichPhoneNumbersList?.Count > 0)
                                {
                                    var number = toCall.CallingParty.RichPhoneNumbersList[0].PhoneNumber;
                                    if (number != null)
                                        toCall.PhoneNumber = number.Trim();
                                }
                            }
                            if (toCall != null)
                            {
                                // The first rich number becomes the fallback choice that
                                // EstablishSelectedPhoneNumber uses when no number is ticked
                                // ready.
                                if (toCall.RichPhoneNumbersList?.Count > 0)
                                {
                                    toCall.RichPhoneNumbersList[0].TryToSelect = true;
                                }
                            }
                        }
                        catch (Exception d)
                        {
                            // A failure during this enrichment drops the calling party but still
                            // returns the claimed call. An empty primary number gets a placeholder
                            // text.
                            if (Debugger.DebuggingIsActive && db != null)
                            {
                                db.Error(d);
                            }

                            toCall.CallingParty = null;

                            if (string.IsNullOrEmpty(toCall.PhoneNumber))
                            {
                                toCall.PhoneNumber = "DEBUG_No number available. (exception)";
                            }
                        }
                    }
                }

                if (Debugger.DebuggingIsActive && db != null)
                {
                    db.Information(Debugger.GoodByeMessage);
                }
                // The claimed call, or null when nothing could be claimed.
                return toCall;
            }
            catch (Exception exception)
            {
                if (Debugger.DebuggingIsActive && db != null)
                {
                    db.Error(exception);

                    var ex = exception.InnerException;
                    while (ex != null)
                    {
                        db.InnerError(ex);
                        ex = ex.InnerException;
                    }

                    db.LastException = exception;
                }
                if (Debugger.ThrowOnException)
                {
                    throw exception;
                }
                else
                {
                    if (Debugger.DebuggingIsActive && db != null)
                    {
                        db.Information(Debugger.ByeMessageWithException);
                    }
                }
            }
            finally
            {
                if (Debugger.DebuggingIsActive && db != null)
                {
                    db.StopMemberDebugging();
                }
            }

            // Reached only after a swallowed exception, so callers see the same null as for an
            // exhausted list.
            return null;
        }

        private void Toggle_RichPhoneNumberList(PlannedPhoneCall call)
        {
            // Empties only the calling party's own number list; the call's list stays as it is.
            // Nothing happens for a null call or an empty list.
            if (call != null)
            {
                if (call.CallingParty != null && call.CallingParty.RichPhoneNumbersList != null && call.CallingParty.RichPhoneNumbersList.Count > 0)
                {
                    call.CallingParty.RichPhoneNumbersList.Clear();
                }
            }
        }

        /// <summary>
        /// Reads the phone number of the phone call from CRM and puts it as first entry into the rich phone numbers list.
        /// </summary>
        /// <param name="call">The planned phone call.</param>
        private static void SyncPrimaryPhoneNumber(PlannedPhoneCall call)
        {
            // Reads the phone call record's primary number from CRM through a single column. The
            // value replaces the local PhoneNumber only when it is non-empty and differs.
            if (call != null)
            {
                // This CRM round trip is synchronous and runs on the caller's thread.
                var retrievedPhoneCall = UIController.Instance.ManagedConnection.CrmCommunicator.Retrieve("phonecall", call.PhoneCallID, new Microsoft.Xrm.Sdk.Query.ColumnSet(StringResolver.Resolve(-1265902357)));
                if (retrievedPhoneCall != null)
                {
                    object readValueAsObject = null;
                    if (retrievedPhoneCall.Attributes.TryGetValue(StringResolver.Resolve(-1265902357), out readValueAsObject))
                    {
                        // A non-string value gives null here and leaves PhoneNumber unchanged.
                        var readNumber = readValueAsObject as string;
                        // string.Compare here is culture-aware and case-sensitive. Equal text
                        // leaves the field alone.
                        if (!string.IsNullOrEmpty(readNumber) && string.Compare(call.PhoneNumber, readNumber) != 0)
                        {
                            call.PhoneNumber = readNumber;
                        }
                    }
                }

                // The rich list keeps the primary number as its first entry.
                if (!string.IsNullOrEmpty(call.PhoneNumber))
                {
                    // With neither a primary entry nor an entry holding this number, a primary
                    // entry is inserted at index 0, ready for a call. For example, PhoneNumber
                    // "123" and an empty list give a single primary entry "123".
                    if (call.RichPhoneNumbersList.FirstOrDefault(x => x.CrmAttributeName == StringResolver.Resolve(-1265922087) || x.PhoneNumber == call.PhoneNumber) == null)
                    {
                        var primaryNumber = new CrmPhoneNumber();
                        primaryNumber.ReadyForCall = true;
                        primaryNumber.PhoneNumber = call.PhoneNumber;
                        primaryNumber.CrmAttributeName = StringResolver.Resolve(-1265922087);
                        call.RichPhoneNumbersList.Insert(0, primaryNumber);
                        return;
                    }

                    // A primary entry with an outdated number is replaced. RemoveAt(0) relies on
                    // that entry being first, which the insertion above maintains. When the number
                    // exists only under another attribute name and no outdated primary entry is
                    // present, nothing is inserted.
                    if (call.RichPhoneNumbersList.FirstOrDefault(x => x.CrmAttributeName == StringResolver.Resolve(-1265922087) && x.PhoneNumber != call.PhoneNumber) != null)
                    {
                        try
                        {
                            // Errors during the swap are ignored and leave the list as it was at
                            // that point.
                            call.RichPhoneNumbersList.RemoveAt(0);
                            var primaryNumber = new CrmPhoneNumber();
                            primaryNumber.ReadyForCall = true;
                            primaryNumber.PhoneNumber = call.PhoneNumber;
                            primaryNumber.CrmAttributeName = StringResolver.Resolve(-1265922087);
                            call.RichPhoneNumbersList.Insert(0, primaryNumber);
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handler for UIController.PDLListChanged, subscribed in the PDList constructor. It flags
        /// this item's list as changed when it was removed, or when it was modified while this
        /// client still holds the claim on the current call and the campaign activity is no longer
        /// valid.
        /// </summary>
        [MethodName("PDLListChanged")]
        internal void OnPdlListChanged(UIController.eOperation operation, List<PDList> lists)
        {
            IDebugger db = null;
            if (Debugger.DebuggingIsActive)
            {
                db = Debugger.UserDebugger.StartMemberDebugging("PDLListChanged", null);
            }

            try
            {
                #region Update or Delete
                // Logik:
                // Bei Update oder Delete wird die PDLListChanged Warnung im View angezeigt
                if (operation == UIController.eOperation.modified)
                {
                    // A modified list matters only when all of these hold: same ID, a claimed call
                    // that PredictiveDialer still reports as Claimed and last claimed by this
                    // client, and PredictiveDialer no longer considering the campaign activity
                    // valid.
                    foreach (var p in lists)
                    {
                        if (this.MyPDList != null && MyPDList.ID == p.ID && ClaimedPhoneCall != null && PredictiveDialer.GetPDState(ClaimedPhoneCall.PhoneCallID) == PDCallState.Claimed && PredictiveDialer.IsLastClaimFromMe(ClaimedPhoneCall.PhoneCallID) && !PredictiveDialer.IsCampaignActivityValid(this.MyPDList.ID))
                        {
                            // The text is chosen by the two-letter language of the current thread
                            // culture: "DE" gives German, anything else gives English.
                            if (Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.ToUpper() == "DE") { this.PdlListChangeText = "Die PDL-Liste wird geschlossen, weil ein Wert geändert wurde und die PDL-Liste nicht mehr konsistent ist, bzw. nicht mehr alle Kriterien erfüllt. (Beispiel: Datenherkunft ist nicht mehr auf \"aus PDL\" gestellt)"; } else { this.PdlListChangeText = "The PDL-List will be closed because one value was changed and the PDL-List is not consistent anymore and does not full fill all requirements anymore. (Example: Data origin is not \"generated from PDL\")"; }
                            // Assigned through the setter, so a dialer in Precalling switches to
                            // PDLChanged right away.
                            this.PdlListIsChanged = true;
                        }
                    }
                }
                else if (operation == UIController.eOperation.removed)
                {
                    // A removed list is flagged regardless of any claim.
                    foreach (var p in lists)
                    {
                        if (this.MyPDList != null && MyPDList.ID == p.ID)
                        {
                            if (Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.ToUpper() == "DE") { this.PdlListChangeText = "Die PDL-Liste wird geschlossen, weil sie in den Zielen entfernt wurde."; } else { this.PdlListChangeText = "The PDL-List will be closed because it was deleted in the targets."; }
                            this.PdlListIsChanged = true;
                        }
                    }
                }
                #endregion

                if (Debugger.DebuggingIsActive && db != null)
                {
                    db.Information(Debugger.GoodByeMessage);
                }
            }
            catch (Exception exception)
            {
                if (Debugger.DebuggingIsActive && db != null)
                {
                    db.Error(exception);

                    var ex = exception.InnerException;
                    while (ex != null)
                    {
                        db.InnerError(ex);
                        ex = ex.InnerException;
                    }

                    db.LastException = exception;
                }
                if (Debugger.ThrowOnException)
                {
                    throw exception;
                }
                else
                {
                    if (Debugger.DebuggingIsActive && db != null)
                    {
                        db.Information(Debugger.ByeMessageWithException);
                    }
                }
            }
            finally
            {
                if (Debugger.DebuggingIsActive && db != null)
                {
                    db.StopMemberDebugging();
                }
            }
        }

        internal void ResetState()
        {
            // Writes the fields behind the state without their setters, so no change notifications
            // are raised and no state branch runs. dialerState becomes Unknown even while no list
            // is attached.
            this.pauseTimer = 0;
            // The only property assignment here: it stops the pause timer and detaches its
            // handler, which writing the field would not do.
            this.IsPaused = false;
            this.timeDuration = 0;
            this.timeLeftToCall = 0;
            this.timeLeftToProcess = 0;
            // The Autocalling, Precalling and Postprocessing timers see the new value on their
            // next tick and detach.
            this.dialerState = DialerStateEnum.Unknown;
            this.isPaused = false;
            this.pausePossible = true;
            this.section1And3Hide = false;
            this.pdlListIsChanged = false;
        }

        /// <summary>
        /// Sets the PD state in the list.
        /// </summary>
        /// <param name="pdlistItem">The planned phone call.</param>
        [MethodName("SetPDStateInList")]
        internal void SetPdStateInList(PlannedPhoneCall pdlistItem)
        {
            IDebugger db = null;
            if (Debugger.DebuggingIsActive)
            {
                db = Debugger.UserDebugger.StartMemberDebugging("SetPDStateInList", null);
            }

            try
            {
                // Entries are matched by PhoneCallID. At most one entry changes, because each
                // branch breaks.
                foreach (var item in this.myPDList.PlannedPhoneCallsList)
                {
                    if (pdlistItem.PhoneCallID == item.PhoneCallID)
                    {
                        // An incoming entry with priority 0 replaces a stored entry with a
                        // different priority and moves to the front, where GetNextCall looks
                        // first. The break directly after changing the collection ends the
                        // enumeration before it could continue over the modified list.
                        if (pdlistItem.Priority == 0 && item.Priority != 0)
                        {
                            this.myPDList.PlannedPhoneCallsList.Remove(item);
                            this.myPDList.PlannedPhoneCallsList.Insert(0, pdlistItem);
                            break;
                        }
                        else
                        {
                            // In every other case only the state is copied onto the stored entry.
                            item.PhoneCall_State = pdlistItem.PhoneCall_State;
                            break;
                        }
                    }
                }
                if (Debugger.DebuggingIsActive && db != null)
                {
                    db.Information(Debugger.GoodByeMessage);
                }
            }
            catch (Exception exception)
            {
                if (Debugger.DebuggingIsActive && db != null)
                {
                    db.Error(exception);

                    var ex = exception.InnerException;
                    while (ex != null)
                    {
                        db.InnerError(ex);
                        ex = ex.InnerException;
                    }

                    db.LastException = exception;
                }
                if (Debugger.ThrowOnException)
                {
                    throw exception;
                }
                else
                {
                    if (Debugger.DebuggingIsActive && db != null)
                    {
                        db.Information(Debugger.ByeMessageWithException);
                    }
                }
            }
            finally
            {
                if (Debugger.DebuggingIsActive && db != null)
                {
                    db.StopMemberDebugging();
                }
            }
        }

        #region PDLCallFailedStuff
        /// <summary>
        /// Checks the custom text field and executes the call failed command.
        /// </summary>
        private void OnCallFailedCommand()
        {
            // The third custom field must be filled before a call may be marked failed. A blocked
            // check ends here without focus change or outcome.
            if (this.InvokeSaveCheckAllCustomTextFields3())
            {
                // Requests keyboard focus through the Focus message before the outcome is
                // processed.
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<string>(StringResolver.Resolve(-1265925268), "Focus");
                this.CallFailedCommandExecutionBlock();
            }
        }

        /// <summary>
        /// _s the call failed command execution block.
        /// </summary>
        [MethodName("_callFailedCommandExecutionBlock")]
        private void CallFailedCommandExecutionBlock()
        {
            IDebugger db = null;

            if (Debugger.DebuggingIsActive)
            {
                db = Debugger.UserDebugger.StartMemberDebugging("_callFailedCommandExecutionBlock", null);
            }

            try
            {
                try
                {
                    // Stores the wrap-up seconds for the claimed call in the background. The
                    // values are computed now, before any timer moves on.
                    this.SavePostprocessingTimeAsync(this.ClaimedPhoneCall.PhoneCallID);
                    if (Debugger.DebuggingIsActive && db != null)
                    {
                        db.Information(StringResolver.Resolve(-1265924439));
                    }

                    // Saving the text directly requires CRM interaction to be off and unsaved text
                    // to exist. In every other case the web control is asked to save, when
                    // InvokeSavePDL is set.
                    if (!AllowCrmInteraction && this.SaveTextCommand.CanExecute(null))
                    {
                        this.SaveTextCommand.Execute(null);
                    }
                    else
                    {
                        if (RegistryController.Instance.InvokeSavePDL)
                        {
                            this.InvokeSave();
                        }

                        if (Debugger.DebuggingIsActive && db != null)
                        {
                            db.Information("Saving via InvokeSave executed as 'AllowCrmInterAction' is still set to 'true' and 'SaveTextCommand' CanExecute is 'false' ");
                        }
                    }
                }
                catch
                {
                }

                // Adjust pdl item in list
                try
                {
                    if (Debugger.DebuggingIsActive && db != null)
                    {
                        db.Information("Set PDState to Finished for phonecall");
                    }

                    // The local state and the list entry change first. The outcome commands then
                    // disable themselves, because their CanExecute requires Claimed.
                    this.ClaimedPhoneCall.PhoneCall_State = PDCallState.Fail;
                    this.SetPdStateInList(this.ClaimedPhoneCall);

                    try
                    {
                        // Errors from the remote state change and the closing of the call are only
                        // traced, and the next call still follows.
                        PredictiveDialer.SetPDState(ClaimedPhoneCall.PhoneCallID, PDCallState.Fail);
                        PredictiveDialer.CloseTheCall(ClaimedPhoneCall.PhoneCallID);

                    }
                    catch (Exception exception)
                    {
                        if (Debugger.DebuggingIsActive && db != null)
                        {
                            db.Error(exception.Message, exception);
                        }
                    }


                    if (Debugger.DebuggingIsActive && db != null)
                    {
                        db.Information("Showing next call after while");
                    }

                    // The next call waits SavingTimeInterval milliseconds when the web control
                    // save was requested, and 500 ms otherwise. The save request above is
                    // therefore sent before the record changes.
                    System.Windows.Threading.DispatcherTimer dispatcherTimerSkippedCall = new System.Windows.Threading.DispatcherTimer();
                    if (RegistryController.Instance.InvokeSavePDL)
                    {
                        dispatcherTimerSkippedCall.Interval = TimeSpan.FromMilliseconds(RegistryController.Instance.SavingTimeInterval);
                    }
                    else
                    {
                        dispatcherTimerSkippedCall.Interval = TimeSpan.FromMilliseconds(500);
                    }

                    EventHandler dispatcherTimerSkippedCall_ = null;
                    dispatcherTimerSkippedCall_ = (s, e) =>
                    {
                        dispatcherTimerSkippedCall.Tick -= dispatcherTimerSkippedCall_;
                        dispatcherTimerSkippedCall.Stop();
                        // Goes through the next-call command's CanExecute, so nothing happens
                        // while the flag from an earlier next or skip click is still set.
                        if (this.nextCallCommand.CanExecute(null))
                        {
                            this.nextCallCommand.Execute(null);
                        }
                    };
                    dispatcherTimerSkippedCall.Tick += dispatcherTimerSkippedCall_;
                    dispatcherTimerSkippedCall.Start();
                }
                catch (Exception exception)
                {
                    if (Debugger.DebuggingIsActive && db != null)
                    {
                        db.Error(exception.Message, exception);
                    }
                }

                if (Debugger.DebuggingIsActive && db != null)
                {
                    db.Information(Debugger.GoodByeMessage);
                }
            }
            catch (Exception exception)
            {
                if (Debugger.DebuggingIsActive && db != null)
                {
                    db.Error(exception);

                    var ex = exception.InnerException;
                    while (ex != null)
                    {
                        db.InnerError(ex);
                        ex = ex.InnerException;
                    }

                    db.LastException = exception;
                }
                if (Debugger.ThrowOnException)
                {
                    throw exception;
                }
                else
                {
                    if (Debugger.DebuggingIsActive && db != null)
                    {
                        db.Information(Debugger.ByeMessageWithException);
                    }
                }
            }
            finally
            {
                if (Debugger.DebuggingIsActive && db != null)
                {
                    db.StopMemberDebugging();
                }
            }
        }
        /// <summary>
        /// Determines whether this instance can execute the call failed command.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance can execute the call failed command; otherwise, <c>false</c>.
        /// </returns>
        private bool CanExecuteCallFailedCommand()
        {
            // Enabled only while unpaused and while the claimed call is still locally Claimed.
            // Once an outcome is recorded it stays disabled until a new call is claimed.
            if (this.IsPaused)
            {
                return false;
            }

            if (this.ClaimedPhoneCall != null && this.ClaimedPhoneCall.PhoneCall_State == PDCallState.Claimed)
            {
                return true;
            }

            return false;
        }
        #endregion

        #region PDLCallRescheduleStuff
        /// <summary>
        /// Checks the custom text field and asks for a rescheduling date.
        /// </summary>
        private void OnCallRescheduleCommand()
        {
            // Needs the first custom field filled and no date request already pending.
            if (this.InvokeSaveCheckAllCustomTextFields() && this.rescheduleAvailable)
            {
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<string>(StringResolver.Resolve(-1265925268), "Focus");
                // The static lock is shared by every item. Inside it, the cleared flag blocks
                // further reschedule requests until an answer arrives.
                lock (syncLockItem)
                {
                    this.rescheduleAvailable = false;
                    // Registers this item for the answer under its own token, with
                    // receiveDerivedMessagesToo set, then sends today's date under a different
                    // token as the request. OnRescheduleDateReceived unregisters again.
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<DateTime>(this, StringResolver.Resolve(-1265897144), true, this.OnRescheduleDateReceived);
                    // DateTime.Today is already local, so ToLocalTime leaves it unchanged.
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<DateTime>(DateTime.Today.ToLocalTime(), StringResolver.Resolve(-1265925303));
                }
            }
        }

        /// <summary>
        /// Receives the rescheduling date chosen by the user.
        /// </summary>
        /// <param name="rescheduleDate">The chosen date.</param>
        private void OnRescheduleDateReceived(DateTime rescheduleDate)
        {
            // Rescheduling is re-enabled and the registration removed before the date is checked,
            // so an answer of DateTime.MinValue also frees the command. That value writes nothing.
            this.rescheduleAvailable = true;
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister<DateTime>(this, StringResolver.Resolve(-1265897144));
            if (rescheduleDate != DateTime.MinValue)
            {
                this.CallRescheduleCommandExecutionBlock(rescheduleDate);
            }
        }

        /// <summary>
        /// Saves the entered text like the other outcome commands, then marks the claimed call as
        /// rescheduled to the given time, locally and in PredictiveDialer, and moves on to the next
        /// call after a delay.
        /// </summary>
        [MethodName("_callRescheduleCommandExecutionBlock")]
        private void CallRescheduleCommandExecutionBlock(DateTime FromWebViewFrame)
        {
            IDebugger db = null;
            if (Debugger.DebuggingIsActive)
            {
                db = Debugger.UserDebugger.StartMemberDebugging("_callRescheduleCommandExecutionBlockSub", null);
            }

            try
            {
                // Save Description via save Button
                try
                {
                    // Save errors are ignored, so the reschedule is still recorded.
                    this.SavePostprocessingTimeAsync(this.ClaimedPhoneCall.PhoneCallID);
                    if (!AllowCrmInteraction && this.SaveTextCommand.CanExecute(null))
                    {
                        this.SaveTextCommand.Execute(null);
                    }
                    else if (RegistryController.Instance.InvokeSavePDL)
                    {
                        this.InvokeSave();
                    }

                    if (Debugger.DebuggingIsActive && db != null)
                    {
                        db.Information("Saving via InvokeSave executed as 'AllowCrmInterAction' is still set to 'true' and 'SaveTextCommand' CanExecute is 'false' ");
                    }
                }
                catch
                {
                }

                // Created before the try so that the failure path can stop it.
                var dispatcherTimerSkippedCall = new System.Windows.Threading.DispatcherTimer();


                #region set rescheduling time for the call to be executed again (if a time is set)
                try
                {
                    // ToLocalTime converts Utc values and treats Unspecified ones as UTC, while a
                    // Local value stays unchanged. For example, an Unspecified midnight becomes
                    // 01:00 in a zone one hour ahead of UTC.
                    var dt = FromWebViewFrame.ToLocalTime();
                    {
                        // write new datetime in datebase
                        if (Debugger.DebuggingIsActive && db != null)
                        {
                            db.Information("Set rescheduling date to " + dt.ToString());
                        }

                        this.ClaimedPhoneCall.PhoneCall_State = PDCallState.Rescheduled;
                        // Priority 0 is set before SetPdStateInList, which moves an entry to the
                        // front only when the incoming priority is 0 and the stored one is not.
                        this.ClaimedPhoneCall.Priority = 0;
                        this.SetPdStateInList(this.ClaimedPhoneCall);
                        this.ClaimedPhoneCall.NextPossibleCall = dt;
                        // The remote state carries the reschedule time.
                        PredictiveDialer.SetPDState(ClaimedPhoneCall.PhoneCallID, PDCallState.Rescheduled, dt);


                        if (RegistryController.Instance.InvokeSavePDL)
                        {
                            dispatcherTimerSkippedCall.Interval = TimeSpan.FromMilliseconds(RegistryController.Instance.SavingTimeInterval);
                        }
                        else
                        {
                            dispatcherTimerSkippedCall.Interval = TimeSpan.FromMilliseconds(500);
                        }

                        EventHandler dispatcherTimerSkippedCall_ = null;
                        dispatcherTimerSkippedCall_ = (s, e) =>
                        {
                            dispatcherTimerSkippedCall.Tick -= dispatcherTimerSkippedCall_;
                            dispatcherTimerSkippedCall.Stop();
                            if (this.nextCallCommand.CanExecute(null))
                            {
                                this.nextCallCommand.Execute(null);
                            }
                        };
                        dispatcherTimerSkippedCall.Tick += dispatcherTimerSkippedCall_;
                        dispatcherTimerSkippedCall.Start();
                    }
                }
                catch (Exception exceptionRescheduleTask)
                {
                    if (Debugger.DebuggingIsActive && db != null)
                    {
                        db.Error("Error while setting rescheduling date", exceptionRescheduleTask);
                    }

                    // On failure the delayed next-call timer is stopped, the call's next possible
                    // time is set to today, and the finally block takes the next call immediately.
                    try
                    {
                        dispatcherTimerSkippedCall.Stop();
                        dispatcherTimerSkippedCall.IsEnabled = false;
                    }
                    catch
                    {
                    }

                    try
                    {
                        try
                        {
                            if (this.ClaimedPhoneCall != null && this.ClaimedPhoneCall.PhoneCallID != Guid.Empty)
                            {
                                PredictiveDialer.SetNextPossibleCall(this.ClaimedPhoneCall.PhoneCallID, DateTime.Today.ToLocalTime());
                            }
                        }
                        catch (Exception exceptionNextPossibleCall)
                        {
                            // Wraps the error in a CustomException with code 9876. It propagates
                            // after the finally block has moved to the next call and is handled by
                            // the outer catch.
                            throw new CustomException(9876, StringResolver.Resolve(-1265924688), exceptionNextPossibleCall);
                        }
                    }
                    finally
                    {
                        if (Debugger.DebuggingIsActive && db != null)
                        {
                            db.Information(StringResolver.Resolve(-1265924768));
                        }

                        if (this.nextCallCommand.CanExecute(null))
                        {
                            this.nextCallCommand.Execute(null);
                        }
                    }
                }
                #endregion

                if (Debugger.DebuggingIsActive && db != null)
                {
                    db.Information(Debugger.GoodByeMessage);
                }
            }
            catch (Exception exception)
            {
                if (Debugger.DebuggingIsActive && db != null)
                {
                    db.Error(exception);

                    var ex = exception.InnerException;
                    while (ex != null)
                    {
                        db.InnerError(ex);
                        ex = ex.InnerException;
                    }

                    db.LastException = exception;
                }
                if (Debugger.ThrowOnException)
                {
                    throw exception;
                }
                else
                {
                    if (Debugger.DebuggingIsActive && db != null)
                    {
                        db.Information(Debugger.ByeMessageWithException);
                    }
                }
            }
            finally
            {
                if (Debugger.DebuggingIsActive && db != null)
                {
                    db.StopMemberDebugging();
                }
            }
        }
        private bool CanExecuteCallRescheduleCommand()
        {
            // Disabled while a date request is pending, while paused, or once the claimed call has
            // left the Claimed state.
            if (this.rescheduleAvailable == false)
            {
                return false;
            }

            if (this.IsPaused)
            {
                return false;
            }

            if (this.ClaimedPhoneCall != null && this.ClaimedPhoneCall.PhoneCall_State == PDCallState.Claimed)
            {
                return true;
            }

            return false;
        }
        #endregion

        #region PDLCallSuccessStuff
        /// <summary>
        /// Checks the custom text field and executes the call success command.
        /// </summary>
        private void OnCallSuccessCommand()
        {
            // The second custom field guards the success outcome.
            if (this.InvokeSaveCheckAllCustomTextFields2())
            {
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<string>(StringResolver.Resolve(-1265925268), "Focus");
                this.CallSuccessCommandExecutionBlock();
            }
        }

        /// <summary>
        /// _s the call success command execution block.
        /// </summary>
        [MethodName("_callSuccessCommandExecutionBlock")]
        private void CallSuccessCommandExecutionBlock()
        {
            IDebugger db = null;
            if (Debugger.DebuggingIsActive)
            {
                db = Debugger.UserDebugger.StartMemberDebugging("_callSuccessCommandExecutionBlock", null);
            }

            try
            {
                // Save Description via save Button
                try
                {
                    this.SavePostprocessingTimeAsync(this.ClaimedPhoneCall.PhoneCallID);
                    // Same choice between direct text save and web control save as the failed
                    // command. Save errors are ignored, so the outcome is still recorded.
                    if (!AllowCrmInteraction && this.SaveTextCommand.CanExecute(null))
                    {
                        this.SaveTextCommand.Execute(null);
                    }
                    else if (RegistryController.Instance.InvokeSavePDL)
                    {
                        this.InvokeSave();
                    }
                }
                catch
                {
                }

                // Adjust pdl item in list
                try
                {
                    // The Successful state disables this and the other outcome commands for the
                    // current call.
                    this.ClaimedPhoneCall.PhoneCall_State = PDCallState.Successful;
                    this.SetPdStateInList(ClaimedPhoneCall);

                    try
                    {
                        PredictiveDialer.SetPDState(ClaimedPhoneCall.PhoneCallID, PDCallState.Successful);
                        PredictiveDialer.CloseTheCall(ClaimedPhoneCall.PhoneCallID);
                    }
                    catch (Exception exception)
                    {
                        if (Debugger.DebuggingIsActive && db != null)
                        {
                            db.Error(exception.Message, exception);
                        }
                    }

                    // Same delay rule as the failed command before the next call.
                    System.Windows.Threading.DispatcherTimer dispatcherTimerSkippedCall = new System.Windows.Threading.DispatcherTimer();
                    if (RegistryController.Instance.InvokeSavePDL)
                    {
                        dispatcherTimerSkippedCall.Interval = TimeSpan.FromMilliseconds(RegistryController.Instance.SavingTimeInterval);
                    }
                    else
                    {
                        dispatcherTimerSkippedCall.Interval = TimeSpan.FromMilliseconds(500);
                    }

                    EventHandler dispatcherTimerSkippedCall_ = null;
                    dispatcherTimerSkippedCall_ = (s, e) =>
                    {
                        dispatcherTimerSkippedCall.Tick -= dispatcherTimerSkippedCall_;
                        dispatcherTimerSkippedCall.Stop();
                        if (this.nextCallCommand.CanExecute(null))
                        {
                            this.nextCallCommand.Execute(null);
                        }
                    };

                    dispatcherTimerSkippedCall.Tick += dispatcherTimerSkippedCall_;
                    dispatcherTimerSkippedCall.Start();
                }
                catch (Exception exception)
                {
                    if (Debugger.DebuggingIsActive && db != null)
                    {
                        db.Error(exception.Message, exception);
                    }
                }

                if (Debugger.DebuggingIsActive && db != null)
                {
                    db.Information(Debugger.GoodByeMessage);
                }
            }
            catch (Exception exception)
            {
                if (Debugger.DebuggingIsActive && db != null)
                {
                    db.Error(exception);

                    var ex = exception.InnerException;
                    while (ex != null)
                    {
                        db.InnerError(ex);
                        ex = ex.InnerException;
                    }

                    db.LastException = exception;
                }
                if (Debugger.ThrowOnException)
                {
                    throw exception;
                }
                else
                {
                    if (Debugger.DebuggingIsActive && db != null)
                    {
                        db.Information(Debugger.ByeMessageWithException);
                    }
                }
            }
            finally
            {
                if (Debugger.DebuggingIsActive && db != null)
                {
                    db.StopMemberDebugging();
                }
            }
        }

        /// <summary>
        /// Determines whether this instance can Executes the call success command.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance can execute the call success command; otherwise, <c>false</c>.
        /// </returns>
        private bool CanExecuteCallSuccessCommand()
        {
            // Same rule as the failed and reschedule commands, without the pending-date check.
            if (this.IsPaused)
            {
                return false;
            }

            if (this.ClaimedPhoneCall != null && this.ClaimedPhoneCall.PhoneCall_State == PDCallState.Claimed)
            {
                return true;
            }

            return false;
        }
        #endregion

        /// <summary>
        /// Handles a newly created active call and attaches the call state handler.
        /// </summary>
        /// <param name="call">The call item.</param>
        private void OnNewActiveCallCreated(CTICallItem call)
        {
            // Acts only for an attached list. The handler unsubscribes itself, so only the first
            // active call after dialing is linked.
            if (this.IsListAttached)
            {
                UIController.Instance.LinkedPluginDataManager.NewActiveCallCreated -= UIController.Instance.LinkedPluginDataManager.OnNewActiveCallDelegateHandler;
                // Takes the plugin data manager's active call rather than the call argument.
                this.dialedcall = UIController.Instance.LinkedPluginDataManager.ActiveCTICall;
                if (this.dialedcall != null)
                {
                    // Links the CTI call to the CRM entity of the calling party and to the claimed
                    // phone call activity, and marks its CRM info as read.
                    if (this.ClaimedPhoneCall.CallingParty != null)
                    {
                        Guid entityGuid = this.ClaimedPhoneCall.CallingParty.EntityGuid;
                        string entityTypeName = this.ClaimedPhoneCall.CallingParty.EntityObjectTypeName;
                        this.dialedcall.CrmInfoRead = true;
                        this.dialedcall.AssignedDataObject = new NorreVio.Classes.CrmMetaDataObject(entityGuid, entityTypeName);
                        this.dialedcall.ActivityGUID = this.ClaimedPhoneCall.PhoneCallID;
                    }

                    if (!this.webControlVisible)
                    {
                        this.WebControlVisible = true;
                    }

                    // The handler is stored on the call so that OnDialedCallStateChanged can
                    // remove exactly this subscription.
                    this.dialedcall._OnCallStateChangeHandler = new CTICallItem.CallStateChange(this.OnDialedCallStateChanged);
                    this.dialedcall.OnCallStateChange += this.dialedcall._OnCallStateChangeHandler;
                }
            }
        }

        /// <summary>
        /// Updates the dialer state according to the state of the dialed call.
        /// </summary>
        /// <param name="call">The call item.</param>
        private void OnDialedCallStateChanged(CTICallItem call)
        {
            // A disconnect unsubscribes. From Dialing or Connected it ends the call through
            // Finished; in other states only the reference is cleared.
            if (call.ActiveCallState == ALVORIA.PluginInterfaces.TAPI3LibComponents.CALL_STATE.CS_DISCONNECTED)
            {
                this.dialedcall.OnCallStateChange -= this.dialedcall._OnCallStateChangeHandler;
                if (this.DialerState == DialerStateEnum.Dialing || this.DialerState == DialerStateEnum.Connected)
                {
                    this.DialerState = DialerStateEnum.Finished;
                }

                this.dialedcall = null;
                return;
            }

            // A connection moves Dialing to Connected, whose timer opens the record one second
            // later.
            if (call.ActiveCallState == ALVORIA.PluginInterfaces.TAPI3LibComponents.CALL_STATE.CS_CONNECTED && this.DialerState == DialerStateEnum.Dialing)
            {
                this.DialerState = DialerStateEnum.Connected;
            }
        }

        /// <summary>
        /// Starts the timer counting down the postprocessing time.
        /// </summary>
        private void StartAutoPostprocessingTimer()
        {
            // Counts TimeLeftToProcess down once per second. With 30 post-processing seconds,
            // SkippingCall follows after 30 ticks. Only an exact 0 ends it, and a pause does not
            // hold it.
            DispatcherTimer dispatcherTimerPostProcessing = new DispatcherTimer();
            dispatcherTimerPostProcessing.Interval = TimeSpan.FromMilliseconds(1000);
            EventHandler dispatcherTimerPostProcessing_ = null;

            dispatcherTimerPostProcessing_ = (s, e) =>
            {
                // Leaving Postprocessing, for example when an outcome command moves to the next
                // call, cancels the countdown on its next tick.
                if (this.dialerState != DialerStateEnum.Postprocessing)
                {
                    dispatcherTimerPostProcessing.Tick -= dispatcherTimerPostProcessing_;
                    dispatcherTimerPostProcessing.Stop();
                    return;
                }

                this.TimeLeftToProcess--;
                if (this.timeLeftToProcess == 0)
                {
                    dispatcherTimerPostProcessing.Tick -= dispatcherTimerPostProcessing_;
                    dispatcherTimerPostProcessing.Stop();
                    this.DialerState = DialerStateEnum.SkippingCall;
                }
            };

            dispatcherTimerPostProcessing.Tick += (dispatcherTimerPostProcessing_);
            dispatcherTimerPostProcessing.Start();
        }

        /// <summary>
        /// Starts the timer counting up the time after the call.
        /// </summary>
        private void StartManualPostprocessingTimer()
        {
            // Counts TimeAfterCall up from 0. With 30 post-processing seconds, SkippingCall
            // follows on the 30th tick. A limit of 0 is never met, since the first tick already
            // gives 1.
            DispatcherTimer dispatcherTimerPostProcessing = new DispatcherTimer();
            dispatcherTimerPostProcessing.Interval = TimeSpan.FromMilliseconds(1000);
            EventHandler dispatcherTimerPostProcessing_ = null;

            dispatcherTimerPostProcessing_ = (s, e) =>
            {
                if (this.dialerState != DialerStateEnum.Postprocessing)
                {
                    dispatcherTimerPostProcessing.Tick -= dispatcherTimerPostProcessing_;
                    dispatcherTimerPostProcessing.Stop();
                    return;
                }

                this.TimeAfterCall++;

                // The timer stops at the limit, and the exact equality triggers SkippingCall once.
                if (this.TimeAfterCall == this.PostProcessingTime)
                {
                    dispatcherTimerPostProcessing.Tick -= dispatcherTimerPostProcessing_;
                    dispatcherTimerPostProcessing.Stop();
                    this.DialerState = DialerStateEnum.SkippingCall;
                }
            };

            dispatcherTimerPostProcessing.Tick += (dispatcherTimerPostProcessing_);
            dispatcherTimerPostProcessing.Start();
        }

        /// <summary>
        /// Proceeds to the next call.
        /// </summary>
        [MethodName("_nextCallCommandExecutionBlock")]
        private void ProceedToNextCall()
        {
            // Switches to the next call and its waiting state. A prefetched call is used when it
            // differs from the current one, otherwise a fresh claim pass runs. When both are the
            // same object, including both null, nothing new is fetched.
            IDebugger db = null;
            if (Debugger.DebuggingIsActive)
            {
                db = Debugger.UserDebugger.StartMemberDebugging("_nextCallCommandExecutionBlock", null);
            }

            try
            {
                // Example: after call A was claimed, the setter's task prefetched B, so A differs
                // from B and B becomes current, which queues the prefetch of C. If the prefetch
                // found nothing, PotentiallyClaimedPhoneCall is null and GetNextCall is tried once
                // more.
                if (this.ClaimedPhoneCall != this.PotentiallyClaimedPhoneCall)
                {
                    if (this.PotentiallyClaimedPhoneCall != null)
                    {
                        this.ClaimedPhoneCall = this.PotentiallyClaimedPhoneCall;
                    }
                    else
                    {
                        this.ClaimedPhoneCall = this.GetNextCall();
                    }
                }
                else
                {
                    if (Debugger.DebuggingIsActive && db != null)
                    {
                        db.Information("ClaimedPhoneCall wurde über NextCall geholt!");
                    }
                }

                // DialingPossible is recomputed for the new call.
                this.CheckDialingPossibility();

                // A list change found while claiming takes priority.
                if (this.DialerState == DialerStateEnum.PDLChanged)
                {
                    return;
                }

                if (this.ClaimedPhoneCall == null)
                {
                    if (Debugger.DebuggingIsActive && db != null)
                    {
                        db.Information("ClaimedPhoneCall was null, DialerState is set to Empty powerdialerlistitemviewmodel nextcallcommandexecutionblock");
                    }

                    // With no call left the dialer shows Empty, and NextCallCommandClicked stays
                    // set.
                    this.DialerState = DialerStateEnum.Empty;
                }
                else
                {
                    if (Debugger.DebuggingIsActive && db != null)
                    {
                        db.Information("ClaimedPhoneCall containing " + ClaimedPhoneCall.CallingParty?.PrimaryValue + " and " + ClaimedPhoneCall.PhoneCallURL);
                    }

                    // Next and skip reopen only when a call was found.
                    this.NextCallCommandClicked = false;

                    // Autocalling needs a positive PreProcessingTime, because its countdown acts
                    // only at exactly 0. Auto mode with 0 seconds goes straight to Precalling,
                    // which dials on the first unpaused tick.
                    if (this.PreProcessingTime > 0 && this.IsAutoSchedule)
                    {
                        if (Debugger.DebuggingIsActive && db != null)
                        {
                            db.Information("ClaimedPhoneCall is was not null, DialerState is set to Autocalling powerdialerlistitemviewmodel nextcallcommandexecutionblock");
                        }

                        this.DialerState = DialerStateEnum.Autocalling;
                    }
                    else
                    {
                        if (Debugger.DebuggingIsActive && db != null)
                        {
                            db.Information("ClaimedPhoneCall is was not null, DialerState is set to preCalling powerdialerlistitemviewmodel nextcallcommandexecutionblock");
                        }

                        this.DialerState = DialerStateEnum.Precalling;
                    }
                }

                if (Debugger.DebuggingIsActive && db != null)
                {
                    db.Information(Debugger.GoodByeMessage);
                }
            }
            catch (Exception exception)
            {
                if (Debugger.DebuggingIsActive && db != null)
                {
                    db.Error(exception);

                    var ex = exception.InnerException;
                    while (ex != null)
                    {
                        db.InnerError(ex);
                        ex = ex.InnerException;
                    }

                    db.LastException = exception;
                }
                if (Debugger.ThrowOnException)
                {
                    throw exception;
                }
                else
                {
                    if (Debugger.DebuggingIsActive && db != null)
                    {
                        db.Information(Debugger.ByeMessageWithException);
                    }
                }
            }
            finally
            {
                if (Debugger.DebuggingIsActive && db != null)
                {
                    db.StopMemberDebugging();
                }
            }
        }

        /// <summary>
        /// Timer stuff.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void PauseTimerTimer(object sender, EventArgs e)
        {
            // Tick handler of pauseTimerTimer, attached only while paused. Each second adds one
            // and refreshes PauseTimerDisplay through the property.
            this.PauseTimer++;
        }

        /// <summary>
        /// Checks the dialing possibility.
        /// </summary>
        public void CheckDialingPossibility()
        {
            // A non-blank primary number is enough to allow dialing. Without one, any rich number
            // ready for a call allows it. PhoneNumberChanged only ever sets true, so when no rich
            // number is ready the previous value stays.
            if (this.ClaimedPhoneCall != null)
            {
                if (string.IsNullOrEmpty(this.ClaimedPhoneCall.PhoneNumber) || string.IsNullOrWhiteSpace(this.ClaimedPhoneCall.PhoneNumber))
                {
                    if (this.ClaimedPhoneCall.RichPhoneNumbersList == null || this.ClaimedPhoneCall.RichPhoneNumbersList.Count == 0)
                    {
                        this.DialingPossible = false;
                        return;
                    }
                    else
                    {
                        // ToList iterates over a copy, not over the live collection.
                        this.ClaimedPhoneCall.RichPhoneNumbersList.ToList().ForEach(this.PhoneNumberChanged);
                    }
                }
                else
                {
                    this.DialingPossible = true;
                }
            }
            else
            {
                this.DialingPossible = false;
                return;
            }
        }


        /// <summary>
        /// Computes the wrap-up seconds and the call minutes on the calling thread, then stores
        /// them through PredictiveDialer on a BackgroundWorker. Errors there are only traced.
        /// </summary>
        [MethodName("SavePostprocessingTimeAsync")]
        private void SavePostprocessingTimeAsync(Guid clickedCampaignLineID)
        {
            IDebugger db = null;
            if (Debugger.DebuggingIsActive)
            {
                db = Debugger.UserDebugger.StartMemberDebugging("SavePostprocessingTimeAsync", null);
            }

            try
            {
                if (Debugger.DebuggingIsActive && db != null)
                {
                    db.Information("Started for PhoneCallID " + clickedCampaignLineID.ToString());
                }

                var wrapUpSeconds = 0;
                // Auto mode: configured seconds minus what is left, so 30 with 12 left gives 18.
                // Manual mode: the counted TimeAfterCall.
                if (this.IsAutoSchedule)
                {
                    wrapUpSeconds = this.PostProcessingTime - this.TimeLeftToProcess;
                }
                else
                {
                    wrapUpSeconds = this.TimeAfterCall;
                }

                // Whole seconds of TimeDuration become minutes by integer division plus one. 125 s
                // gives 3, 60 s gives 2, 59 s gives 1, and exactly 0 stays 0.
                var durationMinutes = (int)this.TimeDuration;

                if (durationMinutes != 0)
                {
                    durationMinutes = durationMinutes / 60 + 1;
                }

                // The completion handler is empty, so callers never learn whether the store
                // succeeded.
                var worker = new BackgroundWorker();
                worker.RunWorkerCompleted += delegate (object sender, RunWorkerCompletedEventArgs e)
                {
                };

                worker.DoWork += delegate (object sender, DoWorkEventArgs e)
                {
                    try
                    {
                        PredictiveDialer.SetPostprocessintTime(clickedCampaignLineID, wrapUpSeconds, durationMinutes);
                    }
                    catch (Exception exception)
                    {
                        if (Debugger.DebuggingIsActive && db != null)
                        {
                            db.Error(exception.Message + "\r\n" + exception.StackTrace, exception);
                        }
                    }
                };

                worker.RunWorkerAsync();

                if (Debugger.DebuggingIsActive && db != null)
                {
                    db.Information(Debugger.GoodByeMessage);
                }
            }
            catch (Exception exception)
            {
                if (Debugger.DebuggingIsActive && db != null)
                {
                    db.Error(exception);

                    var ex = exception.InnerException;
                    while (ex != null)
                    {
                        db.InnerError(ex);
                        ex = ex.InnerException;
                    }

                    db.LastException = exception;
                }
                if (Debugger.ThrowOnException)
                {
                    throw exception;
                }
                else
                {
                    if (Debugger.DebuggingIsActive && db != null)
                    {
                        db.Information(Debugger.ByeMessageWithException);
                    }
                }
            }
            finally
            {
                if (Debugger.DebuggingIsActive && db != null)
                {
                    db.StopMemberDebugging();
                }
            }
        }

        [MethodName("SavePreprocessingTimeAsync")]
        private void SavePreprocessingTimeAsync(Guid clickedCampaignLineID)
        {
            // Stores how long the user spent before dialing, in the background, in the same way as
            // SavePostprocessingTimeAsync.
            IDebugger db = null;
            if (Debugger.DebuggingIsActive)
            {
                db = Debugger.UserDebugger.StartMemberDebugging("SavePreprocessingTimeAsync", null);
            }

            try
            {
                if (Debugger.DebuggingIsActive && db != null)
                {
                    db.Information("Started for PhoneCallID " + clickedCampaignLineID.ToString());
                }

                var worker = new BackgroundWorker();
                var time = 0;

                // Auto mode: PreProcessingTime minus what the countdown left, so 30 with 0 left
                // gives 30; the Precalling seconds that follow in auto mode are not included.
                // Manual mode: the counted TimeBeforeCall.
                if (this.IsAutoSchedule)
                {
                    time = this.PreProcessingTime - this.TimeLeftToCall;
                }
                else
                {
                    time = this.TimeBeforeCall;
                }

                worker.RunWorkerCompleted += delegate (object sender, RunWorkerCompletedEventArgs e)
                {
                };

                worker.DoWork += delegate (object sender, DoWorkEventArgs e)
                {
                    try
                    {
                        PredictiveDialer.SetPreprocessingTime(clickedCampaignLineID, time);
                    }
                    catch (Exception exception)
                    {
                        if (Debugger.DebuggingIsActive && db != null)
                        {
                            db.Error(exception.Message + "\r\n" + exception.StackTrace, exception);
                        }
                    }
                };

                worker.RunWorkerAsync();

                if (Debugger.DebuggingIsActive && db != null)
                {
                    db.Information(Debugger.GoodByeMessage);
                }
            }
            catch (Exception exception)
            {
                if (Debugger.DebuggingIsActive && db != null)
                {
                    db.Error(exception);

                    var ex = exception.InnerException;
                    while (ex != null)
                    {
                        db.InnerError(ex);
                        ex = ex.InnerException;
                    }

                    db.LastException = exception;
                }
                if (Debugger.ThrowOnException)
                {
                    throw exception;
                }
                else
                {
                    if (Debugger.DebuggingIsActive && db != null)
                    {
                        db.Information(Debugger.ByeMessageWithException);
                    }
                }
            }
            finally
            {
                if (Debugger.DebuggingIsActive && db != null)
                {
                    db.StopMemberDebugging();
                }
            }
        }

        #region #MinimizeCommand
        /// <summary>
        /// Gets the Minimize Command
        /// </summary>
        public ICommand MinimizeCommand
        {
            get
            {
                // Executing does nothing. The command's only effect is its CanExecute, which is
                // true while paused.
                return new GalaSoft.MvvmLight.CommandWpf.RelayCommand(() => { }, this.CanExecuteMinimizeCommand);
            }
        }
        #endregion

        #region #SkipCallCommand
        /// <summary>
        /// Gets the skip call command.
        /// </summary>
        public ICommand SkipCallCommand
        {
            get
            {
                // Available until the next-call flag is set.
                return new GalaSoft.MvvmLight.CommandWpf.RelayCommand(this.SkipCallCommandExecutionBlock, this.CanExecuteSkipCallCommand);
            }
        }
        #endregion

        #region #nextCallCommand
        /// <summary>
        /// Gets the next call command.
        /// </summary>
        public ICommand nextCallCommand
        {
            get
            {
                // Built anew on every read. The delayed timers in the outcome commands read it at
                // tick time and so use the current guard.
                return new GalaSoft.MvvmLight.CommandWpf.RelayCommand(this.NextCallCommandExecutionBlock, this.CanExecuteNextCallCommand);
            }
        }
        #endregion

        #region #OpenListContainerCommand
        /// <summary>
        /// Gets the open list container command.
        /// </summary>
        public ICommand OpenListContainerCommand
        {
            get
            {
                return new GalaSoft.MvvmLight.CommandWpf.RelayCommand(this.OpenListContainerCommandExecutionBlock);
            }
        }
        #endregion

        #region #OpenCallingPartyInBrowserCommand
        /// <summary>
        /// Gets the open calling party in browser command.
        /// </summary>
        public ICommand OpenCallingPartyInBrowserCommand
        {
            get
            {
                // Accepts any string, is always enabled and does nothing.
                return new GalaSoft.MvvmLight.CommandWpf.RelayCommand<string>(parameter => { }, parameter => true);
            }
        }
        #endregion

        #region #HouseCommand
        /// <summary>
        /// Gets the house command.
        /// </summary>
        public ICommand HouseCommand
        {
            get
            {
                return new GalaSoft.MvvmLight.CommandWpf.RelayCommand(this.HouseCommandExecutionBlock);
            }
        }
        #endregion

        #region #PauseCommand
        /// <summary>
        /// Gets the pause command.
        /// </summary>
        public ICommand PauseCommand
        {
            get
            {
                // Its CanExecute also updates PausePossible, which is why the DialerState setter
                // calls it.
                return new GalaSoft.MvvmLight.CommandWpf.RelayCommand(this.PauseCommandExecutionBlock, this.CanExecutePauseCommand);
            }
        }
        #endregion

        #region #PDLCallCommand
        /// <summary>
        /// Gets the PDL call command. Enables a call via PhoneNumber Textblocks or ItemsControl Wrap Panel.
        /// </summary>
        public ICommand PDLCallCommand
        {
            get
            {
                // Takes the number to dial as its string parameter.
                return new GalaSoft.MvvmLight.CommandWpf.RelayCommand<string>(this.PDLCallCommandExecutionBlock, this.CanExecutePDLCallCommand);
            }
        }

        /// <summary>
        /// Gets the PDL call command 2. Enables a call via second number button (default button).
        /// </summary>
        public ICommand PDLCallCommand2
        {
            get
            {
                // Dials whatever EstablishSelectedPhoneNumber chooses from the claimed call's
                // numbers.
                return new GalaSoft.MvvmLight.CommandWpf.RelayCommand(this.PDLCallCommand2ExecutionBlock, this.CanExecPDLCallCommand2);
            }
        }

        /// <summary>
        /// PDLs the call command2 execution block.
        /// </summary>
        private void PDLCallCommand2ExecutionBlock()
        {
            // A flagged list change routes to PDLChanged instead of dialing.
            if (this.PdlListIsChanged)
            {
                this.DialerState = DialerStateEnum.PDLChanged;
                return;
            }

            // The claimed call must be set. SelectedPhoneNumber is not cleared first, so a number
            // chosen earlier for this call remains when nothing new is chosen.
            this.EstablishSelectedPhoneNumber();
            if (!string.IsNullOrEmpty(this.ClaimedPhoneCall.SelectedPhoneNumber))
            {
                this.DialerState = DialerStateEnum.Dialing;
            }
            else
            {
                // Nothing to dial, so the dialer goes straight to post-processing.
                this.DialerState = DialerStateEnum.Postprocessing;
            }
        }

        /// <summary>
        /// Chooses SelectedPhoneNumber in this order: the single number ticked ready, or with none
        /// ticked the TryToSelect number; then the primary PhoneNumber; then the first non-empty
        /// rich number. With DisableNumberAfterDialing, the ticked or TryToSelect choice is taken
        /// out of later selection, while the two fallbacks always are.
        /// </summary>
        void EstablishSelectedPhoneNumber()
        {
            // Get ALL phone controls that are checked Ready for Call
            var crmPhoneNumbers = string.Join(StringResolver.Resolve(-1265925155), ClaimedPhoneCall.RichPhoneNumbersList.Where(x => x.ReadyForCall == true).Select(x => x.PhoneNumber));
            // Example: three rich numbers with two ticked ready give a counter of 2. Only message
            // boxes are shown then, and the choice falls to the fallback below.
            var counter = ClaimedPhoneCall.RichPhoneNumbersList.Where(x => x.ReadyForCall == true).ToList().Count;
            if (counter > 1)
            {
                // if user clicks twice: we have a problem!
                ShowMessageBox("Wie lange sind Sie bereits hier? Seit dem Start der Anwendung sind folgende Telefoninstanzen vor Ihnen aufgelaufen: " + counter);
                ShowMessageBox("Der fantastische Testbericht tr58bwdsn578we  nd lautet wie folgt:\r\n" + crmPhoneNumbers);
            }
            else
            {
                if (counter == 0)
                {
                    // if no number is marked, we fetch the first phonenumber element that should be selected
                    var crmPhoneNumberQuestion = ClaimedPhoneCall.RichPhoneNumbersList.Where(x => x.TryToSelect == true).FirstOrDefault();
                    // Finished and GetNextCall set TryToSelect, so this picks the number they
                    // marked.
                    if (crmPhoneNumberQuestion != null)
                    {
                        // disable phone number if setting permits
                        if (UIController.Instance.DisableNumberAfterDialing)
                        {
                            crmPhoneNumberQuestion.TryToSelect = false;
                            crmPhoneNumberQuestion.ReadyForCall = false;
                        }
                        ClaimedPhoneCall.SelectedPhoneNumber = crmPhoneNumberQuestion.PhoneNumber;
                    }
                }
                else if (counter == 1)
                {
                    var crmPhoneNumber2 = ClaimedPhoneCall.RichPhoneNumbersList.Where(x => x.ReadyForCall == true).FirstOrDefault();
                    if (crmPhoneNumber2 != null)
                    {
                        // disable phone number if setting permits
                        if (UIController.Instance.DisableNumberAfterDialing)
                        {
                            crmPhoneNumber2.TryToSelect = false;
                            crmPhoneNumber2.ReadyForCall = false;
                            crmPhoneNumber2.IamTheChoosenOne = false;
                        }
                        ClaimedPhoneCall.SelectedPhoneNumber = crmPhoneNumber2.PhoneNumber;
                    }
                }
            }
        
            // Fallback when nothing was chosen: the primary PhoneNumber. A ready rich entry with
            // the same number is taken out of later selection.
            if (string.IsNullOrEmpty(ClaimedPhoneCall.SelectedPhoneNumber))
            {
                if (!string.IsNullOrEmpty(ClaimedPhoneCall.PhoneNumber))
                {
                    ClaimedPhoneCall.SelectedPhoneNumber = ClaimedPhoneCall.PhoneNumber;
                    // Disable phone number if we dial the primary phone number
                    var crmPhoneNumberPhoneNumber = ClaimedPhoneCall.RichPhoneNumbersList.Where(x => x.ReadyForCall == true && x.PhoneNumber == ClaimedPhoneCall.PhoneNumber).FirstOrDefault();
                    if (crmPhoneNumberPhoneNumber != null)
                    {
                        ClaimedPhoneCall.SelectedPhoneNumber = crmPhoneNumberPhoneNumber.PhoneNumber;

                        crmPhoneNumberPhoneNumber.TryToSelect = false;
                        crmPhoneNumberPhoneNumber.ReadyForCall = false;
                        crmPhoneNumberPhoneNumber.IamTheChoosenOne = false;
                    }
                }
                else
                {
                    // Without a primary number, the first rich entry with non-empty text is dialed
                    // and taken out of selection.
                    var crmPhoneNumberPhoneNumber = ClaimedPhoneCall.RichPhoneNumbersList.Where(x => x.PhoneNumber == x.PhoneNumber && string.IsNullOrEmpty(x.PhoneNumber) == false).FirstOrDefault();
                    if (crmPhoneNumberPhoneNumber != null)
                    {
                        ClaimedPhoneCall.SelectedPhoneNumber = crmPhoneNumberPhoneNumber.PhoneNumber;
                        crmPhoneNumberPhoneNumber.TryToSelect = false;
                        crmPhoneNumberPhoneNumber.ReadyForCall = false;
                        crmPhoneNumberPhoneNumber.IamTheChoosenOne = false;
                    }
                }
            }
        }

        /// <summary>
        /// PDLs the call command2 can execute.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance [can exec PDL call command2]; otherwise, <c>false</c>.
        /// </returns>
        private bool CanExecPDLCallCommand2()
        {
            // Allowed while unpaused and not already dialing or connected.
            if (this.IsPaused)
            {
                return false;
            }

            if (this.DialerState != DialerStateEnum.Connected && this.DialerState != DialerStateEnum.Dialing)
            {
                return true;
            }

            return false;
        }
        #endregion

        #region #PDLDummyCallCommand
        /// <summary>
        /// Gets the PDL dummy call command.
        /// </summary>
        public ICommand PDLDummyCallCommand
        {
            get
            {
                // CanExecute is answered by the main view model for the given parameter.
                return new GalaSoft.MvvmLight.CommandWpf.RelayCommand<object>(this.PDLDummyCallCommandExecutionBlock, parameter => ViewModelLocator.MainStatic.ExecutePDLDummyCallCommand(parameter));
            }
        }

        /// <summary>
        /// PDLs the dummy call command execution block.
        /// </summary>
        /// <param name="phonenumberObject">The phonenumber object.</param>
        private void PDLDummyCallCommandExecutionBlock(object phonenumberObject)
        {
            // The parameter must be a CrmPhoneNumber. A number already used (ReadyForCall false)
            // is ignored. Otherwise it is marked used before dialing, so Finished will not offer
            // it again.
            var crmPhoneNumber = phonenumberObject as CrmPhoneNumber;
            if (!crmPhoneNumber.ReadyForCall)
            {
                return;
            }

            crmPhoneNumber.ReadyForCall = false;

            // This overwrites the primary number of the claimed call. The Dialing branch dials
            // SelectedPhoneNumber, so the clicked number is assigned to it as well.
            this.ClaimedPhoneCall.PhoneNumber = crmPhoneNumber.PhoneNumber;
            this.ClaimedPhoneCall.SelectedPhoneNumber = crmPhoneNumber.PhoneNumber;
            this.DialerState = DialerStateEnum.Dialing;
        }
        #endregion

        #region #PDLsubCallCommand

        /// <summary>
        /// Gets the PDLsub call command.
        /// </summary>
        public ICommand PDLsubCallCommand
        {
            get
            {
                // Same handler shape as the dummy call command; the main view model answers
                // CanExecute through a different method.
                return new GalaSoft.MvvmLight.CommandWpf.RelayCommand<object>(this.PDLsubCallCommandExecutionBlock, parameter => ViewModelLocator.MainStatic.ExecutePDLsubCallCommand(parameter));
            }
        }

        /// <summary>
        /// PDLsubs the call command execution block.
        /// </summary>
        /// <param name="phonenumberObject">The phonenumber object.</param>
        private void PDLsubCallCommandExecutionBlock(object phonenumberObject)
        {
            // Same procedure as the dummy call command: ignore used numbers, mark the clicked one
            // as used, and dial it as both primary and selected number.
            var crmPhoneNumber = phonenumberObject as CrmPhoneNumber;
            if (!crmPhoneNumber.ReadyForCall)
            {
                return;
            }

            crmPhoneNumber.ReadyForCall = false;

            this.ClaimedPhoneCall.PhoneNumber = crmPhoneNumber.PhoneNumber;
            this.ClaimedPhoneCall.SelectedPhoneNumber = crmPhoneNumber.PhoneNumber;
            this.DialerState = DialerStateEnum.Dialing;
        }

        #endregion

        #region #PDLGoToPostProcessingCommand
        /// <summary>
        /// Gets the PDL go to post processing command. Bypasses one time Dialing DialerState so we can switch to Finished State afterwards
        /// </summary>
        public ICommand PDLGoToPostProcessingCommand
        {
            get
            {
                // Enabled only in Finished.
                return new GalaSoft.MvvmLight.CommandWpf.RelayCommand(this.PDLGoToPostProcessingCommandExecutionBlock, this.ExecutePDLGoToPostProcessingCommand);
            }
        }

        /// <summary>
        /// PDLs the go to post processing command execution block.
        /// </summary>
        private void PDLGoToPostProcessingCommandExecutionBlock()
        {
            // From Finished this skips any numbers still ready for a call; Finished by itself
            // would wait for them.
            this.DialerState = DialerStateEnum.Postprocessing;
        }

        /// <summary>
        /// ExecutePDLGoToPostProcessingCommand command can execute.
        /// </summary>
        /// <returns></returns>
        private bool ExecutePDLGoToPostProcessingCommand()
        {
            if (this.DialerState == DialerStateEnum.Finished)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the PDL end call command. Sets DialerState to finished and therefore directly to post processing if AutoDialer and Task should be done.
        /// </summary>
        public ICommand PDLEndCallCommand
        {
            get
            {
                // Enabled in every state except Finished.
                return new GalaSoft.MvvmLight.CommandWpf.RelayCommand(this.PDLEndCallCommandExecutionBlock, this.CanExecutePDLEndCallCommand);
            }
        }

        /// <summary>
        /// PDLEEndCallCommand command execution block.
        /// </summary>
        private void PDLEndCallCommandExecutionBlock()
        {
            // Finished hangs up an active call and, with no ready number left, continues to
            // Postprocessing. It requires a claimed call.
            this.DialerState = DialerStateEnum.Finished;
        }

        /// <summary>
        /// PDLEndCallCommand command can execute.
        /// </summary>
        /// <returns></returns>
        private bool CanExecutePDLEndCallCommand()
        {
            if (this.DialerState != DialerStateEnum.Finished)
            {
                return true;
            }

            return false;
        }

        #endregion

        #region #SaveTextCommand
        /// <summary>
        /// Gets the save text command.
        /// </summary>
        public ICommand SaveTextCommand
        {
            get
            {
                // Enabled only while the input text has unsaved changes.
                return new GalaSoft.MvvmLight.CommandWpf.RelayCommand(this.SaveTextCommandExecutionBlock, this.CanExecuteSaveTextCommand);
            }
        }
        #endregion

        /// <summary>
        /// Gets the Turn Statistic OnOff Command
        /// </summary>
        public ICommand TurnStatisticOnOffCommand
        {
            get
            {
                // Always executable.
                return new GalaSoft.MvvmLight.CommandWpf.RelayCommand(this.TurnStatisticOnOffCommandExecutionBlock, () => true);
            }
        }

        private bool CanExecuteMinimizeCommand()
        {
            // True only while paused.
            if (this.IsPaused)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// skips the call command execution block.
        /// </summary>
        private void SkipCallCommandExecutionBlock()
        {
            // The flag disables next and skip until a new call is claimed.
            this.NextCallCommandClicked = true;
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<string>(StringResolver.Resolve(-1265925268), "Focus");

            // The claim is released only if this client holds it; a call someone else took over
            // stays untouched.
            if (PredictiveDialer.IsLastClaimFromMe(this.ClaimedPhoneCall.PhoneCallID))
            {
                PredictiveDialer.FreeClaimedCall(this.ClaimedPhoneCall.PhoneCallID);
            }

            // SkippingCall waits 1.2 seconds and then proceeds to the next call, even though the
            // flag set above locks the next-call command.
            this.DialerState = DialerStateEnum.SkippingCall;
        }

        /// <summary>
        /// Determines whether this instance can execute skip call command.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance can execute skip call command; otherwise, <c>false</c>.
        /// </returns>
        private bool CanExecuteSkipCallCommand()
        {
            if (this.NextCallCommandClicked == false)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Executes the next call command execution block.
        /// </summary>
        private void NextCallCommandExecutionBlock()
        {
            // Disables next and skip at once, so repeated clicks cannot start two claim passes.
            // ProceedToNextCall reopens them when a call is found.
            this.NextCallCommandClicked = true;
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<string>(StringResolver.Resolve(-1265925268), "Focus");

            this.ProceedToNextCall();
        }

        /// <summary>
        /// NextCallCommand can execute.
        /// </summary>
        /// <returns></returns>
        private bool CanExecuteNextCallCommand()
        {
            if (this.NextCallCommandClicked == false)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Opens the list container command execution block.
        /// </summary>
        private void OpenListContainerCommandExecutionBlock()
        {
            // Opens the campaign activity URL at the bottom right. An empty URL does nothing.
            var activityCampaignUrl = this.ActivityCampaignUrl;
            if (!string.IsNullOrEmpty(activityCampaignUrl))
            {
                NorreVio.Helper.ControllerHelper.OpenUrlInInternetExplorer(activityCampaignUrl, RegistryController.PositionDirection.BottomRight, true);
            }
        }

        /// <summary>
        /// Houses the command execution block.
        /// </summary>
        private void HouseCommandExecutionBlock()
        {
            // Requests focus, refreshes the claimed call's numbers from CRM, then shows its record
            // in the web control.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<string>(StringResolver.Resolve(-1265925268), "Focus");

            if (this.ClaimedPhoneCall != null && this.ClaimedPhoneCall.CallingParty != null)
            {
                try
                {
                    // Reads the calling party's phone fields again, re-syncs the primary number,
                    // merges new numbers by exact text and checks dialing again. CRM errors are
                    // ignored.
                    this.ClaimedPhoneCall.CallingParty.ReadPhoneFieldsFromCRM();
                    SyncPrimaryPhoneNumber(this.ClaimedPhoneCall);

                    foreach (var phone in this.ClaimedPhoneCall.CallingParty.RichPhoneNumbersList)
                    {
                        if (this.ClaimedPhoneCall.RichPhoneNumbersList.FirstOrDefault(x => x.PhoneNumber == phone.PhoneNumber) == null)
                            this.ClaimedPhoneCall.RichPhoneNumbersList.Add(phone);
                    }
                    this.OnPropertyChanged(() => this.ClaimedPhoneCall.RichPhoneNumbersList);

                    this.CheckDialingPossibility();
                }
                catch
                {
                }
            }

            // The record still opens through the OpenInBrowserviaWebControl message when the
            // refresh failed.
            if (this.ClaimedPhoneCall != null && this.ClaimedPhoneCall.PhoneCallURL != null)
            {
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<string>(this.ClaimedPhoneCall.PhoneCallURL, "OpenInBrowserviaWebControl");
            }
        }

        /// <summary>
        /// Pauses the command execution block.
        /// </summary>
        private void PauseCommandExecutionBlock()
        {
            // Toggles the pause, broadcasts the new value with the DialerIsPaused token, and then
            // refreshes the statistics.
            if (this.IsPaused == false)
            {
                this.IsPaused = true;
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<bool>(true, "DialerIsPaused");
            }
            else
            {
                this.IsPaused = false;
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<bool>(false, "DialerIsPaused");
            }
            this.GetPDListStatisticsAsync();
        }

        /// <summary>
        /// Determines whether this instance can execute pause command.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance can execute pause command; otherwise, <c>false</c>.
        /// </returns>
        private bool CanExecutePauseCommand()
        {
            // Pause is refused during Dialing, Connected, Postprocessing and Finished and allowed
            // in every other state. The result is also written to PausePossible, which is why the
            // DialerState setter calls this after each change.
            if (this.DialerState != DialerStateEnum.Dialing && this.DialerState != DialerStateEnum.Connected && this.DialerState != DialerStateEnum.Postprocessing && this.DialerState != DialerStateEnum.Finished)
            {
                this.PausePossible = true;
                return true;
            }

            this.PausePossible = false;
            return false;
        }

        /// <summary>
        /// PDLs the call command execution block.
        /// </summary>
        /// <param name="number">The dial number.</param>
        private void PDLCallCommandExecutionBlock(string number)
        {
            // A flagged list change routes to PDLChanged instead of dialing.
            if (this.PdlListIsChanged)
            {
                this.DialerState = DialerStateEnum.PDLChanged;
                return;
            }

            // With DisableNumberAfterDialing, every rich entry holding exactly the clicked text is
            // taken out of selection. ToList iterates over a copy.
            ClaimedPhoneCall.RichPhoneNumbersList.ToList().ForEach(x =>
            {
                if (x.PhoneNumber == number && UIController.Instance.DisableNumberAfterDialing)
                {
                    x.ReadyForCall = false;
                    x.IamTheChoosenOne = false;
                    x.TryToSelect = false;
                }
            });

            // Recomputes DialingPossible after numbers may have been taken out of selection.
            this.CheckDialingPossibility();
            // The Dialing branch dials SelectedPhoneNumber, so the clicked number is assigned to
            // it here.
            ClaimedPhoneCall.SelectedPhoneNumber = number;
            this.DialerState = DialerStateEnum.Dialing;
        }

        /// <summary>
        /// Determines whether this instance can execute pd l call command the specified parameter.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns>
        ///   <c>true</c> if this instance can execute pd l call command the specified parameter; otherwise, <c>false</c>.
        /// </returns>
        private bool CanExecutePDLCallCommand(string parameter)
        {
            // Besides answering, this recomputes DialingPossible, so each WPF requery also
            // refreshes that property.
            if (this.IsPaused)
            {
                return false;
            }
            if (this.DialerState != DialerStateEnum.Connected && this.DialerState != DialerStateEnum.Dialing)
            {
                CheckDialingPossibility();
                return this.DialingPossible;
            }

            return false;
        }

        /// <summary>
        /// Saves the text command execution block.
        /// </summary>
        private void SaveTextCommandExecutionBlock()
        {
            // The flag is cleared before the write, so the command disables itself at once.
            // ClaimedPhoneCall must be set.
            this.InputTextBoxChanged = false;
            PredictiveDialer.SetDescription(this.ClaimedPhoneCall.PhoneCallID, this.InputTextBox);
        }

        /// <summary>
        /// Determines whether this instance can execute save text command.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance can execute save text command; otherwise, <c>false</c>.
        /// </returns>
        private bool CanExecuteSaveTextCommand()
        {
            if (this.InputTextBoxChanged)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Executes the turn statistic on / off command execution.
        /// </summary>
        private void TurnStatisticOnOffCommandExecutionBlock()
        {
            // Turning statistics off stops future queries, and the values already shown stay.
            if (this.StatisticsModeOn == true)
            {
                this.StatisticsModeOn = false;
            }
            else
            {
                this.StatisticsModeOn = true;
            }
        }

        /// <summary>
        /// Phones the number changed.
        /// </summary>
        /// <param name="x">The x.</param>
        private void PhoneNumberChanged(CrmPhoneNumber x)
        {
            // Called for each rich entry by CheckDialingPossibility. A ready entry enables
            // dialing, and an entry that is not ready changes nothing.
            if (x.ReadyForCall)
            {
                this.DialingPossible = true;
                return;
            }
        }
    }
}
