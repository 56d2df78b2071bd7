/*
 * Watches one Outlook Explorer window, turning its activate and deactivate handlers into the base
 * class's active state and its close handler into the base class's one-time Close.
 */
using Obrabex.Common.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using Microsoft.Office.Interop.Outlook;

namespace Obrabex.Sdx.Office.Outlook.Internal.ActivityMonitoring
{
    internal sealed partial class ExplorerActivityMonitor : ActivityMonitorBase<Explorer>
    {
        internal ExplorerActivityMonitor(Explorer explorer, ITraceSource<AddinEventIds> traceSource)
            : base(explorer, traceSource)
        {
        }

        /// <summary>
        /// Read from the Explorer on each access, so traces show the caption current at that
        /// moment.
        /// </summary>
        public override string Name => Item.Caption;

        private void explorer_Activate()
        {
            SetIsActive(true);
        }

        private void explorer_Deactivate()
        {
            SetIsActive(false);
        }

        private void explorer_Close()
        {
            // A second close event finds IsClosed already set in the base class and is ignored.
            Close();
        }
    }
}
