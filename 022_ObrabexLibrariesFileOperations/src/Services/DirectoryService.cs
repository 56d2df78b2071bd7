/*
 * Creates directories and turns any exception into a None carrying it, so callers branch on the
 * Option.
 */
using System;
using System.IO;
using Obrabex.Libraries.FileOperations.Contracts;
using Optional;

namespace Obrabex.Libraries.FileOperations.Services
{
    public class DirectoryService : IDirectoryService
    {
        public Option<DirectoryInfo, Exception> CreateDirectory(string directoryName)
        {
            try
            {
                // Directory.CreateDirectory also creates missing parent folders and returns the
                // existing directory without error if it is already there.
                return Option.Some<DirectoryInfo, Exception>(Directory.CreateDirectory(directoryName));
            }
            catch (Exception ex)
            {
                return Option.None<DirectoryInfo, Exception>(ex);
            }
        }
    }
}
