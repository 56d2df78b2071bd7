/*
 * Fetches a ticket for a nonce, service name and return URL from the session's service connection,
 * either directly or through a cancellable wrapper.
 */
using Obrabex.Libraries.SessionRequirements;
using System.Threading;
using System.Threading.Tasks;

namespace Obrabex.Libraries.SessionManagement.Requires
{
    public sealed class RequireTicket : IRequireTicket
    {
        private readonly IEsiSession _esiSession;

        public RequireTicket(IEsiSession esiSession)
        {
            _esiSession = esiSession;
        }


        public byte[] GetTicket(string nonce, string serviceName, string returnUrl)
        {
            return _esiSession.Services().GetTicket(nonce, serviceName, returnUrl);
        }

        public Task<byte[]> GetTicketAsync(string nonce, string serviceName, string returnUrl,
            CancellationToken cancellationToken)
        {
            // A delay of -1 never ends by itself, so this task completes only when the token is
            // cancelled and serves as the cancellation signal.
            var waitSignal = Task.Run(() =>
            {
                return Task.Delay(-1, cancellationToken);
            }, cancellationToken);

            var result = Task.Run(() =>
            {
                return Task.FromResult(_esiSession.Services().GetTicket(nonce, serviceName, returnUrl));
            }, cancellationToken);

            // WaitAny blocks the calling thread until either task ends. Index 0 means cancellation
            // came first, and a cancelled token can also make WaitAny throw on its own.
            if (Task.WaitAny(new Task[] { waitSignal, result }, cancellationToken) == 0)
            {
                throw new TaskCanceledException("Get ticket cancelled.");
            }

            // The ticket task has finished by this point, so Result does not block. A failed fetch
            // rethrows as AggregateException, and the returned task is already complete.
            return Task.FromResult(result.Result);
        }
    }
}
