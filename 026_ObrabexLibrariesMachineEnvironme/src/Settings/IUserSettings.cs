using System;

namespace Obrabex.Libraries.MachineEnvironments.Settings
{
    /// <summary>
    /// Stores the client configuration items on the machine
    /// </summary>
    public interface IUserSettings
    {
        /// <summary>
        /// Gets a value indicating whether the user wants to try to perform WSFED automatically.
        /// </summary>
        bool AutoWsfed { get; }

        /// <summary>
        /// Gets a value indicating the url to store in LFT switch.
        /// </summary>
        string LftStorageUrl { get; }

        /// <summary>
        /// Gets a value indicating whether a manifest is to be attached to emails when using LFT Outlook.
        /// </summary>
        bool LftAttachManifest { get; }

        /// <summary>
        /// Gets a the max number of uploads.
        /// </summary>
        int MaxUploads { get; }

        /// <summary>
        /// Gets the interval to wait between message registration retries.
        /// </summary>
        TimeSpan RetryInterval { get; }

        /// <summary>
        /// Gets the number of registration retries to use when attempting to register a message.
        /// </summary>
        int RetryAttempts { get; }

        /// <summary>
        /// Gives the wait before the given retry. Null means no interval is defined for that count.
        /// </summary>
        TimeSpan? GetRetryInterval(int retryCount);
    }
}
