/*
 * Tests the DEM processor end to end: building DEMSelectionParameters from a package model,
 * resolving mechanisms, default labels and tags against policy, hashing score-rule matches, and
 * asking an RBP server for an opinion. Each test instance owns a Session that answers every
 * policy, account and ticket requirement. Build registers that Session, a Factory giving null
 * trace sources and both bootstrappers; when given an address, it replaces the named
 * "StandardFactory" with a Loopback client aimed there. Parameters builds selection parameters
 * from a fixed package whose body contains Card. Tests can change _session before or after Build
 * to steer a case.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Obrabex.Common.Diagnostics;
using Obrabex.Common.RestClient;
using Obrabex.Libraries.DemProcessor.Exceptions;
using Obrabex.Libraries.DemProcessor.Factories;
using Obrabex.Libraries.DemProcessor.Models;
using Obrabex.Libraries.DemProcessor.Requests;
using Obrabex.Libraries.DemProcessor.Services;
using Obrabex.Libraries.Diagnostics.Logging;
using Obrabex.Libraries.ServiceConnections.Rbp;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CommonData.Eval;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using ContainerFactory = Obrabex.Sdx.Container.ContainerFactory;
using Obrabex.Sdx.Rbp.Client;
using Obrabex.Sdx.Rbp.Client.Models;
using Xunit;

public class DemProcessorTests
{
    /// <summary>
    /// Matches the Session's score rule: four groups of four digits, separated by optional single
    /// spaces, between word boundaries.
    /// </summary>
    private const string Card = "4111 1111 1111 1111";
    /// <summary>
    /// xUnit creates a new class instance per test, so each test gets a fresh Session, and
    /// replacing its policies affects only that test.
    /// </summary>
    private readonly Session _session = new Session();

    private IContainer Build(Uri rbp = null)
    {
        var b = new ContainerBuilder();
        b.RegisterInstance<ITraceFactory>(new Factory());
        b.RegisterInstance(_session).As<IRequirePolicyInformation>().As<IRequireClassificationPolicy>()
            .As<IRequireThreatProtectionPolicy>().As<IRequireUserAccountInfo>().As<IRequireTicket>();
        // The bootstrappers run after the Session registration and before the Loopback
        // registration; Autofac uses the last registration for a service, so the Loopback replaces
        // the bootstrapped "StandardFactory".
        new Obrabex.Libraries.ServiceConnections.Bootstrapper().Register(b);
        new Obrabex.Libraries.DemProcessor.Bootstrapper().Register(b);
        if (rbp != null)
            b.Register(c => (IRbpClientFactory)new Loopback(rbp, c.ResolveNamed<IRbpTokenCache>("StandardTokenCache"))).Named<IRbpClientFactory>("StandardFactory");
        return b.Build();
    }

    private DEMSelectionParameters Parameters(IContainer c, RecipientExpansionState expansion = RecipientExpansionState.Complete, bool large = false, string label = null)
    {
        var attachments = ContainerFactory.Create();
        // The expected Size of 2000 is a.txt's 1200 plus b.txt's 800; c.txt leaves its length
        // unset.
        attachments.Root.CreateFile("a.txt", true).LengthUncompressed = 1200;
        var dir = attachments.Root.CreateSubdirectory("d", null);
        dir.CreateFile("b.txt", true).LengthUncompressed = 800;
        dir.CreateFile("c.txt", true);
        // The label defaults to null so Resolve must fill it, recipient expansion and the large
        // flag come from the caller, and the model brings its own tags "dlp" and "keep".
        var model = new PackagePropertiesModel(label, "Subject", "me@x", false, new[] { "a@x" }, expansion, large, "card " + Card, new[] { "dlp", "keep" });
        // Uses the container's real score calculator, so scoring tests run the Session's regex
        // rule.
        return new ParametersConfigurationFactory(_session).CreateDemSelectionParameters(model, attachments, c.Resolve<IScoreCalculatorFactory>().Create(), null);
    }

    /// <summary>
    /// Every row expects ContainsDlpFalsePositiveHashes; TimeOut and Failed each add their own
    /// expansion flag, Complete and Cancelled add none, and large adds LargeFileAttachment.
    /// </summary>
    [Theory]
    [InlineData(RecipientExpansionState.Complete, false, EnvironmentFlags.ContainsDlpFalsePositiveHashes)]
    [InlineData(RecipientExpansionState.Cancelled, true, EnvironmentFlags.ContainsDlpFalsePositiveHashes | EnvironmentFlags.LargeFileAttachment)]
    [InlineData(RecipientExpansionState.TimeOut, false, EnvironmentFlags.ContainsDlpFalsePositiveHashes | EnvironmentFlags.RecipientExpansionTimeout)]
    [InlineData(RecipientExpansionState.Failed, false, EnvironmentFlags.ContainsDlpFalsePositiveHashes | EnvironmentFlags.RecipientExpansionFailed)]
    public void CreateDemSelectionParameters_SetsFlagsSizeAndFileList(RecipientExpansionState expansion, bool large, EnvironmentFlags flags)
    {
        using (var c = Build())
        {
            var p = Parameters(c, expansion, large);

            Assert.Equal(flags, p.EnvironmentFlags);
            Assert.Equal(DEMApplication.SDX2, p.Application);
            Assert.Equal(2000, p.Size);
            // Synthetic $subject.txt and $body.txt entries come first, then the attachments in
            // tree order; the directory "d" is not listed itself.
            Assert.Equal(new[] { "$subject.txt", "$body.txt", "a.txt", "b.txt", "c.txt" }, p.FileList.GetNodes(true).Select(n => n.Name));
            Assert.NotNull(p.ScoreCalculator);
        }
    }

    [Fact]
    public void Resolve_FillsDefaultLabel_DisablesUnsupportedMechanisms_AndMergesTags()
    {
        using (var c = Build())
        {
            var p = Parameters(c);

            // ValueOr(e => throw e) turns an error result into the original exception, so a
            // failure shows its real cause.
            var info = c.Resolve<IActiveDemProvider>().Resolve(p).ValueOr(e => throw e);

            // The model's null label is filled from the policy's DefaultLabelId "L1".
            Assert.Equal("L1", p.SecurityLabelId);
            // Of the three mechanisms (EmailAttachment, Unavailable, ComputerNamespace), only the
            // first stays enabled.
            Assert.Equal(new[] { true, false, false }, info.Select(x => x.Enabled));
            Assert.DoesNotContain(info, x => x.Selected && !x.Enabled);
            // Model tags "dlp", "keep" merged with the policy's "keep", "policy" keep their order
            // and hold "keep" once.
            Assert.Equal(new[] { "dlp", "keep", "policy" }, p.TagList);
        }
    }

    [Fact]
    public void Resolve_ARuleOnSelectedType_MatchesTheSelectedMechanismsWireName()
    {
        // The new policy has one mechanism, a Select rule and a SetTag rule that fires only when
        // SelectedType equals "EmailAttachment". The "attached" tag therefore appears only if the
        // rule sees the selected mechanism's type under that name.
        _session.Dem = Policy.Deserialize<DEMPolicy>(Encoding.UTF8.GetBytes(
            "<DEMPolicy xmlns='http://sdx.obrabex.example/namespace/clientpolicies/1' xmlns:q='http://sdx.obrabex.example/namespace/queryexpr/1'>" +
            "<Mechanisms><DataExchangeMechanism id='att'><Type>EmailAttachment</Type></DataExchangeMechanism></Mechanisms><Rules>" +
            "<DEMRule><Action>Select</Action><TypeMatch>EmailAttachment</TypeMatch></DEMRule>" +
            "<DEMRule><Rule operator='And'><q:StringMatch name='SelectedType' value='EmailAttachment' /></Rule><Action>SetTag</Action><SetTagText>attached</SetTagText></DEMRule>" +
            "</Rules></DEMPolicy>"));
        using (var c = Build())
        {
            var info = c.Resolve<IActiveDemProvider>().Resolve(Parameters(c)).ValueOr(e => throw e);

            Assert.Equal("att", info.SelectedItem.Mechanism.Id);
            Assert.Contains("attached", info.Tags);
        }
    }

    /// <summary>
    /// Rows: SDX2 takes DefaultLabelId. Email ignores it and takes DefaultEmailLabelId. With no
    /// default for SDX2, L1 is chosen when ShowInPackager is false and nothing is chosen when it is
    /// true.
    /// </summary>
    [Theory]
    [InlineData(DEMApplication.SDX2, "L1", null, false, "L1")]
    [InlineData(DEMApplication.Email, "L1", null, false, null)]
    [InlineData(DEMApplication.Email, null, "L1", false, "L1")]
    [InlineData(DEMApplication.SDX2, null, null, false, "L1")]
    [InlineData(DEMApplication.SDX2, null, null, true, null)]
    public void Resolve_DefaultLabelRules(DEMApplication app, string defaultId, string emailId, bool shown, string expected)
    {
        _session.Classification = new ClassificationPolicy { DefaultLabelId = defaultId, DefaultEmailLabelId = emailId, Labels = { new SecurityLabel { Id = "L1", ShowInPackager = shown, ShowInEmailClient = true } } };
        var p = new DEMSelectionParameters { Application = app, FileList = new ScoreFileList("s", "b") };

        // Resolves directly, without the container, using the null trace source and null for the
        // third dependency.
        new ActiveDemProvider(_session, _session, null, NullTraceSource<Obrabex.Libraries.DemProcessor.Logging.EventIds>.Nul).Resolve(p);

        Assert.Equal(expected, p.SecurityLabelId);
        // A preset label id absent from the policy makes Resolve return no value.
        Assert.False(new ActiveDemProvider(_session, _session, null, null).Resolve(new DEMSelectionParameters { SecurityLabelId = "X" }).HasValue);
    }

    [Fact]
    public void ResolveCapturedMatches_HashesHashCategoryMatchesPerFile()
    {
        using (var c = Build())
        {
            // The body's card text gives a single capture, in $body.txt under "#pan".
            var matches = c.Resolve<IActiveDemProvider>().ResolveCapturedMatches(Parameters(c)).ValueOr(e => throw e);

            var capture = Assert.Single(matches.Captures);
            Assert.Equal("$body.txt", capture.Location);
            Assert.Equal("#pan", capture.Category);
            // The stored match is the hash of category and text, not the text itself;
            // HashesToOriginals maps the hash back to the text.
            Assert.Equal(RbpHelper.MatchToHash("#pan", Card), Assert.Single(capture.Matches));
            Assert.Equal(Card, matches.HashesToOriginals[capture.Matches.Single()]);
            // "pci" comes from the rule's OnMatch "+50;+pci".
            Assert.Contains("pci", matches.Keywords);
        }
    }

    [Fact]
    public void ScoresNothingWithoutContentHashes_AndOpinionFailsWithoutCalculator()
    {
        using (var c = Build())
        {
            var p = Parameters(c);
            p.ScoreCalculator = null;
            var failed = new TaskCompletionSource<Exception>();
            var request = new InteractionOpinionRequest(new GetOpinionRequest());
            // The failure is reported through OnException rather than thrown, so the test waits up
            // to five seconds for it.
            request.OnException += e => failed.TrySetResult(e);
            c.Resolve<IPreventService>().RequestOpinionTags(request, p, TimeSpan.Zero);
            Assert.True(failed.Task.Wait(5000));
            Assert.Equal("ScoreCalculator is Null", failed.Task.Result.Message);

            // With "pan" in place of "#pan", the same text yields no captures; only matches under
            // a '#' category are hashed.
            _session.Dem.ScoreRules[0].Category = "pan";
            Assert.Empty(c.Resolve<IActiveDemProvider>().ResolveCapturedMatches(p).ValueOr(e => throw e).Captures);
        }
    }

    [Fact]
    public void ScoreCalculatorFactory_FallsBackToAThrowingCalculator_WhenPoliciesFail()
    {
        using (var c = Build())
        {
            // With no classification policy, Create still returns a calculator, but GetScore on it
            // throws ScoreCalculatorException.
            _session.Classification = null;
            var calculator = c.Resolve<IScoreCalculatorFactory>().Create();

            Assert.Throws<ScoreCalculatorException>(() => calculator.GetScore(ScoreFileList.GetLogNode));
        }
    }

    [Fact]
    public void RequestOpinionTags_DeliversTheServerOpinionAfterTheScoreRules()
    {
        using (var server = new RbpServer())
        using (var c = Build(server.Address))
        {
            // Key pattern is "METHOD path"; the reply is status 200 with an opinionId of "op1".
            server.Routes["POST opinion"] = _ => (200, "{\"opinionId\":\"op1\"}");
            var p = Parameters(c);
            var request = new InteractionOpinionRequest(new GetOpinionRequest { Recipients = new Recipient[0] });
            CapturedMatches scored = null;
            // OnScoreRulesComplete hands over the captured matches computed before the server
            // request.
            request.OnScoreRulesComplete += (m, _, __) => scored = m;

            // The assertions run right after this call, so it is expected to return only after the
            // response or failure is recorded.
            c.Resolve<IPreventService>().RequestOpinionTags(request, p, TimeSpan.FromSeconds(20));

            Assert.Equal("#pan", scored.Captures.Single().Category);
            Assert.True(request.Completed);
            Assert.Equal("op1", request.Response.OpinionId);
            // A successful opinion adds no DLP failure flag.
            Assert.Equal(EnvironmentFlags.ContainsDlpFalsePositiveHashes, p.EnvironmentFlags);
        }
    }

    [Theory]
    [InlineData(false, EnvironmentFlags.DlpConnectionFault)]
    [InlineData(true, EnvironmentFlags.DlpTimeout)]
    public void RequestOpinionTags_FlagsTheFailure(bool silentServer, EnvironmentFlags flag)
    {
        // Port 0 makes the OS pick a free port. When silentServer is true, the listener stays
        // started but never answers, so the 500 ms timeout gives DlpTimeout. Otherwise it is
        // stopped before the request, the connection is refused and DlpConnectionFault is set; the
        // 20 s timeout ensures the refusal, not a timeout, decides.
        var silent = new TcpListener(IPAddress.Loopback, 0);
        silent.Start();
        var address = new Uri($"http://127.0.0.1:{((IPEndPoint)silent.LocalEndpoint).Port}/");
        if (!silentServer) silent.Stop();
        try
        {
            using (var c = Build(address))
            {
                var p = Parameters(c);
                var request = new InteractionOpinionRequest(new GetOpinionRequest { Recipients = new Recipient[0] });

                c.Resolve<IPreventService>().RequestOpinionTags(request, p, TimeSpan.FromMilliseconds(silentServer ? 500 : 20000));

                Assert.True(request.ExceptionThrown);
                Assert.Equal(EnvironmentFlags.ContainsDlpFalsePositiveHashes | flag, p.EnvironmentFlags);
            }
        }
        finally { silent.Stop(); }
    }

    /// <summary>
    /// Implements every requirement interface from public, mutable fields, so tests can swap Dem or
    /// Classification. The constructor seeds three mechanisms of different types, two SetTag rules
    /// and one regex score rule.
    /// </summary>
    private sealed class Session : IRequirePolicyInformation, IRequireClassificationPolicy, IRequireThreatProtectionPolicy, IRequireUserAccountInfo, IRequireTicket
    {
        public DEMPolicy Dem = new DEMPolicy();
        public ClassificationPolicy Classification = new ClassificationPolicy { Classifier = new ClassifierConfiguration(), DefaultLabelId = "L1", Labels = { new SecurityLabel { Id = "L1" } } };

        public Session()
        {
            Dem.Mechanisms.Add(new DataExchangeMechanism { Id = "att", Type = DEMType.EmailAttachment });
            Dem.Mechanisms.Add(new DataExchangeMechanism { Id = "none", Type = DEMType.Unavailable });
            Dem.Mechanisms.Add(new DataExchangeMechanism { Id = "ns", Type = DEMType.ComputerNamespace });
            Dem.Rules.Add(new DEMRule { Action = DEMRuleAction.SetTag, SetTagText = "keep" });
            Dem.Rules.Add(new DEMRule { Action = DEMRuleAction.SetTag, SetTagText = "policy" });
            Dem.ScoreRules.Add(new ScoreRule { Engine = "regex", Value = @"\b\d{4}( ?\d{4}){3}\b", Category = "#pan", OnMatch = "+50;+pci" });
        }

        public DEMPolicy DemPolicy => Dem;
        public ClassificationPolicy ProvideClassificationPolicy() => Classification;
        public ThreatProtection ProvideThreatProtection() => new ThreatProtection();
        /// <summary>
        /// Each read builds a new account with a new UserId.
        /// </summary>
        public UserAccountInfo UserAccountInfo => new UserRegistrationInfo { UserId = Guid.NewGuid(), UserPrincipalName = "ann@x" };
        /// <summary>
        /// The ticket is just the UTF-8 bytes of the service name.
        /// </summary>
        public byte[] GetTicket(string nonce, string serviceName, string returnUrl = null) => Encoding.UTF8.GetBytes(serviceName);
        public Task<byte[]> GetTicketAsync(string nonce, string serviceName, string returnUrl, CancellationToken cancellationToken) => Task.FromResult(GetTicket(nonce, serviceName));
    }

    private sealed class Loopback : IRbpClientFactory, IRbpServiceClient
    {
        private readonly RbpClient _client;
        public Loopback(Uri address, IRbpTokenCache tokens) => _client = new RbpClient(address, "rbp.test", (n, u, s) => Encoding.UTF8.GetBytes(s), tokens);
        /// <summary>
        /// Create returns the same object, so every client shares one RbpClient.
        /// </summary>
        public IRbpServiceClient Create() => this;
        public Task<T> ExecuteAsync<T>(Func<RbpRequestFactory, RestRequest<T, IRbpRequest>> request, CancellationToken cancellationToken = default) => _client.ExecuteAsync(request, cancellationToken);
        public string BaseAddress => _client.BaseAddress.ToString();
    }

    private sealed class Factory : ITraceFactory
    {
        /// <summary>
        /// Every name gives the shared null source, so nothing in these tests is traced.
        /// </summary>
        public ITraceSource<T> Create<T>(string name) where T : struct => NullTraceSource<T>.Nul;
        public ITraceSource<T> CreateAnalytics<T>(string name, SourceLevels levels) where T : struct => NullTraceSource<T>.Nul;
    }
}
