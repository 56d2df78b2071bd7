/*
 * Mirrors a package directory tree as nested TreeViewItemModel objects, rebuilt on each Build
 * call.
 */
using System.Collections.Generic;
using System.Linq;
using Obrabex.ControlLibraries.PreviewPane.Models;
using Obrabex.Sdx.Container;

namespace Obrabex.ControlLibraries.PreviewPane.Factories
{
    /// <summary>
    /// Turns a package directory into the folder view's tree, the given directory being the one top item.
    /// </summary>
    public sealed class TreeViewModelBuilder
    {
        private readonly IDirectoryNode _root;

        private TreeViewModelBuilder(IDirectoryNode root)
        {
            _root = root;
        }

        public static TreeViewModelBuilder Create(IDirectoryNode root) => new TreeViewModelBuilder(root);

        public IEnumerable<TreeViewItemModel> Build() => new[] { Build(_root) };

        /// <summary>
        /// Recurses once per directory: file entries become Attachments, directory entries become
        /// Children, and other entries are dropped. A root holding a.txt and a folder docs with
        /// b.txt gives one item with Attachments [a.txt] and one child docs with Attachments
        /// [b.txt].
        /// </summary>
        private static TreeViewItemModel Build(IDirectoryNode directory)
        {
            return new TreeViewItemModel
            {
                Name = directory.Name,
                Attachments = directory.Entries.OfType<IFileNode>().ToList(),
                Children = directory.Entries.OfType<IDirectoryNode>().Select(Build).ToList(),
            };
        }
    }
}
