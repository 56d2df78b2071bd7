using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography;

namespace Obrabex.Sdx.Common
{
    /// <summary>
    /// Overwrites files with random data, then 0xFF, then 0x00, and only then deletes them. The
    /// overwrite buffer size is chosen per instance.
    /// </summary>
    public class SecureDelete
    {
        /// <summary>A delegate to represent the finishing of erasing a list of files</summary>
        public delegate void Erased();

        /// <summary>A file is about to be deleted</summary>
        /// <param name="filename">Name of the file</param>
        public delegate void FileDeleting(string filename);

        /// <summary>
        /// An error handler can set args.Handled to stop the retry. If it leaves Handled false, the
        /// same file is retried.
        /// </summary>
        public delegate void FileDeleteError(string filename, Exception error, HandledEventArgs args);

        /// <summary>Event fired when list of files have been erased</summary>
        public event Erased OnErasingComplete;

        public event FileDeleting OnBeginFileDelete;
        public event FileDeleteError OnFileDeleteError;

        private readonly int _bufferSize;

        /// <summary>Secure Delete Constructor</summary>
        /// <param name="bufferSize">The Buffer size to use to write over a file data to</param>
        public SecureDelete(int bufferSize)
        {
            _bufferSize = bufferSize;
        }

        /// <summary>Securely delete a file</summary>
        /// <param name="fileName">Full path to the file to delete</param>
        public static void DeleteFile(string fileName)
        {
            // Clears read-only and similar attributes so the file can be opened for writing and
            // then deleted.
            File.SetAttributes(fileName, FileAttributes.Normal);
            using (var f = File.Open(fileName, FileMode.Open, FileAccess.ReadWrite))
            {
                // This static path always uses a fixed buffer of 0xC18 bytes for all three passes.
                FillStreamRandom(f, 0xC18);
                FillStream(f, 0xFF, 0xC18);
                FillStream(f, 0x00, 0xC18);
                // The file is closed before deleting, because File.Delete fails on a file this
                // process still holds open.
                f.Close();
                File.Delete(fileName);
            }
        }

        /// <summary>Delete a list of files and folders securely, overwriting each file 3 times with a buffer size of _bufferSize
        /// Each folder will be deleted after its contents</summary>
        /// <param name="items">Enumerable list of files</param>
        public void Delete(IEnumerable<string> items)
        {
            // Paths that are neither an existing file nor an existing directory are skipped.
            // Completion is raised even if some deletions failed.
            foreach (var item in items)
            {
                if (File.Exists(item))
                {
                    Delete(item);
                }
                else if (Directory.Exists(item))
                {
                    DeleteDirectory(item);
                }
            }

            if (OnErasingComplete != null)
            {
                OnErasingComplete();
            }
        }


        /// <summary>
        /// Delete a directory/folder + contents.
        /// </summary>
        private void DeleteDirectory(string path)
        {
            var currentDir = new DirectoryInfo(path);
            // Files are wiped individually before the directory is removed. A recursive
            // Directory.Delete alone would only unlink them.
            foreach (var fileInfo in currentDir.GetFiles())
            {
                if ((fileInfo.Attributes & FileAttributes.ReparsePoint) != 0)
                {
                    continue;
                }
                Delete(fileInfo.FullName);
            }
            foreach (var dirInfo in currentDir.GetDirectories())
            {
                if ((dirInfo.Attributes & FileAttributes.ReparsePoint) != 0)
                {
                    continue;
                }
                DeleteDirectory(dirInfo.FullName);
            }
            try
            {
                // Access and in-use errors are ignored, so the directory may remain even after its
                // files were wiped.
                Directory.Delete(path, true);
            }
            catch (UnauthorizedAccessException) { }
            catch (IOException) { } // Directory in use

        }

        /// <summary>Delete a file overwriting each file 3 times with a buffer size of _bufferSize</summary>
        /// <param name="fileName">Full path to the file</param>
        private void Delete(string fileName)
        {
        retryDelete:
            if (OnBeginFileDelete != null)
            {
                OnBeginFileDelete(Path.GetFileName(fileName));
            }
            try
            {
                if (File.Exists(fileName))
                {
                    File.SetAttributes(fileName, FileAttributes.Normal);
                    using (FileStream f = File.Open(fileName, FileMode.Open, FileAccess.ReadWrite))
                    {
                        Delete(f);
                        f.Close();
                        File.Delete(fileName);
                    }
                }
            }
            catch (Exception e)
            {
                if (OnFileDeleteError != null)
                {
                    var args = new HandledEventArgs();
                    OnFileDeleteError(fileName, e, args);
                    if (!args.Handled)
                    {
                        goto retryDelete;
                    }
                }
            }
        }

        /// <summary>Delete a stream overwriting each file 3 times with a buffer size of _bufferSize</summary>
        /// <param name="stream">The stream we want to delete</param>
        private void Delete(Stream stream)
        {
            FillStreamRandom(stream, _bufferSize);
            FillStream(stream, 0xff, _bufferSize);
            FillStream(stream, 0x00, _bufferSize);
        }

        /// <summary>
        /// Writes random blocks from the current position, not from 0. Writes are whole buffers, so
        /// the file can grow by up to bufferSize - 1 bytes.
        /// </summary>
        internal static void FillStreamRandom(Stream stream, int bufferSize)
        {
            if (!stream.CanWrite)
            {
                throw new InvalidOperationException("Unable to wipe stream stream doesn't support write");
            }

            using (var r = RandomNumberGenerator.Create())
            {
                var buffer = new byte[bufferSize];
                var length = stream.Length;
                long pos = 0;

                while (pos < length)
                {
                    r.GetBytes(buffer);
                    stream.Write(buffer, 0, buffer.Length);
                    pos += buffer.Length;
                }
            }
            stream.Flush();
        }

        internal static void FillStream(Stream stream, byte b, int bufferSize)
        {
            if (!stream.CanSeek)
            {
                throw new InvalidOperationException("Unable to wipe stream stream doesn't support Seek");
            }

            if (!stream.CanWrite)
            {
                throw new InvalidOperationException("Unable to wipe stream stream doesn't support write");
            }

            // Each fixed pass starts at offset 0 and covers Length as read after the earlier
            // passes.
            stream.Seek(0, SeekOrigin.Begin);
            var length = stream.Length;
            var data = new Byte[bufferSize];
            for (var i = 0; i < bufferSize; ++i)
            {
                data[i] = b;
            }

            // Full blocks are written first. For example, a length of 10000 with a buffer of 4096
            // gives two blocks, and the remaining 1808 bytes are written below.
            for (long p = 0; p < (length / bufferSize); p++)
            {
                stream.Write(data, 0, bufferSize);
            }

            // Write the remainder of the data
            if (stream.Position != stream.Length)
            {
                stream.Write(data, 0, (int)(stream.Length - stream.Position));
            }

            stream.Flush();
        }
    }
}
