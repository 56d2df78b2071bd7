/*
 * Turns an ActiveDEMInfo into a DlpSecurityMessage that shows plain content text, then hands it to
 * IMediator.Send, which routes it to a single request handler. The text comes from the info's
 * MessageText or, when that is null, from a localized fallback read by key. The information
 * control data builder then splits that text into the dialog's title and message. The dialog
 * carries the info's tags, the filtered captured matches and a single OK button.
 */
using System.Linq;
using Obrabex.ControlLibraries.DynamicTextControl.Contract;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Builders;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Office.Outlook.Dialogs;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.DialogEmitters
{
    public sealed class ContentMessageEmitter : IEmitter
    {
        private readonly IMediator _mediator;
        private readonly IInformationControlDataBuilder _informationControlDataBuilder;

        private readonly IObrabexFileReader _obrabexFileReader;

        public ContentMessageEmitter(IMediator mediator, IInformationControlDataBuilder informationControlDataBuilder, IObrabexFileReader obrabexFileReader)
        {
            _mediator = mediator;
            _informationControlDataBuilder = informationControlDataBuilder;
            _obrabexFileReader = obrabexFileReader;
        }

        public void Emit(ActiveDEMInfo activeDemInfo, System.Guid correlationId)
        {
            var message = BuildMessageWithCapturedMatches(activeDemInfo, correlationId);
            _mediator.Send(message);
        }

        private DlpSecurityMessage BuildMessageWithCapturedMatches(ActiveDEMInfo activeDemInfo, System.Guid correlationId)
        {
            // Only null falls back to the localized text; an empty MessageText is passed on
            // unchanged.
            var messageContent = activeDemInfo.MessageText ?? _obrabexFileReader["NoDemsFoundForMessage"];
            var informationControlData = _informationControlDataBuilder.FromContent(messageContent);

            // Matches whose category begins with "#" are left out of the dialog. The filter is
            // deferred LINQ, so it runs only when the builder or a later consumer enumerates the
            // sequence.
            var matches = activeDemInfo
                .CapturedMatches
                .ToDlpMatches(activeDemInfo)
                .Where(e => !e.Category.StartsWith("#"));

            return DlpSecurityMessageBuilder.Create()
                .WithCommonBuilder(DialogCommonMessageBuilder.Create()
                    .WithTitle(informationControlData.Title)
                    .WithMessage(informationControlData.Message)
                    .WithCorrelationId(correlationId)
                    .WithOkButton(_obrabexFileReader["WpfOK"])
                    .WithTags(activeDemInfo.Tags)
                    .WithMatches(matches))
                .Build();
        }
    }
}
