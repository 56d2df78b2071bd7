/*
 * Display row for the file list. It holds FileModel's values plus a shell icon image and a shell
 * type name, filled in by FilesToListConverter.
 */
using System;
using System.Windows.Media;

namespace Obrabex.ControlLibraries.PackageProperties.Models
{
    internal sealed class FileWithIconModel
    {
        public string Name { get; set; }

        public long Size { get; set; }

        public DateTime Modified { get; set; }

        public ImageSource Icon { get; set; }

        public string Type { get; set; }
    }
}
