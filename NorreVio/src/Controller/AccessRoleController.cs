using System;
using System.Threading.Tasks;
using Microsoft.Xrm.Sdk.Metadata;
using ALVORIA.CrmDataProvider.WebService;

namespace NorreVio.Controller
{
    public enum AccessPrivilege
    {
        ReadAccess,
    }

    /// <summary>
    /// Whether the signed-in CRM user holds a privilege on an entity, through the user's roles.
    /// </summary>
    public class AccessRoleController
    {
        /// <summary>
        /// Checks in the background and answers (has privilege, error) to the callback.
        /// </summary>
        public void CheckEntitySecurity(AccessPrivilege privilege, string entityName, Action<bool, Exception> callback)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    var connection = UIController.Instance.ManagedConnection;
                    // ReadAccess is the one privilege asked for.
                    Guid privilegeId = PrivilegeManagement.GetPrivilegeId(entityName, PrivilegeType.Read, connection);
                    callback(PrivilegeManagement.UserHasPrivilege(true, privilegeId, connection.CrmCommunicator.GetCurrentCrmUser().UserId, connection), null);
                }
                catch (Exception ex)
                {
                    callback(false, ex);
                }
            });
        }
    }
}
