namespace Shared.Storage.Timelines.ChangeLogs
{
    /// <summary>
    /// A change log: its key (Id), the view timeline it belongs to, the range of sequences its
    /// changes span and the number of its last change. Key is its document's key, 0 until stored.
    /// </summary>
    public class ChangeLog
    {
        public ChangeLog(int key, string id, string viewTimelineKey, RandomSequence firstSequence, RandomSequence lastSequence, RandomSequence archivedSequence, int lastChangeId)
        {
            Key = key;
            Id = id;
            ViewTimelineKey = viewTimelineKey;
            FirstSequence = firstSequence;
            LastSequence = lastSequence;
            ArchivedSequence = archivedSequence;
            LastChangeId = lastChangeId;
        }

        public int Key { get; }

        public string Id { get; }

        public string ViewTimelineKey { get; }

        public RandomSequence FirstSequence { get; }

        public RandomSequence LastSequence { get; }

        public RandomSequence ArchivedSequence { get; }

        public int LastChangeId { get; }

        public ChangeLog WithSequenceRange(RandomSequence firstSequence, RandomSequence lastSequence, RandomSequence archivedSequence)
        {
            return new ChangeLog(Key, Id, ViewTimelineKey, firstSequence, lastSequence, archivedSequence, LastChangeId);
        }

        public ChangeLog WithLastChangeId(int lastChangeId)
        {
            return new ChangeLog(Key, Id, ViewTimelineKey, FirstSequence, LastSequence, ArchivedSequence, lastChangeId);
        }
    }
}
