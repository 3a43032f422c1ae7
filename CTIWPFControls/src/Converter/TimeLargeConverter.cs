/*
 * Shows a nullable DateTime using the current culture's long time pattern, the "T" format. Null
 * gives empty text, and a value that is not a DateTime throws at the cast.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace CTIWPFControls.Converter
{
    [ValueConversion(typeof(DateTime?), typeof(String))]
    public class TimeLargeConverter : IValueConverter
    {
        //convert
        public object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            DateTime? dateTime = (DateTime?)value;
            if (dateTime != null && dateTime.HasValue)
            {
                return dateTime.Value.ToLongTimeString();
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
