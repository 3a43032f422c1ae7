/*
 * Maps a history entry field to an icon URI chosen by the parameter: "Appoints" expects a bool and
 * "Direction" a DirectionEnum. Any other parameter, or false for appointments, returns null, so no
 * image is shown.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using NorreVio.Models;

namespace CTIWPFControls.Converter
{
    public class HistoryCrmDataImageConverter : IValueConverter
    {
        //convert
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Uri uri = null;
            // A null parameter throws on ToString. The value is cast inside each case, so it must
            // match the type that case expects.
            switch (parameter.ToString())
            {
                case "Appoints":
                    if ((bool)value == false)
                    {
                        break;
                    }
                    uri = new Uri("Images/Appointment_Red_16x.png", UriKind.Relative);
                    break;
                case "Direction":
                    // Every direction other than Incoming gets the outgoing-call image.
                    if ((DirectionEnum)value == DirectionEnum.Incoming)
                    {
                        uri = new Uri("Images/Phone_InCall_16x.png", UriKind.Relative);
                    }
                    else
                    {
                        uri = new Uri("Images/Phone_OutCall_16x.png", UriKind.Relative);
                    }
                    break;     
            }

            return uri;           
        }

        //convert back
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
