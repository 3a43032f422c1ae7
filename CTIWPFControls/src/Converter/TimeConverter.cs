/*
 * Shows a nullable DateTime as the current culture's short time, and null as empty text. The value
 * must be a DateTime or null, because any other type throws at the cast.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace CTIWPFControls.Converter
{
    [ValueConversion(typeof(DateTime?), typeof(String))]
    public class TimeConverter : IValueConverter
    {
        //convert
        public object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            DateTime? dateTime = (DateTime?)value;
            if (dateTime != null && dateTime.HasValue)
            {
                return dateTime.Value.ToShortTimeString();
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
