using Newtonsoft.Json;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins
{
    /// <summary>
    /// Reads the JSON text data of plugin timelines.
    /// </summary>
    public static class JsonSerializer
    {
        public static T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
