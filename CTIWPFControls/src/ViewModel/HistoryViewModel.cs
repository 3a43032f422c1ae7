/*
 * Holds call history for a grid and loads it on a thread-pool thread whenever the selected time
 * filter changes. Setting SelectedHistoryFilterItem calls GetHistoryList, which marks the grid
 * busy, bumps a shared version counter and queues GetHistoryListAwait with that version. The
 * worker derives the earliest date from the filter, fetches the items, then posts to the UI
 * dispatcher. There, only the newest version replaces HistoryList and clears the busy flag. The
 * filter choices are built lazily, once, with localized labels.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using NorreVio.Models;
using System.Threading;
using NorreVio.Classes;
using NorreVio;
using NorreVio.ViewModel;
using GalaSoft.MvvmLight.Threading;

namespace CTIWPFControls.ViewModel
{
    public class HistoryViewModel : INotifyPropertyChanged
    {
        private ObservableCollection<HistoryItem> __historyList;
        private List<HistoryFilterModel> _historyFilterList;
        private HistoryFilterModel __selectedHistoryFilterItem;

        private bool __isHistoryGridBusy = false;
        /// <summary>
        /// Counts load requests, starting at 0 so the first load is version 1. A load whose version
        /// is no longer the latest when it finishes is ignored.
        /// </summary>
        private int __historyLoadVersion = 0;

        public HistoryViewModel()
        {
        }

        public ObservableCollection<HistoryItem> HistoryList
        {
            get {
                return __historyList;
            }
            set {
                if (__historyList != value) {
                    __historyList = value;
                    OnPropertyChanged(nameof(HistoryList));
                }
            }
        }

        public List<HistoryFilterModel> HistoryFilterList
        {
            get {
                // Built on first read and kept, so later reads return the same list and the labels
                // are localized only once.
                if(_historyFilterList == null) {
                    _historyFilterList = CreateDummyHistoryFilterList();
                }
                return _historyFilterList;
            }
        }

        public HistoryFilterModel SelectedHistoryFilterItem
        {
            get {
                return __selectedHistoryFilterItem;
            }
            set {
                if(value != __selectedHistoryFilterItem) {
                    __selectedHistoryFilterItem = value;
                    OnPropertyChanged(nameof(SelectedHistoryFilterItem));
                    // Every change of filter starts a new background load; a load started earlier
                    // is not cancelled, but its result is dropped when it finishes after it.
                    GetHistoryList();
                }
            }
        }

        public bool IsHistoryGridBusy
        {
            get {
                return __isHistoryGridBusy;
            }
            set {
                if(value != __isHistoryGridBusy) {
                    __isHistoryGridBusy = value;
                    OnPropertyChanged(nameof(IsHistoryGridBusy));
                }
            }
        }

        public void GetHistoryList()
        {
            // Busy is set on the calling thread before queuing, so the grid shows busy at once.
            // Only the latest load clears it, on the UI thread. Interlocked keeps versions
            // distinct when loads start from several threads.
            IsHistoryGridBusy = true;
            int myVersion = Interlocked.Increment(ref __historyLoadVersion);
            ThreadPool.QueueUserWorkItem(GetHistoryListAwait, myVersion);
        }

        private List<HistoryFilterModel> CreateDummyHistoryFilterList()
        {
            HistoryFilterModel myFilter0 = new HistoryFilterModel()
            {
                DisplayValue = WPFDynamicLocalization.Engine.LocalizeDictionary.Instance.
                                            GetLocalizedObject<string>("FilterHistory0", "threeTCTIWPFStrings"),
                FilterTimeSpan = TimeSpan.FromDays(30),
            };

            HistoryFilterModel myFilter1 = new HistoryFilterModel()
            {
                DisplayValue = WPFDynamicLocalization.Engine.LocalizeDictionary.Instance
                                            .GetLocalizedObject<string>("FilterHistory1", "threeTCTIWPFStrings"),
                FilterTimeSpan = TimeSpan.FromDays(92),
            };

            HistoryFilterModel myFilter2 = new HistoryFilterModel()
            {
                DisplayValue = WPFDynamicLocalization.Engine.LocalizeDictionary.Instance
                                            .GetLocalizedObject<string>("FilterHistory2", "threeTCTIWPFStrings"),
                FilterTimeSpan = TimeSpan.FromDays(365),
            };

            // 365 * 3 = 1095 days, with leap days not counted.
            HistoryFilterModel myFilter3 = new HistoryFilterModel()
            {
                DisplayValue = WPFDynamicLocalization.Engine.LocalizeDictionary.Instance
                                            .GetLocalizedObject<string>("FilterHistory3", "threeTCTIWPFStrings"),
                FilterTimeSpan = TimeSpan.FromDays(365 * 3),
            };

            // FilterTimeSpan is left null, so the worker passes no earliest date to the history
            // query.
            HistoryFilterModel myFilter4 = new HistoryFilterModel()
            {
                DisplayValue = WPFDynamicLocalization.Engine.LocalizeDictionary.Instance
                                            .GetLocalizedObject<string>("FilterHistory4", "threeTCTIWPFStrings"),
            };
            return new List<HistoryFilterModel>() { myFilter0, myFilter1, myFilter2, myFilter3, myFilter4 };
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void GetHistoryListAwait(object state)
        {
            IEnumerable<HistoryItem> myNewList = null;
            try {
                DateTime? myEarlierstDate = null;
                // The filter is read again on the worker thread, so an older load may use a newer
                // filter, but its result is still dropped by the version check. A 30-day filter
                // gives midnight today minus 30 days, so today's elapsed hours widen the range.
                if (SelectedHistoryFilterItem.FilterTimeSpan != null) {
                    myEarlierstDate = DateTime.Now.Date.Subtract(SelectedHistoryFilterItem.FilterTimeSpan.Value);
                }
                myNewList = NorreVio.Classes.History.GetHistoryItems(myEarlierstDate);
            } catch(Exception ex) {
                // After a failure myNewList stays null, yet the dispatcher step below still runs:
                // it shows an empty list and the busy flag does not stay set.
                ViewModelLocator.MainStatic.ShowException(ex);
            }

            DispatcherHelper.UIDispatcher.BeginInvoke((ThreadStart)delegate
            {
                // state holds the version this load was queued with. If GetHistoryList ran again
                // since, this result and the busy reset are left to that newer load.
                if ((int)state != Thread.VolatileRead(ref __historyLoadVersion)) {
                    return;
                }
                // A new collection is assigned rather than the old one edited, so the setter
                // raises a single change notification for HistoryList.
                HistoryList = new ObservableCollection<HistoryItem>(myNewList ?? new List<HistoryItem>());
                IsHistoryGridBusy = false;
            });
        }
    }
}
