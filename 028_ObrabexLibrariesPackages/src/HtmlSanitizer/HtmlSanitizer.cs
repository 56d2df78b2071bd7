using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Obrabex.Sdx.Mail;
using HtmlAgilityPack;

namespace Obrabex.Libraries.Packages.HtmlSanitizer;

/// <summary>
/// Tool for cleansing HTML and ensuring it doesn't contain malicious script
/// code.
/// </summary>
public class HtmlSanitizer
{
	private readonly IWhiteList _whiteList;

	/// <summary>
	/// Initialize static resources.
	/// </summary>
	static HtmlSanitizer()
	{
		// The nesting limit is lowered only while it is still at int.MaxValue, so a limit set
		// elsewhere is kept.
		if (HtmlDocument.MaxDepthLevel == int.MaxValue)
		{
			HtmlDocument.MaxDepthLevel = 10000;
		}
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="HtmlSanitizer"/> class.
	/// </summary>
	public HtmlSanitizer(IWhiteList whiteList)
	{
		_whiteList = whiteList;
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="HtmlSanitizer"/> class.
	/// </summary>
	public HtmlSanitizer() : this(WhiteList.Create())
	{
	}

	/// <summary>
	/// Sanitize HTML code.
	/// </summary>
	/// <param name="html">The HTML code to be sanitized.</param>
	/// <param name="allowedImageUrlPrefix">Internal <b><![CDATA[<img src>]]></b> will be converted to empty if they local URL doesn't match the given prefix.
	/// You can put to empty string if you just want to accept remote URLs for example. The value <code>null</code> will accept all for backwards compatibility.</param>
	/// <param name="options">Options used for the sanitation mechanism.</param>
	/// <returns>The sanitized document.</returns>
	public string Sanitize(string html, string allowedImageUrlPrefix = null, HtmlSanitizerOptions options = HtmlSanitizerOptions.None)
	{
		// A null input returns null, not an empty string.
		if (html == null)
		{
			return null;
		}
		var htmlDoc = new HtmlDocument();
		htmlDoc.LoadHtml(html);
		return Sanitize(htmlDoc, allowedImageUrlPrefix, options);
	}

	/// <summary>
	/// Actual sanitizing.
	/// </summary>
	/// <param name="htmlDoc">Html document.</param>
	/// <param name="allowedImageUrlPrefix">Internal <b><![CDATA[<img src>]]></b> will be converted to empty if they local URL doesn't match the given prefix.
	/// You can put to empty string if you just want to accept remote URLs for example. The value <code>null</code> will accept all for backwards compatibility.</param>
	/// <param name="options">Options used for the sanitation mechanism.</param>
	public string Sanitize(HtmlDocument htmlDoc, string allowedImageUrlPrefix = null, HtmlSanitizerOptions options = HtmlSanitizerOptions.None)
	{
		// Whitelist filtering runs before the special URL checks, so those checks only see nodes
		// and attributes that survived it.
		sanitizeNode(htmlDoc.DocumentNode, options);
		sanitizeSpecial(htmlDoc.DocumentNode, allowedImageUrlPrefix, options);
		return postSanitize(htmlDoc.DocumentNode.WriteTo().Trim(), options);
	}

	/// <summary>
	/// Sanitize a HTML email.
	/// </summary>
	/// <param name="message">The email HTML body.</param>
	/// <param name="imageCallback">Callback which will create a lin for getting images.</param>
	/// <param name="imageCallbackPrefix">Image call back prefix.</param>
	/// <param name="options">Options used for the sanitation mechanism.</param>
	/// <param name="encoding">Output the text encoding used for the document.</param>
	public string Sanitize(MimeMessage message, string imageCallback, string imageCallbackPrefix, HtmlSanitizerOptions options, out Encoding encoding)
	{
		string body = null;
		encoding = new UTF8Encoding(false);

		var htmlPart = message.HtmlView;
		if (htmlPart != null)
		{
			var htmlDoc = new HtmlDocument();
			htmlDoc.LoadHtml(message.ReplaceInternalImagesReferences(
				htmlPart.Content,
				imageCallback,
				4194304L));

			// The output encoding is taken from the HTML document, not from the MIME part.
			encoding = htmlDoc.Encoding;
			body = Sanitize(htmlDoc, imageCallbackPrefix, options);
		}
		else
		{
			// With no HTML view, the first view whose subtype contains "plain" is used.
			var plainTextPart = message.Views.Where(p => p.ContentType != null && p.ContentType.SubType != null && p.ContentType.SubType.ToLower().Contains("plain")).FirstOrDefault();
			if (plainTextPart != null && !string.IsNullOrWhiteSpace(plainTextPart.Content))
			{
				body = HtmlWebTools.PlainTextToHtml(
					plainTextPart.Content,
					StringComparer.OrdinalIgnoreCase.Compare(plainTextPart.ContentType.Format ?? "fixed", "flowed") == 0,
					StringComparer.OrdinalIgnoreCase.Compare(plainTextPart.ContentType.DelSp ?? "no", "yes") == 0);
			}
			else if (message.Header.Count > 0)
			{
				// A message with headers but no usable body gives an empty string; with no headers
				// body stays null, and the stream overload then falls back to raw parsing.
				body = string.Empty;
			}
		}
		return body;
	}

	/// <summary>
	/// Sanitize a HTML email.
	/// </summary>
	/// <param name="msgStream">The email HTML body.</param>
	/// <param name="imageCallback">Callback which will create a lin for getting images.</param>
	/// <param name="imageCallbackPrefix">Image call back prefix.</param>
	/// <param name="options">Options used for the sanitation mechanism.</param>
	/// <param name="encoding">Output the text encoding used for the document.</param>
	public string Sanitize(Stream msgStream, string imageCallback, string imageCallbackPrefix, HtmlSanitizerOptions options, out Encoding encoding)
	{
		string body = null;
		encoding = new UTF8Encoding(false);

		try
		{
			// KeepOpenStream stops disposing the message from closing the caller's stream, which
			// the fallback below still reads.
			using (var message = new MimeMessage(new KeepOpenStream(msgStream), true))
			{
				body = Sanitize(message, imageCallback, imageCallbackPrefix, options, out encoding);
			}
		}
		catch (MimeException)
		{
			body = null;
		}

		if (body == null)
		{
			// The stream must be seekable, because the fallback rereads it from the start.
			msgStream.Seek(0, SeekOrigin.Begin);
			using (var txt = new StreamReader(new KeepOpenStream(msgStream)))
			{
				string content = txt.ReadToEnd().TrimStart();
				// Content starting with "<" is treated as HTML; anything else is wrapped as plain
				// text.
				if (content.StartsWith("<"))
				{
					var htmlDoc = new HtmlDocument();
					htmlDoc.LoadHtml(content);

					body = Sanitize(htmlDoc, null, options);
					encoding = htmlDoc.Encoding;
				}
				else
				{
					body = HtmlWebTools.PlainTextToHtml(content, false, true);
				}
			}
		}

		return body;
	}

	private string postSanitize(string p, HtmlSanitizerOptions options)
	{
		// An empty inline wrapper around a paragraph tag is replaced by the paragraph tag.
		p = Regex.Replace(p, "<(SPAN|FONT|STRONG|B)>\\s*(<P[^>]*>)\\s*</(SPAN|FONT|STRONG|B)>", "$2", RegexOptions.IgnoreCase);
		if ((options & HtmlSanitizerOptions.ScopedStyles) != 0)
		{
			// Style tags are renamed and hidden so their rules no longer apply.
			p = Regex.Replace(p, "<\\s*style\\b", "<styleRemoved style='display:none;' ", RegexOptions.IgnoreCase);
			p = Regex.Replace(p, "<\\s*/\\s*style\\b", "</styleRemoved ", RegexOptions.IgnoreCase);
		}
		return p;
	}

	private void sanitizeNode(HtmlNode node, HtmlSanitizerOptions options)
	{
		if (node.NodeType == HtmlNodeType.Comment)
		{
			node.ParentNode?.RemoveChild(node);
			return;
		}

		if (node.NodeType == HtmlNodeType.Element)
		{
			if (!_whiteList.IsValidTag(node.Name))
			{
				// Remove tags other tags.
				if (node.Name != null && node.Name.Equals("form", StringComparison.OrdinalIgnoreCase))
				{
					node.Name = "div";
					node.Attributes.RemoveAll();
				}
				else
				{
					node.ParentNode.RemoveChild(node);
					return;
				}
			}

			if ((options & HtmlSanitizerOptions.ScopedStyles) != 0 && node.Name.Equals("style", StringComparison.OrdinalIgnoreCase))
			{
				// Remove inline style, it is more readable this way.
				node.ParentNode.RemoveChild(node);
				return;
			}

			// Attributes are walked backwards so removing one does not shift the ones still to
			// visit.
			for (int i = node.Attributes.Count - 1; i >= 0; i--)
			{
				var attribute = node.Attributes[i];
				if (_whiteList.IsValidAttribute(node.Name, attribute.Name))
				{
					cleanValue(attribute);
				}
				else
				{
					node.Attributes.Remove(attribute);
				}
			}

			
			if (node.Name.Equals("a", StringComparison.OrdinalIgnoreCase))
			{
				// Make all links open in another window.
				if ((options & HtmlSanitizerOptions.TargetTop) != 0)
				{
					node.SetAttributeValue("target", "_top");
				}
				else
				{
					node.SetAttributeValue("target", "_blank");
				}
			}

			if (node.Name.Equals("body", StringComparison.OrdinalIgnoreCase) && (options & HtmlSanitizerOptions.WordBreak) != 0)
			{
				// Allow word break by default.
				node.SetAttributeValue("style", node.GetAttributeValue("style", "") + "; word-wrap: break-word; white-space:normal; ");
			}
		}

		if (node.HasChildNodes)
		{
			// Sanitize each child node
			for (int i = node.ChildNodes.Count - 1; i >= 0; i--)
			{
				sanitizeNode(node.ChildNodes[i], options);
			}
		}
	}

	private void cleanValue(HtmlAttribute attribute)
	{
		if (string.IsNullOrWhiteSpace(attribute.Value))
		{
			return;
		}
		// Quotes are removed so a value cannot break out of its attribute when the document is
		// written again.
		string value = attribute.Value
			.Replace("&quot;", "")
			.Replace("\"", "")
			.Replace("'", "")
			.Replace("&amp;", "&");
		if (value != attribute.Value)
		{
			attribute.Value = value;
		}

		bool keepGoing = true;
		// Each removal can join pieces into a new match, as with "javjavascriptascript", so passes
		// repeat until nothing changes.
		while (keepGoing)
		{
			// The pattern matches any comment text, so CSS comments cannot be used to split a
			// keyword.
			keepGoing = fix(attribute, @"/\*[\s\S]*?\*/");
			keepGoing = fix(attribute, @"\bj\s*a\s*v\s*a\s*s\s*c\s*r\s*i\s*p\s*t\b") || keepGoing;
			keepGoing = fix(attribute, @"\bs\s*c\s*r\s*i\s*p\s*t\b") || keepGoing;
			keepGoing = fix(attribute, @"\bu\s*r\s*l\s*\(") || keepGoing;

			switch (attribute.Name.ToLower())
			{
				case "style":
					keepGoing = fix(attribute, @"\be\s*x\s*p\s*r\s*e\s*s\s*s\s*i\s*o\s*n\b") || keepGoing;
					keepGoing = fix(attribute, @"\bb\s*e\s*h\s*a\s*v\s*i\s*o\s*r\b") || keepGoing;
					// Removes dash-wrapped segments, such as vendor prefixes.
					keepGoing = fix(attribute, @"-[a-zA-Z\s]+-") || keepGoing;
					break;
				case "media":
					keepGoing = fix(attribute, @"-[a-zA-Z\s]+-") || keepGoing;
					break;
				case "href":
				case "src":
					keepGoing = fix(attribute, @"\bm\s*o\s*c\s*h\s*a\b") || keepGoing;
					break;
			}
		}
	}

	private bool fix(HtmlAttribute attribute, string regex)
	{
		string value = Regex.Replace(attribute.Value, regex, "", RegexOptions.IgnoreCase);
		if (value != attribute.Value)
		{
			attribute.Value = value;
			return true;
		}

		return false;
	}

	private void sanitizeSpecial(HtmlNode htmlNode, string allowedImageUrlPrefix, HtmlSanitizerOptions options)
	{
		var hrefNodes = htmlNode.SelectNodes("//a");
		if (hrefNodes != null)
		{
			foreach (var hrefNode in hrefNodes)
			{
				string url = hrefNode.GetAttributeValue("href", "");
				if (!string.IsNullOrEmpty(url))
				{
					// The URL is trimmed only when it starts or ends with whitespace.
					if (char.IsWhiteSpace(url.First()) || char.IsWhiteSpace(url.Last()))
					{
						url = url.Trim();
					}

					string scheme = normalizeHref(url);
					// Any numeric entity rejects the link outright, so encoded schemes cannot slip
					// past the checks.
					if (url.Contains("&#") || scheme.StartsWith("javascript", StringComparison.OrdinalIgnoreCase) || scheme.StartsWith("vbscript", StringComparison.OrdinalIgnoreCase) || scheme.StartsWith("jscript", StringComparison.OrdinalIgnoreCase) || scheme.StartsWith("data:", StringComparison.OrdinalIgnoreCase))
					{
						hrefNode.SetAttributeValue("href", "#");
					}
				}
			}
		}

		var imgNodes = htmlNode.SelectNodes("//img");
		if (imgNodes != null)
		{
			foreach (var imgNode in imgNodes)
			{
				var url = imgNode.GetAttributeValue("src", string.Empty);
				if (!string.IsNullOrEmpty(url))
				{
					// prevent image load from mida but mid: is allowed
					if ((string.IsNullOrEmpty(allowedImageUrlPrefix) || !url.StartsWith(allowedImageUrlPrefix)) && !HtmlSanitizer.IsGoodImageUrl(url, options))
					{
						imgNode.SetAttributeValue("src", "");
					}
				}
			}
		}

		// XPath 1.0 has no case-insensitive compare, so translate lowercases the style before
		// searching for "expression".
		var styleNodes = htmlNode.SelectNodes("//*[contains(translate(@style, 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz'), 'expression')]");
		if (styleNodes != null)
		{
			foreach (var styleNode in styleNodes)
			{
				styleNode.Attributes.Remove("style");
			}
		}

		if (options.HasFlag(HtmlSanitizerOptions.WordBreak))
		{
			// Allow word break by default.
			var headNode = htmlNode.SelectNodes("//head")?.FirstOrDefault() ?? htmlNode.AppendChild(HtmlNode.CreateNode("<head />"));
			headNode?.AppendChild(HtmlNode.CreateNode("<style type='text/css'> pre { word-wrap: break-word; white-space:pre-wrap; }</style>"));
		}

		// @import is stripped only when link tags are not allowed, since it loads outside
		// stylesheets the same way.
		if (!_whiteList.IsValidTag("link"))
		{
			// Remove @import of stylesheets
			var styleNodes2 = htmlNode.SelectNodes("//style");
			if (styleNodes2 != null && styleNodes2.Any())
			{
				var reStyle = new Regex(@"@\s*i\s*m\s*p\s*o\s*r\s*t", RegexOptions.IgnoreCase);
				foreach (var item in styleNodes2)
				{
					if (!string.IsNullOrEmpty(item.InnerHtml) && reStyle.IsMatch(item.InnerHtml))
					{
						item.InnerHtml = reStyle.Replace(item.InnerHtml, "");
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns the URL as a browser reads its scheme: entities decoded, whitespace and control characters removed.
	/// </summary>
	private static string normalizeHref(string url)
	{
		string decoded = HtmlEntity.DeEntitize(url) ?? string.Empty;
		// Named entities left after decoding are dropped, so they cannot be counted as part of the
		// scheme.
		decoded = Regex.Replace(decoded, @"&[A-Za-z][A-Za-z0-9]*;?", "");
		var sb = new StringBuilder(decoded.Length);
		foreach (char c in decoded)
		{
			if (!char.IsControl(c) && !char.IsWhiteSpace(c))
			{
				sb.Append(c);
			}
		}
		return sb.ToString();
	}

	/// <summary>
	/// Checks if the image URL is POSITIVE.
	/// </summary>
	public static bool IsGoodImageUrl(string v, HtmlSanitizerOptions options)
	{
		if (string.IsNullOrEmpty(v))
		{
			return false;
		}

		if (v.StartsWith("mid:", StringComparison.OrdinalIgnoreCase) || v.StartsWith("cid:", StringComparison.OrdinalIgnoreCase))
		{
			// Internal references allowed.
			return true;
		}

		// Quick decisions.
		if (v.StartsWith("data:image/png", StringComparison.OrdinalIgnoreCase) || v.StartsWith("data:image/jpeg", StringComparison.OrdinalIgnoreCase) || v.StartsWith("data:image/gif", StringComparison.OrdinalIgnoreCase))
		{
			return true;
		}

		try
		{
			var uri = new Uri(v);

			// Only http and https pass; new Uri throws on relative URLs, which then end up
			// rejected.
			if (uri.Scheme != "https" && uri.Scheme != "http")
			{
				return false;
			}

			if (options.HasFlag(HtmlSanitizerOptions.RemoveRemoteImages))
			{
				return false;
			}

			// Remote images need the default port, no query string, and an image file extension.
			if (!uri.IsDefaultPort || !string.IsNullOrEmpty(uri.Query))
			{
				return false;
			}

			var path = uri.GetComponents(UriComponents.Path, UriFormat.Unescaped);

			if ("|.gif|.png|.jpg|.jpeg|".IndexOf("|" + Path.GetExtension(path) + "|", StringComparison.OrdinalIgnoreCase) == -1)
			{
				return false;
			}

			return true;
		}
		catch
		{
		}

		return false;
	}
}
