/*
 * Decides the visibility of context-menu entries from one bound call object, with the string
 * converter parameter choosing the rule. The bound value is tried both as CallModelPluginData and
 * as CallModelCrmData. Most rules read only the plugin form, and several also check flags on the
 * UIController singleton. Some keys return a bool and others a Visibility, so each XAML binding
 * must use a key whose return type suits its target. Conversion runs one way only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using NorreVio.Controller;
using NorreVio.Models;

namespace CTIWPFControls.Converter
{
    //binding converter for converting the wrap up contextmenu 
    public class ContextMenuConverter : IValueConverter
    {
        //convert
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value returns boolean true before the parameter is read, whatever key the
            // binding passes.
            if (value == null)
                return true;
            CallModelPluginData data = value as CallModelPluginData;
            CallModelCrmData crmData = value as CallModelCrmData;

            // The parameter must not be null, because ToString on null throws before any case is
            // chosen. Keys match exactly and are case-sensitive.
            switch(parameter.ToString())
            {
                // Returns a bool. It is true when the value is plugin data whose AssignedData is
                // CRM data, or when the value itself is CRM data. Plugin data with no assigned
                // data, or with assigned data of another kind, gives false.
                case "CreateNewEntityVisibility":
                    bool createVisibily = false;
                    if (data != null)
                    {
                        if (data.AssignedData != null && data.AssignedData is CallModelCrmData)
                        {
                            createVisibily = true;
                        }
                    }
                    else if(crmData != null)
                    {
                        createVisibily = true;
                    }
                    return createVisibily;

                case "SetPhoneNumberVisibility":
                    bool setPhoneNumberVisibility = true;
                    // The clipboard is read on every conversion, so the result changes only when
                    // the binding re-evaluates.
                    string clipboardText = Clipboard.GetText();
                    if (string.IsNullOrEmpty(clipboardText) || string.IsNullOrWhiteSpace(clipboardText))
                    {
                        setPhoneNumberVisibility = false;
                    }
                    else
                    {
                        long clipboardNumber;
                        // long.TryParse with the default integer style accepts an optional sign
                        // and surrounding whitespace, but no separators. "0301234567" passes,
                        // while "030-123" or digits beyond the long range fail.
                        if (!long.TryParse(clipboardText, out clipboardNumber))
                        {
                            setPhoneNumberVisibility = false;
                        }
                    }
                    return setPhoneNumberVisibility;
                case "StopInMeetingVisibility":
                    // Returns a bool. It is true only for plugin data with Unknown call state, no
                    // assigned data and a non-null but empty result list. A null list gives false.
                    if (data != null && data.ActualCallState == CallModelPluginData.ActualCallStateEnum.Unknown && data.AssignedData == null && data.CallModelDataList != null && data.CallModelDataList.Count == 0)
                    {
                        return true;
                    }
                    return false;

                case "HasMultipleRecordsResultVisibility":
                    // Visible only when nothing is assigned and the list holds two or more
                    // records. A count of 1 collapses the entry.
                    if (data != null && data.AssignedData == null && data.CallModelDataList != null && data.CallModelDataList.Count > 1)
                    {
                        return Visibility.Visible;
                    }
                    return Visibility.Collapsed;

                case "NewContactVisibility":
                    if (data != null)
                    {
                        // The global switch wins over the call's own state: while the personal
                        // phone book is disabled the entry stays collapsed, even for unassigned
                        // calls.
                        if (UIController.Instance.DisablePersonalPhoneBook == true)
                        {
                            return Visibility.Collapsed;
                        }
                        if (!data.HasAssignedData)
                        {
                            // A null list counts as empty here, unlike in the meeting rule above.
                            if (data.CallModelDataList == null || data.CallModelDataList.Count == 0)
                            {
                                return Visibility.Visible;
                            }
                        }
                    }
                    return Visibility.Collapsed;

                case "NumberVisibility":
                    if (data != null)
                    {
                        // The same test as the new-contact entry, but gated by the
                        // add-number-to-existing-record switch.
                        if (UIController.Instance.DisableAddPhoneNumberToExistingRecord == true)
                        {
                            return Visibility.Collapsed;
                        }
                        if (!data.HasAssignedData)
                        {
                            if (data.CallModelDataList == null || data.CallModelDataList.Count == 0)
                            {
                                return Visibility.Visible;
                            }
                        }
                    }
                    return Visibility.Collapsed;

                case "HasAssignedDataIsAccountVisibility":
                    // The comparison is ordinal and case-sensitive, so only the exact text
                    // "account" shows the entry.
                    if (data != null && data.AssignedData != null && data.AssignedData.PrimaryName == "account")
                    {
                        return Visibility.Visible;
                    }
                    return Visibility.Collapsed;

                case "CanCreateDemandeEISVisibility":
                    // Needs only non-null plugin data plus the controller flag; the call's own
                    // state is not read.
                    if(data != null && UIController.Instance.CanCreateDemandeEIS)
                    {
                        return Visibility.Visible;
                    }
                    return Visibility.Collapsed;

                case "OpenEntityVisibility":
                    // Visible when the plugin data's CanOpenNewCustomActivites flag is true.
                    if (data != null && data.CanOpenNewCustomActivites == true)
                    {
                        return Visibility.Visible;
                    }
                    return Visibility.Collapsed;

                case "CreateActivitesVisibility":
                    // Visible when the plugin data's CanOpenNewCustomEntities flag is true.
                    if (data != null && data.CanOpenNewCustomEntities == true)
                    {
                        return Visibility.Visible;
                    }
                    return Visibility.Collapsed;

                case "OpenActivitesVisibility":
                    // The inverse of the custom-activities flag: visible for null data or when the
                    // flag is false.
                    if (data != null && data.CanOpenNewCustomActivites == true)
                    {
                        return Visibility.Collapsed;
                    }
                    return Visibility.Visible;

                case "StopInCallVisibility":
                    if (data != null && data.PhoneActionMode == true)
                    {
                        return Visibility.Visible;
                    }
                    return Visibility.Collapsed;

                default:
                    // Any key without a case throws, so every new menu entry needs a matching case
                    // here.
                    throw new ArgumentException("ContextMenuConverter not reconized: " + parameter.ToString() + ". Missing case definition!");
            }
        }

        //convert back
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: a TwoWay binding through this converter throws here.
            throw new NotImplementedException();
        }
    }
}
