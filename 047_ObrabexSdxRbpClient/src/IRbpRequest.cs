/*
 * Contract for request settings: the user name, the user agent software and a throttling flag.
 */
using Obrabex.Sdx.Rbp.Client.Models;

namespace Obrabex.Sdx.Rbp.Client
{
    public interface IRbpRequest
    {
        string Username { get; }

        RbpSoftware UserAgent { get; }

        bool EnableThrottling { get; }
    }
}
