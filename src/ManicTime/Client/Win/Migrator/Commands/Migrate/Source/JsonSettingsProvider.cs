using Newtonsoft.Json;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    /// <summary>
    /// Settings for reading the JSON documents stored in the source database.
    /// </summary>
    public static class JsonSettingsProvider
    {
        public static JsonSerializerSettings GetSettings()
        {
            return new JsonSerializerSettings();
        }
    }
}
