/*
 * Holds one entry for a checkable list: a display name, a data value, a checked flag and three
 * untyped tags, with no logic beyond storing them.
 */
namespace TIInst
{
    public class CheckedListBoxItem
    {
        object _mTag;
        private string _mDisplayName = string.Empty;
        private string _mDataValue = string.Empty;
        bool _mChecked;
        object _mTag1;
        object _mTag2;

        public CheckedListBoxItem(string inName, string inValue)
        {
            _mDisplayName = inName;
            _mDataValue = inValue;
        }

        public object Tag2
        {
            get { return _mTag2; }
            set { _mTag2 = value; }
        }

        public object Tag1
        {
            get { return _mTag1; }
            set { _mTag1 = value; }
        }

        public bool Checked
        {
            get { return _mChecked; }
            set { _mChecked = value; }
        }

        public object Tag
        {
            get { return _mTag; }
            set { _mTag = value; }
        }

        public string DataValue
        {
            get { return _mDataValue; }
            set { _mDataValue = value; }
        }

        public string DisplayName
        {
            get { return _mDisplayName; }
            set { _mDisplayName = value; }
        }

        /// <summary>
        /// List controls that draw items through ToString show DisplayName, so the data value and
        /// tags stay hidden; a null DisplayName shows as empty.
        /// </summary>
        public override string ToString()
        {
            return _mDisplayName;
        }

    }
}
