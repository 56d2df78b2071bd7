using HtmlAgilityPack;
using Obrabex.Sdx.Mail;
using Obrabex.Sdx.Mail.Parts;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
#pragma warning disable SYSLIB0014
namespace Obrabex.Sdx.Office.Outlook.SecureMail
{
    public static class HtmlWebTools
    {
        /// <summary>
        /// Drops carriage returns, splits on line feeds and wraps each paragraph at spaces. An
        /// empty paragraph writes a blank line, and every wrapped line after a paragraph's first is
        /// prefixed with indent.
        /// </summary>
        public static void WrapText(TextWriter sw, string? text, int width, string indent)
        {
            text = text ?? string.Empty;
            string[] paragraphs = text.Replace("\r", "").Split(new char[] { '\n' });

            foreach (string t in paragraphs)
            {
                bool isFirstLine = true;
                if (t.Length == 0)
                {
                    sw.WriteLine();
                }
                else
                {
                    string[] words = t.Split(new char[] { ' ' });

                    StringBuilder sb = new StringBuilder();
                    bool hasWord = false;

                    foreach (string word in words)
                    {
                        // A line is flushed once its length plus 4 plus the next word reaches
                        // width. With width 80, a 75-character line is flushed before a
                        // 2-character word (75 + 4 + 2 = 81). A longer single word still goes on
                        // its own line, unbroken.
                        if (sb.Length + 4 + word.Length >= width && sb.Length > 0)
                        {
                            if (!isFirstLine)
                                sw.Write(indent);
                            isFirstLine = false;
                            sw.WriteLine(sb);
                            sb.Length = 0;
                        }
                        if (word.Length > 0)
                            hasWord = true;
                        // A space separates words on a line. Before the first non-empty word, each
                        // empty piece left by leading spaces adds a space too, so leading
                        // indentation is kept.
                        if (sb.Length > 0 || !hasWord)
                            sb.Append(" ");
                        sb.Append(word);
                    }
                    if (sb.Length > 0)
                    {
                        if (!isFirstLine)
                            sw.Write(indent);
                        isFirstLine = false;
                        sw.WriteLine(sb);
                    }
                }
            }
        }

        public static string PlainTextToHtml(string plaintext, bool isFlowed, bool delsp)
        {
            return PlainTextToHtml(plaintext, isFlowed, delsp, "\r\n");
        }
        /// <summary>
        /// Wraps at 80 columns, then HTML-encodes each line without trailing whitespace, including
        /// any carriage return, and ends it with nl inside a pre element. The wrapped text ends in
        /// a line break, so the last split piece is empty and adds one blank line before
        /// &lt;/pre&gt;.
        /// </summary>
        public static string PlainTextToHtml(string plaintext, bool isFlowed, bool delsp, string nl)
        {
            StringWriter sw = new StringWriter();
            WrapText(sw, plaintext, 80, string.Empty);

            var result = new StringBuilder("<pre class='plaintext'>");
            foreach (var line in sw.ToString().Split('\n'))
            {
                result.Append(HtmlDocument.HtmlEncode(line.TrimEnd()) + nl);
            }

            result.AppendLine("</pre>");

            return result.ToString();
        }

        /// <summary>
        /// The input is parsed as HTML, and the result is its plain-text rendering, not HTML.
        /// </summary>
        public static string? PlainTextToHtml(string text)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(text);
            return PlainTextToHtml(doc);
        }

        public static string? PlainTextToHtml(HtmlDocument doc)
        {
            using (var ms = new StringWriter())
            {
                convertToPlainText(doc.DocumentNode, ms);

                return ms.ToString();
            }
        }

        /// <summary>
        /// Returns null when the message has no HTML view. Otherwise it rewrites the view's content
        /// through the template overload with its default limits.
        /// </summary>
        public static string ReplaceInternalImagesReferences(this MimeMessage message, string attachmentUrlTemplate)
        {
            MimePart htmlView = message.HtmlView;
            if (htmlView == null)
                return null;
            return ReplaceInternalImagesReferences(message, htmlView.Content, attachmentUrlTemplate);
        }

        public static string ReplaceInternalImagesReferences(this MimeMessage message, string htmlBody, Func<MimeAttachmentPart, string, string, string> callback)
        {
            if (htmlBody == null)
                return htmlBody;

            // This case-sensitive test is a shortcut: a body with none of these markers is
            // returned unchanged, without touching the attachments.
            if (!htmlBody.Contains("cid:") && !htmlBody.Contains("mid:") && !htmlBody.Contains("file:///"))
                return htmlBody;

            // Message and content IDs go through the same RFC 2392 URL conversion, so the
            // replacement keys are built in one form.
            var messageId = MimeParseTools.ConvertToRfc2392Url(message.Header.MessageId);

            var sb = new StringBuilder(htmlBody);
            if (callback != null && message.Attachments.Length > 0)
            {
                // limit attachment replacement to 1000 for performance reasons
                foreach (var attachment in message.Attachments.Take(1000))
                {
                    if (!string.IsNullOrEmpty(attachment.ContentId))
                    {
                        var cid = MimeParseTools.ConvertToRfc2392Url(attachment.ContentId);
                        var url = callback(attachment, messageId, cid);
                        // A null URL from the callback leaves the reference unchanged.
                        if (url != null)
                        {
                            // Growth is capped at 100 MiB (104857600 characters). When the URL
                            // plus the text already added exceeds that, the reference is replaced
                            // with an empty string instead.
                            if (url.Length + sb.Length - htmlBody.Length > 100 * 1024 * 1024)
                                url = "";
                            sb.Replace("cid:" + cid, url);
                            sb.Replace("mid:" + messageId + "/" + cid, url);
                        }
                    }
                    else if ((attachment.ContentLocation ?? string.Empty).StartsWith("file://") && htmlBody.Contains(attachment.ContentLocation))
                    {
                        // file://hello-world.png

                        var filename = attachment.Name;
                        // Without an attachment name, a file name is taken from the
                        // Content-Location path. The name only decides whether the callback runs,
                        // and the callback gets a null content ID.
                        if (filename == null)
                        {
                            if (Uri.TryCreate(attachment.ContentLocation, UriKind.RelativeOrAbsolute, out Uri uri))
                            {
                                var query = uri.GetComponents(UriComponents.Path, UriFormat.Unescaped);
                                if (query != null)
                                {
                                    filename = Path.GetFileName(query);
                                }
                            }
                        }

                        if (filename != null)
                        {
                            var url = callback(attachment, messageId, null);
                            if (url != null)
                            {
                                if (url.Length + sb.Length - htmlBody.Length > 100 * 1024 * 1024)
                                    url = "";
                                // Every occurrence of the full Content-Location string in the body
                                // is replaced.
                                sb.Replace(attachment.ContentLocation, url);
                            }
                        }
                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Builds the per-attachment callback. A data URL is tried when imagesToDataUrl is set or
        /// the template starts with data:. Otherwise the [MessageID], [ContentID] and [Name]
        /// placeholders are filled with URL-escaped values.
        /// </summary>
        public static string ReplaceInternalImagesReferences(this MimeMessage message, string htmlBody, string attachmentUrlTemplate, long maxLen = 2048 * 1024, bool imagesToDataUrl = false)
        {
            return ReplaceInternalImagesReferences(message, htmlBody, (mime, msgId, cid) =>
            {
                if (imagesToDataUrl || (attachmentUrlTemplate ?? string.Empty).StartsWith("data:"))
                {
                    var url = ConvertToDataUrl(mime, maxLen);
                    if (url != null)
                        return url;
                    // A data: template never falls back to a link, so an image that cannot be
                    // embedded keeps its original reference.
                    if ((attachmentUrlTemplate ?? string.Empty).StartsWith("data:"))
                        return null;
                }
                var sb = new StringBuilder(attachmentUrlTemplate);
                // Escaped "%40" is turned back into "@", so a content ID "img1@host" is inserted
                // as "img1@host"; an empty value becomes an empty string.
                sb.Replace("[MessageID]", string.IsNullOrEmpty(msgId) ? "" : Uri.EscapeDataString(msgId).Replace("%40", "@"));
                sb.Replace("[ContentID]", string.IsNullOrEmpty(cid) ? "" : Uri.EscapeDataString(cid).Replace("%40", "@"));
                sb.Replace("[Name]", string.IsNullOrEmpty(mime.Name) ? "" : Uri.EscapeDataString(mime.Name).Replace("%40", "@"));
                return sb.ToString();
            });
        }

        /// <summary>
        /// Returns null unless the part is an image with a listed subtype whose content fits within
        /// maxLen bytes (default 2097152).
        /// </summary>
        public static string ConvertToDataUrl(MimeAttachmentPart a, long maxLen = 2048 * 1024)
        {
            //check content type
            if (a.ContentType == null || a.ContentType.CompleteType == null || !a.ContentType.CompleteType.StartsWith("image/"))
                return null;

            //check if file is an image (any other file extension must not be embedded)
            if (!"jpeg|jpg|png|x-png|gif".Contains(a.ContentType.SubType))
                return null;

            var sb = new StringBuilder();
            sb.Append("data:" + a.ContentType.CompleteType + ";base64,");

            var ms = new MemoryStream();
            using (var ss = a.CreateContentStreamReader())
            {
                try
                {
                    // A copied length above maxLen rejects the part, so content of exactly maxLen
                    // bytes is still embedded. A read failure is also reported as null.
                    if (StreamHelper.Copy(ss, ms, 64 * 1024, maxLen + 1) > maxLen)
                        return null;
                }
                catch (IOException ex)
                {
                    //should not be here - avoid page crash
                    return null;
                }
            }

            // The URL keeps the part's full content type, for example "data:image/png;base64,"
            // followed by the encoded bytes.
            sb.Append(Convert.ToBase64String(ms.ToArray()));
            return sb.ToString();
        }

        /// <summary>
        /// Writes text in document order, depth first: a paragraph starts with a blank line, and br
        /// writes one line break. Comments, script and style text, whitespace-only text and
        /// overlapped closing-tag text are dropped, and entities are decoded.
        /// </summary>
        private static void convertToPlainText(HtmlNode node, TextWriter outText)
        {
            string name;
            string text;
            switch (node.NodeType)
            {
                case HtmlNodeType.Comment:
                    // don't output comments
                    break;

                case HtmlNodeType.Document:
                    foreach (var subnode in node.ChildNodes)
                        convertToPlainText(subnode, outText);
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
                            if (node.Attributes.Contains("href"))
                            {
                                // The href is written ahead of the link text, so <a
                                // href="x">site</a> becomes "[x] site".
                                outText.Write(string.Format("[{0}] ", node.Attributes["href"].Value));
                            }

                            break;

                    }
                    if (node.HasChildNodes)
                        foreach (var subnode in node.ChildNodes)
                            convertToPlainText(subnode, outText);
                    break;

                case HtmlNodeType.Text:
                    name = node.ParentNode.Name;
                    if (name == "script" || name == "style")
                        break;

                    text = ((HtmlTextNode)node).Text;

                    // if this text is overlapped with a "closing node", ignore it.
                    if (HtmlNode.IsOverlappedClosingElement(text))
                        break;

                    if (text.Trim().Length == 0)
                        break;

                    outText.Write(HtmlEntity.DeEntitize(text));
                    break;
            }
        }
    }
}
#pragma warning restore SYSLIB0014
