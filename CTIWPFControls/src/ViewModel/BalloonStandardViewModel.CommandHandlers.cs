/*
 * Holds the private handlers and predicates behind the balloon's commands. The Can predicates
 * check ActiveCallItem and its CallState. Other handlers pass work on to the main view model's
 * commands or to UIController. AssignHistoryCalls writes each call back to the CRM one at a time.
 */
using System;
using System.Linq;
using Microsoft.Xrm.Sdk;
using NorreVio.Classes;
using NorreVio.Controller;
using NorreVio.Models;
using NorreVio.ViewModel;

namespace CTIWPFControls.ViewModel
{
    /// <summary>
    /// The command handlers and predicates the balloon's commands are built from.
    /// </summary>
    public partial class BalloonStandardViewModel
    {
        private void AddNumberToPhoneBook(string number)
        {
            ViewModelLocator.MainStatic.ShowPersonalNumberListAddNumberCommand.Execute(number);
        }

        private bool CanHoldActiveCall()
        {
            // With no active call this is false; only a Connected call can be held.
            return ActiveCallItem != null && ActiveCallItem.CallState == CallModelPluginData.CallStateEnum.Connected;
        }

        private bool CanUnHoldActiveCall()
        {
            // Only a call in Hold can be resumed.
            return ActiveCallItem != null && ActiveCallItem.CallState == CallModelPluginData.CallStateEnum.Hold;
        }

        private bool CanBlindTransferCallItem(string number)
        {
            // A blind transfer needs an active call and a non-empty target number.
            return ActiveCallItem != null && !string.IsNullOrEmpty(number);
        }

        private void CloseChat(object conversation)
        {
            UIController.Instance.CloseChat(conversation);
        }

        private void ShowLocalSettings()
        {
            ViewModelLocator.MainStatic.ShowSettingsCommand.Execute(null);
        }

        private static bool IsSearchSettingForEntity(EntitySearchSetting setting, string entityName)
        {
            return setting.CrmEntityType == entityName;
        }

        /// <summary>
        /// An ended chat gives way to a new one.
        /// </summary>
        private bool IsChatItemToReplace(ChatModelBase chat)
        {
            return !chat.IsActive;
        }

        private void StartCrmEntityCall(string number, CallModelCrmData crmData)
        {
            // This detaches crmData's handler from TriggerStartCall before dialling, so a later
            // trigger doesn't start a call through it.
            crmData.TriggerStartCall -= crmData._TriggerStartCallHandler;
            crmData.PhoneNumber = number;
            CallCommand.Execute(number);
        }

        private void AssignUnassignedCalls(EntityCollection unassignedCalls, string entityName, CallPluginModelResultData resultData)
        {
            // The record id and type code come from the chosen search result.
            AssignHistoryCalls(unassignedCalls, resultData.result.Id, resultData.result.ObjectTypeCode);
        }

        /// <summary>
        /// History calls of an unknown caller (from_type -1) are assigned to the record.
        /// </summary>
        internal static void AssignHistoryCalls(EntityCollection unassignedCalls, Guid entityId, int entityTypeCode)
        {
            // The entities are copied to a list first, and each update is its own server call, so
            // a failure partway leaves the earlier calls already assigned.
            foreach (Entity call in unassignedCalls.Entities.ToList())
            {
                // The id is stored as text in the default hyphenated Guid format.
                call["from_guid"] = entityId.ToString();
                call["from_type"] = entityTypeCode;
                UIController.Instance.ManagedConnection.CrmCommunicator.Update(call);
            }
        }
    }
}
