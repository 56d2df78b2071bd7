/*
 * Wraps a connection factory to produce either an authenticated connection built from host, upn
 * and token secret, or an unauthenticated one from the host alone, which EsiSession uses for
 * pings.
 */
using Obrabex.Common.Crypto;
using Obrabex.Sdx.ClientServer.CSLib;
using Obrabex.Libraries.MachineEnvironments;

namespace Obrabex.Libraries.SessionManagement
{
    public class Services : IServices
    {
        private readonly IServiceConnectionFactory _connectionFactory;

        public Services(IServiceConnectionFactory connectionFactory)
        {
            _connectionFactory = connectionFactory;
        }

        public IServiceConnection EsiConnection(string host,string upn, Secret token)
        {
            return _connectionFactory.CreateServiceConnection(host, upn, token);
        }

        public IServiceConnection UnAuthenticatedService(string host)
        {
            return _connectionFactory.CreateServiceConnection(host);
        }
    }
}
