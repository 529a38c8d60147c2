/*
 * Runs as a startup service when the parsed command is not migrate. It prints usage built from the
 * parameter list, then lets the run go on.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ManicTime.Client.Win.Migrator.CommandLineParsing;
using Oblatix.ManicTime.Shared.StartupServices;

namespace ManicTime.Client.Win.Migrator
{
    /// <summary>
    /// The help command: shows how to run the program, its commands and their parameters.
    /// </summary>
    public class HelpCommand : IStartupService
    {
        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            // The app domain's friendly name names the program in the usage lines.
            var program = AppDomain.CurrentDomain.FriendlyName;
            // Each parameter becomes "[name]", or "[name VALUE]" when it takes a value, and they
            // are joined by spaces. For example, -a with a value and -b without one give "[-a
            // VALUE] [-b]".
            var parameters = string.Join(" ", CommandLineParameters.All.Select(p => "[" + p.Name + (p.HasValue ? " VALUE" : "") + "]"));

            Console.WriteLine("Usage:");
            Console.WriteLine($"  {program} help");
            Console.WriteLine("      Shows this text.");
            Console.WriteLine($"  {program} migrate {parameters}");
            Console.WriteLine("      Migrates the source database in the data directory (-dataDir) into a new database there.");
            return Task.FromResult(StartupServiceStartResult.Continue);
        }

        /// <summary>
        /// Stopping needs no cleanup.
        /// </summary>
        public Task StopAsync(CancellationToken cancellationToken)
        {
            return Task.FromResult(true);
        }
    }
}
