using System.Collections.Generic;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.AutoTagTimeline.Dto;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.AutoTagTimeline
{
	public static class AutoTagTimelineHelper
	{
		#region Static Functions

		/// <summary>
		/// File, FileName and EditUrl are always added, even when they are null. The optional
		/// filters below are added only when they are present.
		/// </summary>
		public static bool MigrateTargetValues(string textData,
			out Dictionary<string, object> properties)
		{
			var sourceMovesTextData = JsonSerializer.Deserialize<AutoTagTimelineTextData>(textData);

			properties = new Dictionary<string, object>();
			properties["File"] = sourceMovesTextData.File;
			properties["FileName"] = sourceMovesTextData.FileName;
			properties["EditUrl"] = sourceMovesTextData.EditUrl;
			// A source with no Active value migrates as active.
			properties["Active"] = sourceMovesTextData.Active ?? true;

			// Null filters are left out entirely, so the absence of a key is what means "not set".
			if (sourceMovesTextData.TaskIncludeMask != null)
			{
				properties["TaskIncludeMask"] = sourceMovesTextData.TaskIncludeMask;
			}
			if (sourceMovesTextData.TaskIncludeRegex != null)
			{
				properties["TaskIncludeRegex"] = sourceMovesTextData.TaskIncludeRegex;
			}
			if (sourceMovesTextData.TaskExcludeRegex != null)
			{
				properties["TaskExcludeRegex"] = sourceMovesTextData.TaskExcludeRegex;
			}
			if (sourceMovesTextData.AfterLastChange != null)
			{
				properties["AfterLastChange"] = sourceMovesTextData.AfterLastChange;
			}
			return true;
		}
		#endregion //Static Functions
	}
}
