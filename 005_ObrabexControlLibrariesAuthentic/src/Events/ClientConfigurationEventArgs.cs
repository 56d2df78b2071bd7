/*
 * Routed event arguments carrying a client SSO configuration, set once by the constructor and
 * read-only afterwards.
 */
using Obrabex.Sdx.ClientServer.CommonData;
using System.Windows;

namespace Obrabex.ControlLibraries.Authentication.Events
{
    public class ClientConfigurationEventArgs : RoutedEventArgs
    {
        public ClientConfigurationEventArgs(RoutedEvent routedEvent, ClientSsoConfiguration config) : base(routedEvent)
        {
            Configuration = config;
        }

        public ClientSsoConfiguration Configuration { get; }
    }
}
