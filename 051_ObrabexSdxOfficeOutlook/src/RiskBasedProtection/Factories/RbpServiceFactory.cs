/*
 * Builds the one static RbpClient from policy settings; Configure must run before RbpClient is
 * read, and each call replaces the client. The policy's server host is turned into an https URI,
 * tickets are fetched from the session's services when the client asks, and the user agent and
 * proxy are set after construction.
 */
using Obrabex.libraries.OutlookDeveloperFramework;
using Obrabex.Libraries.SessionManagement;
using Obrabex.Sdx.ClientServer.CSLib;
using Obrabex.Sdx.Office.Outlook.Internal.Interfaces;
using Obrabex.Sdx.Rbp.Client;
using Obrabex.Sdx.Rbp.Client.Models;
using System;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Factories
{
    internal sealed class RbpServiceFactory
    {
        public static RbpClient RbpClient { get; private set; }

        public static void Configure(IPolicyProvider policyProvider, IRbpTokenCache tokenCache, IEsiSession session)
        {
            var hostServer = policyProvider.GetRiskBasedProtectionServer();

            RbpClient = new RbpClient
            (
                new UriBuilder("https", hostServer).Uri,
                hostServer,
                (nonce, _, serviceName) =>
                {
                    var s = session.Services();
                    return s.GetTicket(nonce, serviceName, null);
                },
                tokenCache,
                policyProvider.TimeOut
            );
            
            RbpClient.SetUserAgent(RbpSoftwareType.Outlook, AuthServerProfile.ClientVersion);
            RbpClient.Proxy = new CSLibCustomProxy(null, null);
        }
    }
}
