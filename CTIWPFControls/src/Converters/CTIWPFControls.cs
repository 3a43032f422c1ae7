/*
 * Holds the WPF value converters that turn bound call data, CRM data and plain flags into text,
 * brushes, opacities, visibilities, matched items or images for the view. The converters keep no
 * state of their own. They draw only on StringResolver for their fixed texts, paths and keys, on
 * the localization dictionary, and on the UI controller's phone-number masking flag. Three image
 * converters share one path: when an entity's image URI equals a marker string, they use a cached
 * logo named after the entity type code under the common application data folder. If that logo is
 * missing, they download it from the CRM server with the current user's credentials and save it
 * first. They fall back to the entity's own image URI if any step throws. Most ConvertBack methods
 * throw NotSupportedException, so those bindings run from source to target only.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Threading;

using WPFDynamicLocalization.Engine;
using NorreVio.Models;
using NorreVio.Classes;
using NorreVio.Controller;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NorreVio.Windows;

namespace Converters
{
    /// <summary>
    /// Maps an integer to true when it is below 30, so 29 gives true and 30 or more gives false.
    /// </summary>
    [ValueConversion(typeof(int), typeof(bool))]
	internal sealed class IntThresholdConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value that is not a boxed int makes the unboxing cast throw, and the catch turns
            // that into false.
            try
            {
                if (value == null)
                    return StringResolver.Resolve(-1265894312);
                if ((int)value < 30)
                    return true;
                else
                    return false;
            }
            catch (Exception)
            {
                // Any failed cast lands here, so a bound value of the wrong type shows as false
                // rather than breaking the binding.
                return false;
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => throw new NotSupportedException();

    }

    #region converters for call states

    /// <summary>
    /// Shows an element only while the busy indicator reports IsIdle and collapses it for every
    /// other status.
    /// </summary>
    internal sealed class BusyStatusToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast throws for null or for any value that is not this enum, so the
            // binding must supply a StatusEnum.
            if ((CTIWPFControls.Controls.BusyIndicator.StatusEnum)value == CTIWPFControls.Controls.BusyIndicator.StatusEnum.IsIdle)
                return Visibility.Visible;
            else
                return Visibility.Collapsed;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// Builds a label from one of two resolved prefixes, chosen by the bound flag, followed by the
    /// culture's display name.
    /// </summary>
    internal sealed class CultureLabelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The culture here is the one WPF passes to the binding, taken from ConverterCulture
            // or the target element's language, not the bound value.
            if ((bool)value)
                return StringResolver.Resolve(-1265894056) + culture.DisplayName;
            else
                return StringResolver.Resolve(-1265894102) + culture.DisplayName;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// Labels a call date as today or as later, and gives null for past dates, the minimum date and
    /// non-date values.
    /// </summary>
    internal sealed class DateToTodayTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Both texts are resolved on every call, before the input is checked, so even a null
            // value pays for the two lookups.
            string todayText = StringResolver.Resolve(-1265894085);
            string laterText = StringResolver.Resolve(-1265894145);

            if (value == null)
                return null;
            if (value is System.DateTime)
            {
                // DateTime.Today has no time part, so the comparisons below set a whole day
                // against a full date and time.
                DateTime today = DateTime.Today;
                // MinValue doubles as the "no date" marker, which the check after the cast turns
                // into null.
                DateTime callDate = System.DateTime.MinValue;
                try
                {
                    callDate = (DateTime)value;
                }
                catch
                {
                    return null;
                }

                // A bound default DateTime equals MinValue, so an unset date shows no label.
                if (callDate == DateTime.MinValue)
                    return null;
                // The day check comes first, so a time later today gives the today text, not the
                // later text; a call at any hour today matches because only DayOfYear and Year are
                // compared.
                if (today.DayOfYear == callDate.DayOfYear && today.Year == callDate.Year)
                    return todayText;
                else if (DateTime.Compare(today, callDate) < 0)
                    return laterText;
                else
                    return null;
            }
            else
                return null;
        }
        /// <summary>
        /// Returns null instead of throwing, so a two-way binding pushes null back to the source.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => null;
    }

    #endregion


    #region converters for Missed Call images

    /// <summary>
    /// Colours missed-call content with a red brush and everything else black.
    /// </summary>
    internal sealed class MissedCallBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The red brush is chosen only when the converter parameter matches the resolved
            // marker text; any other parameter, or none, always yields black.
            if (parameter != null && parameter.ToString() == StringResolver.Resolve(-1265893389))
            {
                // The bound value must be a CallModelPluginData; any other type fails the as-cast
                // and falls through to black.
                var data = value as CallModelPluginData;
                if (data != null && data.IsActiveMissedCall)
                {
                    // A new brush is built on each call with RGB 204, 51, 51, whereas the fallback
                    // uses the shared Brushes.Black instance.
                    return new SolidColorBrush(Color.FromRgb(204, 51, 51));
                }
            }
            return Brushes.Black;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => throw new NotSupportedException();
    }

    #endregion

    /// <summary>
    /// Picks from a list of CRM phone numbers the entry whose number equals a bound string, and
    /// splits a chosen entry back into number and object.
    /// </summary>
    internal sealed class PhoneNumberMatchConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Needs at least two bound values: the phone number text first, then the candidate
            // list.
            if (values != null && values.Length >= 2)
            {
                string number = values[0] as string;
                // The as-cast succeeds only for a List of CrmPhoneNumber, or a subclass of it; any
                // other collection type gives null here and the result is null.
                List<CrmPhoneNumber> phoneNumbers = values[1] as List<CrmPhoneNumber>;
                if (phoneNumbers != null)
                    return phoneNumbers.FirstOrDefault(r => r.PhoneNumber.Equals(number)); ;
            }
            return null;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Reverses Convert: the first binding gets the entry's number string and the second
            // gets the entry itself.
            CrmPhoneNumber phoneNumber = value as CrmPhoneNumber;
            if (phoneNumber != null)
            {
                return new object[] { phoneNumber.PhoneNumber, value };
            }
            return null;
        }
    }

    /// <summary>
    /// Picks the call-direction icon from the direction and the archived call state, returning a
    /// bitmap or null.
    /// </summary>
    internal sealed class CallDirectionIconConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string imageSource = null;
            // Exactly two bound values are required, and both must be set and non-null; otherwise
            // no image source is chosen and null is returned.
            if (values.Length == 2 && values[0] != null && values[0] != DependencyProperty.UnsetValue && values[1] != null && values[1] != DependencyProperty.UnsetValue)
            {
                // Call   direction
                CallModelPluginData.CallDirectionEnum direction = (CallModelPluginData.CallDirectionEnum)values[0];
                // The archived state matters only for incoming calls, where it chooses the
                // missed-call icon over the normal incoming one.
                CallModelPluginData.ArchivedCallStatesEnum archivedState = (CallModelPluginData.ArchivedCallStatesEnum)values[1];
                switch (direction)
                {
                    // An unknown direction shows no icon; so does any direction value not listed
                    // below.
                    case CallModelPluginData.CallDirectionEnum.Unknown:
                        return null;
                    case CallModelPluginData.CallDirectionEnum.Incoming:
                        if (archivedState == CallModelPluginData.ArchivedCallStatesEnum.MissedCall)
                            imageSource = StringResolver.Resolve(-1265909052);
                        else
                            imageSource = StringResolver.Resolve(-1265909032);
                        break;
                    case CallModelPluginData.CallDirectionEnum.Outgoing:
                        // Outgoing calls always get the same icon, whatever the archived state.
                        imageSource = StringResolver.Resolve(-1265909115);
                        break;
                }
            }
            // The chosen file name is joined to a resolved relative path prefix, so a null source
            // means no bitmap is built.
            if (imageSource != null)
                return new BitmapImage(new Uri(StringResolver.Resolve(-1265909145) + imageSource, UriKind.Relative));
            else
                return null;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// Builds the localized status text for a call from its direction, archived state and live
    /// state, then may append a masking marker.
    /// </summary>
    internal sealed class CallStatusTextConverter : IMultiValueConverter
    {
        /// <summary>
        /// Looks up a string by dictionary name and key in the shared localization dictionary
        /// instance.
        /// </summary>
        private static string Localize(string dictionary, string key) => LocalizeDictionary.Instance.GetLocalizedObject<string>(dictionary, key);

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Starts empty, so too few values or an unset value still reach the masking step and
            // may return just the marker or an empty string.
            string text = String.Empty;
            // The first three bound values must all be present and set; they hold direction,
            // archived state and live state in that order.
            if (values.Length > 2 && values[0] != null && values[0] != DependencyProperty.UnsetValue && values[1] != null && values[1] != DependencyProperty.UnsetValue && values[2] != null && values[2] != DependencyProperty.UnsetValue)
            {
                CallModelPluginData.CallDirectionEnum direction = (CallModelPluginData.CallDirectionEnum)values[0];
                CallModelPluginData.ArchivedCallStatesEnum archivedState = (CallModelPluginData.ArchivedCallStatesEnum)values[1];
                CallModelPluginData.ActualCallStateEnum state = (CallModelPluginData.ActualCallStateEnum)values[2];
                // A live active or connecting state takes precedence, so direction and archived
                // state are read only for calls that are neither.
                if (state == CallModelPluginData.ActualCallStateEnum.IsActive)
                    text = Localize(StringResolver.Resolve(-1265909162), StringResolver.Resolve(-1265909211));
                else if (state == CallModelPluginData.ActualCallStateEnum.IsConnecting)
                    text = Localize(StringResolver.Resolve(-1265909197), StringResolver.Resolve(-1265909243));
                else
                {
                    switch (direction)
                    {
                        case CallModelPluginData.CallDirectionEnum.Unknown:
                            // An unknown direction gets its own localized text whatever the
                            // archived state.
                            text = Localize(StringResolver.Resolve(-1265909228), StringResolver.Resolve(-1265909278));
                            break;
                        case CallModelPluginData.CallDirectionEnum.Incoming:
                            // Incoming calls split three ways: missed, an unknown archived state,
                            // and any other archived state. The unknown case uses a resolved
                            // string directly, without the dictionary lookup.
                            if (archivedState == CallModelPluginData.ArchivedCallStatesEnum.MissedCall)
                                text = Localize(StringResolver.Resolve(-1265909249), StringResolver.Resolve(-1265909298));
                            else if (archivedState == CallModelPluginData.ArchivedCallStatesEnum.Unknown)
                                text = StringResolver.Resolve(-1265909284);
                            else
                                text = Localize(StringResolver.Resolve(-1265909335), StringResolver.Resolve(-1265909370));
                            break;
                        case CallModelPluginData.CallDirectionEnum.Outgoing:
                            // Outgoing calls split only into missed and any other archived state.
                            if (archivedState == CallModelPluginData.ArchivedCallStatesEnum.MissedCall)
                                text = Localize(StringResolver.Resolve(-1265909358), StringResolver.Resolve(-1265909396));
                            else
                                text = Localize(StringResolver.Resolve(-1265909436), StringResolver.Resolve(-1265909421));
                            break;
                    }
                }
            }

            // The masking marker is appended only while the UI controller masks phone numbers.
            if (UIController.Instance.MaskPhoneNumbers)
            {
                // Values 3 and 4 are optional; with fewer than five bound values the index access
                // throws and the empty catch leaves the text unchanged.
                try
                {
                    // The suffix needs value 3 to be a true boolean and value 4 to be non-null; a
                    // value 3 of any other type gives a null nullable and no suffix.
                    bool? masked = values[3] as bool?;
                    if (masked.HasValue && masked.Value && values[4] != null)
                        text += StringResolver.Resolve(-1265909471);
                }
                catch
                {
                }
            }
            return text;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// Chooses the image for a call row: a conference image, a cached or downloaded CRM entity
    /// logo, the call's own entity image, or a default image.
    /// </summary>
    internal sealed class CallImageConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // This default URI is returned when no later step picks an image, for example when
            // values[0] is null and there is no list with more than one entry.
            Uri uri = new Uri(StringResolver.Resolve(-1265909451), UriKind.Relative);

            // values[0] is read both as a CallModelBase and, below, as a CallModelCrmData; the
            // type code is taken only from the second form.
            CallModelBase call = values[0] as CallModelBase;
            if (values.Length > 2)
            {
                // A conference flag in the optional third value wins over everything else and
                // returns before any logo lookup or download.
                CallModelPluginData callPluginData = values[2] as CallModelPluginData;
                if (callPluginData != null && callPluginData.IsConferenceCall)
                {
                    uri = new Uri(StringResolver.Resolve(-1265909710), UriKind.Relative);
                    return new BitmapImage(uri);
                }
            }

            string imageUrl = String.Empty;
            CallModelCrmData callCrmData = values[0] as CallModelCrmData;
            // A value that is not CallModelCrmData gives type code 0, so the cached file name then
            // carries 0.
            int typeCode = callCrmData?.EntityObjectTypeCode ?? 0;

            try
            {
                // Only an entity image URI equal to the resolved marker, compared
                // case-insensitively, takes the logo path; any other URI skips straight to the
                // fallback below.
                if (call != null && call.CrmEntityTypeImgUri.OriginalString.ToLower() == StringResolver.Resolve(-1265909524).ToLower())
                {
                    // The cache file name embeds the type code between a resolved prefix and
                    // suffix, so each entity type gets one file shared by all its calls.
                    string fileName = StringResolver.Resolve(-1265909598) + typeCode + StringResolver.Resolve(-1265909580);
                    // DoNotVerify returns the common application data path without checking that
                    // it exists; the logo folder is created later, just before saving.
                    string dirName = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData, Environment.SpecialFolderOption.DoNotVerify);
                    string logoDir = System.IO.Path.Combine(dirName, StringResolver.Resolve(-1265909575));
                    string file = System.IO.Path.Combine(logoDir, fileName);

                    // An existing file is reused with no network access; only a missing file
                    // triggers the download.
                    if (!System.IO.File.Exists(file))
                    {
                        string crmServerName = ALVORIA.CrmDataProvider.ManagedConnection.Instance.InitParameters.AccessibleCrmServerName;
                        // Type codes below 10000 use one URL form built from the file name; codes
                        // of 10000 and up use a second form built from the bare code, so code 2
                        // takes the first and code 10010 the second.
                        if (typeCode < 10000)
                        {
                            imageUrl = crmServerName + StringResolver.Resolve(-1265909622) + fileName;
                        }
                        else
                        {
                            imageUrl = crmServerName + StringResolver.Resolve(-1265909604) + typeCode.ToString() + StringResolver.Resolve(-1265909693);
                        }

                        System.Net.WebRequest imageRequest = System.Net.WebRequest.Create(imageUrl);
                        // The request authenticates as the current Windows user through
                        // DefaultCredentials.
                        imageRequest.Credentials = System.Net.CredentialCache.DefaultCredentials;

                        // Get Imagestream from server
                        using (System.Net.WebResponse imageResponse = imageRequest.GetResponse())
                        using (System.IO.Stream imageStream = imageResponse.GetResponseStream())
                        using (System.Drawing.Image image = System.Drawing.Image.FromStream(imageStream))
                        {
                            // The folder tree is created only after the image has been read from
                            // the stream, so a failed download leaves no empty folder behind.
                            ALVORIA.CrmDataProvider.Helper.FileIO.CreateDirectoryTree(logoDir);
                            image.Save(file);
                        }
                    }

                    // The saved file is loaded by its absolute path.
                    uri = new Uri(file, UriKind.Absolute);

                    return new BitmapImage(uri);
                }
            }
            catch
            {
            }

            // Reached when the marker did not match or any step above threw. A known call uses its
            // own entity image URI.
            if (call != null)
            {
                uri = call.CrmEntityTypeImgUri;
            }
            else if (values.Length > 1)
            {
                // Without a call, a data list with more than one entry shows the same image as the
                // conference case; one entry or none keeps the default.
                CallModelDataList callModelDataList = values[1] as CallModelDataList;
                if (callModelDataList != null && callModelDataList.Count > 1)
                {
                    uri = new Uri(StringResolver.Resolve(-1265909710), UriKind.Relative);
                }
            }
            return new BitmapImage(uri);
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) => throw new NotSupportedException();

    }

    /// <summary>
    /// Chooses the entity image for a person collection that holds exactly one person, by the same
    /// cached-logo path used for calls.
    /// </summary>
    internal sealed class EntityImageConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Uri uri = new Uri(StringResolver.Resolve(-1265909451), UriKind.Relative);
            // Exactly one bound value is required; any other count, or a collection that is not
            // exactly one person long, returns the default image.
            if (values != null && values.Length == 1)
            {
                ObservableCollection<MyPersonModel> persons = values[0] as ObservableCollection<MyPersonModel>;
                if (persons != null && persons.Count == 1)
                {
                    // A person without an assigned data object also keeps the default image.
                    BaseMetaDataObject dataObject = persons[0].AssignedDataObject;
                    if (dataObject != null)
                    {
                        string imageUrl = String.Empty;
                        int typeCode = dataObject.EntityObjectTypeCode;
                        try
                        {
                            // The marker compare is case-insensitive, as in the call image
                            // converter; a non-matching URI skips the download and goes to the
                            // entity's own URI.
                            if (dataObject.CrmEntityTypeImgUri.OriginalString.ToLower() == StringResolver.Resolve(-1265909524).ToLower())
                            {
                                string fileName = StringResolver.Resolve(-1265909598) + typeCode + StringResolver.Resolve(-1265909580);
                                string logoDir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData, Environment.SpecialFolderOption.DoNotVerify), StringResolver.Resolve(-1265909575));
                                string file = System.IO.Path.Combine(logoDir, fileName);

                                if (!System.IO.File.Exists(file))
                                {
                                    string crmServerName = ALVORIA.CrmDataProvider.ManagedConnection.Instance.InitParameters.AccessibleCrmServerName;
                                    // The same split applies as for calls: below 10000 the URL is
                                    // built from the file name, otherwise from the bare type code.
                                    if (typeCode < 10000)
                                        imageUrl = crmServerName + StringResolver.Resolve(-1265909622) + fileName;
                                    else
                                        imageUrl = crmServerName + StringResolver.Resolve(-1265909604) + typeCode.ToString() + StringResolver.Resolve(-1265909693);

                                    System.Net.WebRequest imageRequest = System.Net.WebRequest.Create(imageUrl);
                                    imageRequest.Credentials = System.Net.CredentialCache.DefaultCredentials;
                                    using (System.Net.WebResponse imageResponse = imageRequest.GetResponse())
                                    using (System.IO.Stream imageStream = imageResponse.GetResponseStream())
                                    using (System.Drawing.Image image = System.Drawing.Image.FromStream(imageStream))
                                    {
                                        // The folder is created only once an image has been read,
                                        // and the file then serves every later lookup for this
                                        // type code.
                                        ALVORIA.CrmDataProvider.Helper.FileIO.CreateDirectoryTree(logoDir);
                                        image.Save(file);
                                    }
                                }

                                return new BitmapImage(new Uri(file, UriKind.Absolute));
                            }
                        }
                        catch
                        {
                        }
                        // Also reached after any exception in the logo path, so a failed download
                        // shows the entity's own image instead.
                        uri = dataObject.CrmEntityTypeImgUri;
                    }
                }
            }
            return new BitmapImage(uri);
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// Chooses the image for a CRM metadata object, with the same cached-logo path and a
    /// multi-object fallback.
    /// </summary>
    internal sealed class MetaDataImageConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Uri uri = new Uri(StringResolver.Resolve(-1265909451), UriKind.Relative);
            // values[0] is read without a length check; a null or non-metadata value gives type
            // code 0 and skips the logo path.
            BaseMetaDataObject dataObject = values[0] as BaseMetaDataObject;
            string imageUrl = String.Empty;
            int typeCode = dataObject?.EntityObjectTypeCode ?? 0;

            try
            {
                // Only a matching entity image URI, compared case-insensitively, leads to the
                // cached or downloaded logo.
                if (dataObject != null && dataObject.CrmEntityTypeImgUri.OriginalString.ToLower() == StringResolver.Resolve(-1265909524).ToLower())
                {
                    string fileName = StringResolver.Resolve(-1265909598) + typeCode + StringResolver.Resolve(-1265909580);
                    string logoDir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData, Environment.SpecialFolderOption.DoNotVerify), StringResolver.Resolve(-1265909575));
                    string file = System.IO.Path.Combine(logoDir, fileName);

                    if (!System.IO.File.Exists(file))
                    {
                        string crmServerName = ALVORIA.CrmDataProvider.ManagedConnection.Instance.InitParameters.AccessibleCrmServerName;
                        // Codes below 10000 build the URL from the file name; larger codes build
                        // it from the code itself.
                        if (typeCode < 10000)
                            imageUrl = crmServerName + StringResolver.Resolve(-1265909622) + fileName;
                        else
                            imageUrl = crmServerName + StringResolver.Resolve(-1265909604) + typeCode.ToString() + StringResolver.Resolve(-1265909693);

                        System.Net.WebRequest imageRequest = System.Net.WebRequest.Create(imageUrl);
                        imageRequest.Credentials = System.Net.CredentialCache.DefaultCredentials;
                        using (System.Net.WebResponse imageResponse = imageRequest.GetResponse())
                        using (System.IO.Stream imageStream = imageResponse.GetResponseStream())
                        using (System.Drawing.Image image = System.Drawing.Image.FromStream(imageStream))
                        {
                            // Creates the logo folder only after the download has produced an
                            // image.
                            ALVORIA.CrmDataProvider.Helper.FileIO.CreateDirectoryTree(logoDir);
                            image.Save(file);
                        }
                    }

                    return new BitmapImage(new Uri(file, UriKind.Absolute));
                }
            }
            catch
            {
            }

            // A present object falls back to its own entity image URI, whether the marker did not
            // match or the logo step threw.
            if (dataObject != null)
            {
                uri = dataObject.CrmEntityTypeImgUri;
            }
            else if (values.Length > 1)
            {
                // With no object, a second value holding a list of more than one metadata object
                // shows the same image as the multi-call case.
                List<BaseMetaDataObject> dataObjects = values[1] as List<BaseMetaDataObject>;
                if (dataObjects != null && dataObjects.Count > 1)
                {
                    uri = new Uri(StringResolver.Resolve(-1265909710), UriKind.Relative);
                }
            }
            return new BitmapImage(uri);
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// Passes through a CRM data object's entity image URI only when the converter parameter
    /// matches the resolved marker text.
    /// </summary>
    internal sealed class CrmImageUriConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Uri uri = null;
            if (parameter != null)
            {
                string parameterText = parameter.ToString();
                // Any other parameter, or a value that is not CallModelCrmData, returns null,
                // which leaves the bound image source empty.
                if (parameterText != null && parameterText == StringResolver.Resolve(-1265894071))
                {
                    CallModelCrmData data = value as CallModelCrmData;
                    if (data != null)
                        uri = data.CrmEntityTypeImgUri;
                }
            }
            return uri;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// Summarizes a CRM data object as text for display, with separate texts for null, a wrong
    /// type, a record count and no records.
    /// </summary>
    internal sealed class CrmDataSummaryConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return StringResolver.Resolve(-1265894381);

            try
            {
                CallModelCrmData data = value as CallModelCrmData;
                // A value of another type is reported with a resolved prefix plus the runtime type
                // name.
                if (data == null)
                    return StringResolver.Resolve(-1265894417) + value.GetType();
                else if (data.RelationshipDataRecords != null)
                    return StringResolver.Resolve(-1265894401) + data.RelationshipDataRecords.Count + StringResolver.Resolve(-1265894451);
                else
                    return StringResolver.Resolve(-1265894443);
            }
            catch
            {
            }
            // Reached only if building one of the texts above throws.
            return StringResolver.Resolve(-1265894436);
        }
        /// <summary>
        /// Hands the text back to the source unchanged.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => value;
    }

    /// <summary>
    /// Dims an element to 0.45 opacity when the flag is true and leaves it fully opaque when false.
    /// </summary>
    internal sealed class BoolToOpacityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or non-bool value makes the unboxing cast throw; nothing here catches it.
            if ((bool)value)
                return 0.45;
            else
                return 1.0;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// Maps a bool to one of two resolved strings.
    /// </summary>
    internal sealed class BoolToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((bool)value)
                return StringResolver.Resolve(-1265908935); 
            else
                return StringResolver.Resolve(-1265908978); 
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// Shows an element when the bound count is above zero and collapses it for zero, negative
    /// counts, null or a non-int value.
    /// </summary>
    internal sealed class CountToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return Visibility.Collapsed;

            try
            {
                // The parameter is lowercased before comparing with the resolved text.
                if (parameter != null && parameter.ToString().ToLower() == StringResolver.Resolve(-1265908974))
                {
                    // A non-int value throws on this unboxing cast, and the catch collapses the
                    // element.
                    if ((int)value > 0)
                        return Visibility.Visible;
                    else
                        return Visibility.Collapsed;
                }
                else
                {
                    // Without the matching parameter, the same rule applies: positive counts show
                    // the element and all others collapse it.
                    if ((int)value > 0)
                        return Visibility.Visible;
                    else
                        return Visibility.Collapsed;
                }
            }
            catch
            {
                return Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Returns null instead of throwing, so a two-way binding writes null back to the source.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => null;

    }

    /// <summary>
    /// Shows an element for true and collapses it for false or null, so a hidden element frees its
    /// layout space.
    /// </summary>
    internal sealed class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return Visibility.Collapsed;

            // Only a non-null value reaches this cast, and a non-bool value still throws.
            if (!(bool)value)
                return Visibility.Collapsed;
            else
                return Visibility.Visible;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// Mirrors the dimming converter: true gives full opacity 1.0 and false dims to 0.45.
    /// </summary>
    internal sealed class InverseOpacityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((bool)value)
                return 1.0;
            else
                return 0.45;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// Maps a bool to Visible or Hidden; Hidden, unlike Collapsed, keeps the element's layout
    /// space.
    /// </summary>
    internal sealed class BoolToHiddenVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool visible = (bool)value;
            // The parameter is lowercased before it is compared with the resolved option text.
            if (parameter != null && parameter.ToString().ToLower() == StringResolver.Resolve(-1265909015))
            {
                // With the matching parameter, false gives Visible and true gives Hidden.
                if (!visible)
                    return Visibility.Visible;
                else
                    return Visibility.Hidden;
            }
            else
            {
                // Without it, true gives Hidden and false gives Visible.
                if (visible)
                    return Visibility.Hidden;
                else
                    return Visibility.Visible;
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// Passes a bound item through as the list box selection only when the list box, given as the
    /// second value, already contains it.
    /// </summary>
    internal sealed class ListBoxSelectedItemConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            object result = null;
            // A null item, a second value that is not a ListBox, or an item absent from its Items
            // all give null, which clears the selection.
            object item = values[0];
            if (item != null)
            {
                ListBox box = values[1] as ListBox;
                if (box != null && box.Items.Contains(item))
                {
                    result = item;
                }
            }
            return result;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Sends the selected value back to the first binding and null to the second, the list
            // box one.
            return new object[] { value, null };
        }
    }

    /// <summary>
    /// Shows the call's primary name when a call model is bound, else the raw number, masked except
    /// for its last three characters while masking is on.
    /// </summary>
    internal sealed class PhoneNumberDisplayConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The second value takes precedence: when it is a CallModelBase, the first value is
            // ignored.
            CallModelBase callModel = values[1] as CallModelBase;

            if (callModel != null)
            {
                return callModel.PrimaryName;
            }
            else
            {
                if (values != null && values[0] != null)
                {
                    var str = values[0].ToString();
                    var nrLen = str.Length;
                    // Numbers of three characters or fewer are shown unmasked, since nothing would
                    // be left to hide before the kept tail.
                    if (nrLen > 3 && UIController.Instance.MaskPhoneNumbers)
                    {
                        // For a ten-character number, the first seven characters go through the
                        // regex replace and the last three are appended unchanged.
                        string numStart = str.Substring(0, nrLen - 3);
                        string numEnd = str.Substring(nrLen - 3, 3);
                        str = System.Text.RegularExpressions.Regex.Replace(numStart, StringResolver.Resolve(-1265893747), StringResolver.Resolve(-1265893740));
                        str += numEnd;
                    }
                    return str;
                }
            }
            // Reached only when the first value is null, so the binding gets that null back.
            return values[0];
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) => throw new NotSupportedException();

    }
}
