namespace Obrabex.Sdx.PackageProcessor {
	/// <summary>
	/// What action should be taken following a temple access error.
	/// </summary>
	public enum FileAccessErrorResult {
		/// <summary>
		/// Stop using that temple path, and cancel whatever operation was being
		/// attempted.
		/// </summary>
		Cancel,

		/// <summary>
		/// Retry the operation at a fallback location.
		/// </summary>
		Retry
	}
}
