/*
 * Wraps the state of one phone call and reacts to changes in it. Setting a number starts a CRM
 * lookup at most once per number: outgoing calls look up the called number and incoming calls the
 * caller number, unless crmReadSuppressed is set. The lookup, the assigned record (assignedObject)
 * and the list of matches (crmData) then decide what the phone-lifted handlers and
 * CreatePhoneCallActivityOutBound do. These include opening the browser, creating and opening a
 * phone-call activity, or opening a new entity form. The instrumented members share one debugger
 * pattern: start member debugging, log, record the exception chain, rethrow or swallow according
 * to Debugger.ThrowOnException, and stop debugging in finally.
 */
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Xrm.Sdk;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.BrimeZa;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;
using NorreVio.Classes;
using NorreVio.Controller;
using NorreVio.Helper;
using NorreVio.ViewModel;
using Debugger = ALVORIA.CrmDataProvider.BrimeZa.Debugger;
using IDebugger = ALVORIA.CrmDataProvider.BrimeZa.IDebugger;

namespace NorreVio.Classes
{
    /// <summary>
    /// Wrapper for a call deployed by the plugin.
    /// </summary>
    public partial class CTICallItem : IDisposable
    {
        /// <summary>
        /// Gets and sets the CalledNumber. Update triggers re-reading of the CRM user.
        /// </summary>
        public string CalledNumber
        {
            get => calledNumber;
            [MethodName("CalledNumber_set")]
            set
            {
                // dbg stays null while debugging is off, and every log call checks both
                // DebuggingIsActive and dbg, so a debugger that is switched on part-way through
                // the setter is never used without a started session.
                IDebugger dbg = null;
                if (Debugger.DebuggingIsActive)
                {
                    dbg = Debugger.PluginDebugger().StartMemberDebugging();
                }
                try
                {
                    // Unchanged, null or empty values return at once, so the setter can never
                    // clear the number: assigning "" when "0301234" is stored leaves "0301234" in
                    // place. The finally block still stops member debugging on this early return,
                    // though "leaving method" is not logged.
                    if (calledNumber == value || string.IsNullOrEmpty(value))
                    {
                        return;
                    }
                    if (Debugger.DebuggingIsActive && dbg != null)
                    {
                        dbg.Information("assign calledNumber with value: " + value + " currentValue: " + this.calledNumber);
                    }
                    // The old number is captured before SetCalledNumber runs, so the comparison
                    // below sees the value from before the assignment and not the one
                    // SetCalledNumber has just stored.
                    var previousNumberNbr = calledNumber;
                    SetCalledNumber(value);
                    if (!string.IsNullOrEmpty(value) && previousNumberNbr != value)
                    {
                        // Only outgoing calls look up CRM data by the called number. Incoming
                        // calls look up by caller number in the CallerNumber setter instead.
                        if (direction == PluginDataManager.CallDirection.Outgoing)
                        {
                            // A read starts when AlreadyResolvedOnce is false for the number and
                            // crmReadSuppressed is clear. CrmInfoRead is then reset and the number
                            // is registered, both before ReadCRMInfo is called. Otherwise only a
                            // "cancelled" line is logged, and CrmInfoRead and the known-number
                            // registration are left untouched.
                            if (!AlreadyResolvedOnce(value) && !crmReadSuppressed)
                            {
                                CrmInfoRead = false;
                                RegisterKnownNumber(value);
                                if (Debugger.DebuggingIsActive && dbg != null)
                                {
                                    dbg.Information("reading CRM Data outgoing Call with number: " + value);
                                }
                                ReadCRMInfo();
                            }
                            else
                            {
                                if (Debugger.DebuggingIsActive && dbg != null)
                                {
                                    dbg.Information("reading CRM info outgoing Call with number: " + value + " cancelled. Number already read");
                                }
                            }
                        }
                    }
                    if (Debugger.DebuggingIsActive && dbg != null)
                    {
                        dbg.Information("leaving method");
                    }
                    return;
                }
                catch (Exception ex)
                {
                    // Every failure in the setter is logged together with each exception along the
                    // InnerException chain, and it is stored as the debugger's LastException, but
                    // only while a debugging session exists.
                    if (Debugger.DebuggingIsActive && dbg != null)
                    {
                        dbg.Error(ex);
                        for (Exception iex = ex.InnerException; iex != null; iex = iex.InnerException)
                        {
                            dbg.InnerError(iex);
                        }
                        dbg.LastException = ex;
                    }
                    // Debugger.ThrowOnException decides the outcome: the caller either receives
                    // the exception or the assignment fails silently. Note that SetCalledNumber
                    // may already have run when the exception was raised.
                    if (Debugger.ThrowOnException)
                    {
                        throw ex;
                    }
                    else
                    {
                        if (Debugger.DebuggingIsActive && dbg != null)
                        {
                            dbg.Information("leaving method");
                        }
                        return;
                    }
                }
                finally
                {
                    // StopMemberDebugging is paired with the StartMemberDebugging call above on
                    // every exit path: the early return, a normal return, a swallowed exception
                    // and a rethrown one.
                    if (Debugger.DebuggingIsActive && dbg != null)
                    {
                        dbg.StopMemberDebugging();
                    }
                }
            }
        }

        /// <summary>
        /// Gets and sets the CallerName. Update triggers re-reading of the CRM user.
        /// </summary>
        public string CallerName
        {
            get => callerName;
            [MethodName("CallerName_set")]
            set
            {
                IDebugger dbg = null;
                if (Debugger.DebuggingIsActive)
                {
                    dbg = Debugger.PluginDebugger().StartMemberDebugging();
                }
                try
                {
                    // The new name is compared with the CallerName getter, which returns
                    // callerName. Null or empty names are ignored, so a stored name cannot be
                    // cleared through this setter.
                    if (string.IsNullOrEmpty(value) || value == this.CallerName)
                    {
                        return;
                    }
                    if (Debugger.DebuggingIsActive && dbg != null)
                    {
                        dbg.Information(value);
                    }
                    // The new name is handed to SetCallerName; the CRM lookup by name is
                    // only logged, not performed.
                    SetCallerName(value);
                    // This tests callerName as SetCallerName left it, not the incoming value.
                    if (callerName != null)
                    {
                        if (this.direction == PluginDataManager.CallDirection.Incoming)
                        {
                            if (Debugger.DebuggingIsActive && dbg != null)
                            {
                                dbg.Information("reading CRM Data incoming Call by name: " + callerName + ". Crm Info currently disabled");
                            }
                        }
                    }
                    if (Debugger.DebuggingIsActive && dbg != null)
                    {
                        dbg.Information("leaving method");
                    }
                    return;
                }
                catch (Exception ex)
                {
                    if (Debugger.DebuggingIsActive && dbg != null)
                    {
                        dbg.Error(ex);
                        for (Exception iex = ex.InnerException; iex != null; iex = iex.InnerException)
                        {
                            dbg.InnerError(iex);
                        }
                        dbg.LastException = ex;
                    }
                    if (Debugger.ThrowOnException)
                    {
                        throw ex;
                    }
                    else
                    {
                        if (Debugger.DebuggingIsActive && dbg != null)
                        {
                            dbg.Information("leaving method");
                        }
                        return;
                    }
                }
                finally
                {
                    if (Debugger.DebuggingIsActive && dbg != null)
                    {
                        dbg.StopMemberDebugging();
                    }
                }
            }
        }

        /// <summary>
        /// Gets and sets the CallerNumber. Update triggers re-reading of the CRM user.
        /// </summary>
        public string CallerNumber
        {
            get => callerNumber;
            [MethodName("CallerNumber_set")]
            set
            {
                IDebugger dbg = null;
                if (Debugger.DebuggingIsActive)
                {
                    dbg = Debugger.PluginDebugger().StartMemberDebugging();
                }
                try
                {
                    // Unlike the CalledNumber setter, this logs before any checks, so duplicate
                    // and empty assignments show up in the debug log too.
                    if (Debugger.DebuggingIsActive && dbg != null)
                    {
                        dbg.Information("assign callerNumber with value: " + value + " currentValue: " + this.callerNumber);
                    }
                    // The duplicate check applies only when a non-empty number is already stored.
                    // A null or empty value is then rejected by the next check, so with nothing
                    // stored, assigning "" still changes nothing.
                    if (callerNumber != null && callerNumber != string.Empty && value == callerNumber)
                    {
                        return;
                    }
                    if (string.IsNullOrEmpty(value))
                    {
                        return;
                    }
                    // Unlike CalledNumber, no previous value is kept here. Any non-empty value
                    // that differs from the stored one leads on to the lookup decision.
                    SetCallerNumber(value);
                    if (!string.IsNullOrEmpty(value))
                    {
                        if (direction == PluginDataManager.CallDirection.Incoming)
                        {
                            // The check, registration and log all use callerNumber as
                            // SetCallerNumber stored it, not the raw value. Any change
                            // SetCallerNumber makes to the number is therefore what decides
                            // whether ReadCRMInfo runs.
                            if (!AlreadyResolvedOnce(this.callerNumber) && !crmReadSuppressed)
                            {
                                this.CrmInfoRead = false;
                                // As in CalledNumber, CrmInfoRead is cleared and the number is
                                // registered before ReadCRMInfo starts.
                                RegisterKnownNumber(this.callerNumber);
                                if (Debugger.DebuggingIsActive && dbg != null)
                                {
                                    dbg.Information("reading CRM Data incoming Call with number: " + this.callerNumber);
                                }
                                ReadCRMInfo();
                            }
                            else
                            {
                                if (Debugger.DebuggingIsActive && dbg != null)
                                {
                                    dbg.Information("reading CRM info incoming Call with number: " +this.callerNumber + " cancelled. Number already read");
                                }
                            }
                        }
                    }
                    if (Debugger.DebuggingIsActive && dbg != null)
                    {
                        dbg.Information("leaving method");
                    }
                    return;
                }
                catch (Exception ex)
                {
                    if (Debugger.DebuggingIsActive && dbg != null)
                    {
                        dbg.Error(ex);
                        for (Exception iex = ex.InnerException; iex != null; iex = iex.InnerException)
                        {
                            dbg.InnerError(iex);
                        }
                        dbg.LastException = ex;
                    }
                    // The same rethrow-or-swallow rule as the other instrumented setters.
                    // SetCallerNumber may already have changed the stored number when the
                    // exception was raised.
                    if (Debugger.ThrowOnException)
                    {
                        throw ex;
                    }
                    else
                    {
                        if (Debugger.DebuggingIsActive && dbg != null)
                        {
                            dbg.Information("leaving method");
                        }
                        return;
                    }
                }
                finally
                {
                    if (Debugger.DebuggingIsActive && dbg != null)
                    {
                        dbg.StopMemberDebugging();
                    }
                }
            }
        }

        /// <summary>
        /// Indicates, whether the call is or should be added only once on the callmenu.
        /// </summary>
        public bool CallIsDisplayed { get => callIsDisplayed; set => callIsDisplayed = value; }

        
        /// <summary>
        /// The phone number of the current call that is found in the CRM
        /// </summary>
        public EntityReference CF_PhoneNumberLookup { get => phoneNumberLookup; set => phoneNumberLookup = value; }

        /// <summary>
        /// The phone number list of the current call that is found in the CRM
        /// </summary>
        public List<EntityReference> CF_PhoneNUmberLookupList
        {
            get
            {
                // The list is created lazily, so the getter never returns null. Assigning null
                // just makes the next get create and store a new empty list.
                if (phoneNumberLookupList == null)
                {
                    phoneNumberLookupList = new List<EntityReference>();
                }

                return phoneNumberLookupList;
            }

            set => phoneNumberLookupList = value;
        }

        /// <summary>
        /// Indicates, whether the call have been saved in the CRM-History yet.
        /// </summary>
        public bool CallSavedInHistory { get => callSavedInHistory; set => callSavedInHistory = value; }

        /// <summary>
        /// Indicates, whether the Crm Info has been read.
        /// </summary>
        public bool CrmInfoRead { get => crmInfoRead; set => crmInfoRead = value; }

        /// <summary>
        /// Indicates, whether the Crm Info is beeing read.
        /// </summary>
        public bool CrmInfoReading { get => crmInfoReading; set => crmInfoReading = value; }

        /// <summary>
        /// The total duration of the call.
        /// </summary>
        public TimeSpan Duration
        {
            get
            {
                // Start equal to DateTime.MinValue means the call has not started, so the result
                // is zero even if End is set. If only Start is set, the duration keeps running:
                // Start 10:00:00 and now 10:02:30 give 2:30. Once End is 10:05:00, the duration
                // stays at 5:00.
                if (Start != DateTime.MinValue)
                {
                    return (End != DateTime.MinValue) ? End - Start : DateTime.Now - Start;
                }
                return new TimeSpan(0);
            }
        }

        /// <summary>
        /// The ending of the phone-call.
        /// </summary>
        public DateTime End
        {
            get => endTime;
            set
            { endTime = value; }
        }

        /// <summary>
        /// Indicates whether the Call had a conncention with the callers phone or not.
        /// </summary>
        public bool HadConnection { get => hadConnection; }
        /// <summary>
        /// The only writer of hadConnection shown here. HadConnection has no setter, so outside
        /// code reads the flag but cannot change it.
        /// </summary>
        private void SetHadConnection(bool value)
        {
            if (hadConnection != value)
            {
                hadConnection = value;
            }
        }

        /// <summary>
        /// Gets and sets the unique id of the phone call.
        /// </summary>
        public Guid ID
        {
            get => callId;
            set
            {
                callId = value;
            }
        }

        /// <summary>
        /// The incoming called number (what happens if redirects, fwds,...)
        /// </summary>
        public string IncomingCalledNbr { get => incomingCalledNumber; }

        /// <summary>
        /// The incoming caller nubmer
        /// </summary>
        public string IncomingCallerNbr
        {
            get
            {
                // Falls back to CallerNumber while incomingCallerNumber is null or empty. After
                // CreatePhoneCallActivityOutBound has stored UIController's CallOutNumber in
                // incomingCallerNumber, this returns that call-out number instead.
                if (string.IsNullOrEmpty(incomingCallerNumber))
                {
                    return CallerNumber;
                }
                else
                {
                    return incomingCallerNumber;
                }
            }
        }

        /// <summary>
        /// The first ID that covered this CTICallItem before the call has been terminated and reacepted (DTMF)
        /// </summary>
        public string InitialCallerID { get => initialCallerId; set => initialCallerId = value; }

        /// <summary>
        /// Set true if the call was fond in the call history.
        /// </summary>
        public bool IsCallFromHistory
        {
            get => callFromHistory;
            set
            {
                callFromHistory = value;
                // Setting the flag to true also marks the item as saved. Setting it to false
                // leaves isSaved as it was, so the link only works in one direction.
                if (IsCallFromHistory)
                {
                    isSaved = true;
                }
            }
        }

        /// <summary>
        /// Indicates, whether the call is an internal one.
        /// </summary>
        public bool IsInternalCall
        {
            get => isInternalCall;
            set
            {
                isInternalCall = value;
            }
        }

        /// <summary>
        /// Indicates, whether the call item is saved or not.
        /// </summary>
        public bool IsSaved { get => isSaved; set => isSaved = value; }

        /// <summary>
        /// Indicates the time of the initial contact info (toast msg from plugin).
        /// </summary>
        public DateTime IssuedDate { get => callCreatedAt; }

        /// <summary>
        /// Indicates if the call is in the registry favourite list
        /// </summary>
        public bool IsTop3 { get => isTop3; set => isTop3 = value; }

        /// <summary>
        /// Defines if the call is opened in crm, to modify its appearance
        /// </summary>
        public bool OpenInCrm { get => openInCrm; set => openInCrm = value; }

        /// <summary>
        /// Defines the phonePosition of the call
        /// </summary>
        public string PhonePosition { get => phonePosition; set => phonePosition = value; }

        /// <summary>
        /// Holds the phonePosition obsolete value, so it can be restored
        /// </summary>
        public string PhonePositionObsolete { get => phonePositionObsolete; set => phonePositionObsolete = value; }

        /// <summary>
        /// Holds the name of the plugin, we can save it in the call and send phonecalls to it
        /// </summary>
        public string PluginName { get => pluginName; set => pluginName = value; }

        /// <summary>
        /// Holds the redirected ID
        /// </summary>
        public string RedirectedID { get => redirectedId; set => redirectedId = value; }

        /// <summary>
        /// Assigned Crm data object. One CallItem can only point to one CrmDataObject at a time.
        /// </summary>
        public BaseMetaDataObject RegardedDataObject
        {
            // Reads and writes RegardingRecord. The debug-wrapped setter only adds logging around
            // that assignment.
            get => RegardingRecord;
            [MethodName("RegardedDataObject_set")]
            set
            {
                IDebugger dbg = null;
                if (Debugger.DebuggingIsActive)
                {
                    // Unlike the other setters, this passes its member name explicitly and uses
                    // UIController's UseLazyDebugger flag when it starts the debugging session.
                    dbg = Debugger.PluginDebugger().StartMemberDebugging("RegardedDataObject_set", null, UIController.Instance.UseLazyDebugger);
                }
                try
                {
                    // Assigning a value that compares equal to the current record skips both the
                    // log line and the write. A null value is logged as the text "null", otherwise
                    // the record's PrimaryValue is logged.
                    if (RegardingRecord != value)
                    {
                        if (Debugger.DebuggingIsActive && dbg != null)
                        {
                            dbg.Information(value == null ? "null" : value.PrimaryValue.ToString());
                        }
                        RegardingRecord = value;
                    }
                    if (Debugger.DebuggingIsActive && dbg != null)
                    {
                        dbg.Information("leaving method");
                    }
                    return;
                }
                catch (Exception ex)
                {
                    if (Debugger.DebuggingIsActive && dbg != null)
                    {
                        dbg.Error(ex);
                        for (Exception iex = ex.InnerException; iex != null; iex = iex.InnerException)
                        {
                            dbg.InnerError(iex);
                        }
                        dbg.LastException = ex;
                    }
                    // The same rethrow-or-swallow rule as the other instrumented members.
                    if (Debugger.ThrowOnException)
                    {
                        throw ex;
                    }
                    else
                    {
                        if (Debugger.DebuggingIsActive && dbg != null)
                        {
                            dbg.Information("leaving method");
                        }
                        return;
                    }
                }
                finally
                {
                    if (Debugger.DebuggingIsActive && dbg != null)
                    {
                        dbg.StopMemberDebugging();
                    }
                }
            }
        }

        /// <summary>
        /// Id of a CRM object related to this call.
        /// </summary>
        public string RelatedEntityGuid
        {
            get => relatedEntityGuid;
            set
            { relatedEntityGuid = value; }
        }

        /// <summary>
        /// The logical name of the CRM Entity, this callitem is related to
        /// </summary>
        public string RelatedEntityType
        {
            get => relatedEntityType;
            set
            { relatedEntityType = value; }
        }

        /// <summary>
        /// The CRM parent Entity.
        /// </summary>
        public Entity ParentEntityInstance { get => crmEntity; set => crmEntity = value; }

        /// <summary>
        /// The Guid of the parent Entity.
        /// </summary>
        public string ParentEntityGuid { get => parentEntityGuid; set => parentEntityGuid = value; }

        /// <summary>
        /// The name of the parent entity where this call is related to.
        /// </summary>
        public string ParentEntityType { get => parentEntityType; set => parentEntityType = value; }

        /// <summary>
        /// The outgoing Activity Guid, used for Redirects
        /// </summary>
        public string CallOutAppID { get => callOutAppId; set => callOutAppId = value ; }

        /// <summary>
        /// The number of digits sended via DTMF
        /// </summary>
        public int SendedDTMFdigits
        {
            get => dtmfDigitsSent;
            set
            {
                // Writes only when the count changes. No event or side effect follows either way.
                if (value != dtmfDigitsSent)
                {
                    dtmfDigitsSent = value;
                }
            }
        }

        /// <summary>
        /// The starting of the phone-call.
        /// </summary>
        public DateTime Start
        {
            // Start backs the Duration calculation, where DateTime.MinValue means the call has not
            // begun.
            get => connectedAt;
            set => connectedAt = value;
        }

        /// <summary>
        /// A unique identifier, that is not based on phonenumbers (call queues)
        /// </summary>
        public int UniqueCallIdentifier { get => uniqueCallIdentifier; set => uniqueCallIdentifier = value; }

        /// <summary>
        /// A lightweight object, which is visualizing the CallItem on its assigned control (non-RegistryMenu control).
        /// Adding and removing this object from its related UserControl visualizes/hides the CallItem.
        /// </summary>
        public object Visualization { get => visualization; set => visualization = value; }
        #region CrmReadMethods
        /// <summary>
        /// Called after CrmData property is assigned with a new list of CRM Objects.
        /// </summary>
        [MethodName("AssignedCrmDataObjectComplete")]
        public virtual void AssignedCrmDataObjectComplete()
        {
            IDebugger dbg = null;
            if (Debugger.DebuggingIsActive)
            {
                dbg = Debugger.PluginDebugger().StartMemberDebugging();
            }
            try
            {
                if (Debugger.DebuggingIsActive && dbg != null)
                {
                    dbg.Information("CurrentDataObject is " + (this.assignedObject != null ? this.assignedObject.PrimaryValue : "null") + ", Entry-Count: " + (this.crmData != null ? this.crmData.Count.ToString() : "null"));
                }
                // The browser is opened only when there are at least two CRM matches and a record
                // is assigned. With 3 entries and an assigned object, OpenCrmDataInBrowser("Fon")
                // runs. With one entry, no entries or no assigned object, only the logs are
                // written.
                if (crmData != null && crmData.Count > 1 && assignedObject != null)
                {
                    // A failure in OpenCrmDataInBrowser is wrapped and shown to the user through
                    // the main view model. It does not reach the outer catch, so
                    // Debugger.ThrowOnException never applies to it.
                    try
                    {
                        OpenCrmDataInBrowser("Fon");
                    }
                    catch (Exception exc)
                    {
                        Exception inner = new Exception("Problems occured while deleting AdditionalFields of this entity!", exc);
                        ViewModelLocator.MainStatic.ShowException(inner);
                    }
                }

                if (Debugger.DebuggingIsActive && dbg != null)
                {
                    dbg.Information("leaving method");
                }
                return;
            }
            catch (Exception ex)
            {
                if (Debugger.DebuggingIsActive && dbg != null)
                {
                    dbg.Error(ex);
                    for (Exception iex = ex.InnerException; iex != null; iex = iex.InnerException)
                    {
                        dbg.InnerError(iex);
                    }
                    dbg.LastException = ex;
                }
                if (Debugger.ThrowOnException)
                {
                    throw ex;
                }
                else
                {
                    if (Debugger.DebuggingIsActive && dbg != null)
                    {
                        dbg.Information("leaving method");
                    }
                    return;
                }
            }

            finally
            {
                if (Debugger.DebuggingIsActive && dbg != null)
                {
                    dbg.StopMemberDebugging();
                }
            }
        }


        /// <summary>
        /// Creates the Phonecall-Activity in CRM
        /// </summary>
        /// <param name="direction">popup direction to decide whether a screenpop should be made or not</param>
        public void CreatePhoneCallActivityOutBound(RegistryController.PositionDirection direction = RegistryController.PositionDirection.none)
        {
            // Runs only for outgoing calls and only when UIController allows activities to be
            // generated for outgoing calls. Otherwise nothing changes, including
            // incomingCallerNumber.
            if (this.direction != PluginDataManager.CallDirection.Outgoing)
            {
                return;
            }
            if (!UIController.Instance.OutgoingCallGenerateActivity)
            {
                return;
            }
            // Overwriting incomingCallerNumber also changes what IncomingCallerNbr returns from
            // now on.
            incomingCallerNumber = UIController.Instance.CallOutNumber;
            // activityId is reset before creation. If assignedObject is neither null nor a
            // CrmMetaDataObject, no activity is created, activityId stays Guid.Empty and nothing
            // is opened.
            activityId = Guid.Empty;
            string crmServerURL = ServerSettingsController.Instance.ReadSetting("crm_server");
            // With no assigned record, the activity is created with Guid.Empty and empty type
            // strings, so it is not linked to any entity.
            if (assignedObject == null)
            {
                activityId = ControllerHelper.CreatePhoneCallActivity(crmServerURL, string.Empty, Guid.Empty, string.Empty, string.Empty, string.Empty, incomingCallerNumber, true, null, null, decimal.Zero);
            }
            else if (assignedObject is CrmMetaDataObject crmObject)
            {
                // An assigned CRM record supplies its entity Guid and type name, which link the
                // new activity to that record.
                activityId = ControllerHelper.CreatePhoneCallActivity(crmServerURL, string.Empty, crmObject.EntityGuid, crmObject.EntityObjectTypeName.ToString(), string.Empty, string.Empty, incomingCallerNumber, true, null, null, decimal.Zero);
            }
            if (activityId != Guid.Empty)
            {
                // The do_not_popup server setting suppresses opening the activity only when it
                // reads "true", compared in lower case, so "TRUE" also counts. A missing setting
                // or any other value lets the activity open.
                if (!string.IsNullOrEmpty(ServerSettingsController.Instance.ReadSetting("do_not_popup")) && ServerSettingsController.Instance.ReadSetting("do_not_popup").ToLower() == "true")
                {
                    return;
                }
                // The caller's PositionDirection is passed through unchanged. It defaults to none.
                OpenNewlyCreatedActivity(activityId.ToString(), direction);
            }
        }

        #endregion

        /// <summary>
        /// Unregisters all Events added to the CTICallItem
        /// </summary>
        public void DeregisterAllEventHandlers()
        {
            // Each event is paired with the handler field of the matching name. Any subscription
            // added elsewhere needs a matching removal here, or that handler stays attached after
            // this method runs.
            this.OnCalledNameChanged -= _OnCalledNameChangedHandler;
            this.OnCalledNumberChanged -= _OnCalledNumberChangedHandler;
            this.OnCallerNameChanged -= _OnCallerNameChangedHandler;
            this.OnCallerNumberChanged -= _OnCallerNumberChangedHandler;
            this.OnCallStateChange -= _OnCallStateChangeHandler;
            this.OnCrmDataAssignedChanged -= _OnCrmDataAssignedChangedHandler;
            this.OnCrmDataRead -= _OnCrmDataReadHandler;
            this.OnRelatedCasesGuidsChanged -= _OnCrmDataAssignedRelatedCasesChangedHandler;
            this.OnIsConferenceChanged -= _OnIsConferenceChangedHandler;
            this.ConferenceParticipantJoined -= _OnConferenceParticipantJoinedHandler;
            this.ConferenceParticipantJoined2 -= _OnConferenceParticipantJoinedHandler2;
            this.ConferenceParticipantRemoved -= _OnConferenceParticipantRemovedHandler;
        }

        public void HandleCustomizedPhoneLiftedEventsIncoming()
        {
            // Activity handling runs only when IncomingCallOpenActivity is set. This method does
            // not check the call direction itself. Only the new-contact step called at the end
            // checks it.
            if (UIController.Instance.IncomingCallOpenActivity)
            {
                if (UIController.Instance.CoreSettingsClass.PreventPopup == true)
                {
                    // This return also skips HandleCustomizedPhoneLiftedEventsIncoming_NewContact
                    // at the end. With PreventPopup set, neither an activity nor a new entity is
                    // opened.
                    return;
                }
                if (this.crmData != null)
                {
                    // Zero or one CRM match leads to an activity. With IC_gen_act set, the
                    // activity is created first and then opened. Otherwise OpenNewActivity is
                    // called with PositionDirection.none in whichever nested branch is taken,
                    // whatever the connection state or assigned object.
                    if (crmData.Count < 2)
                    {
                        if (UIController.Instance.IC_gen_act)
                        {
                            CreateActivityAndOpen(RegistryController.PositionDirection.none);
                        }
                        else
                        {
                            if (crmData != null && assignedObject != null)
                            {
                                if (HadConnection || !UIController.Instance.ReactOnLift)
                                {
                                    OpenNewActivity(RegistryController.PositionDirection.none);
                                }
                                else
                                {
                                    OpenNewActivity(RegistryController.PositionDirection.none);
                                }
                            }
                            else
                            {
                                OpenNewActivity(RegistryController.PositionDirection.none);
                            }
                        }
                    }
                    else
                    {
                        // With two or more matches no activity is opened. Only a debug message is
                        // written, and only in DebugMode.
                        if (UIController.Instance.DebugMode) { UIController.Instance.DebugMsg("more than 2 CRM Records found"); }
                    }
                }
            }

            // This runs after the activity handling, including when IncomingCallOpenActivity is
            // off or crmData is null. It is skipped only by the PreventPopup return.
            HandleCustomizedPhoneLiftedEventsIncoming_NewContact();
        }

        public void HandleCustomizedPhoneLiftedEventsIncoming_NewContact()
        {
            // Only incoming calls can open a new entity form.
            if (direction != PluginDataManager.CallDirection.Incoming)
            {
                return;
            }

            if (UIController.Instance.IC_open_new_acc == true)
            {
                if (this.crmData != null)
                {
                    // A new entity is offered only when the lookup has produced a list and that
                    // list is empty. While crmData is still null, nothing happens.
                    if (this.crmData.Count == 0)
                    {
                        // The form opens once the call has connected. If ReactOnLift is off, it
                        // opens without waiting for the connection.
                        if (HadConnection || !UIController.Instance.ReactOnLift)
                        {
                            // hasPendingCrmUpdate makes this open at most once per item. The first
                            // qualifying call opens the new entity and sets the flag, and later
                            // calls find it set and only set it again.
                            if (!hasPendingCrmUpdate)
                            {
                                OpenNewEntity(RegistryController.PositionDirection.none);
                            }
                            hasPendingCrmUpdate = true;
                        }
                    }
                }
            }
        }
    }
}
