/*
 * Collects small static helpers. They insert header markup into HTML, handle the U+200B markdown
 * mark and escaping, and build, parse and scan URL queries and links. Others parse loose text into
 * bools, ints, enums, time spans, hints and ranges, or evaluate a name expression with a small
 * recursive-descent parser (parseOr → parseAnd → parseUnary sharing one position). The rest
 * convert XML attribute text to typed values and back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Obrabex.Sdx.ClientServer.CommonData.Eval;

namespace Obrabex.Sdx.ClientServer.CommonData
{
    public static class HeaderHelper
    {
        /// <summary>Puts the header markup at the start of the HTML body (after the opening body tag, else at the start).</summary>
        public static string InsertHtml(string html, string header, string unused = null)
        {
            html ??= string.Empty;
            // `\b` stops tags such as "<bodypart>" from matching. For "<html><body class=x>Hi" the
            // header lands just before "Hi"; without a body tag it is prepended. A null header
            // inserts nothing.
            var body = System.Text.RegularExpressions.Regex.Match(html, @"<body\b[^>]*>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            var at = body.Success ? body.Index + body.Length : 0;
            return html.Insert(at, header ?? string.Empty);
        }
    }

    public static class Constants
    {
        public static class Namespace
        {
            public const string UrlPolicy = Namespaces.ClientPolV1;
        }
    }

    [Flags, XmlType(Namespace = Namespaces.ClientPolV1)]
    public enum SdxCredentialsUsages
    {
        None = 0,
        Proxy = 1,
        /// <summary>
        /// 0xFFFF sets all 16 low bits, so Any includes Proxy and any flag up to bit 15.
        /// </summary>
        Any = 0xFFFF,
    }

    public class WebTicketProxyInfo
    {
        public string DisplayName { get; set; }
        public string Filter { get; set; }
    }

    public class WebTicketProxyOfInfo
    {
        public string DisplayName { get; set; }
        public string Email { get; set; }
        public bool IsGroupMailbox { get; set; }
        public Guid? OrganizationId { get; set; }
        public string UserPrincipalName { get; set; }
    }

    /// <summary>
    /// Text that starts with the invisible mark U+200B is markdown; values put into it are escaped.
    /// </summary>
    public static class MarkdownHelper
    {
        public const char Mark = '\u200B';

        public static bool HasMarkdownMark(this string text) => !string.IsNullOrEmpty(text) && text[0] == Mark;

        /// <summary>
        /// TrimStart removes every leading mark, not only the first.
        /// </summary>
        public static string RemoveMarkdownMark(string text) => HasMarkdownMark(text) ? text.TrimStart(Mark) : text;

        /// <summary>
        /// Null stays null, and text that already starts with the mark is returned unchanged, so
        /// the mark is never doubled.
        /// </summary>
        public static string AddMarkdownMark(this string text) => text == null || HasMarkdownMark(text) ? text : Mark + text;

        /// <summary>Trims white space after the mark, keeping the mark.</summary>
        public static string MarkdownTrim(this string text)
        {
            if (text == null)
                return null;
            return HasMarkdownMark(text) ? Mark + RemoveMarkdownMark(text).Trim() : text.Trim();
        }

        /// <summary>Backslash-escapes markdown syntax characters; with keepLineBreaks false, line breaks become spaces.</summary>
        public static string MarkdownEscape(string text, bool keepLineBreaks)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            var sb = new StringBuilder(text.Length + 8);
            // The mark is removed first, so escaped output never carries it. "a_b.c" becomes
            // "a\_b\.c".
            foreach (var c in RemoveMarkdownMark(text))
            {
                if ("\\`*_{}[]()#+-.!|<>~".IndexOf(c) >= 0)
                    sb.Append('\\').Append(c);
                else if (!keepLineBreaks && (c == '\r' || c == '\n'))
                    sb.Append(' ');
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }
    }

    public static class WebAccessLinkHelper
    {
        public static void AppendQuery(UriBuilder url, string name, string value)
        {
            // The getter may return a leading '?', which is stripped before rebuilding. Appending
            // b="x y" to "?a=1" gives "a=1&b=x%20y".
            var q = (url.Query ?? string.Empty).TrimStart('?');
            var item = Uri.EscapeDataString(name) + "=" + Uri.EscapeDataString(value ?? string.Empty);
            url.Query = q.Length == 0 ? item : q + "&" + item;
        }

        /// <summary>Splits a query or form body ("?a=1&amp;b=2"); '+' reads as a space.</summary>
        public static ILookup<string, string> ParseQuery(string query, IEqualityComparer<string> comparer)
        {
            // Only the first '=' splits, so "k=a=b" has value "a=b". "?a=1&a=2&b=x+y&c" gives a →
            // {1, 2}, b → {"x y"}, c → {""}.
            return (query ?? string.Empty).TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => x.Split(new[] { '=' }, 2))
                .ToLookup(x => unescape(x[0]), x => x.Length > 1 ? unescape(x[1]) : string.Empty, comparer);
        }

        /// <summary>
        /// '+' is replaced before unescaping, so an encoded "%2B" still comes out as a literal '+'.
        /// </summary>
        private static string unescape(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));

        /// <summary>The first http(s) link to a ".switch" package (href values when html; entities left as they are), or null.</summary>
        public static Uri FindCloudLink(string text, bool html)
        {
            // In HTML mode only href values (quoted or not) are taken. In text mode a link stops
            // at a quote, whitespace or angle bracket.
            var pattern = html ? @"href\s*=\s*[""']?(?<u>https?://[^""'\s>]+)" : @"(?<u>https?://[^""'\s<>]+)";
            foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(text ?? string.Empty, pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            {
                var link = m.Groups["u"].Value;
                // The link itself must end in ".switch", so "…/x.switch?id=1" is passed over. The
                // first link that passes is returned.
                if (link.EndsWith(".switch", StringComparison.OrdinalIgnoreCase) && Uri.TryCreate(link, UriKind.Absolute, out var uri))
                    return uri;
            }
            return null;
        }
    }
}

namespace Obrabex.Sdx.ClientServer.CommonData.Eval
{
    public static class ParseHelper
    {
        public static bool ParseBool(this string value, bool defaultValue)
        {
            if (string.IsNullOrWhiteSpace(value))
                return defaultValue;
            // Text is trimmed and lower-cased first, so " Yes " is true. Any other word, such as
            // "2", gives the default.
            switch (value.Trim().ToLowerInvariant())
            {
                case "1": case "true": case "yes": case "on": return true;
                case "0": case "false": case "no": case "off": return false;
                default: return defaultValue;
            }
        }

        public static int ParseInt(this string value, int defaultValue) => TryParseInt(value, out var i) ? i : defaultValue;

        public static bool TryParseInt(this string value, out int result) =>
            int.TryParse(value?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result);

        /// <summary>Names (case-insensitive, flags joined by ',', '|' or ' ') or a number; otherwise the default.</summary>
        public static T ParseEnum<T>(this string value, T defaultValue) where T : struct
        {
            if (string.IsNullOrWhiteSpace(value))
                return defaultValue;
            // "Read | Write" becomes "Read,Write", which Enum.TryParse combines as flags. Bare
            // numbers are accepted too.
            var joined = string.Join(",", value.Split(new[] { ',', '|', ' ' }, StringSplitOptions.RemoveEmptyEntries));
            return Enum.TryParse<T>(joined, true, out var result) ? result : defaultValue;
        }

        /// <summary>Accepts "hh:mm:ss" (TimeSpan) or xsd:duration ("PT5M").</summary>
        public static bool TryParseTimeSpan(this string value, out TimeSpan result)
        {
            result = TimeSpan.Zero;
            if (string.IsNullOrWhiteSpace(value))
                return false;
            // The TimeSpan form is tried first, so a bare "5" reads as five days, not as an xsd
            // duration.
            if (TimeSpan.TryParse(value.Trim(), CultureInfo.InvariantCulture, out result))
                return true;
            try
            {
                // A FormatException here is caught and reported as false. result keeps
                // TimeSpan.Zero from the failed TryParse.
                result = XmlConvert.ToTimeSpan(value.Trim());
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>Splits a hint "key=value&amp;key2=value2" into unescaped pairs, in order; a key without '=' has value "true".</summary>
        public static IEnumerable<KeyValuePair<string, string>> ParseHint(string hint)
        {
            if (string.IsNullOrWhiteSpace(hint))
                return Enumerable.Empty<KeyValuePair<string, string>>();
            // "a=1&b&c=x%20y" gives (a,"1"), (b,"true"), (c,"x y"). Keys are trimmed but values
            // are not, and ToList fixes the result once.
            return hint.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => x.Split(new[] { '=' }, 2))
                .Select(x => new KeyValuePair<string, string>(Uri.UnescapeDataString(x[0].Trim()), x.Length > 1 ? Uri.UnescapeDataString(x[1]) : "true"))
                .ToList();
        }

        /// <summary>
        /// Reads "a..b" or "a-b" (either end may be left out: low becomes defaultMin, high int.MaxValue);
        /// a single number n means n and above.
        /// </summary>
        public static bool RangeParse(this string value, int defaultMin, out int min, out int max)
        {
            min = defaultMin;
            max = int.MaxValue;
            if (string.IsNullOrWhiteSpace(value))
                return false;
            value = value.Trim();
            string lo, hi;
            // ".." is looked for before '-', so "-5..-1" splits at the dots.
            int sep = value.IndexOf("..", StringComparison.Ordinal);
            if (sep >= 0) { lo = value.Substring(0, sep); hi = value.Substring(sep + 2); }
            else if ((sep = value.IndexOf('-', 1)) > 0) { lo = value.Substring(0, sep); hi = value.Substring(sep + 1); }
            else { lo = value; hi = string.Empty; }
            // An empty side keeps its default: "..10" gives defaultMin..10 and "5" gives
            // 5..int.MaxValue.
            if (lo.Trim().Length > 0 && !TryParseInt(lo, out min))
                return false;
            if (hi.Trim().Length > 0 && !TryParseInt(hi, out max))
                return false;
            // A reversed range such as "7..3" returns false even though min and max were set.
            return min <= max;
        }

        /// <summary>
        /// Evaluates names joined by '|' (or ',' ';') and '&amp;', with '!' and parentheses; each name is
        /// tested with test. "a&amp;!b|c" is (a and not b) or c.
        /// </summary>
        public static bool EvalBoolean(this string expression, Func<string, bool> test)
        {
            int pos = 0;
            var s = expression ?? string.Empty;
            // '&' binds tighter than '|', ',' or ';' because parseOr builds on parseAnd. "a&!b|c"
            // reads as (a and not b) or c.
            return parseOr(s, ref pos, test);
        }

        private static bool parseOr(string s, ref int pos, Func<string, bool> test)
        {
            bool result = parseAnd(s, ref pos, test);
            while (pos < s.Length && "|,;".IndexOf(s[pos]) >= 0)
            {
                pos++;
                // The non-short-circuit '|' is needed because the right side must still be parsed
                // to move pos forward. As a result, test is called for every name.
                result = parseAnd(s, ref pos, test) | result;
            }
            return result;
        }

        private static bool parseAnd(string s, ref int pos, Func<string, bool> test)
        {
            bool result = parseUnary(s, ref pos, test);
            while (pos < s.Length && s[pos] == '&')
            {
                pos++;
                // Same reason as in parseOr: '&' instead of '&&' keeps parsing the right operand
                // even when the result is already false.
                result = parseUnary(s, ref pos, test) & result;
            }
            return result;
        }

        private static bool parseUnary(string s, ref int pos, Func<string, bool> test)
        {
            while (pos < s.Length && char.IsWhiteSpace(s[pos])) pos++;
            if (pos < s.Length && s[pos] == '!')
            {
                pos++;
                // Recurses, so "!!a" equals a.
                return !parseUnary(s, ref pos, test);
            }
            if (pos < s.Length && s[pos] == '(')
            {
                pos++;
                var r = parseOr(s, ref pos, test);
                // A missing ')' is tolerated: "(a|b" reads as (a|b).
                if (pos < s.Length && s[pos] == ')') pos++;
                return r;
            }
            int start = pos;
            while (pos < s.Length && "|,;&()!".IndexOf(s[pos]) < 0) pos++;
            var name = s.Substring(start, pos - start).Trim();
            return name.Length > 0 && test(name);
        }

        /// <summary>Cuts text longer than maxLength, ending it with the ellipsis.</summary>
        public static string Ellipsis(this string text, int maxLength, string ellipsis)
        {
            if (text == null || text.Length <= maxLength)
                return text;
            // Ellipsis("abcdefgh", 5, "...") gives "ab...". With an ellipsis longer than
            // maxLength, the result is the ellipsis alone.
            return text.Substring(0, Math.Max(0, maxLength - (ellipsis ?? string.Empty).Length)) + ellipsis;
        }
    }
}

namespace Obrabex.Sdx.ClientServer.CommonData.ClientPolicies
{
    public static class XmlConversionHelper
    {
        /// <summary>Converts XML text to T; bad text gives defaultValue unless throwOnError.</summary>
        public static T Convert<T>(string value, bool throwOnError, T defaultValue)
        {
            // Blank text returns the default even when throwOnError is set.
            if (string.IsNullOrWhiteSpace(value))
                return defaultValue;
            try
            {
                var t = typeof(T);
                object result;
                if (t.IsEnum)
                    result = Enum.Parse(t, string.Join(",", value.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries)), true);
                else if (t == typeof(TimeSpan))
                    result = XmlTimeSpan.Parse(value.Trim());
                else if (t == typeof(bool))
                    result = XmlConvert.ToBoolean(value.Trim().ToLowerInvariant());
                else
                    result = System.Convert.ChangeType(value.Trim(), t, CultureInfo.InvariantCulture);
                return (T)result;
            }
            catch (Exception) when (!throwOnError)
            {
                return defaultValue;
            }
        }

        /// <summary>The value's XML name: where a value has several names, the one without [XmlIgnore] (its aliases are not written).</summary>
        public static string ToString(Enum value) =>
            value?.GetType().GetFields(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(f => Equals(f.GetValue(null), value) && !f.IsDefined(typeof(XmlIgnoreAttribute), false))?.Name ?? value?.ToString();
    }
}

namespace Obrabex.Sdx.ClientServer.CommonData.ClientPolicies.Impl { }
namespace Obrabex.Sdx.ClientServer.CommonData.Engines.Discovery { }
namespace Obrabex.Sdx.ClientServer.CommonData.Web { }
namespace Obrabex.Sdx.ClientServer.CommonData.Protocol { }
namespace Obrabex.Common.Util { }
namespace Obrabex.Common.Configuration { }
namespace Obrabex.ObrabexCore { }
