using System;
using System.IO;
using Obrabex.Common.Crypto;
using Obrabex.Sdx.Container;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;

namespace Obrabex.Sdx.PackageProcessor.Internal
{
    ////////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// Event argument class for ContainerWriter.Progress event.
    /// </summary>
    class WriteProgressEventArgs : EventArgs
    {
        ////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Initializes a new WriteProgressEventArgs instance.
        /// </summary>
        /// <param name="totalBytes">Total size of files to write.</param>
        /// <param name="doneBytes">Total bytes done so far.</param>
        public WriteProgressEventArgs(long totalBytes, long doneBytes)
        {
            this.TotalBytes = totalBytes;
            this.DoneBytes = doneBytes;
        }

        /// <summary>
        /// Gets the total number of bytes.
        /// </summary>
        /// <value>
        /// Total number of bytes.
        /// </value>
        public long TotalBytes { get; private set; }

        /// <summary>
        /// Gets the number of bytes done.
        /// </summary>
        /// <value>
        /// The number of bytes done.
        /// </value>
        public long DoneBytes { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether the operation should be canceled.
        /// </summary>
        /// <value>
        /// <b>true</b> if cancel; otherwise, false.
        /// </value>
        public bool Cancel { get; set; }
    }

    ////////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// This implements a container file writer.
    /// </summary>
    class ContainerWriter : IProgressUpdate
    {
        /// <summary>
        /// _totalDone counts only finished bytes; bytes still being read are added per report and
        /// are not stored.
        /// </summary>
        long _totalSize, _totalDone;

        ////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Translates from the SDX.Client.MediaId object to the SDXParameters object used in SDX.Container.
        /// </summary>
        /// <param name="mediaId">The OPC MediaId to translate from.</param>
        /// <returns>An SDXParameters instance.</returns>
        private static SDXParameters mediaIdToSDXParameters(MediaId mediaId)
        {
            return new SDXParameters { MediaId = mediaId.MediaGuid, OrganizationId = mediaId.OrganizationId.GetValueOrDefault(), ServerName = mediaId.ServerName };
        }

        ////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Gets the total size of all files in a container.
        /// </summary>
        /// <param name="container">Container to count file sizes in.</param>
        /// <returns>Total size of uncompressed files in bytes.</returns>
        private static long getTotalSize(IContainer container)
        {
            // Counts uncompressed sizes only; files with no known length count as zero, so the
            // total can be lower than the real byte count.
            long total = 0;
            foreach (var node in container.Root.EntriesRecursive)
            {
                var file = node.ToFile();
                if (file != null)
                {
                    total += file.LengthUncompressed ?? 0L;
                }
            }
            return total;
        }

        ////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Occurs when progress is reported during a Write operation.
        /// </summary>
        public event EventHandler<WriteProgressEventArgs> Progress;

        ////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Writes a container file.
        /// </summary>
        /// <param name="mediaId">The mediaId assigned to the container.</param>
        /// <param name="info">Package information.</param>
        /// <param name="outputStream">Output stream to which container is written. Closed by writer.</param>
        /// <param name="key">Password key. May not be null if used in encrypted container.</param>
        public void Write(MediaId mediaId, IPackageInfo info, Stream outputStream, Secret key)
        {
            // The copy is what gets written, with its own algorithms, so the caller's container is
            // not changed by the write.
            var container = this.copyContainer(info);

            container.SDXParameters = CommonTools.MediaIdToSDXParameters(mediaId);
            // The same secret serves both data and header keys through the key manager.
            container.KeyRetrieval = new KeyManager(key);
            container.ProgressUpdate = this;

            // Reset on every Write so progress restarts from zero when the writer is reused.
            _totalSize = getTotalSize(container);
            _totalDone = 0;

            var offlineInfo = info.GetOfflineData(key);
            // Offline data is optional; with no offline data the container is written without
            // those extensions.
            if (null != offlineInfo) offlineInfo.AddExtensions(container);
            container.Write(null, outputStream, ContainerWriteOptions.Create);

            // The SHA-256 directory hash is taken after the write, from the container as written;
            // readers verify it against SHA-256 only.
            info.DirectoryHash = new HashInfo
            {
                Algorithm = DEMHashAlgorithms.SHA256,
                Value = container.CalculateDirectoryHash(HashAlgorithmId.Sha256),
            };
        }

        ////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Called by the container after each increment of stream I/O during Write.
        /// </summary>
        /// <param name="progressInfo">Progress parameters.</param>
        /// <returns>A value indicating whether container Write operation should be canceled.</returns>
        public bool ShouldCancel(ProgressInfo progressInfo)
        {
            bool cancel = false;
            // Only reports for the unnamed (default) stream are counted, so other named streams do
            // not move progress.
            if (null != progressInfo.StreamInfo && progressInfo.StreamInfo.Name == null)
            {
                long doneNow = _totalDone;
                // Bytes read are shown as provisional progress; only the end of a stream (or a read
                // error) adds to the stored total, so a stream does not count twice.
                if (progressInfo.State == ContainerOperationState.Reading)
                {
                    doneNow += progressInfo.BytesRead;
                }
                else if (progressInfo.State == ContainerOperationState.EndStream || progressInfo.State == ContainerOperationState.ReadError)
                {
                    _totalDone += progressInfo.BytesRead;
                }

                var eventArgs = new WriteProgressEventArgs(_totalSize, doneNow);
                this.onProgress(eventArgs);
                cancel = eventArgs.Cancel;
            }
            return cancel;
        }

        ////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Fires the Progress event.
        /// </summary>
        /// <param name="args">Event arguments to be passed to event handler.</param>
        private void onProgress(WriteProgressEventArgs args)
        {
            if (this.Progress != null)
            {
                this.Progress(this, args);
            }
        }

        ////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Creates a copy of the package's container so that it can be rewriten.
        /// </summary>
        /// <param name="info">Attachment instance.</param>
        /// <returns>In-memory container object.</returns>
        private IContainer copyContainer(IPackageInfo info)
        {
            var copier = new ContainerCopier(info.Container, info.DataExchangeMechanism);
            var container = copier.Copy(false, true);

            // Budget is added to the policy's container algorithm for content and header encryption.
            var encrAlgorithm = info.DataExchangeMechanism.GetContainerEncryptionAlgorithm() | EncryptionAlgorithmId.Budget;

            // The container supports GZip (not Deflate) and readers verify SHA-256 hashes only.
            container.DefaultContentsAlgorithm = new AlgorithmId(HashAlgorithmId.Sha256, CompressionAlgorithmId.GZip, encrAlgorithm);
            container.HeaderProtectionAlgorithm = new AlgorithmId(HashAlgorithmId.Sha256, CompressionAlgorithmId.Uncompressed, encrAlgorithm);

            return container;
        }
    }
}
