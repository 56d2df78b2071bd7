/*
 * Holds the data types that message evaluation passes around. ScoreFileList wraps a message's
 * subject and body as single-file in-memory containers and yields them ahead of any attachment
 * files. SimpleWildcard compiles '*'/'?' patterns through
 * StringWildcardMatchClause.WildcardToRegex. LuceneCache builds Lucene analyzers and parsed
 * queries once and reuses them; each of its two dictionaries is guarded by its own lock, so one
 * cache can serve several threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Core;
using Lucene.Net.QueryParsers.Classic;
using Lucene.Net.Search;
using Lucene.Net.Util;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Container;

namespace Obrabex.Sdx.ClientServer.CommonData.Eval
{
    public class ActiveDEMInfoEagerResult
    {
        public ActiveDEMInfo Final;
        public List<ActiveDEMInfo> Suppressed;
        public ActiveDEMInfo SuppressedCombined;
    }

    /// <summary>What recipient expansion must look up before the rules can be evaluated.</summary>
    public class DEMExpansionRequirements
    {
        public bool ExpandedRecipients;
        /// <summary>
        /// Compared with OrdinalIgnoreCase, so group names that differ only in letter case count as
        /// one entry.
        /// </summary>
        public HashSet<string> GroupsRef = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Only the outer keys are compared ignoring case. The inner sets use whatever comparer
        /// their creator gives them.
        /// </summary>
        public Dictionary<string, HashSet<string>> MemberOfRef = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
    }

    public interface IScoreFileList
    {
        /// <summary>The files to score; with includeMessage the subject and body files come first.</summary>
        IEnumerable<IFileNode> GetNodes(bool includeMessage);
        bool HasCalendarBody { get; }
    }

    /// <summary>
    /// The subject and body of a message, as files of their own container, plus the attachments.
    /// </summary>
    public class ScoreFileList : IScoreFileList
    {
        public const string RecipientsFakeName = "$recipients";
        public const string SubjectName = "$subject.txt";
        public const string BodyName = "$body.txt";

        /// <summary>Asking a ScoreCalculator for this node returns its debug log in Captures["log"].</summary>
        public static readonly IFileNode GetLogNode = createNode("$log", new byte[0]);

        /// <summary>
        /// Holds zero, one or two nodes: the subject and the body, each only if it was non-empty,
        /// with the subject always first.
        /// </summary>
        private readonly List<IFileNode> _message = new List<IFileNode>();
        private readonly IContainer _attachments;
        public ScoreFileListOptions Options { get; }

        public ScoreFileList(string subject, string emailBody) : this(subject, emailBody, null, ScoreFileListOptions.None) { }

        public ScoreFileList(string subject, string emailBody, IContainer attachments, ScoreFileListOptions options)
        {
            // A null or empty subject or body adds no node, so GetNodes(true) then starts directly
            // with the next part or with the attachments.
            if (!string.IsNullOrEmpty(subject))
                _message.Add(createNode(SubjectName, Encoding.UTF8.GetBytes(subject)));
            if (!string.IsNullOrEmpty(emailBody))
                _message.Add(createNode(BodyName, Encoding.UTF8.GetBytes(emailBody)));
            _attachments = attachments;
            Options = options;
        }

        /// <summary>
        /// Each node lives in a fresh container of its own and holds the data as one plain-text
        /// stream. LengthUncompressed is the byte count, not the character count: "Grüße" is 5
        /// characters but 7 UTF-8 bytes.
        /// </summary>
        private static IFileNode createNode(string name, byte[] data)
        {
            var file = ContainerFactory.Create().Root.CreateFile(name, false);
            file.AddStream(null, data, AlgorithmId.PlainText);
            file.LengthUncompressed = data.Length;
            return file;
        }

        /// <summary>
        /// Looks only at attachments, never at the subject or body, and re-walks the attachment
        /// tree on every read. A file named "invite.ICS" counts.
        /// </summary>
        public bool HasCalendarBody => GetNodes(false).Any(x => x.Name != null && x.Name.EndsWith(".ics", StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Runs as an iterator, so nothing is read until the caller enumerates, and each
        /// enumeration walks the attachments again.
        /// </summary>
        public IEnumerable<IFileNode> GetNodes(bool includeMessage)
        {
            if (includeMessage)
                foreach (var n in _message)
                    yield return n;
            // A null container or a container without a root yields no attachments instead of
            // throwing.
            if (_attachments?.Root != null)
                foreach (var n in _attachments.Root.EntriesRecursive)
                {
                    // Entries for which ToFile returns null are skipped, so only files are
                    // yielded.
                    var f = n.ToFile();
                    if (f != null)
                        yield return f;
                }
        }
    }

    /// <summary>A '*' and '?' wildcard matched against the whole text.</summary>
    public class SimpleWildcard
    {
        private readonly Regex _regex;

        public SimpleWildcard(string pattern, RegexOptions options)
        {
            // The pattern is anchored at both ends, so it must match the whole text. Options such
            // as IgnoreCase pass straight through to the Regex.
            _regex = new Regex(Search.StringWildcardMatchClause.WildcardToRegex(pattern), options);
        }

        /// <summary>
        /// Null text is matched as the empty string: "*" matches null, while "?" does not.
        /// </summary>
        public bool IsMatch(string text) => _regex.IsMatch(text ?? string.Empty);

        /// <summary>
        /// True if at least one wildcard matches. An empty sequence gives false.
        /// </summary>
        public static bool IsMatch(IEnumerable<SimpleWildcard> wildcards, string text) => wildcards.Any(x => x.IsMatch(text));
    }

    /// <summary>Analyzers and parsed Lucene queries, kept for one evaluation.</summary>
    public class LuceneCache
    {
        private const LuceneVersion Version = LuceneVersion.LUCENE_48;
        private readonly Dictionary<string, Analyzer> _analyzers = new Dictionary<string, Analyzer>();
        private readonly Dictionary<string, Query> _queries = new Dictionary<string, Query>();

        /// <summary>"whitespace" splits on whitespace; "iwhitespace" also lower-cases.</summary>
        public Analyzer GetAnalyzer(string name)
        {
            lock (_analyzers)
            {
                // The first request for a name builds and stores the analyzer. Later calls return
                // that same instance.
                if (!_analyzers.TryGetValue(name, out var a))
                {
                    switch (name)
                    {
                        case "whitespace":
                            a = new WhitespaceAnalyzer(Version);
                            break;
                        case "iwhitespace":
                            a = Analyzer.NewAnonymous((field, reader) =>
                            {
                                var t = new WhitespaceTokenizer(Version, reader);
                                return new TokenStreamComponents(t, new LowerCaseFilter(Version, t));
                            });
                            break;
                        default:
                            // An unknown name throws before anything is stored, so a later call
                            // with the same name throws again.
                            throw new ArgumentException("Unknown analyzer " + name, nameof(name));
                    }
                    _analyzers[name] = a;
                }
                return a;
            }
        }

        public Query ParseQuery(string analyzerName, string query, string[] fields)
        {
            // Fields are joined in the given order, so the same fields in another order get a
            // separate entry. Example key: "iwhitespace|subject,body|foo bar".
            var key = analyzerName + "|" + string.Join(",", fields) + "|" + query;
            lock (_queries)
            {
                if (!_queries.TryGetValue(key, out var q))
                    _queries[key] = q = new MultiFieldQueryParser(Version, fields, GetAnalyzer(analyzerName)).Parse(query);
                return q;
            }
        }
    }
}
