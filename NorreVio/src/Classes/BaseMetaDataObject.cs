/*
 * Holds the display metadata of one CRM record (its ID, primary value, entity type and URL) and
 * derives two icons from it lazily. CrmEntityTypeImgUri maps the entity's logical name to a
 * bundled relative image. IconImagePath resolves a 16x16 icon file in the shared application data
 * folder and downloads it from the CRM server on first use if it is missing. Both results are
 * cached in fields after the first successful read.
 */
using Microsoft.Xrm.Sdk;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.Helper;
using System;
using System.IO;
using System.Net;
using System.Windows;

namespace NorreVio.Classes
{
	public class BaseMetaDataObject
    {
		#region Properties

		private Guid entityGuid;
		private string primaryValue = string.Empty;
		private Uri crmEntityTypeImgUri;
		private string iconImagePath;
		private CrmEntityTypeEnum crmEntityType;
		private int entityObjectTypeCode;
		private string crmUrl;
		private string entityObjectTypeName;
        public EntityReference CF_PhoneNUmberEntityReference;
        /// <summary>
        /// Defaults to true, so an object never told otherwise counts as a direct number.
        /// </summary>
        private bool isDirectNumber_bmdo = true;

        public Guid EntityGuid { get => entityGuid; set => entityGuid = value; }
		public string PrimaryValue { get => primaryValue; set => primaryValue = value; }
		public virtual Uri CrmEntityTypeImgUri
		{
			get
			{
				// Computed once from EntityObjectTypeName and then cached. A later change of the
				// type name does not refresh it unless the setter is used.
				if (crmEntityTypeImgUri != null)
					return crmEntityTypeImgUri;
				crmEntityTypeImgUri = GetCrmEntityTypeImgUri();
				return crmEntityTypeImgUri;
			}
			set => crmEntityTypeImgUri = value;
		}
		public string IconImagePath
		{
			get
			{
				if (iconImagePath == null)
				{
					// For example, type code 2 gives "entity_2_16_16.gif" under
					// CommonApplicationData\CrmIcons.
					string iconName = "entity_" + entityObjectTypeCode + "_16_16.gif";
					string iconPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData, Environment.SpecialFolderOption.DoNotVerify), "CrmIcons");

					string iconFullPath = Path.Combine(iconPath, iconName);

					if (!File.Exists(iconFullPath))
					{
						string server = ManagedConnection.Instance.InitParameters.AccessibleCrmServerName;
						string iconServerPath = string.Empty;
						// Codes below 10000 are fetched as a static image from the server's _imgs
						// folder; higher codes go through the server's entity image handler, with
						// the code in the query string.
						if (entityObjectTypeCode < 10000)
						{
							iconServerPath = server + "/_imgs/" + iconName;
						}
						else
						{
							iconServerPath = server + "/FormR/EntityImageHandler.ashx?entitytypecode=" + entityObjectTypeCode.ToString() + "&entityimagetype=16x16";
						}

						// The download runs synchronously with the current user's default
						// credentials. A failed request or an unreadable image throws out of the
						// getter and nothing is cached, so the next read tries again. The folder
						// is created only after the image has decoded.
						WebRequest wrGETURL = WebRequest.Create(iconServerPath);
						wrGETURL.Credentials = CredentialCache.DefaultCredentials;
						using (WebResponse response = wrGETURL.GetResponse())
						using (Stream responseStream = response.GetResponseStream())
						using (System.Drawing.Image imageNew = System.Drawing.Image.FromStream(responseStream))
						{
							FileIO.CreateDirectoryTree(iconPath);
							imageNew.Save(iconFullPath);
						}
					}
					iconImagePath = iconFullPath;
					return iconImagePath;
				}
				else
					return iconImagePath;
			}
		}
		public CrmEntityTypeEnum CrmEntityType
		{
			get => crmEntityType;
			set
			{
				if (crmEntityType != value)
					crmEntityType = value;
			}
		}
		private Uri GetCrmEntityTypeImgUri()
		{

			// Null, unknown names and "custom" all get the unknown icon.
			switch (entityObjectTypeName)
			{
				case "account":
					return new Uri("../Pics/accountIcon.png", UriKind.Relative);
				case "contact":
					return new Uri("../Pics/contactIcon.png", UriKind.Relative);
				case "phonecall":
					return new Uri("../Pics/phoneIcon.png", UriKind.Relative);
				case "lead":
					return new Uri("../Pics/leadIcon.png", UriKind.Relative);
				case "custom":
					return new Uri("../Pics/unknownIcon.png", UriKind.Relative);
				default:
					return new Uri("../Pics/unknownIcon.png", UriKind.Relative);
			}
		}
		public int EntityObjectTypeCode { get => entityObjectTypeCode; set => entityObjectTypeCode = value; }
		public virtual string CrmUrl { get => crmUrl; set => crmUrl = value; }
		public virtual string EntityObjectTypeName { get => entityObjectTypeName; set => entityObjectTypeName = value; }
		public bool IsDirectNumber_bmdo { get => isDirectNumber_bmdo; set => isDirectNumber_bmdo = value; }

		#endregion Properties

		public enum CrmEntityTypeEnum
		{
			account = 7,
			contact = 8,
			phonecall = 9,
			lead = 10,
			custom = 11
		}
	}
}
