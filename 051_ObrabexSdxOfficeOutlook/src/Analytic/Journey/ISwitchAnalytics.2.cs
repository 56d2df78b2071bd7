/*
 * Describes a package for analytics (encryption flag, header, size, label, tags and keywords),
 * settable one by one or together from an IPackageInfo via SetPackageInfo.
 */
using Obrabex.Sdx.PackageProcessor;
using Obrabex.Sdx.Rbp.Client.Models;
using System.Collections.Generic;

namespace Obrabex.Sdx.Office.Outlook.Analytic.Journey
{
    public interface ISwitchAnalytics
    {
        bool IsEncrypted { get; set; }
        string SwitchHeader { get; set; }
        long PackageSize { get; set; }
        string ClassificationLabel { get; set; }
        IEnumerable<string> Tags { get; set; }
        IEnumerable<string> KeyWords { get; set; }
        void SetPackageInfo(IPackageInfo packageInfo);
    }
}
