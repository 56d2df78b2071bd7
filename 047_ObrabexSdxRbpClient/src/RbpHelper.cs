/*
 * Extension and static helpers for RBP client calls. They classify failures as fatal, decide
 * whether an opinion request needs expansion and fork an ExpandRequest from it, normalize
 * subjects, and derive hashes. They also flatten nested recipients and replace message bodies with
 * a length marker. NormalizeSubject's output is the normalizedSubject input that
 * CalculateMessageHash and CalculateSubjectHash expect.
 */
namespace Obrabex.Sdx.Rbp.Client
{
    using Obrabex.Common.Crypto;
    using Obrabex.Common.RestClient;
    using Obrabex.Sdx.Rbp.Client.Models;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Security.Cryptography;
    using System.Text;
    using System.Text.RegularExpressions;

    public static class RbpHelper
    {
        public static bool IsRbpFatal(this Exception exception, bool firstRetry)
        {
            // This code is only called on errors that LIVE has failed to communicate with RBP, so RBP will have always have failed
            // in such a case. However due to client issues, internet connectivity or timing, failures may occur despite RBP succeeded
            // We do not want to be fatal for any internet connectivity issues, or on the first timeout/retryable message
            if (exception is RestRequestException restRequestException)
            {
                // Because && binds tighter than ||, status 400 counts as fatal only when
                // firstRetry is true. Statuses 403, 426 and 422 are fatal on every call, and any
                // other status is not fatal.
                return restRequestException.StatusCode == HttpStatusCode.BadRequest && firstRetry || // Timeout
                    restRequestException.StatusCode == HttpStatusCode.Forbidden || // not allowed
                    restRequestException.StatusCode == HttpStatusCode.UpgradeRequired || // Protocol has superseded/retired
                    restRequestException.StatusCode == (HttpStatusCode)422;
            }

            return true; // Any other exception is fatal
        }

        /// <summary>
        /// A null request, or null collections, make each comparison false, so the result is false
        /// rather than an exception.
        /// </summary>
        public static bool IsExpansionRequired(this GetOpinionRequest request) =>
           request?.MemberOf?.Count > 0 || request?.Expand?.Count > 0 || request?.Recipients?.Any(x => x?.ExpandId != null) == true;

        /// <summary>
        /// This is true only when Context holds exactly one entry equal to "expand" by
        /// case-sensitive comparison.
        /// </summary>
        public static bool IsExpandOnly(this GetOpinionRequest request) =>
            request?.Context?.Count == 1 && request.Context.First() == "expand";

        public static ExpandRequest ForkExpandRequest(this GetOpinionRequest request)
        {
            if (request == null) { return null; }

            // The expand list starts with recipients that carry an ExpandId, followed by the
            // entries of request.Expand.
            var expand = request.Recipients?
                .Where(rec => rec?.ExpandId != null)
                .ToList() ?? new List<Recipient>();

            if (request.Expand != null)
            {
                expand.AddRange(request.Expand);
            }

            // The result is null when there are no MemberOf entries and nothing to expand, so
            // callers must handle a null fork.
            if (request?.MemberOf?.Count > 0 || expand.Count > 0)
            {
                return new ExpandRequest()
                {
                    Expand = expand,
                    MemberOf = request.MemberOf,
                    Software = request.Software
                };
            }

            return null;
        }

        public static string NormalizeSubject(string subject, string normalizationRegex)
        {
            if (string.IsNullOrEmpty(subject))
            {
                return subject;
            }

            // Lowercasing and trimming always happen, even when no regex is given.
            subject = subject.ToLowerInvariant().Trim();

            // Void normalization
            if (normalizationRegex == null)
            {
                return subject;
            }

            // ExplicitCapture makes unnamed groups non-capturing, so only named groups such as
            // "value" are collected.
            Regex normalization = new Regex(normalizationRegex, RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant);

            // Remove undefined regex matches 
            if (!normalization.GetGroupNames().Contains("value", StringComparer.Ordinal))
            {
                // Without a "value" group, every match is stripped. For example, pattern
                // (re|fw):\s* turns " RE: Hello " into "hello".
                return normalization.Replace(subject, "");
            }

            // Assemble values
            var normalized = "";
            // With a "value" group, only those captures are concatenated and all other text is
            // dropped. For example, \[(?<value>\d+)\] on "a [12] b [34]" gives "1234", and no
            // match gives "".
            foreach (Match match in normalization.Matches(subject))
            {
                if (match.Groups["value"].Success)
                {
                    normalized += match.Groups["value"].Value;
                }
            }

            return normalized;
        }

        public static string CalculateMessageHash(PutMessageInformation information, string normalizedSubject)
        {
            using (var sha256 = CryptoFactory.CreateSHA256())
            {
                // Null From, Sender or Date become empty segments. The '|' separators keep the
                // four fields apart in the hashed key.
                var key = $"{information?.From?.ToLowerInvariant()}|{information?.Sender?.ToLowerInvariant()}|{information?.Date:yyyyMMddHHmmss}|{normalizedSubject}";
                // Only the last 16 of SHA-256's 32 bytes are kept, so the hex string encodes 16
                // bytes.
                return CryptoUtil.ToHex(sha256.ComputeHash(Encoding.UTF8.GetBytes(key)).Skip(16).ToArray());
            }
        }

        [Obsolete("Use MatchToHash(category,match) override")]
        public static string MatchToHash(string match) => MatchToHash(null, match);

        public static string MatchToHash(string category, string match)
        {
            if (string.IsNullOrWhiteSpace(match))
            {
                return string.Empty;
            }

            // The result is "#" followed by an 8-digit hex CRC32 of the trimmed, lowercased match.
            string hash = "#" + Checksums.Crc32_Unicode(match.Trim().ToLowerInvariant(), 0xFE).ToString("x8");

            // Redact matched value if this is only for notification only (signalled by first two character pair being "#@")
            // The notificationy only status is likely to encourage integrators to remove the public match
            if (!string.IsNullOrEmpty(category) && category.StartsWith("#@"))
            {
                // The untrimmed, original-case match is appended after "@", so for "#@" categories
                // the value stays readable.
                hash += "@" + match;
            }

            return hash;
        }

        /// <summary>
        /// Enumeration is lazy and depth-first. Each recipient comes before its members, and null
        /// entries are skipped.
        /// </summary>
        public static IEnumerable<Recipient> Flatten(IEnumerable<Recipient> rr)
        {
            if (rr != null)
            {
                foreach (var r in rr)
                {
                    foreach (var e in Flatten(r))
                    {
                        yield return e;
                    }
                }
            }
        }

        public static IEnumerable<Recipient> Flatten(Recipient r)
        {
            if (r != null)
            {
                // The copy carries only Display, Email, Ex and Type, and leaves out Members, so
                // the flattened output has no nesting.
                yield return new Recipient()
                {
                    Display = r.Display,
                    Email = r.Email,
                    Ex = r.Ex,
                    Type = r.Type
                };

                foreach (var member in Flatten(r.Members))
                {
                    yield return member;
                }
            }
        }

        public static string CalculateSubjectHash(string normalizedSubject)
        {
            using (var sha256 = CryptoFactory.CreateSHA256())
            {
                // The "SUBJECT[[...]]" wrapper keeps this key format distinct from the '|'-joined
                // message key. It is truncated to 16 bytes in the same way.
                var key = "SUBJECT[[" + normalizedSubject + "]]";
                return CryptoUtil.ToHex(sha256.ComputeHash(Encoding.UTF8.GetBytes(key)).Skip(16).ToArray());
            }
        }

        public static PutMessageInformation RedactBody(PutMessageInformation pmi)
        {
            if (pmi?.Body != null)
            {
                // A new instance from the copy constructor gets the marker, so this method never
                // assigns the input's Body. A 250-character body becomes "-#- (250 characters)".
                pmi = new PutMessageInformation(pmi)
                {
                    Body = $"-#- ({pmi.Body.Length} characters)"
                };
            }

            return pmi;
        }
        
        public static GetOpinionRequest RedactBody(GetOpinionRequest pmi)
        {
            if (pmi?.Body != null)
            {
                // The JSON clone receives the marker, so this method never assigns the caller's
                // Body.
                pmi = RbpRequestFactory.Json.CloneViaJson(pmi);
                pmi.Body = $"-#- ({pmi.Body.Length} characters)";
            }

            return pmi;
        }
    }
}
