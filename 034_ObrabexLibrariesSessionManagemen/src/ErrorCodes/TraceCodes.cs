namespace Obrabex.Libraries.SessionManagement.ErrorCodes
{
    using System.Diagnostics;

    using Obrabex.Common.Diagnostics;

    /// <summary>
    /// The trace codes for the Session Management Library
    /// </summary>
    public enum TraceCodes
    {
        /// <summary>
        /// The session has been started
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Session Started", 0)]
        SessionStarted = 10001,

        /// <summary>
        /// The session has been set to listen for network changes
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Session configured to listen to network events: connect={0}", 1)]
        SessionNetworkListen = 10002,

        /// <summary>
        /// Authentication complete
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Authentication complete: UserSigninStatus = {0}", 1)]
        SessionAuthenticationComplete = 10003,

        /// <summary>
        /// Retrieval of policies has finished
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Policies retrieved successfully", 0)]
        SessionRetrievePolicies = 10004,

        /// <summary>
        /// Failed to retrieve policies for the session
        /// </summary>
        [TraceEventFormat(TraceEventType.Warning, "Failed To retrieve policies due to: {0}", 1)]
        SessionRetrievePoliciesFailed = 10005,

        /// <summary>
        /// Start a background task to periodically renew tokens
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Starting token renew background worker", 0)]
        StartRenewTokenSync = 10006,

        /// <summary>
        /// Stop the background task to periodically renew tokens
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Stop token renew background worker", 0)]
        StopRenewTokenSync = 10007,

        /// <summary>
        /// Start a background task to periodically policies, remote configurations and status
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Start synchronizing policies and registry", 0)]
        StartPolicySync = 10008,

        /// <summary>
        /// Stop the background task to periodically policies, remote configurations and status
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Stop synchronizing policies and registry", 0)]
        StopPolicySync = 10009,

        /// <summary>
        /// The session background workder has been cancelled.
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Session Worker cancelled", 0)]
        SessionWorkerCancelled = 10010,

        /// <summary>
        /// An error occurred in the session background worker.
        /// </summary>
        [TraceEventFormat(TraceEventType.Error, "Session Worker failed: {0}", 1)]
        SessionWorkerError = 10011,

        /// <summary>
        /// The session background worker has been started
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "SessionWorkerStarted TimerDelay = {0} Duetime= {1}", 2)]
        SessionWorkerStarted = 10012,

        /// <summary>
        /// Silent authentication complete
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Silent Authentication complete: IsSignedIn = {0}", 1)]
        SessionSilentAuthenticationComplete = 10013,

        /// <summary>
        /// The active token has been deleted
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Active token deleted", 0)]
        ActiveTokenDeleted = 10014,

        /// <summary>
        /// The current sessiont has been signed out
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Sign out", 0)]
        SessionSignOut = 10015,

        /// <summary>
        /// The network interface has changed
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Network interface change [Interface = {0}, Type = {1}, Operational status = {2}, Session connected = {3}]", 4)]
        NetworkInterfaceChange = 10016,

        /// <summary>
        /// The task manager has started
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "TaskManager started", 0)]
        TaskManagerStarted = 10017,

        /// <summary>
        /// The task manager has stopped
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "TaskManager stopped", 0)]
        TaskManagerStopped = 10018,

        /// <summary>
        /// The task manager has reset all tasks
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "TaskManager reset all tasks", 0)]
        TaskManagerResetAllTasks = 10019,

        /// <summary>
        /// Unexpected token update failure
        /// </summary>
        [TraceEventFormat(TraceEventType.Warning, "Unexpected token update failure while not signed in.", 0)]
        UnexpectedTokenUpdateFailure = 10020,

        /// <summary>
        /// Refresh token expired
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Refresh token expired. Issued at = {0}, Expiration = {1}", 2)]
        RefreshTokenExpired = 10021,

        /// <summary>
        /// Task file is corrupted
        /// </summary>
        [TraceEventFormat(TraceEventType.Warning, "Task file with ID = {0} is corrupted.", 1)]
        TaskFileCorrupted = 10022,

        /// <summary>
        /// Application pinged Esi during startup
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Connection to Esi established", 0)]
        PingedEsi = 10023,

        /// <summary>
        /// Failed to connect to Esi at the time of ping
        /// </summary>
        [TraceEventFormat(TraceEventType.Error, "Attempt to establish connection with Esi failed: {0}", 1)]
        PingedFailed = 10024,

        /// <summary>
        /// TaskManager was null on AccountManager while synchronizing
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "TaskManager is NULL", 1)]
        TaskManagerNull = 10025,

        /// <summary>
        /// The policy sync worker received an error
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Policy Synchronization error {0}", 1)]
        SynchronizationError = 10026,

        /// <summary>
        /// Token authentication failure attempt to force sign-in
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Token authentication failure, attempting to force SignIn", 0)]
        TokenAuthenticationFailureAttemptToForceSignIn = 10027,

        /// <summary>
        /// Token authentication failure sign out user
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Token authentication failure, sign out user", 0)]
        TokenAuthenticationFailureSignOut = 10028,

        /// <summary>
        /// The registry was successfully refreshed
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Registry refreshed", 0)]
        RegistryRefreshComplete = 10029,
    }
}
