/*
 * Wraps an Outlook Explorer window and turns its activate, close, selection and inline-response
 * callbacks into this class's own events and calls. Close reports the wrapper's Id, and a
 * selection change passes on the selected item only when exactly one is selected. Activation is
 * forwarded to the dialog lifetime controller. The preview view model is built on first use from
 * the static ServiceLocator, which must be set before then.
 */
namespace Obrabex.Sdx.Office.Outlook.Wrappers
{
    using System;
    using System.Runtime.InteropServices;

    using CommonServiceLocator;

    using Obrabex.Libraries.SessionManagement;
    using Obrabex.libraries.OutlookDeveloperFramework.Com;
    using Obrabex.libraries.OutlookDeveloperFramework.OutlookExtenders;

    using Microsoft.Office.Interop.Outlook;

    using Obrabex.Sdx.Office.Outlook.SecureMail;
    using Obrabex.Sdx.Office.Outlook.SecureMail.Interfaces;
    using Obrabex.Sdx.Office.Outlook.SecureMail.ViewModels;

    using Obrabex.ControlLibraries.UserDialogs.Factories;

    internal sealed partial class SdxExplorerWrapper
    {
        public Guid Id { get; private set; }

        private Explorer _explorer;

        private readonly IEsiSession _session;

        private SdxPreviewViewModel _previewViewModel;

        private readonly IDialogLifetimeController _dialogLifetimeController;

        public IMailProperties MailProperties;

        public event Action<Guid> Closed;

        public event Action<object> InlineResponse;

        public event Action<object> InlineResponseClose;

        public event Action<object> OnSelectionChanged;

        public static CommonServiceLocator.IServiceLocator ServiceLocator { get; set; }

        public object Item => _explorer;

        /// <summary>
        /// Created once on first access and reused for the wrapper's lifetime.
        /// </summary>
        public SdxPreviewViewModel PreviewViewModel =>
            _previewViewModel ?? (_previewViewModel = new SdxPreviewViewModel(ServiceLocator.GetInstance<IMediaInfoProvider>(), _session));


        private void ExplorerActivate()
        {
            _dialogLifetimeController.Activate();
        }

        private void OnInlineResponse(object item)
        {
            InlineResponse?.Invoke(item);
        }

        private void OnInlineResponseClose()
        {
            // Passes the explorer's current inline response as read when the close fires.
            InlineResponseClose?.Invoke(_explorer.ActiveInlineResponse);
        }

        private void OnSelectionChange()
        {
            // Skips reading the COM selection entirely when nobody has subscribed.
            if (OnSelectionChanged != null)
            {
                try
                {
                    // Outlook's COM collections start at 1, so index 1 is the only item. Empty
                    // selections and multi-selections raise nothing, and a COMException while
                    // reading the selection is swallowed.
                    using (var selection = _explorer.Selection.WithComCleanup())
                    {
                        if (selection.Resource != null && selection.Resource.Count == 1)
                        {
                            OnSelectionChanged(selection.Resource[1]);
                        }
                    }
                }
                catch (COMException)
                {

                }
            }
        }

        private void ExplorerClose()
        {
            Closed?.Invoke(Id);
        }

        #region Dispose

        public void Dispose()
        {
            // Routes to Dispose(bool) with disposing set to true, then stops the finalizer from
            // running later.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~SdxExplorerWrapper()
        {
            Dispose(false);
        }

        #endregion
    }
}
