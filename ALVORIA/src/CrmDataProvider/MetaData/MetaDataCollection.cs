using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;

namespace ALVORIA.CrmDataProvider.MetaData
{
    /// <summary>
    /// The entity metadata of one organisation. Read without attributes when loading on demand;
    /// the attributes of an entity are then fetched the first time they are asked for.
    /// </summary>
    public class MetaDataCollection
    {
        private readonly ManagedConnection connection;
        private readonly object sync = new object();

        public MetaDataCollection(ManagedConnection connection, IEnumerable<EntityMetadata> entities)
        {
            this.connection = connection;
            Entities = entities.ToList();
        }

        public List<EntityMetadata> Entities { get; private set; }

        public List<EntityMetadata> ActivityEntities => Entities.Where(e => e.IsActivity == true).ToList();

        public EntityMetadata this[string logicalName] =>
            Entities.FirstOrDefault(e => string.Equals(e.LogicalName, logicalName, StringComparison.OrdinalIgnoreCase));

        public int? GetEntityTypeCodeFromName(string logicalName) => this[logicalName]?.ObjectTypeCode;

        public string GetEntityNameByTypeCode(int objectTypeCode) => Entities.FirstOrDefault(e => e.ObjectTypeCode == objectTypeCode)?.LogicalName;

        /// <summary>
        /// The entity with its attributes and privileges (fetched if not yet read).
        /// </summary>
        public EntityMetadata GetCustomizeableEntity(string logicalName) => Load(logicalName, EntityFilters.All);

        public bool CheckAttributeExists(string logicalName, string attributeName) =>
            this[logicalName] != null && this[logicalName].AttributeOnDemand(this, attributeName) != null;

        /// <summary>
        /// The address, relative to the organisation, of the form of a record (a new one without id).
        /// </summary>
        public string GetRelativeEntityOpenUrlFromUrlList2011(string logicalName, Guid? id = null) =>
            "main.aspx?etn=" + logicalName + "&pagetype=entityrecord" + (id.HasValue && id.Value != Guid.Empty ? "&id=%7B" + id.Value.ToString().ToUpperInvariant() + "%7D" : string.Empty);

        public string GetRelativeEntityOpenUrlFromUrlList2011(int objectTypeCode, Guid? id = null) =>
            GetRelativeEntityOpenUrlFromUrlList2011(GetEntityNameByTypeCode(objectTypeCode), id);

        /// <summary>
        /// The entity as read with the given filters; read from the organisation when its
        /// attributes (or privileges) have not been read yet.
        /// </summary>
        internal EntityMetadata Load(string logicalName, EntityFilters filters)
        {
            var known = this[logicalName];
            var needsAttributes = (filters & EntityFilters.Attributes) != 0 && known?.Attributes == null;
            var needsPrivileges = (filters & EntityFilters.Privileges) != 0 && known?.Privileges == null;
            if (known != null && !needsAttributes && !needsPrivileges) return known;
            var response = (RetrieveEntityResponse)connection.CrmCommunicator.Execute(
                new RetrieveEntityRequest { LogicalName = logicalName, EntityFilters = filters | EntityFilters.Entity, RetrieveAsIfPublished = true });
            lock (sync)
            {
                var entities = Entities.Where(e => !ReferenceEquals(e, known)).ToList();
                entities.Add(response.EntityMetadata);
                Entities = entities;
            }
            return response.EntityMetadata;
        }
    }

    public static class UtilityMethods
    {
        /// <summary>
        /// The name under which the records of no app module are listed.
        /// </summary>
        public const string LocalAppName = "Local";
    }
}

/// <summary>
/// Attributes of an entity fetched when first asked for. In the global namespace, as callers use
/// them wherever they work with EntityMetadata.
/// </summary>
public static class EntityMetadataExtensions
{
    /// <summary>
    /// An attribute of the entity, its attributes fetched on first use; null if it has none such.
    /// </summary>
    public static AttributeMetadata AttributeOnDemand(this EntityMetadata entity, ALVORIA.CrmDataProvider.MetaData.MetaDataCollection collection, string attributeName, EntityFilters filters = EntityFilters.Attributes) =>
        entity.AttributesOnDemand(collection, filters).FirstOrDefault(a => string.Equals(a.LogicalName, attributeName, StringComparison.OrdinalIgnoreCase));

    public static AttributeMetadata[] AttributesOnDemand(this EntityMetadata entity, ALVORIA.CrmDataProvider.MetaData.MetaDataCollection collection, EntityFilters filters = EntityFilters.Attributes) =>
        (entity.Attributes != null ? entity : collection.Load(entity.LogicalName, filters | EntityFilters.Attributes)).Attributes ?? new AttributeMetadata[0];
}
