using System;
using Obrabex.Sdx.Office.Outlook.DataContracts;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Messages.Dlp;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.ProviderEmitters
{
    /// <summary>
    /// Provides messages for completion
    /// </summary>
    /// <seealso cref="ICompletionEmitter" />
    internal sealed class DlpCompletionMessageEmitter : ICompletionEmitter
    {
        /// <summary>
        /// Signals that the DLP check for this correlation id is complete, and carries the DEM info
        /// from the result.
        /// </summary>
        private readonly IMediator _mediator;

        /// <summary>
        /// Initializes a new instance of the <see cref="DlpCompletionMessageEmitter"/> class.
        /// </summary>
        /// <param name="mediator">
        /// The mediator instance responsible for routing messages to respective handler.
        /// </param>
        public DlpCompletionMessageEmitter(IMediator mediator) => _mediator = mediator;

        /// <summary>
        /// Emits the specified correlation identifier.
        /// </summary>
        /// <param name="correlationId">The correlation identifier.</param>
        /// <param name="demInfo">The dem information.</param>
        /// <seealso cref="ICompletionEmitter.Emit" />
        public void Emit(Guid correlationId, DemInfo demInfo) =>
            _mediator.Send(new DlpCompletedMessage(correlationId, demInfo));
    }
}
