/*
 * Base for endpoint classes that turn a URL template plus OData $select and $filter options into a
 * request URI under the site's web prefix. Subclasses pass the template and the owning
 * SharepointBase to the constructor and fill ColumnMap with column enums and their value types.
 * They may also add extra select columns. FilteredQuery formats the template, builds the filter
 * from FilterItemBase items and the select from ColumnMap, and joins them as the query string.
 * ColumnMap feeds both parts: its keys name the selected columns, and its types decide whether
 * filter values are quoted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using SharepointRESTAPI;

namespace SharepointRESTAPI
{
    using Sharepoint.Filter;
    using Sharepoint.EndPoints;

    namespace Sharepoint.EndPoints
    {
        public abstract class EndPointBase
        {
            protected Dictionary<Enum, Type> ColumnMap = new Dictionary<Enum, Type>();

            protected abstract List<string> SelectColumns { get; }

            protected EndPointBase(string inEndpointName, SharepointBase inParent)
            {
                this.inEndpointName = inEndpointName;
                this._sharepointBase = inParent;
            }

            protected SharepointBase _sharepointBase
            {
                get;
                set;
            }

            private readonly string inEndpointName;

            protected string SelectExpression
            {
                get
                {
                    // With AllColumns set, no $select is added at all.
                    if (AllColumns) return string.Empty;
                    string ret = string.Empty;
                    // The ColumnMap part is built once and cached. Keys added to ColumnMap after
                    // the first read are not picked up. An empty map leaves the cache null, so it
                    // is rebuilt on each read.
                    if (this.SelectColumnsJoin == null)
                    {
                        foreach (Enum enumAsKey in this.ColumnMap.Keys) this.SelectColumnsJoin = SelectColumnsJoin + enumAsKey.ToString() + ",";

                    }
                    ret += SelectColumnsJoin;
                    if (SelectColumns != null) foreach (string select in SelectColumns) ret = ret + select + ",";
                    // Example: ColumnMap keys Id and Title plus SelectColumns {"Author"} give
                    // "Id,Title,Author" once the trailing comma is trimmed.
                    return ret.TrimEnd(new char[] { ',' });
                }
            }

            private string SelectColumnsJoin;

            public bool AllColumns { get; set; }

            private string _Endpoint()
            {
                return this.inEndpointName;
            }
            private string _Endpoint(object[] inEndpointParameters)
            {
                // Template placeholders are filled from the parameters by position. With null
                // parameters the template is used unformatted.
                if ( inEndpointParameters != null ) return Tools.ConcatinateUri(_sharepointBase._absoluteWebUriPrefix, string.Format(_Endpoint(), inEndpointParameters) );
                else return Tools.ConcatinateUri(_sharepointBase._absoluteWebUriPrefix, _Endpoint());
            }

            #region The Filter-Workers


            protected string FilteredQuery(object[] inEndpointParameters, Type inFilterItemType, Enum inFilterColumn, object inValue, bool supportsSelect = true, bool supportFilter = true, FilterItemBase.eFilterConcatinator eFilterOperator = FilterItemBase.eFilterConcatinator.or)
            {
                // Creates a single filter item of inFilterItemType through its (Enum, object)
                // constructor, and a null column means no filter. The type must derive from
                // FilterItemBase and have that constructor, or the creation or the cast throws.
                return this.FilteredQuery(inEndpointParameters, inFilterColumn != null ? new List<FilterItemBase>() { (FilterItemBase)Activator.CreateInstance(inFilterItemType, new object[] { inFilterColumn, inValue }) } : null, supportsSelect, supportFilter, eFilterOperator);
            }
            protected string FilteredQuery(object[] inEndpointParameters, IEnumerable<FilterItemBase> inFilters, bool supportsSelect = true, bool supportsFilter = true, FilterItemBase.eFilterConcatinator eFilterOperator = FilterItemBase.eFilterConcatinator.or)
            {

                string filter = supportsFilter ?
                    CreateFilter(inFilters, eFilterOperator) :
                    null;
                string select = supportsSelect ? _SelectQuery() : null;
                // When neither part yields text, the plain endpoint is returned without a '?'.
                if (!string.IsNullOrWhiteSpace(filter) || !string.IsNullOrWhiteSpace(select))
                {
                    string endPointURI = _Endpoint(inEndpointParameters);
                    // Filter and select are joined with "&" when both are present.
                    string amp = !string.IsNullOrEmpty(filter) && !string.IsNullOrEmpty(select) ? "&" : string.Empty;
                    // If the endpoint already carries a query, the options follow it directly.
                    // Example: "$filter=Id eq 5" and "$select=Id,Title" give endpoint?$filter=Id
                    // eq 5&$select=Id,Title.
                    if (endPointURI.Contains("?")) return endPointURI + filter + amp + select;
                    return endPointURI + "?" + filter + amp + select;
                }
                else return _Endpoint(inEndpointParameters);
            }
            private string _SelectQuery()
            {
                var selectExpression = SelectExpression;
                if (!string.IsNullOrEmpty(selectExpression)) return "$select=" + selectExpression;
                return string.Empty;
            }


            protected string CreateFilter(IEnumerable<FilterItemBase> inFilters, FilterItemBase.eFilterConcatinator eFilterConcat = FilterItemBase.eFilterConcatinator.or)
            {
                // Returns empty for a null or empty sequence, or one whose first item is null.
                if (inFilters?.FirstOrDefault() == null) return string.Empty;

                StringBuilder LSB = new StringBuilder(@"$filter=");
                bool LFirst = false;
                foreach (var LFilter in inFilters)
                {
                    // Every item after the first is preceded by the joiner, so two int items give
                    // "$filter=Id eq 1 or Id eq 2".
                    if (LFirst) LSB.Append(" " + eFilterConcat.ToString() + " ");
                    // Items whose column is missing from ColumnMap add no expression. The mapped
                    // type decides quoting, so a string column yields Title eq 'x'.
                    if (this.ColumnMap.ContainsKey(LFilter.EnumValue)) LSB.Append(LFilter.ToFilterExpression(this.ColumnMap[LFilter.EnumValue]));
                    LFirst = true;
                }

                return LSB.ToString();
            }

            #endregion

            #region Managed context-API

            public static KeyValuePair<Enum, object> KVPOf( Enum inKey, object inValue ) { return new KeyValuePair<Enum, object>( inKey, inValue ); }

            #endregion

        }
    }
}
