namespace Obrabex.Libraries.SessionManagement
{
    using System;
    using Sdx.ClientServer.CommonData.ClientPolicies;
    using Sdx.ClientServer.CSLib;
    using ControlLibraries.Authentication.Contracts;
    using Obrabex.Common.Crypto;
    using Libraries.Policies;
    using Libraries.Policies.Serialized;
    using SessionManagement.Requires;
    using SessionTasks;
    using TaskManager;

    /// <summary>
    /// Entry point to the user session. Its operations are grouped into facets returned by the
    /// methods below.
    /// </summary>
    public interface IEsiSession
    {
        /// <summary>
        /// Expose the 'Action' methods.
        /// </summary>
        IPerformable Perform();

        /// <summary>
        /// Expose the 'Query' methods.
        /// </summary>
        IQueryableSession Query();

        /// <summary>
        /// Expose the 'Status' methods.
        /// </summary>
        ISessionStatus SessionStatus();

        /// <summary>
        /// Exposes the 'Worker' methods.
        /// </summary>
        ISessionWorker Workers();

        /// <summary>
        /// Expose the 'Policy' methods.
        /// </summary>
        IPolicies Policies();

        /// <summary>
        /// States to the service connection entity.
        /// </summary>
        IServiceConnection Services();

        /// <summary>
        /// Expose the 'Task' methods.
        /// </summary>
        ITasks Tasks();

        /// <summary>
        /// States to the network system on the local machine.
        /// </summary>
        INetworkStatus Network();

        /// <summary>
        /// User Registration all services that require inform on registration
        /// then return their inform status. If inform is successful it will
        /// subscribe all services to IEsiSessionManager.
        /// </summary>
        System.Action InformAction { get; set; }

        /// <summary>
        /// In-project editor to register for session status events.
        /// </summary>
        System.Action SessionStatusChange { get; set; }

        /// <summary>
        /// Application requirements to provide the current state of the
        /// session.
        /// </summary>
        RegisterRequirements ApplicationRequirements { get; }

        /// <summary>
        /// Ends the session.
        /// </summary>
        void EndSession();
    }

    /// <summary>
    /// Task storage that also tracks the current user and can mark tasks as corrupt.
    /// </summary>
    public interface IExtendTask : Libraries.TaskManager.Interfaces.ITaskStorage
    {
        /// <summary>
        /// Gets/Sets the username.
        /// </summary>
        string Username { set; }

        /// <summary>
        /// Sets the corrupt flag on a task.
        /// </summary>
        void TaskCorrupted(Guid guid);
    }

    /// <summary>
    /// Builds connections to the ESI server, either authenticated for a user or unauthenticated.
    /// </summary>
    public interface IServices
    {
        /// <summary>
        /// Create a connection to the ESI server.
        /// </summary>
        /// <param name="host">
        /// Url fragment of the ESI server.
        /// </param>
        /// <param name="upn">
        /// Username of the targeted ESI account
        /// </param>
        /// <param name="token">
        /// Authentication token.
        /// </param>
        /// <returns>
        /// Initialised service connection.
        /// </returns>
        IServiceConnection EsiConnection(string host, string upn, Secret token);

        /// <summary>
        /// Create a connection to the ESI, service connection isn't register or authenticated against a user
        /// </summary>
        /// <param name="host">
        /// Url fragment of the ESI server.
        /// </param>
        /// <returns>
        /// A connection to a ESI server
        /// </returns>
        IServiceConnection UnAuthenticatedService(string host);
    }

    /// <summary>
    /// Session actions such as sign-in, sign-out, key storage and task listening.
    /// </summary>
    public interface IPerformable
    {
        /// <summary>
        /// Authentication does not call Inform.
        /// </summary>
        IEsiSession Authentication(string username);

        /// <summary>
        /// Authentication wait call does not call Inform.
        /// </summary>
        IEsiSession AuthenticationAndWait();
        
        /// <summary>
        /// Signing out ends all loopbacks, logs out the user and stops all access.
        /// </summary>
        void SignOut();

        /// <summary>
        /// Signs a user in without the need to verify their identity.
        /// </summary>
        void ForceSignIn(string username);

        /// <summary>
        /// Writes keys to storage.
        /// </summary>
        /// <param name="collection">
        /// Keys to write.
        /// </param>
        void KeyStoreWrite(KeyCollection collection);

        /// <summary>
        /// Updates the network connectivity status.
        /// </summary>
        void UpdateConnectivityStatus();

        /// <summary>
        /// Configures the task listener.
        /// </summary>
        void ConfigureTaskListener(EventHandler<TaskChangedEventArgs> taskManagerTaskChanged);

        /// <summary>
        /// Host of the risk based protection server, or null.
        /// </summary>
        string GetRiskBasedProtectionServer();
    }

    /// <summary>
    /// Read-only details about the current user and the servers in use.
    /// </summary>
    public interface IQueryableSession
    {
        /// <summary>
        /// States the current username.
        /// </summary>
        string Upn { get; }

        /// <summary>
        /// Respective risk based protection server addresses.
        /// </summary>
        Uri RiskBasedProtectionServerUri { get; }

        /// <summary>
        /// The policy authentication server address.
        /// </summary>
        string PolicyAuthenticationServer { get; }

        /// <summary>
        /// The token authentication server address.
        /// </summary>
        string TokenAuthenticationServer { get; }

        /// <summary>
        /// The date and time policy sync last executed.
        /// </summary>
        DateTime LastPolicySyncDateTime { get; }

        /// <summary>
        /// Gets the key collection.
        /// </summary>
        KeyCollection KeyCollection { get; }

        /// <summary>
        /// Gets the key store.
        /// </summary>
        KeyCollection KeyStore { get; }

        /// <summary>
        /// Is sign out allowed.
        /// </summary>
        bool IsSignOutAllowed { get; }

        /// <summary>
        /// Is Silent Authentication.
        /// </summary>
        bool IsSilentAuthentication { get; }

        /// <summary>
        /// Is the user signed in.
        /// </summary>
        bool IsSignedIn { get; }

        /// <summary>
        /// Host of the risk based protection server, or null.
        /// </summary>
        string GetRiskBasedProtectionServer();
    }

    /// <summary>
    /// Starts and stops the background policy-sync and token-renewal loops.
    /// </summary>
    public interface ISessionWorker
    {
        /// <summary>
        /// Starts the policy sync process.
        /// </summary>
        void StartPolicySync();

        /// <summary>
        /// Stops the policy sync process.
        /// </summary>
        void StopPolicySync();

        /// <summary>
        /// Starts the renew token process.
        /// </summary>
        void StartRenewTokenSync();

        /// <summary>
        /// Stops the renew token process.
        /// </summary>
        void StopRenewTokenSync();
    }

    /// <summary>
    /// Connection and sign-in state of the session.
    /// </summary>
    public interface ISessionStatus
    {
        /// <summary>
        /// Defines if the ESI server can be communicated to.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Defines if the ESI system is attempting to connect to the ESI server.
        /// </summary>
        bool IsConnecting { get; }

        /// <summary>
        /// Checks if the user has been signed in using a token and if the agents are informed.
        /// </summary>
        bool IsSignedIn { get; }

        /// <summary>
        /// Defines if the user has suspended normal operations currently as their token is refreshed.
        /// </summary>
        bool IsSuspendMode { get; }
    }

    /// <summary>
    /// Access to the synchronised policies and the task information derived from them.
    /// </summary>
    public interface IPolicies
    {
        /// <summary>
        /// Synchronise all policies with the ESI.
        /// </summary>
        void Synchronise();

        /// <summary>
        /// Gets the ClassificationPolicy.
        /// </summary>
        ClassificationPolicy GetClassificationPolicy();

        /// <summary>
        /// Gets the RBP policy.
        /// </summary>
        EventFormatStringsPolicy GetEventFormatStringsPolicy();

        /// <summary>
        /// Called by Requirements to get the DemPolicy.
        /// </summary>
        DEMPolicy GetDemPolicy();

        /// <summary>
        /// Gets the detail of who the current user is in terms of ESI.
        /// </summary>
        Sdx.ClientServer.CSLib.cp.v1.UserAccountInfo UserAccountInfo { get; }

        /// <summary>
        /// Same as UserAccountInfo.
        /// </summary>
        Sdx.ClientServer.CSLib.cp.v1.UserAccountInfo GetUserAccountInfo();

        //================ Task Handling ==============

        /// <summary>
        /// Returns collection of task information.
        /// </summary>
        System.Collections.Generic.IEnumerable<TaskInformation> TaskInformation { get; }

        //================ Threat Protection ==========

        /// <summary>
        /// Called by Requirements to get the ThreatProtection policy.
        /// </summary>
        ThreatProtection GetThreatProtectionPolicy();

        /// <summary>
        /// Called to get Email Archive Information.
        /// </summary>
        EmailArchiveInfo GetEmailArchiveInfo();

        //============= Settings Management ===========

        /// <summary>
        /// Called by settings requirement to get the SettingsPolicy.
        /// </summary>
        SettingsPolicy GetSettingsPolicy();
    }

    /// <summary>
    /// Task management, including package registration.
    /// </summary>
    public interface ITasks
    {
        /// <summary>
        /// Adds a task.
        /// </summary>
        void Add(BaseTask task);

        /// <summary>
        /// Receives media to be registered in the package store.
        /// </summary>
        ITasks RegisterPackage(Sdx.ClientServer.CSLib.cp.v1.MediaInfo mediaInfo);

        /// <summary>
        /// Cancels the task with the supplied id.
        /// </summary>
        void Cancel(Guid id);

        /// <summary>
        /// Starts the task with the supplied id.
        /// </summary>
        void Start(Guid id);

        /// <summary>
        /// Stops the task with the supplied id.
        /// </summary>
        void Stop(Guid id);

        /// <summary>
        /// Stops all current tasks in task manager
        /// </summary>
        void Stop();

        /// <summary>
        /// Sets the corrupt flag on a task.
        /// </summary>
        void TaskCorrupted(Guid id);
    }

    /// <summary>
    /// Everything the session needs, gathered in one object and registered as a singleton in the
    /// container.
    /// </summary>
    public interface IEsiSessionConfiguration
    {
        /// <summary>
        /// logging.
        /// </summary>
        Obrabex.Common.Diagnostics.ITraceSource<ErrorCodes.TraceCodes> Logger { get; }

        Obrabex.ControlLibraries.Authentication.IAuthenticationService Authentication { get; }

        IEsiPolicyStore EsiPolicyStore { get; }

        IServices Services { get; }

        IPackageRegistration PackageRegistration { get; }

        /// <summary>
        /// The named "Policy" cache.
        /// </summary>
        Obrabex.Libraries.MachineEnvironments.Cache.ICacheStorage CacheStorage { get; }

        IKeyConfig KeyConfig { get; }

        /// <summary>
        /// The named "Keys" cache.
        /// </summary>
        Obrabex.Libraries.MachineEnvironments.Cache.ICacheStorage KeyCacheStorage { get; }

        IExtendTask TaskStorage { get; }

        ISessionTaskExecutor SessionTaskExecutor { get; }

        Obrabex.ControlLibraries.Authentication.Services.Token.ITokenManagement TokenManagement { get; }

        ITaskManager TaskManager { get; }

        /// <summary>
        /// Interval between policy checks, in seconds.
        /// </summary>
        int PolicyCheckInSeconds { get; }

        Obrabex.Libraries.Registrar.Contract.IEsiRegistry EsiRegistry { get; }
    }

    /// <summary>
    /// Runs background workers that are cancelled through the CancellationTokenSource they return.
    /// </summary>
    public interface ISessionTaskExecutor
    {
        System.Threading.CancellationTokenSource StartWorker(
            Action action,
            TimeSpan delay);

        /// <summary>
        /// This overload also takes a condition supplied by the caller.
        /// </summary>
        System.Threading.CancellationTokenSource StartWorker(
            Func<bool> condition,
            Action action,
            TimeSpan delay);

        /// <summary>
        /// Takes the token source returned by StartWorker.
        /// </summary>
        void StopWorker(System.Threading.CancellationTokenSource cancelToken);
    }
}
