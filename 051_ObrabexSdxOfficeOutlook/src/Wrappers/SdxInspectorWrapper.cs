/*
 * Wraps an Outlook Inspector window. On activation it refreshes the ribbon and the dialog lifetime
 * controller, and on close it reports itself through Closed. GetWrapperFor decides which
 * inspectors get a wrapper by reading the current item's message class.
 */
namespace Obrabex.Sdx.Office.Outlook.Wrappers
{
    using System;

    using CommonServiceLocator;

    using Obrabex.Libraries.Core.Functional;
    using Obrabex.libraries.OutlookDeveloperFramework.Com;

    using Microsoft.Office.Interop.Outlook;

    using Obrabex.Sdx.Office.Outlook.SecureMail.Interfaces;

    using Obrabex.ControlLibraries.UserDialogs.Factories;

    internal sealed partial class SdxInspectorWrapper
    {
        public static IServiceLocator ServiceLocator { get; set; }

        public Guid Id { get; private set; }

        private Inspector _inspector;

        private readonly IDialogLifetimeController _dialogLifetimeController;

        public object Item => _inspector;

        public event Action<SdxInspectorWrapper> Closed;

        private void InspectorActivate()
        {
            // Invalidates the add-in ribbon so its controls are queried again, then activates the
            // dialogs for this window.
            Globals.SwitchAddin.InvalidateRibbon();
            _dialogLifetimeController.Activate();
        }

        private void InspectorClose()
        {
            // Passes the wrapper itself rather than its Id, unlike the explorer wrapper.
            Closed?.Invoke(this);
        }

        #region Dispose

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~SdxInspectorWrapper()
        {
            Dispose(false);
        }

        #endregion

        public static Maybe<SdxInspectorWrapper> GetWrapperFor(Inspector inspector)
        {
            if (inspector == null) return null;
            var currentItem = inspector.CurrentItem;
            // Reads MessageClass by late-bound reflection, so any item type can be checked. Only
            // an exact, case-sensitive "IPM.Note" gets a wrapper; any other class yields None.
            return (currentItem.GetType().InvokeMember("MessageClass", System.Reflection.BindingFlags.GetProperty, null, currentItem, new object[] { }) as string) == "IPM.Note"
                       ? new SdxInspectorWrapper(inspector)
                       : Maybe<SdxInspectorWrapper>.None();
        }
    }
}
