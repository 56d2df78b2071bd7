using System;

namespace Obrabex.Sdx.PackageProcessor.Internal {
	/// <summary>
	/// Event arguments for package content write events
	/// </summary>
	class WriteProgressEventArgs : EventArgs {

        /// <summary>
        /// DoneBytes may be reported before TotalBytes is reached, and both count uncompressed
        /// bytes.
        /// </summary>
        public WriteProgressEventArgs(long totalBytes, long doneBytes) {
			this.TotalBytes = totalBytes;
			this.DoneBytes = doneBytes;
		}

		public long TotalBytes { get; private set; }
		public long DoneBytes { get; private set; }
		/// <summary>
		/// Set by a handler to request that the write be cancelled.
		/// </summary>
		public bool Cancel { get; set; }
	}
}
