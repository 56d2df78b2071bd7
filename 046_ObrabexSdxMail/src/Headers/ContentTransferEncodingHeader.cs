using System.Text;

namespace Obrabex.Sdx.Mail.Headers
{
	/// <summary>
	/// A Content-Transfer-Encoding header
	/// </summary>
	public class ContentTransferEncodingHeader : StructuredHeader
	{
		/// <summary>
		/// Construct an instance of this header
		/// </summary>
		/// <param name="body">A header body string</param>
		public ContentTransferEncodingHeader(string body)
			: base(MimeHeaderNames.ContentTransferEncoding, body)
		{
		}

		/// <summary>
		/// Construct an instance of this header
		/// </summary>
		/// <param name="encoding">The encoding</param>
		public ContentTransferEncodingHeader(ContentTransferEncoding encoding)
			: this(MimeParseTools.TransferEncodingToString(encoding))
		{
		}

		/// <summary>
		/// The Content-Transfer-Encoding
		/// </summary>
		public ContentTransferEncoding Encoding
		{
			get
			{
				// The value is read from the unnamed first field of the body, which holds the
				// encoding token itself rather than a parameter.
				return MimeParseTools.TransferEncodingFromString(GetField(string.Empty));
			}
		}

	}
}
