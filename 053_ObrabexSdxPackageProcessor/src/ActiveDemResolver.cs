/*
 * Works out which data exchange mechanisms are active for a container's contents and fills in the
 * selection parameters that the DEM policy reads. A missing security label is taken from the
 * classification policy's defaults. A score file list, a progress-aware score calculator and a
 * source-location callback are attached to the parameters before the policy's GetActive is called.
 * When the policy has content hashes, each file is scored again for classification captures, and
 * captures whose keys begin with "#" are merged by filename into the result. An optional predicate
 * then disables the mechanisms it rejects, and the optional progress object can cancel the run by
 * making it throw OperationCanceledException.
 */
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CommonData.Eval;
using Obrabex.Sdx.Container;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;

namespace Obrabex.Sdx.PackageProcessor
{
    public class ActiveDemResolver
    {
        private readonly ClassificationPolicy _classificationPolicy;
        private readonly IContainer _container;
        private readonly DEMPolicy _demPolicy;
        /// <summary>
        /// May be null; each use checks for null, so without it there is no cancellation and no
        /// progress reporting.
        /// </summary>
        private readonly IDemResolverProgress _progress;

        /// <summary>
        /// Container and both policies are required and checked here, while progress is optional.
        /// </summary>
        public ActiveDemResolver(IContainer container, DEMPolicy demPolicy, ClassificationPolicy classificationPolicy, IDemResolverProgress progress)
        {
            _container = container ?? throw new ArgumentNullException("container");
            _demPolicy = demPolicy ?? throw new ArgumentNullException("demPolicy");
            _classificationPolicy = classificationPolicy ?? throw new ArgumentNullException("classificationPolicy");
            _progress = progress;
        }

        /// <summary>
        /// Applies no filter, so every mechanism keeps the Enabled and Selected state that the
        /// policy returned.
        /// </summary>
        public ActiveDEMInfo Resolve(DEMSelectionParameters parameters)
        {
            return Resolve(parameters, null);
        }

        /// <summary>
        /// The caller's parameters object is changed in place: SecurityLabelId, FileList,
        /// ScoreCalculator and GetOriginalLocation are all set. The file list is disposed when this
        /// method returns, so the caller should not use parameters.FileList afterwards.
        /// </summary>
        public ActiveDEMInfo Resolve(DEMSelectionParameters parameters, Predicate<DataExchangeMechanism> filter)
        {
            if (parameters == null)
                throw new ArgumentNullException("parameters");

            validateSecuritylabel(parameters);

            IScoreFileList fileList = _demPolicy.CreateScoreFileList(parameters.Subject, parameters.EmailBody, _container, null);
            // If the list does not implement IDisposable, the cast yields null and the using block
            // disposes nothing.
            using (fileList as IDisposable)
            {
                parameters.FileList = fileList;
                parameters.ScoreCalculator = ProgressScoreCalculator.Create(_progress, _demPolicy, _classificationPolicy);
                // The policy can call this to map a node back to the location its file was loaded
                // from.
                parameters.GetOriginalLocation = getOriginalLocation;

                // This check runs once, with no node, before the policy does any work; per-file
                // checks happen inside the score calculator.
                if (_progress != null && _progress.ShouldCancel(DemResolverState.ResolvingDem, null))
                {
                    throw new OperationCanceledException("user cancelled");
                }

                // No token is passed, so the progress callback is the only way to cancel.
                var info = _demPolicy.GetActive(parameters, CancellationToken.None);
                // Must run after GetActive, because it adds its results into the info that
                // GetActive returns.
                ResolveScoreCapturedMatches(parameters, info);

                if (filter != null)
                {
                    filterItems(info, filter);
                }

                return info;
            }
        }

        /// <summary>
        /// Scores every node in the file list for classification captures and keeps only capture
        /// keys that begin with "#". Matches are grouped per filename and key, then merged into
        /// activeInfo.CapturedMatchesHash without creating duplicates.
        /// </summary>
        private void ResolveScoreCapturedMatches(DEMSelectionParameters parameters, ActiveDEMInfo activeInfo)
        {
            if (_demPolicy.HasContentHashes())
            {
                // The key joins filename and capture key with "|". For example, file "a.doc" with
                // capture "#x" and matches ["1", null, "1"] becomes key "a.doc|#x" with the set
                // {"1"}, because the HashSet removes repeats and null matches are skipped.
                var capturedMatches = new Dictionary<string, HashSet<string>>();

                foreach (IFileNode fileNode in parameters.FileList.GetNodes(true))
                {
                    var result = parameters.ScoreCalculator.GetScore(fileNode, ScoreCalculationOptions.ClassificationCaptures, CancellationToken.None);

                    foreach (var captures in result.Captures)
                    {
                        if (captures.Key.StartsWith("#"))
                        {
                            string key = fileNode.Name + "|" + captures.Key;

                            if (!capturedMatches.TryGetValue(key, out var matches))
                            {
                                capturedMatches[key] = matches = new HashSet<string>();
                            }

                            foreach (string match in captures.Value)
                            {
                                if (match != null)
                                {
                                    matches.Add(match);
                                }
                            }
                        }
                    }
                }

                if (capturedMatches.Any())
                {
                    var newCaptures = new List<CapturedMatch>();

                    foreach (var match in capturedMatches)
                    {
                        // Limiting the split to two parts keeps any "|" after the first one inside
                        // the capture key.
                        var keySplit = match.Key.Split(new[] { '|' }, 2);
                        newCaptures.Add(
                            new CapturedMatch()
                            {
                                Filename = keySplit[0],
                                Matches = new Dictionary<string, string[]>() { { keySplit[1], Enumerable.ToArray(match.Value) } }
                            }
                        );
                    }

                    if (activeInfo.CapturedMatchesHash == null)
                    {
                        activeInfo.CapturedMatchesHash = new CapturedMatch[0];
                    }

                    var mergedCaptures = activeInfo.CapturedMatchesHash.ToList();
                    foreach (var nc in newCaptures)
                    {
                        // One file can have several new entries, one per capture key. The first
                        // entry is added whole, and later entries for the same file find it here
                        // and add their keys to it. Entries that already existed in activeInfo are
                        // changed in place.
                        if (mergedCaptures.Any(a => a.Filename == nc.Filename))
                        {
                            var capture = mergedCaptures.First(a => a.Filename == nc.Filename);
                            foreach (var m in nc.Matches)
                            {
                                if (!capture.Matches.ContainsKey(m.Key))
                                {
                                    capture.Matches.Add(m.Key, m.Value);
                                }
                                else
                                {
                                    // Values not already present are appended in order, and the
                                    // array is replaced only when something was added. For
                                    // example, existing ["a"] merged with new ["a","b"] gives
                                    // ["a","b"].
                                    var hasChanges = false;
                                    var mergedMatches = capture.Matches[m.Key].ToList();
                                    foreach (var value in m.Value)
                                    {
                                        if (!mergedMatches.Contains(value))
                                        {
                                            mergedMatches.Add(value);
                                            hasChanges = true;
                                        }
                                    }

                                    if (hasChanges)
                                    {
                                        capture.Matches[m.Key] = mergedMatches.ToArray();
                                    }
                                }
                            }
                        }
                        else
                        {
                            mergedCaptures.Add(nc);
                        }
                    }

                    activeInfo.CapturedMatchesHash = mergedCaptures.ToArray();
                }
            }
        }

        /// <summary>
        /// Only elements that are currently enabled are tested. A rejected element is both disabled
        /// and deselected, and elements that were already disabled are left unchanged.
        /// </summary>
        private static void filterItems(ActiveDEMInfo info, Predicate<DataExchangeMechanism> filter)
        {
            foreach (ActiveDEMElement item in info.Where(x => x.Enabled))
            {
                if (!filter(item.Mechanism))
                {
                    item.Enabled = false;
                    item.Selected = false;
                }
            }
        }

        /// <summary>
        /// Email clients use DefaultEmailLabelId and other applications use DefaultLabelId. When
        /// that id is set, the label with that id is returned, or null if none matches. Otherwise
        /// the result is the only label, but only when exactly one label exists and it is hidden in
        /// the relevant client. In every other case the result is null.
        /// </summary>
        private static SecurityLabel getDefaultSecurityLabel(ClassificationPolicy policy, DEMApplication applicationType)
        {
            string id = (applicationType == DEMApplication.EmailClient) ? policy.DefaultEmailLabelId : policy.DefaultLabelId;
            if (!string.IsNullOrEmpty(id))
            {
                return policy.Labels.Find(x => x.Id == id);
            }

            if (policy.Labels.Count == 1
                         && (applicationType == DEMApplication.EmailClient ? !policy.Labels[0].ShowInEmailClient : !policy.Labels[0].ShowInPackager))
            {
                return policy.Labels[0];
            }

            return null;
        }

        /// <summary>
        /// Returns null when the node has no Extra data or when SourceFileInfo.Load throws for any
        /// reason.
        /// </summary>
        private string getOriginalLocation(INode node)
        {
            IFileNode actualNode = _container.Find(node.NodeId).ToFile();
            if (actualNode != null && actualNode.Extra != null)
            {
                try
                {
                    return SourceFileInfo.Load(actualNode.Extra).SourceLocation;
                }
                catch
                {
                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Changes SecurityLabelId only when it is empty; it stays empty if no default label is
        /// found.
        /// </summary>
        private void validateSecuritylabel(DEMSelectionParameters parameters)
        {
            if (string.IsNullOrEmpty(parameters.SecurityLabelId))
            {
                var label = getDefaultSecurityLabel(_classificationPolicy, parameters.Application);
                if (label != null)
                    parameters.SecurityLabelId = label.Id;
            }
        }
    }
}
