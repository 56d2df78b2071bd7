/*
 * Report form of an Outlook COM add-in holding only ProgID and description; enabled state is
 * conveyed by which list of OutlookComAddInInformationData holds it.
 */
using System;

namespace Obrabex.Libraries.HealthCentre.Diagnostics.Models
{
    public sealed class OutlookComAddInData
    {
        /// <summary>
        /// Internal; both strings must be non-empty, ProgID checked first.
        /// </summary>
        internal OutlookComAddInData(string progId, string description)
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
        }

        public string ProgId { get; }

        public string Description { get; }
    }
}
