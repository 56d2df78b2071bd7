/*
 * Builds the shared trace factory once, on first access to Instance, and caches the outcome.
 * Lazy's default thread-safe mode runs the initialiser at most once. Because construction failures
 * are returned as a BoundaryFault, every later access gets the same fault without a retry.
 */
using System;
using Obrabex.Libraries.Core;
using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.Diagnostics.Logging;
using Obrabex.Libraries.Registrar;

namespace Obrabex.Sdx.Office.Outlook.Diagnostics
{
    internal static class TraceFactoryAccessor
    {
        private static readonly Lazy<Result<ITraceFactory>> _lazyTraceFactory = new Lazy<Result<ITraceFactory>>(InitialiseTraceFactory);

        internal static Result<ITraceFactory> Instance => _lazyTraceFactory.Value;

        private static Result<ITraceFactory> InitialiseTraceFactory()
        {
            try
            {
                var esiRegistry = new EsiRegistry(new LifetimeManager());
                return new TraceFactory(esiRegistry);
            }
            catch (Exception e)
            {
                return new BoundaryFault(FaultSource.Create(), e);
            }
        }
    }
}
