/*
 * A plain data holder for a CRM record's id, object type code and primary display value, plus two
 * phone-call URLs, with no logic beyond field access.
 */
using System;

namespace NorreVio.Classes.ModelPDL
{
    public class BaseMetaDataObject    
    {
        private Guid _entityGuid;
        private int _entityOtc;
        private string _phoneCallDialogUrl;        
        /// <summary>
        /// Starts as an empty string, whereas _phoneCallDialogUrl starts as null, the id as
        /// Guid.Empty and the type code as 0.
        /// </summary>
        private string _primaryValue = string.Empty;
        /// <summary>
        /// The default is a tel: template with a [PHONENUMBER] token; this class does no
        /// substitution on it.
        /// </summary>
        private string _phoneCallUrl = @"tel:[PHONENUMBER]";

        public BaseMetaDataObject()
        {
            
        }

        public Guid EntityGuid
        {
            get { return _entityGuid; }
            set { _entityGuid = value; }
        }

        public string PrimaryValue{
            get{return _primaryValue;}
            set{_primaryValue = value;}
        }

        public int EntityObjectTypeCode
        {
            get { return _entityOtc; }
            set
            {
                _entityOtc = value;
            }
        }

        public string PhoneCallURL
        {
            get
            {
                return _phoneCallUrl;
            }
            set
            {
                _phoneCallUrl = value;
            }
        }

        public string PhoneCallDialogURL
        {
            get
            {
                return _phoneCallDialogUrl;
            }
            set
            {
                _phoneCallDialogUrl = value;
            }
        }
    }
}
