/*
 * Picks the display name for a chat from a multi-binding. values[1] wins when it is a
 * BaseMetaDataObject with a non-empty PrimaryValue; otherwise values[0] is used when it is a
 * string.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using NorreVio.Classes;

namespace CTIWPFControls.Converter
{
    public class CrmDataChatNameConverter : IMultiValueConverter
    {
        //convert
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values != null)
            {                
                // Stays "Test" when the array has neither one nor two elements, for example with
                // three bindings.
                string returnString = "Test";
                if (values.Length == 2)
                {                          
                    BaseMetaDataObject data = values[1] as BaseMetaDataObject;
                    if (data != null)
                    {
                        returnString = data.PrimaryValue;
                        // Example: a PrimaryValue of "" with values[0] "Support" returns
                        // "Support". A values[0] that is not a string yields null.
                        if (string.IsNullOrEmpty(returnString))
                            returnString = values[0] as string;
                    }
                    else
                    {
                        returnString = values[0] as string;
                    }
                }
                else if (values.Length == 1)
                {
                    returnString = values[0] as string;
                }
                return returnString;
                  
            }
            // Returned only for a null array.
            return "no values received";
        }

        //convert back
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
