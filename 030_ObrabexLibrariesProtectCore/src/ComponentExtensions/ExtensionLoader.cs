/*
 * Loads optional extension assemblies from the folder holding this assembly and creates one
 * implementation of a requested interface from each. Both public loaders find that folder, combine
 * it with a fixed file name and pass the result to FindExtension. FindExtension returns null
 * rather than throwing when the file is missing, cannot be loaded or holds no matching type.
 */
using Obrabex.Libraries.SessionManagement;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Obrabex.Libraries.ProtectCore.ComponentExtensions
{
    public static class ExtensionLoader
    {
        public static IExtendSession LoadSessionExtension()
        {
            // Prefers the CodeBase URI turned into a local path and falls back to Location; if no
            // folder is found, the method returns null.
            var currentAssemblyDirectoryName = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath) ?? Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            return currentAssemblyDirectoryName == null
                ? null
                : FindExtension<IExtendSession>(new FileInfo(Path.Combine(currentAssemblyDirectoryName,
                    "Obrabex.Libraries.ClientExtensions.dll")));
        }

        public static IReplaceIocContainer LoadReplaceIocExtension()
        {
            var currentAssemblyDirectoryName = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath) ?? Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            return currentAssemblyDirectoryName == null
                ? null
                : FindExtension<IReplaceIocContainer>(new FileInfo(Path.Combine(currentAssemblyDirectoryName,
                    "Obrabex.Stubs.Protection.dll")));
        }

        private static T FindExtension<T>(FileInfo file) where T : class
        {
            try
            {
                // Only public, concrete types assignable to T qualify; when several match, the
                // first one returned is used.
                var implementations = Assembly.LoadFrom(file.FullName).GetExportedTypes().Where(
                    x => !x.IsInterface && !x.IsAbstract
                    && typeof(T).IsAssignableFrom(x)).ToList();
                if (implementations.Any())
                {
                    // The type needs a public parameterless constructor; otherwise the exception
                    // is traced and null is returned.
                    return Activator.CreateInstance(implementations.First()) as T;
                }
            }
            catch (BadImageFormatException bex)
            {
                Trace.Write("None .net dll found while looking for extension and can be safely ignored: " + bex.FileName);
            }
            catch (Exception e)
            {
                Trace.Write(e.Message + e.StackTrace);
            }
            return null;
        }
    }
}
