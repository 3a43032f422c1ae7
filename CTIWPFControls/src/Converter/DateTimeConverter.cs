/*
 * Formats a nullable date-time as text using the user's CRM time format. The format comes from the
 * CrmService2011 communicator's settings, or else from the static current user settings. With no
 * format, a value dated today shows only the short time, and other days show the short date
 * followed by the short time.
 */
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.Titan.Settings;
using ALVORIA.CrmDataProvider.WebService;
using System;
using System.Globalization;
using System.Windows.Data;

namespace CTIWPFControls.Converter
{
    //convert a datetime does have to show time
    [ValueConversion(typeof(DateTime?), typeof(String))]
    public class DateTimeConverter : IValueConverter
    {
        public DateTimeConverter()
        {
        }

        #region IValueConverter Members
        public Object Convert(Object value, Type targetType, Object parameter,
            CultureInfo culture)
        {
            // The value must be a DateTime or null; other types throw at this cast.
            DateTime? dateTime = (DateTime?)value;

            if (dateTime != null && dateTime.HasValue)
            {
                string dateTimeString = string.Empty;

                // Failures while reading settings are swallowed and leave the format empty, so the
                // default layout is used.
                try
                {
                    CrmService2011 framedCommunicator = ManagedConnection.Instance.CrmCommunicator as CrmService2011;
                    if (framedCommunicator != null)
                    {
                        if (framedCommunicator.UserSettings != null)
                        {
                            dateTimeString = framedCommunicator.UserSettings.TimeFormatString;
                        }
                        else
                        {
                            dateTimeString = UserSettings.CurrentUserSettings.TimeFormatString;
                        }
                    }
                    else
                    {
                        dateTimeString = UserSettings.CurrentUserSettings.TimeFormatString;
                    }
                }
                catch
                {              
                }

                if (!string.IsNullOrEmpty(dateTimeString))
                {
                    // No format provider is passed, so the current culture decides month names and
                    // separators within the user's format.
                    return dateTime.Value.ToString(dateTimeString);
                }
                else
                {
                    //default
                    if (dateTime.Value.Date == DateTime.Now.Date)
                    {
                        return dateTime.Value.ToShortTimeString();
                    }
                    else
                    {
                        // "d" is the culture's short date pattern, and the short time text follows
                        // it directly.
                        return dateTime.Value.ToString("d") + dateTime.Value.ToShortTimeString();
                    }
                }
            }

            return string.Empty;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter,
            CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
