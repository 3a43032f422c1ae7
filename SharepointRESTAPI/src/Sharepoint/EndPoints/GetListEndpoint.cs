/*
 * Queries a list that is addressed by path through the "GetList('{0}')" template. Each usable
 * overload puts the path into the template as its first argument. Each overload also passes its
 * filters and both flags as true to the base builder. The inherited overloads without a path are
 * marked obsolete here and return null.
 */
using System;
using System.Collections.Generic;
using SharepointRESTAPI.Sharepoint.Filter;

namespace SharepointRESTAPI.Sharepoint.EndPoints
{
    public class GetListEndpoint : ListEndpoint
    {
        public GetListEndpoint(SharepointBase inSPBase)
            : base("GetList('{0}')", inSPBase)
        {

        }

        public virtual string FilteredQuery(string inPath, List<ListEndpointFilter> inFilter, FilterItemBase.eFilterConcatinator eFilterOperator = FilterItemBase.eFilterConcatinator.or)
        {
            // The supplied filters are joined with eFilterOperator, which defaults to or.
            return base.FilteredQuery(new object[] { inPath }, inFilter, true, true, eFilterOperator);
        }

        public virtual string FilteredQuery(string inPath, Enum inFilterColumn, object inValue, FilterItemBase.eFilterConcatinator eFilterOperator = FilterItemBase.eFilterConcatinator.or)
        {
            // Builds a single ListEndpointFilter from one column and value before the base builds
            // the query.
            return FilteredQuery(new object[] { inPath }, typeof(ListEndpointFilter), inFilterColumn, inValue, true, true, eFilterOperator);
        }


        /// <summary>
        /// Returns null instead of a query, because the template cannot be filled without a path.
        /// Call an overload that takes inPath.
        /// </summary>
        [Obsolete("This service endpoint requires inPath parameters")]
        public override string FilteredQuery(List<ListEndpointFilter> inFilter, FilterItemBase.eFilterConcatinator eFilterOperator = FilterItemBase.eFilterConcatinator.or)
        {
            return null;
        }

        [Obsolete("This service endpoint requires inPath parameters")]
        public override string FilteredQuery(Enum inFilterColumn, object inValue, FilterItemBase.eFilterConcatinator eFilterOperator = FilterItemBase.eFilterConcatinator.or)
        {
            return null;
        }
    }
}
