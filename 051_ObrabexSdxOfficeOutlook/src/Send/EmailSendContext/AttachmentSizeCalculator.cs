/*
 * Computes the size limit for an item as the larger of the wrapper's maximum submit message size
 * and the LargeFileMinKB value from the LFT settings.
 */
using System;
using Obrabex.Libraries.Configuration.PolicySettings;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;

namespace Obrabex.Sdx.Office.Outlook.Send.EmailSendContext
{
    class AttachmentSizeCalculator : IAttachmentSizeCalculator
    {
        private readonly ISdxItemWrapper _wrapper;
        private readonly ILftSettings _lftSettings;

        public AttachmentSizeCalculator(ISdxItemWrapper wrapper, ILftSettings lftSettings)
        {
            _wrapper = wrapper;
            _lftSettings = lftSettings;
        }

        public long MaxSize()
        {
            // Example: a submit limit of 10240 and a LargeFileMinKB of 20000 give 20000. The size
            // validator compares this result against a size divided by 1024.
            return Math.Max(_wrapper.GetMaxSubmitMessageSize(), (long)_lftSettings.LargeFileMinKB.Value);
        }
    }
}
