/*
 * Returns the directory of the assembly holding this code, taken from its CodeBase URI and
 * converted to a local file path.
 */
using System;
using System.IO;
using System.Reflection;
using Obrabex.ControlLibraries.DynamicTextControl.Contract;

namespace Obrabex.ControlLibraries.DynamicTextControl
{
    public sealed class FolderFinderFactory : IFolderFinderFactory
    {
        public string LanguageFileFolder()
        {
            return Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
        }
    }
}
