using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.RecentSearch;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource;
using ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting;
using Shared.Storage.AppSettings;
using Shared.Storage.QuickBooksSettings;

// Each helper below stands for the one call that the steps of MigrationStartupService.6 make
// through it.

internal static class ExceptionFactory2
{
    public static ConsoleEntry dtg(string message) => new ConsoleEntry.Info(message);
}

internal static class RecentSearchProvider
{
    public static RecentSearches eov(SourceDatabaseReader sourceDb, MigrationInfo migrationInfo, CancellationToken cancellationToken) => RecentSearchMigrator.LoadRecentSearches(sourceDb, migrationInfo, cancellationToken);
}

internal static class MigrationStepRunner
{
    public static Task eox(RecentSearchesDatabase database, RecentSearches recentSearches, CancellationToken cancellationToken) => database.SaveAsync(recentSearches, cancellationToken);
}

internal static class QuickBooksSettingsProvider
{
    public static QuickBooksSettings eoz(SourceDatabaseReader sourceDb, CancellationToken cancellationToken) => QuickBooksSettingsMigrator.LoadQuickBooksSettings(sourceDb, cancellationToken);
}

internal static class QuickBooksSettingsTaskFactory
{
    public static Task<QuickBooksSettings> epb(QuickBooksSettingsDatabase database, QuickBooksSettings settings, CancellationToken cancellationToken) => database.SaveAsync(settings, cancellationToken);
}

internal static class DynamicSettingsDefaults
{
    public static DynamicSettings dig() => new DynamicSettings();
}

internal static class DynamicTaskFactory
{
    public static Task<DynamicSettings> ept(SettingsDatabase database, DynamicSettings settings, CancellationToken cancellationToken) => database.SaveAsync(settings, cancellationToken);
}

internal static class DocumentListLoader
{
    public static Tuple<int, TagSourceInstanceDocument>[] eqd(SourceDatabaseReader sourceDb, MigrationInfo migrationInfo, CancellationToken cancellationToken) => TagSourceHelper.CreateTagSourceInstanceDocuments(sourceDb, migrationInfo, cancellationToken);
}

internal static class TagCombinationLoader
{
    public static TagCombinationListDto[] eqv(SourceDatabaseReader sourceDb, Dictionary<int, int> idMap, CancellationToken cancellationToken) => TagSourceHelper.CreateTagSourceInstanceCacheDocuments(sourceDb, idMap, cancellationToken);
}

internal static class MigrationIdMapFactory
{
    public static Dictionary<int, int> egq() => new Dictionary<int, int>();
}

internal static class TagDocumentIdExtractor
{
    public static int eqf(Tuple<int, TagSourceInstanceDocument> entry) => entry.Item1;
}

internal static class TagDocumentExtractor
{
    public static TagSourceInstanceDocument eqh(Tuple<int, TagSourceInstanceDocument> entry) => entry.Item2;
}

internal static class TagSourceInstanceReader
{
    public static Task<TagSourceInstanceDocument> eqj(TagSourceInstanceDatabase database, TagSourceInstanceDocument document, CancellationToken cancellationToken) => database.SaveAsync(document, cancellationToken);
}

internal static class TagDocumentTaskFactory
{
    public static Task<TagCombinationListDto> eqx(TagCombinationListDatabase database, TagCombinationListDto list, CancellationToken cancellationToken) => database.SaveAsync(list, cancellationToken);
}

internal static class ChangeValueWriter
{
    public static void dzy(Dictionary<int, int> map, int key, int value) => map[key] = value;
}

internal static class TagIdConverter
{
    public static int eqt(TagSourceInstanceDocument document) => document.Id;
}

internal static class NameEqualityComparer
{
    public static bool eea(string a, string b) => a != b;
}

internal static class EqualityHelper
{
    public static bool dww(string a, string b) => a == b;
}

internal static class SourceFolderNameProvider
{
    public static string ern(SourceFolder folder) => folder.Key;
}
