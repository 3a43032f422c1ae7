/*
 * Loads a CRM record for an outgoing call in the background and hands it to OnDataLoaded
 * subscribers through the CallModelCrmData property. Both Load overloads end in PrepareLoad.
 * PrepareLoad fetches the record on a thread-pool thread and stores a new CallModelCrmData, then
 * switches to the UI thread to add the current setting and search definition and raise the event.
 * Failures of the fetch or of the UI step are wrapped as "Fehler beim Outdial" and passed to
 * ShowException rather than thrown.
 */
using System;
using GalaSoft.MvvmLight.Threading;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Client;
using Microsoft.Xrm.Sdk.Query;
using System.Threading;
using System.Windows.Forms;
using NorreVio.Controller;
using NorreVio.Models;
using NorreVio.ViewModel;

namespace NorreVio.Classes
{
    public partial class DialOut
    {
        public EventHandler _OnDataLoaded;

        /// <summary>
        /// Holds the combined delegate of the OnDataLoaded subscribers; only the compare-exchange
        /// loops below change it.
        /// </summary>
        private EventHandler _onDataLoadedHandlers;

        public event EventHandler OnDataLoaded
        {
            add
            {
                // Adds without a lock. The loop builds the combined delegate from the value it
                // read and stores it only if the field still holds that value. If another thread
                // changed the field in between, it retries with the newer value, so no concurrent
                // subscription is lost.
                EventHandler ehGiven = _onDataLoadedHandlers;
                EventHandler ehSum;
                do
                {
                    ehSum = ehGiven;
                    ehGiven = System.Threading.Interlocked.CompareExchange<EventHandler>(
                        ref _onDataLoadedHandlers, (ehSum + value), ehSum);
                } while (ehGiven != ehSum);
            }
            remove
            {
                // Uses the same retry loop as add; removing a handler that is not subscribed
                // leaves the delegate unchanged, so the swap succeeds on the first pass.
                EventHandler ehGiven = _onDataLoadedHandlers;
                EventHandler ehSum;
                do
                {
                    ehSum = ehGiven;
                    ehGiven = System.Threading.Interlocked.CompareExchange<EventHandler>(
                        ref _onDataLoadedHandlers, (ehSum - value), ehSum);
                } while (ehGiven != ehSum);
            }
        }
        private void onDataLoaded()
        {
            // The field is read once, so removing the last handler between the test and the call
            // cannot lead to a call on null.
            _onDataLoadedHandlers?.Invoke(this, EventArgs.Empty);
        }

        // Properties
        public CallModelCrmData CallModelCrmData { get; set; }

        // Methods
        public void Load(Guid id, int objectType, string preselectedPhoneNumber)
        {
            // Maps the numeric type code to an entity name through the loaded metadata, then takes
            // the same path as the name overload.
            string entityName = UIController.Instance.MetaData.GetEntityNameByTypeCode(objectType);
            this.PrepareLoad(id, entityName, preselectedPhoneNumber);
        }

        public void Load(Guid id, string typeName, string preselectedPhoneNumber)
        {
            this.PrepareLoad(id, typeName, preselectedPhoneNumber);
        }

        private void PrepareLoad(Guid id, string typeName, string preselectedPhoneNumber)
        {
            try
            {
                // The outer try covers only the queuing. The fetch runs on a pool thread so it
                // does not block the UI thread.
                ThreadPool.QueueUserWorkItem(delegate (object x)
                {
                    // A failure here is on the pool thread: it is shown like the UI step's below
                    // instead of ending the process.
                    Entity entity;
                    try
                    {
                        entity = NorreVio.DAL.EntityHelper.GetEntity(id, typeName);
                    }
                    catch (Exception exception)
                    {
                        Exception exception2 = new Exception("Fehler beim Outdial", exception);
                        ViewModelLocator.MainStatic.ShowException(exception2);
                        // Without a fetched record there is nothing to hand on, so the UI step is
                        // not scheduled.
                        return;
                    }

                    // The record's data becomes the CallModelCrmData property, which the UI step
                    // completes.
                    CallModelCrmData callModelCommonCrmData = new CallModelCrmData();
                    callModelCommonCrmData.CallDataOut = entity;
                    callModelCommonCrmData.EntityName = typeName;
                    callModelCommonCrmData.DialOut = true;
                    callModelCommonCrmData.PhoneNumber = preselectedPhoneNumber;
                    CallModelCrmData = callModelCommonCrmData;

                    // Settings are read and OnDataLoaded handlers run on the UI thread.
                    DispatcherHelper.CheckBeginInvokeOnUI(delegate
                    {
                        try
                        {
                            string connectionLabel = UIController.Instance.ManagedConnection.InitParameters.AccessibleCrmServerName;

                            // When GetEntity returned null but a number was preselected, the call
                            // still goes out. Handlers are raised before CallNumber and see
                            // CallModelCrmData with a null CallDataOut and no setting or search
                            // definition. Without a number, the thrown message names the id,
                            // entity and CRM server and reaches the catch below.
                            if (entity == null)
                            {
                                if (preselectedPhoneNumber != null)
                                {
                                    onDataLoaded();

                                    UIController.Instance.CallNumber(preselectedPhoneNumber);
                                }
                                else
                                {
                                    throw new Exception("Kein Eintrag mit der ID " + id.ToString() + " in der Entität " + typeName + " in CRM " + connectionLabel + " gefunden.");
                                }
                            }
                            else
                            {

                                SettingsDataModel currentSetting = ViewModelLocator.MainStatic.GetCurrentSetting();

                                // This is the search definition for the entity within the current
                                // setting; both are attached before OnDataLoaded so handlers can
                                // read them.
                                EntitySearchSetting searchDef = ViewModelLocator.MainStatic.CallViewModel.GetEntitySetting(currentSetting, typeName);

                                CallModelCrmData.CallDataOut = entity;
                                CallModelCrmData.CurrSetting = currentSetting;
                                CallModelCrmData.SearchDef = searchDef;
                                CallModelCrmData.DialOut = true;

                                onDataLoaded();
                            }
                        }
                        catch (Exception exception)
                        {
                            Exception exception2 = new Exception("Fehler beim Outdial", exception);
                            ViewModelLocator.MainStatic.ShowException(exception2);
                        }
                    });
                });
            }
            catch (Exception exception)
            {
                // Reached only if the work item cannot be queued; the two inner catches handle
                // failures inside it.
                Exception exception2 = new Exception("Fehler beim Outdial", exception);
                ViewModelLocator.MainStatic.ShowException(exception2);
            }
        }

    }
}
