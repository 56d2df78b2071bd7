/*
 * Static helpers shared by the document-format code. One group moves classification stamps between
 * stamp objects, legacy "!!!EGSTAMP" metadata strings, numbered property pieces and an eSTP chunk
 * in a tiny PNG. Another converts HTML to plain text with a recursive tree walk. That walk passes
 * its newline, spacing and list-counter state by ref through every node, so output from one
 * element shapes how the next is written. The rest are standalone helpers: memory buffering of
 * streams, image-type sniffing from header bytes, extensions, colours, value-to-string conversion,
 * OLE placeholder filenames and options cloning.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Drawing.Imaging;
using Aspose.Pdf;
using HtmlAgilityPack;
using System.Drawing;
using Color = System.Drawing.Color;
using Obrabex.Sdx.ClassificationCore;
using System.Threading;
using Obrabex.Common.Crypto.Streams;
using System.Collections.Concurrent;
using Obrabex.Sdx.DocumentFormat.Extensions;

namespace Obrabex.Sdx.DocumentFormat
{
	/// <summary>
	/// Convenience methods used throughout this library.
	/// </summary>
	public static class Utils
	{
		/// <summary>
		/// Depth limit for the HTML walk. At this level or deeper, a node's children are skipped,
		/// but the node itself is still handled.
		/// </summary>
		private const int MAX_LEVELS = 500;

		/// <summary>
		/// Returns the stream unchanged when its type or type name already marks it as
		/// memory-backed, unless alwaysCopy is set. Otherwise it copies into memory and passes
		/// DocumentFormatFactory.MaxFileSize to the copy.
		/// </summary>
		internal static Stream ToMemoryStream(Stream original, bool alwaysCopy = false)
		{
			if (!alwaysCopy)
			{
				if (original is MemoryStream || original.GetType().Name.Contains("MemoryBlockStream") || original.GetType().Name.Contains("MemoryStream"))
					return original;
			}
			return MemoryBlockStream.CopyToMemory(original, DocumentFormatFactory.MaxFileSize);
		}

		public static string DetectContentTypeFromHeader(byte[] header)
		{
			// At least 32 bytes are required even though the checks read no further than byte 17.
			// Null or shorter input gives null.
			if (header == null || header.Length < 32)
				return null;
			if (header[0] == 0x42 && header[1] == 0x4D && header[5] == 0 && header[14] != 0 && header[16] == 0 && header[17] == 0)
				return "image/bmp";
			if (header[0] == 'G' && header[1] == 'I' && header[2] == 'F' && header[3] == '8' && (header[4] == '7' || header[4] == '9') && header[5] == 'a')
				return "image/gif";
			// JPEG is matched only when the first marker is the JFIF APP0 segment (FF D8 FF E0
			// with "JFIF" at offset 6).
			if (header[0] == 0xff && header[1] == 0xd8 && header[2] == 0xff && header[3] == 0xe0 && header[6] == 'J' && header[7] == 'F' && header[8] == 'I' && header[9] == 'F')
				return "image/jpeg";
			if (header[0] == 0x89 && header[1] == 0x50 && header[2] == 0x4E && header[3] == 0x47 && header[4] == 0x0D && header[5] == 0x0A && header[6] == 0x1A && header[7] == 0x0A)
				return "image/png";
			return null;
		}

		public static string GetLowercaseExtension(string filename)
		{
			if (filename == null)
				return null;
			// The last dot decides: "a.b.DOCX " gives "docx", and a name without a dot gives "".
			var index = filename.LastIndexOf('.');
			if (index == -1)
				return "";
			return filename.Substring(index + 1).ToLowerInvariant().Trim();
		}

		public static byte[] CreatePngStamp(string stamp)
		{
			// A blank 1x1 PNG carries the stamp as ASCII bytes in an "eSTP" chunk, which
			// GetStampFromPngStream reads back.
			var inStream = new MemoryStream();
			using (var bm = new Bitmap(1, 1))
			{
				bm.Save(inStream, ImageFormat.Png);
			}
			inStream.Position = 0;
			var outStream = new MemoryStream();
			PngMetadataHelper.ReplaceChunk(inStream, outStream, "eSTP", Encoding.ASCII.GetBytes(stamp));
			return outStream.ToArray();
		}

		public static string GetStampFromLegacyMetadata(IEnumerable<KeyValuePair<string, string>> meta)
		{
			// Keys are matched case-insensitively. When a key repeats, the later value wins, and
			// pairs with a null key or value are ignored.
			var m = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (var p in meta)
				if (p.Key != null && p.Value != null)
					m[p.Key] = p.Value;
			var prefix = "!!!EGSTAMP:";
			if (m.TryGetValue("SW-META-DATA", out string meta2) && meta2.StartsWith(prefix) && meta2.EndsWith("!!!"))
			{
				// The text between the prefix and the closing "!!!" is split on ';'. A part
				// without '=' gets the key "", so "org:id;S=-1;DESCRIPTION=Name" yields
				// ""→"org:id", "S"→"-1" and "DESCRIPTION"→"Name". When a key repeats here, the
				// first value wins.
				var parts = (
					from part in meta2.Substring(prefix.Length, meta2.Length - prefix.Length - 3).Split(';')
					let kv = part.Split(new[]{'='}, 2)
					let key = kv.Length == 2 ? kv.First() : ""
					let val = kv.Last()
					select new { key, value = val }
				).GroupBy(x => x.key).ToDictionary(x => x.Key, x => x.First().value);
				if (parts.ContainsKey("") && parts.ContainsKey("DESCRIPTION") && parts[""].Contains(":"))
				{
					var stamp = new ClassificationStamp
					{
						TimeUtc = DateTime.UtcNow,
						Details = new ClassificationDetails
						{
							ClassificationId = parts[""].Split(':')[1],
							ClassificationName = parts["DESCRIPTION"]
						},
						Issuer = new ClassificationStampIssuer
						{
							UserAgent = "Legacy/4.80.0.0"
						}
					};
					// If the text before the first colon is not a GUID, OrgId is left unset.
					if (Guid.TryParse(parts[""].Split(':')[0], out Guid orgId))
						stamp.Issuer.OrgId = orgId;
					if (m.TryGetValue("SW-CLASSIFIED-BY", out string user))
						stamp.Issuer.User = user;
					// The time defaults to now. A date without a zone is read as UTC.
					if (m.TryGetValue("SW-CLASSIFICATION-DATE", out string dateStr) && DateTime.TryParse(dateStr, null, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out DateTime date))
						stamp.TimeUtc = date;
					return stamp.ToSerializedString();
				}
			}
			return null;
		}

		/// <summary>
		/// Convenience method to find stamp in an eSTP chunk.
		/// </summary>
		/// <param name="data">PNG data from an Aspose document</param>
		/// <returns>Stamp or null if not found.</returns>
		public static string GetStampFromPngStream(byte[] data)
		{
			if (data == null)
				return null;
			// Wraps the array in a read-only MemoryStream.
			return GetStampFromPngStream(new MemoryStream(data, false));
		}

		/// <summary>
		/// Convenience method to find stamp in an eSTP chunk.
		/// </summary>
		/// <param name="pngStream">PNG data from an Aspose document</param>
		/// <returns>Stamp or null if not found.</returns>
		public static string GetStampFromPngStream(Stream pngStream)
		{
			// Any exception while scanning the chunks is treated as no stamp, so malformed PNG
			// data gives null.
			try
			{
				var stampData = PngMetadataHelper.FindFirst(pngStream, "eSTP");
				if (stampData == null)
					return null;
				return Encoding.ASCII.GetString(stampData);
			}
			catch
			{
				return null;
			}
		}

		public static Color? ParseColor(string value)
		{
			// Any string ColorTranslator.FromHtml rejects gives null.
			try
			{
                return ColorTranslator.FromHtml(value);
			}
			catch
			{
				return null;
			}
		}

		public static Color ParseColor(string value, Color defaultValue)
		{
            return ParseColor(value) ?? defaultValue;
		}

		/// <summary>
		/// DateTime becomes UTC in round-trip "o" form. A one-dimensional array becomes its
		/// converted elements joined by ';', so new[]{1, 2.5} gives "1;2.5". Primitives use the
		/// invariant culture. Anything else uses ToString().
		/// </summary>
		public static string Convert(object o)
		{
			switch (o)
			{
				case null:
					return null;
				case DateTime dt:
					return dt.ToUniversalTime().ToString("o");
				case Array a when a.Rank == 1:
					var parts = new List<string>();
					for (var i = 0; i < a.Length; i++)
						parts.Add(Convert(a.GetValue(i))); // recursive
					return string.Join(";", parts.ToArray());
				case string s:
					return s;
				case ValueType vt when o.GetType().IsPrimitive:
					return System.Convert.ToString(vt, CultureInfo.InvariantCulture);
			}
			return o.ToString();
		}

		public static string GetLegacyMetadataString(IClassificationStamp stamp)
		{
			// This writes the layout GetStampFromLegacyMetadata parses, with the S field fixed at
			// -1.
			if (stamp == null)
				return null;
			return string.Format(
				"!!!EGSTAMP:{0}:{1};S={2};DESCRIPTION={3}!!!",
				stamp.Issuer?.OrgId ?? Guid.Empty,
				stamp.Details?.ClassificationId,
				-1, // security level
				stamp.Details?.ClassificationName
			);
		}

		/// <summary>
		/// Yields key/value pieces of at most pieceLen characters. If everything fits in one piece,
		/// the key is just the prefix. Otherwise the suffixes start at '0', so 600 characters at
		/// 250 give prefix0 (250), prefix1 (250) and prefix2 (100). Null or empty data yields
		/// nothing.
		/// </summary>
		public static IEnumerable<KeyValuePair<string, string>> SplitLength(this string data, string prefix, int pieceLen = 250)
		{
			if (data != null)
			{
				var i = -1;
				while (data.Length > 0)
				{
					var line = data.Substring(0, Math.Min(data.Length, pieceLen));
					data = data.Substring(line.Length);
					string n;
					if (i == -1 && data.Length == 0)
						n = "";
					else
					{
						if (i == -1)
							i++;
						n = i < 10 ? ((char)('0' + i)).ToString() : ((char)('A' + i)).ToString();
					}
					yield return new KeyValuePair<string, string>(prefix + n, line);
					i++;
				}
			}
		}


		public static string GetStampFromProperties(IEnumerable<KeyValuePair<string, string>> props)
		{
			var sb = new StringBuilder();
			// Ordering the keys puts a bare "SW-CLASSIFY-STAMP" ahead of its suffixed pieces. If
			// it exists, it replaces anything gathered so far and ends the loop. Otherwise the
			// pieces are joined in key order.
			foreach (var pair in props.Where(x => x.Key.StartsWith("SW-CLASSIFY-STAMP")).OrderBy(x => x.Key))
			{
				if (pair.Key == "SW-CLASSIFY-STAMP")
				{
					sb.Clear();
					sb.Append(pair.Value);
					break;
				}
				sb.Append(pair.Value);
			}
			var value = sb.ToString();
			// The joined text is returned only if ClassificationStamp recognises a serialized
			// stamp in it.
			if (ClassificationStamp.ContainsSerializedString(value))
				return value;
			return null;
		}

		private static void convertToPlainText(HtmlNode node, TextWriter outText, int level, CancellationToken cancellation)
		{
			// Starts as if at the start of a line after whitespace, so leading whitespace in the
			// first text is trimmed.
			var leadingNewline = true;
			var listIndex = 0;
			var trailingSpace = true;
			convertToPlainText(node, outText, level, ref leadingNewline, ref trailingSpace, ref listIndex, out bool empty, cancellation);
		}

		/// <summary>
		/// leadingNewline means the output last ended with a line break. trailingSpace means it
		/// last ended in whitespace. listIndex is the one numbering counter shared by the whole
		/// walk. empty is set when the node wrote no content or any child reported empty.
		/// </summary>
		private static void convertToPlainText(HtmlNode node, TextWriter outText, int level, ref bool leadingNewline, ref bool trailingSpace, ref int listIndex, out bool empty, CancellationToken cancellation)
		{
			cancellation.ThrowIfCancellationRequested();
			empty = false;
			switch (node.NodeType)
			{
				case HtmlNodeType.Document:
					if (level < MAX_LEVELS)
					{
						foreach (var child in node.ChildNodes)
						{
							cancellation.ThrowIfCancellationRequested();
							convertToPlainText(child, outText, level + 1, ref leadingNewline, ref trailingSpace, ref listIndex, out bool childEmpty, cancellation);
							empty = empty || childEmpty;
						}
					}
					break;
				case HtmlNodeType.Comment:
					break;
				case HtmlNodeType.Text:
					// Text inside script and style elements is dropped.
					var parentName = node.ParentNode.Name;
					if (parentName == "script" || parentName == "style")
						break;
					var textNode = (HtmlTextNode)node;
					var text = textNode.Text;
					if (HtmlNode.IsOverlappedClosingElement(text))
						break;
					var html = HtmlEntity.DeEntitize(text);
					// A whitespace-only text node collapses to one space only when the output does
					// not already end in whitespace. Otherwise it is reported as empty.
					if (string.IsNullOrWhiteSpace(html))
					{
						if (!trailingSpace && !string.IsNullOrEmpty(html))
						{
							outText.Write(" ");
							trailingSpace = true;
						}
						else
						{
							empty = true;
						}
						break;
					}
					// Leading whitespace is trimmed after a line break or space to avoid doubled
					// gaps. For example, "  Hi " right after a paragraph start writes "Hi " and
					// sets trailingSpace.
					if (leadingNewline || trailingSpace)
						html = html.TrimStart();
					trailingSpace = char.IsWhiteSpace(html.Last());
					outText.Write(html);
					leadingNewline = html.EndsWith("\n");
					break;
				case HtmlNodeType.Element:
					string endString = null;
					var pre = false;
					var paragraph = false;
					switch (node.Name)
					{
						// nav and title are skipped with all their content.
						case "nav":
						case "title":
							return;
						case "br":
							outText.Write("\r\n");
							return;
						// Block elements get a line break before and after their content. p, ol
						// and ul also add a blank line.
						case "pre":
						case "div":
						case "table":
						case "tr":
						case "h1":
						case "h2":
						case "h3":
						case "h4":
						case "h5":
						case "h6":
						case "dl":
						case "dt":
						case "dd":
						case "header":
						case "footer":
						case "address":
						case "main":
							pre = true;
							break;
						case "p":
							pre = true;
							paragraph = true;
							break;
						// The link target is written after the link text in angle brackets, so <a
						// href="x">Go</a> gives "Go<x>".
						case "a":
							if (node.Attributes.Contains("href"))
							{
								var href = node.Attributes["href"].Value.Trim();
								if (!string.IsNullOrWhiteSpace(href))
									endString = "<" + href + ">";
							}
							leadingNewline = false;
							trailingSpace = false;
							break;
						// An item starts on a fresh line. It is numbered "1.\t", "2.\t"… when the
						// counter is above zero, and gets "*\t" otherwise.
						case "li":
							if (!leadingNewline)
								outText.Write("\r\n");
							leadingNewline = true;
							if (listIndex > 0)
							{
								outText.Write("{0}.\t", listIndex++);
							}
							else
								outText.Write("*\t");
							break;
						// ol and ul only reset the shared counter. It is not saved and restored
						// around a nested list.
						case "ol":
							listIndex = 1;
							pre = true;
							paragraph = true;
							break;
						case "ul":
							listIndex = 0;
							pre = true;
							paragraph = true;
							break;
						// For <img alt="Logo" src="l.png">, with no children, the output is
						// "[Logo<l.png> ] ".
						case "img":
							if (node.Attributes.Contains("alt"))
							{
								outText.Write("[" + node.Attributes["alt"].Value);
								endString = "]";
								leadingNewline = false;
								trailingSpace = false;
							}
							if (node.Attributes.Contains("src"))
							{
								outText.Write("<" + node.Attributes["src"].Value + "> ");
								leadingNewline = false;
								trailingSpace = true;
							}
							break;
						// Table cells end with a tab, so a row's cells end up tab-separated.
						case "td":
						case "th":
							endString = "\t";
							break;
					}
					if (!node.HasChildNodes)
						empty = true;
					else
					{
						if (level < MAX_LEVELS)
						{
							if (pre)
							{
								if (!leadingNewline)
									outText.Write("\r\n");
								leadingNewline = true;
								trailingSpace = true;
								if (paragraph)
									outText.Write("\r\n");
							}
							foreach (var child in node.ChildNodes)
							{
								convertToPlainText(child, outText, level + 1, ref leadingNewline, ref trailingSpace, ref listIndex, out bool childEmpty, cancellation);
								empty = empty || childEmpty;
							}
						}
					}
					// endString is null for most elements, and writing null writes nothing.
					outText.Write(endString);
					// When the text before a non-blank endString ended in whitespace, a space
					// follows it to separate it from the next text.
					if (trailingSpace && !string.IsNullOrWhiteSpace(endString))
						outText.Write(" ");
					// If empty was set, the closing line break of a block element is skipped.
					if (empty)
						break;
					if (pre)
					{
						if (!leadingNewline)
							outText.Write("\r\n");
						leadingNewline = true;
						trailingSpace = true;
						if (paragraph)
							outText.Write("\r\n");
					}
					break;
			}
		}

		public static string ConvertToPlainText(string html, CancellationToken cancellation)
		{
			// HtmlAgilityPack parses the HTML, and the walk writes into a StringWriter whose text
			// is returned.
			var doc = new HtmlDocument();
			doc.LoadHtml(html);
			using (var ms = new StringWriter())
			{
				convertToPlainText(doc.DocumentNode, ms, 0, cancellation);
				return ms.ToString();
			}
		}

		public static void SetPageSize(Page page, PageSize pageSize)
		{
			// Copies width, height and the landscape flag from the converted size onto the Aspose
			// page.
			var s = pageSize.ToPdf();
			page.SetPageSize(s.Width, s.Height);
			page.PageInfo.IsLandscape = s.IsLandscape;
		}

		public static string GetOleFilename(string progId, string filename)
		{
			// A non-empty filename the factory can handle is kept. Otherwise a placeholder name is
			// guessed from the ProgID prefix: "Excel.Sheet.12" gives "Unknown.xlsx", and an
			// unknown prefix or a null ProgID gives null.
			if (!filename.IsNullOrEmpty() && DocumentFormatFactory.IsSupported(filename, Capabilities.None))
				return filename;
			if (progId != null)
			{
				if (progId.StartsWith("Excel.", StringComparison.OrdinalIgnoreCase))
					return "Unknown.xlsx";
				if (progId.StartsWith("Word.Document.", StringComparison.OrdinalIgnoreCase))
					return "Unknown.docx";
				if (progId.StartsWith("PowerPoint.", StringComparison.OrdinalIgnoreCase))
					return "Unknown.pptx";
				if (progId.StartsWith("Visio.", StringComparison.OrdinalIgnoreCase))
					return "Unknown.vsdx";
				if (progId.StartsWith("Acrobat.", StringComparison.OrdinalIgnoreCase))
					return "Unknown.pdf";
			}
			return null;
		}

		public static TextExtractionOptions CloneOptionsReduceNesting(TextExtractionOptions options)
		{
			// The options are cloned before MaxNested is reduced, so the caller's object is
			// unchanged. For example, MaxNested 2 yields a clone with 1. Null options, or
			// MaxNested of zero or less, return the same instance.
			if (options != null && options.MaxNested > 0)
			{
				options = options.Clone();
				options.MaxNested--;
			}
			return options;
		}
	}
}
