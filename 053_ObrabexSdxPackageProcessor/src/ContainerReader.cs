/*
 * Opens an SDX container from a stream, using the key in the given access info, and exposes its
 * tree, node streams and package facts. The constructor parses the container at once and records
 * the label, file count and total size up front. Node lookups and stream opens all go through the
 * same parsed container and the stream passed in, so that stream must stay open and readable while
 * the reader is used. Integrity is checked only when VerifyIntegrity is called, and
 * IntegrityVerified records a passed check.
 */
using Obrabex.Common.Crypto;
using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Container;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace Obrabex.Sdx.PackageProcessor
{
    public class ContainerReader : IContainerReader
    {
        IContainer _container;
        readonly Stream _containerStream;
        readonly MediaAccessInfo _accessInfo;

        public ContainerReader(Stream containerStream, MediaAccessInfo accessInfo)
        {
            _accessInfo = accessInfo ?? throw new ArgumentNullException("accessInfo");
            _containerStream = containerStream ?? throw new ArgumentNullException("containerStream");
            readContainer(containerStream, accessInfo);

            CreatorInfo = accessInfo.CreatorInfo;
            Subject = accessInfo.Description;
        }
        public string ContainerPath { get; set; }

        public bool HasRestriction(string restrictionId)
        {
            // A null restriction list counts as empty. A restriction is on only when its value is
            // exactly "1", so a missing id or any other value returns false.
            Restriction restriction = (_accessInfo.RestrictionList ?? new Restriction[0]).FirstOrDefault(x => x.Id == restrictionId);
            return (restriction == null) ? false : (restriction.Value.Equals("1"));
        }

        public IDirectoryNode RootNode { get { return _container.Root; } }

        public INode Find(uint nodeId)
        {
            return _container.Find(nodeId);
        }

        public void OpenNode(uint nodeId, bool extractAll, INodeHandler extractor)
        {
            // Only the node type is checked here. The extraction itself is left to the handler,
            // which receives just the node id.
            IFileNode file = _container.Find(nodeId) as IFileNode;
            if (file == null) throw new InvalidOperationException("Node is not a file");

            extractor.Open(nodeId);
        }

        public string PackageLabel { get; private set; }

        public bool IsMessage()
        {
            return _container.Root.FindChild("MessageBody.eml") != null;
        }

        public bool IsComplexStructure()
        {
            // True as soon as any directory exists anywhere below the root, however deep.
            return _container.Root.EntriesRecursive.FirstOrDefault(x => x is IDirectoryNode) != null;
        }


        public MediaAccessInfo GetAccessInfo()
        {
            return _accessInfo;
        }

        public void WriteNodeTo(uint nodeId, Stream stream)
        {
            using (Stream nodeStream = OpenNodeStream(nodeId, null))
            {
                // Copies the node's default (unnamed) stream in 4096-byte chunks, without
                // rewinding or closing the target stream.
                nodeStream.CopyTo(stream, 4096);
            }
        }

        public Stream OpenNodeStream(uint nodeId)
        {
            return OpenNodeStream(nodeId, null);
        }

        public Stream OpenNodeStream(uint nodeId, string streamName)
        {
            INode node = _container.Find(nodeId);

            if (node == null)
                throw new ArgumentOutOfRangeException(String.Concat("NodeId [", nodeId, "] not found"));

            // A null name selects the node's default stream.
            IStreamInfo stream = node.FindStream(streamName);

            if (stream == null)
                throw new ArgumentOutOfRangeException(String.Concat("Stream [", (streamName ?? "null"), "] not found"));

            return stream.Open(_containerStream, true);
        }

        public long? GetNodeDefaultStreamLengthUncompressed(uint nodeId)
        {
            INode node = _container.Find(nodeId);
            // Null for unknown ids and for directories, as well as for files whose length was
            // never recorded.
            return (node == null || node.ToFile() == null) ? default(long?) : node.ToFile().LengthUncompressed; 
        }

        public void VerifyIntegrity()
        {
            // Only a stored SHA-256 directory hash triggers a check. With no hash or another
            // algorithm the call returns quietly and IntegrityVerified stays false.
            if ((_accessInfo.DirectoryHash != null) && (_accessInfo.DirectoryHash.Algorithm == DEMHashAlgorithms.SHA256))
            {
                byte[] actualHash = _container.CalculateDirectoryHash(HashAlgorithmId.SHA256);

                if ((actualHash == null) || !(actualHash.SequenceEqual(_accessInfo.DirectoryHash.Value)))
                    throw new ContainerCorruptedException("The package has been tampered with");

                IntegrityVerified = true;
            }
        }

        public string GetEncodedKey()
        {
            // Works on a copy so the stored key keeps its own protection, and the copy is disposed
            // once serialized.
            using (Secret key = _accessInfo.Key.Copy())
            {
                key.Protect(SecretProtection.SecureMemoryApi);
                return key.ToXmlString();
            }
        }
       
        public int? FileCount { get; private set; }

        public long? TotalSize { get; private set; }

        public bool IntegrityVerified { get; private set; }

        private void readContainer(Stream stream, MediaAccessInfo accessInfo)
        {
            _container = ContainerFactory.Create();
            _container.KeyRetrieval = new KeyManager(accessInfo.Key);
            _container.Read(stream, ContainerReadOptions.None);
            PackageLabel = _container.MediaLabel;

            int fileCount = 0;
            long totalSize = 0;

            // Walks every file in the tree once, and files with an unknown length add 0 to the
            // total.
            foreach (IFileNode file in _container.Root.EntriesRecursive.Where(x => (x) is IFileNode))
            {
                fileCount++;
                totalSize += file.LengthUncompressed.GetValueOrDefault();
            }

            FileCount = fileCount;
            TotalSize = totalSize;
           
        }

        private string getTemporaryDirectory()
        {
            // Builds the system temp folder, then "switch", then the media GUID, for example
            // <temp>/switch/<guid>, and creates the folder when missing.
            string temporaryPath = Path.Combine(Path.GetTempPath(), "switch");
            temporaryPath = Path.Combine(temporaryPath, _accessInfo.Id.MediaGuid.ToString());
            if (!Directory.Exists(temporaryPath)) Directory.CreateDirectory(temporaryPath);
            return temporaryPath;
        }

        public CreatorInfo CreatorInfo { get; private set; }

        public string Subject { get; private set; }
    }
}
