/*
 * Holds the common parts of the match engines that ScoreCalculator runs: the engine contract,
 * option parsing from a rule's hint, the per-file text context, two concrete engines and
 * check-digit validators. EngineOptions reads the keys it knows from the hint and keeps every
 * other pair in Unhandled, which POptions then reads for its own keys. ScoreFileContext extracts
 * once on first demand and allows its text or metadata to be replaced until they are restored.
 * KeywordEngine turns a word list into a whole-word pattern and passes it to the regex matching it
 * inherits, while LuceneEngine indexes the text in memory and reports only match or no match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Lucene.Net.Index.Memory;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CommonData.Eval;

namespace Obrabex.Sdx.ClientServer.CommonData.Engines
{
    /// <summary>
    /// Where an engine looks, set by the "location" hint key; Content is the default.
    /// </summary>
    [Flags]
    public enum MatchLocation
    {
        Content = 1,
        MetaData = 2,
    }

    [Flags]
    public enum CheckContentFlags
    {
        None = 0,
        Luhn = 0x1,
        Mod11 = 0x2,
        Ssn = 0x4,
        Vin = 0x8,
        AbaRtn = 0x10,
        Email = 0x20,
        Date = 0x40,
        HibccUdi = 0x80,
        Uln = 0x100,
    }

    /// <summary>
    /// Value of the proximity "nomatch" hint key; None applies when the key is absent.
    /// </summary>
    public enum NoMatchBehaviour
    {
        None = 0,
        All,
        Beginning,
        End,
    }

    /// <summary>A scoring engine named by ScoreRule.Engine. A null result means "not matched".</summary>
    internal interface IMatchEngine
    {
        /// <summary>
        /// Compared with ScoreRule.Engine, ignoring case, in ScoreCalculator.run.
        /// </summary>
        string Id { get; }
        bool IsSlow { get; }
        /// <summary>
        /// The capture argument is true when the rule has a category, asking the engine to return
        /// the matched text.
        /// </summary>
        MatchInfo[] Match(ScoreFileContext context, Func<string, IEnumerable<TextRegion>> proximity, string hint, string value, bool capture, CancellationToken cancel);
    }

    /// <summary>Options "normalize=lower,nospace,alnum,captures": how found text is compared and captured.</summary>
    internal class TextNormalization
    {
        /// <summary>
        /// alnum takes precedence over nospace because it already drops whitespace; lowercasing is
        /// applied after either.
        /// </summary>
        private readonly bool _lower, _noSpace, _alnum;
        public readonly bool ApplyToCaptures;

        public TextNormalization(string spec)
        {
            // Option names ignore case, unknown words are ignored, and each option can only be
            // switched on. Example: "Lower, alnum" turns "AB-12 c" into "ab12c".
            foreach (var x in spec.Split(',', ';', '|').Select(x => x.Trim().ToLowerInvariant()))
            {
                _lower |= x == "lower";
                _noSpace |= x == "nospace";
                _alnum |= x == "alnum";
                ApplyToCaptures |= x == "captures";
            }
        }

        public string Process(string text, CancellationToken cancel)
        {
            if (_alnum) text = new string(text.Where(char.IsLetterOrDigit).ToArray());
            else if (_noSpace) text = new string(text.Where(c => !char.IsWhiteSpace(c)).ToArray());
            return _lower ? text.ToLowerInvariant() : text;
        }
    }

    /// <summary>Options common to the engines, read from a rule's hint; unknown keys stay in Unhandled.</summary>
    internal class EngineOptions
    {
        public readonly bool Capture;
        public readonly bool LastBody;
        public readonly MatchLocation MatchLocation = MatchLocation.Content;
        /// <summary>
        /// Defaults used when the hint omits a key; each current value is passed to the parse
        /// helper as its fallback.
        /// </summary>
        public readonly int MaxCaptures = 100;
        public readonly int MaxCapturelen = -1;
        public readonly int MinCount = 1;
        public readonly bool Unique;
        public readonly TextNormalization Normalization;
        public readonly List<KeyValuePair<string, string>> Unhandled = new List<KeyValuePair<string, string>>();

        public EngineOptions(string hint, bool capture)
        {
            Capture = capture;
            // Keys are compared in lower case, and a key given twice keeps its last value. Pairs
            // that are not recognised are kept in order in Unhandled.
            foreach (var o in ParseHelper.ParseHint(hint))
            {
                switch (o.Key.ToLowerInvariant())
                {
                    case "lastbody": LastBody = o.Value.ParseBool(true); break;
                    case "location": MatchLocation = o.Value.ParseEnum(MatchLocation); break;
                    case "maxcaptures": MaxCaptures = o.Value.ParseInt(MaxCaptures); break;
                    case "maxcapturelen": MaxCapturelen = o.Value.ParseInt(MaxCapturelen); break;
                    case "mincount": MinCount = o.Value.ParseInt(MinCount); break;
                    case "unique": Unique = o.Value.ParseBool(true); break;
                    case "normalize": Normalization = new TextNormalization(o.Value); break;
                    default: Unhandled.Add(o); break;
                }
            }
        }
    }

    /// <summary>Options of the proximity engine: where the regions lie around each anchor match.</summary>
    internal class POptions : ROptions
    {
        /// <summary>
        /// Null means the hint gave no parsable number; a value that is not a number is ignored
        /// rather than failing.
        /// </summary>
        public readonly long? RangeStart;
        public readonly long? RangeEnd;
        public readonly bool Bounded;
        public readonly bool Exact;
        public readonly NoMatchBehaviour NoMatch;

        public POptions(string hint) : base(hint, false)
        {
            // Reads the leftover hint pairs; keys other than these five are ignored here.
            foreach (var o in Unhandled)
            {
                switch (o.Key.ToLowerInvariant())
                {
                    case "start": if (long.TryParse(o.Value, out var s)) RangeStart = s; break;
                    case "end": if (long.TryParse(o.Value, out var e)) RangeEnd = e; break;
                    case "bounded": Bounded = o.Value.ParseBool(true); break;
                    case "exact": Exact = o.Value.ParseBool(true); break;
                    case "nomatch": NoMatch = o.Value.ParseEnum(NoMatch); break;
                }
            }
        }
    }

    /// <summary>The text and metadata of one file as the engines see it; redaction may change them.</summary>
    internal class ScoreFileContext
    {
        private readonly Func<CancellationToken, ITextExtractionResult> _extract;
        private ITextExtractionResult _original;
        /// <summary>
        /// Separates "not yet extracted" from "extracted but null", so a null result is not
        /// extracted again.
        /// </summary>
        private bool _extracted;
        /// <summary>
        /// Working copies: null means the extracted value is used, and a value that was set
        /// overrides it for later rules until it is restored.
        /// </summary>
        private string _text;
        private List<KeyValuePair<string, string>> _metadata;

        public ScoreFileContext(ScoreCalculator calculator, Func<CancellationToken, ITextExtractionResult> extract)
        {
            Calculator = calculator;
            _extract = extract;
        }

        public ScoreCalculator Calculator { get; }

        private ITextExtractionResult original(CancellationToken cancel)
        {
            if (!_extracted)
            {
                // The extractor runs at most once per context, with the cancellation token of
                // whichever caller asks first.
                _original = _extract(cancel);
                _extracted = true;
            }
            return _original;
        }

        /// <summary>
        /// Null text becomes an empty string, so engines never see null; SetText(null) or
        /// OriginalText brings back the extracted text on the next call.
        /// </summary>
        public string GetText(CancellationToken cancel) => _text ?? (_text = original(cancel)?.Text ?? string.Empty);
        public void SetText(string text) => _text = text;
        public void OriginalText() => _text = null;

        /// <summary>
        /// The metadata list is built once on first use; SetMetadata(null) works like
        /// OriginalMetadata.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> GetMetadata(CancellationToken cancel) =>
            _metadata ?? (_metadata = (original(cancel)?.Metadata ?? Array.Empty<KeyValuePair<string, string>>()).ToList());
        public void SetMetadata(IEnumerable<KeyValuePair<string, string>> metadata) => _metadata = metadata?.ToList();
        public void OriginalMetadata() => _metadata = null;
    }

    /// <summary>Engine "regex": the rule value is a regular expression.</summary>
    internal class PlainRegexEngine : RegexEngine
    {
        public override string Id => "regex";
    }

    /// <summary>Engine "keywords": the value lists words or phrases separated by ',', ';' or new lines; whole words match.</summary>
    internal class KeywordEngine : RegexEngine
    {
        public override string Id => "keywords";

        protected override MatchInfo[] Match(ScoreFileContext context, Func<string, IEnumerable<TextRegion>> proximity, ROptions options, string value, CancellationToken cancel)
        {
            // Words are escaped so punctuation matches literally, and the lookarounds require no
            // word character on either side, so "cat" does not match inside "concat". Example:
            // "top secret; NDA" becomes (?<!\w)(top\ secret|NDA)(?!\w). With no words the rule is
            // a non-match and no regex runs.
            var words = (value ?? string.Empty).Split(new[] { ',', ';', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).Where(x => x.Length > 0);
            var pattern = @"(?<!\w)(" + string.Join("|", words.Select(Regex.Escape)) + @")(?!\w)";
            return words.Any() ? base.Match(context, proximity, options, pattern, cancel) : null;
        }
    }

    /// <summary>Engine "lucene": the value is a Lucene query over the words of the text (field "content").</summary>
    internal class LuceneEngine : IMatchEngine
    {
        public string Id => "lucene";
        public bool IsSlow => true;

        public MatchInfo[] Match(ScoreFileContext context, Func<string, IEnumerable<TextRegion>> proximity, string hint, string value, bool capture, CancellationToken cancel)
        {
            // A blank query never matches.
            if (string.IsNullOrWhiteSpace(value))
                return null;
            // Analyzers and parsed queries come from one LuceneCache per calculator, built through
            // GetCache.
            var cache = context.Calculator.GetCache("lucene", () => new LuceneCache());
            var analyzer = ParseHelper.ParseBool(ParseHelper.ParseHint(hint).FirstOrDefault(x => x.Key == "case").Value, false) ? "whitespace" : "iwhitespace";
            var text = Regex.Replace(context.GetText(cancel) ?? string.Empty, @"[^\w@.\-]+", " ");
            // A new in-memory index per call holds only this file's text, so nothing carries over
            // between files.
            var idx = new MemoryIndex();
            idx.AddField("content", text, cache.GetAnalyzer(analyzer));
            // Only match or no match is reported: a positive relevance gives an empty array, so
            // onMatch applies but no text is captured, even when the rule has a category.
            return idx.Search(cache.ParseQuery(analyzer, value, new[] { "content" })) > 0 ? Array.Empty<MatchInfo>() : null;
        }
    }

    /// <summary>Check-digit and format tests used to confirm regex candidates.</summary>
    public static class TextCondition
    {
        /// <summary>
        /// Spaces and hyphens are removed so formatted numbers are checked as plain digits; any
        /// other character makes the callers' all-digit test fail.
        /// </summary>
        private static string digits(string s) => new string((s ?? string.Empty).Where(c => c != ' ' && c != '-').ToArray());

        /// <summary>
        /// Doubles every second digit counted from the right, subtracting 9 when the result is
        /// above 9, and requires a total that is a multiple of 10. Example: "79927398713" sums to
        /// 70, so it passes.
        /// </summary>
        public static bool LuhnCheck(string text)
        {
            var d = digits(text);
            if (d.Length < 2 || !d.All(char.IsDigit))
                return false;
            int sum = 0;
            for (int i = 0; i < d.Length; i++)
            {
                int v = d[d.Length - 1 - i] - '0';
                if (i % 2 == 1) { v *= 2; if (v > 9) v -= 9; }
                sum += v;
            }
            return sum % 10 == 0;
        }

        /// <summary>Weights n..2 over the leading digits; check digit = 11 - sum mod 11 (11 → 0, 10 invalid).</summary>
        public static bool Mod11Check(string text)
        {
            var d = digits(text);
            if (d.Length < 2 || !d.All(char.IsDigit))
                return false;
            int sum = 0;
            for (int i = 0; i < d.Length - 1; i++)
                sum += (d[i] - '0') * (d.Length - i);
            // Example: "0302" has weights 4, 3 and 2 over 0, 3 and 0, giving 9; 11 - 9 = 2 matches
            // the final digit.
            int check = 11 - sum % 11;
            if (check == 11) check = 0;
            return check != 10 && check == d[d.Length - 1] - '0';
        }

        /// <summary>
        /// Needs nine digits once separators are removed, and rejects area 000, 666 or 9xx, group
        /// 00 and serial 0000; no check digit is involved.
        /// </summary>
        public static bool UsSsnCheck(string text)
        {
            var d = digits(text);
            if (d.Length != 9 || !d.All(char.IsDigit))
                return false;
            var area = d.Substring(0, 3);
            return area != "000" && area != "666" && area[0] != '9' && d.Substring(3, 2) != "00" && d.Substring(5) != "0000";
        }

        /// <summary>
        /// Needs 17 characters with no I, O or Q. Each character's index in map, modulo 10, is
        /// multiplied by its position weight; position 9 has weight 0, so the check digit is left
        /// out of its own sum. The total modulo 11 must equal the ninth character, with 10 written
        /// as X.
        /// </summary>
        public static bool VinCheck(string text)
        {
            var v = (text ?? string.Empty).Trim().ToUpperInvariant();
            if (v.Length != 17 || v.Any(c => !char.IsLetterOrDigit(c) || c == 'I' || c == 'O' || c == 'Q'))
                return false;
            const string map = "0123456789.ABCDEFGH..JKLMN.P.R..STUVWXYZ";
            int[] weights = { 8, 7, 6, 5, 4, 3, 2, 10, 0, 9, 8, 7, 6, 5, 4, 3, 2 };
            int sum = 0;
            for (int i = 0; i < 17; i++)
                sum += (map.IndexOf(v[i]) % 10) * weights[i];
            int check = sum % 11;
            return v[8] == (check == 10 ? 'X' : (char)('0' + check));
        }

        /// <summary>
        /// Weights 3, 7 and 1 repeat over the nine digits, and the total must be a multiple of 10.
        /// Example: "011000015" gives 3·0 + 7·2 + 6 = 20, so it passes.
        /// </summary>
        public static bool AbaRtnCheck(string text)
        {
            var d = digits(text);
            if (d.Length != 9 || !d.All(char.IsDigit))
                return false;
            int n(int i) => d[i] - '0';
            return (3 * (n(0) + n(3) + n(6)) + 7 * (n(1) + n(4) + n(7)) + (n(2) + n(5) + n(8))) % 10 == 0;
        }

        /// <summary>
        /// Requires one '@', no whitespace, quotes or angle brackets, and a dot in the domain
        /// followed by a final label that has no dots.
        /// </summary>
        public static bool EmailCheck(string text) =>
            !string.IsNullOrEmpty(text) && Regex.IsMatch(text, @"^[^@\s""<>]+@[^@\s""<>]+\.[^@\s""<>.]+$", RegexOptions.CultureInvariant);

        /// <summary>HIBCC: "+" data followed by a mod-43 check character.</summary>
        public static bool HibccUdiCheck(string text)
        {
            const string set = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-. $/+%";
            var t = (text ?? string.Empty).Trim().ToUpperInvariant();
            if (t.Length < 3 || t[0] != '+' || t.Any(c => set.IndexOf(c) < 0))
                return false;
            // Sums the positions in set of every character except the last, including the leading
            // '+'. Example: "+A" sums 41 + 10 = 51, 51 mod 43 = 8, so "+A8" passes.
            int sum = t.Take(t.Length - 1).Sum(c => set.IndexOf(c));
            return set[sum % 43] == t[t.Length - 1];
        }

        /// <summary>UK unique learner number: 10 digits, weights 10..2, check = 10 - sum mod 11.</summary>
        public static bool UlnCheck(string text)
        {
            var d = digits(text);
            // A leading 0 is rejected before any sum is taken.
            if (d.Length != 10 || !d.All(char.IsDigit) || d[0] == '0')
                return false;
            int sum = 0;
            for (int i = 0; i < 9; i++)
                sum += (d[i] - '0') * (10 - i);
            // A remainder of 0 would need check digit 10 and is rejected. Example: a sum of 100
            // leaves 1, so the last digit must be 9.
            int check = 10 - sum % 11;
            return check < 10 && check == d[9] - '0';
        }
    }
}
