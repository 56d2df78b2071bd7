/*
 * Groups two bool detection settings and an int KeepEncrypted setting behind get-only properties
 * read through IEmailReadSettings. The internal constructor limits creation to this assembly, and
 * the logging decorator traces all three values.
 */
namespace Obrabex.Libraries.Configuration.PolicySettings
{
    public sealed class EmailReadSettings : IConfigurationGroup, IEmailReadSettings
    {

        internal EmailReadSettings(
            ConfigurationSetting<bool> demTextDetection,
            ConfigurationSetting<bool> lftLinkDetection,
            ConfigurationSetting<int> keepEncrypted)
        {
            DemTextDetection = demTextDetection;
            LftLinkDetection = lftLinkDetection;
            KeepEncrypted = keepEncrypted;
        }

        #region Properties

        public ConfigurationSetting<bool> DemTextDetection { get; }

        public ConfigurationSetting<bool> LftLinkDetection { get; }

        public ConfigurationSetting<int> KeepEncrypted { get; }

        #endregion
    }
}
