/*
 * Builds the list of attachments to download from a container into a target folder. Each file
 * entry at the container root, except the message body, is mapped to a path under the folder.
 * Entries whose path would fall outside the folder are skipped. Existing files are kept unless the
 * user agrees to replace them. An error on one entry is shown to the user, and the loop moves on
 * to the next entry.
 */
using Obrabex.ControlLibraries.DynamicTextControl;
using Obrabex.ControlLibraries.SecureMail;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners;
using Obrabex.Sdx.PackageProcessor;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.LargeFileTransfer
{
    internal sealed class LftDownloadProvider
    {
        private readonly IDialogMessageCoordinator _dialogMessageCoordinator;

        public LftDownloadProvider(IDialogMessageCoordinator dialogMessageCoordinator)
        {
            _dialogMessageCoordinator = dialogMessageCoordinator;
        }

        public List<LftDownloadItem> GenerateLftDownloadList(string filePath, IContainerReader containerReader)
        {
            var items = new List<LftDownloadItem>();

            IEnumerable<Container.INode> fileNodes = containerReader.RootNode.Entries.Where(x =>
                x as Container.IFileNode != null && !x.Name.Equals("MessageBody.eml"));

            foreach (Container.INode nodeAttachment in fileNodes)
            {
                // Path.Combine uses the node name as given, so a name with parent-directory parts
                // or a rooted path can point elsewhere; IsInsideFolder checks for this below.
                var fileName = Path.Combine(filePath, nodeAttachment.Name);

                try
                {
                    if (!IsInsideFolder(filePath, fileName))
                    {
                        continue;
                    }

                    if (!ShouldOverwriteFile(fileName, nodeAttachment))
                    {
                        continue;
                    }

                    var lftDownloadItem = new LftDownloadItem(new DownloadAttachmentEventArgs(nodeAttachment.NodeId),
                        fileName);

                    items.Add(lftDownloadItem);
                }
                catch (Exception ex)
                {
                    _dialogMessageCoordinator.ShowError(FileReaderCache.ObrabexFileReader["ViewerFormFileSaveFailedTitle"],
                        FileReaderCache.ObrabexFileReader.ReplaceWithParameters("ViewerFormFileSaveFailedMessage3", new object[] { nodeAttachment.Name, filePath, ex.Message }));
                }
            }

            return items;
        }

        /// <summary>
        /// Both paths are made absolute and the base gets a trailing separator before the prefix
        /// test. For folder C:\dl, the path C:\dl2\a.txt fails while C:\dl\a.txt passes. An empty
        /// folder means the current directory.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                baseFull += Path.DirectorySeparatorChar;
            }

            string full = Path.GetFullPath(path);
            return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        private bool ShouldOverwriteFile(string fileName, Container.INode node)
        {
            // The prompt is shown only when the file already exists, and its answer decides
            // whether the item is added.
            return !File.Exists(fileName) ||
                   _dialogMessageCoordinator.ShowWarning(FileReaderCache.ObrabexFileReader["ViewerFormConfirmReplaceTitle"],
                       FileReaderCache.ObrabexFileReader.ReplaceWithParameters("ViewerFormConfirmFileReplace1", new object[] { node.Name }));
        }
    }
}
