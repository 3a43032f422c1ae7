/*
 * A filter entry keyed to ListEndpoint column values. It hands the column and value to
 * FilterItemBase unchanged.
 */
using SharepointRESTAPI.Sharepoint.Filter;

namespace SharepointRESTAPI.Sharepoint.EndPoints
{
    public class ListEndpointFilter : FilterItemBase
    {
        public ListEndpointFilter(ListEndpoint.eColumns inFilterColumn, object inFilterValue) : base(inFilterColumn, inFilterValue)
        {

        }
    }
}
