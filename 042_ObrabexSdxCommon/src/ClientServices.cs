using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.Client.Tray;
using System.Runtime.Serialization.Formatters;
using System.Security.Principal;
using System.Diagnostics;

namespace Obrabex.Sdx.Common
{
  public class ClientServices : ITrayServices
  {
    /// <summary>
    /// Proxies are keyed by interface type only, so the URL given for a type matters only on the
    /// first lookup. The cache belongs to the instance and has no lock.
    /// </summary>
    private readonly Dictionary<Type, object> _pool = new Dictionary<Type, object>();
    private readonly object _callbackLock = new object();

    #region class members
    /// <summary>
    /// Both are created on the first UserLogin subscription and then kept. A non-null
    /// _trayApplication marks registration as done.
    /// </summary>
    private ISystemTrayNotification _trayCallback;
    private RegisteredApp _trayApplication;

    private event EventHandler<UserLoginEventsArgs> _userloginEvent;

    // API to Windows which will interact with connection events
    public event EventHandler<UserLoginEventsArgs> UserLogin
    {
      add
      {
        // Runs on every add but does work only the first time, before the handler is attached.
        RegisterForCallbacks();
        _userloginEvent += value;
      }
      remove { _userloginEvent -= value; }
    }
    #endregion

    /// <summary>
    /// Each instance gets its own proxy cache and callback state, while the IPC channel is shared.
    /// </summary>
    [Obsolete("Use TrayServiceFactory.CreateService ()")]
    public static ClientServices Create()
    {
      return new ClientServices();
    }

    /// <summary>
    /// Runs once per application domain, before first use, so the channel exists before any proxy
    /// is called.
    /// </summary>
    static ClientServices()
    {
      InitClientChannel();
    }

    private static void InitClientChannel()
    {
      var provider = new BinaryClientFormatterSinkProvider();

      // Full type filtering lets any serializable type cross the channel. Impersonation lets the
      // server act as the caller. A new GUID name keeps each registration's channel name distinct.
      var props = new Hashtable
                    {
                        {"typeFilterLevel", TypeFilterLevel.Full},
                        {"tokenImpersonationLevel", TokenImpersonationLevel.Impersonation},
                        {"name", Guid.NewGuid().ToString()},
                        {"secure", "true"},
                    };

      //register the channel and wire to random GUID.
      var ipcChannel = new IpcClientChannel(props, provider);
      // Mono cannot secure a channel and throws when asked to.
      ChannelServices.RegisterChannel(ipcChannel, Type.GetType("Mono.Runtime") == null);
    }

    /// <summary>
    /// Kills every process named SDXTray and waits up to five seconds for each. A failure on one is
    /// traced and the loop continues.
    /// </summary>
    public static void ShutDown()
    {
      Trace.WriteLine("Shutting Down Tray");
      foreach (var process in Process.GetProcessesByName("SDXTray"))
      {
        Trace.WriteLine("Found a tray process " + process.Id);
        try
        {
          process.Kill();
          process.WaitForExit(5000);
        }
        catch (Exception ex)
        {
          Trace.WriteLine("[ClientServices.Shutdown] error: " + ex.Message);
        }
      }
    }

    // there  is a bit of overhead whenever we need to retrieve a remote object via IPC.
    // This is  a bit of an overhead, as this only needs to be done once.

    // We expose these remote objects as one would a typical object through a public get property (as an example Session)
    // The underlying framework resolves the object from the system tray which is the remote host


    // <property>
    public IUserSession Session
    {
      get
      {
        return GetRemoteObject<IUserSession>(GetTrayIpcUrl("usersession.rem"));
      }
    }

    public IClientServices ServiceConnection
    {
      get
      {
        return GetRemoteObject<IClientServices>(GetTrayIpcUrl("serviceconnection.rem"));
      }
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


    // </property>

    public string GetTrayIpcUrl(string name)
    {
      string ipcChannel = IpcHelper.GetSystemTrayIpcChannelName();
      return string.Format("ipc://{0}/{1}", ipcChannel, name);
    }


    #region API

    public ISdxNetworkCredentialCache CredentialCache
    {
      get { return GetRemoteObject<ISdxNetworkCredentialCache>(GetTrayIpcUrl("credentialcache.rem")); }
    }

    public ConnectionType ConnectionType
    {
      // Each read is a new remote call through Session, with no caching here.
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


    private void RegisterForCallbacks()
    {
      // Double-checked: the outer test skips the lock once registered, and the inner test stops
      // two racing subscribers from registering twice.
      if (_trayApplication == null)
      {
        lock (_callbackLock)
        {
          if (_trayApplication == null)
          {
            _trayCallback = new SystemTrayNotification();
            _trayApplication = new RegisteredApp(_trayCallback);
            // The handler is attached before registration, so it is in place before the tray can
            // call back.
            _trayCallback.OnLoginEvent += OnTrayCallbackLogin;
            Application.RegisterApplication(_trayApplication);
          }
        }
      }
    }


    private void OnTrayCallbackLogin(UserAccountInfo userAccountInfo, bool loginEvent)
    {
      var args = new UserLoginEventsArgs(userAccountInfo, loginEvent);
      OnUserLogin(args);
    }

    private void OnUserLogin(UserLoginEventsArgs args)
    {
      var handler = _userloginEvent;
      if (handler != null)
      {
        handler(this, args);
      }
    }

    private T GetRemoteObject<T>(string url) where T : class
    {
      object output;
      if (!_pool.TryGetValue(typeof(T), out output))
      {
        // Activator.GetObject only builds a proxy. The tray is not contacted until a member is
        // called, so an absent tray surfaces then.
        output = Activator.GetObject(typeof(T), url);
        _pool.Add(typeof(T), output);
      }
      return output as T;
    }


    private T GetPolicy<T>() where T : Policy
    {
      Type type = typeof(T);

      // The CLR type is mapped to a policy type id. The session returns the encoded form, and its
      // Data is deserialized into T.
      EncodedPolicy policy = Session.GetPolicy(Policy.GetPolicyTypeFromType(type));

      if (policy == null)
      {
        return default(T); // we will assume null means not present
      }
      return Policy.Deserialize<T>(policy.Data);
    }

    #endregion
  }
}
