using System;
using System.Reflection;
using System.Threading;

internal class Program
{
    static readonly System.Diagnostics.Stopwatch s_stopwatch = StopwatchFactory.dhi();
    static bool cancelKeyPressed;

    /// <summary>
    /// The process exit code is whatever the migration run returns.
    /// </summary>
    static int Main(string[] args)
    {
        int returnCode = default;

        // The resolve handler is hooked before anything else runs, so a failed Autofac load can
        // still be redirected.
        AssemblyResolveRegistrar.dfg(AppDomainProvider.dfe(), CurrentDomain_AssemblyResolve);

        var cancellationTokenSource = new CancellationTokenSource();

        Console.CancelKeyPress += (sender, eventArgs) =>
        {
            // Setting Cancel keeps the process alive after Ctrl+C, so the migration can stop
            // through the token and still return its code.
            eventArgs.Cancel = true;
            cancelKeyPressed = true;
            cancellationTokenSource.Cancel();
        };

        returnCode = ExitCodeRunner.dfq(ArgumentParser.dfo(args, MigrationSourceFactory.dfm(cancellationTokenSource)));

        // Elapsed time and the exit code are printed only when this flag is set.
        if (cancelKeyPressed)
        {
            ElapsedTimeRegistrar.dfs(() => ElapsedTimeReader.dhq(s_stopwatch));
            ConsoleLogger.dfw(ConsoleWriter.dfu("Exit code: {0}", returnCode), Array.Empty<object>());
            ShutdownHelper.dfy();
        }

        return returnCode;
    }    

    static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
    {

        try
        {
            // Only requests for Autofac are redirected. Returning null for other names lets the
            // default failure proceed.
            if (AssemblyNameMatcher.dgc(AssemblyNameReader.dga(args), "Autofac"))
                return AssemblyLoader.dge();

            return null;
        }
        catch (Exception ex)
        {
            var requestingAssembly = AssemblyResolver.dgg(args);
            ErrorReporter.dgo(ErrorReportFactory.dgm(ResolveErrorFactory.dgk(
                "Cannot assemblies in app domain (Probable cause: system is imcompatible)\n\t. Assembly name: {0}.\nRequesting assembly: {1}.",
                AssemblyNameReader.dga(args),
                requestingAssembly == null ? null : AssemblyPathReader.dgi(requestingAssembly),
                ex)));
            return null;
        }
    }

    internal static Assembly ResolveCurrentDomainAssemblyResolve()
    {
        // The plug-in folder lies under the application's base directory.
        const string folder = @"Plugins\Database";
        const string targetFramework = @"net6.0";

        var path1 = PathCombiner.dgq(PathCombiner.dgq(AppDomainProvider.dfe().BaseDirectory, folder), targetFramework);
        var name = "Autofac";

        var file = FileInfoFactory.dgu(PathCombiner.dgq(path1, Formatter.dgs("{0}.dll", name)));

        // A missing DLL throws and is reported by the resolve handler's catch block.
        if (!FileExistenceChecker.dgw(file))
            throw FileNotFoundExceptionFactory.dha(FileInfoPathReader.dgy(file));

        return AssemblyFileLoader.dhg(FileInfoPathReader.dgy(file));
    }
}
