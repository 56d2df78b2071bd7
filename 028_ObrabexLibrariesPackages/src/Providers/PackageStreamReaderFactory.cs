/*
 * Builds package stream readers over the injected container wrapper, from either a file name or an
 * already-open stream.
 */
using Obrabex.Libraries.Packages.Common;
using Obrabex.Libraries.Packages.Interfaces;
namespace Obrabex.Libraries.Packages.Providers
{
    internal sealed class PackageStreamReaderFactory : IPackageStreamReaderFactory
    {
        private readonly IContainerWrapper _containerWrapper;
        private readonly IStreamFactory _streamFactory;
        public PackageStreamReaderFactory(IContainerWrapper containerWrapper, IStreamFactory streamFactory)
        {
            _containerWrapper = containerWrapper;
            _streamFactory = streamFactory;
        }
        /// <summary>
        /// The file is opened through the injected stream factory; with StreamFactory, a missing
        /// file yields an empty stream rather than an exception.
        /// </summary>
        public IPackageStreamReader Create(string filename)
        {
            return new PackageStreamReader(_containerWrapper, _streamFactory.Open(filename));
        }

        public IPackageStreamReader Create(Stream containerStream)
        {
            return new PackageStreamReader(_containerWrapper, containerStream);
        }
    }
}
