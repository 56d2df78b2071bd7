/*
 * Opens an encrypted package with a known media key. KeyManager strips the first byte from the
 * packed key and gives copies of the rest to the container, for both header and data. CreateReader
 * reads the container's directory with that key, and its ContainerReader serves file content from
 * the same stream, closing it on Dispose. OpenUDFContainer opens a package file from disc and
 * passes the stream to CreateReader. SDXHeader reads only the unencrypted header, so it needs no
 * key.
 */
using System;
using System.IO;
using Obrabex.Common.Crypto;
using Obrabex.Sdx.Container;
using Obrabex.Sdx.Project.Container;

namespace Obrabex.Sdx.Project
{
    /// <summary>The files of an opened package.</summary>
    public interface IFileAccess
    {
        string ProjectLabel { get; }
        IDirectoryNode RootNode { get; }
        /// <summary>The decrypted content of a file node.</summary>
        Stream OpenFile(IFileNode file);
    }

    /// <summary>Gives the container the media key; the access key is packed: byte 0 names the algorithm.</summary>
    public class KeyManager : IKeyRetrieval
    {
        private readonly Secret _key;

        public KeyManager(Secret key)
        {
            // Works on a copy, so the caller's Secret is left untouched.
            using (var copy = key.Copy())
            {
                var data = copy.Unprotect().ToArray();
                // Skips the algorithm byte. For example, a 33-byte packed key gives offset 1 and
                // length 32, so 32 key bytes are kept and protected again.
                _key = Secret.FromByteArray(data, 1, data.Length - 1, SecretProtection.None).Protect();
                // Wipes the plaintext array, which is no longer needed after the new Secret is
                // built.
                Secret.Zeroize(data);
            }
        }

        public Secret GetDataKey(IContainer container, KeyOperation operation, EncryptionAlgorithmId encrAlgorithm, IStreamInfo streamInfo)
        {
            // Every call returns a fresh copy, so the container may dispose it without destroying
            // _key. The same key serves all operations, algorithms and streams.
            return _key.Copy();
        }

        public Secret GetHeaderKey(IContainer container, KeyOperation operation, EncryptionAlgorithmId encrAlgorithm, TransactionHeader transactionHeader)
        {
            return _key.Copy();
        }
    }

    public static class ProjectFactory
    {
        /// <summary>Reads the container's directory with the key; the reader keeps the stream.</summary>
        public static IContainerReader CreateReader(Stream stream, KeyManager keyManager)
        {
            IContainer container = ContainerFactory.Create();
            container.KeyRetrieval = keyManager;
            // Rewinds the stream so reading starts at the header even if the caller has already
            // moved it.
            stream.Position = 0;
            container.Read(stream);
            return new ContainerReader(container, stream);
        }

        /// <summary>Opens a package file from a disc (Switch\*.switch).</summary>
        public static IContainerReader OpenUDFContainer(string fileName, KeyManager keyManager)
        {
            // If the reader is built, it owns the stream; if building fails, the catch disposes
            // the stream before rethrowing.
            var stream = File.OpenRead(fileName);
            try
            {
                return CreateReader(stream, keyManager);
            }
            catch
            {
                stream.Dispose();
                throw;
            }
        }

        class ContainerReader : IContainerReader, IFileAccess
        {
            private readonly IContainer _container;
            private readonly Stream _stream;

            public ContainerReader(IContainer container, Stream stream)
            {
                _container = container;
                _stream = stream;
            }

            /// <summary>
            /// One object serves as both the reader and its file access.
            /// </summary>
            public IFileAccess Files { get { return this; } }
            public string ProjectLabel { get { return _container.MediaLabel; } }
            public IDirectoryNode RootNode { get { return _container.Root; } }

            public Stream OpenFile(IFileNode file)
            {
                // Each file's content is read from the single package stream that the reader
                // holds.
                return file.FindStream().Open(_stream, true);
            }

            public void Dispose()
            {
                // Closes the package stream; files cannot be opened after this.
                _stream.Dispose();
            }
        }
    }
}

namespace Obrabex.Sdx.Project.Container
{
    public interface IContainerReader : IDisposable
    {
        IFileAccess Files { get; }
    }

    /// <summary>The unencrypted header of a package file.</summary>
    public class SDXHeader
    {
        public Guid mediaGUID;

        /// <summary>Null when the file is not a package.</summary>
        public static SDXHeader ReadFromFile(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                IContainer container = ContainerFactory.Create();
                try
                {
                    // Reads only the header, so no key retrieval is set.
                    container.Read(stream, ContainerReadOptions.ReadHeaderOnly);
                }
                catch (Exception ex) when (ex is UnsupportedContainerFormatException || ex is EndOfStreamException || ex is ContainerCorruptedException)
                {
                    // Only these three exceptions mean the file is not a package; any other
                    // exception passes to the caller.
                    return null;
                }
                // A header without SDX parameters gives Guid.Empty.
                return new SDXHeader { mediaGUID = container.SDXParameters == null ? Guid.Empty : container.SDXParameters.MediaId };
            }
        }
    }
}
