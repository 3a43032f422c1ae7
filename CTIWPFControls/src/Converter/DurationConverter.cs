/*
 * Renders a TimeSpan as a clock-style duration: mm:ss under one hour, hh:mm:ss otherwise, or only
 * the seconds when the parameter is "Seconds".
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace CTIWPFControls.Converter
{
    //timespace converter converts seconds or timespans in resttime strings
    [ValueConversion(typeof(TimeSpan), typeof(String))]
    public class DurationConverter : IValueConverter
    {
        //convert
        public object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if (parameter != null && parameter.ToString() == "Seconds")
            {
                // A DateTime built from the ticks keeps the seconds component in the range 0–59,
                // so 1:02:05 gives "05". A negative span throws, because DateTime ticks cannot be
                // negative.
                return (new DateTime(((TimeSpan)value).Ticks).ToString("ss"));
            }

            TimeSpan timeSpan = (TimeSpan)value;
            // Hours is the 0–23 component, so whole days do not appear. For example, 0:07:09 gives
            // "07:09".
            if (timeSpan.Hours < 1)
            {
                return timeSpan.ToString(@"mm") + ":" + timeSpan.ToString(@"ss");
            }
            string hours = string.Empty;

            // Pads the hour to two digits, so 2:03:04 gives "02:03:04".
            if (timeSpan.Hours < 10)
            {
                hours = "0" + timeSpan.Hours;
            }
            else
            {
                hours = timeSpan.Hours + "";
            }
            return hours + ":" + timeSpan.ToString(@"mm") + ":" + timeSpan.ToString(@"ss");
        }
     
        //convert back
        public object ConvertBack(object value, Type targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
