using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Obrabex.Sdx.Server.Utilities
{
    /// <summary>String, enum, stream and exception helpers the utilities and their callers use.</summary>
    public static class Extensions
    {
        public static bool IsNullOrEmpty(this string s) => string.IsNullOrEmpty(s);
        public static bool IsNullOrEmpty(this byte[] data) => data == null || data.Length == 0;
        public static string NullIfEmpty(this string s) => string.IsNullOrEmpty(s) ? null : s;
        public static string IfNullOrEmpty(this string s, string other) => string.IsNullOrEmpty(s) ? other : s;
        public static string SafeTrim(this string s) => s?.Trim();
        public static bool EqualsOrdinalNoCase(this string s, string other) => string.Equals(s, other, StringComparison.OrdinalIgnoreCase);
        public static IEnumerable<T> EmptyIfNull<T>(this IEnumerable<T> items) => items ?? Enumerable.Empty<T>();
        public static string EmptyIfNull(this string s) => s ?? "";
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action) { foreach (var item in items) action(item); }

        public static bool Contains(this string s, string value, StringComparison comparison) => s.IndexOf(value, comparison) >= 0;
        public static string Join(this IEnumerable<string> items, string separator) => string.Join(separator, items);

        /// <summary>A hash of the text that is the same in every process and run (FNV-1a over UTF-16 code units).</summary>
        public static int GetStableHashCode(this string s)
        {
            // Unchecked lets the multiply wrap modulo 2^32, as FNV-1a needs. Null hashes like
            // empty: 2166136261, returned as -2128831035. Unlike string.GetHashCode, the result
            // can be stored or compared across processes.
            unchecked
            {
                uint h = 2166136261;
                foreach (char c in s ?? "") h = (h ^ c) * 16777619;
                return (int)h;
            }
        }

        public static Guid HashAsGuid(this byte[] data)
        {
            // MD5 gives exactly the 16 bytes a Guid takes, so equal input always maps to the same
            // Guid.
            using (var md5 = MD5.Create())
                return new Guid(md5.ComputeHash(data));
        }

        /// <summary>
        /// Null hashes the same as the empty string.
        /// </summary>
        public static Guid HashAsGuid(this string s) => Encoding.UTF8.GetBytes(s ?? "").HashAsGuid();

        /// <summary>Replaces characters not allowed in file names (and path separators) with '_'.</summary>
        public static string SecureFilename(this string name)
        {
            var bad = Path.GetInvalidFileNameChars().Concat(new[] { '/', '\\', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
            var sb = new StringBuilder(name ?? "");
            for (int i = 0; i < sb.Length; i++)
                if (sb[i] < ' ' || bad.Contains(sb[i])) sb[i] = '_';
            var result = sb.ToString();
            // A name made only of dots, such as "..", becomes "__" so it cannot name the current
            // or parent directory.
            return result.Trim('.').Length == 0 ? result.Replace('.', '_') : result;
        }

        /// <summary>Quotes a command-line argument when it holds spaces or quotes.</summary>
        public static string QuoteArg(this string arg)
        {
            // Null or empty becomes a pair of quotes so the argument is not lost. Example: a"b
            // becomes "a\"b".
            if (!string.IsNullOrEmpty(arg) && arg.IndexOfAny(new[] { ' ', '\t', '"' }) < 0) return arg;
            return "\"" + (arg ?? "").Replace("\"", "\\\"") + "\"";
        }

        public static string AddPrefixPerLine(this string s, string prefix)
        {
            if (s == null) return null;
            // Line ends are normalized first, so CRLF and LF input give the same lines. A trailing
            // newline yields a last line holding only the prefix.
            var lines = s.Replace("\r\n", "\n").Split('\n');
            return string.Join(Environment.NewLine, lines.Select(l => prefix + l));
        }

        public static string WildcardToRegex(this string wildcard)
            => "^" + Regex.Escape(wildcard ?? "").Replace(@"\*", ".*").Replace(@"\?", ".") + "$";

        public static bool Has<T>(this T flags, T flag) where T : struct, Enum
        {
            var f = Convert.ToUInt64(flag);
            // A zero flag is always reported as present.
            return (Convert.ToUInt64(flags) & f) == f;
        }

        public static TResult IfNotNull<T, TResult>(this T value, Func<T, TResult> func) where T : class
            => value == null ? default(TResult) : func(value);

        public static MemoryStream ReadAllBytesAsMemoryStream(this Stream stream)
        {
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            // Copying starts at the source's current position; the result is rewound so it reads
            // from its start.
            ms.Position = 0;
            return ms;
        }

        /// <summary>Reads until count bytes are read or the stream ends; returns the count read.</summary>
        public static int ReadBytes(this Stream stream, byte[] buffer, int offset, int count, bool throwOnShort, CancellationToken cancel)
        {
            int total = 0;
            while (total < count)
            {
                cancel.ThrowIfCancellationRequested();
                // Read may return fewer bytes than asked, hence the loop. Cancellation is checked
                // only between reads.
                int n = stream.Read(buffer, offset + total, count - total);
                if (n <= 0) break;
                total += n;
            }
            if (throwOnShort && total < count) throw new EndOfStreamException();
            return total;
        }

        /// <summary>Copies the stream, handing the running count to predicate after each block; false stops the copy.</summary>
        public static long CopyTo(this Stream source, Stream destination, int bufferSize, Predicate<long> predicate)
        {
            var buffer = new byte[bufferSize];
            long total = 0;
            int n;
            while ((n = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                destination.Write(buffer, 0, n);
                total += n;
                // The block is written before predicate sees the total. With 4096-byte blocks, a
                // predicate that stops once the total passes 5000 leaves 8192 bytes written.
                if (predicate != null && !predicate(total)) break;
            }
            return total;
        }

        public static string GetFullMessage(this Exception e)
        {
            var sb = new StringBuilder();
            for (var x = e; x != null; x = x.InnerException)
                sb.Append(sb.Length == 0 ? "" : " ---> ").Append(x.Message);
            return sb.ToString();
        }

        /// <summary>Rethrows the exception keeping its stack trace; does nothing for null.</summary>
        public static void TryRethrow(this Exception e)
        {
            // Capture keeps the original stack trace, which "throw e" would replace.
            if (e != null) ExceptionDispatchInfo.Capture(e).Throw();
        }
    }
}
