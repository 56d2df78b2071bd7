/*
 * Creates the applied wrappers for Outlook keys and Outlook policy keys. Both dependencies are
 * injected once and shared. Each Create call returns a new wrapper around the same shared
 * dependency, so callers get separate wrapper objects that read the same underlying keys.
 */
using Obrabex.Libraries.Registrar.Contract;
using Obrabex.Libraries.Registrar.CurrentUser.Resiliency;
using Obrabex.Libraries.Registrar.Services;

namespace Obrabex.Libraries.Registrar.Factories
{
    internal sealed class OutlookKeysAppliedFactory : IOutlookKeysAppliedFactory
    {
        private readonly IOutlookKeys _outlookKeys;
        private readonly IOutlookPolicyKeys _outlookPolicyKeys;

        public OutlookKeysAppliedFactory( IOutlookKeys outlookKeys, IOutlookPolicyKeys outlookPolicyKeys )
        {
            _outlookKeys = outlookKeys;
            _outlookPolicyKeys = outlookPolicyKeys;
        }

        public IOutlookKeysApplied CreateOutlookKeys()
        {
            return new OutlookKeysApplied( _outlookKeys );
        }

        public IOutlookPolicyKeysApplied CreateOutlookPolicyKeys()
        {
            return new OutlookPolicyKeysApplied( _outlookPolicyKeys );
        }
    }
}
