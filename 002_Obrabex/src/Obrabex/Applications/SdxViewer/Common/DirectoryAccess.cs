/*
 * Wraps System.IO directory calls behind IDirectoryAccess and builds a new temporary folder path
 * for attachments on each call.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Obrabex.Applications.SdxViewer.Common
{
    /// <inheritdoc />
    internal sealed class DirectoryAccess : IDirectoryAccess
    {
        /// <inheritdoc />
        public bool Exists(string path)
        {
            return Directory.Exists(path);
        }

        /// <inheritdoc />
        public void Create(string path)
        {
            Directory.CreateDirectory(path);
        }

        /// <inheritdoc />
        public void Delete(string path)
        {
            // Every exception is swallowed, so a locked or vanished folder is simply left, with no
            // error reaching the caller.
            try
            {
                if (Exists(path))
                {
                    Directory.Delete(path, true);
                }
            }
            catch (Exception)
            {
                // Do nothing
            }
        }

        /// <inheritdoc />
        public string AttachmentTempPath()
        {
            // Each call yields a new path, the temp folder plus switch plus eswo- followed by 32
            // hex digits (the N format drops dashes). Nothing is created on disk here.
            return Path.Combine(Path.GetTempPath(), "switch", $"eswo-{Guid.NewGuid():N}");
        }

        /// <inheritdoc />
        public IEnumerable<string> GetFiles(string dir)
        {
            // Lists files at the top level only; subfolders are not searched.
            return Directory.GetFiles(dir);
        }
    }
}
