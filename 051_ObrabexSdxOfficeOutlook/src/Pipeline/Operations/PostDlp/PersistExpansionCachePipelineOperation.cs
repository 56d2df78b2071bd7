/*
 * Saves the injected expansion cache through the injected writer, but only when the cache reports
 * that it has changed. Which cache instance is saved depends on how both dependencies are wired.
 */
using Obrabex.Libraries.SwitchPackager.Completors.States;
using Obrabex.Libraries.SwitchPackager.Exception;
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.DLExpansion;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations.PostDlp
{
    internal sealed class PersistExpansionCachePipelineOperation : PipelineOperation
    {
        private readonly IExpansionCacheWrapper _expansionCache;
        private readonly IExpansionCacheWriter _expansionCacheWriter;

        public PersistExpansionCachePipelineOperation(IExpansionCacheWrapper expansionCache, IExpansionCacheWriter expansionCacheWriter)
        {
            _expansionCache = expansionCache;
            _expansionCacheWriter = expansionCacheWriter;
        }

        public override string Name => "PersistExpansionCachePipelineOperation";

        public override void Process(IPipelineContext pipelineContext)
        {
            // A clean cache is skipped, so running this operation more than once costs no extra
            // writes.
            if (_expansionCache.IsDirty)
            {
                _expansionCacheWriter.Write(_expansionCache);
            }
        }
    }
}
