/*
 * Carries one project's daily FreshBooks entries. The parameterless constructor leaves every
 * property at its default, and the other turns raw column values into strings.
 */
using System;
using Oblatix.ManicTime.Shared.Database;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks
{
    /// <summary>
    /// The FreshBooks plug-in's daily time entries of one project.
    /// </summary>
    public class SourceFreshBooksDailyTimeEntryPerProjectDocument
    {
        public SourceFreshBooksDailyTimeEntryPerProjectDocument()
        {
        }

        /// <summary>
        /// Only the identifier and the cache are taken here, and Created and Modified are set
        /// separately.
        /// </summary>
        public SourceFreshBooksDailyTimeEntryPerProjectDocument(object timelineIdentifier, object cache)
        {
            TimelineIdentifier = timelineIdentifier.GetAsString();
            Cache = cache.GetAsString();
        }

        public string TimelineIdentifier { get; set; }
        public string Cache { get; set; }
        public DateTime Created { get; set; }
        public DateTime Modified { get; set; }
    }
}
