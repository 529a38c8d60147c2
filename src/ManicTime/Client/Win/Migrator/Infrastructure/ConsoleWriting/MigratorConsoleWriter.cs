using System;

namespace ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting
{
    /// <summary>
    /// Closed set of console entries: the private constructor means only the nested Info, Error and
    /// Progress types can derive from it.
    /// </summary>
    public class ConsoleEntry
    {
        private ConsoleEntry()
        {
        }

        public class Info : ConsoleEntry
        {
            public Info(string message)
            {
                Message = message;
            }

            public string Message { get; }

            public override string ToString() => Message;
        }

        public class Error : ConsoleEntry
        {
            public Error(string message)
            {
                Message = message;
            }

            public string Message { get; }

            public override string ToString() => Message;
        }

        public class Progress : ConsoleEntry
        {
            public Progress(int value)
            {
                Value = value;
            }

            public int Value { get; }

            public override string ToString() => $"{Value}%";
        }

        /// <summary>
        /// Rewrites the current line on a terminal, so a progress line replaces the one before it;
        /// redirected output gets one line each.
        /// </summary>
        public static void ReplaceOrWriteLine(string line)
        {
            lock (MigratorConsoleWriter.Lock)
            {
                if (Console.IsOutputRedirected)
                {
                    Console.WriteLine(line);
                    return;
                }

                Console.Write("\r" + line);
                MigratorConsoleWriter.LineOpen = true;
            }
        }
    }

    public static class MigratorConsoleWriter
    {
        internal static readonly object Lock = new object();

        internal static bool LineOpen;

        public static void Write(ConsoleEntry entry)
        {
            lock (Lock)
            {
                // The lock keeps lines from concurrent writers whole. A progress line left open is
                // ended first, so the entry starts on a line of its own.
                if (LineOpen)
                    Console.WriteLine();
                LineOpen = false;
                Console.WriteLine($"{DateTime.UtcNow:F} {entry.GetType().Name}:  {entry}");
            }
        }
    }
}
