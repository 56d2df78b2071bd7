using System;
using Obrabex.Sdx.Mail.Headers;

namespace Obrabex.Sdx.Mail.Parts
{
	/// <summary>
	/// A factory which constructs MimeParts from various sources
	/// </summary>
	static class MimePartFactory
	{
		/// <summary>
		/// Create a part according to the content type and content disposition headers
		/// </summary>
		/// <param name="hdr">The mime headers of this part</param>
		/// <returns>A specialized instance of MimePart, e.g. MimeMultiPart or MimeAttachmentPart</returns>
		public static MimePart CreatePart(MimeHeaders hdr)
		{
			// A part with no Content-Type header becomes a plain MimePart, so no top-level type is
			// ever read from a null value.
			if (hdr.ContentType == null)
				return new MimePart(hdr);
			switch (hdr.ContentType.TopLevelType)
			{
				case TopLevelMediaType.Multipart:
					return new MimeMultiPart(hdr);
				case TopLevelMediaType.Text:
					// Text parts count as attachments only when their disposition says so; inline
					// text stays a plain part.
					if (hdr.ContentDisposition != null &&
						hdr.ContentDisposition.Type == ContentDispositionType.Attachment)
						return new MimeAttachmentPart(hdr);
					return new MimePart(hdr);
				case TopLevelMediaType.Application:
				case TopLevelMediaType.Audio:
				case TopLevelMediaType.Image:
				case TopLevelMediaType.Video:
					return new MimeAttachmentPart(hdr);
				case TopLevelMediaType.Message:
					// Only message/rfc822 is wrapped as an embedded message; other message
					// subtypes fall back to a plain part.
					if (hdr.ContentType.SubType == "rfc822")
						return new MimeMessageAttachmentPart(hdr);
					return new MimePart(hdr);
			}
			// Any top-level type not handled above lands here and throws, so adding a new enum
			// member needs its own case.
			throw new InvalidOperationException("Type not supported: " + hdr.ContentType.TopLevelType.ToString());
		}
	}
}
