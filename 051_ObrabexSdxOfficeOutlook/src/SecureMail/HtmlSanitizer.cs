/*
 * Strips HTML down to a whitelist of tags and attributes and removes script-bearing values. It
 * accepts a string, a parsed document, a MIME message or a raw message stream. Every entry point
 * ends in the document overload, which runs three passes in a fixed order. First, a recursive tree
 * walk removes comments and disallowed elements and attributes and scrubs attribute values.
 * Second, XPath queries handle links, images, style attributes and style sheets. Third, regex
 * rewrites run on the serialized text. The stream path falls back to reading raw text when MIME
 * parsing fails or yields nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using HtmlAgilityPack;
using Obrabex.Sdx.Mail;
using Obrabex.Sdx.Mail.Parts;
using Obrabex.Sdx.Office.Outlook.SecureMail.Interfaces;

namespace Obrabex.Sdx.Office.Outlook.SecureMail
{
    public class HtmlSanitizer
    {
        private readonly IWhiteList _whiteList;

        /// <summary>
        /// Runs once before first use and sets the parser's process-wide nesting limit to 10000,
        /// but only when it is still int.MaxValue, so a limit set elsewhere is kept.
        /// </summary>
        static HtmlSanitizer()
        {
            if (HtmlAgilityPack.HtmlDocument.MaxDepthLevel == int.MaxValue)
                HtmlAgilityPack.HtmlDocument.MaxDepthLevel = 10000;
        }

        public HtmlSanitizer(IWhiteList whiteList)
        {
            _whiteList = whiteList;
        }

        public HtmlSanitizer() : this(WhiteList.Create(null))
        {
        }

        /// <summary>
        /// Returns null for null input; otherwise it parses the string and delegates to the
        /// document overload.
        /// </summary>
        public string Sanitize(string html, string? allowedImageUrlPrefix = null, HtmlSanitizerOptions options = HtmlSanitizerOptions.None)
        {
            if (html == null)
                return null;

            var htmlDoc = new HtmlAgilityPack.HtmlDocument();

            htmlDoc.LoadHtml(html);

            return Sanitize(htmlDoc, allowedImageUrlPrefix, options);
        }

        /// <summary>
        /// Mutates the passed document in place. The tree walk runs first, so the later queries see
        /// only surviving nodes; the serialized result is trimmed before the final regex pass.
        /// </summary>
        public string Sanitize(HtmlAgilityPack.HtmlDocument htmlDoc, string? allowedImageUrlPrefix = null, HtmlSanitizerOptions options = HtmlSanitizerOptions.None)
        {
            sanitizeNode(htmlDoc.DocumentNode, options);

            sanitizeSpecial(htmlDoc.DocumentNode, allowedImageUrlPrefix, options);

            return postSanitize(htmlDoc.DocumentNode.WriteTo().Trim(), options);
        }

        public string Sanitize(MimeMessage message, string imageCallback, string imageCallbackPrefix, HtmlSanitizerOptions options, out Encoding encoding)
        {
            string html = null;
            // UTF-8 without a byte-order mark is reported unless an HTML view supplies its own
            // encoding.
            encoding = new UTF8Encoding(false);
            MimePart htmlView = message.HtmlView;
            if (htmlView != null)
            {
                var doc = new HtmlAgilityPack.HtmlDocument();
                // Internal image references are first rewritten through the URL template in
                // imageCallback, with a 4 MiB (4194304 byte) limit when the template asks for data
                // URLs. Passing imageCallbackPrefix as the allowed prefix lets those rewritten
                // sources survive the image check.
                doc.LoadHtml(HtmlWebTools.ReplaceInternalImagesReferences(message, htmlView.Content, imageCallback, 4 * 1024 * 1024));
                encoding = doc.Encoding;
                html = Sanitize(doc, imageCallbackPrefix, options);
            }
            else
            {
                // Without an HTML view, the first view whose subtype contains "plain", ignoring
                // case, is used.
                var plainMimePart = message.Views.Where((p) => { return p.ContentType != null && p.ContentType.SubType != null && p.ContentType.SubType.ToLower().Contains("plain"); }).FirstOrDefault();
                if (plainMimePart != null && !string.IsNullOrWhiteSpace(plainMimePart.Content))
                {
                    // Missing Format and DelSp parameters default to fixed and no, so only
                    // explicit format=flowed and delsp=yes set the two flags.
                    html = HtmlWebTools.PlainTextToHtml(plainMimePart.Content, StringComparer.OrdinalIgnoreCase.Compare(plainMimePart.ContentType.Format ?? "fixed", "flowed") == 0, StringComparer.OrdinalIgnoreCase.Compare(plainMimePart.ContentType.DelSp ?? "no", "yes") == 0);
                }
                else if (message.Header.Count > 0)
                {
                    html = string.Empty;
                }
            }

            return html;
        }

        public string Sanitize(System.IO.Stream msgStream, string imageCallback, string imageCallbackPrefix, HtmlSanitizerOptions options, out Encoding encoding)
        {
            string html = null;
            encoding = new UTF8Encoding(false);

            try
            {
                using (var mime = new MimeMessage(new KeepOpenStream(msgStream), disposeStream: true, loadLazyAttachments: true))
                {
                    html = Sanitize(mime, imageCallback, imageCallbackPrefix, options, out encoding);
                }
            }
            catch (MimeException)
            {
                // A MIME parse failure is treated like an empty result, so the raw-text fallback
                // below runs.
                html = null;
            }

            if (html == null)
            {
                // The fallback rereads from the start, so the stream must be seekable; setting
                // Position throws otherwise.
                msgStream.Position = 0;

                using (var sr = new StreamReader(new KeepOpenStream(msgStream)))
                {
                    var txt = sr.ReadToEnd().TrimStart();
                    // After leading whitespace is trimmed, text beginning with '<' is sanitized as
                    // HTML with no allowed image prefix, so every image must pass IsGoodImageUrl.
                    // Any other text is wrapped as plain text.
                    if (txt.StartsWith("<"))
                    {
                        var htmlDoc = new HtmlAgilityPack.HtmlDocument();
                        htmlDoc.LoadHtml(txt);
                        html = Sanitize(htmlDoc, null, options);
                        encoding = htmlDoc.Encoding;
                    }
                    else
                    {
                        html = HtmlWebTools.PlainTextToHtml(txt, false, true);
                    }
                }
            }

            return html;
        }

        /// <summary>
        /// Works on the serialized text. For example, "&lt;span&gt; &lt;p class=x&gt;
        /// &lt;/span&gt;" becomes "&lt;p class=x&gt;".
        /// </summary>
        private string postSanitize(string p, HtmlSanitizerOptions options)
        {
            // Collapses an inline wrapper around a lone paragraph opening tag to just the
            // paragraph tag, removing the wrapper.
            p = Regex.Replace(p, @"<(SPAN|FONT|STRONG|B)>\s*(<P[^>]*>)\s*</(SPAN|FONT|STRONG|B)>", "$2", RegexOptions.IgnoreCase);

            // With ScopedStyles, each style tag name, opening or closing, is renamed to
            // styleRemoved, and the opening tag gains display:none. For example, "<STYLE>" becomes
            // "<styleRemoved style='display:none;' >".
            if (options.HasFlag(HtmlSanitizerOptions.ScopedStyles))
            {
                // Very bad attempt to remove styles.
                p = Regex.Replace(p, @"<\s*style\b", "<styleRemoved style='display:none;' ", RegexOptions.IgnoreCase);
                p = Regex.Replace(p, @"<\s*/\s*style\b", "</styleRemoved ", RegexOptions.IgnoreCase);
            }

            return p;
        }

        /// <summary>
        /// Decides each node before its children; a removed node is not descended into, so its
        /// whole subtree goes with it. Text and document nodes pass straight to their children.
        /// </summary>
        private void sanitizeNode(HtmlAgilityPack.HtmlNode node, HtmlSanitizerOptions options)
        {
            // don't check comments for attributes
            if (node.NodeType == HtmlAgilityPack.HtmlNodeType.Comment)
            {
                // A comment without a parent is left in place.
                if (node.ParentNode != null)
                    node.ParentNode.RemoveChild(node);
                return;
            }

            if (node.NodeType == HtmlAgilityPack.HtmlNodeType.Element)
            {
                // A non-whitelisted form is kept as a plain div with no attributes, so its
                // children stay in the tree; any other non-whitelisted element is removed along
                // with its content.
                if (!_whiteList.IsValidTag(node.Name))
                {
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

                // With ScopedStyles, style elements are dropped even when the whitelist allows
                // them.
                if (options.HasFlag(HtmlSanitizerOptions.ScopedStyles) && node.Name.Equals("style", StringComparison.OrdinalIgnoreCase))
                {
                    node.ParentNode.RemoveChild(node);
                    return;
                }

                // Attributes are visited from the end, because removing one shifts the indexes of
                // those after it. Attributes that are kept have their values scrubbed.
                for (int i = node.Attributes.Count - 1; i >= 0; i--)
                {
                    var attr = node.Attributes[i];

                    if (_whiteList.IsValidAttribute(node.Name, attr.Name))
                    {
                        cleanValue(attr);
                    }
                    else
                    {
                        node.Attributes.Remove(attr);
                    }
                }

                // Every surviving anchor has its target overwritten, whatever the source set.
                if (node.Name.Equals("a", StringComparison.OrdinalIgnoreCase))
                {
                    if (options.HasFlag(HtmlSanitizerOptions.TargetTop))
                    {
                        node.SetAttributeValue("target", "_top");
                    }
                    else
                    {
                        node.SetAttributeValue("target", "_blank");
                    }
                }

                if (node.Name.Equals("body", StringComparison.OrdinalIgnoreCase))
                {
                    if (options.HasFlag(HtmlSanitizerOptions.WordBreak))
                    {
                        // The wrap rules are appended after any existing style, so they win for
                        // properties that were already declared.
                        node.SetAttributeValue("style", node.GetAttributeValue("style", "") + "; word-wrap: break-word; white-space:normal; ");
                    }
                }

                if (node.Name.Equals("style", StringComparison.OrdinalIgnoreCase) && options.HasFlag(HtmlSanitizerOptions.ScopedStyles))
                {
                    node.ParentNode.RemoveChild(node);
                }
            }

            if (node.HasChildNodes)
            {
                // Children are visited from the last index down, because the recursive call may
                // remove the child being visited, and a forward loop would then skip its next
                // sibling.
                for (int i = node.ChildNodes.Count - 1; i >= 0; i--)
                {
                    sanitizeNode(node.ChildNodes[i], options);
                }
            }
        }

        /// <summary>
        /// Empty or whitespace-only values are left as they are. Quote characters and &amp;quot;
        /// are deleted and &amp;amp; is decoded before the pattern loop.
        /// </summary>
        private void cleanValue(HtmlAgilityPack.HtmlAttribute attribute)
        {
            if (string.IsNullOrWhiteSpace(attribute.Value))
                return;

            var attributeValue = attribute.Value.Replace("&quot;", "").Replace("\"", "").Replace("'", "").Replace("&amp;", "&");
            if (attributeValue != attribute.Value)
            {
                attribute.Value = attributeValue;
            }

            // Passes repeat until one changes nothing, because a removal can create a new match.
            // For example, "sc url(ript" loses "url(" in the first pass, and the remaining "sc
            // ript" matches the spaced script pattern in the second. Each change shortens the
            // value, so the loop ends.
            bool hasReplacedValues = true;
            while (hasReplacedValues)
            {
                hasReplacedValues = fix(attribute, @"/\*([a]*|[^a]*)\*/");
                hasReplacedValues |= fix(attribute, @"\bj\s*a\s*v\s*a\s*s\s*c\s*r\s*i\s*p\s*t\b");
                hasReplacedValues |= fix(attribute, @"\bs\s*c\s*r\s*i\s*p\s*t\b");
                hasReplacedValues |= fix(attribute, @"\bu\s*r\s*l\s*\(");

                switch (attribute.Name.ToLower())
                {
                    case "style":
                        hasReplacedValues |= fix(attribute, @"\be\s*x\s*p\s*r\s*e\s*s\s*s\s*i\s*o\s*n\b");
                        hasReplacedValues |= fix(attribute, @"\bb\s*e\s*h\s*a\s*v\s*i\s*o\s*r\b");
                        // A hyphen-delimited run of letters and spaces is cut out. For example,
                        // "-moz-binding" loses "-moz-" and becomes "binding".
                        hasReplacedValues |= fix(attribute, @"-[a-zA-Z\s]+-");
                        break;

                    case "media":
                        hasReplacedValues |= fix(attribute, @"-[a-zA-Z\s]+-");
                        break;

                    case "href":
                    case "src":
                        hasReplacedValues |= fix(attribute, @"\bm\s*o\s*c\s*h\s*a\b");
                        break;
                }
            }
        }

        /// <summary>
        /// Removes every case-insensitive match of the pattern and reports whether the value
        /// changed, which drives the repeat loop in the value scrub.
        /// </summary>
        private bool fix(HtmlAgilityPack.HtmlAttribute attribute, string regex)
        {
            var replace = Regex.Replace(attribute.Value, regex, "", RegexOptions.IgnoreCase);
            if (replace != attribute.Value)
            {
                attribute.Value = replace;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs after the tree walk, using document-wide XPath queries against the tree that
        /// remains.
        /// </summary>
        private void sanitizeSpecial(HtmlAgilityPack.HtmlNode htmlNode, string? allowedImageUrlPrefix, HtmlSanitizerOptions options)
        {
            HtmlAgilityPack.HtmlNodeCollection linkNodes = htmlNode.SelectNodes("//a");
            if (linkNodes != null)
            {
                foreach (HtmlAgilityPack.HtmlNode linkNode in linkNodes)
                {
                    var href = linkNode.GetAttributeValue("href", "");

                    if (!string.IsNullOrEmpty(href))
                    {
                        // Surrounding whitespace is trimmed only for the test; the attribute keeps
                        // its original value unless it is replaced.
                        if (Char.IsWhiteSpace(href[0]) || Char.IsWhiteSpace(href[href.Length - 1]))
                            href = href.Trim();

                        // Entities, whitespace and control characters are stripped before the
                        // scheme test, so "java&#x09;script:" or "java script:" still match.
                        var scheme = Regex.Replace(HtmlEntity.DeEntitize(href), @"&[#a-zA-Z0-9]+;?|[\s\p{C}]", "");

                        // Any character reference in the raw href, or a script or data scheme in
                        // the normalized form, turns the link into "#". For example,
                        // "java&#x09;script:x" is caught by the "&#" test before the scheme is
                        // even checked.
                        if (href.Contains("&#") || scheme.StartsWith("javascript", StringComparison.OrdinalIgnoreCase) || scheme.StartsWith("vbscript", StringComparison.OrdinalIgnoreCase) || scheme.StartsWith("jscript", StringComparison.OrdinalIgnoreCase) || scheme.StartsWith("data:", StringComparison.OrdinalIgnoreCase))
                        {
                            // href copy attackers if starting with "&#"/"javascript"
                            linkNode.SetAttributeValue("href", "#");
                        }
                    }
                }
            }

            // all images references must start ^[allowedImageUrlPrefix] or match IsGoodImageUrl else set to ""
            var imgNodes = htmlNode.SelectNodes("//img");
            if (imgNodes != null)
            {
                foreach (HtmlAgilityPack.HtmlNode imgNode in imgNodes)
                {
                    var src = imgNode.GetAttributeValue("src", string.Empty);

                    if (!string.IsNullOrEmpty(src))
                    {
                        // An empty prefix turns off the prefix shortcut. The prefix comparison
                        // uses String.StartsWith(string), which is case-sensitive.
                        if (string.IsNullOrEmpty(allowedImageUrlPrefix) || !src.StartsWith(allowedImageUrlPrefix))
                        {
                            // if not in attachment
                            if (!IsGoodImageUrl(src, options))
                            {
                                // A rejected source is blanked; the element itself stays.
                                imgNode.SetAttributeValue("src", "");
                            }
                        }
                    }
                }
            }

            const string expressionPattern = "expression";
            // translate lowercases ASCII letters, so any style containing "Expression" loses its
            // whole style attribute. This includes inside a longer word, where the word-bounded
            // value scrub does not match.
            var styleAttributeNodes = htmlNode.SelectNodes("//*[contains(translate(@style, 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz'), '" + expressionPattern + "')]");
            if (styleAttributeNodes != null)
            {
                foreach (var shs in styleAttributeNodes)
                {
                    shs.Attributes.Remove("style");
                }
            }

            if (options.HasFlag(HtmlSanitizerOptions.WordBreak))
            {
                // A missing head is created and appended to the end of the node passed in, so the
                // pre wrap rule always has a parent.
                var headNode = htmlNode.SelectNodes("//head")?.FirstOrDefault();
                if (headNode == null)
                    headNode = htmlNode.AppendChild(HtmlAgilityPack.HtmlNode.CreateNode("<head />"));

                headNode?.AppendChild(HtmlAgilityPack.HtmlNode.CreateNode("<style type='text/css'> pre { word-wrap: break-word; white-space:pre-wrap; }</style>"));
            }

            // remove @import
            if (!_whiteList.IsValidTag("link"))
            {
                // @import rules are cut from style elements only when link is not whitelisted,
                // with whitespace allowed between the letters. For example, "@ import url(x);"
                // becomes " url(x);".
                var sheetNodes = htmlNode.SelectNodes("//style");
                if (sheetNodes != null && sheetNodes.Any())
                {
                    var import = new Regex(@"@\s*i\s*m\s*p\s*o\s*r\s*t", RegexOptions.IgnoreCase);
                    foreach (var sheetNode in sheetNodes)
                    {
                        if (!string.IsNullOrEmpty(sheetNode.InnerHtml) && import.IsMatch(sheetNode.InnerHtml))
                            sheetNode.InnerHtml = import.Replace(sheetNode.InnerHtml, "");
                    }
                }
            }
        }

        /// <summary>
        /// mid: and cid: references and embedded PNG, JPEG and GIF data URLs pass before
        /// RemoveRemoteImages is checked, so that flag blocks only remote http or https sources.
        /// </summary>
        public static bool IsGoodImageUrl(string v, HtmlSanitizerOptions options)
        {
            if (string.IsNullOrEmpty(v))
                return false;
            // inbuilt scheme
            if (v.StartsWith("mid:", StringComparison.OrdinalIgnoreCase) || v.StartsWith("cid:", StringComparison.OrdinalIgnoreCase))
                return true;
            // allow embedded png, jpeg and gif images
            if (v.StartsWith("data:image/png", StringComparison.OrdinalIgnoreCase) || v.StartsWith("data:image/jpeg", StringComparison.OrdinalIgnoreCase) || v.StartsWith("data:image/gif", StringComparison.OrdinalIgnoreCase))
                return true;

            try
            {
                // Relative or malformed strings make the constructor throw, and the empty catch
                // turns that into false.
                Uri imgUri = new Uri(v);

                if (imgUri.Scheme != Uri.UriSchemeHttps && imgUri.Scheme != Uri.UriSchemeHttp)
                    return false;

                if (options.HasFlag(HtmlSanitizerOptions.RemoveRemoteImages))
                    return false;

                if (!imgUri.IsDefaultPort || !string.IsNullOrEmpty(imgUri.Query))
                    return false;

                var path = imgUri.GetComponents(UriComponents.Path, UriFormat.Unescaped);
                if ("|.gif|.png|.jpg|.jpeg|".IndexOf("|" + Path.GetExtension(path) + "|", StringComparison.OrdinalIgnoreCase) == -1)
                    return false;

                return true;
            }
            catch
            {
            }

            return false;
        }
    }
}
