/*
 * Implements the file operations on System.IO, wrapping each call in try/catch. Any exception
 * comes back as a None holding it, and a completed call as a Some with its result. Move, delete
 * and write produce no value, so they return Some(true). The existence checks always return Some
 * with the bool. Metadata comes through the injected provider.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Obrabex.Libraries.FileOperations.Contracts;
using Obrabex.Libraries.FileOperations.Provider;
using Obrabex.Libraries.FileOperations.Services.Zip;
using Optional;

namespace Obrabex.Libraries.FileOperations.Services
{
    public class FileService : IFileService
    {
        private readonly IFileOpFileInfoProvider _fileProvider;

        public FileService(IFileOpFileInfoProvider fileProvider)
        {
            _fileProvider = fileProvider;
        }

        public IKnownPaths KnownPaths => new KnownPaths();

        public Option<bool> FileExists(string path)
        {
            // File.Exists returns false rather than throwing for null, empty, invalid or
            // inaccessible paths, so this is always Some.
            return Option.Some<bool>(System.IO.File.Exists(path));
        }

        public Option<Stream, Exception> FileOpen(
            string path,
            FileMode fileMode,
            FileAccess fileAccess,
            FileShare fileShare)
        {
            try
            {
                return Option.Some<Stream, Exception>(System.IO.File.Open(path, fileMode, fileAccess, fileShare));
            }
            catch (Exception ex)
            {
                return Option.None<Stream, Exception>(ex);
            }
        }

        public Option<bool, Exception> FileMove(string sourcePath, string destPath)
        {
            try
            {
                // File.Move throws if the destination already exists or the source is missing;
                // either case ends as None.
                System.IO.File.Move(sourcePath, destPath);
                return Option.Some<bool, Exception>(true);
            }
            catch (Exception ex)
            {
                return Option.None<bool, Exception>(ex);
            }
        }

        public Option<bool, Exception> FileDelete(string path)
        {
            try
            {
                // File.Delete does not throw when the file is missing, so deleting an absent file
                // still returns Some(true).
                System.IO.File.Delete(path);
                return Option.Some<bool, Exception>(true);
            }
            catch (Exception ex)
            {
                return Option.None<bool, Exception>(ex);
            }
        }

        public Option<Libraries.FileOperations.IoModels.IFileOpFileInfo, Exception> FileInfo(string path)
        {
            try
            {
                // Only errors raised while building the wrapper, such as a malformed path, are
                // caught here; a missing file shows up later when Length is read.
                return Option.Some<IoModels.IFileOpFileInfo, Exception>(_fileProvider.InfoForFile(path));
            }
            catch (Exception ex)
            {
                return Option.None<IoModels.IFileOpFileInfo, Exception>(ex);
            }
        }

        public Option<IEnumerable<string>, Exception> ListDirectoryFiles(string path, string searchPattern)
        {
            try
            {
                var directoryInfo = new DirectoryInfo(path);
                // GetFiles runs eagerly, so a missing directory throws inside the try. For
                // example, pattern "*.txt" returns full paths of matching files directly inside
                // path, not in subfolders.
                var files = directoryInfo.GetFiles(searchPattern);
                var paths = files.Select(d => d.FullName);
                return Option.Some<IEnumerable<string>, Exception>(paths);
            }
            catch (Exception ex)
            {
                return Option.None<IEnumerable<string>, Exception>(ex);
            }
        }

        public Option<StreamWriter, Exception> CreateStreamWriterFrom(Stream sourceStream)
        {
            try
            {
                // A stream that cannot be written makes the constructor throw, giving None;
                // disposing the writer later also disposes the stream.
                return Option.Some<StreamWriter, Exception>(new StreamWriter(sourceStream));
            }
            catch (Exception ex)
            {
                return Option.None<StreamWriter, Exception>(ex);
            }
        }

        public Option<string, Exception> ReadFromFile(string path)
        {
            try
            {
                return Option.Some<string, Exception>(System.IO.File.ReadAllText(path));
            }
            catch (Exception ex)
            {
                return Option.None<string, Exception>(ex);
            }
        }

        public Option<bool, Exception> WriteToFile(string path, string textToWrite)
        {
            try
            {
                // WriteAllText creates the file or overwrites an existing one in full.
                System.IO.File.WriteAllText(path, textToWrite);
                return Option.Some<bool, Exception>(true);
            }
            catch (Exception ex)
            {
                return Option.None<bool, Exception>(ex);
            }
        }

        public Option<IZippedArchive, Exception> CreateZipArchive(
            Stream destination,
            ZipArchiveMode mode,
            bool leaveOpen)
        {
            try
            {
                // The ZipArchive constructor checks the stream against mode; for example, Read on
                // a stream that is not a valid zip throws, giving None.
                return Option.Some<IZippedArchive, Exception>(new ZippedArchive(new System.IO.Compression.ZipArchive(destination, mode, leaveOpen)));
            }
            catch (Exception ex)
            {
                return Option.None<IZippedArchive, Exception>(ex);
            }
        }

        public Option<bool> DirectoryExists(string path)
        {
            // Directory.Exists returns false instead of throwing on bad input, so this is always
            // Some.
            return Option.Some<bool>(Directory.Exists(path));
        }
    }

    public class KnownPaths : IKnownPaths
    {
        /// <summary>
        /// Combines the per-user ApplicationData folder with fixed subfolders and the file name,
        /// recomputed on each read.
        /// </summary>
        public string UsernameCache =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "obrabex", "6", "login.dat");
    }
}
