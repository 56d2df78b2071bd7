/*
 * Switch package facts for an email. SetPackageInfo fills some of them from a package, and the
 * remaining setters fill the rest.
 */
using System.Collections.Generic;
using Obrabex.Sdx.PackageProcessor;

namespace Obrabex.Sdx.Office.Outlook.Analytic.Journey
{
    public interface ISwitchAnalytics
    {
        bool IsEncrypted { get; set; }

        string SwitchHeader { get; set; }

        long PackageSize { get; set; }

        IEnumerable<string> Tags { get; set; }

        IEnumerable<string> KeyWords { get; set; }

        string ClassificationLabel { get; set; }

        void SetPackageInfo(IPackageInfo packageInfo);
    }

}
