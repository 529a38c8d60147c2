/*
 * Converts tag source instances and their cached tag combinations, read from a source database,
 * into target migration documents. Instance documents are streamed from the reader and passed
 * through virtual-unassigned handling, which may rewrite or drop them, before each is converted
 * and paired with its source DocumentId. Cache documents are matched to a map keyed by source
 * instance id and converted into tag combination lists that carry the mapped value as their id.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource;
using Newtonsoft.Json;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource
{
    public static class TagSourceHelper
    {
        /// <summary>
        /// Each result pairs the source DocumentId with its converted document, and instances
        /// dropped by virtual-unassigned handling produce no pair.
        /// </summary>
        public static Tuple<int, TagSourceInstanceDocument>[] CreateTagSourceInstanceDocuments(SourceDatabaseReader sourceDatabaseReader, MigrationInfo migrationInfo, CancellationToken cancellationToken)
        {
            return sourceDatabaseReader
                .ReadAllTagSourceInstanceDocuments(cancellationToken)
                .HandleVirtualUnassigned(sourceDatabaseReader, migrationInfo, cancellationToken)
                .Select(x => new Tuple<int, TagSourceInstanceDocument>(x.DocumentId, CreateTagSourceInstanceDocument(x)))
                .ToArray();
        }
        
        public static TagCombinationListDto[] CreateTagSourceInstanceCacheDocuments(SourceDatabaseReader sourceDatabaseReader, Dictionary<int, int> migratedTagSourceInstanceIdMap, CancellationToken cancellationToken)
        {
            // Reading all cache documents into an array once means each map entry searches memory
            // instead of querying the reader again.
            var tagSourceInstanceCacheDocuments = sourceDatabaseReader.ReadAllTagSourceInstanceCacheDocuments(cancellationToken).ToArray();
            return migratedTagSourceInstanceIdMap
                .Select(x =>
                {
                    // Linear search where the first match wins; an instance with no cache document
                    // gives null, which CreateTagCombination passes through and the Where below
                    // removes.
                    var tagSourceInstanceCacheDocument = tagSourceInstanceCacheDocuments.FirstOrDefault(e => e.TagSourceInstanceId == x.Key);
                    return tagSourceInstanceCacheDocument.CreateTagCombination(x.Value);
                })
                .Where(x => x != null)
                .ToArray();
        }

        /// <summary>
        /// Lazy iterator, so the reader calls for v2 items run only when the caller enumerates,
        /// here inside ToArray; a null from either update method drops that item.
        /// </summary>
        private static IEnumerable<SourceTagSourceInstanceDocument> HandleVirtualUnassigned(this IEnumerable<SourceTagSourceInstanceDocument> collection, SourceDatabaseReader sourceDatabaseReader, MigrationInfo migrationInfo, CancellationToken cancellationToken)
        {
            foreach (var item in collection)
            {
                var type = item.ServiceProviderId;
                SourceTagSourceInstanceDocument result;
                if (type == "VirtualUnassigned-v1")
                {
                    result = item.VirtualUnassignedV1_UpdateSettings(migrationInfo);
                }
                else if(type == "VirtualUnassigned-v2")
                {
                    result = item.VirtualUnassignedV2_UpdateSettings(sourceDatabaseReader, cancellationToken);
                }
                else
                    result = item;

                if (result == null)
                    continue;

                yield return result;
            }
        }

        private static TagSourceInstanceDocument CreateTagSourceInstanceDocument(SourceTagSourceInstanceDocument source)
        {
            var result = new TagSourceInstanceDocument
            {
                Type = source.ServiceProviderId,
                Name = source.Name,
                Created = source.Created,
                Modified = source.Modified
            };
            // A null SerializedSettings is passed as an empty string because Json.NET throws on a
            // null string argument.
            result.Settings = JsonConvert.DeserializeObject<ExpandoObject>(source.SerializedSettings ?? string.Empty, JsonSettingsProvider.GetSettings());
            return result;
        }

        private static TagCombinationListDto CreateTagCombination(this SourceTagSourceInstanceCacheDocument source, int id)
        {
            // Being an extension method, this can be called on a null source and returns null.
            if (source == null)
                return null;

            var result = new TagCombinationListDto();
            // The id is the mapped value passed in, not an id taken from the source cache
            // document.
            result.SetId(id);
            result.AssignTagCombinations(source.ParsedData.Select(x => new TagCombinationDto
            {
                TagId = x.TagId,
                TagValue = x.TagValue
            }).ToArray());

            result.SetModified(source.ParsedLastModified);
            return result;
        }
    }
}
