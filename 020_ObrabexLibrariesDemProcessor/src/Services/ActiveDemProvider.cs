/*
 * Decides which data exchange mechanisms are active for a DEM selection and gathers the hashed
 * content captures to send with it. Resolve defaults the security label, checks the file list,
 * asks the policy for active mechanisms, disables unsupported ones and merges the policy's tags
 * into the parameters. ResolveCapturedMatches runs only when the policy has content hashes; it has
 * the injected hash calculator score every file and reshapes the calculator's collections into a
 * CapturedMatches. Both return an Option that carries either the result or the validation
 * exception, and both change the passed parameters in place.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.DemProcessor.Logging;
using Obrabex.Libraries.DemProcessor.Models;
using Obrabex.Libraries.DemProcessor.Utils;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Optional;

namespace Obrabex.Libraries.DemProcessor.Services
{
    public class ActiveDemProvider : IActiveDemProvider
    {
        private readonly ITraceSource<EventIds> _tracer;
        private readonly IRequirePolicyInformation _requirePolicyInformation;
        private readonly IRequireClassificationPolicy _requireClassificationPolicy;
        private readonly IDemParameterHashCalculator _demParameterHashCalculator;

        /// <summary>
        /// Must match the separator the hash calculator puts between file name and capture name
        /// when it builds its capture keys.
        /// </summary>
        private const char NameLocationSeparator = '|';

        public ActiveDemProvider(IRequirePolicyInformation requirePolicyInformation, IRequireClassificationPolicy requireClassificationPolicy, IDemParameterHashCalculator demParameterHashCalculator, ITraceSource<EventIds> tracer)
        {
            _requirePolicyInformation = requirePolicyInformation;
            _requireClassificationPolicy = requireClassificationPolicy;
            _demParameterHashCalculator = demParameterHashCalculator;

            _tracer = tracer;
        }

        public Option<CapturedMatches, Exception> ResolveCapturedMatches(DEMSelectionParameters parameters)
        {
            // This placeholder never reaches the caller, because each branch of the Match below
            // overwrites it.
            var capturedMatchesResult = Option.None<CapturedMatches, Exception>(new Exception(nameof(ResolveCapturedMatches)));

            // If the policy has no content hashes, the method skips label defaulting, validation
            // and scoring, and returns an empty CapturedMatches.
            if (_requirePolicyInformation.DemPolicy.HasContentHashes())
            {
                // The label is defaulted before validation, so parameters.SecurityLabelId can
                // change even when validation then fails.
                ValidateSecurityLabel(parameters);

                ValidateParameters(parameters).Match(
                    success => capturedMatchesResult = Option.Some<CapturedMatches, Exception>(
                        RetrieveCapturedMatches(parameters, _demParameterHashCalculator)),
                    exception => capturedMatchesResult = Option.None<CapturedMatches, Exception>(exception)
                );
                return capturedMatchesResult;
            }
            else
            {
                return Option.Some<CapturedMatches, Exception>(new CapturedMatches());
            }
        }

        /// <summary>
        /// The calculator's collections are only added to, never cleared, so a reused calculator
        /// carries entries from earlier calls into this result.
        /// </summary>
        public CapturedMatches RetrieveCapturedMatches(DEMSelectionParameters parameters, IDemParameterHashCalculator parameterHashCalculator)
        {
            parameterHashCalculator.CalculateHashCaptures(parameters);
            Stopwatch timer = new Stopwatch();
            timer.Start();
            _tracer.Trace(EventIds.PopulateCapturedMatchesStarted);

            // Each capture key is split at its first separator: "report.docx|#CC" gives Location
            // "report.docx" and Category "#CC".
            var capturedMatches = new CapturedMatches
            {
                HashesToOriginals = parameterHashCalculator.HashesToOriginals,
                Keywords = parameterHashCalculator.Keywords.ToArray(),
                Captures = parameterHashCalculator.Captures.Select(c => new
                { c, p = c.Key.Split(new[] { NameLocationSeparator }, 2) })
                    .Select(b => new Sdx.Rbp.Client.Models.Capture
                    {
                        Category = b.p[1],
                        Location = b.p[0],
                        Matches = b.c.Value.ToArray()
                    }).ToArray()
            };
            timer.Stop();
            _tracer.Trace(EventIds.PopulateCapturedMatchesCompleted, timer.Elapsed);
            return capturedMatches;
        }

        public Option<ActiveDEMInfo, Exception> Resolve(DEMSelectionParameters parameters)
        {
            var activeInfo = Option.None<ActiveDEMInfo, Exception>(new Exception(nameof(Resolve)));

            // Unlike ResolveCapturedMatches, this checks only FileList, so a null ScoreCalculator
            // does not stop it.
            ValidateSecurityLabel(parameters);
            ValidateFileList(parameters).Match(
                success => activeInfo = Option.Some<ActiveDEMInfo, Exception>(ResolveParameters(parameters, IsSupported)),
                exception => activeInfo = Option.None<ActiveDEMInfo, Exception>(exception)
                );

            return activeInfo;
        }

        private static bool IsSupported(DataExchangeMechanism mechanism)
        {
            // Every mechanism type is supported except Unavailable and ComputerNamespace.
            return mechanism.Type != DEMType.Unavailable && mechanism.Type != DEMType.ComputerNamespace;
        }

        private ActiveDEMInfo ResolveParameters(DEMSelectionParameters parameters, Predicate<DataExchangeMechanism> filter)
        {
            var info = _requirePolicyInformation.DemPolicy.GetActive(parameters);

            if (filter != null)
            {
                FilterItems(info, filter);
            }

            UpdateMissingTags(parameters, info);
            return info;
        }

        /// <summary>
        /// Appends each policy tag that parameters.TagList lacks, keeping the existing order:
        /// TagList ["a"] with policy tags ["a","b","b"] becomes ["a","b"]. A null TagList counts as
        /// empty; null policy tags leave TagList untouched.
        /// </summary>
        private static void UpdateMissingTags(DEMSelectionParameters parameters, ActiveDEMInfo activeDemInfo)
        {
            if (activeDemInfo.Tags == null) { return; }

            List<string> updatedTagList = parameters.TagList == null ? new List<string>() : new List<string>(parameters.TagList);

            foreach (string potentialTag in activeDemInfo.Tags)
            {
                if (!updatedTagList.Contains(potentialTag))
                {
                    updatedTagList.Add(potentialTag);
                }
            }

            parameters.TagList = updatedTagList.ToArray();
        }

        /// <summary>
        /// Only enabled items are tested; an item that fails the filter loses both Enabled and
        /// Selected, so it cannot stay selected while disabled.
        /// </summary>
        private static void FilterItems(ActiveDEMInfo info, Predicate<DataExchangeMechanism> filter)
        {
            foreach (var item in info.Where(x => x.Enabled))
            {
                if (!filter(item.Mechanism))
                {
                    item.Enabled = false;
                    item.Selected = false;
                }
            }
        }

        private void ValidateSecurityLabel(DEMSelectionParameters parameters)
        {
            if (string.IsNullOrEmpty(parameters.SecurityLabelId))
            {
                // If the parameters don't provide a Id, we need to use the policy defaults.
                var policy = _requireClassificationPolicy.ProvideClassificationPolicy();
                var defaultLabel = GetDefaultSecurityLabel(policy, parameters.Application);
                if (defaultLabel != null)
                {
                    parameters.SecurityLabelId = defaultLabel.Id;
                }
            }
        }

        private Option<bool, Exception> ValidateParameters(DEMSelectionParameters parameters)
        {
            if (parameters.FileList == null)
            {
                return Option.None<bool, Exception>(new Exception("FileList is Null"));
            }
            if (parameters.ScoreCalculator == null)
            {
                return Option.None<bool, Exception>(new Exception("ScoreCalculator is Null"));
            }
            return Option.Some<bool, Exception>(true);
        }

        private Option<bool, Exception> ValidateFileList(DEMSelectionParameters parameters)
        {
            if (parameters.FileList == null)            
            {
                return Option.None<bool, Exception>(new Exception("FileList is Null"));
            }
            return Option.Some<bool, Exception>(true);
        }

        private static SecurityLabel GetDefaultSecurityLabel(ClassificationPolicy policy, DEMApplication applicationType)
        {
            // Email uses the policy's email default id; every other application uses the general
            // default id.
            string id = applicationType == DEMApplication.Email ? policy.DefaultEmailLabelId : policy.DefaultLabelId;

            if (!string.IsNullOrEmpty(id))
            {
                return policy.Labels.Find(x => x.Id == id);
            }
            else
            {
                // With no default id, a label is returned only when the policy has exactly one
                // label and that label is hidden in the current application (ShowInEmailClient
                // false for Email, ShowInPackager false otherwise).
                if (policy.Labels.Count == 1)
                {
                    SecurityLabel defaultLabel = policy.Labels[0];
                    bool suppressedInThisApplication = applicationType == DEMApplication.Email
                        ? !defaultLabel.ShowInEmailClient
                        : !defaultLabel.ShowInPackager;

                    if (suppressedInThisApplication)
                    {
                        return defaultLabel;
                    }
                }
            }
            return null;
        }
    }
}
