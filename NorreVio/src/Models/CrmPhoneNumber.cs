/*
 * Extends PhoneNumberBase with CRM details: the CRM attribute the number came from, a settings
 * key, and flags for being ready to call, being the default number, being the chosen one and being
 * tried for selection. All of these flags are plain stored values with no logic or change
 * notification here.
 */
namespace NorreVio.Models
{
    public class CrmPhoneNumber : PhoneNumberBase
    {
        private string crmAttributeName = null;
        private string settingAttributeKey = null;
        /// <summary>
        /// Defaults to true, matching the optional constructor parameter, so a number counts as
        /// callable unless told otherwise.
        /// </summary>
        private bool readyForCall = true;
        private bool isDefaultNumber = false;
        private bool iamTheChoosenOne = false;
        private bool TryToSelectFlag = false;

        /// <summary>
        /// Passes null as the number to the base class; callers are expected to fill in PhoneNumber
        /// and the CRM fields afterwards.
        /// </summary>
        public CrmPhoneNumber() : base(null)
        {
        }

        public CrmPhoneNumber(string number, string name, string key, bool ready = true) : base(number)
        {
            // Sets the number again through the base property after the base constructor has
            // already received it, so any logic in that setter runs as well.
            base.PhoneNumber = number;
            this.CrmAttributeName = name;
            this.SettingAttributeKey = key;
            this.ReadyForCall = ready;
        }

        public string CrmAttributeName
        {
            get
            {
                return this.crmAttributeName;
            }
            set
            {
                this.crmAttributeName = value;
            }
        }

        public string SettingAttributeKey
        {
            get
            {
                return this.settingAttributeKey;
            }
            set
            {
                this.settingAttributeKey = value;
            }
        }

        public bool ReadyForCall
        {
            get
            {
                return this.readyForCall;
            }
            set
            {
                this.readyForCall = value;
            }
        }

        public bool IsDefaultNumber
        {
            get
            {
                return this.isDefaultNumber;
            }
            set
            {
                this.isDefaultNumber = value;
            }
        }

        public bool IamTheChoosenOne
        {
            get
            {
                return this.iamTheChoosenOne;
            }
            set
            {
                this.iamTheChoosenOne = value;
            }
        }

        public bool TryToSelect
        {
            get
            {
                return this.TryToSelectFlag;
            }
            set
            {
                this.TryToSelectFlag = value;
            }
        }
    }
}
