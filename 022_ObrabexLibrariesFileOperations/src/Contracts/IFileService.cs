/*
 * Declares the synchronous file, directory and zip operations the library exposes, each returning
 * an Optional value. Most return a Some with the result or a None carrying the caught exception.
 * FileExists and DirectoryExists use a single-type Option with no exception channel. IKnownPaths
 * supplies fixed file locations.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Obrabex.Libraries.FileOperations.IoModels;
using Obrabex.Libraries.FileOperations.Services.Zip;
using Optional;

namespace Obrabex.Libraries.FileOperations.Contracts
{
    public interface IFileService
    {
        IKnownPaths KnownPaths { get; }

        Option<bool> FileExists(string path);

        Option<Stream, Exception> FileOpen(
            string path,
            FileMode fileMode,
            FileAccess fileAccess,
            FileShare fileShare);

        Option<bool, Exception> FileMove(string sourcePath, string destPath);

        Option<bool, Exception> FileDelete(string path);

        /// <summary>
        /// Returns a wrapper around file metadata rather than the length itself, so reading the
        /// size happens later, outside this Option.
        /// </summary>
        Option<IFileOpFileInfo, Exception> FileInfo(string path);

        Option<IEnumerable<string>, Exception> ListDirectoryFiles(string path, string searchPattern);

        Option<StreamWriter, Exception> CreateStreamWriterFrom(Stream sourceStream);

        Option<string, Exception> ReadFromFile(string path);

        Option<bool, Exception> WriteToFile(string path, string textToWrite);

        Option<IZippedArchive, Exception> CreateZipArchive(
            Stream destination,
            ZipArchiveMode mode,
            bool leaveOpen);

        Option<bool> DirectoryExists(string path);
    }

    public interface IKnownPaths
    {
        string UsernameCache { get; }
    }
}
