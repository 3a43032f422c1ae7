using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using CTIWPFControls.ViewModel;
using NorreVio.Classes;
using NorreVio.Controller;
using NorreVio.DAL;
using NorreVio.Helper;
using NorreVio.Models;

namespace CTIWPFControls
{
    /// <summary>
    /// The work of the balloon's context menu actions that runs apart from the click handler.
    /// </summary>
    public partial class BalloonStandard
    {
        /// <summary>
        /// The call split button runs its chosen entry: "Hold and answer" holds the active call and
        /// answers the offering one, "Hang up" hangs up.
        /// </summary>
        private void ConferenceSplitButton_Click(object sender, RoutedEventArgs e)
        {
            if (ConferenceSplitButton.SelectedSplitBoxItem?.Key == "alvoriaCallDeclineButtonHoldAndAnser")
            {
                if (ViewModel.HoldCommand.CanExecute(null))
                {
                    ViewModel.HoldCommand.Execute(null);
                }
                DeclineCallButton_Click_1(sender, e);
            }
            else
            {
                DeclineCallButton_Click(sender, e);
            }
        }

        /// <summary>
        /// Brings the CRM pages in line with the call: its partner's record is opened again.
        /// </summary>
        private void UpdateOCEWebResources(CallModelBase callModel)
        {
            Dispatcher.Invoke(new Action(() => ViewModel.OpenInBrowser(callModel, RegistryController.PositionDirection.Center)));
        }

        private sealed partial class DelegateCache
        {
            public bool IsResolvingValue(ConferenceAttributeValue value)
            {
                return value.IsResolving;
            }

            public string SelectResult(string result)
            {
                return result;
            }
        }

        private sealed partial class TaskState
        {
            public string Run()
            {
                return Transform(null);
            }

            public string Run(Task<string> task)
            {
                return ResultSelector(task.Result);
            }
        }

        private sealed partial class CallActionState
        {
            public void ProcessCase(object ignored)
            {
                ProcessCase((string)null);
            }

            /// <summary>
            /// Opens a new case for the call's assigned record; returns the page opened.
            /// </summary>
            public string ProcessCase(string ignored)
            {
                string url = CrmHelper.GetCrmEntityUrl("incident");
                Context.Owner.Dispatcher.Invoke(new Action(() => Context.Owner.OpenWithTarget("incident", CaseCall, true)));
                return url;
            }

            /// <summary>
            /// With masked numbers the contact is looked up in the CRM by the number, not opened
            /// prefilled with it.
            /// </summary>
            public void SearchMaskedContact()
            {
                Context.Owner.Dispatcher.BeginInvoke(new Action(() => Context.Owner.ViewModel.FindCrmEntitiesCommand.Execute(Context.PhoneNumber)));
            }

            /// <summary>
            /// Writes the copied number into the first empty search field of the record.
            /// </summary>
            public void AssignClipboardNumber()
            {
                EntitySearchSetting setting = EntitySearch.Instance.EntitySearchSettingsList.FirstOrDefault(s => s.CrmEntityType == EntityName);
                if (setting == null || setting.SearchFields == null || setting.SearchFields.Length == 0)
                {
                    return;
                }

                Entity record = UIController.Instance.ManagedConnection.CrmCommunicator.Retrieve(EntityName, EntityId, new ColumnSet(setting.SearchFields));
                string field = setting.SearchFields.FirstOrDefault(f => !record.Attributes.ContainsKey(f));
                if (field != null)
                {
                    record[field] = Context.PhoneNumber;
                    UIController.Instance.ManagedConnection.CrmCommunicator.Update(record);
                }
            }
        }

        private sealed partial class CrmSearchDialogState
        {
            /// <summary>
            /// The browser loaded: it shows the CRM search dialog and its window reports back. The
            /// dialog closed: the record chosen in it gets the call's number.
            /// </summary>
            public void OnSearchDialogEvent(object sender, EventArgs e)
            {
                if (sender is WebBrowser)
                {
                    Browser.Loaded -= LoadedHandler;
                    Relay.SetSource(PresentationSource.FromVisual(Browser) as HwndSource);
                    Browser.Navigate(Dialog.Url);
                    return;
                }

                Relay.RemoveHandler(RelayHandler);
                Relay.SetSource(null);
                List<ALVORIA.CrmDataProvider.Helper.CRMSearchDialogWrapper.SearchResult> records = Dialog.GetSelectedRecords(Browser);
                if (records != null && records.Count > 0)
                {
                    State.Context.Owner.ViewModel.AddNumberToExistingRecordCommand.Execute(new CallPluginModelResultData(records[0], State.SearchDialogCall));
                }
                Window.GetWindow(Browser)?.Close();
            }
        }

        private sealed partial class CrmRetrieveState
        {
            public void ProcessUnassignedCalls(object ignored)
            {
                BalloonStandardViewModel.AssignHistoryCalls(UnassignedCalls, SaveState.EntityId, SaveState.EntityTypeCode);
            }
        }
    }
}
