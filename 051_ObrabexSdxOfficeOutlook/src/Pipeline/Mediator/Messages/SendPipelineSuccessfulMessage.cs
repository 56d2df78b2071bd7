/*
 * Carries a successful send pipeline's result, analytics journey, mail item wrapper, container id
 * and email identifier to notification handlers.
 */
using MediatR;
using Obrabex.Libraries.SwitchPackager.Completors;
using Obrabex.Sdx.Office.Outlook.Analytic.Journey;
using Obrabex.Sdx.Office.Outlook.Send.Abstractions;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Mediator.Messages
{
    using System;

    internal class SendPipelineSuccessfulMessage : INotification
    {
        public PipelineResult Result { get; set; }
        public IEmailJourney EmailJourney { get; set; }
        public ISdxItemWrapperAbstraction SdxItemWrapperAbstraction { get; set; }
        public Guid ContainerId { get; set; }
        /// <summary>
        /// When this is null or empty, the opinion id store is left untouched in the receiver.
        /// </summary>
        public string EmailIdentifier { get; set; }
    }
}
