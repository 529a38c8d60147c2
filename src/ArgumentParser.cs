/*
 * The log directory and profiler switch are set before the settings, services and container are
 * built, so every later step logs and times under those choices. The migrate command gets its own
 * startup services, and anything else, including no command at all, gets the help command.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ManicTime.Client.Win.Migrator;
using ManicTime.Client.Win.Migrator.CommandLineParsing;
using ManicTime.Client.Win.Migrator.Commands.Migrate;
using ManicTime.Client.Win.Migrator.Infrastructure;
using ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.StartupServices;

/// <summary>
/// The program's run: turns the arguments into the command and its settings, builds the container
/// and runs the command's startup services. A failure is written and gives exit code 1.
/// </summary>
internal static class ArgumentParser
{
    public static async Task<int> RunAsync(string[] args, CancellationToken cancellationToken)
    {
        try
        {
            // A null parse result becomes one with no command and no parameters, which leads to
            // the help command below.
            var parserResult = CommandLineParser.Parse(args, CommandLineParameters.All)
                               ?? new CommandLineParserResult(null, new Dictionary<string, string>());

            // Parameter names are looked up without their leading dashes, and a parameter that was
            // not given yields null.
            string Value(CommandLineParameter parameter) =>
                parserResult.Parameters.TryGetValue(parameter.Name.TrimStart('-'), out var value) ? value : null;

            Logger.Directory = Value(CommandLineParameters.LogsDir);
            // The profiler is on whenever its parameter has a non-null value.
            OperationScope.Profiler = Value(CommandLineParameters.Profiler) != null;

            // Relative directories are made absolute. Without a data directory the current
            // directory is used, and without a temp directory a Migrator folder in the system temp
            // path is used.
            var settings = new DynamicSettings()
                .Set(AppSettingKey.DataDirectory, Path.GetFullPath(Value(CommandLineParameters.DataDir) ?? Environment.CurrentDirectory))
                .Set(AppSettingKey.DatabaseDirectory, Path.GetFullPath(Value(CommandLineParameters.TempDir) ?? Path.Combine(Path.GetTempPath(), "Migrator")))
                .Set("DatabaseLocation", Value(CommandLineParameters.SourceDatabaseFile))
                .Set("DatabasePassword", Value(CommandLineParameters.Password));

            var registry = new StartupServiceRegistry();
            registry.Add<ConsoleWritingStartupService>();
            if (parserResult.CommandType == typeof(MigrateCommand))
                registry.AddMigrateCommandStartupServices();
            else
                registry.Add<HelpCommand>();

            var serviceLocator = new ApplicationConfigurator()
                .WithInstance(parserResult)
                .WithInstance(new MigratorSettingsSource(settings), typeof(MemorySettingsSource), typeof(IDynamicSettingsSourceUpdater))
                .WithInstance(registry, typeof(IStartupServiceRegistry))
                .Configure();

            return await serviceLocator.Resolve<ApplicationController>().RunAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // The full exception goes to the debug log, and only its message goes to the console.
            Logger.Debug(ex.ToString());
            MigratorConsoleWriter.Write(new ConsoleEntry.Error(ex.Message));
            return 1;
        }
    }
}
