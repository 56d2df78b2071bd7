/*
 * Sends an access request for one media item through the session's service connection, with the
 * caller's message and the notify-on-decision flag, and returns the Guid the service gives back.
 */
using System;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.Libraries.SessionManagement.Requires
{
    public sealed class RequireSendAccessRequest : IRequireSendAccessRequest
    {
        private readonly IEsiSession _esiSession;

        public RequireSendAccessRequest(IEsiSession esiSession)
        {
            _esiSession = esiSession;
        }


        public Guid ProvideSendAccessRequest(MediaId mediaId, string message, bool notifyOnDecision)
        {
            return _esiSession.Services().SendAccessRequest(mediaId, message, notifyOnDecision);
        }
    }
}
