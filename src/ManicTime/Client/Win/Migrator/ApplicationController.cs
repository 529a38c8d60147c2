/*
 * Runs the migrator's startup services for one parsed command and turns the outcome into a process
 * exit code. RunAsync first adjusts the service registry for the help command, then starts the
 * services through the controller, and always attempts to stop them afterwards. A stop failure is
 * only logged, while an exception from Start propagates to the caller without an exit code being
 * returned.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.StartupServices;
using ManicTime.Client.Win.Migrator.CommandLineParsing;
using ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting;

namespace ManicTime.Client.Win.Migrator
{
    public class ApplicationController
    {
        private readonly StartupServiceController startupServiceController;

        private readonly CommandLineParserResult commandLineParserResult;

        private readonly IStartupServiceRegistry startupServiceRegistry;

        public ApplicationController(
            StartupServiceController startupServiceController,
            CommandLineParserResult commandLineParserResult,
            IStartupServiceRegistry startupServiceRegistry)
        {
            this.startupServiceController = startupServiceController;
            this.commandLineParserResult = commandLineParserResult;
            this.startupServiceRegistry = startupServiceRegistry;
        }

        public async Task<int> RunAsync(CancellationToken cancellationToken)
        {
            var exitCode = 1;

            // For the help command the console-writing startup service is taken out of the
            // registry, which has to happen before Start is called.
            if (this.commandLineParserResult.CommandType == typeof(HelpCommand))
            {
                startupServiceRegistry.Remove<ConsoleWritingStartupService>();
            }
            else
            {
                Logger.Debug($"Running command: {this.commandLineParserResult.CommandType}");
            }

            try
            {
                // Only the RequirementsAreNotSatisfied result maps to exit code 1, and every other
                // start result yields 0.
                exitCode = (await this.startupServiceController.Start(cancellationToken).ConfigureAwait(false)) == StartupServiceStartResult.RequirementsAreNotSatisfied
                               ? 1
                               : 0;
            }
            finally
            {
                try
                {
                    // Stop runs whether Start completed or threw, with a 30-second limit and the
                    // caller's token.
                    await this.startupServiceController.Stop(TimeSpan.FromSeconds(30), cancellationToken).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    // Logged at debug level and swallowed, so a stop failure neither replaces an
                    // exception from Start nor changes the exit code.
                    Logger.Debug(e.ToString());
                }
            }

            return exitCode;
        }
    }
}
