using System;
using System.Text.RegularExpressions;
using System.Windows.Data;
using NorreVio.Controller;

namespace CTIWPFControls.Converter
{
    /// <summary>
    /// mask phone number for demo purposes
    /// </summary>
    public class MaskNumberConverter : IValueConverter
    {
        //convert
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                string number = value.ToString();

                int actualLength = number.Length;
                // Numbers of three characters or fewer and disabled masking pass through
                // unchanged.
                if (actualLength > 3 && UIController.Instance.MaskPhoneNumbers)
                {
                    string firstPart = number.Substring(0, actualLength - 3);
                    string lastPart = number.Substring(actualLength - 3, 3);

                    // Every digit becomes X, keeping the last three characters
                    // visible; "0301234567" becomes "XXXXXXX567" from the prefix "0301234" plus
                    // "567".
                    number = Regex.Replace(firstPart, @"\d", "X");
                    number = number + lastPart;
                }
                return number;
            }
            return string.Empty;
        }

        //convert back
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
