using System.Collections.Generic;
using Obrabex.Sdx.Container;

namespace Obrabex.ControlLibraries.PreviewPane.Models
{
    /// <summary>
    /// One directory of the package's folder tree: its files and its subdirectories.
    /// </summary>
    public sealed class TreeViewItemModel
    {
        public string Name { get; set; }
        public IEnumerable<IFileNode> Attachments { get; set; }
        public IEnumerable<TreeViewItemModel> Children { get; set; }
    }
}
