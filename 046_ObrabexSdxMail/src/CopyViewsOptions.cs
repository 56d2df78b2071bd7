using System;

namespace Obrabex.Sdx.Mail
{
    /// <summary>
    /// Options for <see cref="MimeMessage.CopyViewsToBuilder(MimeContentBuilder, CopyViewsOptions)"/>.
    /// </summary>
    [Flags]
    public enum CopyViewsOptions
    {
        /// <summary>
        /// No options.
        /// </summary>
        None = 0,
        /// <summary>
        /// Skip "inline" attachments.
        /// </summary>
        SkipInlineAttachments = 1,
        /// <summary>
        /// Skip "calendar" views.
        /// </summary>
        SkipCalendarViews = 2
    }
}
