/*
 * Describes one chat participant: name and URI, presence, arrive and leave times, messages keyed
 * by tick count, and the CRM records matched to it. ReadCrmData resolves the URI to contact
 * records: it strips "sip:" and "tel:", queries the contact entity on a configured attribute in a
 * long-running task, waits for it and stores the results. A single hit becomes the assigned
 * record; zero or several hits are only kept in CrmData. When debugging is active the whole lookup
 * is traced through a per-call debugger session.
 */
using NorreVio.Controller;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.PerfectCoding;
using System;
using System.Collections.Generic;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using Microsoft.Xrm.Sdk.Metadata;

namespace NorreVio.Classes
{
    public class ChatPerson
    {
        #region Felder
        private Boolean _isSelf;
        /// <summary>
        /// DateTime.MinValue marks a time that has not been set yet; the same holds for _leaveDate.
        /// </summary>
        private DateTime _arriveDate = DateTime.MinValue;
        private DateTime _leaveDate = DateTime.MinValue;
        /// <summary>
        /// Participants start as present until set otherwise.
        /// </summary>
        private bool _isPresent = true;
        private string _name;
        private string _address;
        private Dictionary<long, string> _messages = new Dictionary<long, string>();
        private List<BaseMetaDataObject> _crmData = new List<BaseMetaDataObject>();
        private BaseMetaDataObject _assignedCrmRecord;
        private Boolean _isInternalChat;
        #endregion

        #region Свойства
        public DateTime ArriveDate
        {
            get { return _arriveDate; }
            set
            {
                if (_arriveDate != value)
                    _arriveDate = value;
            }
        }
        public DateTime LeaveDate
        {
            get { return _leaveDate; }
            set
            {
                if (_leaveDate != value)
                    _leaveDate = value;
            }
        }
        public Boolean PersonIsPresent
        {
            get { return _isPresent; }
            set
            {
                if (value != _isPresent)
                    _isPresent = value;
            }
        }
        public string ContactURI
        {
            get { return _address; }
            set
            {
                if (_address != value)
                    _address = value;
            }
        }
        public string ContactName
        {
            get { return _name; }
            set
            {
                if (_name != value)
                    _name = value;
            }
        }
        /// <summary>
        /// Diese Klasse spechert die an diesem Gespräch beteiligten Instant Messages als Key-Value Pair.
        /// Key interpretieren als long für DateTime.Ticks, Value ist die Nachricht.
        /// </summary>
        public Dictionary<long, string> MessageDict
        {
            get { return _messages; }
        }
        public string Messages
        {
            get
            {
                KeyValuePair<long, string> keyValuePair;
                string content = string.Empty;

                foreach (KeyValuePair<long, string> pair in _messages)
                {
                    keyValuePair = pair;
                    // The key is written as the raw tick number, unlike CTIChatItem.Messages,
                    // which formats it as a local time.
                    content = content + keyValuePair.Key + ": " + keyValuePair.Value + Environment.NewLine;
                }

                return content;
            }
        }
        public Boolean IsSelf {
            get { return _isSelf; }
            set { _isSelf = value; }
        }
        public List<BaseMetaDataObject> CrmData
        {
            get { return _crmData; }
            set { _crmData = value; }
        }
        public BaseMetaDataObject AssignedDataObject
        {
            get { return _assignedCrmRecord; }
            set
            {
                if (_assignedCrmRecord != value)
                    _assignedCrmRecord = value;
            }
        }
        /// <summary>
        /// Zeigt an, ob der Datensatz intern angelegt wurde
        /// </summary>
        public Boolean IsInternalChat
        {
            get { return _isInternalChat; }
            set { _isInternalChat = value; }
        }
        #endregion

        #region Methoden
        [ALVORIA.CrmDataProvider.PerfectCoding.MethodName("ChatPersonReadCrmData")]
        public void ReadCrmData()
        {
            IDebugger debugger = null;
            if (Debugger.DebuggingIsActive)
            {
                // A new Guid per call gives each ReadCrmData run its own debugger session.
                debugger = Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging("ChatPerson.ReadCrmData", null);
            }
            try
            {
                if (Debugger.DebuggingIsActive && debugger != null)
                    debugger.Information(ContactURI);
                // Skipped when records are already loaded or for the local user, so repeated calls
                // query CRM only while CrmData is empty.
                if (CrmData.Count == 0 && !IsSelf)
                {
                    // Replace removes every occurrence, not only a prefix; for example "sip:a@b"
                    // becomes "a@b". A null ContactURI throws here and is handled by the catch
                    // below.
                    string contactKey = ContactURI.Replace("sip:", string.Empty);
                    contactKey = contactKey.Replace("tel:", string.Empty);
                    Task<List<BaseMetaDataObject>> searchTask = Task<List<BaseMetaDataObject>>.Factory.StartNew(delegate
                    {
                        // The contact entity is searched by exact match on the configured
                        // attribute.
                        var query = new QueryExpression("contact") { ColumnSet = new ColumnSet(false) };
                        // The attribute name comes from server settings on every search and is
                        // lowercased because CRM logical names are lowercase; the match is exact
                        // equality on the stripped key.
                        query.Criteria.AddCondition(ServerSettingsController.Instance.ReadSetting("ChatSearchAttribute").ToLower(), ConditionOperator.Equal, contactKey);
                        return UIController.Instance.CurrentSystem.CrmCommunicator.RetrieveMultiple(query).Entities
                            .Select(entity => (BaseMetaDataObject)new CrmMetaDataObject(entity)).ToList();
                    }, default(CancellationToken), TaskCreationOptions.LongRunning);
                    // Blocks the calling thread until the query ends; an exception in the task
                    // surfaces here wrapped in an AggregateException and goes to the catch.
                    searchTask.Wait();
                    // Replaces CrmData with all hits, even when there are zero or several.
                    CrmData = searchTask.Result;
                    // Only exactly one hit is assigned, written to the field directly without
                    // going through the AssignedDataObject setter; otherwise the earlier
                    // assignment stays as it was.
                    if (CrmData != null && CrmData.Count==1)
                    { 
                        _assignedCrmRecord = CrmData[0];
                        _assignedCrmRecord.EntityObjectTypeName = ((CrmData[0]) as CrmMetaDataObject).EntityObjectTypeName;
                        _assignedCrmRecord.CrmUrl = ((CrmData[0]) as CrmMetaDataObject).CrmUrl;
                    }
                }
                if (Debugger.DebuggingIsActive && debugger != null)
                    debugger.Information("End ChatPerson.ReadCrmData");
            }
            catch (Exception ex)
            {
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error(ex);
                    // Logs each nested inner exception, which is where the original error of a
                    // failed task is found.
                    for (Exception innerException2 = ex.InnerException; innerException2 != null; innerException2 = innerException2.InnerException)
                    {
                        debugger.InnerError(innerException2);
                    }

                    debugger.LastException = ex;
                }
                // With ThrowOnException set the exception reaches the caller after logging;
                // otherwise it is swallowed and CrmData keeps whatever value it had when the error
                // occurred.
                if (Debugger.ThrowOnException)
                {
                    throw ex;
                }
                if (Debugger.DebuggingIsActive && debugger != null)
                    debugger.Information("Fehler in ChatPerson.ReadCrmData");
            }
            finally
            {
                // Ends the debugger session on success, on a swallowed error and on a rethrow
                // alike.
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.StopMemberDebugging();
                }
            }
        }
        #endregion
    }
}
