/*
 * Groups two bool settings and an int OpinionBodyLength setting behind get-only properties read
 * through IPreventSettings. The internal constructor limits creation to this assembly, and the
 * logging decorator traces all three values.
 */
namespace Obrabex.Libraries.Configuration.PolicySettings
{
    public sealed class PreventSettings : IConfigurationGroup, IPreventSettings
    {

        internal PreventSettings(
            ConfigurationSetting<bool> outlookRbpButton,
            ConfigurationSetting<bool> enforcePrevent,
            ConfigurationSetting<int> opinionBodyLength)
        {
            OutlookRbpButton = outlookRbpButton;
            EnforcePrevent = enforcePrevent;
            OpinionBodyLength = opinionBodyLength;
        }

        #region Properties

        public ConfigurationSetting<bool> OutlookRbpButton { get; }

        public ConfigurationSetting<bool> EnforcePrevent { get; }

        public ConfigurationSetting<int> OpinionBodyLength { get; }

        #endregion
    }
}
