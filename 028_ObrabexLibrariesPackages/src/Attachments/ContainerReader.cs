/*
 * Decrypts a package's container with the media key when constructed, then lists, finds and opens
 * its file entries. Launch and ExtractToDirectory build a destination path from the output
 * directory and node. Extract copies the node's stream into that file and marks it with an
 * internet zone identifier, and Launch then opens the written file. LaunchSecureViewer skips
 * extraction and starts the external viewer on the container instead. Failures come back as
 * AttachmentOpenResultType values rather than exceptions, and Dispose closes the package stream
 * reader that every operation uses.
 */
using Obrabex.Libraries.Packages.Common;
using Obrabex.Libraries.Packages.Interfaces;
using Obrabex.Sdx.Container;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Obrabex.Libraries.Packages.Attachments
{
    internal sealed class ContainerReader : IContainerReader
    {
        private readonly IFileAccess _fileAccess;
        private readonly IDocumentViewerConfiguration _documentViewerConfiguration;
        private readonly IPackageStreamReader _packageStreamReader;
        private readonly MediaAccessInfo _mediaAccessInfo;

        public IContainer Container { get; }

        public ContainerReader(IFileAccess fileAccess, IDocumentViewerConfiguration documentViewerConfiguration, IPackageStreamReader packageStreamReader, MediaAccessInfo mediaAccessInfo)
        {
            _fileAccess = fileAccess;
            _documentViewerConfiguration = documentViewerConfiguration;
            _packageStreamReader = packageStreamReader;
            _mediaAccessInfo = mediaAccessInfo;
            // Any exception from decrypting the header propagates out of the constructor.
            Container = _packageStreamReader.CreateFromEncryptedHeader(_mediaAccessInfo.Key);
        }

        public IEnumerable<INode> AttachmentList()
        {
            // Only top-level file entries count; the message body is skipped by case-insensitive
            // invariant comparison, so "messagebody.EML" is excluded too.
            return Container.Root.Entries.Where(x => x is IFileNode && !x.Name.Equals("MessageBody.eml", StringComparison.InvariantCultureIgnoreCase));
        }

        public bool IsComplexStructure()
        {
            // True if any top-level entry is a directory, and AttachmentList does not include a
            // directory's contents.
            return Container.Root.Entries.Any(x => x is IDirectoryNode);
        }

        public bool IsMessage()
        {
            return Container.Root.FindChild("MessageBody.eml") != null;
        }

        public INode FindAttachment(uint nodeId)
        {
            // Callers treat a null result as a missing attachment.
            return Container.Find(nodeId);
        }

        public IResultType Launch(uint nodeId, string outputDirectory)
        {
            if (string.IsNullOrEmpty(outputDirectory))
            {
                return AttachmentOpenResultTypes.TemporaryDirectoryNotSetError;
            }

            // The node is looked up once here to name the file and again inside Extract.
            var filename = BuildDestinationFileName(outputDirectory, nodeId);

            var extractResult = Extract(nodeId, filename);
            if (extractResult != AttachmentOpenResultTypes.Success)
            {
                return extractResult;
            }

            // Reached only after a successful copy; the file is opened with no arguments.
            _fileAccess.Launch(filename, null);
            return AttachmentOpenResultTypes.Success;
        }

        public IResultType ExtractToDirectory(uint nodeId, string outputDirectory)
        {
            if (string.IsNullOrEmpty(outputDirectory))
            {
                return AttachmentOpenResultTypes.TemporaryDirectoryNotSetError;
            }

            var filename = BuildDestinationFileName(outputDirectory, nodeId);

            return Extract(nodeId, filename);
        }

        public IResultType Extract(uint nodeId, string filename)
        {
            var node = FindAttachment(nodeId);
            if (node == null)
            {
                return AttachmentOpenResultTypes.AttachmentNotFoundError;
            }

            using (Stream reader = _packageStreamReader.FindStream(node))
            {
                if (reader == null)
                {
                    return AttachmentOpenResultTypes.AttachmentNotFoundError;
                }

                // Errors from creating, copying or marking the file become a result carrying the
                // exception message, which never matches the shared result instances.
                try
                {
                    using (Stream writer = _fileAccess.Create(filename))
                    {
                        _packageStreamReader.Copy(reader, writer);
                    }
                    // Runs after the writer is disposed, so the file is closed before it is
                    // marked.
                    _fileAccess.CreateInternetZoneIdentifier(filename);
                }
                catch (Exception exception)
                {
                    return AttachmentOpenResultType.Create(exception.Message);
                }
            }

            return AttachmentOpenResultTypes.Success;
        }

        /// <summary>
        /// The attachment is looked up before the viewer path is checked; the viewer reads it
        /// from the container, so nothing is written to disk.
        /// </summary>
        public IResultType LaunchSecureViewer(uint nodeId, string outputDirectory, string containerPath)
        {
            if (string.IsNullOrEmpty(outputDirectory))
            {
                return AttachmentOpenResultTypes.TemporaryDirectoryNotSetError;
            }

            if (FindAttachment(nodeId) == null)
            {
                return AttachmentOpenResultTypes.AttachmentNotFoundError;
            }

            if (_documentViewerConfiguration.Filename() == null)
            {
                return AttachmentOpenResultTypes.DocumentViewerPathNotFoundError;
            }

            // Filename() is evaluated again here, repeating the existence check.
            _fileAccess.Launch(_documentViewerConfiguration.Filename(), _documentViewerConfiguration.Arguments(nodeId, containerPath, _mediaAccessInfo));
            return AttachmentOpenResultTypes.Success;
        }

        private string BuildDestinationFileName(string outputDirectory, uint nodeId)
        {
            INode node = Container.Find(nodeId);

            return _packageStreamReader.Filename(outputDirectory, node);
        }

        public void Dispose()
        {
            _packageStreamReader.Close();
        }
    }
}
