/*
 * Fetches the hashed content captures for a DEM selection and sends them to the opinion service,
 * blocking the caller until the request completes. After the matches resolve, OnScoreRulesComplete
 * runs, then a proxy request forwards successes to the caller's OnSuccess. Failures go through
 * OnFailure, which sets a timeout or connection-fault flag on the parameters before calling the
 * caller's OnException. When matches cannot be resolved, the exception goes to OnException on a
 * pool task that is not awaited.
 */
using Obrabex.Libraries.DemProcessor.Logging;
using Obrabex.Libraries.DemProcessor.Requests;
using Obrabex.Libraries.ServiceConnections.Connectors;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Obrabex.Common.Diagnostics;
using Obrabex.Sdx.Rbp.Client.Models;
using Polly.Timeout;

namespace Obrabex.Libraries.DemProcessor.Services
{
    public sealed class PreventService : IPreventService
    {
        private readonly IActiveDemProvider _activeDemProvider;
        private readonly IOpinionServiceConnector _opinionServiceConnector;
        private readonly ITraceSource<EventIds> _tracer;

        public PreventService(IActiveDemProvider activeDemProvider, IOpinionServiceConnector opinionServiceConnector, ITraceSource<EventIds> tracer)
        {
            _activeDemProvider = activeDemProvider;
            _opinionServiceConnector = opinionServiceConnector;
            _tracer = tracer;
        }

        public void RequestOpinionTags(InteractionOpinionRequest interaction, DEMSelectionParameters parameters, TimeSpan opinionRequestTimeout)
        {
            Stopwatch timer = new Stopwatch();
            timer.Start();
            _tracer.Trace(EventIds.RequestOpinionTagsMethodStarted);

            _activeDemProvider.ResolveCapturedMatches(parameters).Match(matches =>
            {
                interaction.OnScoreRulesComplete(matches, parameters, interaction);

                // The proxy reuses the original request but routes failures through OnFailure, so
                // the flags are set before the caller sees the exception.
                var proxyInteraction = new InteractionOpinionRequest(interaction.Request)
                {
                    OnSuccess = response =>
                    {
                        interaction.OnSuccess(response);
                    },

                    OnException = ex =>
                    {
                        OnFailure(parameters, interaction, ex);
                    }
                };

                // Wait blocks the calling thread until the request finishes; an exception thrown
                // by the connector itself surfaces here wrapped in an AggregateException.
                Task.Run(async () =>
                {
                    CancellationToken cancellationToken = CancellationToken.None;

                    // A zero timeout means no cancellation: the token stays
                    // CancellationToken.None.
                    if (opinionRequestTimeout != TimeSpan.Zero)
                    {
                        var cts = new CancellationTokenSource();
                        cts.CancelAfter(opinionRequestTimeout);
                        cancellationToken = cts.Token;
                    }

                    Stopwatch dlpOpinionTimer = new Stopwatch();
                    dlpOpinionTimer.Start();
                    _tracer.Trace(EventIds.DlpOpinionRequestStarted);
                    await _opinionServiceConnector.MakeRbpOpinionRequestAsync(proxyInteraction, cancellationToken);
                    dlpOpinionTimer.Stop();
                    _tracer.Trace(EventIds.DlpOpinionRequestCompleted, dlpOpinionTimer.Elapsed);
                }).Wait();

            }, exception =>
            {
                // This runs on a pool thread without waiting, so the method can return before
                // OnException is called.
                Task.Run(() => interaction.OnException(exception));
            });
            timer.Stop();
            _tracer.Trace(EventIds.RequestOpinionTagsMethodFinished, timer.Elapsed);
        }

        private void OnFailure(DEMSelectionParameters demSelectionParameters, InteractionOpinionRequest interaction, Exception exception)
        {
            // OperationCanceledException (including TaskCanceledException) and Polly's
            // TimeoutRejectedException count as timeouts; every other exception counts as a
            // connection fault. The flags are OR-ed in, so flags already set are kept.
            if (exception is OperationCanceledException || exception is TimeoutRejectedException)
            {
                demSelectionParameters.EnvironmentFlags |= EnvironmentFlags.DlpTimeout;
            }
            else
            {
                demSelectionParameters.EnvironmentFlags |= EnvironmentFlags.DlpConnectionFault;
            }
            interaction.OnException(exception);
        }
    }
}
