using System;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.DialogEmitters;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Messages.Dlp;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.ProviderEmitters
{
    /// <summary>
    /// Provides emitters for security messages.
    /// </summary>
    /// <seealso cref="IActiveDemInfoEmitter" />
    internal sealed class DlpSecurityMessageEmitter : IActiveDemInfoEmitter
    {
        /// <summary>
        /// This emitter behaves the same as the other ActiveDEMInfo emitters. The message it sends
        /// carries no security-specific data.
        /// </summary>
        private readonly IMediator _mediator;

        /// <summary>
        /// Initializes a new instance of the <see cref="DlpSecurityMessageEmitter"/> class.
        /// </summary>
        /// <param name="mediator">The mediator.</param>
        public DlpSecurityMessageEmitter(IMediator mediator) => _mediator = mediator;

        /// <summary>
        /// Sends the specified correlation identifier.
        /// </summary>
        /// <param name="correlationId">The correlation identifier.</param>
        /// <param name="activeDemInfo">The active dem information.</param>
        /// <param name="completionEmitter">The completion emitter.</param>
        /// <seealso cref="IActiveDemInfoEmitter.Emit"/>
        public void Emit(Guid correlationId, ActiveDEMInfo activeDemInfo, IEmitter completionEmitter) =>
            _mediator.Send(new DlpActiveDemInfoMessage(correlationId, activeDemInfo, completionEmitter));
    }
}
