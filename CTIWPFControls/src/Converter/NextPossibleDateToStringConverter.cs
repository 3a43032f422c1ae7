/*
 * Shows a next-possible date as text in the user's CRM date format, taken from the same settings
 * sources as the date converter. Null shows "leer", DateTime.MinValue shows a single space, and
 * other DateTimes show the formatted date. Any other value type returns "??Convert".
 */
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.Titan.Settings;
using ALVORIA.CrmDataProvider.WebService;
using System;
using System.Globalization;
using System.Windows.Data;

namespace CTIWPFControls.Converter
{
    [ValueConversion(typeof(DateTime?), typeof(String))]
    public class NextPossibleDateToStringConverter : IValueConverter
    {
        //convert
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return "leer";
            }

            // A DateTime? that has a value arrives boxed as a plain DateTime, so nullable sources
            // also match here.
            if (value is DateTime)
            {
                DateTime date = (DateTime)value;
                string dateFormatString = string.Empty;

                // Settings are read before the try, so an exception from this lookup leaves the
                // method instead of reaching the fallbacks below.
                CrmService2011 framedCommunicator = ManagedConnection.Instance.CrmCommunicator as CrmService2011;

                if (framedCommunicator != null && framedCommunicator.UserSettings != null)
                {
                    dateFormatString = framedCommunicator.UserSettings.DateFormatString;
                }
                else
                {
                    dateFormatString = UserSettings.CurrentUserSettings.DateFormatString;
                }

                try
                {
                    if (date == DateTime.MinValue)
                    {
                        // A single space, rather than empty text, marks the unset minimum date.
                        return " ";
                    }
                    else
                    {
                        string dateTimeString = string.Empty;
                        if (!string.IsNullOrEmpty(dateFormatString))
                        {
                            // The invariant culture prints "/" in the format as "/", and no
                            // separator replacement is applied here.
                            dateTimeString = date.ToString(dateFormatString, CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            // With no date format this shows the date, not the time of day.
                            dateTimeString = date.ToShortDateString();
                        }

                        return dateTimeString;
                    }
                }
                catch
                {
                    // A failing user format falls back to the current culture's short date. "??"
                    // is returned only if that also throws.
                    try
                    {
                        return date.ToShortDateString();
                    }
                    catch { return "??"; }
                }

            }

            return "??Convert";

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }
}
