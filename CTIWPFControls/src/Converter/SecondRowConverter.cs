/*
 * Splits a scenario name at its first space into two lines. When phone-number masking is on, it
 * replaces every digit with X except in the last three characters.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Data;
using NorreVio.Controller;

namespace CTIWPFControls.Converter
{
    //adjustment of scenario name by convert and spaces
    public class SecondRowConverter : IValueConverter
    {
        //convert
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                string targetValue = value.ToString();             
                string secondRow = string.Empty;
                if (!string.IsNullOrWhiteSpace(targetValue))
                {
                    // With a count of 2, only the first space splits the text, so "Sales Team
                    // North" becomes "Sales" and "Team North".
                    string[] split = targetValue.Split(new string[] { " " }, 2, StringSplitOptions.RemoveEmptyEntries);
                    secondRow = split[0];
                    if (split.Length == 2)
                    {
                        // Environment.NewLine is two characters on Windows, and both count toward
                        // the length used for masking.
                        secondRow = secondRow + Environment.NewLine + split[1];
                    }
                }

                int actualLength = secondRow.Length;
                // Example: "Team 12345" becomes "Team" + newline + "12345", 11 characters on
                // Windows. The last three characters "345" stay visible, so the result ends in
                // "XX345".
                if (actualLength > 3 && UIController.Instance.MaskPhoneNumbers)
                {
                    string firstPart = secondRow.Substring(0, actualLength - 3);
                    string lastPart = secondRow.Substring(actualLength - 3, 3);

                    // All digits are replaced, which may include digits after the
                    // newline.
                    secondRow = Regex.Replace(firstPart, @"\d", "X"); 
                    secondRow = secondRow + lastPart;
                }

                return secondRow;
            }
            return string.Empty;
        }

        //convert back
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
