using System.Collections.Generic;
using System.Linq;

namespace Shared.Storage.Timelines.ChangeLogs.Schema
{
    public static class EntityTypes
    {
        public const string Activity = "Activity";
        public const string GroupList = "GroupList";
        public const string Folder = "Folder";
        public const string Group = "Group";
    }

    /// <summary>
    /// The property whose value keys an entity of a type.
    /// </summary>
    public class ChangeLogEntityKey
    {
        public ChangeLogEntityKey(string propertyName)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; }
    }

    /// <summary>
    /// The shape of a timeline's change log, named after the timeline's type. Folders and groups
    /// are keyed by their Key, group lists by the change ids of their groups; activities have no
    /// key.
    /// </summary>
    public class ChangeLogSchema
    {
        private static readonly Dictionary<string, ChangeLogEntityKey> Keys = new Dictionary<string, ChangeLogEntityKey>
        {
            { EntityTypes.Folder, new ChangeLogEntityKey("Key") },
            { EntityTypes.Group, new ChangeLogEntityKey("Key") },
            { EntityTypes.GroupList, new ChangeLogEntityKey("GroupIds") },
        };

        public ChangeLogSchema(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>
        /// Null for a type that has no key.
        /// </summary>
        public ChangeLogEntityKey GetKey(string entityType)
        {
            return Keys.TryGetValue(entityType, out var key) ? key : null;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public static class ChangeLogSchemas
    {
        public static readonly ChangeLogSchema Application = new ChangeLogSchema("Application");
        public static readonly ChangeLogSchema ComputerUsage = new ChangeLogSchema("ComputerUsage");
        public static readonly ChangeLogSchema Document = new ChangeLogSchema("Document");

        /// <summary>
        /// The schema of that name; a timeline of any other type gets a schema of its own name.
        /// </summary>
        public static ChangeLogSchema Get(string name)
        {
            return new[] { Application, ComputerUsage, Document }.FirstOrDefault(x => x.Name == name) ?? new ChangeLogSchema(name);
        }
    }
}
