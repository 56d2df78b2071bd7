/*
 * Builds WS-Trust 1.3 client bindings where HTTPS secures the transport and the credential travels
 * in the SOAP message. Each property read returns a new binding.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Obrabex.Sdx.ClientServer.CSLib.FederatedTokenExchange
{
    /// <summary>WS-Trust 1.3 bindings to the identity provider: TLS transport with message credentials.</summary>
    internal static class WSTrust13Bindings
    {
        public static Binding UsernameMixed => create(MessageCredentialType.UserName);

        public static Binding KerberosMixed => create(MessageCredentialType.Windows);

        private static Binding create(MessageCredentialType credentialType)
        {
            var binding = new WS2007HttpBinding(SecurityMode.TransportWithMessageCredential);
            binding.Security.Message.ClientCredentialType = credentialType;
            // With no security context session, each request is secured on its own by the message
            // credential.
            binding.Security.Message.EstablishSecurityContext = false;
            return binding;
        }
    }
}
