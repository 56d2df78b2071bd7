/*
 * Publishes a download-progress dialog notification for a file transfer, with a nested
 * cancel-confirmation message attached to it. Emit first stores the owner window on the shared
 * lifetime controller. It then builds the cancel prompt and the main dialog message with the same
 * correlation id, and publishes the result through MediatR. Because Publish is used, the message
 * goes to every registered notification handler rather than to a single request handler.
 */
using MediatR;
using System;
using Obrabex.ControlLibraries.DynamicTextControl.Contract;
using Obrabex.ControlLibraries.UserDialogs.Factories;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Builders;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.LftEmitters
{
    internal sealed class LftShowDialogEmitter : ILftShowDialogEmitter
    {
        private readonly IMediator _mediator;
        private readonly IObrabexFileReader _obrabexFileReader;
        private readonly IDialogLifetimeController _dialogLifetimeController;

        public LftShowDialogEmitter(IMediator mediator, IObrabexFileReader obrabexFileReader, IDialogLifetimeController dialogLifetimeController)
        {
            _mediator = mediator;
            _obrabexFileReader = obrabexFileReader;
            _dialogLifetimeController = dialogLifetimeController;
        }

        public void Emit(string title, string progress, string filePath, Guid correlationId, IntPtr parentHandle)
        {
            // The parent travels on the shared controller rather than inside the message, so it
            // has to be set before Publish runs the handlers.
            _dialogLifetimeController.DialogParent = parentHandle;

            // Button roles are reversed compared with the main dialog: confirm carries the No text
            // and reject carries the Yes text. As a result, confirming the prompt declines the
            // cancel, and rejecting it accepts the cancel.
            var cancelMessage = LftDownloadCancelMessageBuilder.Create()
                .WithCommonBuilder((DialogCommonMessageBuilder.Create())
                    .WithTitle(_obrabexFileReader["WpfLftAreYouSureCancel"])
                    .WithConfirmButton(_obrabexFileReader["WpfNo"])
                    .WithRejectButton(_obrabexFileReader["WpfYes"])
                    .WithCorrelationId(correlationId))
                .Build();

            // The message text is the progress string, then a blank line, then the closing note.
            // The shared correlation id ties this dialog to its cancel prompt.
            var message = LftDownloadMessageBuilder.Create()
                .WithCommonBuilder((DialogCommonMessageBuilder.Create())
                    .WithMessage(progress + "\r\n\r\n" + _obrabexFileReader["WpfPleaseNoteClosing"])
                    .WithTitle(title)
                    .WithConfirmButton(_obrabexFileReader["WpfCloseButton"])
                    .WithRejectButton(_obrabexFileReader["WpfCancel"])
                    .WithCorrelationId(correlationId))
                .WithFilePath(filePath)
                .WithCancelMessage(cancelMessage)
                .Build();

            // The returned Task is not awaited, so Emit returns as soon as Publish hands control
            // back.
            _mediator.Publish(message);

        }
    }
}
