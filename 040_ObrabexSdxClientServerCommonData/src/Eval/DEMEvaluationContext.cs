/*
 * Evaluates rule conditions and actions for one send operation against the message data in
 * DEMSelectionParameters. The constructor flattens that data into a name-to-value dictionary.
 * Evaluate walks a rule's expression tree and sends each clause, by its name prefix, to an
 * integer, string, file-score, recipient, group-membership, template or Lucene test. File scores,
 * counts and similar costly results are computed on first use and cached in the same dictionary,
 * so later rules on the same context reuse them. A matching rule's actions change the supplied
 * elements and the context's tags, requests, messages, labels and recipient captures, which
 * callers then read through the public members. UpdateRequirements is a static pre-pass that lists
 * the groups and memberships a rule will need.
 */
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CommonData.Engines;
using Obrabex.Sdx.ClientServer.CommonData.Engines.Discovery;
using Obrabex.Sdx.ClientServer.CommonData.Linked;
using Obrabex.Sdx.ClientServer.CommonData.Search;
using Obrabex.Sdx.Container;
using Lucene.Net.Analysis;
using Lucene.Net.Index.Memory;
using Lucene.Net.Search;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Obrabex.Sdx.ClientServer.CommonData.Eval
{
	public class DEMEvaluationContext
	{
		/// <summary>
		/// Clause values keyed by clause name. It holds the fixed message fields set in the
		/// constructor, plus lazily cached results such as FileCount, LastBody and the file-score
		/// clauses, which are stored under their full clause name. Actions also overwrite
		/// SelectedId, SelectedType, SecurityLabelId and MessageText here, so later rules see the
		/// new values.
		/// </summary>
		private readonly IDictionary<string, object> _nv;

		/// <summary>
		/// Recipients as given, compared case-insensitively. The expanded set falls back to the
		/// same addresses when no expanded list is supplied.
		/// </summary>
		private readonly HashSet<string> _recipients;
		private readonly HashSet<string> _expandedRecipients;
		/// <summary>
		/// These sets hold at most one address each, so the sender and from addresses can go
		/// through the same recipient operations as the recipient lists.
		/// </summary>
		private readonly HashSet<string> _senderSet;
		private readonly HashSet<string> _fromSet;
		/// <summary>
		/// Maps a recipient category name to the recipients captured by successful recipient
		/// clauses. It is filled in recipientsClause and copied out by GetRecipientCaptures.
		/// </summary>
		private readonly Dictionary<string, HashSet<string>> _recipientCaptures;
		/// <summary>
		/// Score result for each file node id, filled whenever a clause scores files.
		/// ReplaceCaptures reads its capture values from here.
		/// </summary>
		private readonly Dictionary<uint, ScoreResult> _scoreResults = new Dictionary<uint, ScoreResult>();
		/// <summary>
		/// Parsed wildcard lists keyed by the raw wildcard text, so a repeated recipient wildcard
		/// is parsed once per context.
		/// </summary>
		private readonly Dictionary<string, SmtpAddressWildcard[]> _smtpAddressWildcards = new Dictionary<string, SmtpAddressWildcard[]>();
		/// <summary>
		/// Keywords gathered from the scored files. KeywordAny and the Lucene clauses read them.
		/// </summary>
		private readonly HashSet<string> _keywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<string, string> _categoryNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private readonly TemplateExpander _template;
		private readonly LuceneCache _luceneExprCache;
		/// <summary>
		/// Set once every file node has been scored, either by a file-score loop that ran to the
		/// end or by ensureAllScanned. Keyword clauses check it to avoid rescanning.
		/// </summary>
		private bool _allScanned;
		private readonly ScoreCalculationOptions _scoreOptions;
		/// <summary>
		/// Keyed by "address|group". A null value means membership was looked up without a definite
		/// answer. The field itself stays null when no membership data was supplied.
		/// </summary>
		private readonly Dictionary<string, bool?> _isMemberOf;
		/// <summary>
		/// Group name to member addresses. A null array means the members are unknown.
		/// </summary>
		private readonly Dictionary<string, string[]> _groupMembers;

		/// <summary>
		/// Exposed to rules as the EngineVersion integer clause.
		/// </summary>
		public const int EngineVersion = 26;

		public const int MaxRecursion = 3;
		public const string InvalidPasswordKeyword = "$passwordprotected";
		public const string TimeoutKeyword = "$timeout";

		public List<string> TagList { get; set; }
		public RequestTagDetails RequestTag { get; set; }
		public RequestSecurityLabelDetails RequestLabel { get; set; }
		public IScoreFileList FileList { get; }
		public IReadOnlyDictionary<uint, ScoreResult> ScoreResults => _scoreResults;
		public DEMSelectionParameters.GetOriginalLocationCallback OriginalLocationRetriever { get; }
		public IScoreCalculator ScoreCalculator { get; }
		/// <summary>
		/// Named regex groups from successful regular-expression clauses. expandGroups uses them to
		/// fill ${name} placeholders in tag text.
		/// </summary>
		public Dictionary<string, string> Groups { get; }
		/// <summary>
		/// Addresses added by AddRecipients actions, trimmed and without exact duplicates.
		/// </summary>
		public List<string> AddRecipientList { get; }
		/// <summary>
		/// Category text of the last matched rule that set a message, requested a label or
		/// requested a tag.
		/// </summary>
		public string Categories { get; private set; }

		/// <summary>
		/// Returns null both for a missing key and for a value that is not a string.
		/// </summary>
		private string getField(string name) => _nv.TryGetValue(name, out var val) && val is string str ? str : null;
		/// <summary>
		/// Backed by the value dictionary rather than a field. A value set here is therefore seen
		/// by SecurityLabelId clauses, and a SetLabel action shows up when this property is read.
		/// </summary>
		public string SecurityLabelId
		{
			get => getField(nameof(SecurityLabelId));
			set => _nv[nameof(SecurityLabelId)] = value;
		}
		public IReadOnlyCollection<string> Keywords => _keywords;
		public string MessageText => getField(nameof(MessageText));
		public bool HasHashedCategories { get; private set; }
		internal ReferenceDocumentCache DocumentCache { get; private set; }

		/// <summary>
		/// Returns a copy, so callers cannot change the context's category names.
		/// </summary>
		public IReadOnlyDictionary<string, string> GetCategoryNames() =>
			new Dictionary<string, string>(_categoryNames, StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Each set is copied to an array, so callers get a snapshot.
		/// </summary>
		public IEnumerable<KeyValuePair<string, string[]>> GetRecipientCaptures() =>
			_recipientCaptures.Select(x => new KeyValuePair<string, string[]>(x.Key, x.Value.ToArray()));

		/// <summary>
		/// Recipients are loaded before the expanded set because the expanded set may fall back to
		/// them. The From/Sender fallback runs before the address sets and the value dictionary are
		/// filled.
		/// </summary>
		public DEMEvaluationContext(DEMSelectionParameters arg, ActiveDEMElement selectedItem = null)
		{
			if (arg == null)
				throw new ArgumentNullException(nameof(arg));

			_recipients = new HashSet<string>(arg.Recipients ?? Array.Empty<string>(), StringComparer.OrdinalIgnoreCase);
			_expandedRecipients = new HashSet<string>(arg.ExpandedRecipients ?? (IEnumerable<string>)_recipients, StringComparer.OrdinalIgnoreCase);
			_recipientCaptures = new Dictionary<string, HashSet<string>>();
			_template = arg.TemplateExpander;

			var fromRaw = arg.From;
			var senderRaw = arg.Sender;
			if (!string.IsNullOrEmpty(fromRaw) && string.IsNullOrEmpty(senderRaw))
				senderRaw = fromRaw;
			else if (!string.IsNullOrEmpty(senderRaw) && string.IsNullOrEmpty(fromRaw))
				fromRaw = senderRaw;

			_senderSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			_fromSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			if (!string.IsNullOrEmpty(fromRaw))
				_fromSet.Add(fromRaw);
			if (!string.IsNullOrEmpty(senderRaw))
				_senderSet.Add(senderRaw);

			// ContentsSizeKb rounds the byte size up: 0 bytes gives 0, 1 to 1024 bytes give 1, and
			// 1025 bytes give 2. Subject, body and headers get an empty string in place of null,
			// so string clauses never read null for these keys.
			_nv = new Dictionary<string, object>()
			{
				["EngineVersion"] = EngineVersion,
				["SelectedType"] = XmlConversionHelper.ToString(selectedItem?.Mechanism?.Type) ?? string.Empty,
				["SelectedId"] = selectedItem?.Mechanism?.Id ?? string.Empty,
				["ContentsSizeKb"] = (int)((arg.Size + 1023) / 1024),
				["HasRestrictions"] = arg.HasRestrictions ? 1 : 0,
				["Subject"] = Obrabex.Common.Crypto.CryptoUtil.Asciify(arg.Subject) ?? string.Empty,
				["Application"] = (int)arg.Application,
				["Product"] = (int)arg.Product,
				["Body"] = Obrabex.Common.Crypto.CryptoUtil.Asciify(arg.EmailBody) ?? string.Empty,
				["SecurityLabelId"] = arg.SecurityLabelId,
				["EnvironmentFlags"] = arg.EnvironmentFlags,
				["MimeHeaders"] = arg.MimeHeaders ?? string.Empty,
				["MessageText"] = string.Empty,
				["From"] = fromRaw ?? string.Empty,
				["Sender"] = senderRaw ?? string.Empty,
			};

			// Cached scores are always allowed. The ReferenceDownloadCritical environment flag
			// adds the score option of the same name, which FileScoreMax and FileScoreMin pass on.
			_scoreOptions = ScoreCalculationOptions.AllowCached;
			if ((arg.EnvironmentFlags & EnvironmentFlags.ReferenceDownloadCritical) != 0)
				_scoreOptions |= ScoreCalculationOptions.ReferenceDownloadCritical;

			FileList = arg.FileList;
			// With no file list but a subject or body, a ScoreFileList built from them is used, so
			// file clauses still have something to score.
			if (FileList == null && (!string.IsNullOrEmpty(arg.Subject) || !string.IsNullOrEmpty(arg.EmailBody)))
				FileList = new ScoreFileList(arg.Subject, arg.EmailBody);
			OriginalLocationRetriever = arg.GetOriginalLocation;

			ScoreCalculator = arg.ScoreCalculator;

			TagList = new List<string>();
			// Drops repeated tags with the default case-sensitive comparer and keeps first-seen
			// order.
			var tagDedup = new HashSet<string>();
			if (arg.TagList != null)
				foreach (var tag in arg.TagList)
				{
					if (tagDedup.Add(tag))
						TagList.Add(tag);
				}

			Groups = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			if (arg.MemberOf != null)
			{
				// Flattens the membership map's address/group pair key into "address|group"
				// strings. The IsFromMemberOf and IsSenderMemberOf clauses look up keys in that
				// form.
				_isMemberOf = new Dictionary<string, bool?>(StringComparer.OrdinalIgnoreCase);
				foreach (var xx in arg.MemberOf)
					_isMemberOf[string.Concat(xx.Key.Key, "|", xx.Key.Value)] = xx.Value;
			}
			_groupMembers = arg.GroupMembers;

			RequestTag = null;
			RequestLabel = null;

			AddRecipientList = new List<string>();
			_luceneExprCache = new LuceneCache();

			// Shares the calculator's document cache when the calculator is the concrete
			// ScoreCalculator type. Otherwise the context creates its own cache.
			DocumentCache = ScoreCalculator is ScoreCalculator sc ? sc.DocumentCache : new ReferenceDocumentCache();
		}

		/// <summary>
		/// Tests the rule's condition, where an absent condition counts as true. On a match it
		/// applies the per-element actions to each element that passes the filters, then the
		/// context-wide actions. conditionResult reports whether the condition held, even if no
		/// element passed the filters. The return value is false only when a matched rule carries
		/// Stop.
		/// </summary>
		public bool Evaluate(DEMRule r, ActiveDEMInfo ad, CancellationToken cancel, out bool conditionResult)
		{
			conditionResult = false;

			if (r.Rule == null || evaluate(r.Rule, _nv, ad, cancel))
			{
				conditionResult = true;

				for (int i = 0; i < ad.Count; i++)
				{
					// An IdPattern or IdPatternNot that is not a valid regular expression throws
					// here. The catch then skips the element rather than failing the rule.
					try
					{
						if (!string.IsNullOrEmpty(r.IdPattern) &&
							!Regex.IsMatch(ad[i].Mechanism.Id, r.IdPattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant))
						{
							continue;
						}
						if (!string.IsNullOrEmpty(r.IdPatternNot) &&
							Regex.IsMatch(ad[i].Mechanism.Id, r.IdPatternNot, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant))
						{
							continue;
						}
					}
					catch
					{
						continue;
					}

					// DEMType.None switches either type filter off.
					if (r.TypeMatch != DEMType.None && ad[i].Mechanism.Type != r.TypeMatch)
						continue;
					if (r.TypeMatchNot != DEMType.None && ad[i].Mechanism.Type == r.TypeMatchNot)
						continue;

					// Several action flags can be set at once. They apply in this order, so a
					// later flag wins where two touch the same value, such as Enable after
					// Disable.
					if ((r.Action & DEMRuleAction.Disable) == DEMRuleAction.Disable)
						ad[i].Enabled = false;
					if ((r.Action & DEMRuleAction.Enable) == DEMRuleAction.Enable)
						ad[i].Enabled = true;
					if ((r.Action & DEMRuleAction.Recommend) == DEMRuleAction.Recommend)
						ad[i].Recommended = true;
					if ((r.Action & DEMRuleAction.ClearRecommend) == DEMRuleAction.ClearRecommend)
						ad[i].Recommended = false;
					if ((r.Action & DEMRuleAction.SetTooltip) == DEMRuleAction.SetTooltip)
						ad[i].Mechanism.Tooltip = r.TooltipText;
					if ((r.Action & DEMRuleAction.SetDescription) == DEMRuleAction.SetDescription)
						ad[i].Mechanism.Description = r.DescriptionText;
					if ((r.Action & DEMRuleAction.SkipWizard) == DEMRuleAction.SkipWizard)
						ad.SkipId = ad[i].Mechanism.Id;
					// Select leaves only this element selected and writes its id and type into the
					// value dictionary. Later rules that test SelectedId or SelectedType then see
					// the new choice.
					if ((r.Action & DEMRuleAction.Select) == DEMRuleAction.Select)
					{
						foreach (var xx in ad)
							xx.Selected = false;
						ad[i].Selected = true;
						_nv["SelectedId"] = ad[i].Mechanism.Id;
						_nv["SelectedType"] = XmlConversionHelper.ToString(ad[i].Mechanism.Type);
					}
					// Hide runs after the other actions for this element. Stepping i back keeps
					// the loop from skipping the element that moves into this slot.
					if ((r.Action & DEMRuleAction.Hide) == DEMRuleAction.Hide)
					{
						ad.RemoveAt(i);
						i--;
					}
				}

				if ((r.Action & DEMRuleAction.SetLabel) == DEMRuleAction.SetLabel)
					_nv["SecurityLabelId"] = r.SecurityLabelId;

				// The wildcard becomes one regular expression, and every matching tag is removed.
				// A null wildcard becomes an empty pattern.
				if ((r.Action & DEMRuleAction.DeleteTag) == DEMRuleAction.DeleteTag)
				{
					var re = new Regex(StringWildcardMatchClause.WildcardToRegex(r.DeleteTagWildcard ?? string.Empty), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
					TagList.RemoveAll(x => re.IsMatch(x));
				}
				// The text has the form tag, an optional "=default" or ":default", then
				// "|question", an optional "|hint" and an optional "|regex". For example,
				// "Dept=HR|Which department?|Pick one|^[A-Z]+$" gives tag Dept, default HR, that
				// question and hint, and pattern ^[A-Z]+$. Text without a question part does not
				// match and clears RequestTag.
				if ((r.Action & DEMRuleAction.RequestTag) == DEMRuleAction.RequestTag)
				{
					var m = Regex.Match(r.RequestTagText ?? string.Empty, @"^(?<tag>[^|=:]+)([=:](?'default'[^|]*))?(\|(?<question>[^|]*)(\|(?<hint>[^|]*))?(\|(?<regex>.*))?)$");
					if (m.Success)
					{
						var t = new RequestTagDetails()
						{
							TagName = expandGroups(m.Groups["tag"].Value),
							Question = expandGroups(m.Groups["question"].Value) ?? string.Empty,
							DefaultAnswer = expandGroups(m.Groups["default"].Value),
							ValidationPattern = m.Groups["regex"].Value,
							Hint = expandGroups(m.Groups["hint"].Value),
							Options = r.RequestTagOptions
						};
						// Carriage returns are dropped, line feeds become the platform newline,
						// and the escaped "\r\n" sequence becomes a line feed. The text before the
						// first line feed is then split off as the title.
						t.Question = t.Question.Replace("\r", "").Replace("\n", Environment.NewLine).Replace("\\r\\n", "\n").MarkdownTrim();

						var hasMark = t.Question.HasMarkdownMark();
						var lines = t.Question.Split(new char[] { '\n' }, 2);
						if (lines.Length == 2)
						{
							t.Title = lines[0].MarkdownTrim();
							t.Question = lines[1].MarkdownTrim();
						}
						// When either the question or the tag name carries the markdown mark, the
						// title, question and hint are all marked.
						if (hasMark || t.TagName.HasMarkdownMark())
						{
							t.Title = t.Title.AddMarkdownMark();
							t.Question = t.Question.AddMarkdownMark();
							t.Hint = t.Hint.AddMarkdownMark();
						}

						RequestTag = t;
					}
					else
						RequestTag = null;
				}
				// Whitespace, commas and semicolons become underscores. A tag that starts with "@"
				// is also added without it, so "@Project X" adds both "@Project_X" and
				// "Project_X".
				if ((r.Action & DEMRuleAction.SetTag) == DEMRuleAction.SetTag)
				{
					var tagValue = expandGroups(r.SetTagText);
					tagValue = Regex.Replace(tagValue, "[\\s,;]", "_");

					if (!TagList.Contains(tagValue))
						TagList.Add(tagValue);
					if (tagValue.StartsWith("@", StringComparison.Ordinal) && !TagList.Contains(tagValue.Substring(1)))
						TagList.Add(tagValue.Substring(1));
				}
				if ((r.Action & DEMRuleAction.SetMessage) == DEMRuleAction.SetMessage)
					_nv["MessageText"] = r.MessageText;
				if ((r.Action & DEMRuleAction.AddRecipients) == DEMRuleAction.AddRecipients)
				{
					// Addresses are split on ';' and ',', trimmed, and each added once. The
					// duplicate check is case-sensitive.
					var dest = AddRecipientList;
					if (!string.IsNullOrEmpty(r.RecipientAddresses))
					{
						foreach (var addr in r.RecipientAddresses.Split(";,".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
						{
							var tidy = addr.Trim();
							if (!dest.Contains(tidy))
								dest.Add(tidy);
						}
					}
				}
				if ((r.Action & DEMRuleAction.RequestLabel) == DEMRuleAction.RequestLabel)
				{
					if (string.IsNullOrEmpty(r.RequestLabelText))
						RequestLabel = null;
					else
					{
						// The text is "ids|title|subtitle", with ids separated by ',' or ';'. The
						// first id marked with '*' becomes the selected one, and the star is
						// stripped from every id. For example, "A,*B,*C|Choose|More" gives ids A,
						// B and C with SelectedIndex 1.
						var parts = r.RequestLabelText.Split('|');
						RequestLabel = new RequestSecurityLabelDetails
						{
							SecurityLabelIds = parts[0].Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries),
							SelectedIndex = -1,
							Title = parts.Length > 1 ? parts[1].MarkdownTrim() : null,
							Subtitle = parts.Length > 2 ? parts[2].MarkdownTrim() : null,
						};

						for (int j = 0; j < RequestLabel.SecurityLabelIds.Length; j++)
						{
							if (RequestLabel.SecurityLabelIds[j].StartsWith("*"))
							{
								if (RequestLabel.SelectedIndex == -1)
									RequestLabel.SelectedIndex = j;
								RequestLabel.SecurityLabelIds[j] = RequestLabel.SecurityLabelIds[j].Substring(1);
							}
						}

						if (RequestLabel.Title.HasMarkdownMark() || r.RequestLabelText.HasMarkdownMark())
						{
							RequestLabel.Title = RequestLabel.Title.AddMarkdownMark();
							RequestLabel.Subtitle = RequestLabel.Subtitle.AddMarkdownMark();
						}
					}
				}

				// Categories changes only with one of these three actions, so a matched rule
				// without them keeps the previous value.
				if ((r.Action & DEMRuleAction.SetMessage) == DEMRuleAction.SetMessage ||
					(r.Action & DEMRuleAction.RequestLabel) == DEMRuleAction.RequestLabel ||
					(r.Action & DEMRuleAction.RequestTag) == DEMRuleAction.RequestTag)
				{
					Categories = r.Categories;
				}

				// An empty value removes a category name and a non-empty one sets it. Entries with
				// no category are ignored.
				if (r.CategoryNames != null)
					foreach (var cat in r.CategoryNames)
					{
						if (!string.IsNullOrEmpty(cat.Category))
						{
							if (string.IsNullOrEmpty(cat.Value))
								_categoryNames.Remove(cat.Category);
							else
								_categoryNames[cat.Category] = cat.Value;
						}
					}

				// Stop returns false only after all of the rule's actions have been applied.
				if ((r.Action & DEMRuleAction.Stop) == DEMRuleAction.Stop)
					return false;
			}

			return true;
		}

		/// <summary>
		/// Replaces each ${name} with the matching entry in Groups and leaves unknown names as
		/// written. For example, with Groups["dept"] = "HR", "Tag ${dept}" becomes "Tag HR". Null
		/// text yields an empty string.
		/// </summary>
		private string expandGroups(string text)
		{
			var lm = Groups;
			return Regex.Replace(text ?? string.Empty, @"\$\{(.*?)\}", m => lm.TryGetValue(m.Groups[1].Value, out var g) ? g : m.Value);
		}

		/// <summary>
		/// Or returns true at its first true child, and And returns false at its first false one.
		/// Not returns the negation of its first child only. When the loop ends, only And yields
		/// true, so an empty And is true and an empty Or or Not is false. Cancellation is checked
		/// before each child.
		/// </summary>
		private bool evaluate(Expression e, IDictionary<string, object> nv, IEnumerable<ActiveDEMElement> elements, CancellationToken cancel)
		{
			foreach (var se in e.Data)
			{
				cancel.ThrowIfCancellationRequested();

				var result = se is Expression exp ? evaluate(exp, nv, elements, cancel) : evaluate((Clause)se, nv, elements, cancel);
				if (result && e.Operator == Operator.Or)
					return true;
				if (!result && e.Operator == Operator.And)
					return false;
				if (e.Operator == Operator.Not)
					return !result;
			}

			return e.Operator == Operator.And;
		}

		/// <summary>
		/// Splits at the first colon and keeps the colon on the prefix, so the prefix matches case
		/// labels such as "IsGroup:". For example, "IsGroup:{Sales}" gives "IsGroup:" and
		/// "{Sales}". A name with no colon is returned whole with an empty suffix.
		/// </summary>
		private static void splitClauseName(string name, out string prefix, out string suffix)
		{
			prefix = name ?? string.Empty;
			suffix = string.Empty;
			int colon = prefix.IndexOf(':');
			if (colon >= 0)
			{
				suffix = prefix.Substring(colon + 1);
				prefix = prefix.Substring(0, colon + 1);
			}
		}

		/// <summary>
		/// Dispatches on the prefix. Case order in a C# switch does not affect matching, so the
		/// labels placed after default are still reached.
		/// </summary>
		private bool evaluate(Clause c, IDictionary<string, object> nv, IEnumerable<ActiveDEMElement> elements, CancellationToken cancel)
		{
			splitClauseName(c.Name, out string name, out string arg);
			switch (name)
			{
				case "HasRestrictions":
				case "ContentsSizeKb":
				case "Application":
				case "Product":
				case "EnvironmentFlags":
				case "EngineVersion":
					return processIntClause(c, nv[name]);
				// Counts the nodes once and caches the count under FileCount. A missing file list
				// counts as 0.
				case "FileCount":
					if (!nv.ContainsKey("FileCount"))
					{
						int fileCount = 0;
						if (FileList != null)
							foreach (var _ in FileList.GetNodes(false))
								fileCount++;
						nv[name] = fileCount;
					}
					return processIntClause(c, nv[name]);
				// Folds all file scores into a maximum or minimum and caches it. With no files or
				// no calculator the cached value is -1. For example, scores 20, 70 and 45 give 70
				// for FileScoreMax and 20 for FileScoreMin. Each score also feeds the keywords,
				// the score results and the hashed-category flag.
				case "FileScoreMax":
				case "FileScoreMin":
					if (!nv.ContainsKey(name))
					{
						int? score = null;
						if (FileList != null && ScoreCalculator != null)
						{
							foreach (var fileNode in FileList.GetNodes(true))
							{
								cancel.ThrowIfCancellationRequested();

								var fileScore = ScoreCalculator.GetScore(fileNode, _scoreOptions, cancel);
								if (!score.HasValue)
									score = fileScore.Score;
								else if (name == "FileScoreMax")
									score = Math.Max(score.Value, fileScore.Score);
								else
									score = Math.Min(score.Value, fileScore.Score);

								_keywords.UnionWith(fileScore.Keywords);
								_scoreResults[fileNode.NodeId] = fileScore;
								if (fileScore.Captures?.Any(x => x.Key.StartsWith("#")) ?? false)
									HasHashedCategories = true;

								// This loop scores every node, so the keyword clauses need no
								// further scan afterwards.
								_allScanned = true;
							}
						}
						nv[c.Name] = score ?? -1;
					}
					return processIntClause(c, nv[name]);
				// Both forms return false when there are no files. Any returns true at the first
				// matching name, and All returns false at the first mismatch. Nodes that are not
				// files are skipped but still count as present. The Origin forms test the name
				// returned by OriginalLocationRetriever and fall back to the file's own name if it
				// throws.
				case "FileAll":
				case "FileAny":
				case "OriginAll":
				case "OriginAny":
					{
						var allMatch = name == "FileAll" || name == "OriginAll";
						var useOriginal = name == "OriginAny" || name == "OriginAll";
						DEMSelectionParameters.GetOriginalLocationCallback retriever = null;
						if (useOriginal)
							retriever = OriginalLocationRetriever;

						var foundAny = false;
						if (FileList != null)
						{
							foreach (var fileNode in FileList.GetNodes(false))
							{
								cancel.ThrowIfCancellationRequested();

								foundAny = true;
								var file = fileNode.ToFile();
								if (file != null)
								{
									var fileName = file.Name;
									if (useOriginal && retriever != null)
									{
										try
										{
											fileName = retriever(file);
										}
										catch
										{
											fileName = file.Name;
										}
									}
									var fileNameMatched = processStringClause(c, fileName);
									if (fileNameMatched && !allMatch)
										return true;
									if (!fileNameMatched & allMatch)
										return false;
								}
							}
						}
						return allMatch & foundAny;
					}
				// All of these names except LastBody are set in the constructor or by actions.
				// LastBody is computed on first use in evaluateString.
				case "LastBody":
				case nameof(SecurityLabelId):
				case nameof(MessageText):
				case "MimeHeaders":
				case "Subject":
				case "SelectedType":
				case "SelectedId":
				case "From":
				case "Body":
					return evaluateString(c, name, nv);
				// A single tag or gathered keyword that matches the string clause makes the clause
				// true. KeywordAny first makes sure every file has been scored.
				case "TagAny":
					return TagList.Any(e => processStringClause(c, e ?? string.Empty));
				case "KeywordAny":
					ensureAllScanned(cancel);
					return _keywords.Any(e => processStringClause(c, e ?? string.Empty));
				// Uses the From address for IsFromMemberOf and the Sender address for
				// IsSenderMemberOf, falling back to the other when it is empty.
				case "IsFromMemberOf:":
				case "IsSenderMemberOf:":
					var addr = name == "IsFromMemberOf:" ? (string)_nv["From"] : (string)_nv["Sender"];
					if (string.IsNullOrEmpty(addr))
						addr = name == "IsSenderMemberOf:" ? (string)_nv["From"] : (string)_nv["Sender"];

					if (string.IsNullOrEmpty(addr))
						return processIntClause(c, -2); // no sender entity exists
					else if (_isMemberOf == null)
						return processIntClause(c, -3); // no store exists
					else
					{
						// was the client able to determine membership?
						var key = addr + "|" + arg;
						if (!_isMemberOf.TryGetValue(key, out var group))
							return processIntClause(c, -4); // no key, no value at all
						else if (group == null)
							return processIntClause(c, -1); // null value, unknown status
						else
							return processIntClause(c, group.Value ? 1 : 0); // value is set, membership known or not
					}
				// Only checks whether the group's member list is known; no address is tested
				// against it here. Braces around the group name are stripped before the lookup.
				case "IsGroup:":
					if (string.IsNullOrEmpty(arg))
						return processIntClause(c, -2); // no group name, should be impossible, but make clear
					else if (_groupMembers == null)
						return processIntClause(c, -3); // no active directory server, no group member evaluation whatsoever
					else
					{
						// was the server able to determine membership?
						if (!_groupMembers.TryGetValue(arg.Trim('{', '}'), out var mem))
							return processIntClause(c, -4); // no key, no value at all
						else if (mem == null)
							return processIntClause(c, -1); // null value, unknown status, possibly lookup failed
						else
							return processIntClause(c, 1); // value is set, membership known
					}
				default:
					// A name containing "[[" is expanded by the template expander, and the result
					// is compared as a string. With no expander the value is empty.
					if (c.Name.Contains("[["))
					{
						var val = _template?.Expand(c.Name) ?? string.Empty;
						return processStringClause(c, val);
					}
					else
					{
						// Other names are recipient clauses. The prefix picks the address set, a
						// "Count" suffix compares its size, "Domain" anywhere in the name compares
						// domains, and the ending picks the operation. For example,
						// "RecipientAnyOut:" tests Recipients with AnyOut. Unknown names evaluate
						// to false.
						var recipients = getRecipients(name);
						if (recipients != null)
						{
							if (name.EndsWith("Count", StringComparison.Ordinal))
								return processIntClause(c, recipients.Count);

							var operation = getRecipientOperation(name);
							var domain = name.Contains("Domain");
							if (operation != null)
								return recipientsClause(c, recipients, arg, operation.Value, domain, cancel);
						}
					}
					return false;
				case "Lucene:":
				case "LuceneI:":
					{
						// Builds a one-document in-memory Lucene index with a "tag" field and a
						// "keyword" field. Each field starts with the token ANY and holds each
						// entry cut at its first ':' or '=', so tag "Class=Secret" is indexed as
						// "Class". A hit gives 1, while no hit or an empty argument gives 0.
						// LuceneI: picks the analyzer cached as "iwhitespace".
						var any = false;
						if (!string.IsNullOrEmpty(arg))
						{
							var analyserName = c.Name.StartsWith("LuceneI:", StringComparison.Ordinal) ? "iwhitespace" : "whitespace";
							var analyzer = _luceneExprCache.GetAnalyzer(analyserName);

							var idx = new MemoryIndex(true);
							idx.AddField("tag", "ANY " + string.Join(" ", TagList.Select(x => x.Split(':', '=').First()).ToArray()), analyzer);
							ensureAllScanned(cancel);
							idx.AddField("keyword", "ANY " + string.Join(" ", _keywords.Select(x => x.Split(':', '=').First()).ToArray()), analyzer);

							var MemSearcher = idx.CreateSearcher();
							var query = _luceneExprCache.ParseQuery(analyserName, arg, new[] { "tag", "keyword" });
							if (MemSearcher.Search(query, 1).TotalHits > 0)
								any = true;
						}
						return processIntClause(c, any ? 1 : 0);
					}
				// processFileScore handles all of these and caches its result under the full
				// clause name.
				case "FileCountScore:":			// int
				case "FileAllKeywords:":		// bool
				case "FileAnyKeywords:":		// bool
				case "FileAllScore:":			// bool
				case "FileAnyScore:":			// bool
				case "FileAllCategories:":		// bool
				case "FileAnyCategories:":		// bool
				case "FileCountKeywords:":		// int
				case "FileCountCategories:":	// int
					return processFileScore(c, cancel);
				case "IsTemplate:":
					// Compares 1 when the template expander has the named key, otherwise 0,
					// including when there is no expander.
					return processIntClause(c, _template?.ContainsKey(arg) ?? false ? 1 : 0);
				case "Template:":
					{
						string val = null;
						// A missing key or expander leaves val null, which the string clause
						// treats as empty.
						_template?.TryGetValue(arg, out val);
						return processStringClause(c, val);
					}
				case "IsVisibleType:":
					// An argument that is not a DEMType name, matched case-sensitively, throws,
					// and the clause then compares 0.
					try
					{
						var type = (DEMType)Enum.Parse(typeof(DEMType), arg, false);
						int found = 0;
						if (elements != null)
							foreach (var x in elements)
								if (x.Mechanism.Type == type)
									found = 1;
						return processIntClause(c, found);
					}
					catch
					{
						return processIntClause(c, 0);
					}
				case "IsEnabledType:":
					try
					{
						var type = (DEMType)Enum.Parse(typeof(DEMType), arg, false);
						int found = 0;
						if (elements != null)
							foreach (var x in elements)
								if (x.Mechanism.Type == type && x.Enabled)
									found = 1;
						return processIntClause(c, found);
					}
					catch
					{
						return processIntClause(c, 0);
					}
				// Ids are compared with ordinal case-sensitive equality. A null element list gives
				// 0.
				case "IsVisibleId:":
					{
						var id = arg;
						int found = 0;
						if (elements != null)
							foreach (var x in elements)
								if (x.Mechanism.Id == id)
									found = 1;
						return processIntClause(c, found);
					}
				case "IsEnabledId:":
					{
						var id = arg;
						int found = 0;
						if (elements != null)
							foreach (var x in elements)
								if (x.Mechanism.Id == id && x.Enabled)
									found = 1;
						return processIntClause(c, found);
					}
			}
		}

		/// <summary>
		/// Computes LastBody from Body with RegexEngine.LastBody on first use, because it is the
		/// only name here missing from the initial dictionary. For Body, a marker line is appended
		/// when the file list reports a calendar body, so string clauses can match that marker.
		/// </summary>
		private bool evaluateString(Clause c, string name, IDictionary<string, object> nv)
		{
			if (!nv.ContainsKey(name))
				nv[name] = RegexEngine.LastBody(new TextRegion((string)nv["Body"] ?? string.Empty)).ToString();

			var s = (string)nv[name] ?? string.Empty;
			if (name == "Body")
			{
				if (FileList?.HasCalendarBody ?? false)
					s += "\n--@ICSBody@--\n";
			}

			return processStringClause(c, s);
		}

		/// <summary>
		/// Returns null for null text. Capture names compare case-insensitively, and values that
		/// the convertor turns into null or empty are dropped.
		/// </summary>
		public string ReplaceCaptures(string text, string separator, Func<string, string> convertor = null)
		{
			if (text == null)
				return null;

			// Expands "<<name>>" or "<<name:sep>>" into all captured values for that name, taken
			// across the scored files. For example, with captures a and b, "<<id:+>>" becomes
			// "a+b". The lazy ".*?" keeps two markers on one line apart as separate capture names.
			return Regex.Replace(text, @"\<\<(.*?)\>\>", op =>
			{
				var capture = op.Groups[1].Value;
				var sep = separator;
				int idx = capture.IndexOf(':');
				if (idx > -1)
				{
					sep = capture.Substring(idx + 1);
					capture = capture.Substring(0, idx);
				}

				// Values are collected across all stored score results, so a name captured in two
				// files contributes the values from both.
				var vals = new List<string>();
				foreach (var x in _scoreResults.Values)
				{
					if (x.Captures != null)
						foreach (var y in x.Captures)
						{
							if (string.Equals(y.Key, capture, StringComparison.OrdinalIgnoreCase) && y.Value != null)
								foreach (var z in y.Value)
								{
									var t = convertor != null ? convertor(z) : z;
									if (!string.IsNullOrEmpty(t))
										vals.Add(t);
								}
						}
				}

				return string.Join(sep, vals);
			});
		}

		/// <summary>
		/// Evaluates the file-score clause families once per full clause name and caches the
		/// integer result. Any forms give 1 at the first matching file, Count forms count the
		/// matching files, and All forms start at 1 and drop to 0 at the first mismatch. With no
		/// files every form gives 0. For example, FileCountScore over three files with two in range
		/// gives 2.
		/// </summary>
		private bool processFileScore(Clause c, CancellationToken cancel)
		{
			if (!_nv.ContainsKey(c.Name))
			{
				var anyScore = c.Name.StartsWith("FileAnyScore:", StringComparison.Ordinal)
					|| c.Name.StartsWith("FileAnyCategories:", StringComparison.Ordinal)
					|| c.Name.StartsWith("FileAnyKeywords:", StringComparison.Ordinal);
				var counter = c.Name.StartsWith("FileCountScore:", StringComparison.Ordinal)
					|| c.Name.StartsWith("FileCountCategories:", StringComparison.Ordinal)
					|| c.Name.StartsWith("FileCountKeywords:", StringComparison.Ordinal);
				var allScore = !anyScore && !counter;

				var sc = ScoreCalculator;
				var fl = FileList;
				var i = c.Name.IndexOf(':');
				// Without a calculator or file list the clause is false, and nothing is cached.
				if (sc == null || fl == null)
					return false;

				cancel.ThrowIfCancellationRequested();

				// test for the scoring or categories option
				Predicate<ScoreResult> testScore;
				if (c.Name.StartsWith("FileAnyScore:", StringComparison.Ordinal) ||
					c.Name.StartsWith("FileCountScore:", StringComparison.Ordinal) ||
					c.Name.StartsWith("FileAllScore:", StringComparison.Ordinal))
				{
					// An argument that RangeParse cannot read makes the clause false without
					// caching.
					if (!ParseHelper.RangeParse(c.Name.Substring(i + 1), int.MinValue, out int min, out int max))
						return false;
					testScore = fileScore => min <= fileScore.Score && fileScore.Score <= max;
				}
				else if (
					c.Name.StartsWith("FileAnyKeywords:", StringComparison.Ordinal) ||
					c.Name.StartsWith("FileCountKeywords:", StringComparison.Ordinal) ||
					c.Name.StartsWith("FileAllKeywords:", StringComparison.Ordinal))
				{
					// The argument is a boolean expression for ParseHelper.EvalBoolean. Each term
					// is looked up in the file's keywords, or, when it contains '?' or '*',
					// matched as a case-insensitive wildcard that is compiled once per term.
					var expr = c.Name.Substring(i + 1);
					var wildcards = new Dictionary<string, SimpleWildcard[]>();
					testScore = fileScore => ParseHelper.EvalBoolean(expr, keyword =>
					{
						if (keyword.Contains('?') || keyword.Contains('*'))
						{
							if (!wildcards.TryGetValue(keyword, out SimpleWildcard[] w))
								wildcards[keyword] = w = new[] { new SimpleWildcard(keyword, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant) };
							return fileScore.Keywords.Any(x => SimpleWildcard.IsMatch(w, x));
						}
						return fileScore.Keywords.Contains(keyword);
					});
				}
				else
				{
					// Works the same way as keywords, but terms are tested against the keys of the
					// file's captures. A file with no captures matches nothing.
					var expr = c.Name.Substring(i + 1);
					var wildcards = new Dictionary<string, SimpleWildcard[]>();
					testScore = fileScore => ParseHelper.EvalBoolean(expr, category =>
					{
						if (category.Contains('?') || category.Contains('*'))
						{
							if (!wildcards.TryGetValue(category, out SimpleWildcard[] w))
								wildcards[category] = w = new[] { new SimpleWildcard(category, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant) };
							return fileScore.Captures?.Any(x => SimpleWildcard.IsMatch(w, x.Key)) ?? false;
						}
						return fileScore.Captures?.ContainsKey(category) ?? false;
					});
				}

				int res = 0;		// what result would we return for this clause
				bool first = true;	// is this the first file we've got, i.e. set default result
				// Stays true only when the loop visits every node. An early break for Any or All
				// leaves the shared scanned flag as it was.
				bool allScanned = true;	// initial assumption, we'll revise this later if original assumption is incorrect

				foreach (var node in fl.GetNodes(true))
				{
					cancel.ThrowIfCancellationRequested();

					if (allScore & first)	// all == true, 0 for no files
						res = 1;
					first = false;

					// Every visited file's keywords and result are recorded, even when the loop
					// stops early.
					var fileScore = sc.GetScore(node, ScoreCalculationOptions.AllowCached, cancel);
					_keywords.UnionWith(fileScore.Keywords);
					_scoreResults[node.NodeId] = fileScore;
					if (fileScore.Captures?.Any(x => x.Key.StartsWith("#")) ?? false)
						HasHashedCategories = true;

					bool matched = testScore(fileScore);
					if (anyScore)
					{
						if (!matched)
							continue;	// this item has a bad score, keep scanning for another whilst score is false

						// found a file with a good enough score, stash 1 for any/true and exit
						res = 1;
						allScanned = false;
						break;
					}
					else if (counter)
					{
						// count every file with a good enough score and continue
						if (matched)
							res++;
					}
					else
					{
						if (!matched)
						{
							// default is true and this means any file with
							// a bad score is all over, set result to false and exit
							res = 0;
							allScanned = false;
							break;
						}
					}
				}

				if (!_allScanned & allScanned)
					_allScanned = true;
				_nv[c.Name] = res;
			}
			return processIntClause(c, _nv[c.Name]);
		}

		/// <summary>
		/// Converts the value to int, truncating longs, then tests it against whichever integer
		/// clause type c is. Ranges include both ends. For example, a bitmask clause with mask 4
		/// and value 4 is true for input 6. Any other clause type gives false.
		/// </summary>
		private static bool processIntClause(Clause c, object p)
		{
			int input;
			if (p is long pl)
				input = (int)pl;
			else
				input = (int)Convert.ToInt64(p, System.Globalization.CultureInfo.InvariantCulture);

			if (c is IntMatchClause simple)
				return input == simple.Value;

			if (c is IntRangeClause range)
				return input <= range.NotAfter && input >= range.NotBefore;

			if (c is LongMatchClause sl)
				return input == sl.Value;

			if (c is LongRangeClause rl)
				return input <= rl.NotAfter && input >= rl.NotBefore;

			if (c is IntBitmaskClause mask)
				return ((input & mask.Mask) == mask.Value);

			if (c is LongBitmaskClause maskl)
				return ((input & maskl.Mask) == maskl.Value);

			return false;
		}

		/// <summary>
		/// A null wildcard is parsed and cached as the empty string.
		/// </summary>
		private SmtpAddressWildcard[] getSmtpAddressWildcard(string wildcard)
		{
			wildcard = wildcard ?? string.Empty;
			if (!_smtpAddressWildcards.TryGetValue(wildcard, out var result))
				_smtpAddressWildcards[wildcard] = result = SmtpAddressWildcard.ParseList(wildcard);
			return result;
		}

		/// <summary>
		/// Matches and ranges compare with invariant culture, ignoring case, and wildcards are
		/// turned into a regular expression. A regular-expression clause that matches copies every
		/// group name, including the whole-match group "0", into Groups for later ${name}
		/// expansion. Null input counts as empty.
		/// </summary>
		private bool processStringClause(Clause c, string input)
		{
			input = input ?? string.Empty;
			bool result = false;

			if (c is StringMatchClause simple)
				result = string.Compare(input, simple.Value, StringComparison.InvariantCultureIgnoreCase) == 0;
			else if (c is StringRangeClause range)
				result = string.Compare(input, range.NotBefore, StringComparison.InvariantCultureIgnoreCase) >= 0
					&& string.Compare(input, range.NotAfter, StringComparison.InvariantCultureIgnoreCase) <= 0;
			else if (c is StringWildcardMatchClause wildcard)
				result = Regex.IsMatch(input, StringWildcardMatchClause.WildcardToRegex(wildcard.Value), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
			else if (c is StringRegexpMatchClause regex)
			{
				var r1 = new Regex(regex.Value, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
				var m1 = r1.Match(input);
				result = m1.Success;
				if (result)
				{
					foreach (var n in r1.GetGroupNames())
						Groups[n] = m1.Groups[n].Value ?? string.Empty;
				}
			}
			return result;
		}

		/// <summary>
		/// Walks a rule's condition tree before evaluation and records in req what it needs:
		/// expanded recipients, group member lists and address-to-group membership checks.
		/// Expressions nested 20 or more levels down are not walked.
		/// </summary>
		public static void UpdateRequirements(DEMExpansionRequirements req, DEMRule rule, string fromAddress, string senderAddress)
		{
			if (rule?.Rule != null)
				updateRequirements(req, rule.Rule, fromAddress, senderAddress, 0);
		}

		private static void updateRequirements(DEMExpansionRequirements req, Subexpression s, string fromAddress, string senderAddress, int level)
		{
			if (s is Expression exp && level < 20)
			{
				foreach (var se in exp.Data)
					updateRequirements(req, se, fromAddress, senderAddress, level + 1);
			}
			else if (s is Clause c)
			{
				splitClauseName(c.Name, out string name, out string arg);

				// IsGroup: adds its argument to GroupsRef. IsFromMemberOf needs the from address,
				// while IsSenderMemberOf uses the sender address and falls back to from.
				string requireMemberOf = null;

				bool expanded;
				// Recipient and Expanded clauses name groups either as expanding wildcard entries
				// or as {group} tokens in a match list. Both kinds are added to GroupsRef.
				if ((expanded = name.StartsWith("Expanded", StringComparison.Ordinal)) || name.StartsWith("Recipient", StringComparison.Ordinal))
				{
					if (expanded)
						req.ExpandedRecipients = true;

					if (c is StringWildcardMatchClause wildcard)
					{
						foreach (var xx in SmtpAddressWildcard.ParseList(wildcard.Value).Where(x => x.IsExpand))
							req.GroupsRef.Add(xx.Text);
					}
					else if (c is StringMatchClause sm)
					{
						splitRecipientMatch(sm.Value, out var groups, out var _);
						req.GroupsRef.UnionWith(groups);
					}
				}
				else if (name.StartsWith("IsGroup:", StringComparison.Ordinal))
					req.GroupsRef.Add(arg);
				else if (c.Name.StartsWith("IsFromMemberOf:", StringComparison.Ordinal) && !string.IsNullOrEmpty(fromAddress))
					requireMemberOf = fromAddress;
				else if (c.Name.StartsWith("IsSenderMemberOf:", StringComparison.Ordinal))
				{
					if (!string.IsNullOrEmpty(senderAddress))
						requireMemberOf = senderAddress;
					else if (!string.IsNullOrEmpty(fromAddress))
						requireMemberOf = fromAddress;
				}

				// Each address collects the set of group names it must be tested against, compared
				// case-insensitively.
				if (requireMemberOf != null && !string.IsNullOrEmpty(arg))
				{
					if (!req.MemberOfRef.TryGetValue(requireMemberOf, out var groups))
						req.MemberOfRef[requireMemberOf] = groups = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
					groups.Add(arg);
				}
			}
		}

		/// <summary>
		/// A leading '!' on the category is stripped. It makes this clause's captures replace,
		/// rather than extend, earlier captures under that category. Captures are stored only when
		/// the clause is true and a category is named.
		/// </summary>
		private bool recipientsClause(Clause clause, ISet<string> rec, string category, RecOp operation, bool domain, CancellationToken cancel)
		{
			bool negate = category.StartsWith("!", StringComparison.Ordinal);
			if (negate)
				category = category.Substring(1);

			var ctx = new RecipientMatchContext(category, operation);
			var po = new ParallelOptions() { CancellationToken = cancel };

			if (clause is StringWildcardMatchClause wildcardClause)
			{
				// Superset is not handled for wildcard clauses and always yields false.
				if (operation == RecOp.Superset)
					return false;

				// If we compare to each element a string is expanded to it will be possible that both * and - wildcards
				// will form a complete cycle and Regex dies. As we need to process each recipient in the list we need
				// to iterate through all.
				var wildcards = getSmtpAddressWildcard(ReplaceCaptures(wildcardClause.Value ?? string.Empty, ";"));
				var mc = new SmtpAddressWildcard.MatchContext();
				// Process returning false ends the loop early. Iterations already running may
				// still finish, which is why RecipientMatchContext locks its capture set.
				Parallel.ForEach(rec, po, (r, state) =>
				{
					var matched = wildcards.IsMatch(r, groupExpand, mc);
					if (!ctx.Process(r, matched))
						state.Break();
				});
			}
			else if (clause is StringMatchClause sm)
			{
				// Placeholders are expanded with spaces, then {group} tokens are split from the
				// other entries. A group token that is itself an address is kept, and known group
				// members are added. In domain mode all of these become domains.
				splitRecipientMatch(ReplaceCaptures(sm.Value ?? string.Empty, " "), out var groups, out var matches);

				var nonWildcards = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
				var wildcards = new List<Regex>(rec.Count);
				foreach (var xg in groups)
				{
					if (TextCondition.EmailCheck(xg))
						nonWildcards.Add(domain ? getDomain(xg) : xg);
					if (_groupMembers != null && _groupMembers.TryGetValue(xg, out var arr) && arr != null)
					{
						if (!domain)
							nonWildcards.UnionWith(arr);
						else
							nonWildcards.UnionWith(arr.Select(x => getDomain(x)));
					}
				}

				// Entries without wildcard characters are compared as whole case-insensitive
				// strings. The rest become regular expressions built without captures.
				foreach (var xm in matches)
				{
					if (!StringWildcardMatchClause.IsWildcard(xm))
						nonWildcards.Add(xm);
					else
						wildcards.Add(new Regex(StringWildcardMatchClause.WildcardToRegex(xm), RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant));
				}

				if (operation == RecOp.Superset)
				{
					if (!rec.IsSupersetOf(nonWildcards))
						return false;

					return wildcards.All(w => rec.Any(w.IsMatch));
				}

				// interesting thread safety things going on with regex.match in parallel unless you're using a non capturing regex
				Parallel.ForEach(rec, po, (string r, ParallelLoopState state) =>
				{
					string test = domain ? getDomain(r) : r;
					var matched = nonWildcards.Contains(test) || wildcards.Any(x => x.IsMatch(test));
					if (!ctx.Process(r, matched))
						state.Break();
				});
			}
			else
			{
				// Other string clause types run one recipient at a time, in order. A
				// regular-expression clause here also updates Groups.
				foreach (var recipient in rec)
				{
					var matched = processStringClause(clause, recipient);
					if (!ctx.Process(recipient, matched))
						break;
				}
			}

			var result = ctx.GetResult();
			if (result && ctx.Matches?.Any() == true)
			{
				if (!_recipientCaptures.TryGetValue(category, out var set))
					_recipientCaptures[category] = set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

				if (negate)
					set.Clear();

				set.UnionWith(ctx.Matches);
			}

			return result;
		}

		/// <summary>
		/// Tracks whether any recipient matched and whether any did not. Process reports when the
		/// outcome can no longer change. Captures are collected only when a category was named.
		/// </summary>
		private class RecipientMatchContext
		{
			private readonly RecOp _operation;
			private bool _anyIn;
			private bool _anyOut;
			private readonly HashSet<string> _matches;

			public RecipientMatchContext(string category, RecOp operation)
			{
				_operation = operation;
				_matches = string.IsNullOrEmpty(category) ? null : new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			}

			public HashSet<string> Matches => _matches;

			/// <summary>
			/// Overlap, AnyIn and In need one match, and AnyOut and Out need one non-match. AllIn
			/// needs matches and no non-match, and AllOut the reverse, so an empty set fails all of
			/// them. An operation not listed, such as Superset, yields true.
			/// </summary>
			public bool GetResult()
			{
				switch (_operation)
				{
					case RecOp.Overlap:
					case RecOp.AnyIn:
					case RecOp.In:
						return _anyIn;

					case RecOp.AnyOut:
					case RecOp.Out:
						return _anyOut;

					case RecOp.AllIn:
						return !_anyOut && _anyIn;

					case RecOp.AllOut:
						return !_anyIn && _anyOut;
				}
				return true;
			}

			/// <summary>
			/// Returns false to stop the scan: AnyIn and AllOut stop at the first match, and AllIn
			/// and AnyOut at the first non-match. For example, AllIn over a@x (match) then b@y (no
			/// match) stops at b@y, and GetResult gives false. AllIn and AllOut capture both
			/// matching and non-matching recipients.
			/// </summary>
			public bool Process(string recipient, bool isMatch)
			{
				if (isMatch)
				{
					_anyIn = true;
					if (_operation == RecOp.Overlap ||
						_operation == RecOp.AnyIn ||
						_operation == RecOp.AllIn ||
						_operation == RecOp.AllOut ||
						_operation == RecOp.In)
					{
						if (_matches != null)
							lock (_matches)
								_matches.Add(recipient);
					}

					if (_operation == RecOp.AnyIn ||
						_operation == RecOp.AllOut)
					{
						// if AnyIn already on system, result is true
						// if AllOut found entry in system, we can never be AllOut
						return false;
					}
				}
				else
				{
					_anyOut = true;
					if (_operation == RecOp.AllOut ||
						_operation == RecOp.AnyOut ||
						_operation == RecOp.AllIn ||
						_operation == RecOp.Out)
					{
						if (_matches != null)
							lock (_matches)
								_matches.Add(recipient);
					}

					if (_operation == RecOp.AllIn ||
						_operation == RecOp.AnyOut)
					{
						// if AllIn entry not in system, result is false
						// if AnyOut entry already on system, result is true
						return false;
					}
				}

				return true;
			}
		}

		private enum RecOp
		{
			Overlap = 0,
			AnyIn = 1,
			AnyOut = 2,
			AllIn = 3,
			AllOut = 4,
			Superset = 5,
			Out = 6,
			In = 7,
		}

		/// <summary>
		/// Chooses the address set from the clause name's prefix. Any other prefix gives null, and
		/// the clause is then false.
		/// </summary>
		private ISet<string> getRecipients(string prefix)
		{
			if (prefix.StartsWith("Expanded", StringComparison.Ordinal))
				return _expandedRecipients;
			else if (prefix.StartsWith("Recipient", StringComparison.Ordinal))
				return _recipients;
			else if (prefix.StartsWith("From", StringComparison.Ordinal))
				return _fromSet;
			else if (prefix.StartsWith("Sender", StringComparison.Ordinal))
				return _senderSet;
			return null;
		}

		/// <summary>
		/// "Subset" and "All" also map to AllIn, and "Any" maps to AnyIn. The bare Out and In
		/// endings are tested last because AllOut, AnyOut, AllIn and AnyIn also end with them. For
		/// example, "RecipientAllOut:" loses its colon, fails the "All" test and matches "AllOut".
		/// A name with no known ending gives null.
		/// </summary>
		private static RecOp? getRecipientOperation(string name)
		{
			name = name.TrimEnd(':');
			if (name.EndsWith("AllIn", StringComparison.Ordinal) || name.EndsWith("Subset", StringComparison.Ordinal) || name.EndsWith("All", StringComparison.Ordinal))
				return RecOp.AllIn;
			if (name.EndsWith("AllOut", StringComparison.Ordinal))
				return RecOp.AllOut;
			if (name.EndsWith("Overlap", StringComparison.Ordinal))
				return RecOp.Overlap;
			if (name.EndsWith("Superset", StringComparison.Ordinal))
				return RecOp.Superset;
			if (name.EndsWith("AnyIn", StringComparison.Ordinal) || name.EndsWith("Any", StringComparison.Ordinal))
				return RecOp.AnyIn;
			if (name.EndsWith("AnyOut", StringComparison.Ordinal))
				return RecOp.AnyOut;
			if (name.EndsWith("Out", StringComparison.Ordinal))
				return RecOp.Out;
			if (name.EndsWith("In", StringComparison.Ordinal))
				return RecOp.In;
			return null;
		}

		/// <summary>
		/// A group with a known member list expands to one wildcard per member. Otherwise a name
		/// with '@' after its first character is treated as a single address, and anything else
		/// expands to nothing.
		/// </summary>
		private Obrabex.Sdx.ClientServer.CommonData.Linked.SmtpAddressWildcard[] groupExpand(string arg)
		{
			if (_groupMembers != null && _groupMembers.TryGetValue(arg, out var expand) && expand != null)
				return expand.Select(x => new Obrabex.Sdx.ClientServer.CommonData.Linked.SmtpAddressWildcard(x)).ToArray();

			if (arg.IndexOf('@') > 0)
				return new[] { new Obrabex.Sdx.ClientServer.CommonData.Linked.SmtpAddressWildcard(arg) };

			return Array.Empty<Obrabex.Sdx.ClientServer.CommonData.Linked.SmtpAddressWildcard>();
		}

		private static string getDomain(string email)
		{
			if (string.IsNullOrEmpty(email))
				return string.Empty;

			int at = email.IndexOf('@');
			return at > 0 ? email.Substring(at + 1) : string.Empty;
		}

		/// <summary>
		/// Scores every file only to gather keywords. The flag is set even without a file list or
		/// calculator, so the scan is attempted once per context.
		/// </summary>
		private void ensureAllScanned(CancellationToken cancel)
		{
			if (!_allScanned)
			{
				var fl = FileList;
				var sc = ScoreCalculator;
				if (fl != null && sc != null)
				{
					foreach (var node in fl.GetNodes(true))
					{
						cancel.ThrowIfCancellationRequested();
						var score = sc.GetScore(node, ScoreCalculationOptions.AllowCached, cancel);
						_keywords.UnionWith(score.Keywords);
					}
				}
				_allScanned = true;
			}
		}

		private static void splitRecipientMatch(string value, out List<string> groups, out List<string> nonGroups)
		{
			var l = new List<string>();
			groups = l;
			nonGroups = new List<string>();

			if (string.IsNullOrEmpty(value))
				return;

			value = Regex.Replace(value, @"\{([^\}]+)\}", match =>
			{
				var group = match.Groups[1].Value?.Trim();
				if (group.Length > 0)
					l.Add(group);
				return string.Empty;
			}, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
			nonGroups.AddRange(value.Split(new char[] { ' ', ',', ';', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries));
		}
	}
}
