/*
 * Watches one Outlook Inspector window, mapping its activate and deactivate handlers to
 * active-state changes and its close handler to the base class's one-time Close.
 */
using Obrabex.Common.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using Microsoft.Office.Interop.Outlook;

namespace Obrabex.Sdx.Office.Outlook.Internal.ActivityMonitoring
{
    internal sealed partial class InspectorActivityMonitor : ActivityMonitorBase<Inspector>
    {
        internal InspectorActivityMonitor(Inspector inspector, ITraceSource<AddinEventIds> traceSource)
            : base(inspector, traceSource)
        {
        }

        /// <summary>
        /// The caption is read live from the Inspector on each access, including by the base
        /// constructor's opening trace.
        /// </summary>
        public override string Name => Item.Caption;

        private void inspector_Activate()
        {
            // Raises ActiveStateChanged only when the state actually changes.
            SetIsActive(true);
        }

        private void inspector_Deactivate()
        {
            SetIsActive(false);
        }

        private void inspector_Close()
        {
            Close();
        }
    }
}
