/*
 * Deserializes auto-tag timeline settings from JSON text and copies them into a new property
 * dictionary, always returning true when no exception is thrown.
 */
using System.Collections.Generic;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.AutoTagTimeline.Dto;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.AutoTagTimeline
{
	public static class AutoTagTimelineHelper
	{
		#region Static Functions

		public static bool MigrateTargetValues(string textData,
			out Dictionary<string, object> properties)
		{
			var sourceAutoTagTimelineTextData = JsonSerializer.Deserialize<AutoTagTimelineTextData>(textData);

			properties = new Dictionary<string, object>();
			properties["File"] = sourceAutoTagTimelineTextData.File;
			properties["FileName"] = sourceAutoTagTimelineTextData.FileName;
			properties["EditUrl"] = sourceAutoTagTimelineTextData.EditUrl;
			// A missing Active value becomes true, so this key is always present and never null.
			properties["Active"] = sourceAutoTagTimelineTextData.Active ?? true;

			// The four optional settings below are added only when non-null, so readers must check
			// that the key exists rather than expect a null value; File, FileName and EditUrl are
			// always added, but they may hold null.
			if (sourceAutoTagTimelineTextData.TaskIncludeMask != null)
			{
				properties["TaskIncludeMask"] = sourceAutoTagTimelineTextData.TaskIncludeMask;
			}
			if (sourceAutoTagTimelineTextData.TaskIncludeRegex != null)
			{
				properties["TaskIncludeRegex"] = sourceAutoTagTimelineTextData.TaskIncludeRegex;
			}
			if (sourceAutoTagTimelineTextData.TaskExcludeRegex != null)
			{
				properties["TaskExcludeRegex"] = sourceAutoTagTimelineTextData.TaskExcludeRegex;
			}
			if (sourceAutoTagTimelineTextData.AfterLastChange != null)
			{
				properties["AfterLastChange"] = sourceAutoTagTimelineTextData.AfterLastChange;
			}
			return true;
		}
		#endregion //Static Functions
	}
}
