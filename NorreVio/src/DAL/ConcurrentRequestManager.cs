/*
 * Wraps two CRM reads in requester objects that run synchronously on the caller's thread and hand
 * the result to subscribers through an event instead of returning it. One requester loads the
 * organisation metadata; the other runs a list of queries in order. A caller creates a requester,
 * subscribes and then calls SendSyncRequest, since a handler added later misses the result.
 */
using System;
using System.Collections.Generic;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.MetaData;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;

namespace NorreVio.DAL
{
    /// <summary>
    /// CRM requests whose answer is handed to an event: the metadata of the organisation and the
    /// results of a batch of queries.
    /// </summary>
    internal static class ConcurrentRequestManager
    {
        internal sealed class EntityMetadataEventArgs : EventArgs
        {
            public MetaDataCollection Metadata;
        }

        internal sealed class RetrieveMultipleEventArgs : EventArgs
        {
            public List<EntityCollection> Results;
        }

        internal sealed class EntityMetadataRequester
        {
            private readonly ManagedConnection _connection;

            public event EventHandler<EntityMetadataEventArgs> OnEntityMetadataReceived;

            public EntityMetadataRequester(ManagedConnection connection)
            {
                _connection = connection;
            }

            public void SendSyncRequest()
            {
                // If GetMetaData throws, no event is raised and the exception reaches the caller
                // of SendSyncRequest.
                var args = new EntityMetadataEventArgs { Metadata = MetaDataManager.Instance.GetMetaData(_connection, false, false, null) };
                // With no subscriber the metadata is still read and then discarded.
                OnEntityMetadataReceived?.Invoke(this, args);
            }
        }

        internal sealed class RetrieveMultipleRequester
        {
            private readonly QueryExpression[] _queries;
            private readonly ManagedConnection _connection;

            public event EventHandler<RetrieveMultipleEventArgs> OnRetrieveMultipleReceived;

            public RetrieveMultipleRequester(QueryExpression[] queries, ManagedConnection connection)
            {
                _queries = queries;
                _connection = connection;
            }

            public void SendSyncRequest()
            {
                var args = new RetrieveMultipleEventArgs { Results = new List<EntityCollection>() };
                // Results keep the order of the queries, so Results[i] answers _queries[i]; a
                // failing query throws before the event and the earlier results are dropped.
                foreach (QueryExpression query in _queries)
                    args.Results.Add(_connection.CrmCommunicator.RetrieveMultiple(query));
                OnRetrieveMultipleReceived?.Invoke(this, args);
            }
        }
    }
}
