using System;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.DialogEmitters;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Messages.Dlp;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.ProviderEmitters
{
    /// <summary>
    /// Provides emitters for tag request messages.
    /// </summary>
    /// <seealso cref="IActiveDemInfoEmitter" />
    internal sealed class DlpTagRequestMessageEmitter : IActiveDemInfoEmitter
    {
        /// <summary>
        /// This emitter forwards the correlation id, the active DEM info and the completion emitter
        /// without change, in the same way as its sibling emitters.
        /// </summary>
        private readonly IMediator _mediator;

        /// <summary>
        /// Initializes a new instance of the <see cref="DlpTagRequestMessageEmitter"/> class.
        /// </summary>
        /// <param name="mediator">The mediator.</param>
        public DlpTagRequestMessageEmitter(IMediator mediator) => _mediator = mediator;

        /// <summary>
        /// Emits the specified correlation identifier.
        /// </summary>
        /// <param name="correlationId">The correlation identifier.</param>
        /// <param name="activeDemInfo">The active dem information.</param>
        /// <param name="completionEmitter">The completion emitter.</param>
        /// <seealso cref="IActiveDemInfoEmitter.Emit" />
        public void Emit(Guid correlationId, ActiveDEMInfo activeDemInfo, IEmitter completionEmitter) =>
            _mediator.Send(new DlpActiveDemInfoMessage(correlationId, activeDemInfo, completionEmitter));
    }
}
