/*
 * Redacts regex matches in a file's metadata and text and writes the changed versions back into
 * the ScoreFileContext. Keys in the hint's Unhandled options choose whether to reset the context
 * first, and whether matches are replaced by a string, deleted, or masked with a repeated
 * character. Px rewrites one string, either whole or only inside the regions that the proximity
 * function yields, and PxRegion replaces each match in a region while counting it and recording
 * captures. The shared matches counter and stop flag span metadata and content, and nothing is
 * written back unless the total count reaches MinCount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;

namespace Obrabex.Sdx.ClientServer.CommonData.Engines
{
    internal class RedactrEngine : RegexEngine
    {
        public override string Id => "redactr";

        protected override MatchInfo[] Match(ScoreFileContext context, Func<string, IEnumerable<TextRegion>> proximity, ROptions options,
            string value, CancellationToken cancel)
        {
            // Masking writes one redactChar for each matched character, so the text keeps its
            // length; a "char" key with a non-empty value uses that value's first character
            // instead.
            var redactChar = 'Z';
            string replace = null;
            foreach (var x in options.Unhandled)
            {
                switch (x.Key.ToLowerInvariant())
                {
                    // Reset acts only on the locations this rule targets, and it runs while the
                    // options are read, before the pattern is checked.
                    case "reset":
                        {
                            if ((options.MatchLocation & MatchLocation.MetaData) == MatchLocation.MetaData)
                                context.OriginalMetadata();
                            if ((options.MatchLocation & MatchLocation.Content) == MatchLocation.Content)
                                context.OriginalText();
                        }
                        break;
                    case "replace":
                        replace = x.Value;
                        break;
                    // Any delete value other than "0" makes the replacement the empty string; keys
                    // are read in order, so a later replace or delete overrides an earlier one.
                    case "delete":
                        if (x.Value != "0")
                            replace = "";
                        break;
                    case "char":
                        {
                            if (!string.IsNullOrEmpty(x.Value))
                                redactChar = x.Value[0];
                        }
                        break;
                }
            }

            if (string.IsNullOrEmpty(value))
                return null;

            var re = context.Calculator.GetCache("regex/" + value + "/" + options.RegexOptions, () => new Regex(value, options.RegexOptions));

            // With a proximity function the replace and delete settings are discarded, so matches
            // inside proximity regions are always masked character by character.
            if (proximity != null)
                replace = null;

            var output = new Dictionary<string, string>();
            var metadata = new List<KeyValuePair<string, string>>();
            var dirtyMeta = false;

            // When ApplyToCaptures is set, captured values are stored in normalized form rather
            // than as the raw matched text.
            var alwaysNormalize = options.Normalization?.ApplyToCaptures ?? false;

            // Both locals are shared by every Px and PxRegion call below, so MinCount and the
            // capture limit apply across metadata and content together.
            var stop = false;
            var matches = 0;

            // first modify meta-data
            if ((options.MatchLocation & MatchLocation.MetaData) == MatchLocation.MetaData)
            {
                // Each pair is matched as one "key: value" string, so a match can cover parts of
                // both the key and the value.
                foreach (var m in context.GetMetadata(cancel))
                {
                    // squeeze key & value into a single string for matching - most efficient use of the regex engine
                    var q = Px(m.Key + ": " + m.Value);
                    // we get nulls if metadata wasn't modified
                    if (q == null)
                        metadata.Add(m);
                    else
                    {
                        // must be a modified value - split back into two
                        var qs = q.Split(new[] { ':' }, 2);
                        // The rewritten string is split at its first ':' and both halves trimmed,
                        // so "Author: Sam" masked on "Sam" becomes the pair ("Author", "ZZZ"); if
                        // the colon itself was removed the pair is left out of the new list.
                        if (qs.Length == 2)
                            metadata.Add(new KeyValuePair<string, string>(qs[0].Trim(), qs[1].Trim()));
                        dirtyMeta = true;
                    }
                }
            }

            string content = null;
            if ((options.MatchLocation & MatchLocation.Content) == MatchLocation.Content)
            {
                // Content stays null either when content is not a target location or when Px found
                // nothing to change.
                content = Px(context.GetText(cancel));
            }

            bool dirty = false;

            // Changes are written back only when the total number of matches reached MinCount;
            // otherwise the context is left as it is and any captures are discarded.
            if (matches >= options.MinCount)
            {
                if (content != null)
                {
                    context.SetText(content);
                    dirty = true;
                }

                if (dirtyMeta)
                {
                    context.SetMetadata(metadata);
                    dirty = true;
                }
            }

            // Null means nothing was written back; otherwise the captured values are returned,
            // which is an empty array when capture is off.
            return !dirty ? null : output.Select(x => new MatchInfo(x.Key, x.Value, options.MaxCapturelen)).ToArray();

            // Returns null when stopped or when the region has no match, which tells Px to leave
            // that region unchanged; otherwise it returns the region's text with every match
            // replaced, for example "id 123 and 456" with pattern \d+ becomes "id ZZZ and ZZZ".
            string PxRegion(TextRegion t)
            {
                if (stop)
                    return null;

                var m = re.Match(t.Text, t.Offset, t.Length);
                if (!m.Success)
                {
                    return null;
                }

                var sb = new StringBuilder();

                var start = t.Offset;
                var remaining = t.Length;
                while (m.Success)
                {
                    matches++;

                    // have we captured a value for export?
                    if (options.Capture)
                    {
                        // A MaxCaptures of zero or less means no limit; captures are keyed by
                        // their normalized value, so values that normalize alike are kept once
                        // with the first raw value.
                        if (options.MaxCaptures <= 0 || output.Count < options.MaxCaptures)
                        {
                            var val = m.Value;
                            if (options.Normalization != null)
                            {
                                val = options.Normalization.Process(m.Value, cancel);
                            }

                            if (!output.ContainsKey(val))
                                output[val] = alwaysNormalize ? val : m.Value;
                        }

                        // Stops only once the count is above a positive MaxCaptures; since adding
                        // stops at the limit, this is not normally reached.
                        if (options.MaxCaptures > 0 && output.Count > options.MaxCaptures)
                        {
                            stop = true;
                            break;
                        }
                    }

                    sb.Append(t.Text, start, m.Index - start);
                    if (replace != null)
                        sb.Append(replace);
                    else
                    {
                        sb.Append(redactChar, m.Length);
                    }

                    // step over remaining text
                    var delta = m.Index - start + m.Length;
                    // Matching then resumes right after the replaced match within what is left of
                    // the region.
                    remaining -= delta;
                    start += delta;
                    // A zero-length match at the current position would be found again on every
                    // pass, so the loop ends and the rest of the region is copied unchanged.
                    if (delta == 0)
                        break; // empty pattern match or end of file

                    m = re.Match(t.Text, start, remaining);
                }

                // belt and braces - append any remaining unmatched text
                if (remaining > 0)
                    sb.Append(t.Text, start, remaining);

                return sb.ToString();
            }

            // Returns the rewritten string, or null if no region changed, which the callers treat
            // as "not modified".
            string Px(string t)
            {
                var tr = new TextRegion(t);

                // if we aren't using proximity search then just return this
                if (proximity == null)
                    return PxRegion(tr);

                // proximity search - return all the content between the redacted items
                int offs = 0;
                int remaining = t.Length;
                int last = 0;
                StringBuilder sb = null;
                foreach (var r in proximity.Invoke(t))
                {
                    if (stop)
                        break;

                    // Regions are handled in the order the proximity function yields them; one
                    // that starts before the previous region's start is skipped.
                    if (r.Offset < last)
                        continue;
                    last = r.Offset;
                    // A region that overlaps text already copied out is redacted from the end of
                    // that text on; one that lies wholly inside it is skipped.
                    var region = r.Offset < offs ? new TextRegion(t, offs, r.Offset + r.Length - offs) : r;
                    if (region.Length < 0)
                        continue;
                    var q = PxRegion(region);
                    if (q == null)
                        continue;
                    if (sb == null)
                        sb = new StringBuilder();
                    // The unchanged text between the last processed region and this one is copied,
                    // followed by the redacted region, and offs then moves to the region's end;
                    // for regions 10..20 and 15..30 the second is cut to 20..30.
                    sb.Append(t, offs, region.Offset - offs);
                    sb.Append(q);
                    var delta = region.Offset - offs + region.Length;
                    remaining -= delta;
                    offs += delta;
                }

                if (sb == null)
                    return null;
                sb.Append(t, offs, remaining);
                return sb.ToString();
            }
        }
    }
}
