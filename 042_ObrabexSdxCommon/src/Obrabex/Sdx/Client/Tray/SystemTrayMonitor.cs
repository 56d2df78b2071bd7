using System;
using System.Diagnostics;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Lifetime;
using System.Timers;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.Common;

namespace Obrabex.Sdx.Client.Tray
{
    public delegate void UserLoginDelegate(UserAccountInfo userAccountInfo, bool loginEvent);

// Repeats of Obrabex.Sdx.Common SystemTrayMonitor, UserLoginEventsArgs and RegisteredApp (the tray takes the Common RegisteredApp): not built.
#if CLIENT_TRAY_REPEATS
    /// <summary>
    /// All state is static. The first use of any member probes the tray once and starts a
    /// one-second poll.
    /// </summary>
    public static class SystemTrayMonitor
    {
        private static EventHandler<UserLoginEventsArgs> _loginEvent; 
        private static EventHandler _stateChangedEvent;
        private static IpcServerChannel _serverChannel;
        private static ITrayServices _trayClient;
        private static ISystemTrayNotification _notificationCallbacks;
        private static int _processId;
        private static bool _processRunning;
        private static readonly System.Timers.Timer _checkTimer;
        private static int _syncLock = 0;
        private static readonly object _timerLock = new object();
        private static readonly object _channelLock = new object();
        private static bool _timerRunning;
        private static bool _channelRegistered;
        private static bool _applicationRegistered;
        private static RegisteredApp _registeredApp;

        public static event EventHandler<UserLoginEventsArgs> Login
        {
            // Subscribing registers the callback channel and the application. Removing the last
            // handler unregisters the application and the channel.
            add { _loginEvent += value; InitTrayCallback(); }
            remove { _loginEvent -= value; if (_loginEvent == null) { UnRegisterApplication(); UnregisterCallbackChannel(); } }
        }

        public static event EventHandler ProcessStateChanged
        {
            add { _stateChangedEvent += value; }
            remove { _stateChangedEvent -= value; }
        }

        static SystemTrayMonitor()
        {
            _checkTimer = new System.Timers.Timer(1000.0);
            _checkTimer.Elapsed += OnTimerElapsed;

            // Sets _processRunning before the first tick, so TrayRunning is meaningful
            // immediately.
            IsTrayRunning();
            StartTimer();
        }        

        private static void InitTrayCallback()
        {
            // No channel or registration is made until someone listens for logins.
            if (_loginEvent == null) return;

            lock (_channelLock)
            {
                // The channel must exist before registering, so the tray can call back into the
                // SystemTrayNotification passed with the app.
                RegisterChannel();
                RegisterApplication();
            }
        }

        private static void StartTimer()
        {
            // Double-checked, so concurrent callers start the timer once.
            if (_timerRunning) return;

            lock (_timerLock)
            {
                if (!_timerRunning)
                {
                    IsTrayRunning();
                    _checkTimer.Start();
                    _timerRunning = true;
                }
            }
        }

        /// <summary>
        /// Only a RemotingException counts as "not running". Any other exception from the factory
        /// or the remote call propagates.
        /// </summary>
        private static bool IsTrayRunning()
        {
            try
            {
                _trayClient = Common.TrayServiceFactory.CreateService();
                _processId = _trayClient.Application.ProcessId;
                _processRunning = true;
            }
            catch (RemotingException)
            {
                _trayClient = null;
                _processRunning = false;
            }

            return _processRunning;
        }

        private static void RegisterChannel()
        {
            if (!_channelRegistered)
            {
                // A fresh GUID per registration keeps the IPC port name unique across client
                // processes.
                var id = Guid.NewGuid().ToString();
                _serverChannel = new IpcServerChannel(id);
                ChannelServices.RegisterChannel(_serverChannel, false);
                _channelRegistered = true;
            }
        }

        private static void RegisterApplication()
        {
            // If the tray is absent, registration waits until a timer tick sees the tray start.
            if (!_applicationRegistered && _trayClient != null)
            {
                _notificationCallbacks = new SystemTrayNotification();
                _notificationCallbacks.OnLoginEvent += OnSystemTrayLoginEvent;

                _registeredApp = new RegisteredApp(_notificationCallbacks);
                _trayClient.Application.RegisterApplication(_registeredApp);
                
                _applicationRegistered = true;
            }
        }

        private static void OnSystemTrayLoginEvent(UserAccountInfo userAccountInfo, bool loginEvent)
        {
            var args = new UserLoginEventsArgs(userAccountInfo, loginEvent);
            OnUserLogin(args);
        }

        /// <summary>
        /// Leaves the IPC channel registered. The tray is told to drop the app only when a client
        /// is still held.
        /// </summary>
        public static void UnRegisterApplication()
        {
            if (_applicationRegistered)
            {
                _notificationCallbacks = null;

                if (_trayClient != null)
                {
                    _trayClient.Application.RemoveApplication(_registeredApp.Id);
                }

                _registeredApp = null;
                _applicationRegistered = false;
            }
        }

        private static void UnregisterCallbackChannel()
        {
            if (_channelRegistered && _serverChannel != null)
            {
                ChannelServices.UnregisterChannel(_serverChannel);
                _channelRegistered = false;
                _serverChannel = null;
            }
        }

        private static void OnUserLogin(UserLoginEventsArgs args)
        {
            if(_loginEvent != null)
            {
                // The sender is null because the monitor is static.
                _loginEvent(null, args);
            }
        }

        private static void OnProcessStateChanged(EventArgs args)
        {
            if (_stateChangedEvent != null)
            {
                _stateChangedEvent(null, args);
            }
        }

        private static void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // System.Timers.Timer can raise Elapsed again while a tick is still running. A tick
            // that finds the flag taken returns at once.
            int lockHeld = System.Threading.Interlocked.CompareExchange(ref _syncLock, 1, 0);
            if (lockHeld == 0)
            {
                if (!_processRunning)
                {
                    // The tray has started, so listeners are told and the login callback is
                    // registered.
                    if (IsTrayRunning())
                    {
                        OnProcessStateChanged(EventArgs.Empty);
                        InitTrayCallback();
                    }
                }
                else if (!IsProcessRunning(_processId))
                {
                    // The client is cleared first so UnRegisterApplication does not call into the
                    // tray process that has gone.
                    _trayClient = null;
                    UnRegisterApplication();
                    OnProcessStateChanged(EventArgs.Empty);
                }

                _syncLock = 0;
            }
        }

        /// <summary>
        /// Scans every process on the machine. As a side effect it marks the tray stopped when the
        /// id is not found.
        /// </summary>
        private static bool IsProcessRunning(int processId)
        {
            foreach (Process process in Process.GetProcesses())
            {
                if (process.Id.Equals(processId)) 
                    return true;
            }

            _processRunning = false;
            return false;
        }

        /// <summary>
        /// Reading this starts polling if needed. The value can lag the real process state by up to
        /// one tick.
        /// </summary>
        public static bool TrayRunning
        {
            get
            {
                StartTimer();
                return _processRunning;
            }
        }
    }

    public class UserLoginEventsArgs : EventArgs
    {
        public bool UserSignedIn { get; private set; }

        public string Username
        {
            // Throws if the event carried no account info.
            get { return UserAccountInfo.DisplayName; }
        }

        public UserAccountInfo UserAccountInfo { get; private set; }

        public UserLoginEventsArgs(UserAccountInfo AccountInfo, bool signIn)
        {
            UserSignedIn = signIn;
            UserAccountInfo = AccountInfo;
        }

        public override string ToString()
        {
            return UserSignedIn ? string.Format("{0} signed in", Username) : "no one signed in";
        }
    }

    /// <summary>
    /// Sent to the tray by value. The Callback inside stays a remote reference because
    /// SystemTrayNotification is MarshalByRefObject.
    /// </summary>
    [Serializable]
    public class RegisteredApp
    {
        public RegisteredApp(ISystemTrayNotification callBack)
        {
            Callback = callBack;
            AssemblyName = System.Reflection.Assembly.GetEntryAssembly().FullName;
            Id = Guid.NewGuid();
            ProcessId = Process.GetCurrentProcess().Id;
        }

        public ISystemTrayNotification Callback { get; private set; } 

        public Guid Id { get; private set; }

        public bool CanRemove { get; set; }

        public string AssemblyName { get; private set; }

        public int ProcessId { get; private set; }

        public override string ToString()
        {
            return string.Format("id={0} assembly={1}", Id, AssemblyName);
        }
    }
#endif

    public class SystemTrayNotification : MarshalByRefObject, ISystemTrayNotification
    {
        public event UserLoginDelegate OnLoginEvent;

        public bool Ping()
        {
            return true;
        }

        public void FireLoginEvent(UserAccountInfo userAccountInfo, bool loginEvent)
        {
            // Returns to the tray without waiting, and the handler runs on the thread pool.
            // BeginInvoke requires exactly one subscriber, and a second one makes it throw.
            if (OnLoginEvent != null)
                OnLoginEvent.BeginInvoke(userAccountInfo, loginEvent, null, null);
        }

        public override object InitializeLifetimeService()
        {
            // If left to its own devices, and the client is not active for 5 minutes, it will
            // reclaim the object and it will not be available. Yes, surprising but true.
            // So stop that from happening.
            var lease = (ILease)base.InitializeLifetimeService();
            if (lease.CurrentState == LeaseState.Initial)
            {
                lease.InitialLeaseTime = TimeSpan.FromSeconds(15);
                lease.SponsorshipTimeout = TimeSpan.FromSeconds(20);
                lease.RenewOnCallTime = TimeSpan.FromSeconds(2);
            }

            // A null lease gives the object an unlimited lifetime, so the lease values set above
            // never take effect.
            return null;
        }
    }
}

namespace Obrabex.Sdx.Common
{
    public class CachedLoginToken
    {
        public CachedLoginToken()
        {
            
        }
    }
}
