using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Shared.Storage.DocumentDb
{
    public static class DocumentConfiguration
    {
        public static DocumentConfiguration<T> Create<T>()
        {
            return new DocumentConfiguration<T>();
        }
    }

    /// <summary>
    /// How documents of a type are stored: their name (the type's name unless WithName gives
    /// another), key, partition, the values they are always queryable by, and the handlers run
    /// before each save. The meaning of the flags that UsesKeyProperty and AlwaysQueryableBy take
    /// is not known; they are not used.
    /// </summary>
    public class DocumentConfiguration<T>
    {
        private readonly Dictionary<string, Func<T, object>> queryableValues = new Dictionary<string, Func<T, object>>();
        private readonly List<Func<T, DocumentMetadata, T>> beforeSaveHandlers = new List<Func<T, DocumentMetadata, T>>();
        private Func<T, int> key = x => 0;
        private Func<T, string> groupKey = x => null;
        private Func<string, string> normalizeGroupKey = x => x;

        internal string Name { get; private set; } = typeof(T).Name;

        public DocumentConfiguration<T> WithName(string name)
        {
            Name = name;
            return this;
        }

        /// <summary>
        /// A key property that is not zero gives the document's key; zero leaves the key to the
        /// sequence.
        /// </summary>
        public DocumentConfiguration<T> UsesKeyProperty(Expression<Func<T, int>> property, bool flag)
        {
            key = property.Compile();
            return this;
        }

        public DocumentConfiguration<T> UsesGroupKey(Expression<Func<T, string>> property, Func<string, string> normalize)
        {
            groupKey = property.Compile();
            normalizeGroupKey = normalize;
            return this;
        }

        public DocumentConfiguration<T> AlwaysQueryableBy<TValue>(Expression<Func<T, TValue>> property, bool flag = default)
        {
            var read = property.Compile();
            queryableValues[((MemberExpression)property.Body).Member.Name] = x => read(x);
            return this;
        }

        /// <summary>
        /// The handlers run in the order added, each on what the one before returned.
        /// </summary>
        public DocumentConfiguration<T> AddBeforeSaveHandler(Func<T, DocumentMetadata, T> handler)
        {
            beforeSaveHandlers.Add(handler);
            return this;
        }

        internal int GetKey(T document) => key(document);

        internal string GetGroupKey(T document) => normalizeGroupKey(groupKey(document));

        internal string NormalizeGroupKey(string value) => normalizeGroupKey(value);

        internal Dictionary<string, object> GetQueryValues(T document) => queryableValues.ToDictionary(x => x.Key, x => x.Value(document));

        internal T BeforeSave(T document, DocumentMetadata metadata) => beforeSaveHandlers.Aggregate(document, (x, handler) => handler(x, metadata));
    }

    /// <summary>
    /// What a save gives a document's before-save handlers: its key, its timestamp and the time it
    /// is stored.
    /// </summary>
    public class DocumentMetadata
    {
        public DocumentMetadata(int key, string timestamp, DateTime storageTimeUtc)
        {
            Key = key;
            Timestamp = timestamp;
            StorageTimeUtc = storageTimeUtc;
        }

        public int Key { get; }

        public string Timestamp { get; }

        public DateTime StorageTimeUtc { get; }
    }

    /// <summary>
    /// Which documents GetAsync gives: All, or those of the partitions named.
    /// </summary>
    public class DocumentQuery
    {
        private DocumentQuery(string[] partitions)
        {
            Partitions = partitions;
        }

        public static DocumentQuery All => new DocumentQuery(null);

        public string[] Partitions { get; }

        public DocumentQuery ForPartitions(params string[] partitions)
        {
            return new DocumentQuery(partitions);
        }
    }
}
