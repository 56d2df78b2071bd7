using System;
using System.IO;

namespace Obrabex.Sdx.Mail.Headers
{
	/// <summary>
	/// Well known Mime Header names
	/// </summary>
	public class MimeHeaderNames
	{
		///<summary>"MIME-Version" header</summary>
		public const string MimeVersion = "MIME-Version";

		///<summary>"Thread-Topic" header</summary>
		public const string ThreadTopic = "Thread-Topic";

		///<summary>"X-Mailer" header</summary>
		public const string XMailer = "X-Mailer";

		///<summary>"Subject" header</summary>
		public const string Subject = "Subject";

		///<summary>"From" header</summary>
		public const string From = "From";

		///<summary>"To" header</summary>
		public const string To = "To";

		///<summary>"Reply-To" header</summary>
		public const string ReplyTo = "Reply-To";

		///<summary>"Importance" header</summary>
		public const string Importance = "Importance";

		///<summary>"In-Reply-To" header</summary>
		public const string InReplyTo = "In-Reply-To";

		///<summary>"CC" header</summary>
		public const string Cc = "Cc";

		///<summary>"BCC" header</summary>
		public const string Bcc = "Bcc";

		///<summary>"X-MS-Exchange-Organization-BCC" header</summary>
		public const string XOrgBcc = "X-MS-Exchange-Organization-BCC";
		
		///<summary>"Return-Path" header</summary>
		public const string ReturnPath = "Return-Path";
		
		///<summary>"Received" header</summary>
		public const string Received = "Received";
		
		///<summary>"X-Sender" header</summary>
		public const string XSender = "X-Sender";

		///<summary>"X-Receiver" header</summary>
		public const string XReceiver = "X-Receiver";

		///<summary>"Envelope-TO" header</summary>
		public const string EnvelopeTo = "Envelope-To";

		///<summary>"Content-Disposition" header</summary>
		public const string ContentDisposition = "Content-Disposition";

		///<summary>"Content-Type" header</summary>
		public const string ContentType = "Content-Type";

		///<summary>"Content-Transfer-Encoding" header</summary>
		public const string ContentTransferEncoding = "Content-Transfer-Encoding";

		///<summary>"Content-ID" header</summary>
		public const string ContentId = "Content-ID";
		
		///<summary>"Message-ID" header</summary>
		public const string MessageId = "Message-ID";

		///<summary>"Sender" header</summary>
		public const string Sender = "Sender";

		///<summary>"Date" header</summary>
		public const string Date = "Date";

		///<summary>"References" header</summary>
		public const string References = "References";

		///<summary>"Thread-Index" header</summary>
		public const string ThreadIndex = "Thread-Index";

		///<summary>"x-$rbp-opinion" header</summary>
		public const string OpinionContextId = "x-$rbp-opinion";
	}

	/// <summary>
	/// A header for mime content
	/// </summary>
	public abstract class MimeHeader
	{
		private string _headerName;
		private string _body;

		/// <summary>
		/// Construct an instance of this class
		/// </summary>
		/// <param name="h">A MimeHeader</param>
		public MimeHeader(MimeHeader h)
			: this(h.HeaderName, h.Body)
		{
		}
		/// <summary>
		/// Construct an instance of a Mime header
		/// </summary>
		/// <param name="headerName">Name of the header</param>
		/// <param name="body">The header body</param>
		public MimeHeader(string headerName, string body)
		{
			_headerName = headerName;
			_body = body;
		}

		/// <summary>
		/// The named of the header
		/// </summary>
		public string HeaderName
		{
			get
			{
				return _headerName;
			}
		}

		/// <summary>
		/// The string content of the header
		/// </summary>
		public virtual string Body
		{
			get
			{
				return _body;
			}
			set
			{
				_body = value;
			}
		}

		/// <summary>
		/// Write the header to a stream.
		/// </summary>
		/// <param name="stream">The stream to which to write</param>
		public void Write(Stream stream)
		{
			// Folding is done on the combined "name: body" text, so a long name shortens the room
			// left for the body on the first row.
			string text = _headerName + ": " + Body;
			int start = 0;
			// Rows are only broken after at least this many characters, so a row can run past 400
			// until the next space or line break is found.
			int nMaxCharactersPerRow = 400;
			char[] newLineChars = new char[] { '\n', '\r' };

			// we will break the text string on the first whitespace after the max row length OR on a new line character
			while (start + nMaxCharactersPerRow < text.Length)
			{
				// Both searches begin at the row limit, so a break is never placed inside the
				// first 400 characters of a row.
				int whiteSpaceIndex = text.IndexOf(' ', start + nMaxCharactersPerRow);
				int newLineCharIndex = text.IndexOfAny(newLineChars, start + nMaxCharactersPerRow);

				// if there are newline chars we use them providing that they are before:
				//    i. no whitespace chars
				// ii. the whitespace index + 100
				if (newLineCharIndex != -1)
				{
					// A line break is preferred over a space when no space follows, or when the
					// break comes less than 100 characters after the space.
					if (whiteSpaceIndex == -1 || newLineCharIndex < whiteSpaceIndex + 100)
						whiteSpaceIndex = newLineCharIndex;
				}

				// if there are no whitespace chars do not do this substring
				if (whiteSpaceIndex == -1)
					break;

				// The break character itself is not written; the folding sequence below takes its
				// place.
				StreamHelper.WriteAscii(stream, text.Substring(start, whiteSpaceIndex - start));
				// Each continuation row begins with a space, which marks the following text as
				// part of the same folded header.
				StreamHelper.WriteAscii(stream, "\r\n ");

				// we reset to the space so that it will become the new line indent character
				if (text[whiteSpaceIndex] == ' ')
					start = whiteSpaceIndex + 1;
				else
				{
					// the whitespaceIndex is at an EOL char we need to move forward to the next character
					while (whiteSpaceIndex < text.Length && (text[whiteSpaceIndex] == '\n' || text[whiteSpaceIndex] == '\r'))
						whiteSpaceIndex++;
					// A run of CR and LF characters is skipped as a whole, so a "\r\n" pair gives
					// one fold and not an empty continuation row.
					start = whiteSpaceIndex;
				}
			}
			//write the rest
			if (start == 0)
				StreamHelper.WriteAscii(stream, text);
			else
				StreamHelper.WriteAscii(stream, text.Substring(start));
			// Every header ends with a line terminator, whether or not it was folded.
			StreamHelper.WriteAsciiLine(stream);
		}
		/// <summary>
		/// Returns the HeaderName property of this instance as a string.
		/// </summary>
		/// <returns>The Header name as a string.</returns>
		public override string ToString()
		{
			return _headerName;
		}

	}
}
