/*
 * Opens and brings forward the application's secondary WPF windows: call history, personal number
 * list, user state, chat and the predictive-dialer preview. Each window is kept in a private
 * property, and its Show method reuses the stored window while it is visible, restoring and
 * activating it, or else builds a new one. The chat and preview windows are created on the MVVM
 * Light UI dispatcher, which is first initialized if it has no live thread. Predictive dialing
 * takes two steps: the parameterless overload decides whether lists are loaded or freed, and the
 * list overload replaces a detached preview and wires its buttons to the UI controller. Errors are
 * wrapped with a context message and passed to ShowException on the static main view model.
 */
using CTIWPFControls.Classes;
using CTIWPFControls.Factories;
using CTIWPFControls.IMembers;
using CTIWPFControls.Properties;
using CTIWPFControls.Views;
using CTIWPFControls.Views.Lync;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Threading;
using Microsoft.Lync.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using NorreVio.Classes.ModelPDL;
using NorreVio.Controller;
using NorreVio.Interfaces;
using NorreVio.ViewModel;

namespace CTIWPFControls.ViewModel
{
    public partial class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Each property holds the one window its Show method reuses. It is replaced whenever the
        /// stored window is null or no longer visible.
        /// </summary>
        private History History { get; set; }
        private PersonalNumberListWindow PersonalNumberListView { get; set; }
        private LyncView LyncView { get; set; }
        private PDPreviewWindow PDPreviewWindow { get; set; }
        private UserStateWindow UserStateWindow { get; set; }

        public MainViewModel()
        {
            if (IsInDesignMode)
            {
            }
        }

        public void SetInterfaces()
        {
            // Each call creates a new UserInterfaceCommunication and stores it on the static main
            // view model, replacing any instance set earlier.
            UserInterfaceCommunication uic = new UserInterfaceCommunication();
            ViewModelLocator.MainStatic.UserInterfaceCommunication = uic;
        }

        public void ShowHistory()
        {
            try
            {
                // A closed window is still referenced but reports IsVisible as false, so this
                // check treats it like a missing window and builds a new one.
                if (History == null || !History.IsVisible)
                {
                    History = new History();
                    // The handler is stored on the window as well as subscribed to CallClick, and
                    // passes the clicked target identifier to MakeCallThroughTapiAsync.
                    History._CallClickHandler = ((sender, args) => MakeCallThroughTapiAsync(args.TargedIdenitfier));
                    History.CallClick += History._CallClickHandler;
                    History.Show();
                }
                else
                {
                    // Setting the state to Normal before Activate brings a minimized window back
                    // to the front.
                    History.WindowState = System.Windows.WindowState.Normal;
                    History.Activate();
                }
            }
            catch (Exception ex)
            {
                Exception e = new Exception("Closing View (History - Show)", ex);
                ViewModelLocator.MainStatic.ShowException(e);
            }
        }

        public void ShowPersonalNumberList(string number)
        {
            try
            {
                if (PersonalNumberListView == null || !PersonalNumberListView.IsVisible)
                {
                    PersonalNumberListView = new PersonalNumberListWindow();
                    PersonalNumberListView.Show();
                }
                else
                {
                    PersonalNumberListView.WindowState = System.Windows.WindowState.Normal;
                    PersonalNumberListView.Activate();
                }

                // The contact is added after the window is created or reused, so a number is added
                // even when the list was already open. A null or empty number adds nothing.
                if(!String.IsNullOrEmpty(number))
                {
                    PersonalNumberListView.AddNewContact(number);
                }
            }
            catch (Exception ex)
            {
                Exception e = new Exception("Closing View (PersonalNumberList - Show)", ex);
                ViewModelLocator.MainStatic.ShowException(e);
            }
        }

        public void ShowPersonalNumberList()
        {
            // Passing null opens or activates the list without adding a contact.
            this.ShowPersonalNumberList(null);
        }

        public void ShowUserState(bool isVisible)
        {
            try
            {
                if (UserStateWindow == null || !UserStateWindow.IsVisible)
                {
                    // The flag goes to the constructor. With false the window is built and stored
                    // but not shown, so the next call sees it as not visible and builds another.
                    UserStateWindow = new UserStateWindow(isVisible);
                    if (isVisible)
                    {
                        UserStateWindow.Show();
                    }
                }
                else
                {
                    UserStateWindow.WindowState = System.Windows.WindowState.Normal;
                    UserStateWindow.Activate();
                }
            }
            catch (Exception ex)
            {
                Exception e = new Exception("Closing View (Personal State - Show)", ex);
                ViewModelLocator.MainStatic.ShowException(e);
            }
        }

        public void ShowChat()
        {
            try
            {
                if (LyncView == null || !LyncView.IsVisible)
                {
                    // If there is no UI dispatcher or its thread has ended, the helper is
                    // initialized on the calling thread before any work is queued to it.
                    if (DispatcherHelper.UIDispatcher == null || !DispatcherHelper.UIDispatcher.Thread.IsAlive)
                    {
                        DispatcherHelper.Initialize();
                    }

                    // The window is created inside the queued action on the dispatcher thread, or
                    // at once if the caller is already on it. LyncView may therefore still be null
                    // when this method returns.
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        System.Threading.Thread.CurrentThread.SetApartmentState(System.Threading.ApartmentState.STA);
                        LyncView = new LyncView();
                        LyncView.Show();
                    });
                }
                else
                {
                    LyncView.WindowState = System.Windows.WindowState.Normal;
                    LyncView.Activate();
                }
            }
            catch (Exception ex)
            {
                ViewModelLocator.MainStatic.ShowException(new Exception($"Show Chat - LoadFromView/Controller: {ex.Message}", ex));
            }
        }

        public void ShowPredictiveDialer()
        {
            try
            {
                // Any open preview is closed and the reference cleared before the dialer decides
                // what to load.
                if (this.PDPreviewWindow != null)
                {
                    this.PDPreviewWindow.Close();
                    this.PDPreviewWindow = null;
                }

                // Without predictive dialing, the list is loaded on a background task and the
                // method returns before either branch below runs.
                if (!UIController.Instance.UsePredictiveDialing)
                {
                    Task.Factory.StartNew(() => UIController.Instance.LoadPDLList(false));
                    return;
                }

                // An empty KnownPDLList starts the initial load in the background. Otherwise the
                // lists are freed and DoChangeInPersistence is queued on the UI thread.
                if (UIController.Instance.KnownPDLList.Count == 0)
                {
                    Task.Factory.StartNew(() => UIController.Instance.LoadInitialPDLListAsync(false));
                }
                else
                {
                    UIController.Instance.FreePredictiveDialerListsAsync();
                    DispatcherHelper.CheckBeginInvokeOnUI(DoChangeInPersistence);
                }
            }
            catch (Exception ex)
            {
                ViewModelLocator.MainStatic.ShowException(new Exception("ShowPredictiveDialer(model): WPFMainViewModel - LoadFromView/Controller", ex));
            }
        }

        public void ShowPredictiveDialer(List<PDList> model)
        {
            try
            {
                if (this.PDPreviewWindow != null)
                {
                    // Only a preview whose model is not attached is closed and replaced. An
                    // attached preview is kept, so the null check below skips building a new
                    // window.
                    PDPreview e = (PDPreview)this.PDPreviewWindow.DataContext;
                    if (e != null && !e.IsAttached)
                    {
                        try
                        {
                            // The server is told in parallel that each list item's preview closed,
                            // and then the window closes. Failures here are swallowed, and the
                            // reference is cleared either way.
                            Parallel.ForEach(e.PDlListCollection, pdlItem =>
                            {
                                UIController.Instance.InformServerPreviewClosed(pdlItem.MyPDList, false);
                            });
                            this.PDPreviewWindow.Close();
                        }
                        catch
                        {
                        }
                        this.PDPreviewWindow = null;
                    }
                }

                if(this.PDPreviewWindow == null)
                {
                    if (DispatcherHelper.UIDispatcher == null || !DispatcherHelper.UIDispatcher.Thread.IsAlive)
                    {
                        DispatcherHelper.Initialize();
                    }
                    DispatcherHelper.UIDispatcher.Thread.SetApartmentState(System.Threading.ApartmentState.STA);
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        // The preview model is built from the passed lists inside the UI-thread
                        // action, so it is created on the dispatcher thread with its window.
                        PDPreview previewModel = Factories.PDPreviewFactory.Create(model);

                        this.PDPreviewWindow = new PDPreviewWindow(previewModel);
                        // Clearing the field on Closing lets the next call build a fresh preview
                        // instead of reusing a closed one.
                        this.PDPreviewWindow.Closing += (sender, args) =>
                        {
                            this.PDPreviewWindow = null;
                        };
                        this.PDPreviewWindow.Show();

                        // Both button handlers read the PDPreviewItem from the DataContext of the
                        // element that raised the event, and ignore the click when that context is
                        // not a PDPreviewItem.
                        this.PDPreviewWindow.AnswerButtonClicked += (sender, args) =>
                        {
                            PDPreviewItem source = ((FrameworkElement)args.OriginalSource).DataContext as PDPreviewItem;
                            if (source != null)
                            {
                                UIController.Instance.MakeCallFromPredictiveDialer(source.MyPDList);
                            }
                        };
                        this.PDPreviewWindow.SendPersonalNotificationButtonClicked += (sender, args) =>
                        {
                            PDPreviewItem source = ((FrameworkElement)args.OriginalSource).DataContext as PDPreviewItem;
                            if(source != null)
                            {
                                UIController.Instance.SendPersonalNotification(source.MyPDList);
                            }
                        };
                    });
                }
            }
            catch (Exception ex)
            {
                ViewModelLocator.MainStatic.ShowException(new Exception("Show PreparedList - LoadFromView/Controller", ex));
            }
        }
    }
}
