/*
 * A delegate logger that forwards trace calls to a trace source named "Sdx.Client.Outlook", which
 * is built from the shared trace factory.
 */
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.Core;
using Obrabex.Libraries.Core.Functional;
using System.Diagnostics;
using Logging = Obrabex.Libraries.Diagnostics.Logging;

namespace Obrabex.Sdx.Office.Outlook.Diagnostics.DelegateLoggers
{
    internal sealed class TraceSourceDelegateLogger : IDelegateLogger
    {
        private readonly ITraceSource<AddinEventIds> _traceSource;

        /// <summary>
        /// The constructor is private, so instances come only from Create.
        /// </summary>
        private TraceSourceDelegateLogger(ITraceSource<AddinEventIds> traceSource) => _traceSource = traceSource;

        /// <summary>
        /// Failure is returned rather than thrown. A failed factory result is carried through by
        /// Bind, and any exception while creating the source becomes a BoundaryFault.
        /// </summary>
        public static Result<IDelegateLogger> Create()
        {
            try
            {
                return TraceFactoryAccessor.Instance
                    .Bind<Logging.ITraceFactory, IDelegateLogger>(traceFactory => new TraceSourceDelegateLogger(traceFactory.Create<AddinEventIds>("Sdx.Client.Outlook")));
            }
            catch (System.Exception e)
            {
                return new BoundaryFault(FaultSource.Create(), e);
            }
        }

        public void Trace(AddinEventIds addInEventId, params object[] arguments)
        {
            _traceSource.Trace(addInEventId, arguments);
        }
    }
}
