/*
 * Checks a package's total size against the limit supplied by IAttachmentSizeCalculator.
 */
using Obrabex.Sdx.PackageProcessor;
using Optional;

namespace Obrabex.Sdx.Office.Outlook.Send.EmailSendContext
{
    class SendContextErrorSizeValidation : ISendContextErrorValidation
    {
        private readonly IPackageInfo _packageInfo;
        private readonly IAttachmentSizeCalculator _attachmentSizeCalculator;

        public SendContextErrorSizeValidation(IPackageInfo packageInfo, IAttachmentSizeCalculator attachmentSizeCalculator)
        {
            _packageInfo = packageInfo;
            _attachmentSizeCalculator = attachmentSizeCalculator;
        }

        /// <summary>
        /// The total size is divided by 1024 before the comparison, and a size exactly at the limit
        /// passes. Both outcomes carry true, so only Some versus None tells a package within the
        /// limit from one over it. Example: 10485760 / 1024 = 10240, which against a limit of 10240
        /// gives Some.
        /// </summary>
        public Option<bool, bool> ValidateSize()
        {
            if (_packageInfo.GetTotalSize() / 1024 <= _attachmentSizeCalculator.MaxSize())
            {
                return Option.Some<bool, bool>(true);
            }

            return Option.None<bool, bool>(true);
        }
    }
}
