using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Shared.Storage.Timelines.ChangeLogs;

namespace Shared.Storage.Timelines.Converters
{
    public static class ChangeLogsBackupConverter
    {
        /// <summary>
        /// The changes, in their order, as a UTF-8 JSON array of objects: Kind (the change's
        /// class), Id, Version, Revision, Sequence, EntityType and Values.
        /// </summary>
        public static byte[] ToChangeLogBackup(Change[] changes)
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(changes.Select(x => new
            {
                Kind = x.GetType().Name,
                x.Id,
                x.Version,
                x.Revision,
                Sequence = x.Sequence.Value,
                x.EntityType,
                x.Values
            })));
        }
    }
}
