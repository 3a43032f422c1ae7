/*
 * Pairs a label for display with a separate stored value, so a list or combo box can show one
 * string while code reads the other.
 */
namespace NorreVio.SettingsWindow
{
    public class cboItem
    {
        private string _displayValue = string.Empty;
        private string _dataValue = string.Empty;

        public cboItem(string displayValue, string dataValue)
        {
            _displayValue = displayValue;
            _dataValue = dataValue;
        }
        public string DisplayValue { get { return _displayValue; } }
        public string DataValue { get { return _dataValue; } }

        /// <summary>
        /// Returns only the display text, so controls that render items through ToString show the
        /// label, not the data value.
        /// </summary>
        public override string ToString()
        {
            return DisplayValue;
        }
    }
}
