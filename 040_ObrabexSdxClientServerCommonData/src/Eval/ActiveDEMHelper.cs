/*
 * Decides which data exchange mechanisms are offered, which one is preselected, and which prompts,
 * tags and captured matches go with a send request, by running an ordered list of DEM rules
 * through a DEMEvaluationContext. GetActive and GetActiveEager both call GetActiveEx. GetActiveEx
 * starts from CreateActiveDEMInfo and walks the rules that expandRules produces lazily, with
 * templates expanded and reference documents inlined. At each stop and at the end it turns the
 * context state into a result through buildDemInfo, which applies FixSelection and getCaptures.
 * The eager variant answers confirmation prompts with their first option, keeps going, and merges
 * the results it suppressed. GetLog and Trace render a readable report of inputs, file scores and
 * expected client behaviour, written to System.Diagnostics.Trace only when the DEM.Trace setting
 * is true. The context is shared state: its tags, request tag, keywords and score results build up
 * across rules and are read each time a result is built.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Obrabex.Sdx.Container;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Configuration;
using Obrabex.Sdx.ClientServer.CommonData.Search;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies.Impl;
using System.Diagnostics;

namespace Obrabex.Sdx.ClientServer.CommonData.Eval
{
    /// <summary>
    /// All members are static and stateless apart from the cached trace switch. They work on the
    /// objects passed in, and several of them change those objects in place: the evaluation
    /// context, ActiveDEMInfo results and CapturedMatch dictionaries.
    /// </summary>
    public static class ActiveDEMHelper
    {
        /// <summary>
        /// IsDebug fills this from the DEM.Trace setting on first use; null means not read yet.
        /// Once set it stays for the life of the process, so a later change to the setting is not
        /// seen.
        /// </summary>
        private static bool? s_debug;

        /// <summary>
        /// Builds a ScoreCalculator with a single lucene rule and the given extractor, then scores
        /// the named file once. The score is thrown away, so the call matters only for what it does
        /// inside the calculator and the extractor.
        /// </summary>
        public static void InitDlpEngines(string filename, Obrabex.Sdx.ClientServer.CommonData.ClientPolicies.ITextExtraction extractor)
        {
            // Extraction uses MaxLength 100000, with stamp metadata off and classification
            // internals kept. The calculator gets a 300-second TimeSpan, and the null and false
            // arguments are passed as they are.
            ScoreCalculator sc = new ScoreCalculator
                (
                    new[] {new ScoreRule() {Engine = "lucene", Value = "this or that"}},
                    extractor,
                    new ExtractTextOptions()
                    {
                        MaxLength = 100000,
                        SupressClassificationInternals = false,
                        AddStampMetadata = false
                    },
                    TimeSpan.FromSeconds(300),
                    null,
                    null,
                    false
                );
            // The content factory returns Stream.Null, an empty stream. AllowCached is requested,
            // and CancellationToken.None means the caller cannot cancel this scoring.
            sc.GetScore(1, filename, null, 0, () => Stream.Null, Obrabex.Sdx.ClientServer.CommonData.ClientPolicies.ScoreCalculationOptions.AllowCached, CancellationToken.None);
        }

        /// <summary>
        /// Builds the starting mechanism list: one element per mechanism except case management
        /// ones, with Enabled set by two static checks. conditions must not be null, and
        /// categoryNames is handed on unchanged.
        /// </summary>
        public static ActiveDEMInfo CreateActiveDEMInfo(IEnumerable<DataExchangeMechanism> mechanisms, DEMSelectionParameters conditions, IEnumerable<KeyValuePair<string, string>> categoryNames = null)
        {
            List<ActiveDEMElement> list = new List<ActiveDEMElement>();
            foreach (DataExchangeMechanism dataExchangeMechanism in mechanisms)
            {
                // Case management mechanisms are left out of the list entirely, unlike those
                // failing the checks below, which stay in the list but are disabled.
                if (dataExchangeMechanism.Type != DEMType.CaseManagement)
                {
                    bool flag = true;
                    // Both CD types stay enabled only when the environment reports the AllOptical
                    // flag.
                    if (dataExchangeMechanism.Type == DEMType.EncryptedCD || dataExchangeMechanism.Type == DEMType.PlainTextCD)
                    {
                        if (conditions.EnvironmentFlags.HasFlag(EnvironmentFlags.AllOptical) == false)
                        {
                            flag = false;
                        }
                    }
                    // A MaxDataLength of zero or less means no limit. Example: a limit of
                    // 10,000,000 with a Size of 12,000,000 disables the mechanism, while a limit
                    // of 0 leaves it enabled at any size.
                    if (dataExchangeMechanism.MaxDataLength > 0 && dataExchangeMechanism.MaxDataLength < conditions.Size)
                    {
                        flag = false;
                    }
                    // The element stores what DeepCopy returns, not the input mechanism object
                    // itself.
                    list.Add
                    (
                        new ActiveDEMElement()
                        {
                            Enabled = flag,
                            Mechanism = dataExchangeMechanism.DeepCopy()
                        }
                    );
                }
            }
            return new ActiveDEMInfo(list, categoryNames);
        }

        /// <summary>
        /// Turns line breaks into Environment.NewLine. Input with no '\n' comes back unchanged,
        /// even if it holds a lone '\r'. Otherwise every '\r' is removed first so existing CRLF
        /// pairs are not doubled: on Windows "a\r\nb\nc" becomes "a\r\nb\r\nc".
        /// </summary>
        private static string fixCrlf(string source)
        {
            if (string.IsNullOrEmpty(source) || source.IndexOf('\n') == -1)
                return source;
            return source.Replace("\r", "").Replace("\n", Environment.NewLine);
        }

        /// <summary>
        /// Runs the rules once with a fresh evaluation context. onStop is null, so the result of
        /// the first rule that stops evaluation is returned directly, or the end result if no rule
        /// stops.
        /// </summary>
        public static ActiveDEMInfo GetActive(IEnumerable<DataExchangeMechanism> mechanisms, IEnumerable<DEMRule> rules, DEMSelectionParameters conditions, Func<DEMSelectionParameters, DataExchangeMechanism, bool?> isSupportedOverride = null, CancellationToken cancel = default(CancellationToken))
        {
            DEMEvaluationContext ctx = new DEMEvaluationContext(conditions, null);

            ActiveDEMInfo info = GetActiveEx(ctx, mechanisms, rules, conditions, null, isSupportedOverride, cancel);
            // Uses the context's FileList after evaluation, so the report lists the files scored
            // while the rules ran. It produces output only when DEM.Trace is on.
            Trace(conditions, ctx.FileList, info);

            return info;
        }

        /// <summary>
        /// Like GetActive, except that a stop caused by a confirmation prompt is answered
        /// automatically and evaluation resumes. Final is the result where evaluation really
        /// stopped or ended. Suppressed holds the auto-answered results in order, and
        /// SuppressedCombined their merge when there was at least one. eagerLog may be null.
        /// </summary>
        public static ActiveDEMInfoEagerResult GetActiveEager(IEnumerable<DataExchangeMechanism> mechanisms, IEnumerable<DEMRule> rules, DEMSelectionParameters conditions, Func<DEMSelectionParameters, DataExchangeMechanism, bool?> isSupportedOverride = null, TextWriter eagerLog = null, CancellationToken cancel = default(CancellationToken))
        {
            DEMEvaluationContext ctx = new DEMEvaluationContext(conditions, null);
            // Collects each auto-answered result in the order the prompts were met; its count also
            // numbers the log lines.
            List<ActiveDEMInfo> suppressed = new List<ActiveDEMInfo>();

            ActiveDEMInfo final = GetActiveEx
            (
                ctx,
                mechanisms,
                rules,
                conditions,
                (rule, current) =>
                {
                    // Only confirmation prompts are answered. Any other stop, including one with
                    // no RequestTag, ends evaluation as GetActive would. GetActiveEx also calls
                    // this once with a null rule for the end result.
                    if (current.RequestTag?.IsConfirmation == true)
                    {
                        // The entry number is Count + 1 because the result is added to suppressed
                        // only after logging, so the first prompt logs as [1].
                        eagerLog?.WriteLine(string.Format("[{0}] Requested [{1}], title: [{2}], question: [{3}].", suppressed.Count + 1, current.RequestTag.TagName, current.RequestTag.Title, current.RequestTag.Question));
                        eagerLog?.WriteLine(string.Format("[{0}] Default answer [{1}={2}] assumed.", suppressed.Count + 1, current.RequestTag.TagName,current.RequestTag.Options[0].Answer));
                        // The answer goes into the shared tag list as "TagName=Answer" and the
                        // pending request is cleared. The tag is therefore present when later
                        // rules are evaluated and is carried into later results by buildDemInfo.
                        ctx.TagList.Add(current.RequestTag.TagName + "=" + current.RequestTag.Options[0].Answer);
                        ctx.RequestTag = null;
                        suppressed.Add(current);

                        // Returning true makes GetActiveEx discard this stop and continue from the
                        // mechanism list as it was before the rule.
                        return true; // continue
                    }

                    return false; // break
                },
                isSupportedOverride,
                cancel
            );

            // Suppressed gets its own list, but the ActiveDEMInfo objects in it are the same
            // instances.
            ActiveDEMInfoEagerResult fully = new ActiveDEMInfoEagerResult()
            {
                Final = final,
                Suppressed = suppressed.ToList()
            };

            if (suppressed.Count > 0)
            {
                // The merge is written into the last suppressed result itself, so
                // SuppressedCombined and the last entry of Suppressed are one object.
                ActiveDEMInfo clone = suppressed.Last(); // final result is always of the latest suppressed rule
                // Walks the earlier results from newest to oldest and puts each one's data in
                // front. For suppressed [A, B, C], the tags end up as A's, then B's, then C's,
                // with repeats removed and the first occurrence kept.
                foreach (ActiveDEMInfo other in suppressed.ToArray().Reverse().Skip(1))
                {
                    // Captures are combined by CapturedMatch.Merge, with the older result passed
                    // first.
                    clone.CapturedMatches = CapturedMatch.Merge(other.CapturedMatches, clone.CapturedMatches);
                    clone.CapturedMatchesHash = CapturedMatch.Merge(other.CapturedMatchesHash, clone.CapturedMatchesHash);
                    clone.Keywords = (other.Keywords ?? Array.Empty<string>()).Concat(clone.Keywords ?? Array.Empty<string>()).Distinct().ToArray();
                    clone.Tags = (other.Tags ?? Array.Empty<string>()).Concat(clone.Tags ?? Array.Empty<string>()).Distinct().ToArray();
                }

                // The combined log lists the merged tags, then every suppressed question numbered
                // from 1 with its title in brackets when one is set, then the merged captures.
                if (eagerLog != null)
                {
                    // Write merged result separately.
                    eagerLog.WriteLine("  - Combined result: -");
                    eagerLog.WriteLine("Tags: " + string.Join("; " , clone.Tags ?? Array.Empty<string>()));
                    eagerLog.WriteLine("Questions:");
                    for (int cnt = 0; cnt < suppressed.Count; cnt++)
                    {
                        // Every suppressed result has a RequestTag, because only confirmation
                        // stops are added above.
                        if (string.IsNullOrEmpty(suppressed[cnt].RequestTag.Title))
                        {
                            eagerLog.WriteLine(string.Format(" #{0}) {1}", cnt + 1, suppressed[cnt].RequestTag.Question));
                        }
                        else
                        {
                            eagerLog.WriteLine(string.Format(" #{0}) [{1}] {2}", cnt + 1, suppressed[cnt].RequestTag.Title, suppressed[cnt].RequestTag.Question));
                        }
                    }

                    if ((clone.CapturedMatches != null) || (clone.CapturedMatchesHash != null))
                    {
                        // File captures and hash captures are listed together, file captures
                        // first.
                        CapturedMatch[] array = (clone.CapturedMatches ?? new CapturedMatch[0]).Concat(clone.CapturedMatchesHash ?? new CapturedMatch[0]).ToArray();
                        if (array.Length != 0)
                        {
                            eagerLog.WriteLine("Captures: {0} entries: ", array.Length);
                            foreach (CapturedMatch cm in array)
                            {
                                Dictionary<string, string[]> matches = cm.Matches;
                                // A capture with no keys gets an "n/a" key added to its own
                                // dictionary so it still prints a line. This changes the capture
                                // object that is returned in the result.
                                if (!matches.Any())
                                {
                                    matches.Add("n/a", new string[0]);
                                }

                                foreach (KeyValuePair<string, string[]> kvp in matches)
                                {
                                    string[] values = kvp.Value;
                                    // Null or empty value arrays print as a single "n/a" line
                                    // without changing the stored data.
                                    if (values == null || values.Length == 0)
                                    {
                                        values = new string[] { "n/a" };
                                    }

                                    foreach (string value in values)
                                    {
                                        eagerLog.WriteLine("  {0} [{1}]: {2}", cm.Filename, kvp.Key, value);
                                    }
                                }
                            }
                        }
                    }
                }

                // SuppressedCombined stays unset when no prompt was auto-answered.
                fully.SuppressedCombined = clone;
            }

            return fully;
        }

        /// <summary>
        /// Evaluates the expanded rules in order against dc. When Evaluate returns false, the rule
        /// stops evaluation and a result is built from the context at that point and given to
        /// onStop. onStop ends the run by returning false, and a null onStop always ends it;
        /// returning true resumes with the mechanism list as it was before that rule. After the
        /// last rule the end result is built and, when onStop is set, offered to it with a null
        /// rule.
        /// </summary>
        public static ActiveDEMInfo GetActiveEx(DEMEvaluationContext dc, IEnumerable<DataExchangeMechanism> mechanisms, IEnumerable<DEMRule> rules, DEMSelectionParameters conditions, Func<DEMRule, ActiveDEMInfo, bool> onStop, Func<DEMSelectionParameters, DataExchangeMechanism, bool?> isSupportedOverride, CancellationToken cancel)
        {
            ActiveDEMInfo info = CreateActiveDEMInfo(mechanisms, conditions);
            // One-based position of the rule in the expanded list, used to name rules that have no
            // Id.
            int ruleCounter = 0;

            // expandRules is lazy, so each rule is expanded, and any reference document fetched,
            // only when the loop reaches it. A ReferenceDownloadFailedException can therefore come
            // out of this foreach.
            foreach (DEMRule rule in expandRules(conditions.TemplateExpander, rules, dc.DocumentCache, conditions.EnvironmentFlags, 0))
            {
                ruleCounter++;
                // Snapshot taken before Evaluate, which receives info and may change it. Only this
                // list-level state is restored on resume; the context's own tags, keywords and
                // scores keep what the rule added.
                ActiveDEMInfo copy = clone(info);
                bool dummy;
                // The out value is not used.
                if (!dc.Evaluate(rule, info, cancel, out dummy))
                {
                    ActiveDEMInfo result = buildDemInfo(dc, info, conditions, isSupportedOverride, cancel);
                    // A rule without an Id is named by position and description. The third rule
                    // with description "block exe" gives "#3 // block exe", and with no
                    // description just "#3".
                    result.StopRuleId = rule.Id ?? string.Format("#{0}{1}", ruleCounter, string.IsNullOrEmpty(rule.RuleDescription) ? "" : " // " + rule.RuleDescription);

                    if (onStop == null || !onStop(rule, result))
                    {
                        return result;
                    }

                    info = copy;
                }

                // Cancellation is checked after each rule, so a cancelled token stops the run
                // between rules. Evaluate and buildDemInfo also receive the token.
                cancel.ThrowIfCancellationRequested();
            }

            ActiveDEMInfo final =  buildDemInfo(dc, info, conditions, isSupportedOverride, cancel);
            // With onStop set, the end result is offered to it as well. A false answer returns the
            // result with the category names set by buildDemInfo; otherwise they are read from dc
            // again just before returning.
            if (onStop != null && !onStop(null, final))
            {
                return final;
            }

            final.CategoryNames = dc.GetCategoryNames();
            return final;
        }

        /// <summary>
        /// A tag is persistent when it starts with "@"; a null or empty tag is not. IgnoreCase has
        /// no effect on this pattern.
        /// </summary>
        public static bool IsTagPersistent(string tag)
        {
            return !string.IsNullOrEmpty(tag) && Regex.IsMatch(tag, @"^@", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }

        /// <summary>
        /// Only the part before the first "=" is searched. A tag is sensitive when that name
        /// contains SECRET or PASSWORD in any case, or a "$". So "db_password=x" and "a$b" match,
        /// but "note=secret" does not, because the value after "=" is never searched.
        /// </summary>
        public static bool IsTagSensitive(string tag)
        {
            return !string.IsNullOrEmpty(tag) && Regex.IsMatch(tag, @"^[^=]*?(SECRET|PASSWORD|\$)[^=]*", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }

        /// <summary>
        /// Shallow copy: scalar, object and array fields are shared with the source. Each element
        /// is a new ActiveDEMElement pointing at the same mechanism object. Changing an element's
        /// flags on the copy leaves the source alone, but changes inside a shared mechanism,
        /// request object or array show in both.
        /// </summary>
        private static ActiveDEMInfo clone(ActiveDEMInfo info)
        {
            ActiveDEMInfo newInfo = new ActiveDEMInfo()
            {
                SkipId = info.SkipId,
                SkipWizard = info.SkipWizard,
                StopRuleId = info.StopRuleId,
                SecurityLabelId = info.SecurityLabelId,
                RequestTag = info.RequestTag,
                Tags = info.Tags,
                CapturedMatches = info.CapturedMatches,
                CapturedMatchesHash = info.CapturedMatchesHash,
                Keywords = info.Keywords,
                RequestSecurityLabel = info.RequestSecurityLabel,
                AddRecipients = info.AddRecipients,
                MessageText = info.MessageText,
                CategoryNames = info.CategoryNames
            };

            foreach (var item in info)
            {
                // Only the mechanism and the four element flags are carried over.
                newInfo.Add(new ActiveDEMElement() { Mechanism = item.Mechanism, Enabled = item.Enabled, Recommended = item.Recommended, Selected = item.Selected });
            }
            return newInfo;
        }

        /// <summary>
        /// Turns the evaluation state into a result. It copies info, takes the label, message,
        /// request tag, tags, recipients and keywords from dc, adjusts the selection, and then
        /// collects captured matches. Working on a copy keeps info unchanged, and GetActiveEx goes
        /// on using info after this call.
        /// </summary>
        private static ActiveDEMInfo buildDemInfo(DEMEvaluationContext dc, ActiveDEMInfo info, DEMSelectionParameters conditions, Func<DEMSelectionParameters, DataExchangeMechanism, bool?> isSupportedOverride, CancellationToken cancel)
        {
            ActiveDEMInfo newInfo = clone(info);
            newInfo.SecurityLabelId = dc.SecurityLabelId;
            // Message text from the rules gets platform line breaks before it goes out.
            newInfo.MessageText = fixCrlf(dc.MessageText);
            // Normalises line breaks in the title and subtitle of the label copied over from info.
            if (newInfo.RequestSecurityLabel != null)
            {
                newInfo.RequestSecurityLabel.Title = fixCrlf(newInfo.RequestSecurityLabel.Title);
                newInfo.RequestSecurityLabel.Subtitle = fixCrlf(newInfo.RequestSecurityLabel.Subtitle);
            }

            // The request tag is dc's object, shared by reference, so editing its question or
            // pattern here also edits the object the context holds.
            newInfo.RequestTag = dc.RequestTag;
            if (newInfo.RequestTag?.Question != null)
            {
                newInfo.RequestTag.Question = fixCrlf(newInfo.RequestTag.Question);
            }

            if (newInfo.RequestTag?.ValidationPattern != null)
            {
                try
                {
                    // Matching against an arbitrary string only serves to build the pattern. An
                    // invalid pattern throws and the catch below drops it, so the result never
                    // carries a pattern that .NET Regex rejects.
                    Regex.IsMatch("123", newInfo.RequestTag.ValidationPattern);
                }
                catch
                {
                    // Invalid pattern is dropped
                    newInfo.RequestTag.ValidationPattern = null;
                }
            }

            HashSet<string> uniqTags = new HashSet<string>();
            // HashSet.Add returns false for a repeat, so this keeps the first occurrence of each
            // tag in order, comparing case-sensitively. ["a","B","a","b"] becomes ["a","B","b"].
            newInfo.Tags = dc.TagList.Where(x => uniqTags.Add(x)).ToArray();
            newInfo.RequestSecurityLabel = dc.RequestLabel;
            // A selection that points at a disabled element is cleared.
            if (newInfo.SelectedIndex != -1 && newInfo[newInfo.SelectedIndex].Enabled == false)
            {
                newInfo.SelectedIndex = -1;
            }
            // If the enabled selected mechanism is the one named by SkipId, the wizard is marked
            // to be skipped. This code only ever sets SkipWizard to true.
            if (newInfo.SelectedIndex != -1
                && newInfo[newInfo.SelectedIndex].Enabled
                && newInfo.SkipId != null
                && newInfo[newInfo.SelectedIndex].Mechanism.Id == newInfo.SkipId)
            {
                newInfo.SkipWizard = true;
            }

            // Recipients to add are taken from the context's list in order.
            newInfo.AddRecipients = dc.AddRecipientList.ToArray();
            // FixSelection runs after SkipWizard is decided because it treats a skip-wizard
            // selection specially. It changes and returns the same object.
            newInfo = FixSelection(newInfo, conditions, isSupportedOverride);
            newInfo.Keywords = dc.Keywords.ToArray();

            // Categories may list several wildcards separated by ",", ";" or "|", each one
            // trimmed. Split always returns at least one entry, so cats is never empty and file
            // captures are always gathered. Even an empty Categories string yields one wildcard
            // built from an empty pattern.
            SimpleWildcard[] cats = (dc.Categories ?? string.Empty).Split(new char[] { ',', ';', '|' }).Select (x => new SimpleWildcard(x.Trim(), RegexOptions.CultureInvariant | RegexOptions.IgnoreCase)).ToArray();
            if (cats.Any())
            {
                newInfo.CapturedMatches = getCaptures(dc, cat => SimpleWildcard.IsMatch(cats, cat), cancel);
            }

            // When the context reports hashed categories, captures whose key starts with "#" are
            // gathered separately into CapturedMatchesHash.
            if (dc.HasHashedCategories)
            {
                newInfo.CapturedMatchesHash = getCaptures(dc, cat => cat.StartsWith("#"), cancel);
            }

            newInfo.CategoryNames = dc.GetCategoryNames();
            return newInfo;
        }

        /// <summary>
        /// Builds one CapturedMatch for each scored node that has at least one capture key accepted
        /// by include, then a single entry for recipient captures. Node order follows
        /// dc.ScoreResults.
        /// </summary>
        private static CapturedMatch[] getCaptures(DEMEvaluationContext dc, Predicate<string> include, CancellationToken cancel)
        {
            List<CapturedMatch> cms = new List<CapturedMatch>();
            foreach (KeyValuePair<uint, ScoreResult> kvp in dc.ScoreResults)
            {
                // The token is checked before each scored node.
                cancel.ThrowIfCancellationRequested();
                CapturedMatch m = null;
                foreach (KeyValuePair<string, string[]> kvp2 in kvp.Value.Captures)
                {
                    if (include(kvp2.Key))
                    {
                        if (m == null)
                        {
                            m = new CapturedMatch
                            {
                                NodeId = kvp.Key,
                                Filename = kvp.Value.Filename
                            };
                        }

                        m.Matches[kvp2.Key] = kvp2.Value;
                    }
                }

                if (m != null)
                {
                    cms.Add(m);
                }

                // The loop stops once the list holds more than 1000 entries, so at most 1001 node
                // entries are collected.
                if (cms.Count > 1000)
                {
                    break;
                }
            }

            foreach (KeyValuePair<string, string[]> kvp2 in dc.GetRecipientCaptures())
            {
                if (include(kvp2.Key))
                {
                    // All recipient captures share one entry, keyed by NodeId 0 and
                    // RecipientsFakeName, which is created the first time it is needed.
                    var rec = cms.Find(x => x.Filename == ScoreFileList.RecipientsFakeName && x.NodeId == 0);
                    if (rec == null)
                    {
                        rec = new CapturedMatch { NodeId = 0, Filename = ScoreFileList.RecipientsFakeName };
                        cms.Add(rec);
                        // The same limit is checked again after the recipient entry is added.
                        if (cms.Count > 1000)
                        {
                            break;
                        }
                    }
                    // A key seen twice has its values joined and de-duplicated ignoring case,
                    // keeping the first spelling. Existing ["Ann@x"] plus ["ann@x","bob@x"] gives
                    // ["Ann@x","bob@x"].
                    if (!rec.Matches.TryGetValue(kvp2.Key, out string[] existing))
                    {
                        rec.Matches[kvp2.Key] = kvp2.Value;
                    }
                    else
                    {
                        rec.Matches[kvp2.Key] = existing.Concat(kvp2.Value).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();

                    }
                }
            }

            return cms.ToArray();
        }

        /// <summary>
        /// Expands rules outside an evaluation, with a fresh document cache and a new expander
        /// built from the given one, or an empty one. Parameters from included documents go into
        /// that new object, not the one passed in. The result is lazy: nothing is expanded or
        /// fetched until it is enumerated.
        /// </summary>
        public static IEnumerable<DEMRule> ExpandRules(TemplateExpander templateExpander, IEnumerable<DEMRule> rules, EnvironmentFlags flags = EnvironmentFlags.None)
        {
            return expandRules(templateExpander == null ? new TemplateExpander() : new TemplateExpander(templateExpander, templateExpander.Comparer), rules, new ReferenceDocumentCache(), flags, 0);
        }

        /// <summary>
        /// Iterator that yields the rules in order with template placeholders expanded. Each
        /// include rule that loads a reference document is replaced by that document's own expanded
        /// rules. level counts include nesting from 0. Because of yield, nothing here runs until
        /// enumeration starts, and each new enumeration repeats all of it.
        /// </summary>
        private static IEnumerable<DEMRule> expandRules(TemplateExpander templateExpander, IEnumerable<DEMRule> rules, ReferenceDocumentCache documentCache, EnvironmentFlags flags, int level)
        {
            // Parameters loaded from reference documents are added to this new expander. They
            // therefore apply to later rules at this level and to included rules, but not to the
            // outer level's expander.
            TemplateExpander te = templateExpander == null ? new TemplateExpander() : new TemplateExpander(templateExpander, templateExpander.Comparer);
            documentCache = documentCache ?? new ReferenceDocumentCache();

            // The XmlSerializer round trip creates new rule objects, so the in-place expansion
            // below changes those and not the caller's rules.
            XmlSerializer xs = new XmlSerializer(typeof(DEMPolicy));

            // Copy original rules
            DEMPolicy tmp = new DEMPolicy();
            tmp.Rules.AddRange(rules);
            using (MemoryStream ms = new MemoryStream())
            {
                xs.Serialize(ms, tmp);
                ms.Position = 0;
                tmp = (DEMPolicy)xs.Deserialize(ms);
            }

            // Now, expand all string expressions
            foreach (DEMRule step1 in tmp.Rules)
            {
                step1.MessageText = te.Expand(step1.MessageText);
                step1.Categories = te.Expand(step1.Categories);
                step1.RequestLabelText = te.Expand(step1.RequestLabelText);
                step1.SetTagText = te.Expand(step1.SetTagText);
                // Only the first two "|" separated parts of RequestTagText are expanded; any
                // further parts are kept as written. For "T|Q|X", T and Q are expanded and X is
                // left alone.
                if (!string.IsNullOrEmpty(step1.RequestTagText))
                {
                    string[] st1 = step1.RequestTagText.Split(new char[] { '|' });
                    st1[0] = te.Expand(st1[0]);
                    if (st1.Length > 1)
                    {
                        st1[1] = te.Expand(st1[1]);
                    }
                    step1.RequestTagText = string.Join("|", st1);
                }

                step1.TooltipText = te.Expand(step1.TooltipText);
                step1.DescriptionText = te.Expand(step1.DescriptionText);
                if (step1.RequestTagOptions != null)
                {
                    foreach (RequestTagOption option in step1.RequestTagOptions)
                    {
                        option.Title = te.Expand(option.Title);
                        option.Subtitle = te.Expand(option.Subtitle);
                    }
                }

                // String values inside the rule's match expression are expanded as well.
                patch(te, step1.Rule, 0);
                string filename, label;
                // An include is processed only below level 3, so includes nest at most three
                // documents deep. At deeper levels the include rule itself is yielded.
                if (step1.TryParseInclude(out filename, out label))
                {
                    if (level < 3)
                    {
                        ReferenceDoc doc = null;
                        try
                        {
                            // The document's parameters then overwrite any expander entries with
                            // the same keys.
                            doc = documentCache.DownloadReference(filename, label, null, 15000, CancellationToken.None);
                            foreach (KeyValuePair<string, string> kvp in doc.Parameters)
                            {
                                te[kvp.Key] = kvp.Value;
                            }
                        }
                        catch (Exception e) when (flags.HasFlag(EnvironmentFlags.ReferenceDownloadCritical))
                        {
                            throw new ReferenceDownloadFailedException(filename, e);
                        }
                        catch
                        {
                            // Ignore
                        }

                        // Counts the included rules from 1, to number those without an Id.
                        int cnt = 0;
                        if (doc?.Rules != null)
                        {
                            // Included rules are expanded recursively at level + 1 with this
                            // level's expander and share the same document cache.
                            foreach (DEMRule inner in expandRules(te, doc.Rules, documentCache, flags, level + 1))
                            {
                                cnt++;
                                // Included ids get an "Included:" prefix, and blank ones become
                                // "Included:#n". Nested includes stack the prefix, as in
                                // "Included:Included:r1".
                                if (string.IsNullOrEmpty(inner.Id))
                                {
                                    inner.Id = "Included:#" + cnt.ToString();
                                }
                                else
                                {
                                    inner.Id = "Included:" + inner.Id;
                                }
                                yield return inner;
                            }
                        }

                        // A loaded document always replaces its include rule, even when it holds
                        // no rules, in which case the include simply disappears.
                        if (doc != null)
                        {
                            continue;
                        }
                    }

                    // fall through
                }

                // Ordinary rules, and include rules that were not replaced, are yielded as
                // expanded.
                yield return step1;
            }
        }

        /// <summary>
        /// Walks the expression tree and expands, in place, the Value of each string match clause
        /// and wildcard match clause. Nested expressions are followed down to depth 50; deeper ones
        /// keep their placeholders. Other subexpression kinds are left alone.
        /// </summary>
        private static void patch(TemplateExpander te, Expression expr, int level)
        {
            if (expr == null)
            {
                return;
            }
            foreach (Subexpression item in expr.Data)
            {
                switch (item)
                {

                    case Expression e:
                        if (level < 50)
                        {
                            patch(te, e, level + 1);
                        }
                        break;
                    case StringMatchClause clause1:
                        clause1.Value = te.Expand(clause1.Value);
                        break;
                    case StringWildcardMatchClause clause2:
                        clause2.Value = te.Expand(clause2.Value);
                        break;
                }
            }
        }

        /// <summary>
        /// True when the DEM.Trace app setting parses as true; a missing setting counts as false.
        /// The value is read once and cached in s_debug.
        /// </summary>
        internal static bool IsDebug()
        {
            if (s_debug.HasValue == false)
            {
                s_debug = ParseHelper.ParseBool(System.Configuration.ConfigurationManager.AppSettings["DEM.Trace"] ?? "false", false);
            }
            return s_debug.GetValueOrDefault();
        }

        /// <summary>
        /// Redaction for traces comes from DEM.TraceOptions, read on every call; a missing setting
        /// means HideAll.
        /// </summary>
        private static GetLogOptions getLogOptions()
        {
            return ParseHelper.ParseEnum<GetLogOptions>(System.Configuration.ConfigurationManager.AppSettings["DEM.TraceOptions"] ?? "HideAll", GetLogOptions.HideAll);
        }

        /// <summary>
        /// Writes to System.Diagnostics.Trace only in debug mode. Null becomes an empty line, and
        /// trailing whitespace such as a report's final newline is dropped.
        /// </summary>
        internal static void Trace(string trace)
        {
            if (IsDebug())
            {
                System.Diagnostics.Trace.WriteLine((trace ?? string.Empty).TrimEnd());
            }
        }

        /// <summary>
        /// Each bit hides one part of the GetLog report; HideAll is 7, all three bits.
        /// </summary>
        [Flags]
        public enum GetLogOptions
        {
            None = 0,
            HideBody = (1 << 0),
            HideSubject = (1 << 1),
            HideMatches = (1 << 2),
            HideAll = (HideBody | HideSubject | HideMatches)
        }

        /// <summary>
        /// Keeps everything written in an internal StringWriter and passes the same calls on to
        /// copyTo when one is given. Output can be shown live and still be read back whole through
        /// ToString or GetStringWriter.
        /// </summary>
        internal class TeeWriter : TextWriter
        {
            readonly TextWriter _copyTo;
            readonly StringWriter _sw = new StringWriter();

            public TeeWriter(TextWriter copyTo)
            {
                _copyTo = copyTo;
            }

            /// <summary>
            /// The base TextWriter routes its other Write and WriteLine overloads through these
            /// overrides, so formatted writes are captured too.
            /// </summary>
            public override void Write(char value)
            {
                _sw.Write(value);
                _copyTo?.Write(value);
            }

            public override void Write(char[] buffer, int index, int count)
            {
                _sw.Write(buffer, index, count);
                _copyTo?.Write(buffer, index, count);
            }

            public override void Write(string value)
            {
                _sw.Write(value);
                _copyTo?.Write(value);
            }
            
            /// <summary>
            /// A whole line reaches both targets in one call, and each target adds its own newline.
            /// </summary>
            public override void WriteLine(string value)
            {
                _sw.WriteLine(value);
                _copyTo?.WriteLine(value);
            }

            public override Encoding Encoding => Encoding.Default;

            public override string ToString()
            {
                return _sw.ToString();
            }

            public StringWriter GetStringWriter()
            { 
                return _sw;
            }
        }

        /// <summary>
        /// Renders one evaluation as a plain-text report: input conditions, per-file scores, the
        /// output mechanism list and fields, and a sentence predicting what the client will do.
        /// options redacts the subject, body and captured values. GetScore is called for each file
        /// node while the report is written, and the token is checked before each one.
        /// </summary>
        public static string GetLog(DEMSelectionParameters conditions, IScoreFileList files, ActiveDEMInfo ret, GetLogOptions options = GetLogOptions.None, CancellationToken cancellationToken = default)
        {
            StringWriter writer = new StringWriter();
            writer.WriteLine("========== DEM engine (v{0}) executed at {1} ==========", DEMEvaluationContext.EngineVersion, DateTimeOffset.Now);
            writer.WriteLine("Application: {0}", conditions.Application);
            writer.WriteLine("Product: {0}", conditions.Product);
            writer.WriteLine("HasRestrictions: {0}", conditions.HasRestrictions);
            if (!string.IsNullOrEmpty(conditions.MimeHeaders))
            {
                writer.WriteLine("--- MimeHeaders ----");
                // Headers are split on both CR and LF and the blank entries skipped, so CRLF and
                // LF input print the same.
                string[] arr = conditions.MimeHeaders.Split(new char[] { '\n', '\r' });
                foreach (string header in arr)
                {
                    if (string.IsNullOrEmpty(header) == false)
                    {
                        writer.WriteLine("  " + header);
                    }
                }
            }
            writer.WriteLine("EnvironmentFlags: {0}", conditions.EnvironmentFlags);
            writer.WriteLine("From: {0}", conditions.From);
            writer.WriteLine("Sender: {0}", conditions.Sender);
            writer.WriteLine("Recipients[{0}]: {1}", conditions.Recipients?.Length ?? 0, string.Join("; ", conditions.Recipients ?? Array.Empty<string>()));
            // Expanded recipients are printed only when they are a different array object from
            // Recipients.
            if (conditions.ExpandedRecipients != null && conditions.ExpandedRecipients != conditions.Recipients)
            {
                writer.WriteLine("Expanded[{0}]: {1}", conditions.ExpandedRecipients.Length, string.Join("; ", conditions.ExpandedRecipients));
            }
            if (conditions.MemberOf != null)
            {
                foreach (KeyValuePair<KeyValuePair<string, string>, bool?> kvp in conditions.MemberOf)
                {
                    writer.WriteLine("MemberOf({0},{1}) => {2}", kvp.Key.Key, kvp.Key.Value, kvp.Value);
                }
            }

            if (conditions.GroupMembers != null)
            {
                foreach (KeyValuePair<string, string[]> kvp in conditions.GroupMembers)
                {
                    string value = "";
                    if (kvp.Value == null)
                    {
                        value = "<null>";
                    }
                    else
                    {
                        // At most five members are shown, followed by a count of the rest: eight
                        // members a to h print as "[a,b,c,d,e, ... 3 more]". A null list prints
                        // "<null>" with an empty count.
                        value = "[" + string.Join(",", kvp.Value.Take(5));
                        if (kvp.Value.Length > 5)
                        {
                            value += ", ... " + (kvp.Value.Length - 5) + " more";
                        }
                        value += "]";
                    }
                    writer.WriteLine("Group({0})[{1}] => {2}", kvp.Key, kvp.Value?.Length, value);
                }
            }
            writer.WriteLine("Subject: {0}", options.HasFlag(GetLogOptions.HideSubject) ? "<redacted>" : conditions.Subject);
            writer.WriteLine("Size: {0}", conditions.Size);
            writer.WriteLine("Tags: {0}", string.Join("; ", conditions.TagList ?? Array.Empty<string>()));
            writer.WriteLine("SecurityLabelId: {0}", conditions.SecurityLabelId);
            if (conditions.TemplateExpander != null && conditions.TemplateExpander.Count > 0)
            {
                writer.WriteLine("--- Template parameters ----");
                foreach (KeyValuePair<string, string> kvp in conditions.TemplateExpander)
                {
                    writer.WriteLine("  {0} = {1}", kvp.Key, kvp.Value);
                }
            }
            writer.WriteLine("--- Begin email body ----");
            writer.WriteLine(options.HasFlag(GetLogOptions.HideBody) ? "<redacted>" : conditions.EmailBody);
            writer.WriteLine("--- End email body ----");
            writer.WriteLine("--- File scores ----");
            // Without a calculator or a file list, no scores are printed.
            if (conditions.ScoreCalculator == null || files == null)
            {
                writer.WriteLine("DLP did not run");
            }
            else
            {
                int cnt = 0;
                foreach (IFileNode item in files.GetNodes(true))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    Stopwatch sw = Stopwatch.StartNew();

                    // Each node is scored with CachedOnly, plus ReferenceDownloadCritical when the
                    // environment sets that flag. The printed time covers this single GetScore
                    // call.
                    ScoreCalculationOptions opt = ScoreCalculationOptions.CachedOnly;
                    if (conditions.EnvironmentFlags.HasFlag(EnvironmentFlags.ReferenceDownloadCritical))
                    {
                        opt |= ScoreCalculationOptions.ReferenceDownloadCritical;
                    }
                    ScoreResult sr = conditions.ScoreCalculator.GetScore(item.ToFile(), opt, cancellationToken);
                    // Nodes are numbered from 1 and shown with their full container path.
                    writer.WriteLine(" {0}. {1} : Score {2} ({3} ms)", ++cnt, getFullPath(item), sr, sw.ElapsedMilliseconds);
                }
                // A special log node may carry the calculator's own log as the first value of its
                // "log" capture; it is printed when present.
                ScoreResult log = conditions.ScoreCalculator.GetScore(ScoreFileList.GetLogNode, ScoreCalculationOptions.AllowCached, cancellationToken);
                if (log != null)
                {
                    if (log.Captures?.ContainsKey("log") == true)
                    {
                        writer.WriteLine("---------- Score log -----------");
                        writer.WriteLine(log.Captures["log"]?.FirstOrDefault());
                    }
                }
            }
            writer.WriteLine("---------- Output -----------");
            writer.WriteLine("DEMs: ");
            foreach (ActiveDEMElement item in ret)
            {
                // Each mechanism line shows Enabled or Disabled, then Selected and Recommended
                // when those are set.
                List<string> states = new List<string>();
                if (item.Enabled)
                {
                    states.Add("Enabled");
                }
                else
                {
                    states.Add("Disabled");
                }
                if (item.Selected)
                {
                    states.Add("Selected");
                }
                if (item.Recommended)
                {
                    states.Add("Recommended");
                }

                writer.WriteLine("  {0} '{1}' [{2}]", item.Mechanism.Id, item.Mechanism.Name, string.Join(",", states.ToArray()));
            }
            writer.WriteLine("Label: {0}", ret.SecurityLabelId);
            writer.WriteLine("Message: {0} ", fixCrlf(ret.MessageText));
            writer.WriteLine("Tags: {0} ", string.Join("; ", ret.Tags ?? new string[0]));
            if (ret.Keywords != null)
            {
                writer.WriteLine("Keywords: {0} ", string.Join("; ", ret.Keywords ?? new string[0]));
            }
            if ((ret.CapturedMatches != null) || (ret.CapturedMatchesHash != null))
            {
                CapturedMatch[] array = (ret.CapturedMatches ?? new CapturedMatch[0]).Concat(ret.CapturedMatchesHash ?? new CapturedMatch[0]).ToArray();
                if (array.Length != 0)
                {
                    writer.WriteLine("Captures: {0} entries: ", array.Length);
                    foreach (CapturedMatch cm in array)
                    {
                        // As in the eager log, an empty capture gets an "n/a" key added to its own
                        // dictionary. HideMatches replaces only the values with "<redacted>"; file
                        // names and keys still print.
                        Dictionary<string, string[]> matches = cm.Matches;
                        if (!matches.Any())
                        {
                            matches.Add("n/a", new string[0]);
                        }

                        foreach (KeyValuePair<string, string[]> kvp in matches)
                        {
                            string[] values = kvp.Value;
                            if (values == null || values.Length == 0)
                            {
                                values = new string[] { "n/a" };

                            }

                            foreach (string value in values)
                            {
                                writer.WriteLine("  {0} [{1}]: {2}", cm.Filename, kvp.Key, options.HasFlag(GetLogOptions.HideMatches) ? "<redacted>" : value);
                            }
                        }
                    }
                }
            }

            if (ret.StopRuleId != null)
            {
                writer.WriteLine("StopRuleId: {0}", ret.StopRuleId);
            }
            if (ret.RequestTag != null)
            {
                // Title, question and hint have their line breaks normalised and pass through
                // DEMRule.MForMarkdown before printing.
                writer.WriteLine("RequestTag: Tag={0}, Title='{1}', Question='{2}', Validation='{3}', Answer='{4}', Hint='{5}'", ret.RequestTag.TagName, DEMRule.MForMarkdown(fixCrlf(ret.RequestTag.Title)), DEMRule.MForMarkdown(fixCrlf(ret.RequestTag.Question)), ret.RequestTag.ValidationPattern, ret.RequestTag.DefaultAnswer, DEMRule.MForMarkdown(fixCrlf(ret.RequestTag.Hint)));
            }
            if (ret.RequestSecurityLabel != null)
            {
                writer.WriteLine("RequestSecurityLabel: Labels='{0}', SelectedIndex={1}", string.Join(";", ret.RequestSecurityLabel.SecurityLabelIds), ret.RequestSecurityLabel.SelectedIndex);
            }
            if (ret.AddRecipients != null)
            {
                writer.WriteLine("AddRecipients: {0}", string.Join("; ", ret.AddRecipients));
            }

            string expbeh = null;

            // The expected behaviour is chosen in this order: an empty list leads to a prompt or a
            // message, then skip-wizard with a selection, then a single entry selected at index 0,
            // then the general case. For WsAgent the sentences describe the wizard; for other
            // products they describe a direct send.
            if (ret.Count == 0)
            {
                // With no mechanisms, a tag prompt wins over a label prompt, and an empty message
                // means the package cannot be sent. For example, no request tag, no label and an
                // empty MessageText give the "package cannot be sent" line.
                if (ret.RequestTag != null)
                {
                    expbeh = "Tag prompt should be requested.";
                }
                else if (ret.RequestSecurityLabel != null)
                {
                    expbeh = "Security label prompt should be requested.";
                }
                else if (string.IsNullOrEmpty(ret.MessageText))
                {
                    expbeh = "An error 'package cannot be sent' should be displayed.";
                }
                else
                {
                    expbeh = "A message '" + DEMRule.MForMarkdown(fixCrlf(ret.MessageText)) + "' should be displayed instead of the wizard.";
                }
            }
            else if (ret.SkipWizard && ret.SelectedIndex != -1)
            {
                if (conditions.Product == DEMProduct.WsAgent)
                {
                    expbeh = string.Format("DEM wizard should not be displayed with '{0}' selected", ret[ret.SelectedIndex].Mechanism.Name);
                }
                else
                {
                    expbeh = string.Format("Package will be sent using '{0}'", ret[ret.SelectedIndex].Mechanism.Name);
                }
            }
            else if (ret.Count == 1 && ret.SelectedIndex == 0)
            {
                if (conditions.Product == DEMProduct.WsAgent)
                {
                    expbeh = "First page of DEM wizard should be skipped.";
                }
                else
                {
                    expbeh = string.Format("Package will be sent using '{0}'", ret[ret.SelectedIndex].Mechanism.Name);
                }
            }
            else
            {
                if (conditions.Product == DEMProduct.WsAgent)
                {
                    expbeh = "DEM Wizard should be displayed.";
                }
                else
                {
                    // Outside WsAgent, when nothing is selected the report says the package will
                    // not be sent.
                    if (ret.SelectedIndex != -1)
                    {
                        expbeh = string.Format("Package will be sent using '{0}'", ret[ret.SelectedIndex].Mechanism.Name);
                    }
                    else
                    {
                        expbeh = "Package will not be sent because there is no selected item";
                    }
                }
            }

            writer.WriteLine("Expected behaviour: {0}", expbeh);

            writer.WriteLine("================================================");
            return writer.ToString();
        }

        /// <summary>
        /// Builds and writes the report only when DEM.Trace is on, so GetLog's scoring calls are
        /// skipped otherwise. Without explicit options, DEM.TraceOptions applies, and it hides
        /// everything when missing. No cancellation token is passed.
        /// </summary>
        public static void Trace(DEMSelectionParameters conditions, IScoreFileList files, ActiveDEMInfo ret, GetLogOptions? options = null)
        {
            if (IsDebug())
            {
                Trace(GetLog(conditions, files, ret, options ?? getLogOptions(), default(CancellationToken)));
            }
        }

        /// <summary>
        /// Joins node names from the root down with "/". A node "b.txt" inside "a.zip" inside a
        /// root "mail" gives "mail/a.zip/b.txt"; a null node gives an empty string.
        /// </summary>
        static string getFullPath(INode f)
        {
            string path = string.Empty;
            while (f != null)
            {
                if (path.Length == 0)
                {
                    path = f.Name;
                }
                else
                {
                    path = f.Name + "/" + path;
                }
                f = f.Parent;
            }
            return path;
        }

        /// <summary>
        /// Changes availability and selection in place for every product except WsAgent, which gets
        /// the object back untouched. Unsupported mechanisms are disabled and deselected. The
        /// choice is then, in order: a supported skip-wizard selection, the DemIdHint mechanism if
        /// still enabled, a sole enabled mechanism at or above the required level, an existing
        /// selection, or the enabled mechanism with the highest security level.
        /// </summary>
        public static ActiveDEMInfo FixSelection(ActiveDEMInfo a, DEMSelectionParameters conditions, Func<DEMSelectionParameters, DataExchangeMechanism, bool?> isSupportedOverride)
        {
            if (conditions.Product == DEMProduct.WsAgent)
            {
                return a;
            }

            // -1 means no minimum. When a skip-wizard selection is not supported, its level
            // becomes the minimum that a sole remaining mechanism must reach, and the starting bar
            // for the final pick.
            int requiredSecurityLevel = -1;
            if (a.SkipWizard)
            {
                if (isSupported(conditions, a.SelectedItem.Mechanism, isSupportedOverride))
                {
                    return a;
                }
                requiredSecurityLevel = getMechanismSecurity(a.SelectedItem.Mechanism);
            }

            // Every element is checked, so the lists below contain only supported mechanisms.
            for (int cnt = 0; cnt < a.Count; cnt++)
            {
                if (!isSupported(conditions, a[cnt].Mechanism, isSupportedOverride))
                {
                    a[cnt].Enabled = false;
                    a[cnt].Selected = false;
                }
            }

            // build list of available mechanisms
            List<ActiveDEMElement> enabledDems = new List<ActiveDEMElement>();
            foreach (ActiveDEMElement dem in a)
            {
                if (dem.Enabled)
                {
                    enabledDems.Add(dem);
                }
            }

            // check if the preferred mechanism is available
            if (conditions.DemIdHint != null)
            {
                // The hint is matched by exact Id among enabled elements only; an unknown or
                // disabled id falls through to the steps below.
                ActiveDEMElement requestedMechanismElem = enabledDems.Find(z => z.Mechanism.Id == conditions.DemIdHint);
                if (requestedMechanismElem != null)
                {
                    a.SelectedItem = requestedMechanismElem;
                    return a;
                }
            }

            
            // check if there is only one mechanism that meets or exceeds the required level of security
            // this will be the case when
            // (1) Skip wizard was required and the required mechanism is not supported
            // (2) There is only one mechanism available and no level is required
            if ((enabledDems.Count == 1) && (getMechanismSecurity(enabledDems[0].Mechanism) >= requiredSecurityLevel))
            {
                a.SelectedItem = enabledDems[0];
                return a;
            }

            // An existing selection is kept.
            if (a.SelectedIndex != -1)
            {
                // leave selection as it is
                return a;
            }

            // Picks the highest security level, and the first mechanism wins ties. With levels 0,
            // 2, 1, 2 and no minimum, the first level-2 mechanism is chosen. A mechanism exactly
            // at the minimum is chosen only if nothing is selected yet.
            foreach (ActiveDEMElement item in enabledDems)
            {
                int securityLevel = getMechanismSecurity(item.Mechanism);
                if (securityLevel > requiredSecurityLevel || (securityLevel == requiredSecurityLevel && a.SelectedItem == null))
                {
                    a.SelectedItem = item;
                    requiredSecurityLevel = securityLevel;
                }
            }

            return a;
        }

        /// <summary>
        /// Ranks mechanism types by protection: 0 for plain-text CD and plain-text email, 1 for
        /// email attachment, 2 for every other type.
        /// </summary>
        private static int getMechanismSecurity(DataExchangeMechanism dataExchangeMechanism)
        {
            switch (dataExchangeMechanism.Type)
            {
            case DEMType.PlainTextCD:
            case DEMType.EmailPlainText:
                return 0;
            case DEMType.EmailAttachment:
                return 1;
            default:
                return 2;
            }
        }

        /// <summary>
        /// Checks three sources in order: the caller's override when it returns a value, then the
        /// conditions' IsMechanismSupported delegate, then a fixed table per product. A null from
        /// the override falls through to the next source.
        /// </summary>
        private static bool isSupported(DEMSelectionParameters conditions, DataExchangeMechanism dataExchangeMechanism, Func<DEMSelectionParameters, DataExchangeMechanism, bool?> isSupportedOverride)
        {
            bool? isSupported = isSupportedOverride?.Invoke(conditions, dataExchangeMechanism);
            if (isSupported != null) return isSupported.Value;
            if (conditions.IsMechanismSupported != null)
            {
                return conditions.IsMechanismSupported(dataExchangeMechanism);
            }

            switch (conditions.Product)
            {
            // WebAccess accepts only EmailBody, plus upload mechanisms that pass isCloud.
            case DEMProduct.WebAccess:
                if (isCloud(dataExchangeMechanism))
                {
                    return true;
                }
                return dataExchangeMechanism.Type == DEMType.EmailBody;
            // Both gateway products accept the three email types, plus upload mechanisms that pass
            // isCloud.
            case DEMProduct.Gateway:
            case DEMProduct.RbpGateway:
                if (isCloud(dataExchangeMechanism))
                {
                    return true;
                }
                return (dataExchangeMechanism.Type == DEMType.EmailAttachment
                || dataExchangeMechanism.Type == DEMType.EmailBody
                || dataExchangeMechanism.Type == DEMType.EmailPlainText);
            // SWCmd accepts every type except plain-text email and both CD types.
            case DEMProduct.SWCmd:
                return dataExchangeMechanism.Type != DEMType.EmailPlainText 
                    && dataExchangeMechanism.Type != DEMType.PlainTextCD 
                    && dataExchangeMechanism.Type != DEMType.EncryptedCD;

            // Any other product accepts every mechanism.
            default:
                return true;
            }
        }

        /// <summary>
        /// True only for a ServerUpload mechanism whose configuration is a
        /// ServerUpload_DEMConfiguration with ConfirmUploadLocation set. Any other configuration,
        /// including null, gives false.
        /// </summary>
        private static bool isCloud(DataExchangeMechanism dataExchangeMechanism)
        {
            if (dataExchangeMechanism.Type == DEMType.ServerUpload)
            {
                if (dataExchangeMechanism.Configuration is ServerUpload_DEMConfiguration config)
                {
                    if (config.ConfirmUploadLocation)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
