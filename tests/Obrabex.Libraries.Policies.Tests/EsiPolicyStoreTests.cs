/*
 * Exercises the policy store end to end against a local SOAP stub. Each test builds an Autofac
 * container wired like the program, gives the server configuration a fresh host name, and drives
 * RetrievePolicies, Synchronise and the policy getters. The test class is both the store's
 * IPolicyResult, which collects failure types, and the MediatR handler for
 * PolicySynchronisedEvent, which collects published events, so assertions read those two lists.
 * The static constructor seeds the machine registry values once, before any test runs. Dispose
 * deletes the folder under local application data named after the host, so tests never see each
 * other's cached policies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using MediatR;
using Microsoft.Win32;
using Obrabex.Common.Crypto;
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.MachineEnvironments;
using Obrabex.Libraries.MachineEnvironments.Cache;
using Obrabex.Libraries.MachineEnvironments.Extensions.DependencyInjection;
using Obrabex.Libraries.Policies.Contracts;
using Obrabex.Libraries.Policies.ErrorCodes;
using Obrabex.Libraries.Policies.Models;
using Obrabex.Libraries.Policies.Serialized;
using Obrabex.Libraries.Registrar.Extensions.DependencyInjection;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.ClientServer.CSLib.Tests;
using Xunit;

namespace Obrabex.Libraries.Policies.Tests
{
    // HKLM is Mono's file store, moved to a temp folder for this run (MONO_REGISTRY_PATH is read on first use).
    public sealed class EsiPolicyStoreTests : IDisposable, IPolicyResult, INotificationHandler<PolicySynchronisedEvent>
    {
        /// <summary>
        /// Shared by every test in the class; the static constructor wipes it and points the
        /// registry file store at it before any key is created.
        /// </summary>
        private static readonly string MachineStore = Path.Combine(Path.GetTempPath(), "obrabex-policies-tests");
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own host name and
        /// therefore its own cache folder.
        /// </summary>
        private readonly string _host = "policies-" + Guid.NewGuid().ToString("N");
        private readonly IContainer _container;
        /// <summary>
        /// Filled only by the two callbacks below; tests read these lists after Synchronise returns
        /// instead of catching exceptions.
        /// </summary>
        private readonly List<PolicyFailureType> _failures = new List<PolicyFailureType>();
        private readonly List<PolicySynchronisedEvent> _events = new List<PolicySynchronisedEvent>();

        static EsiPolicyStoreTests()
        {
            // Deleting the folder first drops any registry values that an earlier run left behind.
            if (Directory.Exists(MachineStore)) Directory.Delete(MachineStore, true);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", MachineStore);
            // GetEmailArchiveInfo reads these server environment values back; one test expects the
            // URL and, from the DWORD 3, a display mode of Folder | Ribbon.
            using (var key = Registry.LocalMachine.CreateSubKey(@"Software\Wow6432Node\Obrabex\Switch"))
            {
                key.SetValue("server", "default.example");
                key.SetValue("eafolderurl", "http://ea.example");
                key.SetValue("eafolderdisplayname", "Archive");
                key.SetValue("eafolderdisplaymode", 3, RegistryValueKind.DWord);
            }
        }

        public EsiPolicyStoreTests()
        {
            // As the program joins it: 021's scan registers this part's TraceLogger, 034 registers the store.
            var builder = new ContainerBuilder();
            new Diagnostics.Bootstrapper().Register(builder);
            builder.AddRegistrar().AddMachineEnvironments();
            // Registering this instance as the handler lets the Mediator deliver each
            // PolicySynchronisedEvent into _events.
            builder.RegisterInstance(this).As<INotificationHandler<PolicySynchronisedEvent>>();
            // The resolver is taken from IComponentContext inside the lambda because Autofac's c
            // parameter is only valid while this registration runs, and the Mediator keeps calling
            // its resolver later.
            builder.Register(c => { var ctx = c.Resolve<IComponentContext>(); return new Mediator(ctx.Resolve); }).As<IMediator>();
            // As a single instance, every Store() call within a test returns the same store, so a
            // session loaded in one step is still there in the next.
            builder.Register(b => new EsiPolicyStore(
                b.ResolveNamed<ICacheStorage>("Policy"),
                b.Resolve<IServiceConnectionFactory>(),
                b.Resolve<ITraceSource<TraceEventCodes>>(),
                b.Resolve<IServerEnvironment>(),
                b.Resolve<IMediator>())).As<IEsiPolicyStore>().SingleInstance();
            _container = builder.Build();
            // The host is set on the resolved configuration after Build, and the folder Dispose
            // deletes is named after the same host.
            _container.Resolve<IEsiServerConfiguration>().EsiHost = _host;
        }

        public void Dispose()
        {
            _container.Dispose();
            // The container is disposed before the folder named after this test's host is deleted,
            // if that folder exists.
            var root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "obrabex", "6", _host);
            if (Directory.Exists(root)) Directory.Delete(root, true);
        }

        /// <summary>
        /// Only the failure type is kept, because tests compare the order and count of the reported
        /// types.
        /// </summary>
        void IPolicyResult.SynchronizeFailure(PolicyFailureModel failResult) => _failures.Add(failResult.Type);

        Task INotificationHandler<PolicySynchronisedEvent>.Handle(PolicySynchronisedEvent e, CancellationToken ct)
        {
            _events.Add(e);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Failures reach the test only through PolicyResults, so the sink is attached each time
        /// the store is fetched.
        /// </summary>
        private IEsiPolicyStore Store()
        {
            var store = _container.Resolve<IEsiPolicyStore>();
            store.PolicyResults = this;
            return store;
        }

        /// <summary>
        /// Builds a token string that carries the user, a time one hour ahead and the current time,
        /// each as a hexadecimal UTC file time. A string not in this shape gets no session, as one
        /// test shows.
        /// </summary>
        private static Secret Token(string user = "alice@example.com") => Secret.FromString(
            $"$token:{user}:{DateTime.UtcNow.AddHours(1).ToFileTimeUtc():X}:Full/srv:127.0.0.1:{DateTime.UtcNow.ToFileTimeUtc():X}:");

        /// <summary>
        /// Wraps a policy the way the server sends it: the policy type name, the id, and the
        /// policy's serialized bytes in Base64.
        /// </summary>
        private static string Encoded(string id, Policy policy) =>
            $"<EncodedPolicy><PolicyType>{Policy.GetPolicyTypeFromType(policy.GetType())}</PolicyType><Id>{id}</Id><Data>{Convert.ToBase64String(policy.Serialize())}</Data></EncodedPolicy>";

        /// <summary>
        /// Every operation gets the same answer: account version a2, a timestamp two hours ago and
        /// a refresh time three hours ago, so the refresh time is already past. The flag sets
        /// MustChangePassword.
        /// </summary>
        private static SoapServer Server(string policies, bool mustChangePassword = false) =>
            new SoapServer((op, req) => SoapServer.Result(op,
                $"<Version><AccountVersion>a2</AccountVersion></Version><TimeStampUtc>{DateTime.UtcNow.AddHours(-2):o}</TimeStampUtc>" +
                $"<RefreshAfterUtc>{DateTime.UtcNow.AddHours(-3):o}</RefreshAfterUtc><NewPolicies>{policies}</NewPolicies>" +
                $"<MustChangePassword>{(mustChangePassword ? "true" : "false")}</MustChangePassword>"));

        [Fact]
        public void Synchronise_MergesSavesAndPublishes_ThenACachedLoadDecodesThePolicies()
        {
            var store = Store();
            var token = Token();
            // Before any sync a session loads but holds no policies, and the store is not yet due
            // for an update.
            Assert.Null(store.RetrievePolicies(token).Policies);
            Assert.False(store.IsReadyForPolicyUpdate);

            var classification = new ClassificationPolicy { DefaultLabelId = "secret" };
            using (var server = Server(Encoded("c1", classification)))
            {
                store.Synchronise(server.Url, token);
                Assert.Equal(new[] { "Synchronize" }, server.Operations);
            }

            Assert.Empty(_failures);
            Assert.Single(_events);
            Assert.True(store.IsReadyForPolicyUpdate); // refresh time lies before the server's timestamp
            Assert.Equal("secret", store.GetClassificationPolicy().DefaultLabelId);

            // Clearing the session makes the next RetrievePolicies read back what Synchronise
            // wrote, instead of using the in-memory merge.
            store.ClearSession();
            var loaded = store.RetrievePolicies(token);
            Assert.Equal(new[] { "c1" }, loaded.Policies.GetActiveIds());
            Assert.Equal("a2", loaded.Version.AccountVersion);
            Assert.Equal("secret", store.GetClassificationPolicy().DefaultLabelId);
            // No DEM policy was sent, so its getter gives null.
            Assert.Null(store.GetDemPolicy());
            Assert.NotNull(store.GetSettingsPolicy()); // none sent: defaults
        }

        [Fact]
        public void Synchronise_MustChangePassword_StillCachesButReportsNoSuccess()
        {
            var store = Store();
            var token = Token();
            // A loaded session must exist before Synchronise does anything, as the
            // unreachable-server test shows.
            store.RetrievePolicies(token);
            using (var server = Server(Encoded("s1", new SettingsPolicy()), mustChangePassword: true))
            {
                store.Synchronise(server.Url, token);
            }

            // The must-change-password flag is reported as a failure and no event is published,
            // yet the sent policy is still written and reloads after the session is cleared.
            Assert.Equal(new[] { PolicyFailureTypes.MustChangePassword }, _failures);
            Assert.Empty(_events);
            store.ClearSession();
            Assert.Equal(new[] { "s1" }, store.RetrievePolicies(token).Policies.GetActiveIds());
        }

        [Fact]
        public void Synchronise_UnreachableServerReportsUnknown_AndNothingHappensWithoutASession()
        {
            var store = Store();
            string url;
            // Disposing the stub at once leaves a URL that nothing answers on.
            using (var server = Server("")) url = server.Url;

            store.Synchronise(url, Token());
            Assert.Empty(_failures); // no session loaded yet

            // A string not in token form yields no session at all.
            Assert.Null(store.RetrievePolicies(Secret.FromString("not a token")));
            store.RetrievePolicies(Token());
            // With a session loaded, the failed connection is reported as Unknown instead of being
            // thrown.
            store.Synchronise(url, Token());
            Assert.Equal(new[] { PolicyFailureTypes.Unknown }, _failures);
        }

        [Fact]
        public void Synchronise_AMergeThatFailsReportsUnknown_AndLeavesTheLockFree()
        {
            var store = Store();
            store.RetrievePolicies(Token());
            using (var server = Server("<EncodedPolicy><PolicyType>x</PolicyType></EncodedPolicy>")) // a policy with no Id
            {
                store.Synchronise(server.Url, Token());
            }

            Assert.Equal(new[] { PolicyFailureTypes.Unknown }, _failures);
            // A separate thread opens a Mutex under the store's name and must get it within two
            // seconds, which shows the failed merge released the lock. Task.Run keeps the check
            // off the test thread, which could re-enter a mutex it still owned.
            Assert.True(Task.Run(() =>
            {
                using (var other = new Mutex(false, "Obrabex.EsiPolicyStore"))
                {
                    var taken = other.WaitOne(TimeSpan.FromSeconds(2));
                    if (taken) other.ReleaseMutex();
                    return taken;
                }
            }).Result);
        }

        [Fact]
        public void GettersNeedALoadedSession_AndEmailArchiveComesFromTheServerEnvironment()
        {
            var store = Store();
            // With no RetrievePolicies call there is no session, and the getter throws.
            Assert.Throws<NullReferenceException>(() => store.GetDemPolicy());

            // Email archive info needs no session; it comes from the registry values seeded in the
            // static constructor.
            var archive = store.GetEmailArchiveInfo();
            Assert.Equal("http://ea.example", archive.Url);
            Assert.Equal(EarDisplayMode.Folder | EarDisplayMode.Ribbon, archive.DisplayMode);
        }

        [Fact]
        public void PolicySet_UpdateRemovesBeforeAddingAndReplacesById()
        {
            var set = new PolicySet();
            var old = new EncodedPolicy { Id = "d", PolicyType = "DEMPolicy", Data = new DEMPolicy { ClientType = "Old" }.Serialize() };
            set.Update(null, new[] { old, new EncodedPolicy { Id = "x", PolicyType = "Other" } });
            var renewed = new EncodedPolicy { Id = "d", PolicyType = "DEMPolicy", Data = new DEMPolicy { ClientType = "New" }.Serialize() };
            // Ids d and x are removed before the renewed d is added, so the set ends with only the
            // new d. If adding came first, removing d would drop the replacement.
            set.Update(new[] { "d", "x" }, new[] { renewed });

            Assert.Equal(new[] { "d" }, set.GetActiveIds());
            Assert.Equal("New", set.FindAndDecode<DEMPolicy>().ClientType);
            // The set holds no classification policy, so FindAndDecode gives null.
            Assert.Null(set.FindAndDecode<ClassificationPolicy>());
        }
    }
}
