/*
 * Declares a dependency that returns the policy notes for a media id, given an array of policy
 * note ids.
 */
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using System.Collections.Generic;

namespace Obrabex.Libraries.SessionRequirements
{
    public interface IRequirePolicyNotes
    {
        IEnumerable<PolicyNote> ProvidePolicyNotes(MediaId mediaId, string[] policyNoteIds);
    }
}
