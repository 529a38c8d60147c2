/*
 * Writes timestamped, levelled lines to a single file named Migrator.log, serializing the writes
 * with one static lock.
 */
using System;
using System.IO;

namespace Oblatix.ManicTime.Shared.Logging
{
    /// <summary>
    /// Appends lines to the log file in Directory; without a directory nothing is logged.
    /// </summary>
    public static class Logger
    {
        private static readonly object Lock = new object();

        public static string Directory { get; set; }

        public static void Debug(string message)
        {
            Write("DEBUG", message);
        }

        public static void Info(string message)
        {
            Write("INFO", message);
        }

        private static void Write(string level, string message)
        {
            if (string.IsNullOrEmpty(Directory))
                return;

            // The lock stops concurrent callers from interleaving lines or colliding on the file.
            // The folder is created on every write, so it comes back if it is deleted.
            lock (Lock)
            {
                System.IO.Directory.CreateDirectory(Directory);
                // Each line is the UTC time in round-trip format, then the level, then the
                // message.
                File.AppendAllText(Path.Combine(Directory, "Migrator.log"), $"{DateTime.UtcNow:O} {level} {message}{Environment.NewLine}");
            }
        }
    }
}
