using System;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics
{
    /// <summary>
    /// One day's summary of an application or tag expression.
    /// </summary>
    public class SourceDbStatistics
    {
        public string TagsExpression { get; set; }
        public DateTime Date { get; set; }
        public string Name { get; set; }
        public long Time { get; set; }
        public DateTime LastTime { get; set; }
        public string Description { get; set; }
        public int Count { get; set; }
    }
}
