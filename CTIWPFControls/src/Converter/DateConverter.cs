/*
 * Formats a nullable date as text using the user's CRM date format and separator. Settings come
 * from the CrmService2011 communicator when it has user settings, and from the static current user
 * settings otherwise. The format is applied with the invariant culture, and every "/" is then
 * replaced with the configured separator. With no format, the current culture's short date is
 * used. Any exception during formatting yields an empty string.
 */
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.Titan.Settings;
using ALVORIA.CrmDataProvider.WebService;
using System;
using System.Globalization;
using System.Windows.Data;

namespace CTIWPFControls.Converter
{
    //convert a datetime does not have to show time
    [ValueConversion(typeof(DateTime?), typeof(String))]
    public class DateConverter : IValueConverter
    {
        public DateConverter()
        {
        }

        #region IValueConverter Members
        public object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                // The value must be a DateTime; any other type throws at this cast, which is
                // outside the try.
                DateTime? dateTime = (DateTime?)value;

                if (dateTime != null && dateTime.HasValue)
                {
                    try
                    {
                        //default
                        string dateFormatString = string.Empty;
                        string dateSeparatorString = string.Empty;

                        //test if crmcommunicator is of type crmservice2011
                        CrmService2011 framedCommunicator = ManagedConnection.Instance.CrmCommunicator as CrmService2011;

                        if (framedCommunicator != null && framedCommunicator.UserSettings != null)
                        {
                            // Both values are taken from the same source, so the format and the
                            // separator stay consistent.
                            dateFormatString = framedCommunicator.UserSettings.DateFormatString;
                            dateSeparatorString = framedCommunicator.UserSettings.DateSeparator;
                        }
                        else
                        {
                          dateFormatString = UserSettings.CurrentUserSettings.DateFormatString;
                          dateSeparatorString = UserSettings.CurrentUserSettings.DateSeparator;
                        }
                        string dateTimeString = string.Empty;
                        if (!string.IsNullOrEmpty(dateFormatString))
                        {
                            // With the invariant culture, the "/" placeholder in a custom format
                            // prints as "/", which the replace below turns into the user's
                            // separator. For example, "dd/MM/yyyy" with separator "." gives
                            // dd.MM.yyyy text.
                            dateTimeString = dateTime.Value.ToString(dateFormatString, CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            // With no date format this path shows only the date, not the time.
                            dateTimeString = dateTime.Value.ToShortDateString();
                        }
                        
                        // Without a separator the text stays as formatted. Culture short dates
                        // that use separators other than "/" are not changed by the replace.
                        if (!string.IsNullOrEmpty(dateSeparatorString))
                        {
                            //replace typical seperators with current seperator
                            dateTimeString = dateTimeString.Replace("/", dateSeparatorString);
                        }

                        return dateTimeString;
                    }
                    catch
                    {
                      // Failures in the settings lookup or in formatting show as empty text
                      // instead of reaching the binding.
                      return string.Empty;
                    } 
                }
            }
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
