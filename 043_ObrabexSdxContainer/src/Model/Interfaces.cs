using System;
using System.Collections.Generic;
using System.IO;
using Obrabex.Common.Crypto;
using Obrabex.Sdx.Container.Streams;

namespace Obrabex.Sdx.Container
{
	public enum ContainerReadOptions
	{
		None,
		/// <summary>Stops after the unencrypted header; no key is needed.</summary>
		ReadHeaderOnly,
		/// <summary>Stops after the unencrypted header, which holds what the server needs for access.</summary>
		SDXPackageAccessOnly,
	}

	public enum ContainerWriteOptions
	{
		Default,
		Create = Default,
		/// <summary>Header and directory only, no file data.</summary>
		WriteForServer,
	}

	public enum ContainerOperationState
	{
		Reading,
		EndStream,
		ReadError,
		WriteRead,
		WriteAuthenticate,
		WriteWrite,
	}

	public interface IContainer
	{
		IDirectoryNode Root { get; }
		INode Find(uint nodeId);
		string MediaLabel { get; set; }
		SDXParameters SDXParameters { get; set; }
		/// <summary>16 bytes; the packet id.</summary>
		byte[] CustomData { get; set; }
		byte[] PacketData { get; set; }
		/// <summary>Set by Read when the container is enveloped.</summary>
		byte[] EnvelopeData { get; }
		IKeyRetrieval KeyRetrieval { get; set; }
		IInfoProvider InfoProvider { get; set; }
		IProgressUpdate ProgressUpdate { get; set; }
		IExtensionHandler ExtensionHandler { get; set; }
		AlgorithmId DefaultContentsAlgorithm { get; set; }
		AlgorithmId HeaderProtectionAlgorithm { get; set; }
		/// <summary>Adds a header extension, written in the unencrypted header.</summary>
		void AddExtension(Guid extensionId, byte[] data);
		void Read(Stream stream);
		void Read(Stream stream, ContainerReadOptions options);
		void Write(IStreamThreadPool pool, Stream output, ContainerWriteOptions options);
		byte[] CalculateDirectoryHash(HashAlgorithmId algorithm);
	}

	public interface INode
	{
		uint NodeId { get; }
		string Name { get; set; }
		IDirectoryNode Parent { get; }
		DateTime CreationTimeUtc { get; set; }
		DateTime ModificationTimeUtc { get; set; }
		DateTime LastAccessTimeUtc { get; set; }
		FileAttributes Attributes { get; set; }
		byte[] Extra { get; set; }
		IFileNode ToFile();
		IDirectoryNode ToDirectory();
		INode ToWritable();
		/// <summary>The stream of that name; null names the default stream.</summary>
		IStreamInfo FindStream(string name = null);
	}

	public interface IFileNode : INode
	{
		long? LengthUncompressed { get; set; }
		IEnumerable<IStreamInfo> Streams { get; }
		/// <summary>A byte[] source hint marks in-memory content (Extra 1000).</summary>
		IStreamInfo AddStream(string name, object sourceHint, AlgorithmId algorithm);
		IStreamInfo AddStream(string name, object sourceHint, AlgorithmId algorithm, int extra);
	}

	public interface IDirectoryNode : INode
	{
		IEnumerable<INode> Entries { get; }
		/// <summary>All nodes below this one, depth first.</summary>
		IEnumerable<INode> EntriesRecursive { get; }
		object SourceHint { get; }
		IFileNode CreateFile(string name, bool overwrite);
		IDirectoryNode CreateSubdirectory(string name, object sourceHint);
		/// <summary>Case-insensitive lookup among the direct children.</summary>
		INode FindChild(string name);
		bool DeleteChild(uint nodeId);
	}

	public interface IStreamInfo
	{
		string Name { get; }
		object SourceHint { get; }
		AlgorithmId AlgorithmId { get; }
		int Extra { get; }
		byte[] Hash { get; set; }
		/// <summary>Decrypted, decompressed and hash-checked content, read from the container stream.</summary>
		Stream Open(Stream containerStream, bool leaveOpen);
	}

	public interface IKeyRetrieval
	{
		Secret GetDataKey(IContainer container, KeyOperation operation, EncryptionAlgorithmId encrAlgorithm, IStreamInfo streamInfo);
		Secret GetHeaderKey(IContainer container, KeyOperation operation, EncryptionAlgorithmId encrAlgorithm, TransactionHeader transactionHeader);
	}

	public interface IInfoProvider
	{
		void UpdateDirectoryEntry(INode node, IStreamInfo streamInfo, object sourceHint);
		Stream Open(INode node, IStreamInfo streamInfo, object sourceHint);
	}

	public interface IProgressUpdate
	{
		bool ShouldCancel(ProgressInfo progressInfo);
	}

	/// <summary>Receives the header extensions during Read.</summary>
	public interface IExtensionHandler
	{
		void ReadExtension(IContainer container, Guid extensionId, byte[] data);
	}

	public class ProgressInfo
	{
		public IStreamInfo StreamInfo { get; set; }
		public ContainerOperationState State { get; set; }
		public long BytesRead { get; set; }
	}

	public class SDXParameters
	{
		public Guid MediaId { get; set; }
		public Guid OrganizationId { get; set; }
		public string ServerName { get; set; }
	}

	/// <summary>Context of a header key request.</summary>
	public class TransactionHeader
	{
	}

	public class ContainerCorruptedException : Exception
	{
		public ContainerCorruptedException() : base("The container is corrupted") { }
		public ContainerCorruptedException(string message) : base(message) { }
	}

	public class UnsupportedContainerFormatException : Exception
	{
		public UnsupportedContainerFormatException() : base("Unsupported container format") { }
		public UnsupportedContainerFormatException(string message) : base(message) { }
	}
}
