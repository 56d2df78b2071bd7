/*
 * Builds the large file settings group from five settings, each allowed from both the current user
 * and the local machine registry.
 */
using Autofac;
using Obrabex.Libraries.Configuration.Internals;
using Obrabex.Libraries.Configuration.PolicySettings;
using Obrabex.Libraries.Registrar.CurrentUser;
using Obrabex.Libraries.Registrar.Machine;

namespace Obrabex.Libraries.Configuration.Internals.Providers
{
    internal sealed class LftSettingsProvider : IConfigurationGroupProvider<LftSettings>
    {
        public LftSettings Get(IConfigurationSettingFactory settingFactory)
        {

            var fileAttachment = settingFactory.GetBool("LargeFileAttach", true, o => o.UseCurrentUserRegistry().UseLocalMachineRegistry());
            var bar = settingFactory.GetBool("LargeFileBar", true, o => o.UseCurrentUserRegistry().UseLocalMachineRegistry());
            // Both size limits are unsigned; the maximum defaults to 0 and the minimum to 10000
            // when no store yields a value.
            var maxSizeLimit = settingFactory.GetUint("LargeFileMaxKB", 0, o => o.UseCurrentUserRegistry().UseLocalMachineRegistry());
            var minSizeLimit = settingFactory.GetUint("LargeFileMinKB", 10000, o => o.UseCurrentUserRegistry().UseLocalMachineRegistry());
            // LargeFileMode is a signed integer defaulting to 2.
            var lftMode = settingFactory.GetInt("LargeFileMode", 2, o => o.UseCurrentUserRegistry().UseLocalMachineRegistry());

            // Arguments follow the constructor's order: attach flag, bar flag, maximum, minimum,
            // then mode.
            return new LftSettings(fileAttachment, bar, maxSizeLimit, minSizeLimit, lftMode);
        }
    }
}
