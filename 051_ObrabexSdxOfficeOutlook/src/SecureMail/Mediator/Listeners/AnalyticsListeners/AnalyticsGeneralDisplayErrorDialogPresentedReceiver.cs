/*
 * Records that a general error dialog was shown. It handles the presented message by passing the
 * info-panel text to IDialogAnalytics.DialogPresented through IMarshalObject.
 */
using Obrabex.Sdx.Office.Outlook.Analytic.Dialogs;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages.Analytics;
using System.Threading;
using System.Threading.Tasks;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.AnalyticsListeners
{
    internal sealed class AnalyticsGeneralDisplayErrorDialogPresentedReceiver : INotificationHandler<GeneralDisplayErrorDialogPresentedMessage>
    {
        private readonly IDialogAnalytics _dialogAnalytics;
        private readonly IMarshalObject _marshalObject;

        public AnalyticsGeneralDisplayErrorDialogPresentedReceiver(IDialogAnalytics dialogAnalytics, IMarshalObject marshalObject)
        {
            _dialogAnalytics = dialogAnalytics;
            _marshalObject = marshalObject;
        }

        public Task Handle(GeneralDisplayErrorDialogPresentedMessage notification, CancellationToken cancellationToken)
        {
            // The DialogPresented call is handed to RunOnMainThread rather than invoked directly.
            // Handle then returns an already completed task.
            _marshalObject.RunOnMainThread(_dialogAnalytics.DialogPresented, notification.SourceMessage.InfoPanel.Message);

            return Task.CompletedTask;
        }
    }
}
