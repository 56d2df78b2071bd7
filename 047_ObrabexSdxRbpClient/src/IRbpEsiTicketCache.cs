/*
 * Contract for saving and looking up a nonce and ticket bytes, keyed by service and user.
 */
namespace Obrabex.Sdx.Rbp.Client
{
    public interface IRbpEsiTicketCache
    {
        bool TryGetTicket(string serviceName, string userName, out string nonce, out byte[] ticket);

        void SaveTicket(string serviceName, string userName, string nonce, byte[] ticket);
    }
}
