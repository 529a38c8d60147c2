using System;
using System.Diagnostics;

namespace ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting
{
    /// <summary>
    /// A named step of the run: its name is written when it begins and, with the profiler on, its
    /// duration when it ends.
    /// </summary>
    public sealed class OperationScope : IDisposable
    {
        private readonly string name;
        private readonly Stopwatch stopwatch = Stopwatch.StartNew();

        private OperationScope(string name)
        {
            this.name = name;
        }

        public static bool Profiler { get; set; }

        public static IDisposable Begin(string name, object state)
        {
            MigratorConsoleWriter.Write(new ConsoleEntry.Info(name));
            return new OperationScope(name);
        }

        public void Dispose()
        {
            if (Profiler)
                MigratorConsoleWriter.Write(new ConsoleEntry.Info($"{name}: {stopwatch.Elapsed}"));
        }
    }
}
