/*
 * Tracks, through .NET remoting, whether the system tray process is reachable, and relays its
 * login notifications to local subscribers. The static constructor probes the tray and starts a
 * one-second timer. When the tray was down, a tick reconnects, raises ProcessStateChanged and
 * re-registers callbacks. When it was up, a tick checks the tray's process id, and once it is
 * gone, unregisters and raises ProcessStateChanged. Subscribing to Login registers an IPC channel
 * and a RegisteredApp so the tray can call back, and removing the last handler undoes both. All
 * state is static, shared by callers and the timer thread.
 */
using Obrabex.Sdx.ClientServer.CSLib;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.Client.Tray;
using System;
using System.Diagnostics;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using System.Timers;

namespace Obrabex.Sdx.Common
{
    public static class SystemTrayMonitor
    {
        #region Events

        /// <summary>
        /// Adding a handler registers the callback channel and the application with the tray.
        /// Removing the last handler unregisters the application and the channel.
        /// </summary>
        public static event EventHandler<UserLoginEventsArgs> Login
        {
            add
            {
                _loginEvent += value;
                // If the tray isn't reachable yet, only the channel is registered. The tick that
                // sees the tray return calls InitTrayCallback again.
                InitTrayCallback();
            }
            remove
            {
                _loginEvent -= value;
                // The field becomes null only when the last handler is removed.
                if (_loginEvent == null)
                {
                    lock (_channelLock)
                    {
                        UnRegisterApplication();
                        UnregisterCallbackChannel();
                    }
                }
            }
        }

        public static event EventHandler ProcessStateChanged
        {
            // Handlers run with a null sender from the Elapsed callback, which System.Timers.Timer
            // raises on a thread-pool thread.
            add { _stateChangedEvent += value; }
            remove { _stateChangedEvent -= value; }
        }

        #endregion

        #region Private Variables

        private static EventHandler<UserLoginEventsArgs> _loginEvent;
        private static EventHandler _stateChangedEvent;

        private static IpcServerChannel _serverChannel;
        private static ITrayServices _trayClient;
        private static ISystemTrayNotification _notificationCallbacks;

        private static int _processId;
        private static bool _processRunning;

        private static readonly System.Timers.Timer _checkTimer;
        /// <summary>
        /// Holds 0 while idle and 1 during a tick, and is set through Interlocked.
        /// </summary>
        private static int _syncLock;

        private static readonly object _timerLock;
        private static readonly object _channelLock;

        private static bool _timerRunning;
        private static bool _channelRegistered;
        private static bool _applicationRegistered;

        private static RegisteredApp _registeredApp;
        #endregion

        #region Construction & Initialisation

        /// <summary>
        /// The timer is created and wired up before StartTimer starts it, so later StartTimer calls
        /// from TrayRunning return at once.
        /// </summary>
        static SystemTrayMonitor()
        {
            _timerLock = new object();
            _channelLock = new object();

            // Set up timer
            _checkTimer = new System.Timers.Timer(1000);
            _checkTimer.Elapsed += OnTimerElapsed;

            // Set initial process state
            IsTrayRunning();

            StartTimer();
        }

        private static void InitTrayCallback()
        {
            // With no Login subscribers there is nowhere to route callbacks, so a reconnect
            // registers nothing.
            if (_loginEvent == null)
            {
                return;
            }

            lock (_channelLock)
            {
                // Register the remoting service so the SystemTray can callback.
                RegisterChannel();

                // Register with tray so it can call us.
                RegisterApplication();
            }
        }

        private static void StartTimer()
        {
            // Only start checking once.
            if (_timerRunning)
            {
                return;
            }

            // The unlocked test lets later calls return early. The test inside the lock keeps two
            // first calls from both starting the timer.
            lock (_timerLock)
            {
                // Re-check after locking.
                if (_timerRunning)
                {
                    return;
                }

                // Set initial running state.
                IsTrayRunning();

                _checkTimer.Start();
                _timerRunning = true;
            }
        }

        /// <summary>
        /// Creates a new tray proxy and records the tray's process id for the timer to look for.
        /// Only RemotingException means "not running"; other exceptions propagate.
        /// </summary>
        private static bool IsTrayRunning()
        {
            try
            {
                // Try and connect to the SystemTray.
                _trayClient = TrayServiceFactory.CreateService();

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

        #endregion

        #region Class Implementation

        // Register the SystemTray callback svc
        private static void RegisterChannel()
        {
            if (_channelRegistered)
            {
                return;
            }

            _serverChannel = new IpcServerChannel(Guid.NewGuid().ToString());

            ChannelServices.RegisterChannel(_serverChannel, false);
            _channelRegistered = true;
        }

        private static void RegisterApplication()
        {
            // Needs a live proxy. The flag keeps the application from being registered twice.
            if (_applicationRegistered || _trayClient == null)
            {
                return;
            }

            _notificationCallbacks = new SystemTrayNotification();
            _notificationCallbacks.OnLoginEvent += OnSystemTrayLoginEvent;

            _registeredApp = new RegisteredApp(_notificationCallbacks);
            _trayClient.Application.RegisterApplication(_registeredApp);

            _applicationRegistered = true;
        }

        // callback from SystemTray notification
        private static void OnSystemTrayLoginEvent(UserAccountInfo userAccountInfo, bool loginEvent)
        {
            // Translate from remoting class to local class
            var args = new UserLoginEventsArgs(userAccountInfo, loginEvent);
            OnUserLogin(args); // Notify any subscribers.
        }

        /// <summary>
        /// The tray is asked to remove the application only while a proxy exists. After the tray's
        /// process is gone, the timer clears _trayClient first.
        /// </summary>
        public static void UnRegisterApplication()
        {
            // Need to reset callback delegate to break RemoteMarshalling link.
            if (!_applicationRegistered)
            {
                return;
            }

            _notificationCallbacks = null;
            if (_trayClient != null)
            {
                _trayClient.Application.RemoveApplication(_registeredApp.Id);
            }
            _registeredApp = null;
            _applicationRegistered = false;
        }

        private static void UnregisterCallbackChannel()
        {
            if (!_channelRegistered || _serverChannel == null)
            {
                return;
            }

            ChannelServices.UnregisterChannel(_serverChannel);

            _channelRegistered = false;
            _serverChannel = null;
        }

        private static void OnUserLogin(UserLoginEventsArgs args)
        {
            if (_loginEvent != null)
            {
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

        #endregion

        #region Timer Event

        private static void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Returns at once if a tick is still running, so ticks never overlap. The finally
            // block releases the flag.
            if (Interlocked.CompareExchange(ref _syncLock, 1, 0) != 0)
            {
                return;
            }

            try
            {

            // Already running, check if still running.
            if (!_processRunning)
            {
                // The tray was down and now answers, so the change is reported and login callbacks
                // are re-registered with the new tray.
                if (IsTrayRunning())
                {
                    OnProcessStateChanged(EventArgs.Empty);

                    // Resubscribe to login events
                    InitTrayCallback();
                }
            }
            else if (!IsProcessRunning(_processId))
            {
                // IsProcessRunning has already set _processRunning false, so the next tick takes
                // the reconnect path.
                _trayClient = null;
                UnRegisterApplication();
                OnProcessStateChanged(EventArgs.Empty);
            }
            }
            finally
            {
                _syncLock = 0;
            }
        }

        /// <summary>
        /// Scans all processes for the id, and clears _processRunning when it is missing.
        /// </summary>
        private static bool IsProcessRunning(int processId)
        {
            foreach (var proc in Process.GetProcesses())
            {
                if (proc.Id.Equals(processId))
                    return true;
            }

            // Not found
            _processRunning = false;
            return false;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns the last recorded state, which can lag the real tray by about one timer
        /// interval.
        /// </summary>
        public static bool TrayRunning
        {
            get
            {
                StartTimer(); // start the timer if not already done so.
                return _processRunning;
            }
        }
        #endregion
    }

    /// <summary>
    /// Wraps the remoting UserAccountInfo. Username reads its DisplayName.
    /// </summary>
    public class UserLoginEventsArgs : EventArgs
    {
        public bool UserSignedIn { get; private set; }
        public string Username { get { return UserAccountInfo.DisplayName; } }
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
}
