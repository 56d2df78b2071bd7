/*
 * Implements the configuration that EsiSession.Configure takes by holding the injected services in
 * read-only properties. It also derives the policy check interval from a local-machine registry
 * switch, clamped to a safe range.
 */
using Obrabex.Common.Diagnostics;
using Obrabex.ControlLibraries.Authentication;
using Obrabex.ControlLibraries.Authentication.Services.Token;
using Obrabex.Libraries.Policies;
using Obrabex.Libraries.MachineEnvironments;
using Obrabex.Libraries.MachineEnvironments.Cache;
using Obrabex.Libraries.Registrar.Contract;
using Obrabex.Libraries.SessionTasks;
using Obrabex.Libraries.TaskManager;
using Obrabex.Libraries.SessionManagement.ErrorCodes;

namespace Obrabex.Libraries.SessionManagement
{
    public class EsiSessionConfiguration : IEsiSessionConfiguration
    {
        /// <summary>
        /// The two ICacheStorage parameters differ only by position: the sixth becomes CacheStorage
        /// and the seventh KeyCacheStorage, which backs the per-user key store.
        /// </summary>
        public EsiSessionConfiguration(ITraceSource<TraceCodes> traceWrapper,
            IAuthenticationService authenticationService,
            IEsiPolicyStore esiPolicyStore,
            IServices service,
            IPackageRegistration packageRegistration,
            ICacheStorage storage,
            ICacheStorage keyCacheStorage,
            IKeyConfig keyConfig,
            IExtendTask taskStorage,
            ISessionTaskExecutor sessionTaskExecutor,
            Obrabex.ControlLibraries.Authentication.Services.Token.ITokenManagement tokenManagement,
            ITaskManager taskManager,
            IEsiRegistry esiRegistry)
        {
            EsiRegistry = esiRegistry;
            TokenManagement = tokenManagement;
            TaskManager = taskManager;
            Logger = traceWrapper;
            Authentication = authenticationService;
            EsiPolicyStore = esiPolicyStore;
            Services = service;
            PackageRegistration = packageRegistration;
            CacheStorage = storage;
            KeyConfig = keyConfig;
            KeyCacheStorage = keyCacheStorage;
            TaskStorage = taskStorage;
            SessionTaskExecutor = sessionTaskExecutor;
        }

        public IEsiRegistry EsiRegistry { get; }

        public ITokenManagement TokenManagement { get; }

        public ITaskManager TaskManager { get; }

        /// <summary>
        /// Re-read from the registry on every access, not cached.
        /// </summary>
        public int PolicyCheckInSeconds => PolicyCheckInSecondsFromRegistry();
        public ITraceSource<TraceCodes> Logger { get; }
        public IAuthenticationService Authentication { get; }
        public IEsiPolicyStore EsiPolicyStore { get; }
        public IServices Services { get; }
        public IPackageRegistration PackageRegistration { get; }
        public ICacheStorage CacheStorage { get; }
        public IKeyConfig KeyConfig { get; }
        public ICacheStorage KeyCacheStorage { get; }
        public IExtendTask TaskStorage { get; }
        public ISessionTaskExecutor SessionTaskExecutor { get; }

        private int PolicyCheckInSecondsFromRegistry()
        {
            // Keeps the interval between 30 and 3600 seconds. Example: 10 becomes 30, 7200 becomes
            // 3600, and 600 is left unchanged.
            return ClampValue(EsiRegistry.LocalMachineSwitch().PolicyCheckInSeconds, 30, 3600);
        }

        /// <summary>
        /// The bounds are inclusive, so a value equal to either limit is returned as it is.
        /// </summary>
        private static int ClampValue(int value, int minimumValue, int maximumValue)
        {
            if (value < minimumValue)
            {
                value = minimumValue;
            }
            else if (value > maximumValue)
            {
                value = maximumValue;
            }

            return value;
        }
    }
}
