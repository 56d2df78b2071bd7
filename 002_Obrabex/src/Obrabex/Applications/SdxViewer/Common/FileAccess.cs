using System;
using System.IO;

namespace Obrabex.Applications.SdxViewer.Common
{
    /// <summary>
    /// Providers File Access
    /// </summary>
    /// <remarks>
    /// We use our own file access interface so we can create an easy implementation for unit tests.
    /// </remarks>
    /// <seealso cref="IFileAccess" />
    internal sealed class FileAccess : IFileAccess
    {
        /// <inheritdoc />
        public bool FileExists(string filename)
        {
            return File.Exists(filename);
        }

        /// <inheritdoc />
        public void Delete(string filename)
        {
            // Errors are swallowed; a file that could not be deleted stays on disk silently.
            try
            {
                File.Delete(filename);
            }
            catch (Exception)
            {
                // Do nothing
            }
        }
    }
}
