/*
 * Mutable record of one file in a package. It holds the name, the uncompressed size in bytes and
 * the modification time, which PopulateFileModels fills from the container's UTC timestamp.
 */
using System;

namespace Obrabex.ControlLibraries.PackageProperties.Models
{
    public class FileModel
    {
        public FileModel(
            string name,
            long size,
            DateTime modified
            )
        {
            Name = name;
            Size = size;
            Modified = modified;
        }

        public string Name { get; set; }

        public long Size { get; set; }

        public DateTime Modified { get; set; }
    }
}
