/*
 * Rewrites HTML strings for display in a browser. One helper prefixes a doctype and a UTF-8
 * content-type meta tag. The other injects watermark CSS and wraps the body content in a div whose
 * attribute repeats the given UPN text. Both work by string inserts and regular expressions, not a
 * parsed DOM, and both return an empty string for null or empty input.
 */
using System.Text.RegularExpressions;
using System.Web;
using Obrabex.Libraries.Packages.Models;
namespace Obrabex.Libraries.Packages.Internal
{
    internal static class HtmlWebBrowserServices
    {
        public static string FixDocumentType(string html)
        {
            if (string.IsNullOrEmpty(html))
            {
                return string.Empty;
            }

            // The doctype goes in first, so any head tag found afterwards sits at a positive
            // index; IndexOf returns -1 when there is none, and then the meta tag is skipped.
            html = html.Insert(0, "<!DOCTYPE html>");
            
            int headStart = html.IndexOf("<head>", 0, StringComparison.OrdinalIgnoreCase);

            if (headStart > 0)
            {
                // Offset 6 is the length of "<head>", which places the meta tag as the first child
                // of the head element.
                html = html.Insert(headStart + 6, "<meta http-equiv='content-type' content='text/html; charset=utf-8'>");
            }

            return html;
        }
        public static string AddWatermark(string html, string upnValue)
        {
            if (string.IsNullOrEmpty(html))
            {
                return string.Empty;
            }

            int styleStart = html.IndexOf("<style>", 0, StringComparison.OrdinalIgnoreCase);
            // Without a style tag, one is added just after the body tag to hold the watermark styling.
            if (styleStart < 0)
            {
                Match bodyTag = Regex.Match(html, "<body(\\s[^>]*)?>", RegexOptions.IgnoreCase);
                if (bodyTag.Success)
                {
                    styleStart = bodyTag.Index + bodyTag.Length;
                    html = html.Insert(styleStart, "<style></style>");
                }
            }
            // Offset 7 is the length of "<style>", so the rules land at the start of the first
            // style element, whether it was found or just created; with neither a style nor a body
            // tag, no CSS is added.
            if (styleStart >= 0)
            {
                html = html.Insert(styleStart + 7, @".sdx-watermarked {
                    position: relative;
                    overflow: hidden;
                    min-height:100 %;
                }
                .sdx-watermarked::before {
                    position: absolute;
                    display: block;
                    content: attr(data-watermark);
                    font-family: sans-serif;
                    opacity: 0.2;
                    width: 100 %;
                    height: 100 %;
                    font-size: 40px;
                    line-height: 2em;
                    letter-spacing: 1px;
                    color: lightslategrey;
                    word-wrap: break-word;
                    word-break: break-all;
                    pointer-events: none;                    
                }");
            }

            // The encoded UPN plus a trailing space is repeated 10000 times so the pseudo-element
            // text fills the page; for "a@b" that is 40000 characters for each body tag.
            var upnEncoded = HttpUtility.JavaScriptStringEncode(upnValue ?? string.Empty) + " ";
            // Body tags are matched in any case and with or without attributes.
            html = Regex.Replace(html, "<body(\\s[^>]*)?>", m => m.Value + "<div class='sdx-watermarked' data-watermark='" +
                string.Concat(Enumerable.Repeat(upnEncoded, 10000)) +
                "'>", RegexOptions.IgnoreCase);
            html = Regex.Replace(html, "</body\\s*>", m => "</div>" + m.Value, RegexOptions.IgnoreCase);
            return html;
        }
    }
}
