using System.Collections.Generic;
using Shared.Storage.Timelines.ChangeLogs.Schema;

namespace Shared.Storage.Timelines.ChangeLogs
{
    /// <summary>
    /// One change of a change log: it writes the entity of its type with its values. Id and
    /// Version are the change's number in the log; Revision is the entity's, 1 for an entity
    /// written for the first time.
    /// </summary>
    public class Change
    {
        public Change(RandomSequence sequence, string entityType, int id, EntityValues values)
        {
            Sequence = sequence;
            EntityType = entityType;
            Id = id;
            Version = id;
            Revision = 1;
            Values = values;
        }

        public int Id { get; }

        public int Version { get; }

        public int Revision { get; }

        public RandomSequence Sequence { get; }

        public string EntityType { get; }

        public EntityValues Values { get; }

        /// <summary>
        /// A change that writes an event of the timeline, such as an activity.
        /// </summary>
        public class EventChange : Change
        {
            public EventChange(RandomSequence sequence, string entityType, int id, EntityValues values)
                : base(sequence, entityType, id, values)
            {
            }
        }

        public class TimelineEventChange : Change
        {
            public TimelineEventChange(RandomSequence sequence, string entityType, int id, EntityValues values)
                : base(sequence, entityType, id, values)
            {
            }
        }

        public class TimelineEventArchived : Change
        {
            public TimelineEventArchived(RandomSequence sequence, string entityType, int id, EntityValues values)
                : base(sequence, entityType, id, values)
            {
            }
        }
    }

    /// <summary>
    /// An entity's values by property name.
    /// </summary>
    public class EntityValues : Dictionary<string, object>
    {
        /// <summary>
        /// The type's default for a property that has no value.
        /// </summary>
        public T GetValue<T>(string propertyName)
        {
            return TryGetValue(propertyName, out var value) ? (T)value : default(T);
        }
    }

    public static class ChangeLogCreator
    {
        /// <summary>
        /// Activities are events of the timeline; folders, groups and group lists are plain
        /// changes.
        /// </summary>
        public static Change CreateChange(RandomSequence sequence, string entityType, int id, EntityValues values)
        {
            return entityType == EntityTypes.Activity
                ? new Change.EventChange(sequence, entityType, id, values)
                : new Change(sequence, entityType, id, values);
        }
    }
}
