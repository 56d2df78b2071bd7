using System.Windows.Media;
using Obrabex.Sdx.Container;

namespace Obrabex.ControlLibraries.PreviewPane.Models
{
    /// <summary>
    /// A package file with the shell's type name and icon for display.
    /// </summary>
    public sealed class FileNodeWithIcon
    {
        public IFileNode FileNode { get; set; }
        public string TypeDescription { get; set; }
        public ImageSource Icon { get; set; }
    }
}
