/*
 * Read-only view of the Outlook group, holding one flag that defaults to true.
 */
namespace Obrabex.Libraries.Configuration.PolicySettings
{
    public interface IOutlookSettings
    {
        ConfigurationSetting<bool> UseNewOutlookWarningEnabled { get; }
    }
}
