using System.Threading;
using System.Threading.Tasks;

namespace Obrabex.Libraries.SessionRequirements
{
    /// <summary>
    /// Used to retrieve a ticket for a service using a service-specific token.
    /// IRequireTicket will be satisfied by a component that provides short-lived
    /// tokens by wrapping a TMA.
    /// </summary>
    public interface IRequireTicket
    {
        /// <summary>
        /// Implementing tasks should invoke GetTicket on the Token Manager Agent
        /// in order to have one issued by the Policy Service.
        /// </summary>
        /// <returns>A JWT</returns>
        byte[] GetTicket(string nonce, string serviceName, string returnUrl = null);

        Task<byte[]> GetTicketAsync(string nonce, string serviceName, string returnUrl, CancellationToken cancellationToken);
    }
}
