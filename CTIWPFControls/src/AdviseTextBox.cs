using System.Windows.Controls;

namespace CTIWPFControls
{
    /// <summary>
    /// Input box of the personal number list; Value is its text.
    /// </summary>
    public class AdviseTextBox : TextBox
    {
        public string Value
        {
            get { return Text; }
            set { Text = value; }
        }
    }
}
