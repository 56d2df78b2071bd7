/*
 * Per-user switches: twenty-one read-only values, each a nullable number or a string, four write
 * methods (device cookie, global-catalog result, IdP result and log level) and two listings of
 * registry keys split into expected and unexpected ones. EsiRegistry.CurrentUserSwitch builds a
 * new implementation on each call.
 */
using System.Collections.Generic;
using Obrabex.Libraries.Registrar.Models;

namespace Obrabex.Libraries.Registrar.CurrentUser
{
    public interface ICurrentUserSettings
    {
        int? WsFedMode { get; }
        string DeviceCookie { get; }
        string GcResult { get; }
        string IdpResult { get; }
        int? LogLevel { get; }
        int? LargeFileAttach { get; }
        int? LargeFileBar { get; }
        uint? LargeFileMaxKB { get; }
        uint? LargeFileMinKB { get; }
        int? LargeFileMode { get; }
        int? OutlookRbpButton { get; }
        int? OutlookRestrictionsButton { get; }
        int? OutlookSentPackagesButton { get; }
        uint? NoExpandCount { get; }
        string NoExpandList { get; }
        int? OutlookCategoriesColor { get; }
        int? OutlookDisableCategories { get; }
        string OutlookDisableCategoriesForLabels { get; }
        int? LftLinkDetection { get; }
        int? DemTextDetection { get; }
        int? AnonymousSend { get; }
        void WriteDeviceCookie(string deviceCookie);
        void WriteGlobalCatalog(string gcResult);
        void WriteIdpResult(string idpResult);
        /// <summary>
        /// Takes an unsigned value, while LogLevel reads back as a nullable signed int.
        /// </summary>
        void WriteLogLevel(uint logLevel);
        IEnumerable<KeyProperties> ExpectedKeys();
        IEnumerable<KeyProperties> UnexpectedKeys();
    }
}
