/*
 * Owns one temporary attachment folder per instance. The constructor picks a new path and creates
 * the folder. CleanUp later deletes the folder's top-level files and then the folder itself.
 */
using System.Linq;

namespace Obrabex.Applications.SdxViewer.Common
{
    internal sealed class EnviromentConfiguration : IEnviromentConfiguration
    {
        private readonly IFileAccess _fileAccess;
        private readonly IDirectoryAccess _directoryAccess;

        public EnviromentConfiguration(
            IFileAccess fileAccess,
            IDirectoryAccess directoryAccess)
        {
            _fileAccess = fileAccess;
            _directoryAccess = directoryAccess;
            // AttachmentTempPath returns a new unique path on every call, so the path is fixed
            // once here and all later use must go through TemporaryPath.
            TemporaryPath = directoryAccess.AttachmentTempPath();

            // Check if the directory does not exist, create it
            if (!directoryAccess.Exists(TemporaryPath))
            {
                directoryAccess.Create(TemporaryPath);
            }
        }

        /// <inheritdoc/>
        public string TemporaryPath { get; }

        /// <inheritdoc />
        public void CleanUp()
        {
            // Get the files
            var files = _directoryAccess.GetFiles(TemporaryPath).ToList();

            // Remove each file
            files.ForEach(x => _fileAccess.Delete(x));

            // Remove ourself
            _directoryAccess.Delete(TemporaryPath);
        }
    }
}
