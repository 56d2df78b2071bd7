/*
 * Holds a single expansion cache for the lifetime of this object. The cache is read through the
 * injected reader on the first request, and the same instance is returned afterwards.
 */
using Obrabex.Common.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Diagnostics;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.DLExpansion.Internals
{
    internal sealed class ExpansionCacheInitialiser : IExpansionCacheInitialiser
    {
        private readonly IExpansionCacheReader _expansionCacheReader;
        private readonly ITraceSource<AddinEventIds> _traceSource;

        private IExpansionCacheWrapper _expansionCache;

        public ExpansionCacheInitialiser(IExpansionCacheReader expansionCacheReader, ITraceSource<AddinEventIds> traceSource)
        {
            _expansionCacheReader = expansionCacheReader;
            _traceSource = traceSource;
        }

        /// <summary>
        /// The read happens only while the field is null. With ExpansionCacheReader, which returns
        /// a wrapper even when reading fails, a failed read is therefore not retried and the
        /// initialising trace appears once.
        /// </summary>
        public IExpansionCacheWrapper GetExistingOrInitialiseNew()
        {
            if (_expansionCache == null)
            {
                _traceSource.Trace(AddinEventIds.ExpansionCacheInitialising);
                _expansionCache = _expansionCacheReader.Read();
            }
            return _expansionCache;
        }
    }
}
