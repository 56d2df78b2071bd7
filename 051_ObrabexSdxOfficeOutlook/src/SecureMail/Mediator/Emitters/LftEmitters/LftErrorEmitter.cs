/*
 * Publishes a notification describing a failed download. It carries a localized title, an OK
 * confirm button, the exception itself and the add-in version. The exception's Message becomes the
 * dialog text; a null exception yields an empty text but is still passed to WithException. The
 * version is read from Utilities and formatted by ToDateString before it is attached.
 */
using System;
using Obrabex.ControlLibraries.DynamicTextControl.Contract;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Builders;
using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.LftEmitters
{
    internal sealed class LftErrorEmitter : ILftErrorEmitter
    {
        private readonly IMediator _mediator;
        private readonly IObrabexFileReader _obrabexFileReader;

        public LftErrorEmitter(IMediator mediator, IObrabexFileReader obrabexFileReader)
        {
            _mediator = mediator;
            _obrabexFileReader = obrabexFileReader;
        }

        public void Emit(Exception ex, System.Guid correlationId)
        {
            var message = LftErrorMessageBuilder.Create()
                .WithCommonBuilder(DialogCommonMessageBuilder.Create()
                    .WithCorrelationId(correlationId)
                    .WithTitle(_obrabexFileReader["WpfLftError"])
                    .WithMessage(ex?.Message ?? "")
                    .WithConfirmButton(_obrabexFileReader["WpfOK"]))
                .WithException(ex)
                .WithVersion(Utilities.GetAddinVersion().ToDateString())
                .Build();

            _mediator.Publish(message);
        }
    }
}
