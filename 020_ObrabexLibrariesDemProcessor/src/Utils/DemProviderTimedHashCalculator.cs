/*
 * Wraps another IActiveDemProvider and adds timing and trace events around each call, passing
 * every result through unchanged. Resolve also traces the number of files and recipients before
 * calling the inner provider, and traces the enabled mechanism types only when resolution
 * succeeds.
 */
using System.Diagnostics;
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.DemProcessor.Logging;
using Obrabex.Libraries.DemProcessor.Models;
using Obrabex.Libraries.DemProcessor.Services;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Optional;
using System;
using System.Linq;

namespace Obrabex.Libraries.DemProcessor.Utils
{
    internal class DemProviderTimedHashCalculator : IActiveDemProvider
    {
        private readonly IActiveDemProvider _activeDemProvider;
        private readonly ITraceSource<EventIds> _trace;

        public DemProviderTimedHashCalculator(IActiveDemProvider activeDemProvider, ITraceSource<EventIds> trace)
        {
            _activeDemProvider = activeDemProvider;
            _trace = trace;
        }

        public CapturedMatches RetrieveCapturedMatches(DEMSelectionParameters parameters, IDemParameterHashCalculator parameterHashCalculator)
        {
            var timer = new Stopwatch();
            timer.Start();
            var capturedMatches = _activeDemProvider.RetrieveCapturedMatches(parameters, parameterHashCalculator);
            timer.Stop();
            _trace.Trace(EventIds.CapturedMatchesResolved, timer.Elapsed);
            return capturedMatches;
        }


        public Option<ActiveDEMInfo, Exception> Resolve(DEMSelectionParameters parameters)
        {
            // FileList and Recipients are read here before the inner provider checks anything, so
            // both must be non-null on entry.
            _trace.Trace(EventIds.DemEngineStart,
                parameters.FileList.GetNodes(false).Count(),
                parameters.Recipients.Length);

            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            var result = _activeDemProvider.Resolve(parameters);

            // When the inner call returns None, no completion event is traced and the stopwatch is
            // never stopped.
            result.MatchSome( success =>
            {
                stopWatch.Stop();
                _trace.Trace(EventIds.DemEngineComplete, 
                    JoinMechanism(success), 
                    success.MessageText, stopWatch.Elapsed);
            });
            return result;
        }

        /// <summary>
        /// Joins the Type of each enabled mechanism with ";": two enabled mechanisms give their two
        /// type names separated by one semicolon, and none gives an empty string.
        /// </summary>
        private string JoinMechanism(ActiveDEMInfo activeDemInfo)
        {
            return string.Join(";", activeDemInfo.Where(e => e.Enabled).Select(e => e.Mechanism.Type));
        }

        public Option<CapturedMatches, Exception> ResolveCapturedMatches(DEMSelectionParameters parameters)
        {
            Stopwatch timer = new Stopwatch();
            timer.Start();
            _trace.Trace(EventIds.ResolveCapturedMatchesMethodStarted);
            var result = _activeDemProvider.ResolveCapturedMatches(parameters);
            timer.Stop();
            _trace.Trace(EventIds.ResolveCapturedMatchesMethodFinished, timer.Elapsed);
            return result;

        }
    }
}
