/*
 * A filter entry keyed to SiteUsersEndpoint column values. It passes the column and value straight
 * to FilterItemBase.
 */
using SharepointRESTAPI.Sharepoint.Filter;

namespace SharepointRESTAPI.Sharepoint.EndPoints
{
    public class SiteUsersEndpointFilter : FilterItemBase
    {
        public SiteUsersEndpointFilter(SiteUsersEndpoint.eColumns inFilterColumn, object inFilterValue) : base(inFilterColumn, inFilterValue)
        {

        }
    }
}
