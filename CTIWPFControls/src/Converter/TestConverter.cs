/*
 * Passes the bound value through unchanged in both directions, including null, so the binding
 * behaves as if it had no converter.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace CTIWPFControls.Converter
{
    public class TestConverter : IValueConverter
    {
        //convert
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        //convert back
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
