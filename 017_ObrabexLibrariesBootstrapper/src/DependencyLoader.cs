/*
 * Finds DLLs beside the executing assembly by file pattern, loads each one, and lets every public
 * concrete IObrabexDiscoverable type in it add registrations to the given builder. Load or
 * registration failures are written to Trace and swallowed per file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Autofac;

namespace Obrabex.Libraries.Bootstrapper;

public static class DependencyLoader
{
    public static void ScanAssemblies(ContainerBuilder builder, string searchPattern = "Obrabex.*.dll")
    {
        // Uses the CodeBase URI's local path, falling back to Location only when that yields no
        // directory.
        var directoryName = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath)
                            ?? Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        if (directoryName != null)
            // Get only DLLs matching the pattern and then try and construct a type which is IObrabexDiscoverable
            new DirectoryInfo(directoryName).GetFiles(searchPattern).ToList()
                .ForEach(file => AttemptToRegister(builder, file));
    }
    private static void AttemptToRegister(ContainerBuilder builder, FileInfo file)
    {
        try
        {
            // Types need a public parameterless constructor for CreateInstance; an exception from
            // one type skips the rest of that file but not later files.
            Assembly.LoadFrom(file.FullName).GetExportedTypes()
                .Where(x => !x.IsInterface && !x.IsAbstract)
                // Returns things that only implement IObrabexDiscoverable
                .Where(x => typeof(Contracts.IObrabexDiscoverable).IsAssignableFrom(x))
                .ToList().ForEach(
                    x => (Activator.CreateInstance(x) as Contracts.IObrabexDiscoverable)?.Register(builder));
        }
        catch (BadImageFormatException bif)
        {
            Trace.Write("None .net dll found and can be safely ignored: " + bif.FileName);
        }
        catch (Exception genericException)
        {
            Trace.Write(genericException.Message + genericException.StackTrace);
        }
    }
}
