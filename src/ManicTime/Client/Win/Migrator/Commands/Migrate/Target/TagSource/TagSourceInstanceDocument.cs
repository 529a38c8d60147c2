using System;
using System.Dynamic;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource
{
    /// <summary>
    /// A tag source instance in the target format; Id is the key it is stored under.
    /// </summary>
    public class TagSourceInstanceDocument
    {
        public int Id { get; set; }

        public string Type { get; set; }

        public string Name { get; set; }

        public DateTime Created { get; set; }

        public DateTime Modified { get; set; }

        public ExpandoObject Settings { get; set; }
    }
}
