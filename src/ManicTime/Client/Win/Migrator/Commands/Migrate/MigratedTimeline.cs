namespace ManicTime.Client.Win.Migrator.Commands.Migrate
{
    /// <summary>
    /// A timeline as the timesheets refer to it: Id is its change log's id, Key its view timeline's
    /// key, Name the source timeline's name and TypeName its schema name.
    /// </summary>
    public class MigratedTimeline
    {
        public MigratedTimeline(string id, string key, string name, string typeName)
        {
            Id = id;
            Key = key;
            Name = name;
            TypeName = typeName;
        }

        public string Id { get; }

        public string Key { get; }

        public string Name { get; }

        public string TypeName { get; }
    }
}
