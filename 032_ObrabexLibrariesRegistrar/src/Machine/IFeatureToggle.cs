/*
 * Five feature flags, each a Maybe<bool>, so a missing setting stays distinct from an explicit
 * true or false.
 */
using Obrabex.Libraries.Core.Functional;

namespace Obrabex.Libraries.Registrar.Machine
{
    public interface IFeatureToggle
    {
        Maybe<bool> SentPackageIsEnabled { get; }
        Maybe<bool> GlobalCatalogIsEnabled { get; }
        Maybe<bool> AnalyticsIsEnabled { get; }
        Maybe<bool> EnforcePreventIsEnabled { get; }
        Maybe<bool> ProtectIsEnabled { get; }
    }
}
