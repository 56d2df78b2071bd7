using System;

namespace Obrabex.Sdx.Office.Outlook.SecureMail
{
    /// <summary>
    /// Represents the options that can be performed when sanitizing the mail content.
    /// </summary>
    [Flags]
    public enum HtmlSanitizerOptions
    { 
        /// <summary>
        /// No additional sanitization applied.
        /// </summary>
        None = 0,
        
        /// <summary>
        /// Applies a random value to each css class name.
        /// </summary>
        ScopedStyles = 1,

        /// <summary>
        /// Targets all elements in the email to the word 'top'
        /// </summary>
        TargetTop = 2,

        /// <summary>
        /// Sets CSS word wrap to break word.
        /// </summary>
        WordBreak = 4,

        /// <summary>
        /// Remove any attributes that reference remote images.
        /// </summary>
        RemoveRemoteImages = 8
    }
}
