/*
 * Extracts files from a container through an IContainerReader and remembers where each node was
 * written. ExtractNode copies one node's stream to a file in 4 KB chunks and marks the file as
 * coming from the internet zone. It then records the path under the node ID so Open can later
 * start the file with the shell. ExtractAllNodes walks every node under a root, applies an
 * optional filter, and extracts each file node into one folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Obrabex.Sdx.Container;
using Obrabex.Sdx.PackageProcessor;

namespace Obrabex.Sdx.Office.Outlook.SecureMail
{
    /// <summary>
    /// Provides utility method for extracting one or all nodes from a switch package.
    /// </summary>
    internal sealed class NodeExtractor : INodeHandler 
    {
        private readonly IContainerReader                  _reader;
        /// <summary>
        /// Maps a node ID to the last path it was extracted to. Extracting the same node again
        /// overwrites the entry.
        /// </summary>
        private readonly Dictionary<uint, string>          _extractedNodes = new Dictionary<uint, string>();

        public NodeExtractor(IContainerReader reader)
        {
            _reader = reader ?? throw new ArgumentNullException(nameof(reader));
        }

        public void Open(uint nodeId)
        {
            // A node that this instance never extracted is ignored without error.
            if (_extractedNodes.ContainsKey(nodeId))
            {
                Process.Start(_extractedNodes[nodeId]);
            }
        }

        public void ExtractNode(uint nodeId, string fileName, IExtractProgress progress)
        {
            INode node = _reader.Find(nodeId);

            // An unknown node ID does nothing: no file is created and nothing is recorded.
            if (node != null)
            {
                // FileMode.Create truncates any existing file at this path.
                using (var target = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
                using (Stream source = _reader.OpenNodeStream(nodeId))
                {
                    var buffer = new byte[4096];

                    long totalBytesRead = 0;
                    var bytesRead = 0;

                    while ((bytesRead = source.Read(buffer, 0, buffer.Length)) != 0)
                    {
                        target.Write(buffer, 0, bytesRead);
                        totalBytesRead += bytesRead;

                        // When progress asks to cancel, the copy stops. The partial file is kept,
                        // and it is still zone-marked and recorded below.
                        if (progress != null && progress.ShouldCancel(totalBytesRead))
                        {
                            break;
                        }
                    }
                }

                AlternativeDataStreams.CreateInternetZone(fileName);
                _extractedNodes[node.NodeId] = fileName;
            }
        }

        public void ExtractAllNodes(uint rootNode, string destination, IExtractProgress progress, Predicate<INode> filter)
        {
            INode parentNode = _reader.Find(rootNode);
            if (parentNode == null)
            {
                return;
            }

            parentNode.EveryNode(
                (node, o) =>
                {
                    // A null filter accepts every node. Nodes whose ToFile returns null are
                    // skipped.
                    if (filter == null || filter(node))
                    {
                        if (node.ToFile() != null)
                        {
                            ExtractNode(node.NodeId, CombineFileName(destination, node.Name), progress);
                        }
                    }

                    // Returning true keeps the traversal going over the remaining nodes.
                    return true;
                }, null);
        }

        private static string CombineFileName(string folder, string name)
        {
            // Path.GetFileName drops any directory part of the node name, so "..\x.txt" yields
            // "x.txt" inside the folder.
            string fileName = Path.GetFileName(name ?? string.Empty);
            if (string.IsNullOrEmpty(fileName) || fileName.Trim('.', ' ').Length == 0)
            {
                // A name that is empty, or made only of dots and spaces, becomes a GUID in "n"
                // form plus whatever extension remains. For example, "." or "" becomes just the
                // GUID.
                fileName = Guid.NewGuid().ToString("n") + Path.GetExtension(fileName);
            }

            return Path.Combine(folder, fileName);
        }

        public void Cleanup()
        {
        }

        public bool ShouldExtract => true;
    }
}
