/*
 * Public description of an Outlook COM add-in: its ProgID, a description and whether it is
 * enabled.
 */
using System;

namespace Obrabex.Libraries.HealthCentre.Diagnostics.Models
{
    public sealed class OutlookComAddIn
    {
        /// <summary>
        /// ProgID and description must be non-empty and are checked in that order; the enabled flag
        /// is stored as given.
        /// </summary>
        public OutlookComAddIn(string progId, string description, bool isEnabled)
        {
            if (string.IsNullOrEmpty(progId))
            {
                throw new ArgumentException($"'{nameof(progId)}' cannot be null or empty.", nameof(progId));
            }

            if (string.IsNullOrEmpty(description))
            {
                throw new ArgumentException($"'{nameof(description)}' cannot be null or empty.", nameof(description));
            }

            ProgId = progId;
            Description = description;
            IsEnabled = isEnabled;
        }

        public string ProgId { get; }

        public string Description { get; }

        public bool IsEnabled { get; }
    }
}
