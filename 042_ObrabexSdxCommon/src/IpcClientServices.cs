/*
 * Reaches the system tray process over .NET Remoting IPC. Each service property builds a URL from
 * the tray's per-session channel name and returns a proxy, cached per interface type in _pool. The
 * static constructor registers a client channel and a server channel once per process so the tray
 * can call back. Subscribing to UserLogin registers a callback object with the tray once, and
 * login notifications then flow through OnTrayCallbackLogin to subscribers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.Client.Tray;
using System.Security.Principal;

namespace Obrabex.Sdx.Common
{
    class IpcClientServices : ITrayServices
    {
        /// <summary>
        /// Keyed by interface type only, so the first URL used for a type is the one kept.
        /// </summary>
        private readonly Dictionary<Type, object> _pool = new Dictionary<Type, object>();
        private readonly object _callbackLock = new object();

        private ISystemTrayNotification _trayCallback;
        private RegisteredApp _trayApplication;
        
        private event EventHandler<UserLoginEventsArgs> _userloginEvent;

        //always do this on init to avoid multiple registerations         
        static IpcClientServices()
        {
            InitClientChannel(); 
        }

        #region ITrayServices Members

        public event EventHandler<UserLoginEventsArgs> UserLogin
        {
            // Adding any handler first makes sure the callback is registered with the tray;
            // removing one does not unregister it.
            add 
            { 
                RegisterForCallbacks(); 
                _userloginEvent += value; 
            }
            remove 
            { 
                _userloginEvent -= value; 
            }
        }
        
        private static void InitClientChannel()
        {
            var clientProvider = new BinaryClientFormatterSinkProvider();

            // A random GUID name keeps this channel from clashing with other registered channels,
            // and the Impersonation level lets the tray side impersonate the calling identity.
            var props = new Hashtable
            {
                { "typeFilterLevel", TypeFilterLevel.Full },
                { "tokenImpersonationLevel", TokenImpersonationLevel.Impersonation},
                { "name", Guid.NewGuid().ToString() },
                { "secure", "true" }
            };

            var channel = new IpcClientChannel(props, clientProvider);

            // Mono cannot secure a channel and throws when asked to.
            ChannelServices.RegisterChannel(channel, Type.GetType("Mono.Runtime") == null);

            // The tray calls SystemTrayNotification back through a server channel, registered as SystemTrayMonitor's is;
            // a name of its own keeps it apart from the monitor's channel in the same process.
            ChannelServices.RegisterChannel(new IpcServerChannel(Guid.NewGuid().ToString(), Guid.NewGuid().ToString()), false);
        }

        public IUserSession Session
        {
            // Each read goes through the pool, so the proxy is created once per type and reused
            // after that.
            get { return GetRemoteObject<IUserSession>(GetTrayIpcUrl("usersession.rem")); }
        }

        public IClientServices ServiceConnection
        {
            get { return GetRemoteObject<IClientServices>(GetTrayIpcUrl("serviceconnection.rem")); }
        }

        public IAddressBook AddressBook
        {
            get { return GetRemoteObject<IAddressBook>(GetTrayIpcUrl("addressbook.rem")); }
        }

        public IKeyManager KeyManager
        {
            get { return GetRemoteObject<IKeyManager>(GetTrayIpcUrl("keys.rem")); }
        }

        public IUploadServerManager ServerCache
        {
            get { return GetRemoteObject<IUploadServerManager>(GetTrayIpcUrl("servercache.rem")); }
        }

        public IApplication Application
        {
            get { return GetRemoteObject<IApplication>(GetTrayIpcUrl("application.rem")); }
        }

        public ISdxNetworkCredentialCache CredentialCache
        {
            get { return GetRemoteObject<ISdxNetworkCredentialCache>(GetTrayIpcUrl("credentialcache.rem")); }
        }

        public ConnectionType ConnectionType
        {
            // These session values are fetched by a remote call on every read; nothing is cached.
            get { return Session.GetConnectionState(); }
        }

        public bool UserConnected
        {
            get { return Session.IsUserSignedIn(); }
        }

        public UserAccountInfo UserAccountInfo
        {
            get { return Session.GetUserAccountInfo(); }
        }

        public EventFormatStringsPolicy EventFormatStringsPolicy
        {
            get { return GetPolicy<EventFormatStringsPolicy>(); }
        }

        public ClassificationPolicy ClassificationPolicy
        {
            get { return GetPolicy<ClassificationPolicy>(); }
        }

        public DEMPolicy DEMPolicy
        {
            get { return GetPolicy<DEMPolicy>(); }
        }

        #endregion

        #region private functions

        private void RegisterForCallbacks()
        {
            // Checked twice, once outside and once inside _callbackLock, so concurrent
            // subscriptions register only one RegisteredApp with the tray.
            if (_trayApplication == null)
            {
                lock (_callbackLock)
                {
                    if (_trayApplication == null)
                    {
                        _trayCallback = new SystemTrayNotification();
                        _trayApplication = new RegisteredApp(_trayCallback);

                        //register callback handle
                        _trayCallback.OnLoginEvent += OnTrayCallbackLogin;
                        
                         // Registered after the login handler is attached, so a callback arriving
                         // at once still reaches subscribers.
                         Application.RegisterApplication(_trayApplication);
                    }
                }
            }
        }
     
        private string GetTrayIpcUrl(string name)
        {
            var trayProcessId = IpcHelper.GetSystemTrayIpcChannelName();

            return string.Format("ipc://{0}/{1}", trayProcessId, name);
        }

        private void OnTrayCallbackLogin(UserAccountInfo userAccountInfo, bool loginEvent)
        {
            var args = new UserLoginEventsArgs(userAccountInfo, loginEvent);

            OnUserLogin(args);
        }

        private void OnUserLogin(UserLoginEventsArgs args)
        {
            // Copied to a local so a handler removed on another thread between the check and the
            // call cannot cause a null invocation.
            EventHandler<UserLoginEventsArgs> loginEvent = _userloginEvent;

            if (loginEvent != null)
            {
                loginEvent(this, args);
            }
        }


        private T GetRemoteObject<T>(string url) where T : class
        {
            object ipcObject;
            if (!_pool.TryGetValue(typeof (T), out ipcObject))
            {
                //remote object ipc binding can be quite slow, we dont want to incur this everytime so we pool
                //the ipc object for future attempts at creating the same type
                ipcObject = Activator.GetObject(typeof (T), url);

                _pool.Add(typeof (T), ipcObject);
            }

            return ipcObject as T;
        }

        private T GetPolicy<T>() where T : Policy
        {
            var clientPolicyType = Policy.GetPolicyTypeFromType(typeof (T));
            var encPolicy = Session.GetPolicy(clientPolicyType);
            // A session with no policy of that type gives null rather than an exception.
            if (encPolicy == null)
                return null;
            return Policy.Deserialize<T>(encPolicy.Data);
        }

        #endregion
    }
}
