/*
 * Base for monitors that follow one Outlook window object of type T: they trace its opening,
 * closing and changes of active state, and raise ActiveStateChanged when that state changes. A
 * subclass hooks the window's events in RegisterEventHandlers, which the constructor calls. It
 * reports those events through SetIsActive and Close, and Close unhooks them.
 */
using System;
using Microsoft.Office.Interop.Outlook;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using Obrabex.Common.Diagnostics;

namespace Obrabex.Sdx.Office.Outlook.Internal.ActivityMonitoring
{
    internal abstract class ActivityMonitorBase<T> : IActivityMonitor
    {
        private readonly T _item;
        private readonly ITraceSource<AddinEventIds> _traceSource;
        /// <summary>
        /// Null until the first SetIsActive call, so even a first SetIsActive(false) differs from
        /// null, counts as a change and raises ActiveStateChanged.
        /// </summary>
        private bool? _isActive;
        private bool _isClosed;

        public abstract string Name { get; }

        /// <summary>
        /// Name and RegisterEventHandlers run here, before the subclass constructor body, so
        /// overrides must not rely on fields that body sets.
        /// </summary>
        protected ActivityMonitorBase(T item, ITraceSource<AddinEventIds> traceSource)
        {
            _item = item;
            _traceSource = traceSource;
            _traceSource.Trace(AddinEventIds.OutlookWindowOpened, typeof(T).Name, Name);
            RegisterEventHandlers();
        }

        protected abstract void RegisterEventHandlers();
        protected abstract void DeregisterEventHandlers();

        public event EventHandler ActiveStateChanged;

        public bool IsActive => _isActive ?? false;
        public bool IsClosed => _isClosed;
        protected T Item => _item;

        protected void Close()
        {
            // Repeated calls do nothing after the first. The flag is set before SetIsActive raises
            // the event, so listeners already see IsClosed true.
            if (!_isClosed)
            {
                _isClosed = true;
                SetIsActive(false);
                _traceSource.Trace(AddinEventIds.OutlookWindowClosed, typeof(T).Name, Name);
                DeregisterEventHandlers();
            }
        }

        protected void SetIsActive(bool isActive)
        {
            if (_isActive == isActive)
                return;

            _isActive = isActive;
            _traceSource.Trace(AddinEventIds.OutlookWindowActiveStateChanged, typeof(T).Name, Name, IsActive);
            ActiveStateChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
