/*
 * Carries one timeline share of a source server. The two-argument constructor converts the raw
 * timeline id to an int and the data to a string, and leaves the rest at defaults.
 */
using System;
using Oblatix.ManicTime.Shared.Database;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Server
{
    /// <summary>
    /// A timeline shared through a server.
    /// </summary>
    public class SourceTimelineShare
    {
        public SourceTimelineShare()
        {
        }

        public SourceTimelineShare(object timelineId, object data)
        {
            TimelineId = timelineId.GetAsInt();
            Data = data.GetAsString();
        }

        public int ServerId { get; set; }
        public string TimelineKey { get; set; }
        public int TimelineShareId { get; set; }
        public int TimelineId { get; set; }
        public string Data { get; set; }
        public string SharedWithEmail { get; set; }
        /// <summary>
        /// Sharer, creation time and viewing time may each be absent.
        /// </summary>
        public int? SharerUserId { get; set; }
        public DateTime? CreatedOn { get; set; }
        public DateTime? ViewedOn { get; set; }
    }
}
