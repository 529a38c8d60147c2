/*
 * Pairs a key string with a report group type number; StatisticsDto.GroupKeys holds a list of
 * these.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Statistics
{
    public class StatisticsGroupKeyDto
    {
        public string Key { get; }

        public int ReportGroupType { get; }

        public StatisticsGroupKeyDto(string key, int reportGroupType)
        {
            Key = key;
            ReportGroupType = reportGroupType;
        }
    }
}
