using System;
using System.Collections.Generic;
using System.Linq;
using Obrabex.Common.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Events;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.Internal.ActivityMonitoring
{
    /// <summary>
    /// Monitors the state of Outlook as an application, state is determined by any active
    /// window, such as an explorer or mail item.
    /// </summary>
    internal sealed class OutlookActivityMonitor
    {
        private readonly IMediator _mediator;
        private readonly ITraceSource<AddinEventIds> _traceSource;

        private readonly List<IActivityMonitor> _activityMonitors = new List<IActivityMonitor>();
        private bool? _wasActiveWhenLastChecked;

        /// <summary>
        /// Create an <see cref="OutlookActivityMonitor"/> which can monitor the state of the application.
        /// </summary>
        /// <param name="mediator">A mediator to send changes to.</param>
        /// <param name="traceSource">A trace source for logging.</param>
        public OutlookActivityMonitor(
            IMediator mediator,
            ITraceSource<AddinEventIds> traceSource)
        {
            _mediator = mediator;
            _traceSource = traceSource;
        }

        /// <summary>
        /// Follows the explorers and inspectors Outlook opens from now on, and the explorer already
        /// open.
        /// </summary>
        public void Attach(Microsoft.Office.Interop.Outlook.Application application)
        {
            application.Explorers.NewExplorer += application_NewExplorer;
            application.Inspectors.NewInspector += application_NewInspector;
            var explorer = application.ActiveExplorer();
            if (explorer != null)
            {
                application_NewExplorer(explorer);
            }
        }

        /// <summary>
        /// Each new explorer gets its own monitor, so a second explorer window is tracked
        /// separately from the first.
        /// </summary>
        private void application_NewExplorer(Microsoft.Office.Interop.Outlook.Explorer explorer)
        {
            AddActivityMonitor(new ExplorerActivityMonitor(explorer, _traceSource));
        }

        private void application_NewInspector(object inspector)
        {
            // The "as" cast yields null when the object is not an Inspector, and that null is
            // passed on to the monitor unchanged.
            AddActivityMonitor(new InspectorActivityMonitor(inspector as Microsoft.Office.Interop.Outlook.Inspector, _traceSource));
        }

        /// <summary>
        /// The handler is attached before the monitor is stored, so a state change raised by any
        /// tracked window triggers a full re-evaluation.
        /// </summary>
        private void AddActivityMonitor(IActivityMonitor activityMonitor)
        {
            activityMonitor.ActiveStateChanged += activityMonitor_ActiveStateChanged;
            _activityMonitors.Add(activityMonitor);
        }

        /// <summary>
        /// Closed monitors are pruned on every state change before the overall state is computed,
        /// so closed windows never count as active.
        /// </summary>
        private void activityMonitor_ActiveStateChanged(object sender, EventArgs e)
        {
            Predicate<IActivityMonitor> isClosed = x => x.IsClosed;

            // Handlers are detached before the monitors are removed from the list, so their
            // references can still be reached here.
            foreach (var closedActivityMonitor in _activityMonitors.Where(x => isClosed(x)))
            {
                closedActivityMonitor.ActiveStateChanged -= activityMonitor_ActiveStateChanged;
            }

            _activityMonitors.RemoveAll(isClosed);

            // Outlook counts as active while at least one remaining explorer or inspector is
            // active; with no monitors left it is inactive.
            var isActive = _activityMonitors.Any(x => x.IsActive);

            // A null last state means nothing has been published yet, so the first check always
            // publishes; after that, only real transitions do.
            if (_wasActiveWhenLastChecked == null || isActive != _wasActiveWhenLastChecked)
            {
                var explorerCount = _activityMonitors.OfType<ExplorerActivityMonitor>().Count();
                var inspectorCount = _activityMonitors.OfType<InspectorActivityMonitor>().Count();

                _traceSource.Trace(
                    isActive ? AddinEventIds.ActiveStateChanged : AddinEventIds.ActiveStateChangedToInactive,
                    explorerCount,
                    inspectorCount);

                // The published counts reflect the monitors left after pruning, for example one
                // explorer and two inspectors gives (1, 2, isActive).
                _mediator.Publish(new OutlookActiveStateChangedEvent(explorerCount, inspectorCount, isActive));
                _wasActiveWhenLastChecked = isActive;
            }
        }
    }
}
