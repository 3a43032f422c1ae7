/*
 * Shows a date as "am: " plus the culture's short date, and "leer" when the value is null or
 * DateTime.MinValue.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace CTIWPFControls.Converter
{
    [ValueConversion(typeof(DateTime?), typeof(String))]
    public class PDLDateConverter : IValueConverter
    {
        //convert
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return "leer";
            }

            // The value must be a DateTime; any other type throws InvalidCastException.
            DateTime? dateTime = (DateTime?)value;
         
            if (dateTime != null && dateTime.HasValue)
            {
                // CompareTo returns 0 only for exactly MinValue, so MinValue plus any time part is
                // still shown as a date.
                if (dateTime.Value.CompareTo(DateTime.MinValue) == 0)
                {
                    return "leer";
                }

                return "am: " + dateTime.Value.ToShortDateString();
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
