/*
 * Holds one attribute value of a CRM search hit together with the entity it belongs to, so a
 * result list can show, sort and link each value. Objects are built either empty and filled
 * property by property, or at once through the eight-argument constructor.
 */
using System;

namespace NorreVio.Models
{
    /// <summary>Where a name list entry of a search hit comes from.</summary>
    public enum NameListEntrySuppliers
    {
        SearchValue
    }

    /// <summary>One value of a search hit, shown in the result list.</summary>
    public class NameListEntry
    {
        public NameListEntry()
        {
        }

        public NameListEntry(string attribute, string displayName, string value, string entityType,
            NameListEntrySuppliers nameListEntryOrigin, Guid entityId, bool sortBy, int crmEntityPk)
        {
            Attribute = attribute;
            DisplayName = displayName;
            Value = value;
            EntityType = entityType;
            NameListEntryOrigin = nameListEntryOrigin;
            // The entityId parameter is stored in EntityIdentifier, the only argument whose
            // property name differs from it.
            EntityIdentifier = entityId;
            SortBy = sortBy;
            CrmEntityPk = crmEntityPk;
        }

        public string Attribute { get; set; }
        public string DisplayName { get; set; }
        public string Value { get; set; }
        public string EntityType { get; set; }
        public NameListEntrySuppliers NameListEntryOrigin { get; set; }
        public Guid EntityIdentifier { get; set; }
        public bool SortBy { get; set; }
        public int CrmEntityPk { get; set; }
    }
}
