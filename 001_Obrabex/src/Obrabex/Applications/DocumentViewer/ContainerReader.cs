/*
 * Reads an encrypted container from a caller-supplied stream and gives access to its file nodes.
 * OpenAsync must run before FindNode or OpenNode, because _container is only created there, and
 * the container read itself runs on a thread-pool task. KeyManager keeps the supplied secret minus
 * its first byte and hands out a copy of that key for every data and header key request. Dispose
 * closes the source stream, which OpenNode also passes to each node stream it opens.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Obrabex.Common.Diagnostics;
using Obrabex.Sdx.Container;
using Obrabex.Common.Crypto;

namespace Obrabex.Applications.DocumentViewer
{
  public class ContainerReader : IDisposable
  {
    private Stream _sourceStream;

    private IContainer _container;

    #region Constructors
    public ContainerReader(Stream sourceStream)
    {
      if (sourceStream == null)
        throw new ArgumentNullException("sourceStream");
      _sourceStream = sourceStream;
    }

    public async Task OpenAsync(Secret key)
    {
      App.Trace(EventIds.OpeningContainer0);

      _container = ContainerFactory.Create();
      _container.KeyRetrieval = new KeyManager(key);

      await Task.Run(() =>
      {
        _container.Read(_sourceStream, ContainerReadOptions.None);
      });
    }

    public IFileNode FindNode(uint nodeId)
    {
      // A node that exists but is not a file is reported the same way as a missing id.
      var node = _container.Find(nodeId) as IFileNode;
      if (node == null)
        throw new DocumentOpenException("Node not found");
      return node;
    }

    public INode FindNode(Predicate<INode> match)
    {
      // Searches the whole tree from the root and returns null when nothing matches.
      return _container.Root.EntriesRecursive.FirstOrDefault(node => match(node));
    }

    public Stream OpenNode(IFileNode node)
    {
      return node.FindStream(null).Open(_sourceStream, true);
    }
    #endregion

    #region IDisposable Members
    public void Dispose()
    {
      dispose(true);
      GC.SuppressFinalize(this);
    }
    #endregion

    private void dispose(bool disposing)
    {
      if (disposing)
      {
        _sourceStream.Dispose();
      }
    }
  }

  class KeyManager : IKeyRetrieval
  {
    public readonly Secret _key;

    public KeyManager(Secret key)
    {
      using (var secret = key.Copy())
      {
        var data = secret.Unprotect().ToArray();
        // Drops byte 0 of the unprotected data, so a 33-byte secret gives a 32-byte key; the plain
        // array is then zeroed.
        _key = Secret.FromByteArray(data, 1, data.Length - 1, SecretProtection.None).Protect();
        Secret.Zeroize(data);
      }
    }

    #region IKeyRetrieval Members
    public Secret GetDataKey(IContainer container, KeyOperation operation, EncryptionAlgorithmId encrAlgorithm, IStreamInfo streamInfo)
    {
      // Data and header requests get the same key, each as a new copy rather than _key itself.
      return _key.Copy();
    }

    public Secret GetHeaderKey(IContainer container, KeyOperation operation, EncryptionAlgorithmId encrAlgorithm, TransactionHeader transactionHeader)
    {
      return _key.Copy();
    }
    #endregion
  }
}
