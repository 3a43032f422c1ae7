using System;
using System.Globalization;
using System.Windows.Data;

namespace CTIWPFControls.Converter
{
    //value will be passed even if null
    public class PassThroughConverter : IValueConverter
    {
        //convert
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Passes null and any value on unchanged in both directions.
            return value;
        }

        //convert back
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
