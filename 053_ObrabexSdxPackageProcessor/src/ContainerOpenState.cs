namespace Obrabex.Sdx.PackageProcessor {
	/// <summary>
	/// Stages reported while opening a package. Unknown is sent when the state has not changed.
	/// </summary>
	public enum ContainerOpenState {
		/// <summary>
		/// Not in any state - usually the value passed to a progress method if there's no change in state.
		/// </summary>
		Unknown,
		/// <summary>
		/// PackageProcessor is starting up - this is usually the initial access state, and will be sent other between operations
		/// </summary>
		Starting,
		/// <summary>
		/// Currently accessing the package anonymously - it is tentatively assumed no authentication is required
		/// </summary>
		AccessingAnonymous,
		/// <summary>
		/// PackageProcessor received a MDE, and needs to access the package with authentication
		/// </summary>
		AccessingAuthenticated,
		/// <summary>
		/// PackageProcessor is downloading policy notes needed to access the package
		/// </summary>
		DownloadingPolicyNotes,
		/// <summary>
		/// PackageProcessor is verifying the integrity of the package, and decrypting keys
		/// </summary>
		VerifyingContainer
	}
}
