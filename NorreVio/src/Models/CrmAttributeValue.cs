/*
 * Plain holder for one CRM attribute: its internal key, its value as a string, and a display name
 * for showing the key to users.
 */
namespace NorreVio.Models
{
    public class CrmAttributeValue
    {
        /// <summary>
        /// All three fields start as null and are stored as given, with no validation or change
        /// notification.
        /// </summary>
        private string key = null;
        private string value = null;
        private string keyDisplayName = null;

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
    }
}
