using System;
using System.Xml.Linq;

namespace NorreVio.Models
{
    public class PersonalNumberListItem
    {
        private Guid bko;
        private string bkp;
        private string bkq;
        private string bkr;
        public Guid ID { get => bko; set => bko = value; }
        public string PhoneNumber { get => bkp; set => bkp = value; }
        public string FirstName { get => bkq; set => bkq = value; }
        public string LastName { get => bkr; set => bkr = value; }
        /// <summary>
        /// Null parts format as empty, so a missing first name yields a leading space, e.g. "
        /// Smith".
        /// </summary>
        /// <summary>
        /// Reads one PersonalNumber element as UIController.SavePersonalNumberListItems writes it.
        /// </summary>
        public static PersonalNumberListItem Create(XElement n)
        {
            return new PersonalNumberListItem
            {
                ID = Guid.Parse((string)n.Element("ID")),
                PhoneNumber = (string)n.Element("Number"),
                FirstName = (string)n.Element("FirstName"),
                LastName = (string)n.Element("LastName")
            };
        }

        public string FormatedFullName {
            get
            {
                return string.Format("{0} {1}",FirstName,LastName);
            }
        }
    }
}
