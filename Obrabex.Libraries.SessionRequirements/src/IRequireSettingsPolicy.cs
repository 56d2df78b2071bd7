using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;

namespace Obrabex.Libraries.SessionRequirements
{
    /// <summary>
    /// Provides the settings policy of the current session.
    /// </summary>
    public interface IRequireSettingsPolicy
    {
        SettingsPolicy ProvideSettingsPolicy();
    }
}
