/*
 * Keeps one process-wide user session that tracks whether the authentication server can be
 * reached, signs the user in online or offline, and runs background workers for token renewal,
 * policy synchronisation and the task manager. Configure stores the shared configuration in a
 * static property and creates the single instance. The constructor subscribes to power and
 * network-interface events and starts a dedicated connectivity thread. That thread waits for
 * Authentication or a network change, then pings every 10 seconds: a failed ping goes to
 * WorkOffline, and a successful one ends the cycle and calls WorkOnline if needed. Sign-in and
 * sign-out are serialised through one named mutex, and SessionStatusChange is raised after status
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Obrabex.Common.Crypto;
using Obrabex.ControlLibraries.Authentication;
using Obrabex.ControlLibraries.Authentication.Contracts;
using Obrabex.ControlLibraries.Authentication.Models;
using Obrabex.ControlLibraries.Authentication.Services.Token;
using Obrabex.Libraries.Policies;
using Obrabex.Libraries.Policies.Contracts;
using Obrabex.Libraries.MachineEnvironments;
using Obrabex.Libraries.MachineEnvironments.Cache;
using Obrabex.Libraries.Policies.Models;
using Obrabex.Libraries.Policies.Serialized;
using Obrabex.Libraries.SessionRequirements.Analytics;
using Obrabex.Libraries.SessionManagement.Analytics;
using Obrabex.Libraries.SessionManagement.ErrorCodes;
using Obrabex.Libraries.SessionManagement.Requires;
using Obrabex.Libraries.SessionTasks;
using Obrabex.Libraries.TaskManager;
using Obrabex.Libraries.TaskManager.Interfaces;
using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib;
using Microsoft.Win32;
using MediaInfo = Obrabex.Sdx.ClientServer.CSLib.cp.v1.MediaInfo;
using UserAccountInfo = Obrabex.Sdx.ClientServer.CSLib.cp.v1.UserAccountInfo;

namespace Obrabex.Libraries.SessionManagement
{
    /// <summary>
    /// Implements every facade interface itself, so accessors such as Query, Workers, Tasks and
    /// SessionStatus hand back this same instance under a narrower type.
    /// </summary>
    public sealed class EsiSession : IEsiSession, 
        ISessionWorker,
        IPolicies,
        ITasks,
        ISessionStatus,
        IPolicyResult,
        ITokenResults,
        IQueryableSession,
        IPerformable
    {
        /// <summary>
        /// Created lazily by Configure and returned by Perform.
        /// </summary>
        private static EsiSession _currentSession;
        /// <summary>
        /// Loop flag for the connectivity thread. EndSession clears it and sets both wait handles
        /// so the thread can observe it and exit.
        /// </summary>
        private static Boolean _connectivityThreadRunning;

        /// <summary>
        /// Gate that the connectivity thread waits on. StartNetworkConnectivity and EndSession set
        /// it, and it is reset after each completed cycle.
        /// </summary>
        private readonly ManualResetEventSlim _maintainCreateConnectivity = new ManualResetEventSlim(false);
        private readonly RegisterRequirements _registerRequirements;
        /// <summary>
        /// Cleared by EndSession so that a connectivity cycle finishing afterwards does not call
        /// WorkOnline.
        /// </summary>
        private bool _sessionActive = true;
        /// <summary>
        /// Lets the very first WorkOffline act even though IsConnected is already false. It is then
        /// cleared, so later offline checks act only on an online-to-offline change.
        /// </summary>
        private bool _initialising = true;
        
        readonly Thread _connectivityThread;
        /// <summary>
        /// Named mutex held by the token renewal worker.
        /// </summary>
        private Mutex _mutex;
        /// <summary>
        /// Records which thread acquired _mutex. The worker and TokenUpdatedFailure release only
        /// from that thread, because releasing a Mutex from a thread that does not own it throws.
        /// </summary>
        private int _mutexOwnerThreadId;
        private Timer _onlineConnectivityTimer;
        private CancellationTokenSource _policySynCancellationTokenSource;
        private CancellationTokenSource _tokenRenewCancellationTokenSource;
        /// <summary>
        /// Recreated on every connectivity cycle. A successful ping or EndSession sets it to wake
        /// the connectivity thread.
        /// </summary>
        private ManualResetEventSlim _resetEvent;
        /// <summary>
        /// Serialises ConnectivityCheck callbacks, because the timer can fire a new check before
        /// the previous ping has finished.
        /// </summary>
        private object _connectivityLock = new object();
        private EventHandler<TaskChangedEventArgs> _taskManagerTaskChanged;
        private String _username = "";
        /// <summary>
        /// Limits ping-failure tracing to the first failure, until a successful ConnectivityCheck
        /// re-arms it.
        /// </summary>
        private bool _offlineLogged = false;

        /// <summary>
        /// Starts as an empty token, which is not signed in. Authentication, renewal or sign-out
        /// replace it.
        /// </summary>
        private UserToken UserToken { get; set; } = new UserToken();

        /// <summary>
        /// Private, so instances come only from Configure. Session must already be set, because the
        /// constructor immediately registers this object as the policy and token result handler.
        /// </summary>
        private EsiSession()
        {
            Session.Logger.Trace(TraceCodes.SessionStarted);

            ConfigureNetworkEvents();

            Session.EsiPolicyStore.PolicyResults = this;
            Session.TokenManagement.TokenResults = this;
            _registerRequirements = new RegisterRequirements(this);
            
            _connectivityThreadRunning = true;
            // The connectivity thread inherits the caller's UI culture and blocks until
            // StartNetworkConnectivity signals it.
            _connectivityThread = new Thread(CreateConnectivityTimer);
            _connectivityThread.CurrentUICulture = CultureInfo.CurrentUICulture;
            _connectivityThread.Start();
        }

        /// <summary>
        /// Pings on a thread-pool task so the caller does not block, switches the network mode to
        /// match the result, and raises SessionStatusChange either way. Unlike WorkOnline, it does
        /// not authenticate.
        /// </summary>
        public void UpdateConnectivityStatus()
        {
            Task.Run(() =>
            {
                if (IsServerAvailable())
                {
                    Session.Authentication.Network().WorkOnline();
                }
                else
                {
                    Session.Authentication.Network().WorkOffline();
                }

                SessionStatusChange?.Invoke();
            });
        }


        /// <summary>
        /// Any exception from Ping counts as unavailable. The failure is traced only when
        /// _offlineLogged is not already set.
        /// </summary>
        private bool IsServerAvailable()
        {
            try
            {
                UnAuthenticatedService().Ping();
                return true;
            }
            catch(Exception connectException)
            {
                if (!_offlineLogged)
                {
                    Session.Logger.Trace(TraceCodes.PingedFailed, connectException.Message);
                    _offlineLogged = true;
                }
                return false;
            }
        }

        /// <summary>
        /// Set by Configure and shared by all members, so a second Configure call replaces the
        /// configuration used by the existing instance.
        /// </summary>
        private static IEsiSessionConfiguration Session { get; set; }
        
        public Action SessionStatusChange { get; set; }

        public DateTime LastPolicySyncDateTime => Session.EsiPolicyStore.LastPolicySyncDateTime;

        public string Upn => UserToken.Username;

        public UserAccountInfo UserAccountInfo
        {

            get
            {
                 if(IsSignedIn == false)
                 {
                     // Return an empty UserAccountInfo with default Name display set as "Unknown"
                     return new UserAccountInfo() { DisplayName = "Unknown"};
                 }

                // Only a signed-in user reads account details from the policy store.
                return Session.EsiPolicyStore.GetUserAccountInfo();
            }
        }

        public UserAccountInfo GetUserAccountInfo() => UserAccountInfo;

        public Uri RiskBasedProtectionServerUri => GetRiskBasedProtectionServerUri();

        public Action InformAction
        {
            get;
            set;
        }

        #region Entry & Access

        public IQueryableSession Query()
        {
            return this;
        }

        public ISessionWorker Workers()
        {
            return this;
        }

        /// <summary>
        /// Retrieves policies with the current token secret on every call before returning the
        /// facade, so Policies().Synchronise() fetches and then synchronises.
        /// </summary>
        public IPolicies Policies()
        {
            Session.EsiPolicyStore.RetrievePolicies(UserToken.Secret);
            return this;
        }

        public ITasks Tasks()
        {
            return this;
        }

        public INetworkStatus Network()
        {
            return Session.Authentication.Network();
        }

        /// <summary>
        /// Returns the static instance rather than this. The two are the same object when it was
        /// created through Configure.
        /// </summary>
        IPerformable IEsiSession.Perform()
        {
            return _currentSession;
        }

        ISessionStatus IEsiSession.SessionStatus()
        {
            return this;
        }

        public IServiceConnection Services()
        {
            // Acquires a session token from the user token on each call, so every connection uses
            // a current token for the token-management authentication server.
            return Session.Services.EsiConnection(Session.TokenManagement.AuthenticationServer, UserToken.Username,
                UserToken.AcquireSessionToken(Session.TokenManagement));
        }

        public IServiceConnection UnAuthenticatedService()
        {
            return Session.Services.UnAuthenticatedService(Session.TokenManagement.AuthenticationServer);
        }

        public RegisterRequirements ApplicationRequirements => _registerRequirements;

        /// <summary>
        /// Order matters: both flags are cleared before the wait handles are set. The connectivity
        /// thread then wakes from whichever wait it is in, sees the flags and stops without calling
        /// WorkOnline. Change(-1, -1) disables the timer.
        /// </summary>
        public void EndSession()
        {
            _sessionActive = false;
            _connectivityThreadRunning = false;
            _resetEvent?.Set();
            _maintainCreateConnectivity.Set();
            _onlineConnectivityTimer?.Change(-1, -1);
            Tasks().Stop();
        }

        public ClassificationPolicy GetClassificationPolicy()
        {
            return Session.EsiPolicyStore.GetClassificationPolicy();
        }

        public EventFormatStringsPolicy GetEventFormatStringsPolicy()
        {
            return Session.EsiPolicyStore.GetEventFormatStringsPolicy();
        }

        public DEMPolicy GetDemPolicy()
        {
            return Session.EsiPolicyStore.GetDemPolicy();
        }

        public ThreatProtection GetThreatProtectionPolicy()
        {
            return Session.EsiPolicyStore.GetThreatProtectionPolicy();
        }

        public EmailArchiveInfo GetEmailArchiveInfo()
        {
            return Session.EsiPolicyStore.GetEmailArchiveInfo();
        }

        public SettingsPolicy GetSettingsPolicy()
        {
            return Session.EsiPolicyStore.GetSettingsPolicy();
        }

        void IPolicies.Synchronise()
        {
            SynchronizePolicies();
        }

        public IEnumerable<TaskInformation> TaskInformation => Session.TaskManager.GetTasksInformation() ;

        /// <summary>
        /// Only the must-change-password failure is handled; other failure types are ignored. The
        /// token returned by the password change replaces the current one. Policies are
        /// synchronised again when it is signed in and online; otherwise the session signs out.
        /// </summary>
        void IPolicyResult.SynchronizeFailure(PolicyFailureModel failResult)
        {
            if (failResult.Type == PolicyFailureTypes.MustChangePassword)
            {
                UserToken = Session.Authentication.ChangePassword(UserToken);

                if (UserToken.IsSignedIn && IsConnected)
                {
                    Policies().Synchronise();
                }
                else
                {
                    SignOut();
                }
            }
        }
        #endregion

        #region Session States

        /// <summary>
        /// False both when offline and when Network() returns null, because null compared with
        /// false is false.
        /// </summary>
        public bool IsConnected => Network()?.IsOffline == false;

        public bool IsSignedIn => UserToken.IsSignedIn;

        /// <summary>
        /// Updated from power-mode events.
        /// </summary>
        public bool IsSuspendMode { get; private set; }
        /// <summary>
        /// True only while WorkOnline's authentication thread runs.
        /// </summary>
        public bool IsConnecting { get; private set; }

        #endregion

        #region Session Workers

        /// <summary>
        /// Does nothing if a worker is already running. The worker runs once a minute, and each run
        /// waits at most one second for the named mutex. A run that does not get it is skipped, so
        /// only one mutex holder renews at a time.
        /// </summary>
        void ISessionWorker.StartRenewTokenSync()
        {
            if (_tokenRenewCancellationTokenSource != null)
            {
                return;
            }

            _tokenRenewCancellationTokenSource = Session.SessionTaskExecutor.StartWorker(() =>
                {
                    _mutex = new Mutex(false, "ObrabexEsiSessionWorker");
                    using (_mutex)
                    {
                        if (_mutex.WaitOne(1000))
                        {
                            _mutexOwnerThreadId = Thread.CurrentThread.ManagedThreadId;
                            // Renews only after the renewal time has passed, and a signed-in
                            // result replaces the token. If renewal fails, the user is signed out
                            // when the token has a non-empty secret that is no longer alive. An
                            // empty secret or a still-alive token is left for the next run.
                            if (UserToken.RenewAt <= DateTime.UtcNow)
                            {
                                var token = Session.TokenManagement.RenewToken(UserToken);

                                if (token.IsSignedIn)
                                {
                                    UserToken = token;
                                }
                                else if (!(UserToken.Secret.IsEmpty || UserToken.IsAlive))
                                {
                                    Session.Logger.Trace(TraceCodes.RefreshTokenExpired, IssueUtc(UserToken), UserToken.ExpirationUtc);
                                    SignOut();
                                }
                            }

                            // The owner check skips the release when TokenUpdatedFailure has
                            // already released the mutex on this thread and cleared the id, so the
                            // mutex is not released twice.
                            if (_mutexOwnerThreadId == Thread.CurrentThread.ManagedThreadId)
                            {
                                _mutexOwnerThreadId = 0;
                                _mutex.ReleaseMutex();
                            }
                        }
                    }
                },
                TimeSpan.FromMinutes(1));
            Session.Logger.Trace(TraceCodes.StartRenewTokenSync);
        }

        /// <summary>
        /// Used only for tracing. A secret that cannot be parsed yields DateTime.MaxValue instead
        /// of throwing.
        /// </summary>
        private static DateTime IssueUtc(UserToken userToken)
        {
            if (!TokenDetails.TryParse(userToken.Secret, out var details))
            {
                return DateTime.MaxValue;
            }

            return details.IssueUtc;
        }

        /// <summary>
        /// Clearing the source after cancelling lets StartRenewTokenSync start a fresh worker
        /// later.
        /// </summary>
        void ISessionWorker.StopRenewTokenSync()
        {
            if (_tokenRenewCancellationTokenSource == null)
            {
                return;
            }

            _tokenRenewCancellationTokenSource.Cancel();
            _tokenRenewCancellationTokenSource = null;
            Session.Logger.Trace(TraceCodes.StopRenewTokenSync);
        }

        /// <summary>
        /// Does nothing if a worker is already running. The interval is read once here, clamped by
        /// the configuration to 30 through 3600 seconds. Each tick synchronises only when online
        /// and the policy store reports it is ready.
        /// </summary>
        void ISessionWorker.StartPolicySync()
        {
            //Already running
            if (_policySynCancellationTokenSource != null)
            {
                return;
            }

            _policySynCancellationTokenSource = Session.SessionTaskExecutor.StartWorker(
                () => IsConnected && Session.EsiPolicyStore.IsReadyForPolicyUpdate,
                SynchronizePolicies,
                TimeSpan.FromSeconds(Session.PolicyCheckInSeconds));

            Session.Logger.Trace(TraceCodes.StartPolicySync);
        }

        void ISessionWorker.StopPolicySync()
        {
            if (_policySynCancellationTokenSource == null)
            {
                return;
            }

            Session.SessionTaskExecutor.StopWorker(_policySynCancellationTokenSource);
            _policySynCancellationTokenSource = null;            
            Session.Logger.Trace(TraceCodes.StopPolicySync);
        }

        #endregion

        #region Tasks

        ITasks ITasks.RegisterPackage(MediaInfo mediaInfo)
        {
            // Registers the media with the current DEM policy and a session token acquired at call
            // time.
            Session.PackageRegistration.RegisterPackage(mediaInfo, GetDemPolicy(), UserToken, UserToken.AcquireSessionToken(Session.TokenManagement));
            return this;
        }

        void ITasks.Add(BaseTask task)
        {
            Session.TaskManager.Add(task);
        }

        void ITasks.Cancel(Guid id)
        {
            Session.TaskManager.CancelTask(id);
        }


        void ITasks.Start(Guid id)
        {
            Session.TaskManager.StartTask(id);
        }

        void ITasks.Stop(Guid id)
        {
            // Skips the stop when the task manager is not running.
            if (Session.TaskManager.IsRunning())
            {
                Session.TaskManager.StopTask(id);
            }
        }

        void ITasks.Stop()
        {
            if (Session.TaskManager.IsRunning())
            {
                Session.TaskManager.Stop();
                Session.Logger.Trace(TraceCodes.TaskManagerStopped);
            }
        }

        /// <summary>
        /// The task is cancelled in the manager before storage marks it corrupted.
        /// </summary>
        void ITasks.TaskCorrupted(Guid id)
        {
            this.Tasks().Cancel(id);

            Session.TaskStorage.TaskCorrupted(id);

            Session.Logger.Trace(TraceCodes.TaskFileCorrupted, id);
        }
        #endregion

        #region Token Results

        /// <summary>
        /// Only authentication failures act. If the calling thread holds the renewal mutex, it
        /// releases and disposes it and clears the owner id, so the worker's own release check
        /// skips it. SSO-style sessions are then forced to sign in again, and all others are signed
        /// out.
        /// </summary>
        void ITokenResults.TokenUpdatedFailure(TokenResultFailedType failResult)
        {
            if (failResult == TokenResultFailedTypes.AuthenticationFailed)
            {
                if (_mutex != null && _mutexOwnerThreadId == Thread.CurrentThread.ManagedThreadId)
                {
                    _mutexOwnerThreadId = 0;
                    _mutex.ReleaseMutex();
                    _mutex.Dispose();
                }

                if (IsForcedSignInAllowed(UserToken))
                {
                    Session.Logger.Trace(TraceCodes.TokenAuthenticationFailureAttemptToForceSignIn);
                    ForceSignIn(UserToken.Username);
                }
                else
                {
                    Session.Logger.Trace(TraceCodes.TokenAuthenticationFailureSignOut);
                    SignOut();
                }
            }

        }

        /// <summary>
        /// True only for a signed-in token obtained through SSO, ADFS or OpenID Connect.
        /// </summary>
        private static bool IsForcedSignInAllowed(UserToken userToken)
        {
            return userToken.IsSignedIn  
                   && (userToken.TokenType == "ViaSSO"  //Way of saying they authenticated via SSO
                       || userToken.Mode == ClientSsoMode.Adfs 
                       || userToken.Mode == ClientSsoMode.OpenIdConnect);
        }

        #endregion


        /// <summary>
        /// Subscribes to static power-mode and interface-change events. An interface change
        /// restarts the connectivity cycle.
        /// </summary>
        private void ConfigureNetworkEvents()
        {
            SystemEvents.PowerModeChanged += OnSystemPowerModeChanged;
            NetworkInterfaceMonitor.InterfaceStatusChanged += NetworkInterfaceMonitorOnInterfaceStatusChanged;
            Session.Logger.Trace(TraceCodes.SessionNetworkListen, IsConnected);
        }

        #region static instance

        /// <summary>
        /// Replaces the static configuration on every call but constructs the session only on the
        /// first; later calls return the existing instance.
        /// </summary>
        public static IEsiSession Configure(IEsiSessionConfiguration sessionConfiguration)
        {
            Session = sessionConfiguration;

            return _currentSession ?? (_currentSession = new EsiSession());
        }

        #endregion

        /// <summary>
        /// Stores the username for WorkOnline and signals the connectivity thread, then returns at
        /// once. Sign-in happens later, after a ping succeeds.
        /// </summary>
        public IEsiSession Authentication(string username)
        {
            _username = username;
            StartNetworkConnectivity();            
            return this;
        }


        /// <summary>
        /// Synchronous path: pings once and, if the server answers, runs WorkOnline, which blocks
        /// until authentication finishes. If the server does not answer, nothing happens.
        /// </summary>
        public IEsiSession AuthenticationAndWait()
        {
            if (IsServerAvailable()) WorkOnline();
            return this;
        }

        /// <summary>
        /// Switches to online mode first, then authenticates on a separate STA thread that carries
        /// the caller's cultures, and joins it, so this call blocks until sign-in ends. Session
        /// threads start only for a signed-in token, and SessionStatusChange fires in either case.
        /// </summary>
        private void WorkOnline()
        {
            Session.Authentication.Network().WorkOnline();

            var workOnlineThread = new Thread(() =>
            {
                IsConnecting = true;

                // Stops the task manager before re-authenticating. StartSessionThreads starts it
                // again for the new user.
                StopTaskManager();

                // Shares the "ObrabexEsiSession" name with SignOut, so across processes sign-in
                // and sign-out never overlap.
                using (var mutex = new Mutex(false, "ObrabexEsiSession"))
                {
                    // Waits without a timeout, so a SignOut holding the same mutex delays
                    // authentication until it finishes.
                    if (mutex.WaitOne())
                    {
                        UserToken = Session.Authentication.Authenticate(_username);

                        if (UserToken.IsSignedIn && IsConnected)
                        {
                            //User successfully authenticated, so doing an intial pull of the policy.
                            Policies().Synchronise();
                        }
                        mutex.ReleaseMutex();
                    }
                }

            });

            workOnlineThread.SetApartmentState(ApartmentState.STA);
            workOnlineThread.CurrentUICulture = CultureInfo.CurrentUICulture;
            workOnlineThread.CurrentCulture = CultureInfo.CurrentCulture;
            workOnlineThread.Start();
            workOnlineThread.Join();
            Session.Logger.Trace(TraceCodes.SessionAuthenticationComplete, IsSignedIn);
            IsConnecting = false;
            if (IsSignedIn)
            {
                StartSessionThreads();
            }

            SessionStatusChange?.Invoke();
        }

        /// <summary>
        /// Any exception is traced and swallowed, so a failing sync does not end the policy worker
        /// loop and does not raise SessionStatusChange.
        /// </summary>
        private void SynchronizePolicies()
        {
            try
            {
                var sessionToken = UserToken.AcquireSessionToken(Session.TokenManagement);
                Session.EsiPolicyStore.Synchronise(Session.TokenManagement.AuthenticationServer, sessionToken);
                RefreshRegistry();

                // Set the threat protection policy for the client policies as soon as they are available.
                AnalyticsFactory.ThreatProtection = Session.EsiPolicyStore.GetThreatProtectionPolicy();
                SessionStatusChange?.Invoke();
            }
            catch (Exception ex)
            {
                Session.Logger.Trace(TraceCodes.SynchronizationError, ex);
            }
        }

        private void RefreshRegistry()
        {
            Session.EsiRegistry.RefreshLocalMachineSettings();
            Session.Logger.Trace(TraceCodes.RegistryRefreshComplete);
        }

        /// <summary>
        /// Signs out, notifies InformAction, then restarts asynchronous authentication for the
        /// given user. Sign-in completes later on the connectivity thread.
        /// </summary>
        public void ForceSignIn(string username)
        {
            SignOut();
            
            InformAction?.Invoke();
            
            Authentication(username);
        }

        /// <summary>
        /// Runs under the mutex shared with WorkOnline. The token is reset to empty before the
        /// workers stop, the stored token is deleted, the task manager stops and the policy session
        /// is cleared, and only then are listeners notified.
        /// </summary>
        public void SignOut()
        {
            using (var mutex = new Mutex(false, "ObrabexEsiSession"))
            {
                if (mutex.WaitOne())
                {
                    UserToken = new UserToken();
                    StopSessionThreads();
                    DeleteActiveToken();
                    StopTaskManager();
                    Session.EsiPolicyStore.ClearSession();
                    Session.Logger.Trace(TraceCodes.SessionSignOut);
                    SessionStatusChange?.Invoke();
                    mutex.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Starting the workers again has no effect while they run. A running task manager has its
        /// tasks reset instead of being restarted.
        /// </summary>
        public void StartSessionThreads()
        {
            Workers().StartRenewTokenSync();
            Workers().StartPolicySync();
            StartTaskManager();
        }

        /// <summary>
        /// A running manager only resets its tasks. Otherwise it starts only with a non-empty
        /// username, binding task storage to that user first, so a token without a username leaves
        /// it stopped.
        /// </summary>
        private void StartTaskManager()
        {
            if (Session.TaskManager.IsRunning())
            {
                Session.TaskManager.ResetAllTasks();
                Session.Logger.Trace(TraceCodes.TaskManagerResetAllTasks);
            }
            else
            {
                if (!string.IsNullOrEmpty(UserToken.Username))
                {
                    Session.TaskStorage.Username = UserToken.Username;
                    // TaskStorage is typed as IExtendTask, so this cast throws
                    // InvalidCastException if the configured object does not also implement
                    // ITaskStorage.
                    Session.TaskManager.ConfigureStorage((ITaskStorage)Session.TaskStorage);
                    Session.TaskManager.Start();
                    Session.Logger.Trace(TraceCodes.TaskManagerStarted);
                }
            }
        }

        private void StopTaskManager()
        {
            if (Session.TaskManager.IsRunning())
            {
                Session.TaskManager.Stop();
                Session.Logger.Trace(TraceCodes.TaskManagerStopped);
            }
        }

        public void StopSessionThreads()
        {
            Workers().StopRenewTokenSync();
            Workers().StopPolicySync();
        }

        public void DeleteActiveToken()
        {
            Session.TokenManagement.DeleteToken();
            Session.Logger.Trace(TraceCodes.ActiveTokenDeleted);
        }

        #region helper-calls
        public bool IsSilentAuthentication => Session.TokenManagement.IsSilentStartUp();

        public bool IsSignOutAllowed => Session.TokenManagement.IsSignOutAllowed();

        public string GetRiskBasedProtectionServer()
        {
            return GetRiskBasedProtectionServerUri()?.IdnHost;
        }

        /// <summary>
        /// Returns null when signed out or when no threat protection policy is available.
        /// GetRiskBasedProtectionServer passes that null through.
        /// </summary>
        public Uri GetRiskBasedProtectionServerUri()
        {
            if (!IsSignedIn)
            {
                return null;
            }

            var threatProtectionPolicy = GetThreatProtectionPolicy();
            return threatProtectionPolicy == null
                ? null
                : threatProtectionPolicy.RbpServiceLocation;
        }

        /// <summary>
        /// Keyed by username and "keycache", the same key KeyStoreWrite uses, so reads and writes
        /// reach the same entry only while the same user is signed in.
        /// </summary>
        public KeyCollection KeyStore => Session.KeyCacheStorage.Read<KeyCollection>(
            new CacheItem<KeyCollection>(UserToken.Username, "keycache"), SecretProtection.CurrentUser);

        public void KeyStoreWrite(KeyCollection collection)
        {
            Session.KeyCacheStorage.Write(new CacheItem<KeyCollection>(UserToken.Username,
                "keycache", collection), SecretProtection.CurrentUser);
        }

        #endregion

        /// <summary>
        /// Only Suspend and Resume change the flag; other power modes leave it as it is.
        /// </summary>
        private void OnSystemPowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            if (e.Mode == PowerModes.Suspend)
            {
                IsSuspendMode = true;
                return;
            }

            if (e.Mode == PowerModes.Resume)
            {
                IsSuspendMode = false;
            }
        }

        #region Connectivity Monitors

        /// <summary>
        /// Timer callback. A successful ping stops the timer, re-arms failure logging and sets
        /// _resetEvent so the connectivity thread moves on. A failed ping calls WorkOffline, and
        /// the timer keeps firing every 10 seconds until a ping succeeds.
        /// </summary>
        private void ConnectivityCheck(object sender)
        {

            lock (_connectivityLock)
            {
                try
                {
                    UnAuthenticatedService().Ping();
                    Session.Logger.Trace(TraceCodes.PingedEsi);
                    _onlineConnectivityTimer.Change(-1, -1);
                    _offlineLogged = false;
                    _resetEvent.Set();
                }
                catch (Exception exp)
                {
                    if (!_offlineLogged)
                    {
                        Session.Logger.Trace(TraceCodes.PingedFailed, exp.Message);
                        _offlineLogged = true;
                    }
                    WorkOffline();
                }

            }
        }

        private void StartNetworkConnectivity()
        {
            _maintainCreateConnectivity.Set();
        }

        /// <summary>
        /// Each cycle waits for the gate, starts a timer that pings at once and then every 10
        /// seconds, and blocks until a ping succeeds or EndSession runs. The gate is then reset, so
        /// a network change that arrives during the wait is absorbed by that reset. WorkOnline runs
        /// only if the session is still active and not both online and signed in.
        /// </summary>
        private void CreateConnectivityTimer()
        {
            while (_connectivityThreadRunning)
            {
                 _maintainCreateConnectivity.Wait();
                 if (!_connectivityThreadRunning) break;
                 _resetEvent = new ManualResetEventSlim(false);
                _onlineConnectivityTimer = new Timer(ConnectivityCheck, null, TimeSpan.Zero, TimeSpan.FromSeconds(10));
                _resetEvent.Wait();
                
                 _maintainCreateConnectivity.Reset();
                if (_sessionActive)
                {
                    // We could have successfully worked online, but then the monitor could detect the machine network interface status change to "Up" in
                    // some cases when the real changes was that the interface is "Up" but do not have access to the network, so to a the sanity verify
                    // that it is truly working offline in such cases, we perform the check below.
                    if (!IsConnected || !IsSignedIn)
                    {
                        WorkOnline();
                    }
                }
            }
        }

        /// <summary>
        /// Traces the interface details and starts a new connectivity cycle.
        /// </summary>
        private void NetworkInterfaceMonitorOnInterfaceStatusChanged(object sender, NetworkInterfaceEventArgs e)
        {
            Session.Logger.Trace(TraceCodes.NetworkInterfaceChange,
                e.Interface.Name,
                e.Type,
                e.Interface.OperationalStatus,
                IsConnected);
            StartNetworkConnectivity();
        }

      

        #endregion

     
        /// <summary>
        /// Example: at startup with no server, _initialising is true, so the first failed ping
        /// switches to offline mode and tries offline authentication, starting the session threads
        /// if that signs in. Later failures find IsConnected false and _initialising false, so they
        /// return without doing anything.
        /// </summary>
        private void WorkOffline()
        {
            if (IsConnected || _initialising)
            {
                _initialising = false;
                Session.Authentication.Network().WorkOffline();
                UserToken = Session.Authentication.OfflineAuthenticate();

                if (IsSignedIn)
                {
                    StartSessionThreads();
                }

                SessionStatusChange?.Invoke();
            }

        }

        public KeyCollection KeyCollection => Session.KeyConfig.KeyCollection;

        public string PolicyAuthenticationServer => AuthenticationServer();

        public string TokenAuthenticationServer => Session.TokenManagement.AuthenticationServer;
        

        /// <summary>
        /// Prefers a non-empty server from the policy store and falls back to the token-management
        /// server.
        /// </summary>
        private string AuthenticationServer()
        {
            if (!string.IsNullOrEmpty(Session.EsiPolicyStore.PolicyAuthenticationServer()))
            {
                return Session.EsiPolicyStore.PolicyAuthenticationServer();
            }

            return Session.TokenManagement.AuthenticationServer;
        }

        /// <summary>
        /// Keeps a single handler: any previous one is unsubscribed first, so repeated calls do not
        /// stack handlers.
        /// </summary>
        public void ConfigureTaskListener(EventHandler<TaskChangedEventArgs> taskManagerTaskChanged)
        {
            if (_taskManagerTaskChanged !=null)
            {
                Session.TaskManager.TaskChanged -= _taskManagerTaskChanged;
            }

            _taskManagerTaskChanged = taskManagerTaskChanged;
            Session.TaskManager.TaskChanged += _taskManagerTaskChanged;
        }
    }
}
