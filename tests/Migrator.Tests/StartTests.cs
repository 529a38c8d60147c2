/*
 * Runs the program as a user would. Help or no arguments print usage and exit 0. Migrate without a
 * source database leaves the data folder empty and creates no temp folder. Ctrl+C during a real
 * migration, sent through a pseudo-terminal to the built executable under mono, ends it with exit
 * code 1 and leaves no target database in the data folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Migrator.Tests
{
    public class StartTests
    {
        [Theory]
        [InlineData("help")]
        [InlineData]
        public async Task Help_and_no_argument_show_how_to_run_the_program(params string[] args)
        {
            using (var program = new TestProgram())
            {
                Assert.Equal(0, await program.RunAsync(args));
                Assert.Contains("migrate", program.Output);
                Assert.Contains("-dataDir", program.Output);
                Assert.Contains("-sourceDatabaseFile", program.Output);
            }
        }

        [Fact]
        public async Task Migrate_without_a_source_database_stops_and_creates_nothing()
        {
            using (var program = new TestProgram())
            {
                await program.MigrateAsync();

                Assert.Contains("ManicTime.sdf is missing - nothing to migrate", program.Output);
                Assert.Empty(Directory.GetFileSystemEntries(program.DataDir));
                Assert.False(Directory.Exists(program.TempDir));
            }
        }

        [Fact]
        public void Ctrl_C_stops_the_migration_through_the_token_and_prints_the_exit_code_and_elapsed_time()
        {
            using (var program = new TestProgram())
            {
                // 300000 activity rows made by a recursive CTE keep the migration busy long enough
                // to be interrupted.
                using (var source = new SourceDatabase(Path.Combine(program.DataDir, "ManicTime.sdf")))
                    source.Insert(@"INSERT INTO Timeline (Id, ObjectKey, Name) VALUES (1, 'Application', 'Apps');
                        INSERT INTO Activity (Id, StartTime, EndTime, TimelineId)
                        WITH RECURSIVE n(x) AS (SELECT 1 UNION ALL SELECT x + 1 FROM n WHERE x < 300000)
                        SELECT x, '2020-01-01 10:00:00', '2020-01-01 11:00:00', 1 FROM n");

                // Mono turns Ctrl+C into Console.CancelKeyPress only on a terminal that is not "dumb",
                // so the program runs on one made by script, and Ctrl+C is typed into it. The shell that script
                // starts execs mono: a shell left waiting (dash) would itself die of the SIGINT.
                var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ManicTime.Client.Win.Migrator.exe");
                // For script, -q suppresses its own messages, -e passes on the child's exit code
                // so that ExitCode can be checked, and -c gives the command; /dev/null discards
                // the typescript.
                var start = new ProcessStartInfo("script", $"-qec \"exec mono '{exe}' migrate -dataDir '{program.DataDir}' -tempDir '{program.TempDir}'\" /dev/null")
                {
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                };
                start.EnvironmentVariables["TERM"] = "xterm";
                var output = new StringBuilder();
                using (var process = Process.Start(start))
                {
                    // The handler runs on another thread, so appends are locked.
                    process.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
                    process.BeginOutputReadLine();
                    // Polls up to 600 times at 50 ms, about 30 seconds in all, for the program to
                    // report that migration started.
                    for (var i = 0; i < 600 && !output.ToString().Contains("Starting migration"); i++)
                        Thread.Sleep(50);
                    // Ctrl+C is sent as the raw character, which the terminal turns into SIGINT.
                    process.StandardInput.Write("\u0003");
                    process.StandardInput.Flush();
                    Assert.True(process.WaitForExit(60000));
                    // The parameterless wait also waits for the redirected output to reach its
                    // end, so every line is in the buffer before the checks.
                    process.WaitForExit();

                    Assert.Equal(1, process.ExitCode);
                }

                Assert.Contains("canceled.", output.ToString());
                Assert.Contains("Elapsed time: ", output.ToString());
                Assert.Contains("Exit code: 1", output.ToString());
                // Cancelling leaves no ManicTimeCore.db in the data folder.
                Assert.False(File.Exists(Path.Combine(program.DataDir, "ManicTimeCore.db")));
            }
        }
    }
}
