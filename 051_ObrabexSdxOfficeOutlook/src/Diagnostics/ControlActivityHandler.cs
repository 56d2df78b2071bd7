/*
 * Traces each control activity to the add-in trace source: as ControlException with its exception
 * when it has one, otherwise as ControlMessage with its message. The activity's source is the
 * second argument either way.
 */
using Obrabex.Common.Diagnostics;
using Obrabex.ControlLibraries.UserDialogs.Activities;

namespace Obrabex.Sdx.Office.Outlook.Diagnostics
{
    public sealed class ControlActivityHandler : IControlActivityHandler
    {
        private readonly ITraceSource<AddinEventIds> _traceSource;

        public ControlActivityHandler(ITraceSource<AddinEventIds> traceSource) => _traceSource = traceSource;

        public void ActivityOccurred(ControlActivity controlActivity)
        {
            if (controlActivity.HasException)
            {
                _traceSource.Trace(AddinEventIds.ControlException, controlActivity.Exception, controlActivity.Source);
            }
            else
            {
                _traceSource.Trace(AddinEventIds.ControlMessage, controlActivity.Message, controlActivity.Source);
            }
        }
    }
}
