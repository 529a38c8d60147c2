/*
 * Console entry point that runs argument-driven commands synchronously, turns Ctrl+C into
 * cooperative cancellation, and loads Autofac from a plugin folder when normal probing fails.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting;

internal class Program
{
    /// <summary>
    /// The static field starts timing when the type is initialized, so Elapsed covers nearly the
    /// whole run.
    /// </summary>
    static readonly System.Diagnostics.Stopwatch s_stopwatch = System.Diagnostics.Stopwatch.StartNew();
    static bool cancelKeyPressed;

    static int Main(string[] args)
    {
        int returnCode = default;

        // The handler has to be attached before RunAsync first touches Autofac-dependent code.
        AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

        var cancellationTokenSource = new CancellationTokenSource();

        Console.CancelKeyPress += (sender, eventArgs) =>
        {
            // Setting Cancel keeps the process alive, so RunAsync can observe the token and still
            // produce a return code.
            eventArgs.Cancel = true;
            cancelKeyPressed = true;
            cancellationTokenSource.Cancel();
        };

        // GetResult blocks and rethrows the original exception rather than wrapping it.
        returnCode = ArgumentParser.RunAsync(args, cancellationTokenSource.Token).GetAwaiter().GetResult();

        // Timing and the exit code are printed only when the run was interrupted.
        if (cancelKeyPressed)
        {
            Console.WriteLine("Elapsed time: {0}", s_stopwatch.Elapsed);
            Console.WriteLine("Exit code: {0}", returnCode);
            Console.Out.Flush();
        }

        return returnCode;
    }    

    static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
    {

        try
        {
            // Only Autofac is redirected, and returning null leaves every other assembly to fail
            // normally.
            if (new AssemblyName(args.Name).Name == "Autofac")
                return ResolveCurrentDomainAssemblyResolve();

            return null;
        }
        catch (Exception ex)
        {
            // Any error, including the missing-file exception below, is written out and the
            // resolution fails with null.
            var requestingAssembly = args.RequestingAssembly;
            MigratorConsoleWriter.Write(new ConsoleEntry.Error(string.Format(
                "Cannot assemblies in app domain (Probable cause: system is imcompatible)\n\t. Assembly name: {0}.\nRequesting assembly: {1}.",
                args.Name,
                requestingAssembly == null ? null : requestingAssembly.Location,
                ex)));
            return null;
        }
    }

    static Assembly ResolveCurrentDomainAssemblyResolve()
    {
        // The plug-in folder lies under the application's base directory.
        const string folder = @"Plugins\Database";
        const string targetFramework = @"net6.0";

        // For a base directory of C:\App\ this gives C:\App\Plugins\Database\net6.0\Autofac.dll.
        var path1 = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folder, targetFramework);
        var name = "Autofac";

        var file = new FileInfo(Path.Combine(path1, string.Format("{0}.dll", name)));

        if (!file.Exists)
            throw new FileNotFoundException(file.FullName, file.FullName);

        return Assembly.LoadFrom(file.FullName);
    }
}
