using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Migrator.Tests
{
    /// <summary>
    /// Runs the program's run method in this process with the console captured, and gives each test
    /// its own data and temp folders.
    /// </summary>
    public sealed class TestProgram : IDisposable
    {
        public TestProgram()
        {
            Root = Path.Combine(Path.GetTempPath(), "migrator-tests", Guid.NewGuid().ToString("N"));
            DataDir = Path.Combine(Root, "data");
            TempDir = Path.Combine(Root, "temp");
            Directory.CreateDirectory(DataDir);
        }

        public string Root { get; }

        public string DataDir { get; }

        public string TempDir { get; }

        public string Output { get; private set; }

        public async Task<int> RunAsync(params string[] args)
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            // The flag is the process's: each run here starts as a new process would.
            MigrationResult.Completed = false;
            try
            {
                return await ArgumentParser.RunAsync(args, CancellationToken.None);
            }
            finally
            {
                Console.SetOut(console);
                Output = output.ToString();
            }
        }

        public Task<int> MigrateAsync(params string[] args)
        {
            var all = new string[args.Length + 5];
            new[] { "migrate", "-dataDir", DataDir, "-tempDir", TempDir }.CopyTo(all, 0);
            args.CopyTo(all, 5);
            return RunAsync(all);
        }

        public void Dispose()
        {
            try
            {
                Directory.Delete(Root, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
