/*
 * Turns a number of seconds into hh:mm:ss text. Any exception is reported as "Error" followed by
 * its message instead of being thrown.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace CTIWPFControls.Converter
{
    [ValueConversion(typeof(TimeSpan), typeof(String))]
    public class PDLTimeDurationConverter : IValueConverter
    {
        //convert
        public object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            try 
            {
                if (value == null)
                {
                    return "";
                }

                // The unboxing cast needs a boxed double; an int or string value throws and ends
                // in the error text.
                TimeSpan timeSpan = TimeSpan.FromSeconds((double)value);

                // Hours is negative only for negative spans, so non-negative input always takes
                // the hh:mm:ss branch.
                if (timeSpan.Hours < 0)
                {
                    return timeSpan.ToString(@"mm") + ":" + timeSpan.ToString(@"ss");
                }
                else
                {
                    // hh is the 0–23 hour component, so days are dropped: 90000 seconds gives
                    // "01:00:00", and 3725 gives "01:02:05".
                    return timeSpan.ToString(@"hh") +":"+ timeSpan.ToString(@"mm") + ":" + timeSpan.ToString(@"ss");
                }

            }
            catch (Exception ex)
            {
                return "Error" + ex.Message;
            }
        }

        //convert back
        public object ConvertBack(object value, Type targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
