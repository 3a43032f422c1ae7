/*
 * Turns bound CRM metadata into an icon for its entity type. A single CrmMetaDataObject, or a
 * collection holding exactly one, supplies the entity type code. An empty collection or any other
 * input gives the default icon, and two or more records give the multiple-records icon. For a type
 * code, the icon is looked up in a shared folder under CommonApplicationData. When it is missing,
 * it is downloaded from the CRM server with the current Windows credentials and saved there, so
 * later conversions read the local file. Any failure during lookup or download falls back to the
 * icon held in uri.
 */
using CTIWPFControls.Model;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.Helper;
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace CTIWPFControls.Converter
{
    public class CrmDataImageEntityConverter : IMultiValueConverter
    {

        //convert
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The default icon, relative to the application, returned for every input that cannot
            // be mapped to one entity.
            Uri uri = new Uri("Images/ReportMassProcessCall.ico", UriKind.Relative);
            string imageLink = string.Empty;
            int entityObjectTypeCode;
            if (values == null)
            {
                return new BitmapImage(uri);               
            }
            else if (values.Length == 1 && values[0] is ObservableCollection<CrmMetaDataObject>)
            {
              ObservableCollection<CrmMetaDataObject> data = (ObservableCollection<CrmMetaDataObject>)values[0];
              if (data == null || !data.Any())
              {
                  return new BitmapImage(uri);
              }
              // Exactly one record gives its type code. Two or more records share one generic icon
              // without any server lookup.
              if (data.Count == 1)
              {
                  entityObjectTypeCode = data[0].EntityObjectTypeCode;
              }
              else
              {
                  return new BitmapImage(new Uri("Images/MultipleCRMData.ico", UriKind.Relative));
              }
            }
            else if (values.Length == 1 && values[0] is CrmMetaDataObject)
            {
                CrmMetaDataObject data = (CrmMetaDataObject)values[0];
                if (data == null)
                {
                    return new BitmapImage(uri);
                }
                entityObjectTypeCode = data.EntityObjectTypeCode;
            }
            else
            {
                return new BitmapImage(uri);
            }

            try
            {
                // Built from ICO_PATH, the numeric type code and ICO. The same name serves as the
                // local cache file name and as the server path for lower codes.
                string imageName = String.Concat(Constants.ICO_PATH, entityObjectTypeCode, Constants.ICO);
                string usersImagePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData, Environment.SpecialFolderOption.DoNotVerify), Constants.TEMPPATH_ICONAMES);
                string localEntityImagePath = Path.Combine(usersImagePath, imageName);
                //if file not exists then create in user temp folder
                if (!File.Exists(localEntityImagePath))
                {                   
                    // Reached only when the file is missing locally. The server name comes from
                    // the shared connection's init parameters.
                    string crmServerName = ManagedConnection.Instance.InitParameters.AccessibleCrmServerName;
                    
                    // Codes below 10000 are fetched by the same image name under ISV_CONFIG_PATH.
                    // Codes of 10000 and above use BITMAP_PATH, the code and TABICONMEDIUM, so
                    // code 10025 gives BITMAP_PATH + "10025" + TABICONMEDIUM.
                    if (entityObjectTypeCode < 10000)
                    {
                        imageLink = crmServerName + Constants.ISV_CONFIG_PATH + imageName;
                    }
                    else
                    {
                      imageLink = crmServerName + Constants.BITMAP_PATH + entityObjectTypeCode + Constants.TABICONMEDIUM;
                    }

                    // WebRequest.Create picks its handler from the scheme of the built link.
                    // DefaultCredentials sends the logged-on user's credentials.
                    WebRequest webRequest = WebRequest.Create(imageLink);
                    webRequest.Credentials = CredentialCache.DefaultCredentials;
                    using (WebResponse webResponse = webRequest.GetResponse())
                    using (Stream responseStream = webResponse.GetResponseStream())
                    using (Image image = Image.FromStream(responseStream))
                    {
                        //test if directory exists
                        FileIO.CreateDirectoryTree(usersImagePath);
                        // The directory is created just before saving, so the first download works
                        // on a fresh machine. From then on, the file's existence skips the
                        // download.
                        image.Save(localEntityImagePath);
                    }
                }                
                uri = new Uri(localEntityImagePath,UriKind.Absolute);                
                return new BitmapImage(uri);
            }
            catch { }

            // After an exception, uri holds the default icon, or the local file path if the
            // failure came after it was set.
            return new BitmapImage(uri);
        }

        //convert back
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
