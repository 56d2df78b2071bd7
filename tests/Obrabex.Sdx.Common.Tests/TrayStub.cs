/*
 * Gives code under test an ITrayServices that holds only the IClientServices passed in. Every
 * other service, account and policy member returns null. The connection is reported as online and
 * the user as connected, and UserLogin subscriptions are dropped.
 */
using System;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.Common;

/// <summary>A tray service the TrayServiceFactory.Create event hands out in process.</summary>
class TrayStub : ITrayServices
{
    public TrayStub(IClientServices services) { ServiceConnection = services; }
    public IClientServices ServiceConnection { get; private set; }
    public IKeyManager KeyManager { get { return null; } }
    public IUserSession Session { get { return null; } }
    public IUploadServerManager ServerCache { get { return null; } }
    public IAddressBook AddressBook { get { return null; } }
    public IApplication Application { get { return null; } }
    public ISdxNetworkCredentialCache CredentialCache { get { return null; } }
    public ConnectionType ConnectionType { get { return ConnectionType.Online; } }
    public bool UserConnected { get { return true; } }
    public UserAccountInfo UserAccountInfo { get { return null; } }
    public EventFormatStringsPolicy EventFormatStringsPolicy { get { return null; } }
    public ClassificationPolicy ClassificationPolicy { get { return null; } }
    public DEMPolicy DEMPolicy { get { return null; } }
    /// <summary>
    /// The empty accessors store no handler, so this event can never be raised.
    /// </summary>
    public event EventHandler<UserLoginEventsArgs> UserLogin { add { } remove { } }
}
