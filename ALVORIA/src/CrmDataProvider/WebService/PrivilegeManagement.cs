using System;
using System.Linq;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;

namespace ALVORIA.CrmDataProvider.WebService
{
    /// <summary>
    /// What the signed-in user may do in the CRM.
    /// </summary>
    public static class PrivilegeManagement
    {
        /// <summary>
        /// The id of the privilege of a kind on an entity, Guid.Empty if the entity has none.
        /// </summary>
        public static Guid GetPrivilegeId(string entityName, PrivilegeType type, ManagedConnection connection)
        {
            var entity = MetaData.MetaDataManager.Instance.GetMetaData(connection).Load(entityName, EntityFilters.Privileges);
            return entity?.Privileges?.FirstOrDefault(p => p.PrivilegeType == type)?.PrivilegeId ?? Guid.Empty;
        }

        /// <summary>
        /// Whether the user holds the privilege through a role; a failure gives false unless
        /// throwOnError.
        /// </summary>
        public static bool UserHasPrivilege(bool throwOnError, Guid privilegeId, Guid userId, ManagedConnection connection)
        {
            try
            {
                var response = (RetrieveUserPrivilegesResponse)connection.CrmCommunicator.Execute(new RetrieveUserPrivilegesRequest { UserId = userId });
                return response.RolePrivileges.Any(p => p.PrivilegeId == privilegeId);
            }
            catch (Exception e) when (!throwOnError && !(e is OutOfMemoryException))
            {
                connection.DebugMsg("UserHasPrivilege: " + e.Message);
                return false;
            }
        }
    }
}
