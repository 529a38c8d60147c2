using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting;

// Each helper below stands for the one call that Program makes through it.

internal static class StopwatchFactory
{
    public static Stopwatch dhi() => Stopwatch.StartNew();
}

internal static class AppDomainProvider
{
    public static AppDomain dfe() => AppDomain.CurrentDomain;
}

internal static class AssemblyResolveRegistrar
{
    public static void dfg(AppDomain domain, ResolveEventHandler handler) => domain.AssemblyResolve += handler;
}

internal static class MigrationSourceFactory
{
    public static CancellationToken dfm(CancellationTokenSource source) => source.Token;
}

internal static class ExitCodeRunner
{
    public static int dfq(Task<int> run) => run.GetAwaiter().GetResult();
}

internal static class ElapsedTimeRegistrar
{
    public static void dfs(Func<TimeSpan> elapsed) => Console.WriteLine("Elapsed time: {0}", elapsed());
}

internal static class ElapsedTimeReader
{
    public static TimeSpan dhq(Stopwatch stopwatch) => stopwatch.Elapsed;
}

internal static class ConsoleLogger
{
    public static void dfw(string format, object[] args) => Console.WriteLine(format, args);

    public static void WriteLine(string message) => MigratorConsoleWriter.Write(new ConsoleEntry.Info(message));
}

internal static class ConsoleWriter
{
    public static string dfu(string format, object arg) => string.Format(format, arg);
}

internal static class ShutdownHelper
{
    public static void dfy() => Console.Out.Flush();
}

internal static class AssemblyNameMatcher
{
    public static bool dgc(string assemblyName, string simpleName) => new AssemblyName(assemblyName).Name == simpleName;
}

internal static class AssemblyNameReader
{
    public static string dga(ResolveEventArgs args) => args.Name;
}

internal static class AssemblyLoader
{
    public static Assembly dge() => Program.ResolveCurrentDomainAssemblyResolve();
}

internal static class AssemblyResolver
{
    public static Assembly dgg(ResolveEventArgs args) => args.RequestingAssembly;
}

internal static class AssemblyPathReader
{
    public static string dgi(Assembly assembly) => assembly.Location;
}

internal static class ResolveErrorFactory
{
    public static string dgk(string format, object arg0, object arg1, object arg2) => string.Format(format, arg0, arg1, arg2);
}

internal static class ErrorReportFactory
{
    public static ConsoleEntry dgm(string message) => new ConsoleEntry.Error(message);
}

/// <summary>
/// Writes errors that do not end the run.
/// </summary>
internal static class ErrorReporter
{
    public static void dgo(ConsoleEntry entry) => MigratorConsoleWriter.Write(entry);

    public static void Report(Exception exception) => MigratorConsoleWriter.Write(new ConsoleEntry.Error(exception.Message));
}

internal static class PathCombiner
{
    public static string dgq(string path1, string path2) => Path.Combine(path1, path2);
}

internal static class Formatter
{
    public static string dgs(string format, object arg) => string.Format(format, arg);
}

internal static class FileInfoFactory
{
    public static FileInfo dgu(string path) => new FileInfo(path);
}

internal static class FileExistenceChecker
{
    public static bool dgw(FileInfo file) => file.Exists;
}

internal static class FileInfoPathReader
{
    public static string dgy(FileInfo file) => file.FullName;
}

internal static class FileNotFoundExceptionFactory
{
    public static FileNotFoundException dha(string path) => new FileNotFoundException(path, path);
}

internal static class AssemblyFileLoader
{
    public static Assembly dhg(string path) => Assembly.LoadFrom(path);
}
