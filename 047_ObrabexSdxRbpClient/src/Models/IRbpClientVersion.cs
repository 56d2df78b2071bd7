/*
 * Contract for a model that exposes a settable client version string.
 */
namespace Obrabex.Sdx.Rbp.Client.Models
{
    public interface IRbpClientVersion
    {
        string ClientVersion { get; set; }
    }
}
