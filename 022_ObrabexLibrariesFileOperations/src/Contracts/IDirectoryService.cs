/*
 * Declares directory creation that reports failure as an exception value instead of throwing.
 */
using System;
using System.IO;
using Optional;

namespace Obrabex.Libraries.FileOperations.Contracts
{
    public interface IDirectoryService
    {
        Option<DirectoryInfo, Exception> CreateDirectory(string directoryName);
    }
}
