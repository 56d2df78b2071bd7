using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Obrabex.ControlLibraries.PreviewPane.Models;

namespace Obrabex.ControlLibraries.PreviewPane.Factories
{
    /// <summary>
    /// Builds the details panel of the folder view from a file selection or a directory.
    /// </summary>
    public sealed class FileDetailsFactory
    {
        private readonly ImageSource _folderIcon;

        public FileDetailsFactory(ImageSource folderIcon)
        {
            _folderIcon = folderIcon;
        }

        /// <summary>One file gives its own details; several give their count and total size; none gives null.</summary>
        public FileDetails CreateFileDetails(IEnumerable<FileNodeWithIcon> files)
        {
            var list = files.ToList();
            if (list.Count == 0)
            {
                return null;
            }

            var single = list.Count == 1 ? list[0] : null;
            return new FileDetails
            {
                Name = single?.FileNode.Name,
                TypeDescription = single?.TypeDescription,
                Icon = single?.Icon,
                Modified = single?.FileNode.ModificationTimeUtc.ToLocalTime(),
                FileCount = list.Count,
                Size = list.Sum(f => f.FileNode.LengthUncompressed ?? 0),
            };
        }

        /// <summary>A directory counts and sizes every file below it; null gives null.</summary>
        public FileDetails CreateFileDetails(TreeViewItemModel directory)
        {
            if (directory == null)
            {
                return null;
            }

            var files = AllFiles(directory).ToList();
            return new FileDetails
            {
                Name = directory.Name,
                Icon = _folderIcon,
                FileCount = files.Count,
                Size = files.Sum(f => f.LengthUncompressed ?? 0),
            };
        }

        private static IEnumerable<Sdx.Container.IFileNode> AllFiles(TreeViewItemModel directory)
        {
            return directory.Attachments.Concat(directory.Children.SelectMany(AllFiles));
        }
    }
}
