/*
 * Copies a file asynchronously, with cancellation and a running byte count. CopyAsync opens the
 * source for shared reading and opens the destination, then passes both streams to the CopyToAsync
 * extension. That extension reads and writes in fixed-size chunks and reports the cumulative total
 * after each write.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace ManicTime.Client.Win.Migrator.Infrastructure
{
    public static class FileHelper
    {
        public static async Task CopyAsync(string sourceFileName, string destinationFileName, bool overwrite, Action<long> progress, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using (var sourceStream = File.Open(sourceFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                cancellationToken.ThrowIfCancellationRequested();
                // When overwrite is false, FileMode.CreateNew throws if the destination already
                // exists; when it is true, FileMode.Create truncates or creates the file.
                using (var destinationStream = File.Open(destinationFileName, (overwrite ? FileMode.Create : FileMode.CreateNew)))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    await sourceStream.CopyToAsync(destinationStream, progress, cancellationToken);
                }
            }
        }

        public static async Task CopyToAsync(this Stream source, Stream destination, Action<long> progress, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            byte[] buffer = new byte[81920];
            int bytesRead;
            long totalRead = 0;
            while ((bytesRead = await source.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false)) > 0)
            {
                await destination.WriteAsync(buffer, 0, bytesRead, cancellationToken).ConfigureAwait(false);
                totalRead += bytesRead;
                // The callback gets the running total, not the chunk size: a 200,000-byte source
                // reports 81920, 163840, then 200000.
                progress?.Invoke(totalRead);
            }
        }
    }
}
