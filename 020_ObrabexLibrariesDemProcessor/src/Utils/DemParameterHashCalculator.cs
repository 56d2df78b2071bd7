/*
 * Scores every file in a DEM selection and collects the results into three collections: keywords,
 * hashed matches grouped by file and capture name, and a map from each hash back to its original
 * match. Only captures whose name starts with "#" are kept, and null matches are skipped. Static
 * state, shared by all instances, drives assembly-load tracing: a handler registered once per
 * process traces each assembly loaded while a file is being scored, with the milliseconds since
 * that file's scoring began.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.DemProcessor.Logging;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Container;
using Obrabex.Sdx.Rbp.Client;

namespace Obrabex.Libraries.DemProcessor.Utils
{
    internal sealed class DemParameterHashCalculator : IDemParameterHashCalculator
    {
        private readonly ITraceSource<EventIds> _tracer;
        /// <summary>
        /// Started when a file's scoring begins and reset after it, so the assembly-load trace
        /// reports the time since the current file started scoring.
        /// </summary>
        private static readonly Stopwatch DllLoader = new Stopwatch();

        private const char NameLocationSeparator = '|';
        private static bool _tracerConfigured = false;
        private static bool _gatheringInformation = false;

        public DemParameterHashCalculator(ITraceSource<EventIds> tracer)
        {
            _tracer = tracer;
            ConfigureLogger();
        }

        public Dictionary<string, string> HashesToOriginals { get; } = new Dictionary<string, string>();
        public HashSet<string> Keywords { get; } = new HashSet<string>();
        public Dictionary<string, HashSet<string>> Captures { get; } = new Dictionary<string, HashSet<string>>();

        /// <summary>
        /// The static flag lets only the first instance register the handler; later instances add
        /// none.
        /// </summary>
        public void ConfigureLogger()
        {
            if (!_tracerConfigured)
            {
                AppDomain.CurrentDomain.AssemblyLoad += (s, ar) =>
                {
                    if (_gatheringInformation)
                    {
                        _tracer.Trace(EventIds.DllLoadingCompleted, ar.LoadedAssembly.FullName, DllLoader.ElapsedMilliseconds);
                    }
                };
            }
            _tracerConfigured = true;
        }

        public void CalculateHashCaptures(DEMSelectionParameters parameters, CancellationToken cancellationToken = default)
        {
            Stopwatch timer = new Stopwatch();
            timer.Start();

            _tracer.Trace(EventIds.CalculateHashCapturesMethodStarted);
            // Cancellation is never checked in this loop itself; every node still goes to GetScore
            // with the token, and the trace records whether the token was cancelled when GetScore
            // returned.
            foreach (var fileNode in parameters.FileList.GetNodes(true))
            {
                Stopwatch scoreTimer = new Stopwatch();
                scoreTimer.Start();

                _tracer.Trace(EventIds.FileScoreCalculationStarted, fileNode.Name);

                _gatheringInformation = true;
                DllLoader.Start();
                var scoreResult = parameters.ScoreCalculator.GetScore(fileNode, ScoreCalculationOptions.Preventions, cancellationToken);
                DllLoader.Reset();
                _gatheringInformation = false;

                scoreTimer.Stop();

                _tracer.Trace(cancellationToken.IsCancellationRequested ? EventIds.FileScoreCalculationCancelled : EventIds.FileScoreCalculationCompleted, fileNode.Name, scoreTimer.Elapsed);
                scoreTimer.Reset();
                scoreTimer.Start();

                // A null keyword list from the score result counts as empty.
                Keywords.UnionWith(scoreResult.Keywords ?? Enumerable.Empty<string>());

                _tracer.Trace(EventIds.PairCapturesToHashesStarted, fileNode.Name);
                PairCapturesToHashes(scoreResult, fileNode);
                scoreTimer.Stop();
                _tracer.Trace(EventIds.PairCapturesToHashesCompleted, fileNode.Name, scoreTimer.Elapsed);
            }
            timer.Stop();
            _tracer.Trace(EventIds.CalculateHashCapturesMethodFinished, timer.Elapsed);
        }

        /// <summary>
        /// A capture "#SSN" found in "a.txt" goes under key "a.txt|#SSN", so the same capture name
        /// stays separate for each file.
        /// </summary>
        private void PairCapturesToHashes(ScoreResult scoreResult, IFileNode fileNode)
        {
            foreach (KeyValuePair<string, string[]> captures in scoreResult.Captures)
            {
                if (captures.Key.StartsWith("#"))
                {
                    // the file name is necessary to distinguish between DEMs that pass the same file to the DLP relay but with different contents
                    string key = $"{fileNode.Name}{NameLocationSeparator}{captures.Key}";

                    if (!Captures.ContainsKey(key))
                    {
                        Captures[key] = new HashSet<string>();
                    }

                    StoreCapturesAndHashes(captures, key);
                }
            }
        }

        private void StoreCapturesAndHashes(KeyValuePair<string, string[]> captures, string key)
        {
            // Each non-null match is hashed together with its capture name; when two matches give
            // the same hash, the later match is the one kept in HashesToOriginals.
            foreach (var match in captures.Value)
            {
                if (match != null)
                {
                    var hash = RbpHelper.MatchToHash(captures.Key, match);

                    Captures[key].Add(hash);
                    HashesToOriginals[hash] = match;
                }
            }
        }
    }
}
