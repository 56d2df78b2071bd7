/*
 * Mutable holder of switch package facts. Tags and KeyWords start as empty lists rather than null.
 */
using System.Collections.Generic;
using Obrabex.Sdx.PackageProcessor;

namespace Obrabex.Sdx.Office.Outlook.Analytic.Journey
{
    public class SwitchAnalytics : ISwitchAnalytics
    {
        public bool IsEncrypted { get; set; }

        public string SwitchHeader { get; set; }

        public long PackageSize { get; set; }

        public IEnumerable<string> Tags { get; set; } = new List<string>();

        public IEnumerable<string> KeyWords { get; set; } = new List<string>();

        public string ClassificationLabel { get; set; }

        /// <summary>
        /// Overwrites only Tags and ClassificationLabel. KeyWords, IsEncrypted, SwitchHeader and
        /// PackageSize keep whatever was set before.
        /// </summary>
        public void SetPackageInfo(IPackageInfo packageInfo)
        {
            Tags = packageInfo.Properties.TagList;
            ClassificationLabel = packageInfo.Properties.SecurityLabelId;
        }
    }
}
