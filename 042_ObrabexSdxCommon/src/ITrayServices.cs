/*
 * Contract for reaching tray-hosted services, session-derived state and client policies.
 * ClientServices implements it over IPC.
 */
using System;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.Client.Tray;

namespace Obrabex.Sdx.Common
{
  public interface ITrayServices
  {
    IKeyManager KeyManager { get; }
    IUserSession Session { get; }
    IUploadServerManager ServerCache { get; }
    IAddressBook AddressBook { get; }
    IClientServices ServiceConnection { get; }
    IApplication Application { get; }

    ISdxNetworkCredentialCache CredentialCache { get; }

    ConnectionType ConnectionType { get; }
    bool UserConnected { get; }
    UserAccountInfo UserAccountInfo { get; }
    EventFormatStringsPolicy EventFormatStringsPolicy { get; }
    ClassificationPolicy ClassificationPolicy { get; }
    DEMPolicy DEMPolicy { get; }
    /// <summary>
    /// In ClientServices, the first subscription registers a login callback with the tray.
    /// </summary>
    event EventHandler<UserLoginEventsArgs> UserLogin;
  }
}
