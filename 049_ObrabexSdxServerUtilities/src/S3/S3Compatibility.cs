namespace Obrabex.Sdx.Server.Utilities.S3
{
	/// <summary>
	/// Defines how we process requests for third parties with their cloud storage API being S3 compatible
	/// (but not necessary AWS4 signature compatible).
	/// </summary>
	public enum S3Compatibility
	{
		/// <summary>
		/// Amazon AWS4 compatible, with chunking capability.
		/// </summary>
		AmazonS3,

		/// <summary>
		/// AWS4 compatible, but without chunking capability.
		/// </summary>
		AmazonCompatibleV2,

		/// <summary>
		/// Credential based.
		/// </summary>
		Atmos
	}
}
