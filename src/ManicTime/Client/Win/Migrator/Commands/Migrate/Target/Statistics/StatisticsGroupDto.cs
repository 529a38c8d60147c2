/*
 * An immutable statistics group holding its list of statistics, plus the storage metadata: id,
 * timestamp and update time. The full constructor is used for JSON and for copies. The short
 * constructor builds a new group, so the id stays 0, Timestamp stays null and UpdatedUtcTime stays
 * at default(DateTime). Update and SetMetadata each return a new instance rather than changing
 * this one.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Statistics
{
    public class StatisticsGroupDto
    {
        public int StatisticsGroupId { get; }

        public string Name { get; }

        public int DisplayOrder { get; }

        public int StatisticsGroupType { get; }

        public int? ChartType { get; }

        public int? GroupBy { get; }

        public string Timestamp { get; }

        public DateTime UpdatedUtcTime { get; }

        public IReadOnlyList<StatisticsDto> Statistics { get; }

        [JsonConstructor]
        public StatisticsGroupDto(int statisticsGroupId, string name, int statisticsGroupType, int displayOrder, int? chartType,
            int? groupBy, string timestamp, DateTime updatedUtcTime, IReadOnlyList<StatisticsDto> statistics)
        {
            StatisticsGroupId = statisticsGroupId;
            Name = name;
            StatisticsGroupType = statisticsGroupType;
            DisplayOrder = displayOrder;
            ChartType = chartType;
            GroupBy = groupBy;
            Timestamp = timestamp;
            UpdatedUtcTime = updatedUtcTime;
            Statistics = statistics;
        }

        public StatisticsGroupDto(string name, int statisticsGroupType, int displayOrder, int? chartType,
            int? groupBy, IReadOnlyList<StatisticsDto> statistics)
        {
            Name = name;
            StatisticsGroupType = statisticsGroupType;
            DisplayOrder = displayOrder;
            ChartType = chartType;
            GroupBy = groupBy;
            Statistics = statistics;
        }

        /// <summary>
        /// Update keeps the id, timestamp and update time, so a group that was already stored keeps
        /// a nonzero id and SaveAsync sends it to UpdateAsync.
        /// </summary>
        public StatisticsGroupDto Update(string name, int statisticsGroupType, int displayOrder, int? chartType,
            int? groupBy, IReadOnlyList<StatisticsDto> statistics)
        {
            return new StatisticsGroupDto(StatisticsGroupId, name, statisticsGroupType, displayOrder, chartType,
                groupBy, Timestamp, UpdatedUtcTime, statistics);
        }

        /// <summary>
        /// SetMetadata replaces only the id, timestamp and update time, and copies every other
        /// field unchanged.
        /// </summary>
        public StatisticsGroupDto SetMetadata(int statisticsGroupId, string timestamp, DateTime updatedUtcTime)
        {
            return new StatisticsGroupDto(statisticsGroupId, Name, StatisticsGroupType, DisplayOrder, ChartType,
                GroupBy, timestamp, updatedUtcTime, Statistics);
        }
    }
}
