/*
 * Forwards every trace call made through ITraceWrapper to one static trace source, which is
 * created once for the Outlook client.
 */
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Internal;

namespace Obrabex.Sdx.Office.Outlook.Diagnostics
{
    internal sealed class TracerWrapper : ITraceWrapper
    {
        private static readonly TraceSourceEx Tracer = ClientTraceSources.Create("Sdx.Client.Outlook");

        public void Trace<TEventCode>(TEventCode code, params object[] arguments) where TEventCode : struct
        {
            Tracer.Trace(code, arguments);
        }
    }
}
