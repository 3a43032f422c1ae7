/*
 * Bindable model for one chat participant, built by copying arrival date, name, URI and presence
 * from a ChatPerson. Most setters compare with the stored value and raise PropertyChanged only
 * when it differs; the two assigned data object setters also raise a notification named
 * MultiSelect. Messages is rebuilt from MessageDict on every read, and assigning it only raises a
 * change notification so listeners re-read the text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using NorreVio.Classes;

namespace NorreVio.Models
{
    public class MyPersonModel : INotifyPropertyChanged
    {
        public PropertyChangedEventHandler PropertyChangedHandler;

        /// <summary>
        /// cp must not be null. LeaveDate is not copied, so it stays at DateTime.MinValue; the
        /// notifications raised here reach no handler, since none can be attached before
        /// construction ends.
        /// </summary>
        public MyPersonModel(ChatPerson cp)
        {
            this.ArriveDate = cp.ArriveDate;
            this.ContactName = cp.ContactName;
            this.ContactURI = cp.ContactURI;
            this.PersonIsPresent = cp.PersonIsPresent;
        }

        /// <summary>
        /// Both date fields start at DateTime.MinValue until a value is assigned.
        /// </summary>
        private DateTime bkg = DateTime.MinValue;

        public DateTime ArriveDate {
            get { return this.bkg; }
            set {
                if(this.bkg != value)
                {
                    this.bkg = value;
                    RaisePropertyChanged("ArriveDate");
                }
            }
        }

        private DateTime bkh = DateTime.MinValue;
        public DateTime LeaveDate {
            get { return this.bkh; }
            set {
                if (this.bkh != value)
                {
                    this.bkh = value;
                    RaisePropertyChanged("LeaveDate");
                }
            }
        }

        /// <summary>
        /// Defaults to true, so a new instance reads as present until set otherwise.
        /// </summary>
        private bool bki = true;
        public bool PersonIsPresent
        {
            get { return this.bki; }
            set
            {
                if (value != this.bki)
                {
                    this.bki = value;
                    RaisePropertyChanged("PersonIsPresent");
                }
            }
        }

        private BaseMetaDataObject bke;
        public BaseMetaDataObject AssignedDataObject
        {
            get { return this.bke; }
            set { if(this.bke!= value) { this.bke = value; RaisePropertyChanged("AssignedDataObject"); RaisePropertyChanged("MultiSelect"); } }
        }

        private List<BaseMetaDataObject> bkf = new List<BaseMetaDataObject>();
        public List<BaseMetaDataObject> MultipleAssignedDataObjects
        {
            get { return this.bkf; }
            // Only assigning a new list raises notifications; adding to or removing from the
            // current list raises none.
            set { if(this.bkf != value) { this.bkf = value;RaisePropertyChanged("MultipleAssignedDataObjects");RaisePropertyChanged("MultiSelect"); } }
        }

        /// <summary>
        /// bkj backs ContactName and bkk backs ContactURI; both start as empty strings rather than
        /// null.
        /// </summary>
        private string bkj = string.Empty;

        private string bkk = string.Empty;

        public string ContactURI {
            get {
                return bkk;
            }
            set { if (bkk != value) { bkk = value;RaisePropertyChanged("ContactURI");  } }
        }

        public string ContactName {
            get {
                return bkj;
            }
            set { if(bkj != value)
                {
                    bkj = value;
                    RaisePropertyChanged("ContactName"); 
                } }
        }

        private Dictionary<long, string> bkl = new Dictionary<long, string>();

        /// <summary>
        /// Replacing or editing MessageDict raises no notification; assign Messages afterwards so
        /// listeners re-read the joined text.
        /// </summary>
        public Dictionary<long, string> MessageDict { get => bkl; set =>bkl = value; }

        /// <summary>
        /// Gets all waiting messages, one line per message
        /// </summary>
        public string Messages {
            get {
                //get dict and merge together
                KeyValuePair<long, string> item;
                string val = string.Empty;
                // Lines follow dictionary enumeration order; {1:"hi", 2:"ok"} gives "1 : hi" and
                // "2 : ok", each ending in a newline, and an empty dictionary gives an empty
                // string.
                foreach (KeyValuePair<long, string> pair in bkl)
                {
                    item = pair;
                    val += $"{item.Key} : {item.Value}{Environment.NewLine}";
                }

                return val;
            }
            set { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Messages")); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The null-conditional invoke makes this do nothing when no handler is attached.
        /// </summary>
        public void RaisePropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private bool bkn;
        /// <summary>
        /// IsSelf raises no notification, so bound views do not see later changes to it.
        /// </summary>
        public bool IsSelf
        {
            get
            {
                return bkn;
            }
            set { this.bkn = value; }
        }
    }
}
