using System;
using System.IO;
using Obrabex.Common.Crypto;
using Obrabex.Sdx.Container;
using Obrabex.Sdx.Mail;

namespace Obrabex.Libraries.Packages.Internal;

/// <summary>
/// Key manager for SdxZip.
/// </summary>
public class KeyManager : IKeyRetrieval, IDisposable, IInfoProvider
{
	private readonly Secret _key;

	/// <summary>
	/// Content of the message body, returned when the body attachment is opened.
	/// </summary>
	public byte[] MessageBodyEmail;

	private string _prev = "";

	/// <summary>
	/// Main constructor for the key manager.
	/// It will take ownership of the given key.
	/// </summary>
	/// <param name="key">The Sdx key for file encryption. This instance will take autho</param>
	public KeyManager(Secret key)
	{
		// Use given key, but take a copy.
		byte[] rawData = key.Unprotect().ToArray();
		// The first byte of the given key is skipped; the stored key is the remaining bytes, so a
		// 33-byte input yields a 32-byte key.
		_key = Secret.FromByteArray(rawData, 1, rawData.Length - 1, SecretProtection.none).Protect();
		// The plain copy is wiped once the protected key exists, so no unprotected key bytes stay
		// in this buffer.
		Secret.Zeroize(rawData);
	}

	/// <inheritdoc />
	public Secret GetDataKey(IContainer container, KeyOperation operation, EncryptionAlgorithmId encrAlgorithm, IStreamInfo streamInfo)
	{
		// Each caller gets its own copy of the key, which it can dispose without affecting the
		// stored key.
		return _key.Unprotect().Copy();
	}

	/// <inheritdoc />
	public Secret GetHeaderKey(IContainer container, KeyOperation operation, EncryptionAlgorithmId encrAlgorithm, TransactionHeader transactionHeader)
	{
		// Header and data use the same key; both methods ignore the container, operation and
		// algorithm.
		return _key.Unprotect().Copy();
	}

	/// <inheritdoc />
	public void UpdateDirectoryEntry(INode node, IStreamInfo streamInfo, object sourceHint)
	{
		var file = node.ToFile();
		if (file != null && streamInfo != null)
		{
			// The hash is computed by reading the same stream Open returns, so "*" hashes the
			// in-memory message body.
			var sha256 = CryptoFactory.CreateSHA256();
			using (var s = Open(node, streamInfo, sourceHint))
			{
				streamInfo.Hash = sha256.ComputeHash(s);
			}
		}

		// "*" marks the message body, which has no file on disk, so no timestamps or attributes
		// are copied for it.
		if (sourceHint != null && (string)sourceHint != "*")
		{
			// The source hint is taken as a file path unless the node is a directory.
			FileSystemInfo info = (node.ToDirectory() == null ? (FileSystemInfo)new FileInfo((string)sourceHint) : new DirectoryInfo((string)sourceHint));
			INode node2 = node.ToWritable();
			node2.LastAccessTimeUtc = info.LastAccessTimeUtc;
			node2.ModificationTimeUtc = info.LastWriteTimeUtc;
			node2.CreationTimeUtc = info.CreationTimeUtc;
			node2.Attributes = info.Attributes;
		}
	}

	/// <inheritdoc />
	public Stream Open(INode node, IStreamInfo streamInfo, object sourceHint)
	{
		string handle = (string)sourceHint;

		// "*" is checked before any file access; MessageBodyEmail must be set before the body is
		// opened.
		if ((string)sourceHint == "*")
		{
			// Body attachment
			return new MemoryStream(MessageBodyEmail);
		}
		lock (_prev)
		{
			if (_prev != handle)
			{
				_prev = handle;
			}
		}

		// Sharing read, write and delete lets the file be read while other processes still hold or
		// remove it; 262144 is a 256 KiB buffer.
		return new FileStream(handle, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete, 262144);
	}

	/// <inheritdoc />
	public void Dispose()
	{
		// The key is only disposed here; copies returned by the key getters stay with their
		// callers.
		if (_key != null)
		{
			_key.Dispose();
		}
	}

}
