/*
 * Creates package readers that share this factory's file access and viewer configuration. Each
 * reader gets a fresh package stream reader, built from the stream or file path passed in.
 */
using Obrabex.Libraries.Packages.Common;
using Obrabex.Libraries.Packages.Interfaces;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using System.IO;
using Obrabex.Libraries.Packages.Providers;

namespace Obrabex.Libraries.Packages.Attachments
{
    internal sealed class ContainerReaderFactory : IContainerReaderFactory
    {
        private readonly IFileAccess _fileAccess;
        private readonly IDocumentViewerConfiguration _documentViewerConfiguration;
        private readonly IPackageStreamReaderFactory _packageStreamReaderFactory;

        public ContainerReaderFactory(IFileAccess fileAccess, IDocumentViewerConfiguration documentViewerConfiguration, IPackageStreamReaderFactory packageStreamReaderFactory)
        {
            _fileAccess = fileAccess;
            _documentViewerConfiguration = documentViewerConfiguration;
            _packageStreamReaderFactory = packageStreamReaderFactory;
        }

        public IUnencryptedHeaderReader CreateUnencryptedHeaderReader(Stream stream)
        {
            // The header reader takes no media access info, unlike the container readers below.
            return new UnencryptedHeaderReader(_packageStreamReaderFactory.Create(stream));
        }

        public IContainerReader CreateContainerReader(Stream stream, MediaAccessInfo mediaAccessInfo)
        {
            IPackageStreamReader packageStreamReader = _packageStreamReaderFactory.Create(stream);
            // ContainerReader decrypts the container in its constructor, so decryption errors
            // surface from this call.
            return new ContainerReader(_fileAccess, _documentViewerConfiguration, packageStreamReader, mediaAccessInfo);
        }

        public IContainerReader CreateContainerReader(string pathToPackage, MediaAccessInfo mediaAccessInfo)
        {
            IPackageStreamReader packageStreamReader = _packageStreamReaderFactory.Create(pathToPackage);
            // Same as the stream overload, except the package is opened from a file path.
            return new ContainerReader(_fileAccess, _documentViewerConfiguration, packageStreamReader, mediaAccessInfo);
        }
    }
}
