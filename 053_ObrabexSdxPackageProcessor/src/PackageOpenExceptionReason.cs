namespace Obrabex.Sdx.PackageProcessor {
	/// <summary>
	/// Reason for failure of an attempt to open a box
	/// </summary>
	public enum PackageOpenExceptionReason {
		/// <summary>
		/// Open failed for an unexpected reason
		/// (I.e Auth failure, ClientSDX download failure)
		/// </summary>
		Unknown,
		/// <summary>
		/// Open failed because user is not currently signed in
		/// on the client device
		/// </summary>
		NotSignedIn,
		/// <summary>
		/// Open failed because it was not possible to connect
		/// to the necessary network resource to decrypt the box
		/// </summary>
		UnableToConnect,
		/// <summary>
		/// Box not opened, requires to go through PolicyNoteForm and swipe
		/// the PolicyNotes
		/// </summary>
		RequiresPolicyNotes,
		/// <summary>
		/// Box not opened, requires to trigger a popup for a password and retry the open operation
		/// </summary>
		RequestOfflinePassword,
		/// <summary>
		/// It has not been possible to open the package because this version of
		/// package processor cannot read it.
		/// </summary>
		PackageNotSupported,

		/// <summary>
		/// It has not been possible to open the package because the password provided is invalid.
		/// </summary>
		InvalidPassword,

		/// <summary>
		/// It has not been possible to open the package because the package processor was not able to download the policy notes.
		/// </summary>
		PolicyNoteDownloadFailed,

		/// <summary>
		/// It has not been possible to open the package because it has expired
		/// </summary>
		Expired,

		/// <summary>
		/// It has not been possible to open the package because it is not yet valid
		/// </summary>
		NotYetValid
	}
}
