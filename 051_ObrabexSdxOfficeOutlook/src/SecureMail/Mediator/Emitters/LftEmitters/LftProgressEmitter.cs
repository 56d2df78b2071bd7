/*
 * Publishes a progress update for a running download to all notification handlers. Bundled with it
 * is the confirmation dialog to show if the user cancels. Both messages carry the caller's
 * correlation id.
 */
using Obrabex.ControlLibraries.DynamicTextControl.Contract;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Builders;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.LftEmitters
{
    internal sealed class LftProgressEmitter : ILftProgressEmitter
    {
        private readonly IMediator _mediator;
        private readonly IObrabexFileReader _obrabexFileReader;

        public LftProgressEmitter(IMediator mediator, IObrabexFileReader obrabexFileReader)
        {
            _mediator = mediator;
            _obrabexFileReader = obrabexFileReader;
        }

        public void Emit(string title, string progress, System.Guid correlationId)
        {
            // In this cancel prompt, the confirm button carries the localized No text and the
            // reject button carries the Yes text.
            var cancelMessage = LftDownloadCancelMessageBuilder.Create()
                .WithCommonBuilder(DialogCommonMessageBuilder.Create()
                    .WithTitle(_obrabexFileReader["WpfLftAreYouSureCancel"]).WithConfirmButton(_obrabexFileReader["WpfNo"])
                    .WithRejectButton(_obrabexFileReader["WpfYes"])
                    .WithCorrelationId(correlationId))
                .Build();
            
            // The text is the progress string, a blank line, then the localized closing note. For
            // example, progress "40%" gives "40%\r\n\r\n" followed by the note. WithUpdate(true)
            // sets the message's update flag, and the cancel prompt built above travels inside
            // this message.
            var message = LftDownloadMessageBuilder.Create()
                .WithCommonBuilder(DialogCommonMessageBuilder.Create()
                    .WithMessage($"{progress}\r\n\r\n{_obrabexFileReader["WpfPleaseNoteClosing"]}").WithTitle(title)
                    .WithConfirmButton(_obrabexFileReader["WpfCloseButton"])
                    .WithRejectButton(_obrabexFileReader["WpfCancel"])
                    .WithCorrelationId(correlationId))
                .WithUpdate(true)
                .WithCancelMessage(cancelMessage)
                .Build();

            _mediator.Publish(message);
        }
    }
}
