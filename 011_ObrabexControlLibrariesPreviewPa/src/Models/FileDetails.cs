using System;
using System.Windows.Media;

namespace Obrabex.ControlLibraries.PreviewPane.Models
{
    /// <summary>
    /// Details shown for the current selection of the folder view: one file, several files or a folder.
    /// </summary>
    public sealed class FileDetails
    {
        public string Name { get; set; }
        public string TypeDescription { get; set; }
        public ImageSource Icon { get; set; }
        public int FileCount { get; set; }
        public long Size { get; set; }
        public DateTime? Modified { get; set; }
    }
}
