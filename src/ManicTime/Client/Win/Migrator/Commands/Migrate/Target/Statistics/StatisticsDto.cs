/*
 * An immutable description of one statistic, filled from JSON or by two factory methods. A group
 * statistic sets the key, group keys, folder keys, operator and visibility. A top statistic sets
 * the top count, the top type and a single folder key. In each case the fields of the other kind
 * stay null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Statistics
{
    public class StatisticsDto
    {
        public string Key { get; }

        public string Name { get; }

        public int Color { get; }

        public string SchemaName { get; }

        public string StatisticsType { get; }

        public int? TopCount { get; }

        public int? TopType { get; }

        public IReadOnlyList<StatisticsGroupKeyDto> GroupKeys { get; }

        public IReadOnlyList<string> FolderKeys { get; }

        public string FolderKey { get; }

        public string Operator { get; }

        public bool? IsVisible { get; }

        [JsonConstructor]
        public StatisticsDto(string key, string name, int color, string schemaName, string statisticsType, int? topCount, int? topType, StatisticsGroupKeyDto[] groupKeys, string[] folderKeys, string folderKey, string @operator, bool? isVisible)
        {
            Key = key;
            Name = name;
            Color = color;
            SchemaName = schemaName;
            StatisticsType = statisticsType;
            TopCount = topCount;
            TopType = topType;
            // The arrays are stored as they are and are not copied. A null array stays null, as it
            // does for top statistics.
            GroupKeys = groupKeys;
            FolderKeys = folderKeys;
            FolderKey = folderKey;
            Operator = @operator;
            IsVisible = isVisible;
        }

        public static StatisticsDto CreateGroupStatisticsDto(string key, string name, int color, string schemaName,
            string statisticsType, StatisticsGroupKeyDto[] groupKeys, string[] folderKeys, string @operator, bool isVisible)
        {
            // TopCount, TopType and FolderKey are null for a group statistic.
            return new StatisticsDto(key, name, color, schemaName, statisticsType, null, null, groupKeys, folderKeys, null, @operator, isVisible);
        }

        public static StatisticsDto CreateTopStatisticsDto(string name, int color, string schemaName,
            string statisticsType, int topCount, int topType, string folderKey)
        {
            // Key, GroupKeys, FolderKeys, Operator and IsVisible are all null for a top statistic.
            return new StatisticsDto(null, name, color, schemaName, statisticsType, topCount, topType, null, null, folderKey, null, null);
        }
    }
}
