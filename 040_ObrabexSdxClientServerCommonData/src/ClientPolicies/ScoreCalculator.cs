/*
 * Defines the text-extraction and scoring contracts and the calculator that scores one file at a
 * time against the policy's score rules. GetScore(IFileNode) answers from the per-node result
 * table when asked, otherwise builds a stream factory from the node's source hint and passes it to
 * the stream overload. That overload creates a fresh RunState, a ScoreFileContext that extracts
 * text lazily, and a cancellation timeout, then calls run. run filters rules by name, size and
 * running score and dispatches each to an engine or to an included document's rules, while apply
 * turns action strings into score, keyword and stop changes. The engine cache, result table and
 * total-time stopwatch belong to the instance and are shared by every file it scores.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Obrabex.Sdx.ClientServer.CommonData.Engines;
using Obrabex.Sdx.ClientServer.CommonData.Eval;
using Obrabex.Sdx.Container;

namespace Obrabex.Sdx.ClientServer.CommonData.ClientPolicies
{
    /// <summary>
    /// Text and metadata pairs of one file; ScoreFileContext treats a null result, or a null Text
    /// or Metadata, as empty.
    /// </summary>
    public interface ITextExtractionResult
    {
        string Text { get; }
        KeyValuePair<string, string>[] Metadata { get; }
    }

    /// <summary>
    /// The calculator passes a stream factory rather than a stream, so the extractor opens the data
    /// itself; a null result lets the calculator read the stream as UTF-8 when plaintext fallback
    /// is on.
    /// </summary>
    public interface ITextExtraction
    {
        ITextExtractionResult ExtractText(string filename, Func<Stream> dataProvider, ExtractTextOptions options, CancellationToken cancel);
        bool IsSupported(string filename);
    }

    /// <summary>
    /// DEMSelectionParameters carries one of these so that rule evaluation can score the files of a
    /// message.
    /// </summary>
    public interface IScoreCalculator
    {
        ScoreResult GetScore(IFileNode file, ScoreCalculationOptions options = ScoreCalculationOptions.NoOverride, CancellationToken cancel = default(CancellationToken));
    }

    /// <summary>
    /// Scores a file by running the policy's score rules in order. Each rule may test the file name, size
    /// and running score, then runs its engine on the extracted text and applies the onMatch, onNotMatch or
    /// onError actions (";"-separated: "+n"/"-n" add to the score, "=n" sets it, "+word"/"-word" add or
    /// remove a keyword, "stop" ends the rules). A matching rule with a category records its captures under
    /// that category. Engine "include" runs the score rules of a reference document.
    /// </summary>
    public class ScoreCalculator : IScoreCalculator
    {
        /// <summary>
        /// Shared by every calculator instance; run picks the first engine whose Id equals the
        /// rule's engine name, ignoring case.
        /// </summary>
        private static readonly IMatchEngine[] s_engines = { new PlainRegexEngine(), new KeywordEngine(), new RedactrEngine(), new ProximityEngine(), new LuceneEngine() };

        private readonly List<ScoreRule> _rules;
        private readonly ITextExtraction _extraction;
        private readonly ExtractTextOptions _options;
        private readonly TimeSpan _timeout;
        private readonly TimeSpan? _totalTimeout;
        private readonly string _clientType;
        private readonly bool _plaintextFallback;
        /// <summary>
        /// Per-calculator objects that engines build once through GetCache, such as the Lucene
        /// cache stored under the key "lucene".
        /// </summary>
        private readonly ConcurrentDictionary<string, object> _cache = new ConcurrentDictionary<string, object>();
        /// <summary>
        /// Keyed by node identity and held weakly, so a stored score lives only as long as its
        /// IFileNode; AllowCached and CachedOnly read from it.
        /// </summary>
        private readonly ConditionalWeakTable<IFileNode, ScoreResult> _results = new ConditionalWeakTable<IFileNode, ScoreResult>();
        /// <summary>
        /// Started by the first stream-level GetScore and never reset, so _totalTimeout limits the
        /// time spent across all files this instance scores; include downloads receive it as well.
        /// </summary>
        private Stopwatch _total;

        public ScoreCalculator(IEnumerable<ScoreRule> rules, ITextExtraction textExtraction, ExtractTextOptions options, TimeSpan timeout,
            TimeSpan? totalTimeout, string clientType, bool plaintextFallback)
        {
            // Rules are copied once at construction; a null sequence leaves no rules to run.
            _rules = (rules ?? Enumerable.Empty<ScoreRule>()).ToList();
            _extraction = textExtraction;
            // A default options object is needed because extract reads _options.MaxLength.
            _options = options ?? new ExtractTextOptions();
            _timeout = timeout;
            _totalTimeout = totalTimeout;
            _clientType = clientType;
            _plaintextFallback = plaintextFallback;
        }

        public TextWriter DebugLog { get; set; }

        public ReferenceDocumentCache DocumentCache { get; } = new ReferenceDocumentCache();

        /// <summary>
        /// GetOrAdd may run create more than once under contention but keeps one stored value; the
        /// cast throws if one key is used with two different types.
        /// </summary>
        public T GetCache<T>(string key, Func<T> create) => (T)_cache.GetOrAdd(key, _ => create());

        public ScoreResult GetScore(IFileNode file, ScoreCalculationOptions options = ScoreCalculationOptions.NoOverride, CancellationToken cancel = default(CancellationToken))
        {
            if (file == null)
                throw new ArgumentNullException(nameof(file));
            // The special log node gets the debug log text under the "log" capture category with
            // score 0, instead of a real score.
            if (ReferenceEquals(file, ScoreFileList.GetLogNode))
                return new ScoreResult("log", 0, new Dictionary<string, string[]> { ["log"] = new[] { DebugLog?.ToString() } }, Enumerable.Empty<string>());
            // Either flag permits a stored result; CachedOnly also returns null instead of
            // computing when nothing is stored.
            if ((options & (ScoreCalculationOptions.AllowCached | ScoreCalculationOptions.CachedOnly)) != 0 && _results.TryGetValue(file, out var cached))
                return cached;
            if ((options & ScoreCalculationOptions.CachedOnly) != 0)
                return null;

            // The default stream's SourceHint decides the data source: a byte array is wrapped
            // read-only, a string is opened as a file path, and anything else, including a missing
            // stream, gives an empty stream. The factory runs again each time the data is needed.
            var hint = file.FindStream(null)?.SourceHint;
            Func<Stream> data = () => hint is byte[] b ? new MemoryStream(b, false) : hint is string path ? (Stream)File.OpenRead(path) : Stream.Null;
            // An unknown uncompressed length is scored as 0 bytes by the size-range test.
            var result = GetScore(file.NodeId, file.Name, null, file.LengthUncompressed ?? 0, data, options, cancel);
            // ConditionalWeakTable.Add throws when the key is already present, so the old entry is
            // removed first and a rescored node replaces its earlier result.
            _results.Remove(file);
            _results.Add(file, result);
            return result;
        }

        /// <summary>Scores content given as a stream factory; originalLocation, when set, is also tested by the file rules.</summary>
        public ScoreResult GetScore(uint nodeId, string filename, string originalLocation, long size, Func<Stream> data, ScoreCalculationOptions options, CancellationToken cancel)
        {
            // Started lazily, so the total budget counts from the first file scored.
            if (_total == null)
                _total = Stopwatch.StartNew();
            // File patterns are tested against the file name and, when given, the original
            // location; a null filename becomes an empty string so there is still a name to test.
            var state = new RunState { Size = size, Options = options, Names = new[] { filename ?? string.Empty, originalLocation }.Where(x => x != null).ToArray() };
            // Extraction is deferred: the context calls extract only when an engine first asks for
            // text or metadata, so rules skipped on name, size or score never read the data.
            var context = new ScoreFileContext(this, c => extract(filename, data, c));
            // A non-positive per-file timeout defaults to 30 seconds, and when less total time
            // remains, the remainder is used instead. Example: a 60 s total with 50 s elapsed and
            // a 30 s per-file timeout gives 10 s.
            var timeout = _timeout > TimeSpan.Zero ? _timeout : TimeSpan.FromSeconds(30);
            if (_totalTimeout.HasValue && _totalTimeout.Value - _total.Elapsed < timeout)
                timeout = _totalTimeout.Value - _total.Elapsed;
            using (var cts = CancellationTokenSource.CreateLinkedTokenSource(cancel))
            {
                try
                {
                    // A spent total budget is handled as a timeout, so the file gets the timeout
                    // keyword and no rule runs.
                    if (timeout <= TimeSpan.Zero)
                        throw new OperationCanceledException();
                    cts.CancelAfter(timeout);
                    run(_rules, context, state, cts.Token, 0);
                }
                catch (OperationCanceledException) when (!cancel.IsCancellationRequested)
                {
                    // Only this method's own timeout is absorbed, while caller cancellation
                    // propagates. The keyword marks the result as partial, and the score, keywords
                    // and captures gathered before the timeout are kept.
                    state.Keywords.Add(DEMEvaluationContext.TimeoutKeyword);
                    DebugLog?.WriteLine("{0}: timeout", filename);
                }
            }
            DebugLog?.WriteLine("{0}: score {1}, keywords [{2}], categories [{3}]", filename, state.Score, string.Join(",", state.Keywords), string.Join(",", state.Captures.Keys));
            return new ScoreResult(filename, state.Score, state.Captures, state.Keywords);
        }

        /// <summary>
        /// State of one scoring run, shared by nested include levels so that reference rules add to
        /// the same score, keywords and captures.
        /// </summary>
        private class RunState
        {
            public int Score;
            public long Size;
            public bool Stop;
            public string[] Names;
            public ScoreCalculationOptions Options;
            /// <summary>
            /// Keyword set comparison ignores case, so "+Secret" followed later by "-secret"
            /// removes the keyword.
            /// </summary>
            public readonly HashSet<string> Keywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            public readonly Dictionary<string, string[]> Captures = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Result used when the extractor gives nothing and plaintext fallback is on; it carries no
        /// metadata.
        /// </summary>
        private class PlainText : ITextExtractionResult
        {
            public string Text { get; set; }
            public KeyValuePair<string, string>[] Metadata { get; set; }
        }

        private ITextExtractionResult extract(string filename, Func<Stream> data, CancellationToken cancel)
        {
            // A missing extractor behaves like one that returned null.
            var result = _extraction?.ExtractText(filename, data, _options, cancel);
            if (result == null && _plaintextFallback)
            {
                using (var s = data())
                using (var r = new StreamReader(s, Encoding.UTF8, true))
                {
                    var text = r.ReadToEnd();
                    // Applies only when MaxLength is positive. Example: with MaxLength 1000, a
                    // 5000-character file keeps its first 1000 characters.
                    if (_options.MaxLength > 0 && text.Length > _options.MaxLength)
                        text = text.Substring(0, (int)_options.MaxLength);
                    result = new PlainText { Text = text };
                }
            }
            return result;
        }

        private void run(IEnumerable<ScoreRule> rules, ScoreFileContext context, RunState state, CancellationToken cancel, int level)
        {
            // A proximity rule does not match on its own: it sets this filter, which limits the
            // next rule that runs a matching engine to the regions around its anchors and is then
            // cleared.
            Func<string, IEnumerable<TextRegion>> proximity = null;
            foreach (var rule in rules)
            {
                // Checked before each rule, so a timeout or caller cancellation stops the run
                // between rules as well as inside engines.
                cancel.ThrowIfCancellationRequested();
                // A rule with a file pattern is skipped unless the name or the original location
                // matches, ignoring case.
                if (!string.IsNullOrEmpty(rule.FileRegexp) && !state.Names.Any(n => Regex.IsMatch(n, rule.FileRegexp, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)))
                    continue;
                // Sizes are compared in whole kilobytes using integer division, and a range that
                // does not parse skips the rule. Example: 2047 bytes counts as 1 KB.
                if (!string.IsNullOrEmpty(rule.SizeRange) && (!rule.SizeRange.RangeParse(0, out int minKb, out int maxKb) || state.Size / 1024 < minKb || state.Size / 1024 > maxKb))
                    continue;
                // Tests the score accumulated so far, so rule order matters: an earlier "+n" can
                // bring a later rule into range. A range that does not parse skips the rule.
                if (!string.IsNullOrEmpty(rule.ScoreRange) && (!rule.ScoreRange.RangeParse(int.MinValue, out int min, out int max) || state.Score < min || state.Score > max))
                    continue;

                var engineId = rule.Engine ?? string.Empty;
                // A rule without an engine always counts as matched and only applies its onMatch
                // actions.
                if (engineId.Length == 0)
                    apply(rule.OnMatch, state);
                else if (engineId.Equals("include", StringComparison.OrdinalIgnoreCase))
                {
                    ReferenceDoc doc = null;
                    try
                    {
                        // Downloads go through the shared DocumentCache, which also receives the
                        // total stopwatch and the rule's hint.
                        doc = DocumentCache.DownloadReference(rule.Value, rule.Hint, _total, 15000, cancel);
                    }
                    catch (Exception e) when (!(e is OperationCanceledException))
                    {
                        // With ReferenceDownloadCritical the failure is rethrown wrapped in
                        // ReferenceDownloadFailedException; otherwise it is logged and the rule's
                        // onError actions apply.
                        if ((state.Options & ScoreCalculationOptions.ReferenceDownloadCritical) != 0)
                            throw new ReferenceDownloadFailedException(rule.Value, e);
                        DebugLog?.WriteLine("include {0} failed: {1}", rule.Value, e.Message);
                        apply(rule.OnError, state);
                    }
                    // Nested rules share the same state and cancellation. Past MaxRecursion levels
                    // a document is still downloaded but its rules do not run, which ends include
                    // cycles.
                    if (doc != null && level < DEMEvaluationContext.MaxRecursion)
                        run(doc.ScoreRules, context, state, cancel, level + 1);
                }
                else
                {
                    // An unknown engine id gives null here, and the check below reports it as an
                    // error, so onError applies.
                    var engine = s_engines.FirstOrDefault(x => x.Id.Equals(engineId, StringComparison.OrdinalIgnoreCase));
                    if (engine is ProximityEngine px)
                    {
                        // The proximity engine only builds a region function from the rule's hint
                        // and value; no actions are applied for this rule.
                        var regions = px.GetContentFunc(this, rule.Hint, rule.Value, cancel);
                        proximity = t => regions(new TextRegion(t));
                        continue;
                    }
                    try
                    {
                        if (engine == null)
                            throw new NotSupportedException("Unknown score engine " + engineId);
                        // A null result is a non-match, and an empty array is a match with no
                        // captures. Captures are requested only when the rule has a category.
                        var matches = engine.Match(context, proximity, rule.Hint, rule.Value, !string.IsNullOrEmpty(rule.Category), cancel);
                        if (matches != null)
                        {
                            apply(rule.OnMatch, state);
                            // Categories may be separated by ';', '|' or ','. Each one gets its
                            // earlier captures joined with this rule's matched originals, without
                            // duplicates. Example: category A holding ["x"] plus matches x and y
                            // gives ["x","y"].
                            foreach (var category in (rule.Category ?? string.Empty).Split(';', '|', ',').Select(x => x.Trim()).Where(x => x.Length > 0))
                            {
                                state.Captures.TryGetValue(category, out var existing);
                                state.Captures[category] = (existing ?? Array.Empty<string>()).Concat(matches.Select(x => x.Original)).Distinct().ToArray();
                            }
                        }
                        else
                            apply(rule.OnNotMatch, state);
                    }
                    catch (Exception e) when (!(e is OperationCanceledException))
                    {
                        // Any engine failure other than cancellation is logged and turned into
                        // onError, so one faulty rule does not end the run.
                        DebugLog?.WriteLine("engine {0} failed: {1}", engineId, e.Message);
                        apply(rule.OnError, state);
                    }
                    // The proximity filter applies to one engine rule only.
                    proximity = null;
                }
                // A "stop" action ends this level. Inside an included document it also ends every
                // including level, because Stop stays set in the shared state and each outer loop
                // checks it after the include returns.
                if (state.Stop)
                    return;
            }
        }

        /// <summary>
        /// Actions run left to right, so "=5;+2" ends at 7. The first form that fits wins: "stop";
        /// a signed integer, which adds, so "+5" changes the score rather than adding a keyword;
        /// "=n", which sets; a leading '-', which removes a keyword; anything else, with any
        /// leading '+' dropped, adds a keyword.
        /// </summary>
        private static void apply(string actions, RunState state)
        {
            foreach (var a in (actions ?? string.Empty).Split(';').Select(x => x.Trim()).Where(x => x.Length > 0))
            {
                Match m;
                if (a.Equals("stop", StringComparison.OrdinalIgnoreCase))
                    state.Stop = true;
                else if ((m = Regex.Match(a, @"^([+-]?\d+)$")).Success)
                    state.Score += int.Parse(m.Groups[1].Value);
                else if ((m = Regex.Match(a, @"^=\s*(-?\d+)$")).Success)
                    state.Score = int.Parse(m.Groups[1].Value);
                else if (a[0] == '-')
                    state.Keywords.Remove(a.Substring(1).Trim());
                else
                    state.Keywords.Add(a.TrimStart('+').Trim());
            }
        }
    }
}
