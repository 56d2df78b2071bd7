/*
 * Publishes three remote objects on an IPC channel, so client processes can read the tray's
 * sign-in state and policies, register for sign-in callbacks and make server calls as the
 * signed-in user. Start builds and registers the channel, hooks TrayApplication to
 * SessionManager.LoginChanged and marshals the objects. Stop undoes those steps in reverse order.
 * The remote objects read SessionManager's static state, so their answers change as soon as a
 * sign-in or sign-out completes, and the server-call methods throw when nobody is signed in.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using Obrabex.Sdx.ClientServer.CSLib;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.Common;

namespace Obrabex.SystemTray
{
    /// <summary>Publishes the tray's remote objects at ipc://sdxtray_session&lt;N&gt;/*.rem for the Obrabex.Sdx.Common clients.</summary>
    internal class TrayServer
    {
        /// <summary>
        /// Null before Start and after Stop; Stop checks it to tell whether there is anything to
        /// undo.
        /// </summary>
        private IpcChannel _channel;
        /// <summary>
        /// Lets Stop disconnect exactly the objects that Start marshalled.
        /// </summary>
        private readonly List<MarshalByRefObject> _published = new List<MarshalByRefObject>();

        public TrayApplication Application { get; private set; }

        public void Start()
        {
            var props = new Hashtable
            {
                { "portName", IpcHelper.GetSystemTrayIpcChannelName() },
                { "name", "sdxtray" }
            };
            // Clients hand in their callback objects by reference, which needs the full filter level; the channel
            // also calls out, to the callbacks of the registered applications.
            var provider = new BinaryServerFormatterSinkProvider { TypeFilterLevel = TypeFilterLevel.Full };
            _channel = new IpcChannel(props, new BinaryClientFormatterSinkProvider(), provider);
            // Mono cannot secure a channel and throws when asked to.
            ChannelServices.RegisterChannel(_channel, Type.GetType("Mono.Runtime") == null);

            // Created before the subscription and the publishing, so the instance that receives
            // LoginChanged is the same one clients reach at application.rem.
            Application = new TrayApplication();
            SessionManager.LoginChanged += Application.NotifyLogin;
            Publish(new UserSession(), "usersession.rem", typeof(IUserSession));
            Publish(Application, "application.rem", typeof(IApplication));
            Publish(new TrayClientServices(), "serviceconnection.rem", typeof(IClientServices));
        }

        private void Publish(MarshalByRefObject obj, string uri, Type contract)
        {
            // Marshal exposes this existing instance under the URI as the contract type, so every
            // client call reaches this one object.
            RemotingServices.Marshal(obj, uri, contract);
            _published.Add(obj);
        }

        public void Stop()
        {
            // A Stop before Start, or a second Stop, returns here and does nothing.
            if (_channel == null)
                return;
            // Unsubscribed first, so a sign-in or sign-out during shutdown no longer calls back
            // registered clients.
            SessionManager.LoginChanged -= Application.NotifyLogin;
            foreach (var obj in _published)
                RemotingServices.Disconnect(obj);
            _published.Clear();
            ChannelServices.UnregisterChannel(_channel);
            _channel = null;
        }
    }

    /// <summary>Remote objects live as long as the tray does.</summary>
    internal abstract class TrayRemoteObject : MarshalByRefObject
    {
        public override object InitializeLifetimeService()
        {
            // A null lease never expires, so the marshalled objects are not released while clients
            // are idle.
            return null;
        }
    }

    internal class UserSession : TrayRemoteObject, IUserSession
    {
        public ConnectionType GetConnectionState()
        {
            // Online here only means that a user is signed in; no server call is made.
            return SessionManager.HasSession ? ConnectionType.Online : ConnectionType.Offline;
        }

        public bool IsUserSignedIn()
        {
            return SessionManager.HasSession;
        }

        public UserAccountInfo GetUserAccountInfo()
        {
            return SessionManager.Account;
        }

        /// <summary>The signed-in user's policy of that type from the last synchronisation; null when there is none.</summary>
        public EncodedPolicy GetPolicy(string policyType)
        {
            return SessionManager.GetPolicy(policyType);
        }
    }

    /// <summary>The applications registered for sign-in callbacks.</summary>
    internal class TrayApplication : TrayRemoteObject, IApplication
    {
        private readonly Dictionary<Guid, RegisteredApp> _apps = new Dictionary<Guid, RegisteredApp>();

        public int ProcessId
        {
            get { return Process.GetCurrentProcess().Id; }
        }

        public void RegisterApplication(RegisteredApp app)
        {
            // A second registration with the same Id replaces the first.
            lock (_apps)
                _apps[app.Id] = app;
        }

        public void RemoveApplication(Guid id)
        {
            lock (_apps)
                _apps.Remove(id);
        }

        /// <summary>Tells every registered application; one that cannot be reached is dropped.</summary>
        public void NotifyLogin(UserAccountInfo account, bool signedIn)
        {
            RegisteredApp[] apps;
            lock (_apps)
                apps = new List<RegisteredApp>(_apps.Values).ToArray();
            foreach (var app in apps)
            {
                try
                {
                    app.Callback.FireLoginEvent(account, signedIn);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("[TrayApplication] dropping " + app + ": " + ex.Message);
                    RemoveApplication(app.Id);
                }
            }
        }
    }

    /// <summary>Server calls made for the clients with the signed-in user's connection.</summary>
    internal class TrayClientServices : TrayRemoteObject, IClientServices
    {
        public MediaAccessInfo AccessPackage(MediaAccessRequest request)
        {
            return Connection.AccessMediaEx(request);
        }

        /// <summary>Asks the configured gateway (the server when none is set) as the signed-in user.</summary>
        public EnvelopeInfo Gateway_GetEnvelopeInfo(byte[] envelopeData, byte[] key)
        {
            // Both values are read once into locals, so the null check and the connection use the
            // same values even if a sign-out runs in between.
            var account = SessionManager.Account;
            var token = SessionManager.Token;
            if (account == null || token == null)
                throw new InvalidOperationException("No user is signed in to the tray");
            // Opens a new connection for each call and disposes it when the call returns; the
            // session's shared Connection is not used.
            using (var gateway = new Obrabex.Sdx.ClientServer.CSLib.ServiceConnection(AuthServerProfile.Current.GatewayServer, account.UserPrincipalName, token))
                return gateway.GetEnvelopeInfo(envelopeData, key);
        }

        public PolicyNote[] GetPolicyNotes(MediaId mediaId, string[] policyNoteIds)
        {
            return Connection.GetPolicyNotes(mediaId, policyNoteIds);
        }

        private static Obrabex.Sdx.ClientServer.CSLib.ServiceConnection Connection
        {
            get
            {
                // Read once, so the null check and the returned value are the same object.
                var connection = SessionManager.Connection;
                if (connection == null)
                    throw new InvalidOperationException("No user is signed in to the tray");
                return connection;
            }
        }
    }
}
