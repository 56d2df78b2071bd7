/*
 * Builds a new container that mirrors a source container's settings and directory tree, descending
 * recursively from the root. An optional predicate decides for each entry whether it is copied.
 * Rejecting a directory skips its whole subtree, and a null predicate copies everything. Each
 * copied node takes the source's timestamps, extra value and attributes, and files also keep their
 * uncompressed length. Stream entries are copied only on request, and the default stream's
 * compression is chosen anew when an exchange mechanism is given.
 */
using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Container;
using System;
using System.Collections.Generic;

namespace Obrabex.Sdx.PackageProcessor
{
    sealed class ContainerCopier
    {
        private IContainer _source;
        private DataExchangeMechanism _demMechanism;
        private Predicate<INode> _filter;

        public ContainerCopier(IContainer source, DataExchangeMechanism demMechanism)
            : this(source, demMechanism, null)
        {
        }

        public ContainerCopier(IContainer source, DataExchangeMechanism demMechanism, Predicate<INode> filter)
        {
            _source = source ?? throw new ArgumentNullException("source");
            _demMechanism = demMechanism;
            _filter = filter;
        }

        /// <summary>
        /// Container-level settings, including key retrieval and the info provider, are set before
        /// any node is created, so the new tree shares the source's keys and data source.
        /// </summary>
        public IContainer Copy(bool expandZips, bool includeStreams)
        {
            IContainer destination = ContainerFactory.Create();
            destination.InfoProvider = _source.InfoProvider;
            destination.KeyRetrieval = _source.KeyRetrieval;
            destination.SDXParameters = _source.SDXParameters;
            destination.DefaultContentsAlgorithm = _source.DefaultContentsAlgorithm;
            destination.HeaderProtectionAlgorithm = _source.HeaderProtectionAlgorithm;
            destination.MediaLabel = _source.MediaLabel;
            destination.Root.Name = _source.Root.Name;
            copyDirectoryNode(_source.Root, destination.Root, expandZips, includeStreams);
            return destination;
        }

        private void copyDirectoryNode(
            IDirectoryNode source,
            IDirectoryNode destination,
            bool expandArchives,
            bool includeStreams)
        {
            copyNode(source, destination);

            foreach (INode node in source.Entries)
            {
                // The filter sees every entry, files and directories alike, at each level.
                if ((_filter == null) || (_filter(node)))
                {
                    IFileNode file = node.ToFile();

                    if (file != null)
                    {
                        // The file is created in the destination directory first, then filled with
                        // metadata and stream entries by copyFileNode.
                        IFileNode newFile = destination.CreateFile(file.Name, true);
                        copyFileNode(file, newFile, includeStreams);
                    }
                    else
                    {
                        IDirectoryNode subdirectory = node.ToDirectory();
                        IDirectoryNode newSubdirectory = destination.CreateSubdirectory(
                            subdirectory.Name, subdirectory.SourceHint);
                        copyNode(subdirectory, newSubdirectory);
                        copyDirectoryNode(subdirectory, newSubdirectory, expandArchives, includeStreams);
                    }
                }
            }
        }

        private void copyNode(INode source, INode destination)
        {
            destination.CreationTimeUtc = source.CreationTimeUtc;
            destination.ModificationTimeUtc = source.ModificationTimeUtc;
            destination.LastAccessTimeUtc = source.LastAccessTimeUtc;
            destination.Extra = source.Extra;
            destination.Attributes = source.Attributes;
        }

        private void copyFileNode(
            IFileNode source,
            IFileNode destination,
            bool includeStreams)
        {
            copyNode(source, destination);
            destination.LengthUncompressed = source.LengthUncompressed;

            if (includeStreams)
            {
                foreach (IStreamInfo streamInfo in source.Streams)
                {
                    AlgorithmId encryptionId = streamInfo.AlgorithmId;

                    // Only the unnamed default stream gets a new compression algorithm, picked
                    // from the file name and the uncompressed length, which counts as 0 when
                    // unknown. Named streams keep theirs.
                    if ((streamInfo.Name == null) && (_demMechanism != null)) {
                        encryptionId.CompressionId = _demMechanism.GetCompressionAlgorithm(
                            source.Name,
                            source.LengthUncompressed.GetValueOrDefault());
                    }

                    // Each stream entry carries the source's name, source hint and extra value,
                    // and the hint is passed on as is.
                    destination.AddStream(
                        streamInfo.Name,
                        streamInfo.SourceHint,
                        encryptionId,
                        streamInfo.Extra);
                }
            }
        }       
    }
}
