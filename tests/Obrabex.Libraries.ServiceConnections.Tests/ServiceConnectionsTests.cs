/*
 * Tests the service connectors and their Polly policies against a loopback RbpServer. Each
 * connector test builds an Autofac container from the library's Bootstrapper plus a fake session
 * and trace factory, and swaps in http client factories. It then sets server routes, sends a
 * request, and checks the callbacks, the recorded calls and the traced codes. The policy tests
 * skip the container and drive PolicyFactory output through Run, which fails only the first
 * attempt. Each test gets a fresh instance, so the mutable Session and the recorder Rec are shared
 * only within one test; tests change Session fields to switch the policy or user, or to force a
 * failure.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.Diagnostics.Logging;
using Obrabex.Libraries.ServiceConnections;
using Obrabex.Libraries.ServiceConnections.Connectors;
using Obrabex.Libraries.ServiceConnections.Executors;
using Obrabex.Libraries.ServiceConnections.Interactions;
using Obrabex.Libraries.ServiceConnections.Logging;
using Obrabex.Libraries.ServiceConnections.Models;
using Obrabex.Libraries.ServiceConnections.Rbp;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.Rbp.Client;
using Obrabex.Sdx.Rbp.Client.Models;
using Polly;
using Polly.CircuitBreaker;
using Polly.Timeout;
using Xunit;

public class ServiceConnectionsTests
{
    private readonly Rec _trace = new Rec();
    private readonly Session _session = new Session();

    // The policy forces https on the service location, so the loopback jobs swap only the client factory for one on http.
    private IContainer Build(RbpServer server = null)
    {
        var b = new ContainerBuilder();
        // Every trace source the library asks for is this one recorder, so codes from all
        // components land in _trace.
        b.RegisterInstance<ITraceFactory>(new Factory(_trace));
        // One Session instance serves as policy, account and ticket source, so tests can change it
        // after the container is built.
        b.RegisterInstance(_session).As<IRequireThreatProtectionPolicy>().As<IRequireUserAccountInfo>().As<IRequireTicket>();
        new Bootstrapper().Register(b);
        if (server != null)
        {
            // Registered after Bootstrapper.Register, so these replace the library's named
            // factories; each one keeps its own named token cache.
            b.Register(c => (IRbpClientFactory)new Loopback(server.Address, c.ResolveNamed<IRbpTokenCache>("StandardTokenCache"))).Named<IRbpClientFactory>("StandardFactory");
            b.Register(c => (IRbpClientFactory)new Loopback(server.Address, c.ResolveNamed<IRbpTokenCache>("AuditTokenCache"))).Named<IRbpClientFactory>("AuditFactory");
        }
        return b.Build();
    }

    [Fact]
    public async Task Opinion_DeliversServerOpinion_AndValidatorTracesRecipientWithoutSmtp()
    {
        using (var server = new RbpServer())
        using (var container = Build(server))
        {
            // Routes are keyed by method and path, and the handler returns the status and the JSON
            // body.
            server.Routes["POST opinion"] = c => (200, "{\"opinionId\":\"op1\"}");
            GetOpinionResponse got = null;
            // Only the recipient that has a display name and no email should trigger the no-SMTP
            // trace, and only once.
            var request = new RbpInteractionOpinionRequest(new GetOpinionRequest { Context = new[] { "send" }, Recipients = new[] { new Recipient { Display = "Bob" }, new Recipient { Email = "a@x" } } })
            { OnSuccess = r => got = r };

            await container.Resolve<IOpinionServiceConnector>().MakeRbpOpinionRequestAsync(request, CancellationToken.None);

            Assert.Equal("op1", got.OpinionId);
            Assert.Equal(1, _trace.Codes.Count(c => c == ConnectionEventIds.OpinionRecipientNoSmtp));
        }
    }

    [Fact]
    public async Task Ingestion_SendsEachBatch_WithSensitiveCapturesStripped()
    {
        using (var server = new RbpServer())
        using (var container = Build(server))
        {
            server.Routes["PUT messages"] = c => (200, "{\"insertedCount\":1}");
            var inserted = new List<int>();
            // Two requests of one message each, so two PUT calls are expected and each OnSuccess
            // records its inserted count.
            var requests = new[] { "m1", "m2" }.Select(id => new RbpInteractionIngestionRequest(new[] { Message(id) }) { OnSuccess = r => inserted.Add(r.InsertedCount) }).ToList();

            await container.Resolve<IIngestionServiceConnector>().MakeRbpIngestionRequestsAsync(requests);

            Assert.Equal(new[] { 1, 1 }, inserted);
            var bodies = server.Where("PUT messages").Select(c => c.Body).ToList();
            Assert.Equal(2, bodies.Count);
            // Each body keeps the quoted string asserted here but never the captured match from
            // Message.
            Assert.All(bodies, body => Assert.Contains("\"ann\"", body));
            Assert.DoesNotContain(bodies, body => body.Contains("ann@x"));
        }
    }

    [Fact]
    public async Task Ingestion_ServiceRejection_GoesToOnRbpException_WithTheOriginalMessages()
    {
        using (var server = new RbpServer())
        using (var container = Build(server))
        {
            // A 422 with no body is a service rejection. It goes to OnRbpException with the status
            // and the messages as sent, and OnException stays unused.
            server.Routes["PUT messages"] = c => (422, null);
            IngestionRequestException<PutMessageInformation> rejected = null;
            Exception other = null;
            var request = new RbpInteractionIngestionRequest(new[] { Message("m1") }) { OnRbpException = e => rejected = e, OnException = e => other = e };

            await container.Resolve<IIngestionServiceConnector>().MakeRbpIngestionRequestAsync(request, CancellationToken.None);

            Assert.Equal((HttpStatusCode)422, rejected.RbpException.StatusCode);
            Assert.Equal("m1", rejected.Requests.Single().MessageId);
            Assert.Null(other);
        }
    }

    [Fact]
    public async Task IngestionState_AcquireAndUpdate_GoAsTheUsersUpn()
    {
        using (var server = new RbpServer())
        using (var container = Build(server))
        {
            server.Routes["POST ingest/state/acquire"] = c => (200, "{\"leaseToken\":\"L1\"}");
            server.Routes["POST ingest/state/update"] = c => (200, "{}");
            var connector = container.Resolve<IIngestionStateServiceConnector>();
            string lease = null;
            var updated = false;

            await connector.AcquireIngestionStateAndLockAsync(new AcquireIngestionStateInteractionRequest(new AcquireIngestStateRequest()) { OnSuccess = r => lease = r.LeaseToken }, CancellationToken.None);
            await connector.UpdateIngestStateAsync(new UpdateIngestionStateInteractionRequest(new UpdateIngestStateRequest { LeaseToken = lease }) { OnSuccess = r => updated = true }, CancellationToken.None);

            Assert.Equal("L1", lease);
            Assert.True(updated);
            // Both calls carry the session's user principal name as the URL-encoded mailbox query.
            Assert.All(server.Calls.Where(c => c.Path.StartsWith("ingest")), c => Assert.Equal("?mailbox=ann%40x", c.Query));
        }
    }

    [Fact]
    public async Task IngestionStateHandler_MapsStateAndJob_KeepsTheJob_AndUpdatesUnderTheLatestLease()
    {
        using (var server = new RbpServer())
        using (var container = Build(server))
        {
            var acquires = 0;
            const string job = ",\"job\":{\"currentFromUtc\":\"2024-05-01T00:00:00Z\",\"historicalFromUtc\":\"2023-01-01T00:00:00Z\",\"historicalToUtc\":\"2024-04-01T00:00:00Z\"}";
            // The job is sent only on the first acquire, so the second lock must reuse the job
            // kept from the first.
            server.Routes["POST ingest/state/acquire"] = c => (200, "{\"leaseToken\":\"L1\",\"state\":{\"currentCursorUtc\":\"2024-05-10T00:00:00Z\"}" + (acquires++ == 0 ? job : "") + "}");
            // Every update answers with the new lease L2.
            server.Routes["POST ingest/state/update"] = c => (200, "{\"leaseToken\":\"L2\"}");
            var handler = container.Resolve<Obrabex.Libraries.Ingestion.V2.IIngestionStateHandler>();

            var state = await handler.LockIngestionAsync("1.2");
            state.State.HistoricalCursor = new DateTime(2024, 3, 30, 0, 0, 0, DateTimeKind.Utc);
            // The two updates show the lease chain: the first sends L1 from the lock, and the
            // second sends L2 from the first update's reply.
            await handler.UpdateStateAsync(state, "1.2");
            await handler.UpdateStateAsync(state, "1.2");
            var again = await handler.LockIngestionAsync("1.2");

            foreach (var s in new[] { state, again })
            {
                // Compares the current cursor and the three job bounds, as UTC month and day, for
                // both locks.
                Assert.Equal("05-10|05-01|04-01|01-01", string.Join("|", new[] { s.State.CurrentCursor, s.Configuration.CurrentStart, s.Configuration.HistoricalStart, s.Configuration.HistoricalEnd }
                    .Select(d => d.ToUniversalTime().ToString("MM-dd"))));
            }
            var updates = server.Where("POST ingest/state/update").Select(c => Newtonsoft.Json.Linq.JObject.Parse(c.Body)).ToList();
            Assert.Equal(new[] { "L1", "L2" }, updates.Select(u => (string)u["leaseToken"]));
            // The first update carries the changed historical cursor and the version passed to
            // UpdateStateAsync.
            Assert.Equal("2024-03-30|1.2", ((DateTime)updates[0]["state"]["historicalCursorUtc"]).ToString("yyyy-MM-dd") + "|" + updates[0]["software"]["version"]);
        }
    }

    [Fact]
    public async Task AnalyticEvents_UploadThroughTheAuditClient()
    {
        using (var server = new RbpServer())
        using (var container = Build(server))
        {
            server.Routes["POST events"] = c => (200, "{}");
            var done = false;

            // The upload goes through the audit factory, which here also points at the loopback
            // server; a single POST events call is expected.
            await container.Resolve<IAnalyticEventsServiceConnector>().UploadEventsRequestAsync(
                new InteractionAnalyticEventsRequest(new MemoryStream(Encoding.UTF8.GetBytes("{\"e\":1}"))) { OnSuccess = r => done = true }, CancellationToken.None);

            Assert.True(done);
            Assert.Single(server.Where("POST events"));
        }
    }

    [Fact]
    public void ClientFactories_RebuildClientAndDropTokens_WhenTheirHostOrTheUserChanges()
    {
        // No server is given, so the real factories are used and read their hosts from the
        // session's policy.
        _session.Tp = Session.Policy("a.test", null);
        using (var container = Build())
        {
            var standard = container.ResolveNamed<IRbpClientFactory>("StandardFactory");
            var audit = container.ResolveNamed<IRbpClientFactory>("AuditFactory");
            var tokens = container.ResolveNamed<IRbpTokenCache>("StandardTokenCache");
            var first = standard.Create();
            var firstAudit = audit.Create();
            tokens.SaveToken("ann", new RbpAccessToken(Obrabex.Common.Crypto.Secret.FromString("t"), DateTime.UtcNow.AddHours(1)));
            // An unchanged host and user give back the same client, and a saved token stays in the
            // cache.
            Assert.Same(first, standard.Create());
            Assert.True(tokens.TryGetToken("ann", out _));

            // Adding an audit host rebuilds only the audit client.
            _session.Tp = Session.Policy("a.test", "audit.test");
            Assert.Same(first, standard.Create());
            Assert.NotSame(firstAudit, audit.Create());

            // A new standard host rebuilds the standard client on https and empties its token
            // cache.
            _session.Tp = Session.Policy("b.test", "audit.test");
            var second = standard.Create();
            Assert.NotSame(first, second);
            Assert.Equal("https://b.test/", second.BaseAddress);
            Assert.False(tokens.TryGetToken("ann", out _));

            // A new user identity alone is enough to rebuild the client.
            _session.User = new UserRegistrationInfo { UserId = Guid.NewGuid() };
            Assert.NotSame(second, standard.Create());
        }
    }

    [Fact]
    public async Task NoClient_FactoryFailureReachesEveryRequest_AndNothingIsThrown()
    {
        // Every read of the policy now throws, so no client can be created.
        _session.TpFault = new InvalidOperationException("no policy");
        using (var container = Build())
        {
            var faults = new List<Exception>();
            var requests = Enumerable.Range(0, 2).Select(_ => new RbpInteractionOpinionRequest(new GetOpinionRequest { Recipients = new Recipient[0] }) { OnException = faults.Add }).ToList();

            // The failure is handed to each request's OnException and traced as
            // CreateRbpClientException, and the await completes without throwing.
            await container.Resolve<IOpinionServiceConnector>().MakeRbpOpinionRequestsAsync(requests, CancellationToken.None);

            Assert.Equal(2, faults.Count(e => e.Message == "no policy"));
            Assert.Contains(ConnectionEventIds.CreateRbpClientException, _trace.Codes);
        }
    }

    [Theory]
    [InlineData(404, true)]
    [InlineData(403, true)]
    [InlineData(503, true)]
    [InlineData(422, false)]
    [InlineData(400, false)]
    public async Task IngestionPolicy_RetriesNotFoundForbiddenAndServerErrors_ReportingEachRetry(int status, bool retried)
    {
        var request = new RbpInteractionIngestionRequest(new PutMessageInformation[0]);
        var retries = 0;
        request.OnRetry = e => retries++;
        // The request rides in the Polly context under "request", which is how the policy reaches
        // its OnRetry.
        var policy = new PolicyFactory(_trace, _session).IngestionPolicy(1, TimeSpan.FromMinutes(1), TimeSpan.Zero);

        var outcome = await Run(policy, request, (HttpStatusCode)status);

        // A 404, 403 or 503 is retried, so the second attempt succeeds and OnRetry fires once; a
        // 422 or 400 surfaces at once.
        Assert.Equal(retried, outcome);
        Assert.Equal(retried ? 1 : 0, retries);
    }

    [Theory]
    [InlineData(409, true)]
    [InlineData(404, false)]
    public async Task AcquireStatePolicy_RetriesOnlyConflict_ReportingEachRetry(int status, bool retried)
    {
        var request = new AcquireIngestionStateInteractionRequest(new AcquireIngestStateRequest());
        var retries = 0;
        request.OnRetry = e => retries++;
        var policy = new PolicyFactory(_trace, _session).AcquireStatePolicy(1, TimeSpan.FromMinutes(1), TimeSpan.Zero);

        // Only 409 is retried here, while 404, which the ingestion policy retries, surfaces at
        // once.
        Assert.Equal(retried, await Run(policy, request, (HttpStatusCode)status));
        Assert.Equal(retried ? 1 : 0, retries);
    }

    [Theory]
    [InlineData(503, true)]
    [InlineData(521, true)]
    [InlineData(500, false)]
    public async Task OpinionPolicy_OpensTheCircuitOnUnavailable(int status, bool opens)
    {
        var policy = new PolicyFactory(_trace, _session).OpinionPolicy(1, TimeSpan.FromMinutes(1));
        // With these arguments, one 503 or 521 opens the circuit, so the next call is rejected
        // without running; a 500 leaves the circuit closed.
        await Assert.ThrowsAsync<RbpException>(() => policy.ExecuteAsync(() => throw new RbpException((HttpStatusCode)status, "x")));

        var next = policy.ExecuteAsync(() => Task.CompletedTask);

        if (opens) await Assert.ThrowsAsync<BrokenCircuitException>(() => next);
        else await next;
    }

    [Fact]
    public async Task OpinionPolicy_TimesOutAtThePolicyTimeout_AndDefaultsWhenThePolicyFails()
    {
        // With the Timeout parameter set, the policy cuts off a 3-second delegate with
        // TimeoutRejectedException.
        _session.Tp.Parameters.Add(new NameValue { Name = "Timeout", Value = "100" });
        var policy = new PolicyFactory(_trace, _session).OpinionPolicy(1, TimeSpan.FromMinutes(1));
        await Assert.ThrowsAsync<TimeoutRejectedException>(() => policy.ExecuteAsync(() => Task.Delay(3000)));

        _session.TpFault = new InvalidOperationException();
        // When reading the policy fails, building the opinion policy still succeeds and the
        // missing timeout is traced.
        new PolicyFactory(_trace, _session).OpinionPolicy(1, TimeSpan.FromMinutes(1));
        Assert.Contains(ConnectionEventIds.TpPolicyTimoutNotFound, _trace.Codes);
    }

    private static async Task<bool> Run<T1, T2>(IAsyncPolicy policy, InteractionRequest<T1, T2> request, HttpStatusCode status)
    {
        // The first attempt throws an RbpException with the given status and later attempts
        // succeed, so the result is true only when the policy retried. A non-retried RbpException
        // is caught as false, while any other exception propagates.
        var calls = 0;
        try
        {
            await policy.ExecuteAsync((ctx, ct) => ++calls == 1 ? throw new RbpException(status, "x") : Task.CompletedTask, new Context { { "request", request } }, CancellationToken.None);
            return true;
        }
        catch (RbpException)
        {
            return false;
        }
    }

    private static PutMessageInformation Message(string id) =>
        new PutMessageInformation { MessageId = id, Captures = new List<Capture> { new Capture { Category = "#@_email", Matches = new List<string> { "ann@x" } } } };

    private sealed class Loopback : IRbpClientFactory
    {
        /// <summary>
        /// One RbpClient per factory, which each Create wraps in a new RbpServiceClient.
        /// </summary>
        private readonly RbpClient _client;
        /// <summary>
        /// Points at the loopback address over http, and the ticket delegate returns its third
        /// argument encoded as UTF-8.
        /// </summary>
        public Loopback(Uri address, IRbpTokenCache tokens) => _client = new RbpClient(address, "rbp.test", (n, u, s) => Encoding.UTF8.GetBytes(s), tokens);
        public IRbpServiceClient Create() => new RbpServiceClient(_client);
    }

    private sealed class Session : IRequireThreatProtectionPolicy, IRequireUserAccountInfo, IRequireTicket
    {
        public ThreatProtection Tp = new ThreatProtection();
        public UserAccountInfo User = new UserRegistrationInfo { UserId = Guid.NewGuid(), UserPrincipalName = "ann@x" };
        public Exception TpFault;
        /// <summary>
        /// Throws TpFault whenever it is set, and otherwise returns the current policy.
        /// </summary>
        public ThreatProtection ProvideThreatProtection() => TpFault == null ? Tp : throw TpFault;
        public UserAccountInfo UserAccountInfo => User;
        /// <summary>
        /// The ticket is the UTF-8 bytes of the service name; the nonce and return URL are ignored.
        /// </summary>
        public byte[] GetTicket(string nonce, string serviceName, string returnUrl = null) => Encoding.UTF8.GetBytes(serviceName);
        public Task<byte[]> GetTicketAsync(string nonce, string serviceName, string returnUrl, CancellationToken cancellationToken) => Task.FromResult(GetTicket(nonce, serviceName));

        /// <summary>
        /// Builds a policy with the standard service location and, only when one is given, the
        /// audit location.
        /// </summary>
        public static ThreatProtection Policy(string host, string auditHost)
        {
            var tp = new ThreatProtection();
            tp.Parameters.Add(new NameValue { Name = "RbpServiceLocation", Value = host });
            if (auditHost != null) tp.Parameters.Add(new NameValue { Name = "RbpServiceLocation.Audit", Value = auditHost });
            return tp;
        }
    }

    private sealed class Factory : ITraceFactory
    {
        private readonly Rec _rec;
        public Factory(Rec rec) => _rec = rec;
        /// <summary>
        /// Hands out the recorder for every name; the cast succeeds only for ConnectionEventIds.
        /// </summary>
        public ITraceSource<T> Create<T>(string name) where T : struct => (ITraceSource<T>)(object)_rec;
        public ITraceSource<T> CreateAnalytics<T>(string name, SourceLevels levels) where T : struct => throw new NotSupportedException();
    }

    private sealed class Rec : NullTraceSource, ITraceSource<ConnectionEventIds>
    {
        public readonly System.Collections.Concurrent.ConcurrentQueue<ConnectionEventIds> Codes = new System.Collections.Concurrent.ConcurrentQueue<ConnectionEventIds>();
        /// <summary>
        /// Every code is enabled, and every Trace overload enqueues its code while ignoring the
        /// arguments. The concurrent queue allows adds from overlapping tasks.
        /// </summary>
        public bool IsEnabled(ConnectionEventIds code) => true;
        public void Trace(ConnectionEventIds code, Func<object[]> arguments) => Codes.Enqueue(code);
        public void Trace(ConnectionEventIds code, params object[] arguments) => Codes.Enqueue(code);
        public void Trace(TraceEventType etOverride, ConnectionEventIds code, Func<object[]> arguments) => Codes.Enqueue(code);
        public void Trace(TraceEventType etOverride, ConnectionEventIds code, params object[] arguments) => Codes.Enqueue(code);
    }
}
