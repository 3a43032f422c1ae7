/*
 * Answers questions about the shared CRM connection held by the UI controller singleton: whether
 * data can be read, whether the current user resolves, which profile is active, and a whole record
 * by id. When the communicator is a CrmService2011, its discovery data supplies the authority of
 * the first issuer and cross-realm issuer endpoints. Those two values, plus server name and
 * credentials from the init parameters, feed an ADFS cookie controller that is built on first
 * access and then cached in this instance.
 */
using ALVORIA.CrmDataProvider.ADAL.Server2Server; // AdalLogonEnforcedException
using ALVORIA.CrmDataProvider.Helper; // ADFSCookieController
using ALVORIA.CrmDataProvider.WebService; // CrmService2011
using System; // UriPartial
using System.Linq; // First

namespace NorreVio.Helper {
	public class CrmConnection {
		/// <summary>
		/// Runs an unfiltered systemuser query purely as a probe; the rows are discarded and an
		/// exception of any kind yields false.
		/// </summary>
		public bool CanRetrieveData() {
			try {
				Microsoft.Xrm.Sdk.Query.QueryExpression memberQuery = new Microsoft.Xrm.Sdk.Query.QueryExpression();
				memberQuery.EntityName = "systemuser";
				NorreVio.Controller.UIController.Instance.ManagedConnection.CrmCommunicator.RetrieveMultiple(memberQuery);
				return true;
			}
			catch {
				return false;
			}
		}

		/// <summary>
		/// The record with all its fields, or null when the CRM has no such record.
		/// </summary>
		public Microsoft.Xrm.Sdk.Entity GetEntity(System.Guid id, string entityName) {
			try {
				// ColumnSet(true) requests every attribute. Only organization service faults
				// become null; any other exception reaches the caller.
				return NorreVio.Controller.UIController.Instance.ManagedConnection.CrmCommunicator.Retrieve(entityName, id, new Microsoft.Xrm.Sdk.Query.ColumnSet(true));
			}
			catch (System.ServiceModel.FaultException<Microsoft.Xrm.Sdk.OrganizationServiceFault>) {
				return null;
			}
		}

		/// <summary>
		/// Name of the connection profile in use.
		/// </summary>
		public string Label {
			get { return NorreVio.Controller.UIController.Instance.ManagedConnection.InitParameters.ActiveProfile; }
		}

		/// <summary>
		/// True only when the current user id comes back non-null and not Guid.Empty. A
		/// logon-enforced exception is rethrown so the caller can handle it; every other failure is
		/// swallowed, leaves the id null and yields false.
		/// </summary>
		public bool CanConnect() {
			bool connected = false;
			System.Guid? crmUserId = null;
			try {
				crmUserId = NorreVio.Controller.UIController.Instance.ManagedConnection.CrmCommunicator.GetCurrentCrmUser().UserId;
			}
			catch (AdalLogonEnforcedException) {
				throw;
			}
			catch {
			}
			if (crmUserId != null && (System.Guid)crmUserId != System.Guid.Empty) {
				connected = true;
			}
			else {
				connected = false;
			}
			return connected;
		}

		public string HomeRealmADFS {
			get {
				CrmService2011 crmService = NorreVio.Controller.UIController.Instance.ManagedConnection.CrmCommunicator as CrmService2011;
				if (crmService != null) {
					if (crmService.discoServiceManagement.CrossRealmIssuerEndpoints != null && crmService.discoServiceManagement.CrossRealmIssuerEndpoints.Count > 0) {
						return crmService.discoServiceManagement.CrossRealmIssuerEndpoints.Keys.First().GetLeftPart(UriPartial.Authority);
					}
				}
				return string.Empty;
			}
		}

		public string AuthADFS {
			get {
				CrmService2011 crmService = NorreVio.Controller.UIController.Instance.ManagedConnection.CrmCommunicator as CrmService2011;
				// Same reduction as HomeRealmADFS, applied to the issuer address of the first
				// issuer endpoint.
				if (crmService != null && (crmService.discoServiceManagement.IssuerEndpoints != null && crmService.discoServiceManagement.IssuerEndpoints.Count > 0)) {
					return crmService.discoServiceManagement.IssuerEndpoints.First().Value.IssuerAddress.Uri.GetLeftPart(UriPartial.Authority);
				}
				return string.Empty;
			}
		}

		private ADFSCookieController cookieController;

		public ADFSCookieController ADFSCookieControllerProperty {
			get {
				// Built once: AuthADFS, HomeRealmADFS and the credentials are read only on this
				// first access, so later changes to them do not reach the cached controller.
				if (cookieController == null) {
					cookieController = ADFSCookieController.Instance(NorreVio.Controller.UIController.Instance.ManagedConnection.InitParameters.OrganisationName.ToString());
					string user = NorreVio.Controller.UIController.Instance.ManagedConnection.InitParameters.UserName;
					if (NorreVio.Controller.UIController.Instance.ManagedConnection.InitParameters.CrmConnectionType == Definitions.eCrmConnectionType.ADFS) {
						// For ADFS the login must carry a backslash; one without it gets the
						// configured domain put before it, e.g. "jdoe" becomes "DOMAIN\jdoe".
						if (!user.Contains(@"\")) {
							user = NorreVio.Controller.UIController.Instance.ManagedConnection.InitParameters.UserDomain + @"\" + user;
						}
					}
					cookieController.Initialize(NorreVio.Controller.UIController.Instance.ManagedConnection.InitParameters.AccessibleCrmServerName, null, AuthADFS, HomeRealmADFS, user, NorreVio.Controller.UIController.Instance.ManagedConnection.InitParameters.UserPassword, null, null, null, null, null, true);
				}
				return cookieController;
			}
		}
	}
}
