using System;

namespace Obrabex.Sdx.Server.Utilities.S3
{
	/// <summary>
	/// Options for the S3 request builder.
	/// </summary>
	[Flags]
	public enum S3RequestBuilderOptions
	{
		/// <summary>
		/// None of the options
		/// </summary>
		None = 0,

		/// <summary>
		/// We would prefer the V2 signature if available.
		/// </summary>
		PreferV2Signature = 0x01,

		/// <summary>
		/// If true, then the client wants to keep the channel alive for multiple calls
		/// </summary>
		KeepAlive = 0x02,

		/// <summary>
		/// Setting the raw HTTP option signifies this is S3- with potentially no XML
		/// </summary>
		RawHttp = 0x0100
	}
}
