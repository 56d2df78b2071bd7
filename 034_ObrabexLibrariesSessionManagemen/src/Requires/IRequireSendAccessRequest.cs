/*
 * Declares a dependency that submits an access request for a media id with a message and
 * notification flag, returning a Guid.
 */
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using System;

namespace Obrabex.Libraries.SessionRequirements
{
    public interface IRequireSendAccessRequest
    {
        Guid ProvideSendAccessRequest(MediaId mediaId, string message, bool notifyOnDecision);
    }
}
