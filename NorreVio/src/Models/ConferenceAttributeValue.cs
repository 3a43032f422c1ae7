/*
 * Describes one conference participant during CRM lookup: a key/value pair with display name and
 * phone number, the resolving and resolved state, duplicate hits, and the identified CRM object. A
 * separate availability flag, kept behind a pair of overloaded methods, chooses the status icon
 * shown for the participant. None of the members raise change notifications, so bound views read
 * the values only when they rebind.
 */
namespace NorreVio.Models
{
    using System.Collections.Generic;
    using NorreVio.Classes;

    public class ConferenceAttributeValue
    {
        private List<CrmMetaDataObject> hits = null;
        private bool isresolved = false;
        private string key = null;
        private string keyDisplayName = null;
        private bool hasDuplicates = false;
        private bool isResolving = false;
        private string phoneNumber = null;
        private bool putTIParicipantFlag = false;
        private string value = null;
        /// <summary>
        /// Backing field for the Identiy property, which holds the CRM object the participant was
        /// matched to.
        /// </summary>
        private CrmMetaDataObject idenitfy = null;
        private string crmUrl = null;

        /// <summary>
        /// The getter overload takes no arguments and the setter overload takes one bool; both work
        /// on the same flag that ParticipantStatusImage reads.
        /// </summary>
        internal bool IsParticipantAvailable()
        {
            return this.putTIParicipantFlag;
        }

        internal void IsParticipantAvailable(bool pe)
        {
            this.putTIParicipantFlag = pe;
        }

        public string Key
        {
            get
            {
                return this.key;
            }
            set
            {
                this.key = value;
            }
        }

        public string Value
        {
            get
            {
                return this.value;
            }
            set
            {
                this.value = value;
            }
        }

        public string KeyDisplayName
        {
            get
            {
                return this.keyDisplayName;
            }
            set
            {
                this.keyDisplayName = value;
            }
        }

        public string PhoneNumber
        {
            get
            {
                return this.phoneNumber;
            }
            set
            {
                this.phoneNumber = value;
            }
        }

        public string CrmUrl
        {
            get
            {
                return this.crmUrl;
            }
            set
            {
                this.crmUrl = value;
            }
        }

        public bool IsResolved
        {
            get
            {
                return this.isresolved;
            }
            set
            {
                this.isresolved = value;
            }
        }

        public bool HasDuplicates
        {
            get
            {
                return this.hasDuplicates;
            }
            set
            {
                this.hasDuplicates = value;
            }
        }

        /// <summary>
        /// Read-only negation of IsResolved, so a view can bind to the opposite state without a
        /// converter.
        /// </summary>
        public bool IsNotResolved
        {
            get
            {
                return !this.IsResolved;
            }
        }

        public bool IsResolving
        {
            get
            {
                return this.isResolving;
            }
            set
            {
                this.isResolving = value;
            }
        }

        public CrmMetaDataObject Identiy
        {
            get
            {
                return this.idenitfy;
            }
            set
            {
                this.idenitfy = value;
            }
        }

        /// <summary>
        /// Created lazily, so reading never returns null: after the setter is assigned null, the
        /// next read creates and keeps a new empty list.
        /// </summary>
        public List<CrmMetaDataObject> Hits
        {
            get
            {
                if (this.hits == null)
                {
                    this.hits = new List<CrmMetaDataObject>();
                }
                return this.hits;
            }
            set
            {
                this.hits = value;
            }
        }

        /// <summary>
        /// Returned as object although it always holds a pack URI string: onhold.png while the
        /// participant flag is set, and fertig.png otherwise.
        /// </summary>
        public object ParticipantStatusImage
        {
            get
            {
                if (this.IsParticipantAvailable())
                {
                    return "pack://application:,,,/NorreVio;component/Icons/onhold.png";
                }
                return "pack://application:,,,/NorreVio;component/Icons/fertig.png";
            }
        }
    }
}
