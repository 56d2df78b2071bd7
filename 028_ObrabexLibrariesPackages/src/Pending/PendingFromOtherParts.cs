// Members that 040 and 048 do not hold yet and 028 calls; they belong in those parts (see the report) and go from here once there.
namespace Obrabex.Sdx.ClientServer.CommonData
{
    internal static class HeaderHelper
    {
        /// <summary>Puts the header markup at the start of the HTML body (after the opening body tag, else at the start).</summary>
        public static string InsertHtml(string html, string header, string unused = null)
        {
            html ??= string.Empty;
            var body = System.Text.RegularExpressions.Regex.Match(html, @"<body\b[^>]*>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            var at = body.Success ? body.Index + body.Length : 0;
            return html.Insert(at, header ?? string.Empty);
        }
    }
}

namespace Obrabex.Libraries.Packages.Models
{
    internal static class ByteArrayExtensions
    {
        public static bool IsNullOrEmpty(this byte[] data) => data == null || data.Length == 0;
    }
}
