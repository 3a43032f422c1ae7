using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;

namespace ALVORIA.CrmDataProvider.MetaData
{
    /// <summary>
    /// Reads the metadata of the connected organisation once and keeps it until the connection is
    /// reset.
    /// </summary>
    public class MetaDataManager
    {
        public static MetaDataManager Instance { get; } = new MetaDataManager();

        private readonly Dictionary<Guid, MetaDataCollection> collections = new Dictionary<Guid, MetaDataCollection>();

        /// <summary>
        /// When set, entities are read without their attributes, which are fetched when asked for.
        /// </summary>
        public bool LoadOnDemandRequired { get; set; }

        /// <summary>
        /// The metadata of an organisation (by default the connected one); refresh reads it anew.
        /// </summary>
        public MetaDataCollection GetMetaData(ManagedConnection connection, bool refresh = false, bool withAttributes = false, Guid? organizationId = null)
        {
            var organization = organizationId ?? connection.CrmCommunicator.GetCurrentCrmUser().OrganizationId;
            lock (collections)
            {
                if (!refresh && collections.TryGetValue(organization, out var known)) return known;
            }
            var filters = withAttributes || !LoadOnDemandRequired ? EntityFilters.Entity | EntityFilters.Attributes : EntityFilters.Entity;
            var response = (RetrieveAllEntitiesResponse)connection.CrmCommunicator.Execute(new RetrieveAllEntitiesRequest { EntityFilters = filters, RetrieveAsIfPublished = true });
            var collection = new MetaDataCollection(connection, response.EntityMetadata);
            lock (collections)
                collections[organization] = collection;
            return collection;
        }

        /// <summary>
        /// As GetMetaData; with useCache the entities (without attributes) are also kept in
        /// cacheFile for the next start and read from there while it belongs to the organisation.
        /// </summary>
        public MetaDataCollection GetMetaDataReadAll(ManagedConnection connection, string cacheFile, bool useCache, bool refresh, bool withAttributes)
        {
            var organization = connection.CrmCommunicator.GetCurrentCrmUser().OrganizationId;
            lock (collections)
            {
                if (!refresh && collections.TryGetValue(organization, out var known)) return known;
            }
            var serializer = new DataContractSerializer(typeof(KeyValuePair<Guid, EntityMetadata[]>));
            if (useCache && !refresh && !withAttributes && File.Exists(cacheFile))
            {
                try
                {
                    using (var stream = File.OpenRead(cacheFile))
                    {
                        var cached = (KeyValuePair<Guid, EntityMetadata[]>)serializer.ReadObject(stream);
                        if (cached.Key == organization)
                        {
                            var collection = new MetaDataCollection(connection, cached.Value);
                            lock (collections)
                                collections[organization] = collection;
                            return collection;
                        }
                    }
                }
                catch (Exception e) when (!(e is OutOfMemoryException))
                {
                    connection.DebugMsg("Metadata cache not read: " + e.Message);
                }
            }
            var read = GetMetaData(connection, refresh, withAttributes, organization);
            if (useCache && !withAttributes && !string.IsNullOrEmpty(cacheFile))
            {
                try
                {
                    using (var stream = File.Create(cacheFile))
                        serializer.WriteObject(stream, new KeyValuePair<Guid, EntityMetadata[]>(organization, read.Entities.ToArray()));
                }
                catch (Exception e) when (!(e is OutOfMemoryException))
                {
                    connection.DebugMsg("Metadata cache not written: " + e.Message);
                }
            }
            return read;
        }

        /// <summary>
        /// Forgets what was read (the connection was reset).
        /// </summary>
        public void Clear()
        {
            lock (collections)
                collections.Clear();
        }
    }
}
