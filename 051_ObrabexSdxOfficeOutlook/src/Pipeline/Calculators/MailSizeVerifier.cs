/*
 * Decides whether a package is too large by comparing its size in KB with the larger of the item's
 * submit limit and the large-file minimum. The second check applies only when large-file content
 * is present.
 */
using System;
using System.Linq;
using Obrabex.Libraries.Configuration.PolicySettings;
using Obrabex.Sdx.Office.Outlook.Send.Abstractions;
using Obrabex.Sdx.PackageProcessor;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Calculators
{
    internal class MailSizeVerifier
    {
        private readonly ISdxItemWrapperAbstraction _wrapper;
        private readonly ILftSettings _lftSettings;

        public MailSizeVerifier(ISdxItemWrapperAbstraction wrapper,
            ILftSettings lftSettings)
        {
            _wrapper = wrapper;
            _lftSettings = lftSettings;
        }

        public bool PackageSizeIsInvalid(IPackageInfo packageInfo)
        {
            // Example: limits of 20480 and 10240 give 20480, and a 26214400-byte package is 25600
            // KB, so it is invalid.
            return packageInfo.GetTotalSize() / 1024 > Math.Max(_wrapper.GetMaxSubmitMessageSize(), _lftSettings.LargeFileMinKB.Value);
        }

        public bool LftPackageSizeIsInvalid(IPackageInfo packageInfo)
        {
            // Because of the short-circuit, the size is not checked at all when there is no
            // backing file and large-file mode is off.
            return (_wrapper.AttachmentsViewModel.Attachments.Any(a=>a.IsBackingFile()) || _wrapper.AttachmentsViewModel.LargeFileActive) && PackageSizeIsInvalid(packageInfo);
        }
    }
}
