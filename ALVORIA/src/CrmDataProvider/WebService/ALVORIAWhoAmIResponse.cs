using System;

namespace ALVORIA.CrmDataProvider.WebService
{
    /// <summary>
    /// Who the CRM says the signed-in user is.
    /// </summary>
    public class ALVORIAWhoAmIResponse
    {
        public Guid UserId { get; set; }
        public Guid Id => UserId;
        public Guid BusinessUnitId { get; set; }
        public Guid OrganizationId { get; set; }
    }
}
