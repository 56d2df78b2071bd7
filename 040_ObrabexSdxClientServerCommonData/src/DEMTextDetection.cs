using System.Net;
using System.Text.RegularExpressions;

namespace Obrabex.Sdx.ClientServer.CommonData
{
    /// <summary>
    /// Tells whether a received message still holds only the wrapper (DEM) text its sender's client wrote:
    /// a forward or reply quotes it under an original-message header, after text of its own.
    /// </summary>
    public static class DEMTextDetection
    {
        private static readonly Regex s_quoteHeader = new Regex(
            @"^\s*-{5,}\s*(Original|Forwarded) Message\s*-{5,}\s*$|^\s*From:.*\r?\n\s*(Sent|Date):",
            RegexOptions.IgnoreCase | RegexOptions.Multiline);

        /// <summary>False when the text (the plain text, else the HTML's text) holds a quoted original message.</summary>
        public static bool IsDemTextOnly(IDEMTextDetectionMessageInfo info)
        {
            var text = info.GetPlainText();
            if (string.IsNullOrEmpty(text))
                text = ConvertToPlainText(info.GetHtml());
            return !s_quoteHeader.IsMatch(text ?? string.Empty);
        }

        /// <summary>The text of an HTML body: no head, script, style or comments; block ends and breaks become new lines.</summary>
        public static string ConvertToPlainText(string html)
        {
            if (string.IsNullOrEmpty(html))
                return string.Empty;
            var text = Regex.Replace(html, @"<!--.*?-->|<(head|script|style)\b.*?</\1\s*>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            text = Regex.Replace(text, @"<br\s*/?>|</(p|div|tr|li|h[1-6])\s*>", "\r\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<[^>]*>", string.Empty);
            return WebUtility.HtmlDecode(text).Trim();
        }
    }
}
