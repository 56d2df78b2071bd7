/*
 * Builds a region generator from a regular-expression hint. GetContentFunc parses the hint into
 * POptions and compiles the pattern, caching both on the ScoreCalculator. It returns the local
 * function Loop, which takes a source region and yields one text window for each match that
 * GetInstances finds in it. Each window can sit before, after or around its match, is clamped to
 * the source or to the whole text, and unless Exact is set has its ends moved so they do not cut
 * into a word. Match itself yields an empty array, so this engine's output comes only through the
 * returned function.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;

namespace Obrabex.Sdx.ClientServer.CommonData.Engines
{
    internal class ProximityEngine : IMatchEngine
    {
        public string Id => "proximity";

        public bool IsSlow => true;

        /// <summary>
        /// Returns an empty array whatever the input; the ranges this engine produces come only
        /// from GetContentFunc.
        /// </summary>
        public MatchInfo[] Match(ScoreFileContext context, Func<string, IEnumerable<TextRegion>> proximity, string hint, string value,
            bool capture, CancellationToken cancel)
        {
            return Array.Empty<MatchInfo>();
        }

        public Func<TextRegion, IEnumerable<TextRegion>> GetContentFunc(ScoreCalculator calculator, string hint,
            string value, CancellationToken cancel)
        {
            // Parsed options are cached per hint under a "px-" key, and the compiled Regex under
            // the pattern plus its RegexOptions, so repeated calls with the same hint and value
            // reuse both.
            var options = calculator.GetCache<POptions>("px-" + hint, () => new POptions(hint));

            var re = calculator.GetCache("regex/" + value + "/" + options.RegexOptions, () => new Regex(value, options.RegexOptions));

            IEnumerable<TextRegion> Loop(TextRegion source)
            {
                // find the regex, optionally trimmed by some offset, optionally multiple instances
                foreach (var m in GetInstances(source))
                {
                    // create a new region from the match
                    long start = m.Offset;
                    long end = m.Offset + m.Length;
                    // When both range values are set and equal, the window is that many characters
                    // next to the match and excludes it: for a match at 50 of length 5, a value of
                    // -10 gives 40..50 and a value of 10 gives 55..65.
                    if (options.RangeStart != null && options.RangeEnd != null && options.RangeStart == options.RangeEnd)
                    {
                        if (options.RangeStart < 0)
                        {
                            end = start;
                            start += options.RangeStart.Value;
                        }
                        else
                        {
                            start = end;
                            end += options.RangeStart.Value;
                        }
                    }
                    else
                    {
                        // Otherwise each end is set independently: a negative value counts from
                        // the start of the match and zero or a positive value from its end, so
                        // RangeStart -20 and RangeEnd 30 on a match at 100 of length 4 give
                        // 80..134; an unset value keeps that edge of the match.
                        if (options.RangeStart != null)
                        {
                            if (options.RangeStart < 0)
                                start = m.Offset + options.RangeStart.Value;
                            else
                                start = m.Offset + m.Length + options.RangeStart.Value;
                        }

                        if (options.RangeEnd != null)
                        {
                            if (options.RangeEnd < 0)
                                end = m.Offset + options.RangeEnd.Value;
                            else
                                end = m.Offset + m.Length + options.RangeEnd.Value;
                        }
                    }

                    // Bounded windows are clamped to the source region, and others to the whole
                    // text; end has no lower clamp here, so the check below forces end up to start
                    // when it falls short.
                    if (options.Bounded)
                    {
                        if (start < source.Offset)
                            start = source.Offset;
                        if (start > source.Offset + source.Length)
                            start = source.Offset + source.Length;
                        if (end > source.Offset + source.Length)
                            end = source.Offset + source.Length;
                    }
                    else
                    {
                        if (start < 0)
                            start = 0;
                        if (start > source.Text.Length)
                            start = source.Text.Length;
                        if (end > source.Text.Length)
                            end = source.Text.Length;
                    }

                    if (end < start)
                        end = start; // belt and braces

                    // Without Exact, a window whose start lands inside a word (preceded by a
                    // letter or digit) has its start moved forward over that word's characters,
                    // and an end that lands inside a word is pulled back; an unset or zero range
                    // value leaves that edge alone.
                    if (!options.Exact)
                    {
                        // we need to check these things at this stage so we can apply the trimoffset if we do any bit-twiddling
                        if (start > 0 && Char.IsLetterOrDigit(source.Text[(int) start - 1]))
                        {
                            if (options.RangeStart != null && options.RangeStart < 0)
                            {
                                // For a negative RangeStart the start stops at the match offset or
                                // at end, so the match itself is never trimmed.
                                for (; start < end && start < m.Offset && Char.IsLetterOrDigit(source.Text[(int)start]); start++) ;
                            }
                            else
                            {
                                if (options.RangeStart != null && options.RangeStart > 0)
                                {
                                    // for positive offsets, move the start of the region past any letters
                                    for (; start < end && Char.IsLetterOrDigit(source.Text[(int) start]); start++);
                                }
                            }
                        }

                        if (end < source.Text.Length)
                        {
                            if (Char.IsLetterOrDigit(source.Text[(int)end]))
                            {
                                if (options.RangeEnd != null && options.RangeEnd < 0)
                                {
                                    // For a negative RangeEnd the end moves back only while at
                                    // least one character remains in the window.
                                    for (; start < (end - 1) && Char.IsLetterOrDigit(source.Text[(int)end - 1]); end--) ;
                                }
                                else
                                {
                                    if (options.RangeEnd != null && options.RangeEnd > 0)
                                    {
                                        // For a positive RangeEnd the end is never pulled back
                                        // past the end of the match.
                                        int endMin = (m.Offset + m.Length);
                                        for (; start < end && end > endMin && Char.IsLetterOrDigit(source.Text[(int) end - 1]); end--) ;
                                    }
                                }
                            }
                        }
                    }

                    // Offsets were computed as long so that adding a range value cannot overflow
                    // int; after clamping they fit in the text and are cast back.
                    yield return new TextRegion(source.Text, (int)start, (int)(end - start));
                }
            }

            IEnumerable<TextRegion> GetInstances(TextRegion source)
            {
                var matched = false;
                // Matching starts at the source offset and covers at most MaxChars characters of
                // the region; cancellation is checked once per match.
                for (var m = re.Match(source.Text, source.Offset, Math.Min(source.Length, options.MaxChars)); m.Success; m = m.NextMatch())
                {
                    matched = true;

                    cancel.ThrowIfCancellationRequested();

                    // With no group names configured each whole match is an instance; otherwise
                    // each named group that succeeded in the match becomes its own instance,
                    // ordered by position within that match.
                    if (options.Groups.Count <= 0)
                    {
                        yield return new TextRegion(source.Text, m.Index, m.Length);
                    }
                    else
                    {
                        // we return ordered-by-position
                        var l = options.Groups.Select(x => m.Groups[x]).Where(x => x.Success).OrderBy(x => x.Index).Select(x => new TextRegion(source.Text, x.Index, x.Length)).ToArray();
                        foreach (var x in l)
                            yield return x;
                    }
                }

                // If the region has no match at all, NoMatch decides the fallback: All yields the
                // whole source, Beginning and End yield a zero-length region at the start or end
                // of the source, and any other value yields nothing.
                if (!matched)
                {
                    switch (options.NoMatch)
                    {
                        case NoMatchBehaviour.All:
                            yield return source;
                            break;
                        case NoMatchBehaviour.Beginning:
                            yield return new TextRegion(source.Text, source.Offset, 0);
                            break;
                        case NoMatchBehaviour.End:
                            yield return new TextRegion(source.Text, source.Offset + source.Length, 0);
                            break;
                    }
                }
            }

            return Loop;
        }
    }
}
