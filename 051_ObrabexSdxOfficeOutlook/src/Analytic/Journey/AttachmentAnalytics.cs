/*
 * Carries the id, file name, size and LFT flag of one attachment for analytics, filled from an
 * attachment wrapper.
 */
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;
using System;

namespace Obrabex.Sdx.Office.Outlook.Analytic.Journey
{
    internal class AttachmentAnalytics
    {
        public AttachmentAnalytics()
        {
            
        }

        /// <summary>
        /// Filename and FileSize are get-only, so only this constructor, reached through
        /// FromWrapper, can set them.
        /// </summary>
        private AttachmentAnalytics(Guid attachmentWrapperId, string attachmentWrapperFileName, long attachmentWrapperSize)
        {
            Id = attachmentWrapperId;
            Filename = attachmentWrapperFileName;
            FileSize = attachmentWrapperSize;
        }

        public Guid Id { get; set; }
        public string Filename { get; }
        public long FileSize { get; }
        public bool IsLft { get; set; }

        /// <summary>
        /// attachmentWrapper must not be null, as its members are read directly.
        /// </summary>
        public static AttachmentAnalytics FromWrapper(ISdxAttachmentWrapper attachmentWrapper, bool isLft = false)
        {
            return new AttachmentAnalytics(attachmentWrapper.Id, attachmentWrapper.FileName, attachmentWrapper.Size) { IsLft = isLft };
        }
    }
}
