/*
 * Looks up CRM users with hand-built FetchXML sent through the shared communicator, maps the first
 * result row onto a CrmUser, and builds absolute URLs that open CRM records. The user lookups
 * never throw: an empty response, no matching enabled user or any parse failure returns a CrmUser
 * whose ID is Guid.Empty, which callers can test for. The URL builders combine a relative open URL
 * from the metadata with a server base address and an optional app id, and rethrow failures
 * wrapped with the entity name and id.
 */
using System; // Exception
using System.Linq;
using System.Xml.Linq;
using NorreVio.Models; // CrmUser

namespace NorreVio.Helper {
	public class CrmHelper {
		/// <summary>
		/// Resolves a login name to an enabled system user; only the part after the last backslash
		/// is matched, e.g. "CORP\jdoe" and "A\B\jdoe" both search for "jdoe".
		/// </summary>
		public static CrmUser GetCRMUser(string userName) {
			string fetchXML;
			int pos;
			CrmUser UserDaten = new CrmUser();
			UserDaten.ID = System.Guid.Empty;
			XElement idRes;
			XElement fullNameRes;
			XElement firstNameRes;
			XElement lastNameRes;
			string vbBackslashConst = @"\";

			try {
				if (userName.Contains(vbBackslashConst)) {
					pos = userName.LastIndexOf(vbBackslashConst);
					userName = userName.Substring(pos + 1);
				}

				fetchXML = "<fetch mapping='logical' distinct='true'>";
				fetchXML = fetchXML + "<entity name='systemuser'>";
				fetchXML = fetchXML + "<attribute name='systemuserid' />";
				fetchXML = fetchXML + "<attribute name='fullname' />";
				fetchXML = fetchXML + "<attribute name='firstname' />";
				fetchXML = fetchXML + "<attribute name='lastname' />";
				fetchXML = fetchXML + "<filter type='and'>";
				// The filter matches domainname exactly or as the name followed by "@", so "jdoe"
				// matches "jdoe@corp" but not "jdoe2@corp"; only the first result row is read.
				fetchXML = fetchXML + "<filter type='or'>";
				fetchXML = fetchXML + "<condition attribute='domainname' operator='eq' value='";
				// Escaping the XML special characters keeps the name from ending the quoted value
				// attribute early.
				fetchXML = fetchXML + System.Security.SecurityElement.Escape(userName);
				fetchXML = fetchXML + "' />";
				fetchXML = fetchXML + "<condition attribute='domainname' operator='like' value='";
				fetchXML = fetchXML + System.Security.SecurityElement.Escape(userName);
				fetchXML = fetchXML + "@%' />";
				fetchXML = fetchXML + "</filter>";
				// Disabled users are excluded, so a disabled account resolves to Guid.Empty.
				fetchXML = fetchXML + "<condition attribute='isdisabled' operator='eq' value='0' />";
				fetchXML = fetchXML + "</filter>";
				fetchXML = fetchXML + "</entity>";
				fetchXML = fetchXML + "</fetch>";

				string strResult = NorreVio.Controller.UIController.Instance.ManagedConnection.CrmCommunicator.Fetch(fetchXML, false, null);

				// A null or empty response skips parsing and returns the default user with
				// Guid.Empty.
				if (!string.IsNullOrEmpty(strResult)) {
					System.Xml.Linq.XDocument xmlDoc = System.Xml.Linq.XDocument.Parse(strResult);

					idRes = null;
					fullNameRes = null;
					firstNameRes = null;
					lastNameRes = null;

					// With no rows there is no result element, so the chained Element call throws
					// a NullReferenceException that the catch turns into the empty user; an
					// unparsable id is handled the same way.
					idRes = xmlDoc.Root.Element("result").Element("systemuserid");
					if (idRes != null) {
						UserDaten.ID = System.Guid.Parse(idRes.Value);
					}
					fullNameRes = xmlDoc.Root.Element("result").Element("fullname");
					if (fullNameRes != null) {
						UserDaten.FullName = fullNameRes.Value;
					}
					firstNameRes = xmlDoc.Root.Element("result").Element("firstname");
					if (firstNameRes != null) {
						UserDaten.FirstName = firstNameRes.Value;
					}
					lastNameRes = xmlDoc.Root.Element("result").Element("lastname");
					if (lastNameRes != null) {
						UserDaten.LastName = lastNameRes.Value;
					}
					return UserDaten;
				}
			}
			catch (Exception) {
				return UserDaten;
			}
			return UserDaten;
		}

		/// <summary>
		/// Fetches names for an id, restricted to enabled users; a disabled or unknown id yields
		/// Guid.Empty even though an id was passed.
		/// </summary>
		public static CrmUser GetCRMUserByID(System.Guid guidID) {
			string fetchXML;
			CrmUser UserDaten = new CrmUser();
			UserDaten.ID = System.Guid.Empty;
			XElement fullNameRes;
			XElement firstNameRes;
			XElement lastNameRes;
			string strGuidID = guidID.ToString();

			try {
				fetchXML = "<fetch mapping='logical' distinct='true'>";
				fetchXML = fetchXML + "<entity name='systemuser'>";
				fetchXML = fetchXML + "<attribute name='systemuserid' />";
				fetchXML = fetchXML + "<attribute name='fullname' />";
				fetchXML = fetchXML + "<attribute name='firstname' />";
				fetchXML = fetchXML + "<attribute name='lastname' />";
				fetchXML = fetchXML + "<filter type='and'>";
				fetchXML = fetchXML + "<condition attribute='systemuserid' operator='eq' value='";
				// Guid.ToString gives the hyphenated 36-character form, so no escaping is needed
				// here.
				fetchXML = fetchXML + strGuidID;
				fetchXML = fetchXML + "' />";
				fetchXML = fetchXML + "<condition attribute='isdisabled' operator='eq' value='0' />";
				fetchXML = fetchXML + "</filter>";
				fetchXML = fetchXML + "</entity>";
				fetchXML = fetchXML + "</fetch>";

				string strResult = NorreVio.Controller.UIController.Instance.ManagedConnection.CrmCommunicator.Fetch(fetchXML, false, null);

				if (!string.IsNullOrEmpty(strResult)) {
					System.Xml.Linq.XDocument xmlDoc = System.Xml.Linq.XDocument.Parse(strResult);

					fullNameRes = null;
					firstNameRes = null;
					lastNameRes = null;
					// The ID comes from the argument, not the response; it is set only after a
					// result row has been read.
					fullNameRes = xmlDoc.Root.Element("result").Element("fullname");
					if (fullNameRes != null) {
						UserDaten.FullName = fullNameRes.Value;
					}
					firstNameRes = xmlDoc.Root.Element("result").Element("firstname");
					if (firstNameRes != null) {
						UserDaten.FirstName = firstNameRes.Value;
					}
					lastNameRes = xmlDoc.Root.Element("result").Element("lastname");
					if (lastNameRes != null) {
						UserDaten.LastName = lastNameRes.Value;
					}
					UserDaten.ID = guidID;
					return UserDaten;
				}
			}
			catch (Exception) {
				return UserDaten;
			}
			return UserDaten;
		}

		public static string GetCrmEntityUrl(string entityTypeName, System.Guid entityID) {
			System.Nullable<int> entityTypeCode = default;
			string res = string.Empty;
			try {
				// The entity type code is looked up first, so a failure there aborts before any
				// URL is built and surfaces through the wrapping catch.
				entityTypeCode = NorreVio.Controller.UIController.Instance.MetaData.GetEntityTypeCodeFromName(entityTypeName).Value;
				res = NorreVio.Controller.UIController.Instance.MetaData.GetRelativeEntityOpenUrlFromUrlList2011(entityTypeName, entityID);
				bool useBrokenURL = NorreVio.Controller.ServerSettingsController.Instance.ForceIFD;
				// The relative open URL is prefixed with the server and organisation base address;
				// the ForceIFD setting is passed to the method that builds that base.
				res = NorreVio.Controller.UIController.Instance.ManagedConnection.InitParameters.AccessibleCrmServerNameWithOrganisationOverrideWithCrossCheck(useBrokenURL) + res;
				string strCallAppID;
				// A call-out app id takes precedence over the general app id.
				if (!string.IsNullOrEmpty(NorreVio.Controller.UIController.Instance.CallOutAppID)) {
					strCallAppID = NorreVio.Controller.UIController.Instance.CallOutAppID;
				}
				else {
					strCallAppID = NorreVio.Controller.UIController.Instance.AppID;
				}
				if (!string.IsNullOrEmpty(strCallAppID)) {
					// An id that is null, empty or equal to the all-zero Guid string leaves the
					// URL without an appid parameter.
					if (strCallAppID != System.Guid.Empty.ToString()) {
						res = res + @"&appid=" + strCallAppID;
					}
				}
			}
			catch (Exception ex) {
				// Wraps any failure with the entity name and id, keeping the original as the inner
				// exception.
				throw new Exception("GetCrmEntityUrl: EntityTypeName = '" + entityTypeName + "'; ID = " + entityID.ToString() + ";", ex);
			}
			return res;
		}

		/// <summary>
		/// Builds the URL for an entity type without a record id; unlike the overload above it
		/// appends only AppID and ignores CallOutAppID.
		/// </summary>
		public static string GetCrmEntityUrl(string entityTypeName) {
			string res = string.Empty;
			try {
				res = NorreVio.Controller.UIController.Instance.MetaData.GetRelativeEntityOpenUrlFromUrlList2011(entityTypeName);
				bool useBrokenURL = NorreVio.Controller.ServerSettingsController.Instance.ForceIFD;
				res = NorreVio.Controller.UIController.Instance.ManagedConnection.InitParameters.AccessibleCrmServerNameWithOrganisationOverrideWithCrossCheck(useBrokenURL) + res;
				string callAppID = NorreVio.Controller.UIController.Instance.AppID;
				if (!string.IsNullOrEmpty(callAppID)) {
					if (callAppID != System.Guid.Empty.ToString()) {
						res = res + @"&appid=" + callAppID;
					}
				}
			}
			catch (Exception ex) {
				throw new Exception("GetCrmEntityUrl: EntityTypeName = '" + entityTypeName + "';", ex);
			}
			return res;
		}
	}
}
