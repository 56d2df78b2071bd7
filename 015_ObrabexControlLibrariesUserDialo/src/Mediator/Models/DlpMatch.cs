using System;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Models
{
    /// <summary>
    /// One piece of content that triggered a DLP rule. Every string defaults to empty, so the
    /// dialog can bind to it without null checks.
    /// </summary>
    public sealed class DlpMatch
    {
        /// <summary>
        /// The type of text source in which the DLP match was found.
        /// Typically FileName, Body etc.
        /// </summary>
        public string Location {get; set;} = "";
        /// <summary>
        /// DLP match category.
        /// </summary>
        [Obsolete("Use the LocalisedCategory Property")]
        public string Category { get; set; } = "";
        /// <summary>
        /// Localised DLP category. Please use this over the category property.
        /// </summary>
        public string LocalisedCategory { get; set; } = "";
        /// <summary>
        /// The value which caused the match to trigger.
        /// </summary>
        public string Match { get; set; } = "";
    }
}
