/*
 * Hooks an Outlook explorer's events to this wrapper's handlers and unhooks them once on disposal.
 * The constructor resolves dependencies through the static ServiceLocator, so Build must have set
 * it first. When disposing is true, the wrapper's preview view model is disposed too, which
 * deletes its temporary folder.
 */
namespace Obrabex.Sdx.Office.Outlook.Wrappers
{
    using System;
    using Microsoft.Office.Interop.Outlook;
    using Obrabex.ControlLibraries.UserDialogs.Factories;
    using Obrabex.Libraries.SessionManagement;
    using Obrabex.libraries.OutlookDeveloperFramework.OutlookExtenders;

    /// <summary>Binds the wrapper to its explorer's events; Dispose unhooks them.</summary>
    internal sealed partial class SdxExplorerWrapper
    {
        private bool _disposed;

        /// <summary>
        /// Without mailProperties, the static locator supplies them, so it has to be set before any
        /// wrapper is made.
        /// </summary>
        public SdxExplorerWrapper(Explorer explorer, IEsiSession session, IMailProperties mailProperties = null)
        {
            Id = Guid.NewGuid();
            _explorer = explorer;
            _session = session;
            MailProperties = mailProperties ?? ServiceLocator.GetInstance<IMailProperties>();
            _dialogLifetimeController = ServiceLocator.GetInstance<IDialogLifetimeController>();

            // Events are reached through ExplorerEvents_10_Event because Explorer's Activate and
            // Close are also method names on the interop type.
            ExplorerEvents_10_Event events = _explorer;
            events.SelectionChange += OnSelectionChange;
            events.InlineResponse += OnInlineResponse;
            events.InlineResponseClose += OnInlineResponseClose;
            events.Activate += ExplorerActivate;
            events.Close += ExplorerClose;
        }

        private void Dispose(bool disposing)
        {
            // Guards against a second call, so handlers are removed only once.
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            ExplorerEvents_10_Event events = _explorer;
            if (events != null)
            {
                events.SelectionChange -= OnSelectionChange;
                events.InlineResponse -= OnInlineResponse;
                events.InlineResponseClose -= OnInlineResponseClose;
                events.Activate -= ExplorerActivate;
                events.Close -= ExplorerClose;
            }

            // The preview view model is disposed only on the disposing path.
            if (disposing)
            {
                _previewViewModel?.Dispose();
            }
        }
    }
}
