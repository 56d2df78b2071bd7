/*
 * Copies nodes of an opened package to disk. Folders are created and then walked recursively, and
 * file content is streamed from Files.OpenFile into a new file. Files must be set before
 * ExtractNodes is called.
 */
using System;
using System.IO;
using System.Linq;
using Obrabex.Sdx.Container;

namespace Obrabex.Sdx.Project.Container
{
    /// <summary>Writes the nodes of an opened package, folders with their content, below a folder on disk.</summary>
    public class SDXExtractor
    {
        public IFileAccess Files { get; set; }

        public void ExtractNodes(INode[] nodes, string destFolder, Action<INode> extracting)
        {
            foreach (INode node in nodes)
            {
                // The callback runs before each node, folders included, and may be null.
                if (extracting != null)
                    extracting(node);
                // A null name maps to destFolder itself.
                string path = Path.Combine(destFolder, node.Name ?? string.Empty);
                IDirectoryNode dir = node.ToDirectory();
                if (dir != null)
                {
                    Directory.CreateDirectory(path);
                    ExtractNodes(dir.Entries.ToArray(), path, extracting);
                    continue;
                }
                // File.Create overwrites any file already at the path.
                using (Stream source = Files.OpenFile(node.ToFile()))
                using (Stream target = File.Create(path))
                    source.CopyTo(target);
            }
        }
    }
}
