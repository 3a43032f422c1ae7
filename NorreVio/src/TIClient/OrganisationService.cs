using ALVORIA.CrmDataProvider;
using NorreVio.Controller;

namespace TIClient
{
    /// <summary>The program's connection to the CRM organisation service.</summary>
    internal sealed class OrganisationService
    {
        public static OrganisationService Instance { get; } = new OrganisationService();

        public ManagedConnection ManagedConnection => UIController.Instance.ManagedConnection;
    }
}
