using System;
using System.IO;
using System.Linq;
using System.Text;
using Obrabex.Sdx.Mail;
using Obrabex.Sdx.Mail.Parts;
using HtmlAgilityPack;

namespace Obrabex.Libraries.Packages.HtmlSanitizer;

/// <summary>
/// HTML tools.
/// </summary>
public static class HtmlWebTools
{
	/// <summary>
	/// Wrap text.
	/// </summary>
	public static void WrapText(TextWriter sw, string text, int width, string indent)
	{
		text = text ?? string.Empty;
		var lines = text.Replace("\r", "").Split('\n');
		foreach (var line in lines)
		{
			bool lineStart = true;
			if (line.Length == 0)
			{
				sw.WriteLine();
			}
			else
			{
				var words = line.Split(' ');
				var sb = new StringBuilder();
				bool notEmpty = false;
				foreach (var w in words)
				{
					// The 4 extra characters leave room for indentation; a word longer than the
					// width still goes on its own line.
					if (sb.Length + 4 + w.Length >= width && sb.Length > 0)
					{
						if (!lineStart)
						{
							sw.Write(indent);
						}

						lineStart = false;
						sw.WriteLine(sb);
						sb.Length = 0;
					}

					if (w.Length > 0)
					{
						notEmpty = true;
					}

					// Leading spaces are kept, because an empty word before the first non-empty
					// word still adds a space.
					if (sb.Length > 0 || !notEmpty)
					{
						sb.Append(" ");
					}

					sb.Append(w);
				}

				if (sb.Length > 0)
				{
					if (!lineStart)
					{
						sw.Write(indent);
					}

					lineStart = false;
					sw.WriteLine(sb);
				}
			}
		}
	}

	/// <summary>
	/// Convert plain text to html.
	/// </summary>
	public static string PlainTextToHtml(string plaintext, bool isFlowed, bool delsp)
	{
		return PlainTextToHtml(plaintext, isFlowed, delsp, "\r\n");
	}

	/// <summary>
	/// Convert plain text to html.
	/// </summary>
#pragma warning disable RCS1163 // Unused parameter.
	public static string PlainTextToHtml(string plaintext, bool isFlowed, bool delsp, string nl)
#pragma warning restore RCS1163 // Unused parameter.
	{
		var sw = new StringWriter();
		WrapText(sw, plaintext, 80, string.Empty);

		var sb = new StringBuilder("<pre class='plaintext'>");
		// WrapText ends every line with a newline, so the last element is empty and adds one
		// trailing line break.
		string[] lines = sw.ToString().Split('\n');
		foreach (string line in lines)
		{
			// Why not return uses lines from original text? Because we need to wrap text
			sb.Append(HtmlDocument.HtmlEncode(line.TrimEnd()) + nl);
		}
		sb.AppendLine("</pre>");
		return sb.ToString();
	}

	/// <summary>
	/// Convert plain text to html.
	/// </summary>
	public static string PlainTextToHtml(string text)
	{
		var hDoc = new HtmlDocument();
		hDoc.LoadHtml(text);
		return PlainTextToHtml(hDoc);
	}

	/// <summary>
	/// Convert plain text to html.
	/// </summary>
	public static string PlainTextToHtml(HtmlDocument doc)
	{
		using var outText = new StringWriter();
		convertToPlainText(doc.DocumentNode, outText);
		return outText.ToString();
	}

	/// <summary>
	/// Replace mid: and cid: references with links to attachments by the callback
	/// callback takes attachment part name and content id
	/// replace [MessageID], [Name], [ContentID].
	/// </summary>
	public static string ReplaceInternalImagesReferences(this MimeMessage message, string attachmentUrlTemplate)
	{
		var htmlPart = message.HtmlView;
		if (htmlPart == null)
		{
			return null;
		}

		return message.ReplaceInternalImagesReferences(htmlPart.Content, attachmentUrlTemplate);
	}

	/// <summary>
	/// Replace mid: and cid: references with links to attachments by the callback
	/// callback takes attachment part name and content id
	/// attachmentUrlTemplate in XAMLA xaml/image.xaml?id=[MessageID]&cid=[ContentID]
	/// replace [MessageID], [Name], [ContentID].
	///
	/// </summary>
	public static string ReplaceInternalImagesReferences(this MimeMessage message, string htmlBody, Func<MimeAttachmentPart, string, string, string> callback)
	{
		if (htmlBody == null)
		{
			return htmlBody;
		}

		// Nothing to replace without internal references.
		if (!htmlBody.Contains("cid:") && !htmlBody.Contains("mid:") && !htmlBody.Contains("file:///"))
		{
			return htmlBody;
		}

		var result = new StringBuilder(htmlBody);

		// extract the MSGID of this message using converted RFC2392 URL as this is compatible with replacing CID: embedded images
		string msgid = MimeParseTools.ConvertToRfc2392Url(message.Header.MessageId);

		if (callback != null && message.Attachments.Length > 0)
		{
			// At most 1000 attachments are processed.
			foreach (var attach in message.Attachments.Take(1000))
			{
				if (!string.IsNullOrEmpty(attach.ContentId))
				{
					// get content-ID
					string cid = MimeParseTools.ConvertToRfc2392Url(attach.ContentId);

					// call the callback with Message-ID specified
					string link = callback(attach, msgid, cid);
					if (link != null)
					{
						// The growth from replacements is capped at 104857600 characters; above
						// that the reference is replaced with an empty string.
						if (link.Length + result.Length - htmlBody.Length > 104857600)
						{
							// Max limit reached, remove the image from content.
							link = "";
						}

						// this will replace all occurrences
						// Replace both CID: content-id refs (i.e. embedded-images)...
						result.Replace("cid:" + cid, link);

						// ...and MID: mixed refs.
						result.Replace("mid:" + msgid + "/" + cid, link);
					}
				}
				else if ((attach.ContentLocation ?? string.Empty).StartsWith("file://"))
				{
					if (htmlBody.Contains(attach.ContentLocation))
					{
						// this could also be an image file embedded using the file:/// tag.

						// Extract a usable file name, declaring reference properly
						string filename = attach.Name;
						if (filename == null && attach.ContentLocation != null)
						{
							// lets see if the 'content location' can be used to extract a filename from the path
							if (Uri.TryCreate(attach.ContentLocation, UriKind.RelativeOrAbsolute, out Uri uri))
							{
								filename = uri.GetComponents(UriComponents.Path, UriFormat.Unescaped);
							}
							filename = filename == null ? null : Path.GetFileName(filename);
						}

						if (filename != null)
						{
							// call the callback with the content-location specified
							string link = callback(attach, msgid, null);
							if (link != null)
							{
								if (link.Length + result.Length - htmlBody.Length > 104857600)
								{
									link = "";
								}

								result.Replace(attach.ContentLocation, link);
							}
						}
					}
				}
			}
		}

		return result.ToString();
	}

	/// <summary>
	///
	/// Replace mid: and cid: references with links to attachments
	/// attachmentUrlTemplate in XAMLA xaml/image.xaml?id=[MessageID]&cid=[ContentID]
	/// replaces [MessageID], [Name], [ContentID].
	///
	/// </summary>
	public static string ReplaceInternalImagesReferences(this MimeMessage message, string htmlBody, string attachmentUrlTemplate, long maxLen = 2097152L, bool imagesToDataUrl = false)
	{
		return ReplaceInternalImagesReferences(message, htmlBody, (MimeAttachmentPart mime, string msgId, string cid) =>
		{
			// Data URLs are used when requested or when the template starts with "data:";
			// unsupported images then get no link and keep their reference.
			if (imagesToDataUrl || (attachmentUrlTemplate ?? string.Empty).StartsWith("data:"))
			{
				string base64 = ConvertToDataUrl(mime, maxLen);
				// if the image file type is supported 
				if (base64 != null)
				{
					return base64;
				}

				// datasource not allowed.
				if ((attachmentUrlTemplate ?? string.Empty).StartsWith("data:"))
				{
					return null;
				}
			}

			var result = new StringBuilder(attachmentUrlTemplate);
			// Values are percent-escaped, but "@" is restored, so "a@b" stays "a@b".
			result.Replace("[MessageID]", string.IsNullOrEmpty(msgId) ? "" : Uri.EscapeDataString(msgId).Replace("%40", "@"));
			result.Replace("[ContentID]", string.IsNullOrEmpty(cid) ? "" : Uri.EscapeDataString(cid).Replace("%40", "@"));
			result.Replace("[Name]", string.IsNullOrEmpty(mime.Name) ? "" : Uri.EscapeDataString(mime.Name).Replace("%40", "@"));
			return result.ToString();
		});
	}

	///<summary>
	/// Convert the attachment into a data: url
	///</summary>
	public static string ConvertToDataUrl(MimeAttachmentPart a, long maxLen = 2097152L)
	{
		if (a.ContentType == null ||
			a.ContentType.CompleteType == null ||
			!a.ContentType.CompleteType.StartsWith("image/")) // dirty check
		{
			return null;
		}

		// only supported subtypes
		if (!"jpeg|jpg|png|x-png|gif".Contains(a.ContentType.SubType))
		{
			return null;
		}

		var result = new StringBuilder();
		result.Append($"data:{a.ContentType.CompleteType};base64,");

		// Get base64 encoded string
		var output = new MemoryStream();
		using (var st = a.CreateContentStreamReader())
		{
			try
			{
				// Reading at most maxLen+1 bytes shows whether the content is too big without
				// reading all of it.
				if (st.Copy(output, 64 * 1024, maxLen + 1) > maxLen)
				{
					// too big to save as data url.
					return null;
				}
			}
			catch (IOException)
			{
				// Truncated file.
				return null;
			}
		}

		result.Append(Convert.ToBase64String(output.ToArray()));
		return result.ToString();
	}

	private static void convertToPlainText(HtmlNode node, TextWriter outText)
	{
		switch (node.NodeType)
		{
			case HtmlNodeType.Document:
				foreach (var subnode in node.ChildNodes)
				{
					convertToPlainText(subnode, outText);
				}
				break;
			case HtmlNodeType.Text:
				// Text inside script and style elements is never written out.
				string parentName = node.ParentNode.Name;
				if (parentName == "script" || parentName == "style")
				{
					break;
				}

				// ignore overlapped closing elements
				string html = ((HtmlTextNode)node).Text;
				if (HtmlNode.IsOverlappedClosingElement(html) || html.Trim().Length <= 0)
				{
					break;
				}

				outText.Write(HtmlEntity.DeEntitize(html));
				break;
			case HtmlNodeType.Element:
				switch (node.Name)
				{
					case "p":
						// treat paragraphs as crlf
						outText.Write("\r\n\r\n");
						break;
					case "br":
						outText.Write("\r\n");
						break;
					case "a":
						// Only output href explicitly
						if (node.Attributes.Contains("href"))
						{
							outText.Write(string.Format("[{0}] ", node.Attributes["href"].Value));
						}
						break;
				}

				if (node.HasChildNodes)
				{
					foreach (var subnode in node.ChildNodes)
					{
						convertToPlainText(subnode, outText);
					}
				}
				break;
		}
	}
}
