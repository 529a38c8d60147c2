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
        }

        public class Error : ConsoleEntry
        {
            public Error(string message)
            {
                Message = message;
            }

            public string Message { get; }
        }

        public class Progress : ConsoleEntry
        {
            public Progress(int value)
            {
                Value = value;
            }

            public int Value { get; }
        }
    }

    public static class MigratorConsoleWriter
    {
        private static readonly object Lock = new object();

        public static void Write(ConsoleEntry entry)
        {
            lock (Lock)
            {
                // The lock keeps lines from concurrent writers whole. The entry text comes from
                // ToString, which these types do not override, so only the type name is
                // informative.
                Console.WriteLine($"{DateTime.UtcNow:F} {entry.GetType().Name}:  {entry}");
            }
        }
    }
}
