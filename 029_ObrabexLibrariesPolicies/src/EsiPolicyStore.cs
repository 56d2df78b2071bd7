/*
 * Holds the signed-in user's cached session of encoded policies and keeps it in step with a policy
 * service. RetrievePolicies must run first: it loads the session from local cache storage, keyed
 * by the username parsed from the token. Until a session is loaded, Synchronise does nothing and
 * the Get methods have no session to read. Synchronise sends the session version and the active
 * policy ids, then merges the server's update under a named mutex. It writes the session back to
 * storage, then either reports a must-change-password failure or publishes a synchronised event.
 * The getters decode single policies from the merged set on demand.
 */
namespace Obrabex.Libraries.Policies
{
    using Obrabex.Common.Crypto;
    using Obrabex.Common.Diagnostics;
    using Obrabex.Libraries.MachineEnvironments;
    using Obrabex.Libraries.MachineEnvironments.Cache;
    using Obrabex.Libraries.Policies.Contracts;
    using Obrabex.Libraries.Policies.ErrorCodes;
    using Obrabex.Libraries.Policies.Models;
    using Obrabex.Libraries.Policies.Serialized;
    using Obrabex.Sdx.ClientServer.CommonData;
    using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
    using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
    using MediatR;
    using System;
    using System.Threading;

    public sealed class EsiPolicyStore : IEsiPolicyStore
    {
        private readonly IServiceConnectionFactory _serviceConnectionFactory;
        private readonly ITraceSource<TraceEventCodes> _traceWrapper;
        private readonly IServerEnvironment _serverEnviroment;

        private readonly IMediator _mediator;
        /// <summary>
        /// Null until RetrievePolicies loads a session, and null again after ClearSession.
        /// </summary>
        private CachedSession _cachedSession;
        /// <summary>
        /// Server-driven refresh deadline on the local UTC clock; MaxValue until the first merge,
        /// so IsReadyForPolicyUpdate stays false before any sync.
        /// </summary>
        private DateTime _timeToRefreshPolicyInUtc;

        public EsiPolicyStore(ICacheStorage storage, IServiceConnectionFactory serviceConnectionFactory, ITraceSource<TraceEventCodes> traceWrapper, IServerEnvironment serverEnviroment,
            IMediator mediator)
        {
            _serviceConnectionFactory = serviceConnectionFactory;
            _traceWrapper = traceWrapper;
            _serverEnviroment = serverEnviroment;
            _mediator = mediator;
            Storage = storage;

            _timeToRefreshPolicyInUtc = DateTime.MaxValue;
        }

        public ICacheStorage Storage { get; }

        /// <summary>
        /// Becomes true once the local UTC time passes the deadline set by SyncCachedSessionUpdate.
        /// </summary>
        public bool IsReadyForPolicyUpdate => _timeToRefreshPolicyInUtc < DateTime.UtcNow;

        public DateTime LastPolicySyncDateTime { get; set; }

        /// <summary>
        /// Optional listener; when it is null, failures are only traced.
        /// </summary>
        public IPolicyResult PolicyResults { get; set; }

        /// <summary>
        /// Errors from connecting, merging or saving are not thrown: each is traced and reported to
        /// PolicyResults as Unknown.
        /// </summary>
        public void Synchronise(string host, Secret token)
        {
            try
            {
                // Without a session there is no version to send, so the call does nothing and
                // reports nothing.
                if (_cachedSession != null)
                {
                    using (var session = _serviceConnectionFactory.CreateServiceConnection(host, null, token))
                    {
                        // The returned update carries ids to remove and new policies, which are
                        // merged into the session next.
                        var syncUpdate = session.Synchronize(_cachedSession.Version, GetCurrentPolicyIds());
                        SyncCachedSessionUpdate(syncUpdate);
                        // The session is saved before the password check, so the merged policies
                        // persist even when the user must change password.
                        SaveCachedSession(token);

                        if (syncUpdate.MustChangePassword)
                        {
                            PolicyResults?.SynchronizeFailure(new PolicyFailureModel(PolicyFailureTypes.MustChangePassword));
                            _traceWrapper.Trace(TraceEventCodes.PolicySynchronizeFailed, "Must change password");
                        }
                        else
                        {
                            // Subscribers receive the server timestamp of this update, not the
                            // local time.
                            _mediator.Publish(new PolicySynchronisedEvent(syncUpdate.TimeStampUtc));
                            _traceWrapper.Trace(TraceEventCodes.PolicySynchronizeSucceeded);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _traceWrapper.Trace(TraceEventCodes.PolicySynchronizeFailed, e.Message);
                PolicyResults?.SynchronizeFailure(new PolicyFailureModel(PolicyFailureTypes.Unknown));
            }
        }

        /// <summary>
        /// Needs a loaded session; a session without a policy set, or with no matching policy,
        /// yields null.
        /// </summary>
        public ClassificationPolicy GetClassificationPolicy() => _cachedSession.Policies?.FindAndDecode<ClassificationPolicy>();

        public DEMPolicy GetDemPolicy() => _cachedSession.Policies?.FindAndDecode<DEMPolicy>();

        /// <summary>
        /// Null when there is no DEM policy or when it names no server.
        /// </summary>
        public string PolicyAuthenticationServer() => GetDemPolicy()?.ServerName;

        public ThreatProtection GetThreatProtectionPolicy() => _cachedSession.Policies?.FindAndDecode<ThreatProtection>();

        public UserAccountInfo GetUserAccountInfo() => _cachedSession.UserAccountInformation;

        public EventFormatStringsPolicy GetEventFormatStringsPolicy() => _cachedSession.Policies?.FindAndDecode<EventFormatStringsPolicy>();

        public EmailArchiveInfo GetEmailArchiveInfo()
        {
            // Archive info exists only when the environment has a folder URL; the integer display
            // mode is cast straight to the flags enum, so 3 means Folder plus Ribbon.
            if (!string.IsNullOrEmpty(_serverEnviroment.EaFolderUrl))
            {
                return new EmailArchiveInfo
                {
                    DisplayName = _serverEnviroment.EaFolderDisplayName,
                    Url = _serverEnviroment.EaFolderUrl,
                    DisplayMode = (EarDisplayMode)_serverEnviroment.EaDisplayMode
                };
            }

            return null;
        }

        /// <summary>
        /// If user has no settings policy then use new empty policy for defaults
        /// </summary>
        public SettingsPolicy GetSettingsPolicy() => _cachedSession.Policies?.FindAndDecode<SettingsPolicy>() ?? new SettingsPolicy();

        public void ClearSession()
        {
            // The next RetrievePolicies call reloads the session from storage, and Synchronise
            // does nothing until then.
            _cachedSession = null;
        }

        public CachedSession RetrievePolicies(Secret token)
        {
            // Once loaded, the in-memory session is returned for any token until ClearSession
            // runs.
            if (_cachedSession != null)
            {
                return _cachedSession;
            }

            string upn = null;
            // A token that does not parse leaves upn null, so no session is loaded.
            if (TokenDetails.TryParse(token, out TokenDetails tokenDetails))
            {
                upn = tokenDetails.Username;
            }
            // The assignment caches the result; a null result means the next call tries storage
            // again.
            return _cachedSession = LoadCachedSession(upn);
        }

        /// <summary>
        /// Null when the session has no policy set.
        /// </summary>
        private string[] GetCurrentPolicyIds() => _cachedSession.Policies?.GetActiveIds();

        private void SyncCachedSessionUpdate(SynchronisationUpdate syncUpdate)
        {
            // A named mutex serialises session updates across processes that use the same name.
            // It is released in finally, so a failed merge does not leave it owned.
            using (var syncMutex = new Mutex(false, "Obrabex.EsiPolicyStore"))
            {
                // WaitOne with no timeout blocks until the mutex is free; an abandoned mutex
                // raises AbandonedMutexException, which Synchronise catches.
                if (syncMutex.WaitOne())
                {
                    try
                    {
                        // Null fields in the update mean no change, so the cached values are kept.
                        if (syncUpdate.AccountInformation != null)
                        {
                            _cachedSession.UserAccountInformation = syncUpdate.AccountInformation;
                        }

                        if (syncUpdate.Version != null)
                        {
                            _cachedSession.Version = syncUpdate.Version;
                        }

                        // A session loaded without a policy set gets an empty one, so Update and
                        // the later save have a set to work on.
                        if (_cachedSession.Policies == null)
                        {
                            _cachedSession.Policies = new PolicySet();
                        }

                        _cachedSession.Policies.Update(syncUpdate.RemovePolicyIds, syncUpdate.NewPolicies);

                        // Shifts the server's refresh time by the gap between local now and the
                        // server timestamp, giving a deadline on the local clock. Example: server
                        // stamp 10:00, refresh after 11:00 and local now 10:05 give 11:05.
                        _timeToRefreshPolicyInUtc = syncUpdate.RefreshAfterUtc + (DateTime.UtcNow - syncUpdate.TimeStampUtc);
                        // Records the server's timestamp, not the local time.
                        LastPolicySyncDateTime = syncUpdate.TimeStampUtc;
                    }
                    finally
                    {
                        syncMutex.ReleaseMutex();
                    }
                }
            }
        }

        private CachedSession LoadCachedSession(string upn)
        {
            // Without a username there is no cache key, so nothing is read.
            if (string.IsNullOrEmpty(upn))
            {
                return null;
            }

            // Keyed by username and the item name sessionInfo; SaveCachedSession writes under the
            // same key.
            var source = new CacheItem<CachedSession>(upn, "sessionInfo");
            return Storage.Read<CachedSession>(source, SecretProtection.Local);
        }

        private void SaveCachedSession(Secret token)
        {
            // An empty policy set is not written, so any session already stored is left as it is.
            if (_cachedSession.Policies._x_Policies.Length > 0)
            {
                // The username is taken from the token passed to Synchronise, so the entry is
                // stored under that token's user.
                var upn = TokenDetails.Parse(token).Username;

                var source = new CacheItem<CachedSession>(upn, "sessionInfo", _cachedSession);
                Storage?.Write(source, SecretProtection.Local);
            }
        }
    }
}
