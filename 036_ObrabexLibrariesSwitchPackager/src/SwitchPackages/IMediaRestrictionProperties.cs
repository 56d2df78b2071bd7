using System;

namespace Obrabex.Libraries.SwitchPackager.SwitchPackages
{
    /// <summary>
    /// Media Restriction Properties interface
    /// </summary>
    public interface IMediaRestrictionProperties
    {
        /// <summary>
        /// Gets the burning utc.
        /// </summary>
        /// <value>
        /// The burning utc.
        /// </value>
        DateTime BurningUtc { get; }

        /// <summary>
        /// Gets the not before utc.
        /// </summary>
        /// <value>
        /// The not before utc.
        /// </value>
        DateTime? NotBeforeUtc { get; }

        /// <summary>
        /// Gets the not after utc.
        /// </summary>
        /// <value>
        /// The not after utc.
        /// </value>
        DateTime? NotAfterUtc { get; }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        string Description { get; }
    }
}
