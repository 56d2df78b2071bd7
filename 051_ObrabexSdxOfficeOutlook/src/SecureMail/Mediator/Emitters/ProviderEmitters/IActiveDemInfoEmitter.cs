using System;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.DialogEmitters;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.ProviderEmitters
{
    /// <summary>
    /// Emits a request to the UI for the DEM info and routes its completion through the given
    /// emitter.
    /// </summary>
    internal interface IActiveDemInfoEmitter
	{
        /// <summary>
        /// Emits messages to the UI with configurable EmitCompletion function
        /// </summary>
        /// <param name="correlationId">The id to reply with</param>
        /// <param name="activeDemInfo">The deminfo to send</param>
        /// <param name="completionEmitter">The emitter to use for sending completions, if null the default will be used</param>
        void Emit(Guid correlationId, ActiveDEMInfo activeDemInfo, IEmitter completionEmitter);
    }
}
