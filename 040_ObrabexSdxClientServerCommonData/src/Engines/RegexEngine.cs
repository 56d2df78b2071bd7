/*
 * Base for regex-driven match engines, which supply only their Id. The public Match parses the
 * hint into ROptions, cached per hint and capture flag, and passes them to the virtual Match. That
 * method scans each metadata pair as a "key: value" string and the file text, optionally only
 * inside proximity regions and only the latest message body. It counts matches that pass the
 * configured content checks and uniqueness rule, and reports captured values once the count
 * reaches MinCount. The matches counter, the stop flag and the capture dictionary are shared
 * across all regions of one call, and RedactrEngine overrides this scan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CommonData.Engines.Discovery;

namespace Obrabex.Sdx.ClientServer.CommonData.Engines
{
    internal abstract class RegexEngine : IMatchEngine
    {
        public abstract string Id { get; }

        public bool IsSlow => true;

        public MatchInfo[] Match(ScoreFileContext context, Func<string, IEnumerable<TextRegion>> proximity, string hint,
            string value, bool capture, CancellationToken cancel)
        {
            // The capture flag is part of the cache key because ROptions is built with it, so one
            // hint used with and without capture gets two separate entries.
            var options = context.Calculator.GetCache("re-" + capture + ":" + hint, () => new ROptions(hint,capture));

            return Match(context, proximity, options, value, cancel);
        }

        /// <summary>
        /// Cuts a region down to the text before the first header-like line that looks like the
        /// start of a quoted message; if no candidate qualifies, or anything throws, the region is
        /// returned unchanged.
        /// </summary>
        internal static TextRegion LastBody(TextRegion tr)
        {
            try
            {
                // A candidate is a line that starts with up to ten whitespace characters, an
                // optional '>', more whitespace and one of the listed labels followed by a colon;
                // because \s also matches line breaks, a match can begin on a preceding empty
                // line.
                var re = new Regex(@"^\s{0,10}>?\s{0,10}(From|Von|De|Da)\s?:",
                RegexOptions.ExplicitCapture | RegexOptions.Multiline);
                var p = new Regex(@">?\s{0,2}\w+:", RegexOptions.Singleline);
                for (var m = re.Match(tr.Text, tr.Offset, tr.Length); m.Success; m = m.NextMatch())
                {
                    // got a potential start, see if there are 2 (max) empty lines before here
                    var j = m.Index;
                    // Skips any line breaks that the match began with, so the backward walk starts
                    // right before the header text.
                    for (; j < tr.Offset + tr.Length && ((tr.Text[j] == '\n') || (tr.Text[j] == '\r')); j++) ;

                    // Looks back at most 100 characters and never before the start of the region.
                    var realStart = Math.Max(j - 100, tr.Offset);
                    var empty = 0;
                    var sb = new StringBuilder();
                    // Walks backward collecting each earlier line; a line that is blank or
                    // contains a "____" or "----" separator counts as empty, and the first other
                    // line ends the walk.
                    while (--j >= realStart)
                    {
                        var c = tr.Text[j];
                        if (c == '\n')
                        {
                            var x = sb.ToString();
                            if (!string.IsNullOrWhiteSpace(x) && x.IndexOf("____", StringComparison.Ordinal) < 0 && x.IndexOf("----", StringComparison.Ordinal) < 0)
                            {
                                break; // no more for this header!
                            }

                            empty += 1;
                            sb.Clear();
                        }
                        else
                        {
                            sb.Append(c);
                        }
                    }

                    // The header must be preceded by at least two such line breaks;
                    // "text\n\nFrom:" qualifies, while a header directly after a line of text does
                    // not.
                    if (empty < 2)
                        continue;
                    // This lands on the line break that ends the last non-empty line, so in
                    // "text\n\nFrom:" start is 4 and the body kept is "text"; it is never allowed
                    // past the header itself.
                    var start = j + sb.Length + 1; // because j will be _before_ the first \n, +1 to step over it
                    if (start > m.Index)
                        start = m.Index;

                    // The check starts at the first non-whitespace character after the header's
                    // own line; p is not anchored, so IsMatch succeeds if a word followed by a
                    // colon appears anywhere from there on, and without one the next candidate is
                    // tried.
                    j = tr.Text.IndexOfAny(new[] { '\n' }, m.Index, tr.Length - (m.Index - tr.Offset));
                    if (j == -1)
                        continue;
                    for (; j < tr.Offset + tr.Length; j++)
                    {
                        var c = tr.Text[j];

                        if (Char.IsWhiteSpace(c))
                            continue;
                        // looks good - does it match the pattern
                        if (!p.IsMatch(tr.Text, j))
                            break;
                        else
                            return new TextRegion(tr.Text, tr.Offset, start - tr.Offset);
                    }
                }
            }
            catch
            {
                // pass
            }

            return tr;
        }

        protected virtual MatchInfo[] Match(ScoreFileContext context, Func<string, IEnumerable<TextRegion>> proximity, ROptions options,
            string value, CancellationToken cancel)
        {
            if (string.IsNullOrEmpty(value))
                return null;

            // The compiled Regex is cached on the calculator under the same key format that
            // RedactrEngine uses, so both engines share one instance for the same pattern and
            // options.
            var re = context.Calculator.GetCache("regex/" + value + "/" + options.RegexOptions, () => new Regex(value, options.RegexOptions));

            var capture = options.Capture;

            var dirtyContent = false;

            var output = new Dictionary<string, string>();
            var hashUnique = new HashSet<string>();
            var matches = 0;
            var stop = false;
            // first look for meta-data matches
            if ((options.MatchLocation & MatchLocation.MetaData) == MatchLocation.MetaData)
            {
                // The non-short-circuit | makes every metadata pair be scanned even after one has
                // matched, so its matches are still counted and captured until stop is set.
                foreach (var m in context.GetMetadata(cancel))
                    dirtyContent = Px(m.Key + ": " + m.Value) | dirtyContent;
            }

            if ((options.MatchLocation & MatchLocation.Content) == MatchLocation.Content)
                dirtyContent = Px(context.GetText(cancel) ?? string.Empty) | dirtyContent;

            // Null unless some region brought the shared match count up to MinCount.
            if (!dirtyContent)
                return null;

            return output.Select(x => new MatchInfo(x.Key, x.Value, options.MaxCapturelen)).ToArray();

            bool PxRegion(TextRegion tr)
            {
                if (stop)
                    return false;

                if (options.LastBody)
                {
                    // trim the text down to the latest message body, before any quoted 'from' header
                    tr = LastBody(tr);
                }
                var length = tr.Length;
                if (length > options.MaxChars)
                    length = options.MaxChars;
                // Fast path: when a single plain match is enough, one Match call decides, and no
                // counting or capture takes place.
                if (!capture && options.MinCount <= 1 && options.CheckContent == CheckContentFlags.None)
                    return re.Match(tr.Text, tr.Offset, length).Success;

                var dirty = false;

                var alwaysNormalize = options.Normalization?.ApplyToCaptures ?? false;

                // The match count is shared across regions, so with MinCount 3, two matches in
                // metadata and one in the text make the third match set dirty.
                for (var m = re.Match(tr.Text, tr.Offset, length); m.Success; m = m.NextMatch())
                {
                    cancel.ThrowIfCancellationRequested();

                    var found = m.Value;
                    if (options.Normalization != null)
                    {
                        found = options.Normalization.Process(found, cancel);
                    }

                    // security modifiers
                    if (options.CheckContent != CheckContentFlags.None)
                    {
                        // Checks run on the trimmed, normalized value, and a candidate must pass
                        // every enabled check; a failing candidate is neither counted nor
                        // captured.
                        var cand = found.Trim();
                        if ((options.CheckContent & CheckContentFlags.Luhn) != 0 && !TextCondition.LuhnCheck(cand))
                            continue;
                        if ((options.CheckContent & CheckContentFlags.Ssn) != 0 && !TextCondition.UsSsnCheck(cand))
                            continue;
                        if ((options.CheckContent & CheckContentFlags.AbaRtn) != 0 && !TextCondition.AbaRtnCheck(cand))
                            continue;
                        if ((options.CheckContent & CheckContentFlags.Vin) != 0 && !TextCondition.VinCheck(cand))
                            continue;
                        if ((options.CheckContent & CheckContentFlags.HibccUdi) != 0 && !TextCondition.HibccUdiCheck(cand))
                            continue;
                        if ((options.CheckContent & CheckContentFlags.Mod11) != 0 && !TextCondition.Mod11Check(cand))
                            continue;
                        if ((options.CheckContent & CheckContentFlags.Uln) != 0 && !TextCondition.UlnCheck(cand))
                            continue;
                        if ((options.CheckContent & CheckContentFlags.Date) != 0)
                        {
                            // The date check accepts only values that DateTime.TryParse can read
                            // and whose year lies between 1900 and 2050 inclusive.
                            if (!DateTime.TryParse(cand, out var dt) || dt.Year < 1900 || dt.Year > 2050)
                                continue;
                        }

                        if ((options.CheckContent & CheckContentFlags.Email) != 0 && !TextCondition.EmailCheck(cand))
                            continue;
                    }

                    // With Unique set, a normalized value seen before in this call is not counted
                    // and not captured again.
                    var isUnique = !options.Unique || hashUnique.Add(found);
                    if (isUnique)
                    {
                        matches++;
                    }

                    if (options.MinCount <= matches)
                    {
                        dirty = true;
                        // Without capture nothing more is needed once MinCount is reached, so stop
                        // ends this scan and every later region.
                        if (!capture)
                        {
                            stop = true;
                            break;
                        }
                    }

                    if (capture && isUnique)
                    {
                        // we take the input from the normalized value
                        if (!options.Groups.Any())
                        {
                            if (!output.ContainsKey(found))
                                output[found] = alwaysNormalize ? found : m.Value;
                        }
                        else
                        {
                            // With group names configured, each named group that succeeded is
                            // captured separately, keyed by its normalized value; captures are
                            // recorded even before MinCount is reached and are returned only if it
                            // is reached.
                            foreach (var x in options.Groups)
                            {
                                if (m.Groups[x].Success)
                                {
                                    var val = m.Groups[x].Value;
                                    if (options.Normalization != null)
                                    {
                                        val = options.Normalization.Process(val, cancel);
                                    }

                                    if (!output.ContainsKey(val))
                                        output[val] = alwaysNormalize ? val : m.Groups[x].Value;
                                }
                            }
                        }

                        // Reaching MaxCaptures stops the scan here and in every later region; a
                        // value of zero or less means no limit.
                        if (options.MaxCaptures > 0 && output.Count >= options.MaxCaptures)
                        {
                            stop = true;
                            break;
                        }
                    }
                }

                return dirty;
            }

            bool Px(string t)
            {
                if (proximity == null)
                    return PxRegion(new TextRegion(t));

                var dirty = false;
                // Each proximity region is scanned separately, and the text outside all regions is
                // never searched.
                foreach (var r in proximity.Invoke(t))
                {
                    if (stop)
                        break;
                    dirty = PxRegion(r) | dirty;
                }

                return dirty;
            }
        }
    }
}
