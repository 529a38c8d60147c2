/*
 * Holds the text of one recent search together with the key of its timeline.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.RecentSearch
{
	public class RecentSearch
	{
		public string SearchText { get; set; }
		public string TimelineKey { get; set; }

		public RecentSearch(string searchText, string timelineKey)
		{
			SearchText = searchText;
			TimelineKey = timelineKey;
		}
	}
}
