using System.Collections.Generic;

namespace Obrabex.Applications.SdxViewer.Common
{
    /// <summary>
    /// Provides an interface for <see cref="System.IO.Directory" />
    /// </summary>
    /// <remarks>
    /// We use our own directory access interface so we can create an easy implementation for unit tests.
    /// </remarks>
    public interface IDirectoryAccess
    {
        /// <summary>
        /// Determines whether the directory exists.
        /// </summary>
        /// <param name="path">The full path.</param>
        bool Exists(string path);

        /// <summary>
        /// Create the directory
        /// </summary>
        /// <param name="path">The full path.</param>
        void Create(string path);

        /// <summary>
        /// Delete the directory and all files and subdirectories contained with
        /// </summary>
        /// <param name="path">The full path.</param>
        void Delete(string path);

        /// <summary>
        /// Gets all filenames for the directory
        /// </summary>
        /// <param name="dir">The directory</param>
        /// <returns>All files names for the directory</returns>
        IEnumerable<string> GetFiles(string dir);

        /// <summary>
        /// Returns a temporary path for this user and session for storing MSG files
        /// </summary>
        /// <returns>A temporary path</returns>
        string AttachmentTempPath();
    }
}
