/*
 * Lazily dequeues up to count items from a Queue or ConcurrentQueue; items leave the queue only as
 * the result is enumerated.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace ManicTime.Client.Win.Migrator.Infrastructure
{
    public static class QueueExtensions
    {
        public static IEnumerable<T> DequeueRange<T>(this Queue<T> queue, int count)
        {
            for (int i = 0; i < count && queue.Count > 0; i++)
                yield return queue.Dequeue();
        }

        public static IEnumerable<T> DequeueRange<T>(this ConcurrentQueue<T> queue, int count)
        {
            // TryDequeue ends the loop early once the queue is empty.
            for (int i = 0; i < count && queue.TryDequeue(out var item); i++)
                yield return item;
        }
    }
}
