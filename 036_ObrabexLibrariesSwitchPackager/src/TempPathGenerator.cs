/*
 * Creates and returns a per-package directory under the system temp path through the injected
 * directory service.
 */
using Obrabex.Libraries.FileOperations.Contracts;
using System;
using System.IO;

namespace Obrabex.Libraries.SwitchPackager
{
    internal class TempPathGenerator : ITempPathGenerator
    {
        private readonly IDirectoryService _directory;

        public TempPathGenerator(IDirectoryService directory)
        {
            _directory = directory;
        }

        public string ForPackage(Guid packageId)
        {
            // The N format writes the Guid as 32 hex digits without hyphens, so the folder is
            // switch/eswo- followed by those digits.
            var packageDirectory = Path.Combine(Path.GetTempPath(), "switch", $"eswo-{packageId:N}");
            _directory.CreateDirectory(packageDirectory);
            return packageDirectory;
        }
    }
}
