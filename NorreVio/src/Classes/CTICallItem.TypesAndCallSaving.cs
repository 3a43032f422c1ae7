/*
 * Builds one call-log entity in the CRM from a finished CTICallItem, and holds the delegate types
 * and small nested holder classes used by the rest of the partial class. SaveCall reads the call's
 * direction, numbers, duration, links and assigned or regarded records, plus the CRM metadata of
 * the log entity, into a single Entity. It then creates that entity, or updates it when the call
 * already has an ID. After that it writes the duration to the linked callback activity. Failures
 * are logged and swallowed, so callers get no exception back.
 */
using Microsoft.Xrm.Sdk;
using ALVORIA.CrmDataProvider.BrimeZa;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using NorreVio.Controller;
using NorreVio.DAL;

namespace NorreVio.Classes
{
    using Constants = NorreVio.Constants.Constants;
    public partial class CTICallItem : IDisposable
    {
        /// <summary>
        /// How an archived call ended, with Unknown as a fourth value beside missed, accepted and
        /// rejected.
        /// </summary>
        public enum ArchivedCallStates { MissedCall, AcceptedCall, RejectedCall, Unknown };

        /// <summary>
        /// Handler signatures that the partial class raises for call state, dialing and conference
        /// changes; each passes the affected call item where one is involved.
        /// </summary>
        public delegate void CallStateChange(CTICallItem callItem);
        public delegate void DialingEvent(string sequence);
        public delegate void ConferenceEvent(CTICallItem callItem, bool inActiveConference);
        public delegate void ConferenceParticipantJoinedEvent(CTICallItem callItem, int inParticipantCallId, string inParticipantNumber, string inParticipantName, string inUrl, bool inIsResolve);
        /// <summary>
        /// Same event as ConferenceParticipantJoinedEvent, but the participant comes as one
        /// ConferenceParticipant object instead of separate number, name and URL arguments.
        /// </summary>
        public delegate void ConferenceParticipantJoinedEvent2(CTICallItem callItem, int inParticipantCallId, ConferenceParticipant confPart);
        public delegate void ConferenceParticipantRemovedEvent(CTICallItem callItem, int inParticipantCallId);

        /// <summary>
        /// Handler signatures for CRM data changes; CrmDataRead's flag tells the handler whether to
        /// reset.
        /// </summary>
        public delegate void CrmDataChanged(BaseMetaDataObject crmItem);
        public delegate void CrmDataRead(bool reset);

        private sealed partial class CallRecordSaver
        {
            /// <summary>
            /// Saves the call into the CRM history and sets call.CallSavedInHistory. Each exception
            /// inside the main block is logged and dropped, and the callback update and the flag
            /// still follow it. Only the early return for short numbers skips both.
            /// </summary>
            internal void SaveCall(CTICallItem call)
            {
                #region subFunciton "FillEntity"
                Entity crmEntity;
                // Seconds as a decimal, e.g. 90.5 s gives 90.5. Minutes go through
                // Convert.ToInt16, which rounds to the nearest value with ties to even, so 90 s
                // (1.5 min) gives 2 and 150 s (2.5 min) also gives 2.
                decimal dur = Convert.ToDecimal(call.Duration.TotalSeconds);
                int durMin = Convert.ToInt16(call.Duration.TotalMinutes);
                try
                {
                    // Under this customization, calls whose relevant number is shorter than
                    // MinimumNumberLength are not logged at all, unless the number equals the
                    // internal except number. For example, with a minimum of 5, "123" returns
                    // here.
                    if (UIController.Instance.IsBelsarioAndAssociateCustomization)
                    {
                        if (call.CallDirection == PluginDataManager.CallDirection.Outgoing)
                        {
                            if (call.CalledNumber.Length < RegistryController.Instance.MinimumNumberLength
                                && call.CalledNumber != UIController.Instance.BelsarioInternalExceptNumber)
                                return;
                        }
                        else if (call.CallerNumber.Length < RegistryController.Instance.MinimumNumberLength
                        && call.CallerNumber != UIController.Instance.BelsarioInternalExceptNumber)
                            return;
                    }

                    // The log entity name can be overridden in server settings; a null or empty
                    // setting falls back to the default name.
                    string entityName = ServerSettingsController.Instance.ServerSettings.GetValue(Constants.CallLogEntityNameKey, Constants.NameCallLogEntity);
                    if (string.IsNullOrEmpty(entityName))
                        entityName = Constants.NameCallLogEntity;

                    crmEntity = new Entity(entityName);
                    List<Microsoft.Xrm.Sdk.Metadata.AttributeMetadata> atts = null;
                    int hasDurationInMinutes = 0;
                    try
                    {
                        // Loads the log entity's attributes from the cached metadata. If this
                        // fails, for instance when no entity matches the name, the error is
                        // logged, atts stays null and hasDurationInMinutes stays 0.
                        atts = UIController.Instance.MyMetaDataCollection.Entities.Where(x => x.LogicalName == entityName).FirstOrDefault()
                            .AttributesOnDemand(UIController.Instance.MyMetaDataCollection, Microsoft.Xrm.Sdk.Metadata.EntityFilters.All)
                            .ToList();
                        // The minutes field is written only when a real, non-virtual attribute
                        // with that name exists, because a virtual attribute cannot take a stored
                        // value.
                        hasDurationInMinutes = atts.Where(att => att.LogicalName == Constants.CallLogDurationInMinutesKey &&
                            att.AttributeType != Microsoft.Xrm.Sdk.Metadata.AttributeTypeCode.Virtual).Count();
                    }
                    catch (Exception err)
                    {
                        if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && Debugger != null) Debugger.Error(err);
                    }

                    crmEntity.Attributes.Add(Constants.CallLogActivityIdKey, call.UniqueCallIdentifier.ToString());
                    crmEntity.Attributes.Add(Constants.CallLogDurationKey, dur);
                    if (hasDurationInMinutes > 0)
                    {
                        decimal durMins = Convert.ToDecimal(call.Duration.TotalMinutes);
                        crmEntity.Attributes.Add(Constants.CallLogDurationInMinutesKey, durMins);
                    }

                    // The link attribute is always present: an unset activityId is stored as the
                    // empty Guid string.
                    if (call.activityId != Guid.Empty)
                        crmEntity.Attributes.Add(Constants.CallLogAssociatedLinkKey, call.activityId.ToString());
                    else
                        crmEntity.Attributes.Add(Constants.CallLogAssociatedLinkKey, Guid.Empty.ToString());

                    if (call.assignedObject != null)
                    {
                        //the LookupEntityId is usually the account where we searched the number in. maybe this needs to be changed to something else.
                        crmEntity.Attributes.Add(Constants.CallLogLookupEntityIdKey, call.assignedObject.EntityGuid.ToString());
                        // Type code and Guid are stored as plain values here; the typed lookups
                        // below are added only when the history entity has lookup fields.
                        crmEntity.Attributes.Add(Constants.CallLogLookupEntityTypeCodeKey, call.assignedObject.EntityObjectTypeCode);
                        if (UIController.Instance.HistoryHasLookups)
                        {
                            switch (call.assignedObject.EntityObjectTypeName)
                            {
                                // The lookup field is chosen by the record's entity type; any
                                // other type gets no typed lookup.
                                case Constants.NameAccount:
                                    EntityReference er = new EntityReference(Constants.NameAccount, call.assignedObject.EntityGuid);
                                    crmEntity.Attributes.Add(Constants.CallLogLookupAccountKey, er);
                                    break;

                                case Constants.NameContact:
                                    EntityReference erCont = new EntityReference(Constants.NameContact, call.assignedObject.EntityGuid);
                                    crmEntity.Attributes.Add(Constants.CallLogLookupContactKey, erCont);
                                    //Also add his/her account (if available) to the calllog
                                    if (UIController.Instance.IsBelsarioAndAssociateCustomization)
                                    {
                                        // The contact's account comes from the regarded object
                                        // when it has a Guid. Otherwise the contact is read from
                                        // the CRM and its parent company reference is used, if it
                                        // is set and non-empty.
                                        if (call.RegardedDataObject != null && call.RegardedDataObject.EntityGuid != Guid.Empty)
                                        {
                                            EntityReference avAccount = new EntityReference(Constants.NameAccount, call.RegardedDataObject.EntityGuid);
                                            crmEntity.Attributes.Add(Constants.CallLogLookupAccountKey, avAccount);
                                        }
                                        else
                                        {
                                            Entity ent = EntityHelper.GetEntity(call.assignedObject.EntityGuid, Constants.NameContact);
                                            if (ent != null)
                                            {
                                                object avAccountObject = null;
                                                if (ent.Attributes.TryGetValue(Constants.ParentCompanyKey, out avAccountObject))
                                                {
                                                    EntityReference avAccount = avAccountObject as EntityReference;
                                                    if (avAccount != null && avAccount.Id != Guid.Empty)
                                                        crmEntity.Attributes.Add(Constants.CallLogLookupAccountKey, avAccount);
                                                }
                                            }
                                        }
                                    }
                                    break;

                                case Constants.NameLead:
                                    EntityReference erLead = new EntityReference(Constants.NameLead, call.assignedObject.EntityGuid);
                                    crmEntity.Attributes.Add(Constants.CallLogLookupLeadKey, erLead);
                                    break;
                            }
                        }

                        //34NN: do we have a regardedObject, add this as well
                        if (call.RegardedDataObject != null)
                        {
                            try
                            {
                                // If atts is null because the metadata load failed, this throws,
                                // and the catch below logs it, so no owner fields are added.
                                int attOwners = atts.Where(att => att.LogicalName == Constants.CallLogOwnerIdKey &&
                                    att.AttributeType != Microsoft.Xrm.Sdk.Metadata.AttributeTypeCode.Virtual).Count();
                                if (attOwners > 0)
                                {
                                    //we here use the ownerId to save the lookup ID of the regarded object
                                    crmEntity.Attributes.Add(Constants.CallLogOwnerIdKey, call.RegardedDataObject.EntityGuid.ToString());
                                    crmEntity.Attributes.Add(Constants.CallLogLookupGenericTypeCodeKey, call.RegardedDataObject.EntityObjectTypeCode);
                                }
                            }
                            catch (Exception exLook)
                            {
                                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && Debugger != null)
                                    Debugger.Error("Force Client: Error setting Owner|regardetGeneric :" + exLook.Message, exLook);
                            }
                        }

                    }
                    else
                    {
                        // we need fallbacks to defaults because this is usually the case for failed searches.
                        crmEntity.Attributes.Add(Constants.CallLogLookupEntityIdKey, string.Empty);
                        // With no assigned record, an empty id and type code -1 are written, so
                        // the log still has both fields.
                        crmEntity.Attributes.Add(Constants.CallLogLookupEntityTypeCodeKey, -1);
                    }

                    // Direction picks which number is logged: the called number for outgoing
                    // calls, the caller number otherwise.
                    if (call.CallDirection == PluginDataManager.CallDirection.Outgoing)//mind that "1" means "true"
                    {
                        crmEntity.Attributes.Add(Constants.CallLogIsOutgoingKey, true);

                        if (call.CalledNumber != null && call.CalledNumber.Length > 99)
                        {
                            // Numbers of 100 or more characters are cut to their first 100; a
                            // 120-character number keeps characters 0 to 99.
                            string truncatedNumber = call.CalledNumber.Substring(0, 100);
                            //There was an issue, expressing that the length of the number was too long. shortened this now.
                            crmEntity.Attributes.Add(Constants.CallLogCalledCallerNumberKey, truncatedNumber);
                        }

                        else
                            crmEntity.Attributes.Add(Constants.CallLogCalledCallerNumberKey, call.CalledNumber);
                    }
                    else
                    {
                        crmEntity.Attributes.Add(Constants.CallLogIsOutgoingKey, false);

                        if (call.CallerNumber != null && call.CallerNumber.Length > 99)
                        {
                            string truncatedNumber = call.CallerNumber.Substring(0, 100);
                            //There was an issue, expressing that the length of the number was too long. shortened this now.
                            crmEntity.Attributes.Add(Constants.CallLogCalledCallerNumberKey, truncatedNumber);
                        }

                        else
                            crmEntity.Attributes.Add(Constants.CallLogCalledCallerNumberKey, call.CallerNumber);
                    }

                    crmEntity.Attributes.Add(Constants.CallLogHadConnectionKey, call.HadConnection);
                    // The call date is stored in UTC.
                    crmEntity.Attributes.Add(Constants.CallLogDateKey, call.IssuedDate.ToUniversalTime());

                    try
                    {
                        // Stores the current CRM user's id as a string.
                        crmEntity.Attributes.Add(Constants.UserIdKey,
                            UIController.Instance.ManagedConnection.CrmCommunicator.GetCurrentCrmUser().UserId.ToString());
                    }
                    catch
                    {
                        // If the user lookup fails but the connection can still read data, the
                        // save goes on without a user id. Otherwise the connection is reset once,
                        // and if it still cannot read, the CustomException is thrown. The outer
                        // catch logs it, and nothing is created.
                        if (!UIController.Instance.CrmConnection.CanRetrieveData())
                        {
                            UIController.Instance.ManagedConnection.ResetConnection();
                            if (!UIController.Instance.CrmConnection.CanRetrieveData())
                            {
                                throw new CustomException(404, "Cannot create calllog item/simpleCall in CRM");
                            }
                        }
                    }

                    // IsSaved is set before the CRM call, so it stays true even if Create or
                    // Update throws below.
                    call.IsSaved = true;
                    // The first save creates the record and keeps its new Guid in call.ID; later
                    // saves of the same call update that record instead of adding another.
                    if (call.ID == Guid.Empty)
                        call.ID = UIController.Instance.ManagedConnection.CrmCommunicator.Create(crmEntity);
                    else
                    {
                        crmEntity.Id = call.ID;
                        UIController.Instance.ManagedConnection.CrmCommunicator.Update(crmEntity);
                    }
                }
                catch(AggregateException ae)
                {
                    if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && Debugger != null)
                        Debugger.Error("Problem saving calllog: " + ae.Message, ae);
                }
                catch (Exception e)
                {
                    if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && Debugger != null)
                        Debugger.Error("Problem saving calllog: " + e.Message, e);

                    // Logs every inner exception in the chain, from outermost to innermost.
                    Exception inEx = e.InnerException;

                    while (inEx != null)
                    {
                        Debugger.InnerError(inEx);
                        inEx = inEx.InnerException;
                    }
                }
                #endregion

                // The callback activity gets the duration in seconds and rounded minutes only when
                // the call is linked to one and the callback entity has the duration attribute.
                // This step runs even if the call-log save above failed.
                if (call.activityId != Guid.Empty && UIController.Instance.MetaData.CheckAttributeExists(Constants.NameCallBackEntityName, Constants.CallBackEntityDurationKey))
                {
                    try
                    {
                        Entity callBackEntity = new Entity(Constants.NameCallBackEntityName);
                        callBackEntity.Id = call.activityId;
                        callBackEntity.Attributes.Add(Constants.CallBackEntityDurationKey, dur);
                        callBackEntity.Attributes.Add(Constants.CallBackEntityDurationKeyInMinutes, durMin);
                        UIController.Instance.ManagedConnection.CrmCommunicator.Update(callBackEntity);
                    }
                    catch (Exception e)
                    {
                        if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && Debugger != null)
                            Debugger.Error("Problem saving callback: " + e.Message, e);
                    }
                }
                // Marked as saved in history whatever the outcome above; only the early return for
                // short numbers leaves it unset.
                call.CallSavedInHistory = true;
            }
        }

        /// <summary>
        /// Keeps one number pattern so that numbers can be tested against it later.
        /// </summary>
        private sealed class NumberMatchContext
        {
            public string pattern;

            internal bool Matches(string number)
            {
                // Passes the number and the stored pattern to MatchesNumberOrRange and returns its
                // result.
                return MatchesNumberOrRange(number, pattern);
            }
        }

        /// <summary>
        /// Pairs a label with the call item it belongs to.
        /// </summary>
        private sealed class CallContext
        {
            public string label;
            public CTICallItem owner;
        }

        /// <summary>
        /// Identifies one CRM record by its Guid and entity name.
        /// </summary>
        private sealed class EntityLookup
        {
            public Guid entityId;
            public string entityName;
        }

        /// <summary>
        /// Describes a named unit of work: the ThreadStart to run and the debug context that goes
        /// with it.
        /// </summary>
        private sealed class BackgroundTask
        {
            public string taskName;
            public DebugCallContext taskContext;
            public ThreadStart taskBody;
        }

        /// <summary>
        /// Bundles a debugger with the call it logs for.
        /// </summary>
        private sealed class DebugCallContext
        {
            public IDebugger logger;
            public CTICallItem call;
        }

        /// <summary>
        /// Tracks whether a background task is running, together with that task.
        /// </summary>
        private sealed class TaskState
        {
            public bool isRunning;
            public BackgroundTask task;
        }

        /// <summary>
        /// Wraps a single reference string.
        /// </summary>
        private sealed class CallReference
        {
            public string reference;
        }
    }
}
