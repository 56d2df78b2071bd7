using System;
using System.Collections.Generic;
using System.IO;

using Obrabex.Sdx.Container;
using Obrabex.Common.Crypto;
namespace Obrabex.Sdx.PackageProcessor.Internal {
	/// <summary>
	/// Writes a copy of the package container with the given key and reports accumulated byte
	/// progress through the Progress event.
	/// </summary>
	class ContainerWriter : IProgressUpdate {

		public event EventHandler<WriteProgressEventArgs> Progress;

		private long _totalSize;
		private long _totalDone;

		static SDXParameters mediaIdToSDXParameters( ClientServer.CSLib.cp.v1.MediaId mediaId ) {
			return new SDXParameters() {
				MediaId = mediaId.MediaGuid,
				OrganizationId = mediaId.OrganizationId,
				ServerName = mediaId.ServerName
			};
		}

		/// <summary>
		/// The original info.Container is never written; a configured copy is, and only
		/// DirectoryHash is written back to info.
		/// </summary>
		public void Write( ClientServer.CSLib.cp.v1.MediaId mediaId, PackageInfo info, Stream outputStream, Secret key ) {

			var copiedContainer = copyContainer( info );
			copiedContainer.SDXParameters = CommonTools.MediaIdToSDXParameters( mediaId );

			copiedContainer.KeyRetrieval = new KeyManager( key );
			copiedContainer.ProgressUpdate = this;

			// The total is the sum of uncompressed file lengths, so progress is measured against
			// uncompressed bytes.
			_totalSize = getTotalSize( copiedContainer );
			_totalDone = 0;

			// add offline data extension so this works offline.
			var offlineData = (ClientServer.CSLib.MediaOfflineInformationBase)info.GetOfflineData( key );
			if (offlineData != null) {
				offlineData.AddExtensions( copiedContainer );
			}

			// write container
			copiedContainer.Write( null, outputStream, ContainerWriteOptions.Default );

			// compute directory hash
			info.DirectoryHash = new ClientServer.CSLib.cp.v1.HashInfo() {
				Algorithm = ClientServer.CommonData.ClientPolicies.DEMHashAlgorithms.SHA256,
				Value = copiedContainer.CalculateDirectoryHash(HashAlgorithmId.Sha256)
			};

		}

		/// <summary>
		/// Entries that are not files, or have no length, add 0.
		/// </summary>
		private static long getTotalSize( Obrabex.Sdx.Container.IContainer container )
		{
			long totalSize = 0;

			foreach (var node in container.Root.EntriesRecursive) {
				var file = node.ToFile();
                
				if (file != null) {
					totalSize += file.LengthUncompressed.GetValueOrDefault();
				}
			}
			return totalSize;
		}

		/// <summary>
		/// Only streams with a null name are counted. Reading reports the running total plus the
		/// current stream without storing it; EndStream and ReadError commit the stream's bytes.
		/// For example, with 1000 bytes done and 200 read, 1200 is reported.
		/// </summary>
		public bool ShouldCancel( ProgressInfo progressInfo ) {

			bool shouldCancel = false;
			// Paranoia check.
			// Happens when reading the encryption header and policy notes.
			// Those get -edit- invoked once before the real file operations and we don't want to process them.
			if ((progressInfo.StreamInfo != null) && (progressInfo.StreamInfo.Name == null)) {

				// This accumulates all the progress and raises the event with that accumulated amount.
				long accumulatedDone = _totalDone;
            
				switch (progressInfo.State) {
					case ContainerOperationState.Reading:

						accumulatedDone += progressInfo.BytesRead;
						break;

					case ContainerOperationState.EndStream:
					case ContainerOperationState.ReadError:

						_totalDone += progressInfo.BytesRead;
						break;

				}

				var args = new WriteProgressEventArgs(_totalSize, accumulatedDone);
				onProgress(args);
				shouldCancel = args.Cancel;
			}

			return shouldCancel;
		}

		void onProgress(WriteProgressEventArgs args) {
			if (Progress != null) {
				Progress(this, args);
			}
		}

		/// <summary>
		/// The copied container always gets SHA-256, with GZip for contents and no compression for
		/// headers; the Budget flag is always added to the encryption algorithm.
		/// </summary>
		private Obrabex.Sdx.Container.IContainer copyContainer(PackageInfo info) {
			//copy the container to avoid modifying the original, which may have GZip metadata
			var copier = new ContainerCopier(info.Container, info.DataExchangeMechanism);
			var copiedContainer = copier.Copy(false, true);

			//configure the container
			var enc_alg = info.DataExchangeMechanism.GetContainerEncryptionAlgorithm() | EncryptionAlgorithmId.Budget;
			copiedContainer.DefaultContentsAlgorithm = new AlgorithmId(HashAlgorithmId.Sha256, CompressionAlgorithmId.GZip, enc_alg);
			copiedContainer.HeaderProtectionAlgorithm = new AlgorithmId(HashAlgorithmId.Sha256, CompressionAlgorithmId.Uncompressed, enc_alg);

			return copiedContainer;
		}
	}
}
