namespace ALVORIA.DorroNoWrapper.Controls
{
    /// <summary>
    /// An entry of the dial button's list: the text shown and the plug-in it stands for.
    /// </summary>
    public class cboItem
    {
        public cboItem(string displayValue, object dataValue)
        {
            DisplayValue = displayValue;
            DataValue = dataValue;
        }

        public string DisplayValue { get; }
        public object DataValue { get; }

        public override string ToString()
        {
            return DisplayValue;
        }
    }
}
