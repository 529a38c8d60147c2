using Autofac.Builder;
using Oblatix.ManicTime.Shared.AppSettings;
using Shared.Storage.DocumentDb;
using Shared.Storage.Sqlite.DocumentDb;
using Shared.Storage.Sqlite.Sequences;

// Each helper below stands for the one call that MigratorModule makes through it. The registrars
// make one shared instance of what they register.

internal static class RegistrationHelper
{
    public static IRegistrationBuilder<T, A, S> ddw<T, A, S>(IRegistrationBuilder<T, A, S> registration) => registration.SingleInstance();
}

internal static class DatabaseRegistrar
{
    public static IRegistrationBuilder<T, A, S> ddy<T, A, S>(IRegistrationBuilder<T, A, S> registration) => registration.As<T>().As<DocumentDatabase>().SingleInstance();
}

internal static class TargetCoreRegistrar
{
    public static IRegistrationBuilder<T, A, S> dea<T, A, S>(IRegistrationBuilder<T, A, S> registration) => registration.SingleInstance();
}

internal static class StatisticsRegistrar
{
    public static IRegistrationBuilder<T, A, S> dec<T, A, S>(IRegistrationBuilder<T, A, S> registration) => registration.SingleInstance();
}

internal static class TimesheetRegistrar
{
    public static IRegistrationBuilder<T, A, S> dee<T, A, S>(IRegistrationBuilder<T, A, S> registration) => registration.SingleInstance();
}

internal static class SettingsRegistrar
{
    public static IRegistrationBuilder<T, A, S> deg<T, A, S>(IRegistrationBuilder<T, A, S> registration) => registration.SingleInstance();
}

internal static class LastActiveTagRegistrar
{
    public static IRegistrationBuilder<T, A, S> dei<T, A, S>(IRegistrationBuilder<T, A, S> registration) => registration.SingleInstance();
}

internal static class RecentSearchesRegistrar
{
    public static IRegistrationBuilder<T, A, S> dek<T, A, S>(IRegistrationBuilder<T, A, S> registration) => registration.SingleInstance();
}

internal static class QuickBooksRegistrar
{
    public static IRegistrationBuilder<T, A, S> dem<T, A, S>(IRegistrationBuilder<T, A, S> registration) => registration.SingleInstance();
}

internal static class TagSourceRegistrar
{
    public static IRegistrationBuilder<T, A, S> deo<T, A, S>(IRegistrationBuilder<T, A, S> registration) => registration.SingleInstance();
}

internal static class TagCombinationRegistrar
{
    public static IRegistrationBuilder<T, A, S> deq<T, A, S>(IRegistrationBuilder<T, A, S> registration) => registration.SingleInstance();
}

internal static class ProgressReportRegistrar
{
    public static IRegistrationBuilder<T, A, S> des<T, A, S>(IRegistrationBuilder<T, A, S> registration) => registration.SingleInstance();
}

internal static class SettingsSnapshotFactory
{
    public static IGlobalAppSettingsSnapshot dew(GlobalAppSettings settings) => settings.CreateSnapshot();
}

internal static class DocumentDbFactory
{
    public static SqlDocumentDatabase dey(SqliteDocumentDatabaseProvider provider, SqliteSequence sequence) => new SqlDocumentDatabase(provider, sequence);
}

internal static class SettingsUpdater
{
    public static void dfa(MemorySettingsSource source, Oblatix.ManicTime.Shared.DynamicSettings settings) => source.Replace(settings);
}
