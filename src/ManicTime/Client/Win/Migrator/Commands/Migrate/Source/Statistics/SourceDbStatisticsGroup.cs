/*
 * Holds one group's statistics for one day and tag expression, with colour and flags as stored.
 */
using System;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics
{
    /// <summary>
    /// One day's statistics of a group.
    /// </summary>
    public class SourceDbStatisticsGroup
    {
        public string TagsExpression { get; set; }
        public DateTime Date { get; set; }
        public string AppIdAndBaseId { get; set; }
        public string GroupGuid { get; set; }
        public int Tags { get; set; }
        public string Color { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// It is kept as the stored integer, not as a bool.
        /// </summary>
        public int ConsideredStampedForTag { get; set; }
    }
}
