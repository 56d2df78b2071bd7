/*
 * Reads the media label, SDX parameters and extension handler from a package's unencrypted header.
 */
using Obrabex.Libraries.Packages.Common;
using Obrabex.Libraries.Packages.Interfaces;
using Obrabex.Sdx.Container;
namespace Obrabex.Libraries.Packages.Providers
{
    internal sealed class UnencryptedHeaderReader : IUnencryptedHeaderReader
    {
        private readonly IContainer _container;
        public SDXParameters SDXParameters => _container.SDXParameters;

        public IExtensionHandler ExtensionHandler => _container.ExtensionHandler;

        public string MediaLabel => _container.MediaLabel;

        /// <summary>
        /// The container is built once here, so every property reads through to that same instance.
        /// </summary>
        public UnencryptedHeaderReader(IPackageStreamReader packageStreamReader)
        {
            _container = packageStreamReader.CreateFromUnencryptedHeader();
        }
    }
}
