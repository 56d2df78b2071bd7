using System;

namespace Obrabex.ControlLibraries.DialogViews.Models
{
    /// <summary>
    /// Holds optional not-before and not-after limits, each with its own enable flag.
    /// </summary>
    public class MessageRestriction
    {
        public bool IsNotBeforeEnabled { get; set; }

        public bool IsNotAfterEnabled { get; set; }

        public DateTime? NotBefore { get; set; }

        public DateTime? NotAfter { get; set; }

        public override string ToString()
        {
            // Both dates are shown in local time. A null date formats as an empty value, and the
            // flags print whether or not their dates are set.
            return string.Format(
                "IsNotBeforeEnabled={0};IsNotAfterEnabled={1};NotBefore={2};NotAfter={3}",
                IsNotBeforeEnabled, IsNotAfterEnabled, NotBefore?.ToLocalTime(), NotAfter?.ToLocalTime());
        }
    }
}
