/*
 * Decides once, at construction, whether both the Outlook checker and the policy checker report
 * resiliency keys applied for one version; the result never refreshes afterwards.
 */
using Obrabex.Libraries.Registrar.Contract;

namespace Obrabex.Libraries.Registrar.Models
{
    public sealed class ResiliencyKeysApplied
    {
        public bool BothKeysApplied { get; }
        public string Version { get; }

        public ResiliencyKeysApplied(IOutlookKeysApplied outlookKeysApplied, IOutlookPolicyKeysApplied outlookPolicyKeysApplied, string version)
        {
            Version = version;

            // && short-circuits, so when the first check fails the policy checker is never called.
            BothKeysApplied = outlookKeysApplied.ResiliencyKeysForVersionIsApplied(version) && outlookPolicyKeysApplied.ResiliencyKeysForVersionIsApplied(version);
        }
    }
}
