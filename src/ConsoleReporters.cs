using System;
using ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting;

internal static class ConsoleLogger
{
    public static void WriteLine(string message) => MigratorConsoleWriter.Write(new ConsoleEntry.Info(message));
}

/// <summary>
/// Writes errors that do not end the run.
/// </summary>
internal static class ErrorReporter
{
    public static void Report(Exception exception) => MigratorConsoleWriter.Write(new ConsoleEntry.Error(exception.Message));
}
