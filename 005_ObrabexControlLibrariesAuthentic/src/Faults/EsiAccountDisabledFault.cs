/*
 * A fault with a fixed code and an account-disabled message that wraps the caller's source and
 * inner fault; RefreshTokenAuthentication returns it on a disabled-account reply.
 */
using Obrabex.Libraries.Core;
using Obrabex.Libraries.Core.Functional;

namespace Obrabex.ControlLibraries.Authentication.Faults
{
    internal sealed class EsiAccountDisabledFault : Fault
    {
        public EsiAccountDisabledFault(FaultSource source, Fault innerFault)
            : base(3762290689, "Your Obrabex account is disabled", source, innerFault)
        {
        }
    }
}
