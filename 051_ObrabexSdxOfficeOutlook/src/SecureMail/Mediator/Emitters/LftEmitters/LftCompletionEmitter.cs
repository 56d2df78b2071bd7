/*
 * Publishes a notification that a download has finished, carrying the full file path and a dialog
 * with a close button. Only the file-name part of the path is inserted into the localized success
 * text; for example, a path ending in "report.pdf" shows just "report.pdf". Publish hands the
 * message to every registered notification handler, not just one.
 */
using System.IO;
using Obrabex.ControlLibraries.DynamicTextControl.Contract;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Builders;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.LftEmitters
{
    internal sealed class LftCompletionEmitter : ILftCompletionEmitter
    {
        private readonly IMediator _mediator;
        private readonly IObrabexFileReader _obrabexFileReader;

        public LftCompletionEmitter(IMediator mediator, IObrabexFileReader obrabexFileReader)
        {
            _mediator = mediator;
            _obrabexFileReader = obrabexFileReader;
        }

        public void Emit(string filePath, System.Guid correlationId)
        {
            var message = LftDownloadCompletedMessageBuilder.Create()
                .WithCommonBuilder(DialogCommonMessageBuilder.Create()
                    .WithMessage(_obrabexFileReader.ReplaceWithParameters("WpfLftDownloadedSuccessfully",
                        Path.GetFileName(filePath)))
                    .WithTitle(_obrabexFileReader["WpfDownload"]).WithRejectButton(_obrabexFileReader["WpfCloseButton"])
                    .WithCorrelationId(correlationId))
                .WithFilePath(filePath)
                .Build();

            _mediator.Publish(message);
        }
    }
}
