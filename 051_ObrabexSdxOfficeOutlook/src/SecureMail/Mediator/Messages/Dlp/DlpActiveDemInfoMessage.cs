using System;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.DialogEmitters;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Messages.Dlp
{
    /// <summary>
    /// This message is used/handled when DEMs are found in the message.
    /// </summary>
    /// <seealso cref="DlpMessage" />
    internal sealed class DlpActiveDemInfoMessage : DlpMessage, MediatR.IRequest<bool>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DlpActiveDemInfoMessage" /> class.
        /// </summary>
        /// <param name="correlationId">The correlation identifier.</param>
        /// <param name="activeDemInfo">The active dem information containing details about the matching request tag.</param>
        /// <param name="emitter">The emitter corresponding to the type of active dem info message i.e. Mechanism, Question, Request Tag or Security.</param>
        public DlpActiveDemInfoMessage(
            Guid correlationId,
            ActiveDEMInfo activeDemInfo,
            IEmitter emitter)
        {
            // The emitter decides how a handler turns this active DEM info into a dialog. The
            // message only carries the emitter and does not act on it.
            Emitter = emitter;
            // The correlation id is stored unchanged, linking this message to the start message
            // and the replies for the same email.
            CorrelationId = correlationId;
            ActiveDemInfo = activeDemInfo;
        }

        /// <inheritdoc/>
        public override Guid CorrelationId { get; }

        /// <summary>
        /// Gets the active dem information containing details about the matching request tag.
        /// </summary>
        /// <value>
        /// The active dem information.
        /// </value>
        public ActiveDEMInfo ActiveDemInfo { get; }

        /// <summary>
        /// Gets the emitter corresponding to the type of active dem info message.
        /// </summary>
        /// <value>
        /// The emitter.
        /// </value>
        public IEmitter Emitter { get; }
    }
}
