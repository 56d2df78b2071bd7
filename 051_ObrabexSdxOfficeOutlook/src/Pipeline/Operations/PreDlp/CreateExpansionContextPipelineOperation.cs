/*
 * Creates a distribution-list expansion context from the injected expansion cache and adds it to
 * the pipeline context for later operations. The context is built from the compose message's
 * recipients, the session's DEM policy, the from and sender addresses, and the trace source.
 * PersistExpansionCachePipelineOperation later writes the cache when it is dirty, if it is given
 * the same cache instance.
 */
using Obrabex.Libraries.SessionManagement;
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Builders;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.DLExpansion;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Messages;
using Obrabex.Common.Diagnostics;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations.PreDlp
{
    internal sealed class CreateExpansionContextPipelineOperation : PipelineOperation
    {
        private readonly IEsiSession _esiSession;
        private readonly IExpansionCacheWrapper _expansionCache;
        private readonly ITraceSource<AddinEventIds> _traceSource;

        public CreateExpansionContextPipelineOperation(IEsiSession esiSession,
            IExpansionCacheWrapper expansionCache, ITraceSource<AddinEventIds> traceSource)
        {
            _esiSession = esiSession;
            _expansionCache = expansionCache;
            _traceSource = traceSource;
        }

        public override string Name => "CreateExpansionContextPipelineOperation";

        public override void Process(IPipelineContext pipelineContext)
        {
            var composeMessage = pipelineContext.Resolve<ComposeChangeMessage>();

            // RecipientBuilder converts the compose message's recipients into the list the
            // parameters take. No failure is caught here, so an exception from the cache or the
            // policy lookup leaves Process.
            var context = _expansionCache.CreateContext(CreateExpansionContextParameters.Create(
                RecipientBuilder.CreateFrom(composeMessage.Recipients).Build(),
                _esiSession.Policies().GetDemPolicy(),
                composeMessage.SendingFromAddress,
                composeMessage.SendingSenderAddress,
                _traceSource));

            pipelineContext.Add(context);
        }
    }
}
