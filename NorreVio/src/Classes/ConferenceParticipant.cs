/*
 * Plain data holder for one remote party in a conference call: call id, number and name, plus CRM
 * resolution state, meaning the linked record, its URL, candidate hits and the resolved and
 * duplicate flags. The constructor sets only the first three; the flags stay false and the record
 * and the hit list stay null until they are assigned.
 */
using System;
using System.Collections.Generic;

namespace NorreVio.Classes
{
    public class ConferenceParticipant
    {
        #region Felder
        private int _callId;
        private string _participantNumber;
        private string _participantName;
        private string _crmUrl;
        private Boolean _isResolved;
        private Boolean _hasDuplicate;
        private CrmMetaDataObject _linkCrmRecord;
        /// <summary>
        /// Null until assigned, so callers must check before iterating.
        /// </summary>
        private List<CrmMetaDataObject> _potentialCrmRecordHits;
        #endregion

        #region Konstruktoren
        /// <summary>
        /// Intent = Konstruktor ist gedacht zum anlegen entfernter Benutzer die am Konferenzgespräch teilnehmen.
        /// </summary>
        public ConferenceParticipant(int ci, string pn, string n)
        {
            // Arguments are stored unchanged; null number or name is accepted.
            ParticipantCallId = ci;
            ParticipantNumber = pn;
            ParticipantName = n;
        }
        #endregion
        #region Properties
        public int ParticipantCallId
        {
            get { return _callId; }
            set { _callId = value; }
        }
        public string ParticipantNumber
        {
            get { return _participantNumber; }
            set { _participantNumber = value; }
        }
        public string ParticipantName
        {
            get { return _participantName; }
            set { _participantName = value; }
        }
        public string CrmUrl
        {
            get { return _crmUrl; }
            set { _crmUrl = value; }
        }
        public Boolean IsResolved
        {
            get { return _isResolved; }
            set { _isResolved = value; }
        }
        /// <summary>
        /// An independent flag; nothing here keeps it in step with the number of
        /// PotentialCrmRecordHits.
        /// </summary>
        public Boolean HasDuplicate
        {
            get { return _hasDuplicate; }
            set { _hasDuplicate = value; }
        }
        public CrmMetaDataObject CrmRecord
        {
            get { return _linkCrmRecord; }
            set { _linkCrmRecord = value; }
        }
        public List<CrmMetaDataObject> PotentialCrmRecordHits
        {
            get { return _potentialCrmRecordHits; }
            set { _potentialCrmRecordHits = value; }
        }
        #endregion
    }
}
