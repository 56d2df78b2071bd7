/*
 * Hooks an inspector's Activate and Close events on construction and removes them once on
 * disposal. The dialog lifetime controller comes from the static ServiceLocator, which must
 * already be set.
 */
namespace Obrabex.Sdx.Office.Outlook.Wrappers
{
    using System;
    using Microsoft.Office.Interop.Outlook;
    using Obrabex.ControlLibraries.UserDialogs.Factories;

    /// <summary>Binds the wrapper to its inspector's events; Dispose unhooks them.</summary>
    internal sealed partial class SdxInspectorWrapper
    {
        private bool _disposed;

        public SdxInspectorWrapper(Inspector inspector)
        {
            Id = Guid.NewGuid();
            _inspector = inspector;
            _dialogLifetimeController = ServiceLocator.GetInstance<IDialogLifetimeController>();

            // The cast reaches the events, whose names Inspector also uses for methods.
            InspectorEvents_10_Event events = _inspector;
            events.Activate += InspectorActivate;
            events.Close += InspectorClose;
        }

        private void Dispose(bool disposing)
        {
            // A second Dispose returns here, so handlers are never removed twice.
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            InspectorEvents_10_Event events = _inspector;
            if (events != null)
            {
                events.Activate -= InspectorActivate;
                events.Close -= InspectorClose;
            }
        }
    }
}
