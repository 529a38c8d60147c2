/*
 * Plain data holder describing one timeline: its identity and key, schema names, display name and
 * order, source type and address, update interval, timestamps, and a free-form property bag. It
 * has no behaviour or validation; every member is an auto-property, so nulls and default values
 * stay exactly as callers set them.
 */
using System.Collections.Generic;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.OutlookCalendar;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.GoogleCalendar;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.Moves;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.ServerTimeline;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.SkypeCalls;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.ExchangeConversationHistoryCalls;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.ExchangeCalendar;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.AutoTagTimeline;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.OutlookCalendar;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.GoogleCalendar;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.Moves;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.ExchangeConversationHistoryCalls;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.ExchangeCalendar;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.AutoTagTimeline;
using ManicTime.Client.Win.Migrator.Infrastructure.Database;
using System;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core
{
	public class ViewTimeline
	{
		public int TimelineId { get; set; }

		public string TimelineKey { get; set; }

		public string SchemaName { get; set; }

		public string BaseSchemaName { get; set; }

		public string DisplayName { get; set; }

		/// <summary>
		/// DisplayOrder defaults to 0 until set, and nothing here keeps values unique across
		/// timelines.
		/// </summary>
		public int DisplayOrder { get; set; }

		public string SourceType { get; set; }

		public string SourceAddress { get; set; }

		public int UpdateInterval { get; set; }

		/// <summary>
		/// Held as text, unlike UpdatedUtcTime, so no format is enforced by this type.
		/// </summary>
		public string Timestamp { get; set; }

		/// <summary>
		/// The Kind of the DateTime is not checked, so nothing here ensures the value really is
		/// UTC.
		/// </summary>
		public DateTime UpdatedUtcTime { get; set; }

		/// <summary>
		/// Starts as null until a caller assigns a dictionary; the setter stores the reference it
		/// is given, so the caller and this object share the same dictionary.
		/// </summary>
		public Dictionary<string, object> Properties { get; set; }
	}
}
