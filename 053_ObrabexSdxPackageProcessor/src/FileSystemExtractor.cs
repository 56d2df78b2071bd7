/*
 * Supplies file-system data for container nodes: it fills file metadata from a path given as
 * source hint and opens the stream to read from. Streams whose Extra is 1000 take their data from
 * a byte array hint instead of a path. When opening a file fails with an IOException, the
 * FileAccessError event lets a handler choose to retry or cancel.
 */
using Obrabex.Sdx.Container;
using System;
using System.IO;

namespace Obrabex.Sdx.PackageProcessor
{
    public sealed class FileSystemInfoProvider : IInfoProvider
    {
        public event EventHandler<FileAccessErrorEventArgs> FileAccessError;

        public void UpdateDirectoryEntry(INode node, IStreamInfo streamInfo, object sourceHint)
        {
            IFileNode file = node.ToFile();
            // An Extra value of 1000 sets all three timestamps to the current UTC time and leaves
            // the length alone.
            if ((file != null) && (streamInfo.Extra == 1000))
            {
                file.ModificationTimeUtc = file.CreationTimeUtc = file.LastAccessTimeUtc = DateTime.UtcNow;                
            }
            else
            {
                string path = (string)sourceHint;
                // Otherwise the hint is read as a file path string, and a null or empty path
                // leaves the node untouched.
                if ((file != null) && (!String.IsNullOrEmpty((path))))
                {                    
                    var fileInfo = new FileInfo(path);
                    file.LastAccessTimeUtc = fileInfo.LastAccessTimeUtc;
                    file.ModificationTimeUtc = fileInfo.LastWriteTimeUtc;
                    file.CreationTimeUtc = fileInfo.CreationTimeUtc;
                    file.LengthUncompressed = fileInfo.Length;
                    
                }
            }        
        }

        public Stream Open (INode node, IStreamInfo streamInfo, object sourceHint) {
            string path = null;
            try
            {
                if (streamInfo.Extra == 1000 && sourceHint != null)
                {
                    return new MemoryStream((sourceHint as byte[]));
                }

                path = (string)sourceHint;

                // Only the default stream is read from disk, opened read-only while other
                // processes may still read and write it. Named streams get null.
                if (!String.IsNullOrEmpty(path) && String.IsNullOrEmpty(streamInfo.Name))
                {
                    return File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);                                                       
                }

                return null;
            }
            catch (IOException ex)
            {
                FileAccessErrorEventArgs args = new FileAccessErrorEventArgs(path, ex.Message);
                OnFileAccessError(args);

                // Result defaults to Cancel, so with no handler the error ends the operation. Any
                // other result calls Open again, repeating until it succeeds or a handler cancels.
                if (args.Result == FileAccessErrorResult.Cancel)
                {
                    throw new OperationCanceledException("User cancelled due to locked file");
                }
                else
                {
                    return Open(node, streamInfo, sourceHint);
                }
            }
        }

        private void OnFileAccessError(FileAccessErrorEventArgs args) {
            if (FileAccessError != null) FileAccessError(this, args);
        }

        private void removeNode(INode node)
        {
            if (node.Parent != null) {
                node.Parent.ToWritable().ToDirectory().DeleteChild(node.NodeId);
            }
        }
    }

    public class FileAccessErrorEventArgs : EventArgs
    {
        public FileAccessErrorEventArgs(string filename, string message)
        {
            Filename = filename; Message = message;
            // Cancel is the default, so an unhandled error stops rather than retries.
            Result = FileAccessErrorResult.Cancel;
        }

        public string Message { get; private set; }

        public string Filename { get; private set; }

        public FileAccessErrorResult Result { get; set; }
    }
}
