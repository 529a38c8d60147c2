/*
 * Implements the document store over SqliteDocumentDatabaseProvider and SqliteSequence.
 * Configurations are kept per type. Saves resolve a key and metadata, run the handlers and write
 * one JSON row. Reads deserialize the JSON rows of a document name. The overrides without a
 * transaction pass null, so the providers use the shared connection. All work is synchronous, and
 * the returned tasks are already completed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Shared.Storage.Databases;
using Shared.Storage.Sqlite.DocumentDb;
using Shared.Storage.Sqlite.Sequences;

namespace Shared.Storage.DocumentDb
{
    /// <summary>
    /// Keeps the documents as JSON in the target database, within a transaction when one is given.
    /// A save takes the key (the key property when it is not zero, else the next value of the
    /// document name's sequence), runs the before-save handlers with it, then writes the handled
    /// document under its partition (the normalised group key).
    /// </summary>
    public class SqlDocumentDatabase : DocumentDatabase
    {
        private readonly SqliteDocumentDatabaseProvider provider;
        private readonly SqliteSequence sequence;
        /// <summary>
        /// Holds each DocumentConfiguration&lt;T&gt; boxed as object, keyed by typeof(T);
        /// GetConfiguration casts it back.
        /// </summary>
        private readonly Dictionary<Type, object> configurations = new Dictionary<Type, object>();

        public SqlDocumentDatabase(SqliteDocumentDatabaseProvider provider, SqliteSequence sequence)
        {
            this.provider = provider;
            this.sequence = sequence;
        }

        public override void Configure<T>(DocumentConfiguration<T> configuration)
        {
            configurations[typeof(T)] = configuration;
        }

        public override Task<T> CreateAsync<T>(T document, CancellationToken cancellationToken)
        {
            return CreateAsync(null, document, cancellationToken);
        }

        public override Task<T> UpdateAsync<T>(T document, CancellationToken cancellationToken)
        {
            return UpdateAsync(null, document, cancellationToken);
        }

        public Task<T> CreateAsync<T>(IDatabaseTransaction transaction, T document, CancellationToken cancellationToken)
        {
            return Task.FromResult(Save(transaction, document, false));
        }

        public Task<T> UpdateAsync<T>(IDatabaseTransaction transaction, T document, CancellationToken cancellationToken)
        {
            return Task.FromResult(Save(transaction, document, true));
        }

        public Task<IEnumerable<T>> GetAsync<T>(IDatabaseTransaction transaction, DocumentQuery query, CancellationToken cancellationToken)
        {
            var configuration = GetConfiguration<T>();
            // Partitions are normalised as GetGroupKey normalises them on save, so they match the
            // stored GroupKey; a null Partitions, as from DocumentQuery.All, reads every document
            // of the name.
            var documents = provider.Read(transaction, configuration.Name, query.Partitions?.Select(configuration.NormalizeGroupKey).ToArray());
            // Each row's Data is deserialized into T at once, in the key order the provider
            // returns.
            return Task.FromResult(documents.Select(x => JsonConvert.DeserializeObject<T>(x)).ToArray().AsEnumerable());
        }

        private T Save<T>(IDatabaseTransaction transaction, T document, bool replace)
        {
            var configuration = GetConfiguration<T>();
            var key = configuration.GetKey(document);
            var storageTimeUtc = DateTime.UtcNow;
            // A key of 0 from the key property, or from an unconfigured type whose key function
            // gives 0, draws the next sequence value for the document name, so the first save
            // under a new name gets key 1. The timestamp is the storage time's ticks written as
            // text.
            var metadata = new DocumentMetadata(key != 0 ? key : sequence.Next(transaction, configuration.Name), storageTimeUtc.Ticks.ToString(), storageTimeUtc);
            // Handlers run before the group key and query values are read, so their changes are
            // what gets stored.
            document = configuration.BeforeSave(document, metadata);
            provider.Write(transaction, new
            {
                configuration.Name,
                metadata.Key,
                GroupKey = configuration.GetGroupKey(document),
                metadata.Timestamp,
                metadata.StorageTimeUtc,
                QueryValues = JsonConvert.SerializeObject(configuration.GetQueryValues(document)),
                Data = JsonConvert.SerializeObject(document)
            }, replace);
            return document;
        }

        private DocumentConfiguration<T> GetConfiguration<T>()
        {
            // An unconfigured type gets a new default configuration on each call, and it is never
            // kept.
            return configurations.TryGetValue(typeof(T), out var configuration) ? (DocumentConfiguration<T>)configuration : DocumentConfiguration.Create<T>();
        }
    }
}
