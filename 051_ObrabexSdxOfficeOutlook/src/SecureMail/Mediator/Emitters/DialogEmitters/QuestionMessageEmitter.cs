/*
 * Forwards a question dialog to MediatR. Emit asks the injected question factory to create a
 * DlpQuestionMessage from the ActiveDEMInfo and correlation id, then passes it to IMediator.Send
 * for a single handler. No match filtering, text lookup or button setup happens here; all content
 * decisions sit in the factory.
 */
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Factories;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.DialogEmitters
{
    internal sealed class QuestionMessageEmitter : IEmitter
    {
        private readonly IMediator _mediator;

        private readonly IDlpQuestionMessageFactory _dlpQuestionMessageFactory;

        public QuestionMessageEmitter(IMediator mediator, IDlpQuestionMessageFactory dlpQuestionMessageFactory)
        {
            _mediator = mediator;
            _dlpQuestionMessageFactory = dlpQuestionMessageFactory;
        }

        public void Emit(ActiveDEMInfo activeDemInfo, System.Guid correlationId)
        {
            var message = BuildMessage(activeDemInfo, correlationId);
            _mediator.Send(message);
        }

        private DlpQuestionMessage BuildMessage(ActiveDEMInfo activeDemInfo,System.Guid correlationId)
        {
           return _dlpQuestionMessageFactory.Create(activeDemInfo,correlationId);
        }
     }
}
