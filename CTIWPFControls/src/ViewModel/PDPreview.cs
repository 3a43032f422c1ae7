/*
 * Keeps a WPF-bound collection of preview items in step with the list objects the UI controller
 * reports, and refreshes each item's record statistics on background tasks. The controller's
 * PDLListChanged event drives the view model: an "added" notice rebuilds the collection on the UI
 * thread, "removed" drops items by ID and "modified" swaps in the new list object. Filling the
 * collection starts a statistics pass and subscribes to the controller's refresh-request event,
 * which starts further passes. A per-instance flag lets only one timed polling loop run, and a
 * static lock makes passes run one at a time. Commands open CRM views after a read-access check
 * and attach or detach a list, and the attach and detach commands share the IsAttached flag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using NorreVio.Classes.ModelPDL;
using NorreVio.Controller;
using CTIWPFControls.ViewModels;
using ALVORIA.CrmDataProvider.PerfectCoding;

namespace CTIWPFControls.ViewModel
{
    /// <summary>
    /// View model that exposes PDlListCollection with refresh, open, attach and detach commands for
    /// binding.
    /// </summary>
    public class PDPreview : BaseViewModel
    {
        #region Constructor
        public PDPreview()
        {
            try
            {
                // DispatcherHelper.Initialize captures the dispatcher of the current thread, so
                // the view model should be built on the UI thread for the later
                // CheckBeginInvokeOnUI calls to reach it; an exception from it is ignored and
                // construction goes on.
                DispatcherHelper.Initialize();
            }
            catch { }

            // List notices can arrive as soon as the object exists and may come from any thread,
            // which is why each branch of the handler hands its work to the UI thread.
            UIController.Instance.PDLListChanged += OnPDLListChanged;
        }
        #endregion


        #region PDLListChanged
        /// <summary>
        /// PDLList hat sich geändert
        /// </summary>
        [MethodName("PDLListChanged")]
        internal void OnPDLListChanged(NorreVio.Controller.UIController.eOperation operation, List<PDList> lists)
        {
            // The debugger handle exists only while debugging is active; each logging call below
            // re-checks both the flag and the handle.
            var debugger = ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive
                ? ALVORIA.CrmDataProvider.PerfectCoding.Debugger.UserDebugger.StartMemberDebugging(MethodBase.GetCurrentMethod().Name)
                : null;

            try
            {
                // PDlist add
                if (operation == UIController.eOperation.added)
                {
                    // The whole collection is rebuilt: it is cleared and refilled from the given
                    // lists, so a null or empty argument leaves it empty. CheckBeginInvokeOnUI
                    // runs the action at once on the UI thread and queues it otherwise.
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        PDlListCollection.Clear();
                        if (lists != null && lists.Count > 0)
                        {
                            GetPDPreviewItemFromModel(lists);
                        }
                    });
                }
                // PDLlist delete
                else if (operation == UIController.eOperation.removed)
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        // Matches are gathered first and removed afterwards. An ID listed twice
                        // adds the same item twice; the second Remove then finds nothing and
                        // returns false.
                        List<PDPreviewItem> itemsToRemove = new List<PDPreviewItem>();

                        //Look for removed items
                        foreach (var item in lists)
                        {
                            if (item == null)
                            {
                                continue;
                            }
                            
                            // Items are matched by ID, not by reference, and items without a list
                            // object never match.
                            itemsToRemove.AddRange(PDlListCollection.Where(t => t.MyPDList != null && t.MyPDList.ID == item.ID));
                        }

                        //delete items
                        foreach (var item in itemsToRemove)
                        {
                            PDlListCollection.Remove(item);
                        }

                        if (itemsToRemove.Count > 0)
                        {
                            this.OnPropertyChanged(() => PDlListCollection);
                        }
                    });
                }
                // PDList zugewiesen
                else if (operation == UIController.eOperation.modified)
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        //Look for assigned items
                        foreach (var item in lists)
                        {
                            if (item == null)
                            {
                                continue;
                            }

                            // Only the first item with that ID gets the new list object; lists
                            // with no matching item are not added here.
                            PDPreviewItem pItem = PDlListCollection.FirstOrDefault(t => t.MyPDList != null && t.MyPDList.ID == item.ID);
                            if (pItem != null)
                            {
                                pItem.MyPDList = item;
                            }
                        }
                    });

                }

                // This notice fires on the calling thread right after the work is handed to the
                // dispatcher, so when the call comes from a worker thread the queued update may
                // not have run yet.
                this.OnPropertyChanged(() => PDlListCollection);
                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && debugger != null) debugger.Information(MethodBase.GetCurrentMethod().Name);
            }
            catch (Exception ex)
            {
                // Failures are logged with their full chain of inner exceptions and rethrown only
                // when ThrowOnException is set; otherwise the method returns normally.
                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error(ex);
                    for (var inner = ex.InnerException; inner != null; inner = inner.InnerException) debugger.InnerError(inner);
                    debugger.LastException = ex;
                }

                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.ThrowOnException) throw;
                else if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && debugger != null) debugger.Information(MethodBase.GetCurrentMethod().Name);
            }
            finally
            {
                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && debugger != null) debugger.StopMemberDebugging();
            }
        }
        #endregion

        #region GetPDPreviewItemFromModel
        /// <summary>
        /// Creates PDPreviewItem from PDList des Benutzers
        /// </summary>
        [MethodName("GetPDPreviewItemFromModel")]
        internal void GetPDPreviewItemFromModel(List<PDList> e)
        {
            var debugger = ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive
                ? ALVORIA.CrmDataProvider.PerfectCoding.Debugger.UserDebugger.StartMemberDebugging(MethodBase.GetCurrentMethod().Name)
                : null;

            try
            {
                // A null or empty argument adds nothing and, because it returns early, starts no
                // statistics pass and no subscription.
                if (e == null || e.Count == 0)
                {
                    if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && debugger != null) debugger.Information(@"e == null || e.Count == 0");
                    return;
                }

                //e enthaelt die Kampagnen, die dem Benutzer zugewiesen sind
                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && debugger != null) debugger.Information(@"Anzahl Kampagnen des Benutzers: " + e.Count);

                // Each list becomes one preview item appended after the existing ones; the caller
                // clears the collection when a full rebuild is wanted. A failure adding one item
                // is logged and the loop goes on with the next.
                foreach (var campaign in e)
                {
                    //Aus Kampagne vom Typ PDList ein PDPreviewItem machen
                    var item = new PDPreviewItem(campaign);
                    if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && debugger != null) debugger.Information(@"PDList aus Model");

                    if (item != null)
                    {
                        try
                        {
                            if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && debugger != null)
                            {
                                if (item.MyPDList != null)
                                {
                                    debugger.Information(@"MyPDList vorhanden: " + item.MyPDList.PdListName + @" mit id ");
                                }
                                else
                                {
                                    debugger.Information(@"kein MyPDList vorhanden");
                                }
                            }

                            PDlListCollection.Add(item);
                        }
                        catch (Exception ex)
                        {
                            if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && debugger != null) debugger.Error(@"Fehler beim Hinzufügen eines PDPreviewItem zum PDlListCollection", ex);
                        }
                    }
                }

                if (PDlListCollection.Count > 0)
                {
                    // Runs a first statistics pass at once; removing the handler before adding it
                    // keeps this instance subscribed only once however often the collection is
                    // refilled.
                    Instance_RefreshPDLRequestChangedEvent();

                    UIController.Instance.RefreshPDLRequestChangedEvent -= Instance_RefreshPDLRequestChangedEvent;
                    UIController.Instance.RefreshPDLRequestChangedEvent += Instance_RefreshPDLRequestChangedEvent;
                    
                }

                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && debugger != null) debugger.Information(MethodBase.GetCurrentMethod().Name);
            }
            catch (Exception ex)
            {
                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error(ex);
                    for (var inner = ex.InnerException; inner != null; inner = inner.InnerException) debugger.InnerError(inner);
                    debugger.LastException = ex;
                }

                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.ThrowOnException) throw;
                else if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && debugger != null) debugger.Information(MethodBase.GetCurrentMethod().Name);
            }
            finally
            {
                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && debugger != null) debugger.StopMemberDebugging();
            }
        }
        #endregion

        #region Instance_RefreshPDLRequestChangedEvent
        /// <summary>
        /// Starts a background thread to update the PDL statistics of the PDLs currently assigned to the user
        /// </summary>
        private void Instance_RefreshPDLRequestChangedEvent()
        {
            try
            {
                // Only a failure to schedule the task is caught here; an exception inside
                // GetPDListStatisticsAsync is handled there and does not reach this block.
                Task.Factory.StartNew(GetPDListStatisticsAsync);
            }
            catch 
            {
                //  Block Catch: Es muß hier nichts passieren. -> keine ErrorMeldung loggcen
            }        
        }


        /// <summary>
        /// Updates the record statistics data, e.g. number of records in total, number of records already handled, etc, of all PDLs.
        /// While a time interval is configured, the statistics are updated repeatedly.
        /// 
        /// The time intervals between two consecutive call is set by class <see cref="RegistryController.CheckPDLTimeInterval"/>
        /// </summary>
        [MethodName("CheckPDLNumbers")]
        private void GetPDListStatisticsAsync()
        {
            var debugger = ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive
                ? ALVORIA.CrmDataProvider.PerfectCoding.Debugger.UserDebugger.StartMemberDebugging(MethodBase.GetCurrentMethod().Name)
                : null;
            // Records whether this call won the polling slot, so the finally block releases the
            // flag only for the loop that set it.
            bool ownsPolling = false;

            try
            {
                // With a positive interval the call enters the timed polling loop; with zero or
                // less it makes a single pass and returns.
                if (RegistryController.Instance.CheckPDLTimeInterval > 0)
                {
                    // Only one polling loop runs per instance; a further call leaves the refresh to
                    // the running loop.
                    ownsPolling = Interlocked.CompareExchange(ref pollingActive, 1, 0) == 0;
                    // A call that loses the CompareExchange skips the loop and returns at once.
                    // The interval is re-read every round, so setting it to zero or below ends the
                    // loop after the current pass.
                    while (ownsPolling && RegistryController.Instance.CheckPDLTimeInterval > 0)
                    {
                        // Waits in one-second steps up to the interval, ending early once a
                        // refresh is requested. Example: with an interval of 30 and a request
                        // raised after about 5 seconds, the wait ends after roughly 6 sleeps
                        // instead of 30.
                        for (int i = 0; i < RegistryController.Instance.CheckPDLTimeInterval && !UIController.Instance.RefreshPDLRequested; i++)
                        {
                            Thread.Sleep(1000);
                        }

                        // padlock is static, so statistics passes of all PDPreview instances run
                        // one at a time.
                        lock (padlock)
                        {
                            if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && debugger != null) debugger.Information(@"PDLList Statistic");
                            // The collection is copied on a worker thread while the UI thread
                            // may clear or remove items; an error during this pass is logged and
                            // polling continues with the next interval.
                            try
                            {
                                // The pass walks a copy, so items removed on the UI thread
                                // meanwhile are still refreshed this round and newly added items
                                // are picked up in the next.
                                foreach (PDPreviewItem pDPreview in PDlListCollection.ToList())
                                {
                                    if (pDPreview != null)
                                    {
                                        if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && debugger != null) debugger.Information(@"PDLList: " + pDPreview.PdListName);
                                        pDPreview.GetPDListStatisticsAsync();
                                    }
                                }
                            }
                            catch (Exception passEx)
                            {
                                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && debugger != null) debugger.Error(passEx);
                            }
                            if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && debugger != null) debugger.Information(@"From PDList Statistic");
                        }
                        // Clearing the request after the pass makes the next round wait the full
                        // interval unless a new request arrives.
                        UIController.Instance.RefreshPDLRequested = false;
                    }
                }
                else
                {
                    lock (padlock)
                    {
                        if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && debugger != null) debugger.Information(@"PDLList Statistic");

                        // This single pass runs the items in parallel over the live collection
                        // rather than a copy, and returns only after every item's call has
                        // returned.
                        Parallel.ForEach(PDlListCollection, i => i.GetPDListStatisticsAsync());

                        if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && debugger != null) debugger.Information(@"From PDList Statistic");
                    }
                    UIController.Instance.RefreshPDLRequested = false;
                }

                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && debugger != null) debugger.Information(MethodBase.GetCurrentMethod().Name);
            }
            catch (Exception ex)
            {
                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error(ex);
                    for (var inner = ex.InnerException; inner != null; inner = inner.InnerException) debugger.InnerError(inner);
                    debugger.LastException = ex;
                }

                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.ThrowOnException) throw;
                else if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && debugger != null) debugger.Information(MethodBase.GetCurrentMethod().Name);
            }
            finally
            {
                // Releasing the slot lets a later call start a new loop, for example after the
                // interval is set back above zero.
                if (ownsPolling) Interlocked.Exchange(ref pollingActive, 0);
                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && debugger != null) debugger.StopMemberDebugging();
            }
        }
        #endregion

        #region RefreshListCommand

        public RelayCommand RefreshListCommand
        {
            get
            {
                // Each read builds a new command that can always run; it calls every current
                // item's statistics method on the calling thread, outside padlock and the polling
                // flag.
                return new RelayCommand(
                    () =>
                    {
                        PDlListCollection.ToList().ForEach(t => t.GetPDListStatisticsAsync());
                    },
                    () =>
                    {
                        return true;
                    });
            }
        }
        #endregion

        #region OpenCampaingActivityCommand

        public ICommand OpenCampaingActivityCommand
        {
            get
            {
                // Enabled only for a non-null item. Read access is checked against the string form
                // of the item's activity view, and the callback opens that view in the CRM only
                // when the check succeeded without an exception; otherwise the user gets the
                // no-permission message.
                return new RelayCommand<PDPreviewItem>(
                    t =>
                    {
                        if (t == null)
                        {
                            return;
                        }

                        //Check access for current activity view
                        UIController.Instance.AccessRoleController.CheckEntitySecurity(AccessPrivilege.ReadAccess, t.OpenActivityView.ToString(),
                    (result, exception) =>
                    {
                        if (result && exception == null)
                        {
                            UIController.Instance.OpenListInCRM(t.OpenActivityView.ToString());
                        }
                        else
                        {
                            UIController.Instance.InformCTIUserAboutException("Sorry, keine Berechtigung!");
                        }
                    });

                    },
                    parameter => parameter != null);
            }
        }
        #endregion
        #region OpenCampaingCommand

        public ICommand OpenCampaingCommand
        {
            get
            {
                // Same flow as OpenCampaingActivityCommand, but checks and opens the item's
                // campaign view.
                return new RelayCommand<PDPreviewItem>(
                    t =>
                    {
                        if (t == null)
                        {
                            return;
                        }

                        //Check access for current activity view
                        UIController.Instance.AccessRoleController.CheckEntitySecurity(AccessPrivilege.ReadAccess, t.OpenCampaingView.ToString(),
                    (result, exception) =>
                    {
                        if (result && exception == null)
                        {
                            UIController.Instance.OpenListInCRM(t.OpenCampaingView.ToString());
                        }
                        else
                        {
                            UIController.Instance.InformCTIUserAboutException("Sorry, keine Berechtigung!");
                        }
                    });

                    },
                    parameter => parameter != null);
            }
        }
        #endregion

        #region AttachToListCommand

        public RelayCommand<PDPreviewItem> AttachToListCommand
        {
            get
            {
                // Enabled only when an item is passed.
                return new RelayCommand<PDPreviewItem>(
                    AttachToList,
                     param => param != null);
            }
        }

        /// <summary>
        /// Sets the attached state in this view model and in the controller, which makes
        /// CheckStatus allow detaching, then closes the balloon and sends the item under the token,
        /// so only receivers registered for that token and type get it.
        /// </summary>
        private void AttachToList(PDPreviewItem obj)
        {
            IsAttached = true;
            NorreVio.Controller.UIController.Instance.IsAttachedToPDL = true;

            NorreVio.Controller.UIController.Instance.BalloonCommunicator.Close();

            obj.IsListAttached = true;

            // Send an event for opening the recordview for the selected record.
            Messenger.Default.Send<PDPreviewItem>(obj, "AttachPreviewDialerMsqC");
        }
        #endregion

        #region DetachListCommand

        public RelayCommand<PDPreviewItem> DetachListCommand
        {
            get
            {
                return new RelayCommand<PDPreviewItem>(
                    DetachTheList,
                    CheckStatus);
            }
        }

        /// <summary>
        /// Clears the attached state in both places and resets IsListAttached and IsPaused on every
        /// item, not just the one passed. The message goes out as a plain string without a token.
        /// </summary>
        private void DetachTheList(PDPreviewItem obj)
        {
            IsAttached = false;
            NorreVio.Controller.UIController.Instance.IsAttachedToPDL = false;

            if (PDlListCollection != null && PDlListCollection.Count > 0)
            {
                foreach (var item in PDlListCollection)
                {
                    item.IsListAttached = false;
                    item.IsPaused = false;
                }
            }

            Messenger.Default.Send<string>("DetachTheList");
        }

        /// <summary>
        /// Detaching needs the attached state. Example: attached with no item gives true; attached
        /// with an item that is not paused gives false; not attached gives false for any item.
        /// </summary>
        private bool CheckStatus(PDPreviewItem obj)
        {
            if (!this.isAttached)
            {
                return false;
            }

            if (obj == null)
            {
                return true;
            }

            if (obj.IsPaused)
            {
                return true;
            }

            return false;

        }
        #endregion

        #region Variables
        /// <summary>
        /// Static, so one lock is shared by every instance instead of one per view model.
        /// </summary>
        private static object padlock = new object();

        /// <summary>
        /// 1 while a polling loop of this instance is running, otherwise 0.
        /// </summary>
        private int pollingActive;

        /// <summary>
        /// The change handlers alter it through the dispatcher, while statistics passes read it
        /// from worker threads.
        /// </summary>
        private ObservableCollection<PDPreviewItem> pDlListCollection = new ObservableCollection<PDPreviewItem>();
        public ObservableCollection<PDPreviewItem> PDlListCollection
        {
            get
            {
                return pDlListCollection;
            }
            set
            {
                // Notifies only when a different collection object is assigned; changes inside the
                // collection are reported by ObservableCollection itself.
                if (pDlListCollection != value)
                {
                    pDlListCollection = value;
                    OnPropertyChanged(() => PDlListCollection);
                }
            }
        }
        private ObservableCollection<PDPreviewItem> pDlListCollectionFiltered = new ObservableCollection<PDPreviewItem>();

        private bool isAttached;
        /// <summary>
        /// Set together with the controller's IsAttachedToPDL by the attach and detach methods, and
        /// read through its field by CheckStatus.
        /// </summary>
        public bool IsAttached
        {
            get
            {
                return isAttached;
            }
            set
            {
                if (isAttached != value)
                {
                    isAttached = value;
                    OnPropertyChanged(() => IsAttached);
                }
            }
        }
        #endregion
    }
}
