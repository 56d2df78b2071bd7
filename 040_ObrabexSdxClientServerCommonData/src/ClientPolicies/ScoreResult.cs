/*
 * Carries one scored file's result: its filename, score, captured values per key, a
 * case-insensitive keyword set, and optional extracted text and metadata.
 */
using System.Collections.Generic;
using System.Globalization;
using System;

namespace Obrabex.Sdx.ClientServer.CommonData.ClientPolicies
{
    public class ScoreResult
    {
        public readonly int Score;
        public readonly IReadOnlyDictionary<string, string[]> Captures;
        public readonly HashSet<string> Keywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        public readonly string Filename;
        public readonly IReadOnlyCollection<KeyValuePair<string, string>> Metadata;
        public readonly string Text;

        public ScoreResult(string filename, int score, IReadOnlyDictionary<string, string[]> matches, IEnumerable<string> keywords) : this(filename, score, matches, keywords, null, null)
        {
        }

        public ScoreResult(string filename, int score, IReadOnlyDictionary<string, string[]> matches, IEnumerable<string> keywords, string text, IReadOnlyCollection<KeyValuePair<string, string>> metadata)
        {
            Filename = filename;
            // A null matches argument becomes an empty case-insensitive dictionary, so Captures is
            // never null.
            Score = score; Captures = matches ?? new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
            // Keywords that differ only in case collapse into one; a null sequence makes UnionWith
            // throw ArgumentNullException.
            Keywords.UnionWith(keywords);
            Text = text;
            Metadata = metadata;
        }

        /// <summary>
        /// Only the score is printed, formatted with the invariant culture.
        /// </summary>
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0}", Score);
    }
}
