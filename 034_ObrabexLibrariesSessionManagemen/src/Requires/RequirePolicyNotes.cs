/*
 * Fetches policy notes for one media item through the session's service connection. The media id
 * and the array of note ids are passed unchanged, and the service's sequence is returned directly.
 */
using System.Collections.Generic;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.Libraries.SessionManagement.Requires
{
    public sealed class RequirePolicyNotes : IRequirePolicyNotes
    {
        private readonly IEsiSession _esiSession;

        public RequirePolicyNotes(IEsiSession esiSession)
        {
            _esiSession = esiSession;
        }

        public IEnumerable<PolicyNote> ProvidePolicyNotes(MediaId mediaId, string[] policyNoteIds)
        {
            return _esiSession.Services().GetPolicyNotes(mediaId, policyNoteIds);
        }
    }
}
