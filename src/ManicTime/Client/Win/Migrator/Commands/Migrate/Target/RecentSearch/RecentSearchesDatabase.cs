/*
 * Saves recent searches to a document database; constructing the object registers the
 * RecentSearches type on the given database before any save.
 */
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.DocumentDb;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.RecentSearch
{
	public class RecentSearchesDatabase
	{
		public RecentSearchesDatabase(DocumentDatabase documentDatabase)
		{
			_documentDatabase = documentDatabase;

			var configuration = DocumentConfiguration.Create<RecentSearches>();
			_documentDatabase.Configure(configuration);
		}

		private readonly DocumentDatabase _documentDatabase;

		public async Task SaveAsync(RecentSearches recentSearches,
			CancellationToken cancellationToken)
		{
			// Each call creates a new document; nothing here updates or replaces an earlier one.
			await _documentDatabase.CreateAsync(recentSearches, cancellationToken).ConfigureAwait(false);
		}
	}
}
