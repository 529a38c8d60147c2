using System;
using System.Diagnostics;
using Oblatix.ManicTime.Shared.Logging;

namespace ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting
{
    /// <summary>
    /// A named step of the run. Its begin and end go to the log; with the profiler on, its duration
    /// is also written to the console when it ends.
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
            Logger.Debug("Begin: " + name);
            return new OperationScope(name);
        }

        public void Dispose()
        {
            Logger.Debug($"End: {name} ({stopwatch.Elapsed})");
            if (Profiler)
                MigratorConsoleWriter.Write(new ConsoleEntry.Info($"{name}: {stopwatch.Elapsed}"));
        }
    }
}
