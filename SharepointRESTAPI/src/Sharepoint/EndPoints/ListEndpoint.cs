/*
 * Builds the query strings and request bodies for the site's lists. The constructor records in
 * ColumnMap the value type of each eColumns entry, and the FilteredQuery overloads hand their
 * filters on to the base class. The static payload methods serialize anonymous objects with
 * Newtonsoft.Json, each tagged with its SP type in __metadata.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SharepointRESTAPI.Sharepoint.Filter;

namespace SharepointRESTAPI.Sharepoint.EndPoints
{
    /// <summary>
    /// Endpoint rooted at "Lists": the site's lists, filtered and selected on eColumns, and the
    /// bodies that create a list or a field.
    /// </summary>
    public class ListEndpoint : EndPointBase
    {
        public enum eColumns { Id, Title, Description, EntityTypeName, BaseTemplate, Hidden, EnableVersioning, ForceCheckout, ItemCount }

        /// <summary>
        /// Values are the service's field type kinds.
        /// </summary>
        public enum eFieldTypes { Text = 2, Note = 3, DateTime = 4, Boolean = 8, Number = 9, User = 20 }

        public enum ListTemplateType { GenericList = 100, DocumentLibrary = 101 }

        public ListEndpoint(SharepointBase inSPBase) : this("Lists", inSPBase) { }

        /// <summary>
        /// This constructor is protected so that a derived endpoint can use another endpoint name
        /// and keep these columns; the public constructor passes "Lists".
        /// </summary>
        protected ListEndpoint(string inEndpointName, SharepointBase inSPBase) : base(inEndpointName, inSPBase)
        {
            ColumnMap.Add(eColumns.Id, typeof(Guid));
            ColumnMap.Add(eColumns.Title, typeof(string));
            ColumnMap.Add(eColumns.Description, typeof(string));
            ColumnMap.Add(eColumns.EntityTypeName, typeof(string));
            ColumnMap.Add(eColumns.BaseTemplate, typeof(int));
            ColumnMap.Add(eColumns.Hidden, typeof(bool));
            ColumnMap.Add(eColumns.EnableVersioning, typeof(bool));
            ColumnMap.Add(eColumns.ForceCheckout, typeof(bool));
            ColumnMap.Add(eColumns.ItemCount, typeof(int));
        }

        protected override List<string> SelectColumns { get { return null; } }

        public virtual string FilteredQuery(List<ListEndpointFilter> inFilter = null, FilterItemBase.eFilterConcatinator eFilterOperator = FilterItemBase.eFilterConcatinator.or)
        {
            return base.FilteredQuery(null, inFilter, true, true, eFilterOperator);
        }

        /// <summary>
        /// This overload builds the filter from one column and one value, naming ListEndpointFilter
        /// as the filter type. The other overload takes filters that are already built.
        /// </summary>
        public virtual string FilteredQuery(Enum inFilterColumn, object inValue, FilterItemBase.eFilterConcatinator eFilterOperator = FilterItemBase.eFilterConcatinator.or)
        {
            return FilteredQuery(null, typeof(ListEndpointFilter), inFilterColumn, inValue, true, true, eFilterOperator);
        }

        /// <summary>
        /// Properties are written in declared order, so ("Docs", "d", DocumentLibrary) gives
        /// {"__metadata":{"type":"SP.List"},"AllowContentTypes":true,"BaseTemplate":101,"ContentTypesEnabled":true,"Description":"d","Title":"Docs"}.
        /// </summary>
        public static string CreateListPayLoad(string inListTitle, string inDescription, ListTemplateType inListType)
        {
            return JsonConvert.SerializeObject(new { __metadata = new { type = "SP.List" }, AllowContentTypes = true, BaseTemplate = (int)inListType, ContentTypesEnabled = true, Description = inDescription, Title = inListTitle });
        }

        /// <summary>
        /// Title falls back to the internal name when it is null. For example, ("Code", Text, null,
        /// 50) gives FieldTypeKind 2, InternalName and Title "Code", and MaxLength 50.
        /// </summary>
        public static string CreateAttributePayLoad(string inFieldInternalName, eFieldTypes inFieldType, string inFieldTitle, int inMaxFieldLength)
        {
            return JsonConvert.SerializeObject(new { __metadata = new { type = "SP.Field" }, FieldTypeKind = (int)inFieldType, InternalName = inFieldInternalName, Title = inFieldTitle ?? inFieldInternalName, MaxLength = inMaxFieldLength });
        }
    }
}
