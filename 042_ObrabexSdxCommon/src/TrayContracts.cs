/*
 * Declares the interfaces client code uses to reach the tray's remote objects: session state and
 * policy, application registration, package access and envelope queries, and a login callback into
 * registered applications. The last four interfaces declare no members.
 */
using System;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.Client.Tray;

namespace Obrabex.Sdx.Common
{
    // Contracts of the remote objects the tray publishes at ipc://sdxtray_session<N>/*.rem; the tray implements them.

    public interface IUserSession
    {
        ConnectionType GetConnectionState();
        bool IsUserSignedIn();
        UserAccountInfo GetUserAccountInfo();
        EncodedPolicy GetPolicy(string policyType);
    }

    public interface IApplication
    {
        int ProcessId { get; }
        void RegisterApplication(RegisteredApp app);
        void RemoveApplication(Guid id);
    }

    public interface IClientServices
    {
        MediaAccessInfo AccessPackage(MediaAccessRequest request);
        EnvelopeInfo Gateway_GetEnvelopeInfo(byte[] envelopeData, byte[] key);
        PolicyNote[] GetPolicyNotes(MediaId mediaId, string[] policyNoteIds);
    }

    /// <summary>Callback the tray calls into a registered application.</summary>
    public interface ISystemTrayNotification
    {
        event UserLoginDelegate OnLoginEvent;
        /// <summary>
        /// Ping returns a bool, so the tray can check that a registered application's callback
        /// still answers.
        /// </summary>
        bool Ping();
        void FireLoginEvent(UserAccountInfo userAccountInfo, bool loginEvent);
    }

    public interface IAddressBook { }

    public interface IKeyManager { }

    public interface IUploadServerManager { }

    public interface ISdxNetworkCredentialCache { }
}
