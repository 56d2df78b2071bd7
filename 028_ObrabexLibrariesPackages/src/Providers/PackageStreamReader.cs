/*
 * Reads containers out of one package stream that the reader keeps for its lifetime. Each Create
 * call rewinds the stream to the start first, so either can be called repeatedly on the same
 * reader. One reads the full container through a key manager built from the secret. The other
 * reads only the header, with an offline-information extension handler attached. Both need a
 * seekable stream.
 */
using Obrabex.Common.Crypto;
using Obrabex.Libraries.Packages.Common;
using Obrabex.Libraries.Packages.Interfaces;
using Obrabex.Libraries.Packages.Internal;
using Obrabex.Sdx.ClientServer.CSLib;
using Obrabex.Sdx.Container;

namespace Obrabex.Libraries.Packages.Providers;

/// <summary>
/// Opens the container held in one package stream, reading either the whole package with the access key or only its plain header.
/// </summary>
internal sealed class PackageStreamReader : IPackageStreamReader
{
    private readonly IContainerWrapper _containerWrapper;
    private readonly Stream _stream;

    public PackageStreamReader(IContainerWrapper containerWrapper, Stream stream)
    {
        _containerWrapper = containerWrapper;
        _stream = stream;
    }

    public IContainer CreateFromEncryptedHeader(Secret key)
    {
        _stream.Seek(0, SeekOrigin.Begin);
        var container = _containerWrapper.Create();
        container.KeyRetrieval = new KeyManager(key);
        container.Read(_stream, ContainerReadOptions.None);
        return container;
    }

    public IContainer CreateFromUnencryptedHeader()
    {
        _stream.Seek(0, SeekOrigin.Begin);
        var container = _containerWrapper.Create();
        container.ExtensionHandler = new MediaOfflineInformation();
        container.Read(_stream, ContainerReadOptions.ReadHeaderOnly);
        return container;
    }

    public Stream FindStream(INode node) => node.FindStream(null).Open(_stream, true);

    /// <summary>
    /// The node name is combined as given; Path.Combine returns the name alone if it is rooted.
    /// </summary>
    public string Filename(string directory, INode node) => Path.Combine(directory, node.Name);

    public void Copy(Stream sourceStream, Stream destinationStream) => sourceStream.CopyTo(destinationStream);

    /// <summary>
    /// This closes the stream the reader was given, so no container read or FindStream call can
    /// follow it.
    /// </summary>
    public void Close() => _stream.Close();
}
