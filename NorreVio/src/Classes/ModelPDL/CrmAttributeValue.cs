/*
 * Holds one CRM attribute as a key, its value and a display name for the key, all strings that
 * start as null.
 */
namespace NorreVio.Classes.ModelPDL
{
    public class CrmAttributeValue
    {
        private string _key;
        private string _value;
        private string _keyDisplayName;
        public string Key { get { return _key; } set { _key = value; } }
        public string Value { get { return _value; } set { _value = value; } }
        public string KeyDisplayName { get { return _keyDisplayName; } set { _keyDisplayName = value; } }        
    }
}
