/*
 * Turns a CRM metadata object into an entity icon for a WPF binding. It reads the object's entity
 * type code and looks for an icon file named after that code in a shared folder under
 * CommonApplicationData. If the file is absent, it downloads the icon from the CRM server and
 * saves it there. Input that is not a CrmMetaDataObject, or any failure while looking up,
 * downloading or saving, gives the bundled fallback icon.
 */
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.Helper;
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using NorreVio.Classes.ModelPDL;

namespace CTIWPFControls.Converter
{
    public class PDLCrmDataImageEntityConverter : IValueConverter
    {
        //convert
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Relative fallback icon, returned on every path that cannot produce a cached file.
            Uri uri = new Uri("Images/ReportMassProcessCall.ico", UriKind.Relative);
            string imageLink = string.Empty;
            int entityObjectTypeCode;
            if (value == null)
            {
                return new BitmapImage(uri);
            }
            else if (value is CrmMetaDataObject)
            {
                CrmMetaDataObject data = (CrmMetaDataObject)value;
                if (data == null)
                {
                    return new BitmapImage(uri);
                }
                // Reads the code through the base type.
                entityObjectTypeCode = ((BaseMetaDataObject)data).EntityObjectTypeCode;
            }
            else
            {
                return new BitmapImage(uri);
            }

            try
            {
                // The file name joins ICO_PATH, the type code and ICO, so each type code maps to
                // exactly one cached file.
                string imageName = String.Concat(Constants.ICO_PATH, entityObjectTypeCode, Constants.ICO);
                string usersImagePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData, Environment.SpecialFolderOption.DoNotVerify), Constants.TEMPPATH_ICONAMES);
                string localEntityImagePath = Path.Combine(usersImagePath, imageName);
                //if file not exists then create in user temp folder
                if (!File.Exists(localEntityImagePath))
                {          
                    // Same cache folder and naming as CrmDataImageEntityConverter, so both
                    // converters share cached icons.
                    string crmServerName = ManagedConnection.Instance.InitParameters.AccessibleCrmServerName;
                                        
                    // Example: code 1 builds server name + ISV_CONFIG_PATH + imageName, while code
                    // 10001 builds server name + BITMAP_PATH + "10001" + TABICONMEDIUM.
                    if (entityObjectTypeCode < 10000)
                    {
                        imageLink = crmServerName + Constants.ISV_CONFIG_PATH + imageName;
                    }
                    else
                    {
                        imageLink = crmServerName + Constants.BITMAP_PATH + entityObjectTypeCode + Constants.TABICONMEDIUM;
                    }

                    // Network or decode failures fall to the empty catch and return the fallback
                    // icon.
                    WebRequest webRequest = WebRequest.Create(imageLink);
                    webRequest.Credentials = CredentialCache.DefaultCredentials;
                    using (WebResponse webResponse = webRequest.GetResponse())
                    using (Stream responseStream = webResponse.GetResponseStream())
                    using (Image image = Image.FromStream(responseStream))
                    {
                        //test if directory exists
                        FileIO.CreateDirectoryTree(usersImagePath);
                        // The icon is saved only after a full download and decode, so a failed
                        // fetch leaves no file and the next conversion tries again.
                        image.Save(localEntityImagePath);
                    }
                }
                // Absolute file URI, reached whether the icon was already cached or was just
                // saved.
                uri = new Uri(localEntityImagePath, UriKind.Absolute);
                return new BitmapImage(uri);
            }
            catch { }

            return new BitmapImage(uri);
        }

        //convert back
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The binding is one-way; converting back is not supported.
            throw new NotImplementedException();
        }
    }
}
