/*
 * Finds trace definitions in library assemblies and registers them with Autofac. ScanAssemblies
 * locates the running assembly's directory, and AttemptToRegister loads each matching DLL and
 * picks its concrete public IDoTrace types. RegisterTracer then instantiates each one and calls
 * its generic Register. Failures are written to Trace and skipped, so one bad file or type does
 * not stop the rest.
 */
namespace Obrabex.Libraries.Diagnostics;

using System.Diagnostics;
using System.Reflection;
using Autofac;
using Contracts;
using Obrabex.Common.Diagnostics;

public static class DependencyLoader
{
    /// <summary>
    /// Registers trace sources from every Obrabex.Libraries.* and Obrabex.ControlLibraries.* DLL
    /// that sits beside this assembly.
    /// </summary>
    public static void ScanAssemblies(ContainerBuilder builder)
    {
        // CodeBase gives the load location as a URI; Location is the fallback when that directory
        // is null.
        var assemblyLocation = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath) ??
                                 Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        if (assemblyLocation != null)
        {
            new DirectoryInfo(assemblyLocation)
                .GetFiles("Obrabex.Libraries.*.dll")
                .ToList()
                .ForEach(file => AttemptToRegister(builder, file));

            new DirectoryInfo(assemblyLocation)
                .GetFiles("Obrabex.ControlLibraries.*.dll")
                .ToList()
                .ForEach(file => AttemptToRegister(builder, file));
        }
    }

    private static void AttemptToRegister(ContainerBuilder builder, FileInfo file)
    {
        try
        {
            Assembly
                .LoadFrom(file.FullName)
                .GetExportedTypes()
                .Where(x => !x.IsInterface && !x.IsAbstract && typeof(IDoTrace).IsAssignableFrom(x))
                .ToList()
                .ForEach(x => RegisterTracer(builder, x));
        }
        catch (Exception ex)
        {
            Trace.Write(ex.Message + ex.StackTrace);
        }
    }

    private static void RegisterTracer(ContainerBuilder builder, Type tracer)
    {
        try
        {
            // Needs a public parameterless constructor, and types with an empty SourceName are
            // skipped. If OfType is not a struct, MakeGenericMethod throws and the catch below
            // logs it.
            if (Activator.CreateInstance(tracer) is IDoTrace t && !string.IsNullOrEmpty(t.SourceName))
            {
                var type = t.OfType;
                t.GetType().GetMethod("Register").MakeGenericMethod(type).Invoke(t, new object[] { builder });
            }
        }
        catch (Exception ex)
        {
            Trace.Write(ex.Message + ex.StackTrace);
        }
    }
}
