using System;

namespace Shared.Storage.Timelines.ChangeLogs
{
    /// <summary>
    /// A position in a change log's sequence of changes: each change gets the next one.
    /// </summary>
    public class RandomSequence
    {
        public RandomSequence(long value)
        {
            Value = value;
        }

        public long Value { get; }
    }

    public static class RandomSequenceExtensions
    {
        private static readonly Random Random = new Random();

        /// <summary>
        /// The position after this one. A sequence not started yet (null) starts at a random
        /// value, so the sequences of two change logs are unlikely to meet.
        /// </summary>
        public static RandomSequence Next(this RandomSequence sequence)
        {
            return new RandomSequence(sequence == null ? Random.Next() : sequence.Value + 1);
        }
    }
}
