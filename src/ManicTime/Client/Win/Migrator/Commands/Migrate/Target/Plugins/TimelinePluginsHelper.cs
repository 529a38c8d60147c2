/*
 * Sends a source timeline to the helper for its plugin and gathers the values the target needs:
 * the timeline key, source address, schema name and a property dictionary. Pass-through values
 * come from the source timeline first. The plugin key is then hashed and matched against fixed
 * strings, and a match hands control to one helper, which overwrites only the outputs passed to it
 * and whose result is returned.
 */
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Infrastructure.Database;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.Moves;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.AutoTagTimeline;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.ExchangeCalendar;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.ExchangeConversationHistoryCalls;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.GoogleCalendar;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.Moves;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.OutlookCalendar;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.ServerTimeline;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.SkypeCalls;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins
{
	public static class TimelinePluginsHelper
	{
		#region Static Functions

		/// <summary>
		/// Returns false only when the chosen plugin helper does; every other path returns true.
		/// </summary>
		public static bool MigrateTargetValues(SourceTimeline sourceTimeline, string timelineKey,
			MigrationInfo migrationInfo,
			out string viewTimelineKey, out string sourceAddress, out string schemaName,
			out System.Collections.Generic.Dictionary<string, object> properties)
		{
			// Defaults are assigned before the switch so every out parameter is set on every path.
			// A case that does not touch a value still passes it through; for example, the Outlook
			// case leaves viewTimelineKey equal to timelineKey.
			viewTimelineKey = timelineKey;

			schemaName = sourceTimeline.GetSchemaName();

			properties = null;

			sourceAddress = sourceTimeline.GetSourceAddress();

			var pluginKey = sourceTimeline.GetPluginKey();
			// With no plugin key the switch is skipped, and the method returns true with the
			// defaults above and null properties.
			if (pluginKey != null)
			{
				// The hash key is compared as an exact, case-sensitive string with the fixed
				// uppercase strings below. An unlisted key matches no case and falls through to
				// return true.
				var hashKey = pluginKey.GetSha512HashKey();
				switch (hashKey)
				{
					// Server timeline
					case "9322F12354A9991F3B42ABB940B4F45058B7B953E8C45FD98120CBF0BB2D19A622C2C4D75F5B471B36E1777500EB5D51145538A248AFA3ECC6C1637A276B6B50":
					{
						// When this returns false, viewTimelineKey is null, except for a
						// duplicate-key failure, where it holds that key.
						return ServerTimelineHelper.MigrateTargetValues(sourceTimeline, out viewTimelineKey, out sourceAddress, migrationInfo);
					}
					// Outlook calendar
					case "E5D65E91DE42E31B3AB99100942AF47AE2C35C5CA153A7EC567E4C312A852C3C767CD14373FDA0E39DBB758DAFEFDD0263DFABCEB61DC2FC9B8C229E7B735DAC":
					{
						return OutlookCalendarHelper.MigrateTargetValues(sourceTimeline.GetTextData(), out properties);
					}
					// Google calendar
					case "4F8C476B3300F168B0C8770388735CA6AD8B11DFD32C25CB87FF172DC8DD4DBDDF6A5AF4952CB8008ED5006C3973075B90C783BFE9015452F39E0B6DFDC072FB":
					{
						return GoogleCalendarHelper.MigrateTargetValues(sourceTimeline.GetTextData(), out viewTimelineKey, out properties);
					}			
					// Skype calls
					case "E5096F143E9B2A3D3BA745EF72E455F5EA388DDC0FCC0747591B5A009116510E5A6A0EA9D974BC55B29A6FC0DB64E2E22DD40E20A108D8C9E9E347E2141109CB":
					{
						// Only the schema name is replaced; properties stays null for this case.
						return SkypeCallsHelper.MigrateTargetValues(out schemaName);
					}
					// Moves calendar
					case "9EF84EE0CB3C55D914735D285AA1894ADBB0154E74E9F1F3C6D6DCDA19A6E8EA49EB9E0216C9E5908D3FFD30465FD62B57CBBFDD8A985420BFDB9309C90E66EB":
					{
						return MovesHelper.MigrateTargetValues(sourceTimeline.GetTextData(), out properties);
					}
					// Exchange conversation history calls
					case "FE3A2FD49EC0990730DBB45680F13EB7A3F29CF259419E8E5258E63E473C5CC5D88AF4B545A4AAD585F0DDC6CBB0F25110F7496FBFE4CB4DC8BC64A22D889B6E":
					{
						return ExchangeConversationHistoryCallsHelper.MigrateTargetValues(sourceTimeline.GetTextData(), out properties);
					}
					// Exchange calendar
					case "98A22E38ED07547227B135AEEA874854B8B85864B51B7408D3BB5862CEEEE335BAAB631793AE0981BB518DE132D78342BF33F68257637F4C8DC7C65B110FD93C":
					{
						return ExchangeCalendarHelper.MigrateTargetValues(sourceTimeline.GetTextData(), out properties);
					}
					// Auto tag timeline
					case "AE4EEC6B8DA0F114BB1657658A3675796F1530741E4A3C04B68313DDE4F1F7A9F64B58CF1DC3A1CD8636010BE206C8850138FF7486BFA08B5EA31C66795D0E2C":
					{
						return AutoTagTimelineHelper.MigrateTargetValues(sourceTimeline.GetTextData(), out properties);
					}
				}
			}

			return true;
		}
		#endregion //Static Functions
	}
}
