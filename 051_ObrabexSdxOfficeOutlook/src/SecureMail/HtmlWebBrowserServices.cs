/*
 * Prepares HTML for display in an embedded browser by plain string insertion, without parsing the
 * markup. FixDocumentType puts a standards doctype in front of the document and adds a UTF-8
 * charset meta tag inside the first head element. AddWatermark adds CSS for a watermark class to
 * the first style block and wraps the body content in a div. That div carries the encoded UPN,
 * repeated many times, in a data attribute. Both methods return an empty string for null or empty
 * input.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Web;

namespace Obrabex.Sdx.Office.Outlook.SecureMail
{
    internal static class HtmlWebBrowserServices
    {
        /// <summary>
        ///     See: http://kb.mozillazine.org/Mozilla_1.8#Standards_Compliance
        ///     (Depending on the doctype, IE will render the document in quirks mode which will throw off the layout of the textbox)
        ///     html5doctor.com/the-save-image-as-problem/
        /// </summary>
        public static string FixDocumentType(string html)
        {
            if (string.IsNullOrEmpty(html))
            {
                return String.Empty;
            }

            // The doctype goes in before the search for head, so the index found below already
            // counts its 15 characters.
            html = html.Insert(0, "<!DOCTYPE html>");

            int headStart = html.IndexOf("<head>", 0, System.StringComparison.OrdinalIgnoreCase);

            // Once the doctype is in place, any match is at index 15 or later, so this test passes
            // for every found head tag. A result of -1 means there is no head tag, and the meta
            // tag is skipped.
            if (headStart > 0)
            {
                // Adding 6, the length of "<head>", puts the meta tag right after the opening tag.
                // For example, "<html><head>" becomes "<html><head><meta ...>".
                html = html.Insert(headStart + 6, "<meta http-equiv='content-type' content='text/html; charset=utf-8'>");
            }

            return html;
        }

        [SuppressMessage("Microsoft.Globalization", "CA1307:SpecifyStringComparison", MessageId = "string.Replace(System.String,System.String)", Justification = "<Pending>")]
        [SuppressMessage("Microsoft.Globalization", "CA1307:SpecifyStringComparison", MessageId = "System.String.IndexOf(System.String)", Justification = "<Pending>")]
        public static string AddWatermark(string html, string upnValue)
        {
            if (string.IsNullOrEmpty(html))
            {
                return String.Empty;
            }
            
            // Only a bare "<style>" tag matches, and a match at index 0 is not accepted. Adding 7,
            // the length of "<style>", places the rules at the start of that block.
            int styleStart = html.IndexOf("<style>", 0, System.StringComparison.OrdinalIgnoreCase);

            if (styleStart > 0)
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


            // The UPN is JavaScript-string encoded and given a trailing space so the repeated
            // copies stay apart. A null UPN becomes empty, which gives a value of 10000 spaces.
            var tagUpn = System.Web.HttpUtility.JavaScriptStringEncode(upnValue ?? string.Empty) + " ";
            // Only a literal "<body>" is replaced. A body tag that has attributes is left
            // unchanged, so no wrapper div is added in that case.
            html = html.Replace("<body>", "<body><div class='sdx-watermarked' data-watermark='"  + string.Concat(Enumerable.Repeat(tagUpn, 10000) )  + "'>");
            html = html.Replace("</body>", "</div></body>");
            return html;
        }
    }
}
