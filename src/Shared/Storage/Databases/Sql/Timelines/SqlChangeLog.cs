/*
 * Converts a change log between its stored document and its in-memory form paired with its schema.
 * FromDto builds the ChangeLog from the document's fields and looks the schema up by its stored
 * name. ToDto writes back the schema's name and the raw value of each sequence, so a round trip
 * keeps an unset sequence null.
 */
using Shared.Storage.Databases.Sql.Timelines.Dto;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Schema;

namespace Shared.Storage.Databases.Sql.Timelines
{
    /// <summary>
    /// A change log stored in the SQL database, with the schema of its changes.
    /// </summary>
    public class SqlChangeLog
    {
        public SqlChangeLog(ChangeLog changeLog, ChangeLogSchema schema)
        {
            ChangeLog = changeLog;
            Schema = schema;
        }

        public ChangeLog ChangeLog { get; }

        public ChangeLogSchema Schema { get; }

        /// <summary>
        /// Null for no document.
        /// </summary>
        public static SqlChangeLog FromDto(ChangeLogDto dto)
        {
            return dto == null ? null : new SqlChangeLog(new ChangeLog(dto.Key, dto.Id, dto.ViewTimelineKey, ToSequence(dto.FirstSequence),
                ToSequence(dto.LastSequence), ToSequence(dto.ArchivedSequence), dto.LastChangeId), ChangeLogSchemas.Get(dto.SchemaName));
        }

        public ChangeLogDto ToDto()
        {
            return new ChangeLogDto
            {
                Key = ChangeLog.Key,
                Id = ChangeLog.Id,
                ViewTimelineKey = ChangeLog.ViewTimelineKey,
                SchemaName = Schema.Name,
                FirstSequence = ChangeLog.FirstSequence?.Value,
                LastSequence = ChangeLog.LastSequence?.Value,
                ArchivedSequence = ChangeLog.ArchivedSequence?.Value,
                LastChangeId = ChangeLog.LastChangeId
            };
        }

        private static RandomSequence ToSequence(long? value)
        {
            // A null stored sequence means none is set; a stored 42 becomes a RandomSequence of
            // 42, which ToDto reads back through Value.
            return value.HasValue ? new RandomSequence(value.Value) : null;
        }
    }
}
