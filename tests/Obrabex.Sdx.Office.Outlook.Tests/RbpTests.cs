/*
 * Provides SignedInRbp, a class fixture that starts the add-in container, signs it in against a
 * local SOAP server, and points the RBP client at a local RbpServer. RbpTests uses that fixture in
 * two ways. The V1 ingestion tests run against the fixture's container and policy. The opinion and
 * V2 tests use a small container from Build around an in-file Session whose policy is fixed.
 * SentMail places a sent mail in the Outlook session and a matching Redemption message. History,
 * Day and Delete read and remove the ingestion history and state files under application data. The
 * final test checks the confirm-send validator against a domain whitelist.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obrabex.Common.Crypto;
using Obrabex.Common.Diagnostics;
using Obrabex.Common.RestClient;
using Obrabex.Libraries.Diagnostics.Logging;
using Obrabex.Libraries.Ingestion.Extensions.DependencyInjection;
using Obrabex.Libraries.Ingestion.Contract;
using Obrabex.Libraries.Ingestion.Models;
using Obrabex.Libraries.Ingestion.V2;
using Obrabex.Libraries.ServiceConnections.Connectors;
using Obrabex.Libraries.ServiceConnections.Rbp;
using Obrabex.Libraries.SessionManagement;
using Obrabex.Libraries.SessionManagement.Requires;
using Obrabex.Libraries.Policies.Serialized;
using Obrabex.Libraries.TaskManager;
using Obrabex.ControlLibraries.Authentication.Contracts;
using Obrabex.ControlLibraries.Authentication.Services.Token;
using Obrabex.Libraries.MachineEnvironments;
using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.ClientServer.CSLib.Tests;
using Obrabex.Sdx.ClientServer.CSLib;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Sdx.Office.Outlook.Internal.Interfaces;
using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.Validators;
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Builders;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion.V2;
using Obrabex.Sdx.Office.Outlook.Send;
using Obrabex.Sdx.Rbp.Client;
using Obrabex.Sdx.Rbp.Client.Models;
using Microsoft.Office.Interop.Outlook;
using Redemption;
using Xunit;
using Contract = Obrabex.Sdx.Office.Outlook.DataContracts;
using Application = OutlookStandIn.Application;
using MailItem = OutlookStandIn.MailItem;

/// <summary>The add-in's container as its start builds it (<see cref="StartFixture"/>), its session signed in against a SOAP listener on 127.0.0.1
/// whose threat-protection policy turns V1 ingestion on, every 50 ms, with a state file of its own. The policy's RBP service is https
/// only: the RBP client's address is replaced by the fixture's RBP server on 127.0.0.1.</summary>
public sealed class SignedInRbp : IDisposable
{
    /// <summary>
    /// The user principal name goes into every token the SOAP server issues and into the account
    /// information it returns.
    /// </summary>
    private const string Upn = "ann@x";
    /// <summary>
    /// A unique folder for this fixture; Dispose deletes it with everything below it.
    /// </summary>
    private readonly string _home = Path.Combine(Path.GetTempPath(), "outlook-rbp-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// A random marker that the SOAP policy carries as IngestionStatus. SignIn waits for it, so a
    /// policy from this server, not an older one, is known to be in place.
    /// </summary>
    private readonly string _status = Guid.NewGuid().ToString("N");
    private readonly SoapServer _soap;
    private readonly StartFixture _start;
    /// <summary>
    /// Public, so RbpTests can set routes on the server and read its recorded calls.
    /// </summary>
    public readonly RbpServer Rbp = new RbpServer();

    public SignedInRbp()
    {
        // Both variables point under _home before the container starts, so anything located
        // through them is written in the folder Dispose removes.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_home, "local"));
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_home, "roaming"));
        // Answers depend only on the operation name; the request body is ignored.
        _soap = new SoapServer((op, request) => Answer(op));
        // The extra registration replaces the factory named "StandardFactory" with a single
        // Loopback, which reuses the named standard token cache and the ticket source.
        _start = new StartFixture(b => b.Register(c => (IRbpClientFactory)new Loopback(Rbp.Address, c.ResolveNamed<IRbpTokenCache>("StandardTokenCache"), c.Resolve<IRequireTicket>()))
            .Named<IRbpClientFactory>("StandardFactory").SingleInstance());
        // The session's host is switched to the SOAP server before SignIn, so authentication and
        // synchronisation go there.
        Container.Resolve<IEsiServerConfiguration>().EsiHost = _soap.Url;
        SignIn();
    }

    public IContainer Container => _start.Container;

    public IEsiSession Session => Container.Resolve<IEsiSession>();

    /// <summary>Signs the process's one session in with the user's saved sign-in, and waits for the policy.</summary>
    public void SignIn()
    {
        // A saved refresh token with automatic sign-in lets the authentication below proceed
        // without any prompt.
        Container.Resolve<IPersistentRefreshTokenFactory>().Save(new PersistentRefreshToken(
            Secret.FromString(SignedInSession.Token(Upn, "Refresh", 60)).Protect(SecretProtection.AppendComputer)) { Mode = ClientSsoMode.None, AutoSignIn = true });
        // Authentication runs and is waited for; the policy arrives through a later
        // synchronisation, which the next line waits for.
        Session.Perform().Authentication(Upn).Perform().AuthenticationAndWait();
        // Requires the session to be signed in and connected and to carry this fixture's status
        // marker.
        SignedInSession.Wait(() => Session.SessionStatus().IsSignedIn && Session.SessionStatus().IsConnected && Session.Policies().GetThreatProtectionPolicy()?.IngestionStatus == _status);
    }

    private string Answer(string op)
    {
        switch (op)
        {
            case "Ping": return SoapServer.Result(op, "pong");
            case "GetToken": return SoapServer.Result(op, SignedInSession.Token(Upn, "Full", 10));
            // The ticket is the Base64 form of a fixed UTF-8 string.
            case "GetTicket": return SoapServer.Result(op, Convert.ToBase64String(Encoding.UTF8.GetBytes("ticket")));
            case "Synchronize":
                var tp = new ThreatProtection();
                // The threat-protection parameters turn ingestion on, name the RBP service, set
                // the ingestion interval and carry the status marker.
                foreach (var (name, value) in new[] { ("AuditOptions", "Subject"), ("IngestEmails", "1"), ("RbpServiceLocation", "rbp.test"), ("IngestionInterval", "50"), ("IngestionStatus", _status) })
                    tp.Parameters.Add(new NameValue { Name = name, Value = value });
                // Two encoded policies, "c1" for classification and "t1" for threat protection,
                // together with a version, timestamps, a refresh time one hour ahead and the
                // account information.
                return SoapServer.Result(op, $"<Version><AccountVersion>a1</AccountVersion></Version><TimeStampUtc>{DateTime.UtcNow:o}</TimeStampUtc>" +
                       $"<RefreshAfterUtc>{DateTime.UtcNow.AddHours(1):o}</RefreshAfterUtc><NewPolicies>{Encoded("c1", new ClassificationPolicy { DefaultEmailLabelId = "L1" })}{Encoded("t1", tp)}</NewPolicies>" +
                       $"<MustChangePassword>false</MustChangePassword><AccountInformation xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:type=\"UserRegistrationInfo\"><DisplayName>Ann</DisplayName><UserPrincipalName>{Upn}</UserPrincipalName></AccountInformation>");
            // Any other operation gets a SOAP fault.
            default: return SoapServer.Fault("InternalError", "no");
        }
    }

    /// <summary>
    /// Each policy is sent with its type, its id and its serialised bytes in Base64.
    /// </summary>
    private static string Encoded(string id, Policy policy) =>
        $"<EncodedPolicy><PolicyType>{Policy.GetPolicyTypeFromType(policy.GetType())}</PolicyType><Id>{id}</Id><Data>{Convert.ToBase64String(policy.Serialize())}</Data></EncodedPolicy>";

    /// <summary>The RBP client of service rbp.test at the given address, with the given tickets.</summary>
    internal sealed class Loopback : IRbpClientFactory, IRbpServiceClient
    {
        private readonly RbpClient _client;
        /// <summary>
        /// The client always talks to the given address under the service name "rbp.test". The
        /// ticket callback forwards the nonce and the service name but drops the middle argument.
        /// </summary>
        public Loopback(Uri address, IRbpTokenCache tokens, IRequireTicket tickets) => _client = new RbpClient(address, "rbp.test", (n, u, s) => tickets.GetTicket(n, s), tokens);
        /// <summary>
        /// Create returns this object, so every caller of the factory shares one client.
        /// </summary>
        public IRbpServiceClient Create() => this;
        public string BaseAddress => _client.BaseAddress.ToString();
        public Task<T> ExecuteAsync<T>(Func<RbpRequestFactory, RestRequest<T, IRbpRequest>> request, CancellationToken token = default) => _client.ExecuteAsync(request, token);
    }

    /// <summary>
    /// Disposes the container first, then the two servers, and then removes the data folder.
    /// </summary>
    public void Dispose()
    {
        _start.Dispose();
        _soap.Dispose();
        Rbp.Dispose();
        if (Directory.Exists(_home)) Directory.Delete(_home, true);
    }
}

// Job 8 (RBP opinion while composing) and job 23 (RBP ingestion) against an RBP server on 127.0.0.1.
[Collection("add-in")]
public sealed class RbpTests : IClassFixture<SignedInRbp>
{
    private readonly SignedInRbp _f;
    private readonly RbpServer _server;
    private readonly AutofacServiceLocator _addIn;
    /// <summary>
    /// The in-file Session, with subjects turned on in the audit options; it is used only by the
    /// containers from Build.
    /// </summary>
    private readonly Session _session = new Session();

    public RbpTests(SignedInRbp fixture, AddInFixture addIn)
    {
        _f = fixture;
        _server = fixture.Rbp;
        _addIn = new AutofacServiceLocator(fixture.Container);
        // The RBP server is the class's: each test sees only its own calls.
        while (_server.Calls.TryDequeue(out _)) { }
    }

    [Fact]
    public async Task Opinion_CarriesTheComposedMailToTheServer_AndItsRiskLevelBack_ThenAllMoveToBcc()
    {
        // Every POST to the opinion route answers with risk level High and no tags.
        _server.Routes["POST opinion"] = c => (200, "{\"opinionId\":\"op1\",\"riskLevel\":\"High\",\"tags\":[]}");
        // One To recipient with an Exchange-style address, one CC group with a single member, and
        // one unresolved recipient.
        var recipients = new List<Contract.Recipient>
        {
            new Contract.Recipient { DisplayName = "Bob", Address = "/o=x/cn=bob", Smtp = "bob@y", Type = OlMailRecipientType.olTo },
            new Contract.Recipient { DisplayName = "Team", Address = "team@y", Smtp = "team@y", Type = OlMailRecipientType.olCC,
                Members = new[] { new Contract.Recipient { Address = "cat@y", Smtp = "cat@y", Type = OlMailRecipientType.olCC } } },
            new Contract.Recipient { DisplayName = "Who", RecipientType = Contract.RecipientType.Unknown },
        };
        using (var container = Build())
        {
            // The model calls the server through the connectors from Build, whose RBP client
            // points at the fixture's server.
            var model = new RiskBasedProtectionModel(new RbpService(new NullTraceSource<AddinEventIds>(), container.Resolve<IOpinionServiceConnector>(), container.Resolve<IIngestionServiceConnector>()));

            // The arguments include the sender, the sending account, the selected label "L2",
            // "L1", the opinion context "c1", a message id, sensitivity 2 and the subject. The
            // context asks for details and marks the mail as a reply.
            var response = await model.GetRbpOpinion(recipients, "ann@x", "boss@x", "L2", "L1", "c1", null, "<r@x>", 2, "Hi",
                EmailRbpContextBuilder.Create().WithDetailsRequired(true).WithReply(true).Build(), null, "IPM.Note");

            Assert.Equal(OpinionRiskLevel.High, response.RiskLevel);
            // Single requires exactly one opinion request in this test.
            var sent = JObject.Parse(_server.Where("POST opinion").Single().Body);
            // The two flags set on the context builder arrive as the context values "details" and
            // "reply".
            Assert.Equal(new[] { "details", "reply" }, sent["context"].Values<string>());
            Assert.Equal("ann@x|boss@x|c1|L2|2", string.Join("|", sent["from"], sent["sender"], sent["opinionContextId"], sent["classification"]["selectedLabelId"], sent["classification"]["sensitivity"]));
            // The Exchange address goes out as "ex", next to the SMTP address and the recipient
            // type.
            Assert.Equal("bob@y|/o=x/cn=bob|To", string.Join("|", sent["recipients"][0]["email"], sent["recipients"][0]["ex"], sent["recipients"][0]["type"]));
            // The group's member is sent nested under the group.
            Assert.Equal("cat@y", (string)sent["recipients"][1]["members"][0]["email"]);
            // The unknown recipient is sent with no members property at all.
            Assert.Null(sent["recipients"][2]["members"]);
        }

        // What the compose pane does on "move all to Bcc": the unknown recipients go, the rest move to Bcc.
        var mail = new MailItem(new Application("16.0")) { To = "bob@y", CC = "team@y" };
        mail.Recipients.Add("Who");
        mail.Recipients.ResolveAll();
        // Removes the recipients whose type is Unknown, which takes out the unresolved entry added
        // above.
        mail.RemoveAllRecipients(recipients.Where(r => r.RecipientType == Contract.RecipientType.Unknown));
        mail.MoveAllRecipientsToBcc();
        // The two remaining recipients are joined in Bcc in their original order.
        Assert.Equal("bob@y; team@y", mail.BCC);
        // Two recipients remain after the move.
        Assert.Equal(2, mail.Recipients.Count);
    }

    /// <summary>
    /// The only case run is V2.
    /// </summary>
    [Theory]
    [InlineData(IngestionSettings.IngestionOption.V2)]
    public void Ingestion_SendsTheSentMailOfTheWindowToTheServer(int option)
    {
        _server.Routes["PUT messages"] = c => (200, "{\"insertedCount\":1}");
        // The mail is two minutes old, inside the two-minute window given in the settings below.
        var app = SentMail(DateTime.Now.AddMinutes(-2));
        // No server name is set. The random name keeps this run's state file apart from any other.
        var settings = new IngestionSettings(null, false, true, false, option, false, TimeSpan.FromMinutes(2), Guid.NewGuid().ToString("N"), null);
        // The state handler reports a start one day back and counts the updates it receives.
        var state = new StateHandler();
        try
        {
            // The state handler is registered last, so it replaces any IIngestionStateHandler that
            // AddIngestion registered; with Autofac, the last registration is the default.
            using (var container = Build(b => b.RegisterInstance(state).As<IIngestionStateHandler>()))
            {
                var runner = IngestionRunnerFactory.Create(app.Session, settings, new AutofacServiceLocator(container)).Value;

                Assert.True(runner.Execute().Join(TimeSpan.FromSeconds(60)));
            }
        }
        finally
        {
            // The state file under application data is removed even when the run fails.
            File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "obrabex", "6", settings.IngestionFilename()));
        }

        // Exactly one PUT holding exactly one message.
        var put = JArray.Parse(_server.Where("PUT messages").Single().Body).Single();
        Assert.Equal("<m1@x>|Hi|ann@x|Ann|Outlook", string.Join("|", put["messageId"], put["subject"], put["from"], put["fromDisplayName"], put["software"]["type"]));
        Assert.Equal("bob@y|To", string.Join("|", put["recipients"][0]["email"], put["recipients"][0]["type"]));
        // The parent index is the first 44 characters of the mail's conversation index: SentMail
        // sets 44 'A's followed by ten more characters, and those ten are dropped.
        Assert.Equal(new string('A', 44), (string)put["parentConversationIndex"]);
        // Only V2 is expected to report state back through the handler.
        Assert.Equal(option == IngestionSettings.IngestionOption.V2, state.Updated > 0);
    }

    // V1 as the add-in starts it: the policy's settings and RbpLoader's runs. Signed out, its runs send nothing; signed in again,
    // yesterday's mail is sent once and its day marked done.
    [Fact]
    public void IngestionV1_SendsNothingSignedOut_ThenTheMailOfADayOnce_AndMarksTheDayDone()
    {
        // Each accepted PUT answers with one inserted message.
        _server.Routes["PUT messages"] = c => (200, "{\"insertedCount\":1}");
        // The mail dates from yesterday, a day a V1 pass covers.
        var app = SentMail(DateTime.Now.AddDays(-1));
        var starter = new IngestionStarter(new NullTraceSource<AddinEventIds>());
        var settings = V1Settings();
        try
        {
            // The fixture's session is signed out before the starter runs, so its first runs have
            // no signed-in session.
            _f.Session.Perform().SignOut();
            // The starter runs V1 from the policy's settings, through the fixture's container.
            starter.Start(app.Session, settings, _addIn);
            // Each run logs its start and its end: two runs have ended at four entries.
            Assert.True(SpinWait.SpinUntil(() => History(settings).Length >= 4, 60000));
            // Two completed runs while signed out have sent nothing.
            Assert.Empty(_server.Where("PUT messages"));

            // Signing in again lets the next run send.
            _f.SignIn();
            Assert.True(SpinWait.SpinUntil(() => _server.Where("PUT messages").Any(), 60000));
            // Four entries more: a run that began after the send has ended.
            var entries = History(settings).Length;
            Assert.True(SpinWait.SpinUntil(() => History(settings).Length >= entries + 4, 60000));
            // The loader ends after the pass it is in; its state is read once its thread has ended.
            var runner = (Obrabex.Libraries.Ingestion.V2.IIngestionRunner)typeof(IngestionStarter)
                .GetField("_runner", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(starter);
            starter.Stop();
            // The state file is read only once the runner's thread has ended, so no pass is still
            // writing to it.
            Assert.True(SpinWait.SpinUntil(() => !runner.IsAlive, 10000));

            // Exactly one PUT across all the runs: yesterday's mail was sent once.
            var put = JArray.Parse(_server.Where("PUT messages").Single().Body).Single();
            Assert.Equal("<m1@x>|Hi|ann@x|bob@y", string.Join("|", put["messageId"], put["subject"], put["from"], put["recipients"][0]["email"]));
            // Yesterday is marked completed in the state file.
            Assert.True(Day(settings, -1).Completed);
        }
        finally
        {
            starter.Stop();
            // The fixture is shared by the class, so it is left signed in for the tests that
            // follow.
            if (!_f.Session.SessionStatus().IsSignedIn) _f.SignIn();
            Delete(settings);
        }
    }

    [Fact]
    public void IngestionV1_AServerFailureLeavesTheDayNotDone()
    {
        // Every PUT is refused with status 400.
        _server.Routes["PUT messages"] = c => (400, "{}");
        var app = SentMail(DateTime.Now.AddDays(-1));
        var settings = V1Settings();
        try
        {
            // The runner is built and run directly with the policy's V1 settings.
            var runner = IngestionRunnerFactory.Create(app.Session, settings, _addIn).Value;

            Assert.True(runner.Execute().Join(60000));
            // The batch, then the mail on its own, both refused.
            Assert.Equal(2, _server.Where("PUT messages").Count());
            // After the refusal yesterday stays not completed, while the day before it, which
            // holds no mail, is completed.
            Assert.False(Day(settings, -1).Completed);
            Assert.True(Day(settings, -2).Completed);
        }
        finally
        {
            Delete(settings);
        }
    }

    // Two passes on one day: today's mail is sent once, and a mail that reaches Sent Mail after the first pass goes with the second.
    [Fact]
    public void IngestionV1_ASecondPassTodaySendsOnlyTheMailSentSinceTheFirst()
    {
        _server.Routes["PUT messages"] = c => (200, "{\"insertedCount\":1}");
        var sent = DateTime.Now.AddMinutes(-3);
        sent = sent.AddTicks(-(sent.Ticks % TimeSpan.TicksPerSecond)); // Outlook gives whole seconds
        // The first mail is three minutes old.
        var app = SentMail(sent);
        var settings = V1Settings();
        try
        {
            var runner = IngestionRunnerFactory.Create(app.Session, settings, _addIn).Value;

            Assert.True(runner.Execute().Join(60000));
            // A second mail with its own message id, one minute later, is added to the same
            // Outlook session between the passes.
            SentMail(sent.AddMinutes(1), app, "<m2@x>");
            Assert.True(runner.Execute().Join(60000));

            // The two ids in order across all PUTs: the first pass sent only the first mail and
            // the second pass only the new one.
            Assert.Equal(new[] { "<m1@x>", "<m2@x>" }, _server.Where("PUT messages").SelectMany(r => JArray.Parse(r.Body)).Select(m => (string)m["messageId"]));
        }
        finally
        {
            Delete(settings);
        }
    }

    [Fact]
    public void ConfirmSend_AsksForEachDomainOutsideTheWhitelist_AndWithNoPolicyAsksNothing()
    {
        // Builds a pipeline context holding one recipient and runs the validator against a Session
        // with the given policy.
        Func<ThreatProtection, string, bool> asksFor = (policy, smtp) =>
        {
            var context = new PipelineContext(null, null, null, null);
            context.Add(new[] { new Contract.Recipient { Smtp = smtp } });
            return new ValidateConfirmSendPrompt(new PolicyProvider(new Session(policy))).Validate(context);
        };
        // Confirm-send is on, and the whitelist holds a wildcard domain and a bare one, separated
        // by a semicolon.
        var tp = new ThreatProtection { Parameters = { new NameValue { Name = "ConfirmSend", Value = "true" }, new NameValue { Name = "WhiteDomainList", Value = "*.example.com;y" } } };

        // The wildcard entry covers the bare domain as well as its subdomains.
        Assert.False(asksFor(tp, "bob@example.com"));
        Assert.False(asksFor(tp, "bob@mail.example.com"));
        Assert.False(asksFor(tp, "bob@y"));
        // A domain that merely ends with the same letters, without a dot before them, is not
        // covered, so the user is asked.
        Assert.True(asksFor(tp, "bob@badexample.com"));
        // Signed in, with no threat-protection policy: nothing to confirm, and the send goes on.
        Assert.False(asksFor(null, "bob@badexample.com"));
    }

    /// <summary>An Outlook session online (a new one unless given), whose Sent Mail gets a mail from Ann to Bob sent and received at the given time.</summary>
    private static Application SentMail(DateTime receivedTime, Application app = null, string messageId = "<m1@x>")
    {
        // Passing an existing application adds the mail to its Sent Mail instead of creating a new
        // session.
        app = app ?? new Application("16.0");
        // The Outlook session is marked online.
        app.Session.ExchangeConnectionMode = OlExchangeConnectionMode.olOnline;
        var mail = (MailItem)app.CreateItem(OlItemType.olMailItem);
        mail.Subject = "Hi";
        mail.To = "bob@y";
        mail.Sender = new OutlookStandIn.AddressEntry("Ann", "ann@x", "SMTP");
        mail.ConversationIndex = new string('A', 44) + "0102030405";
        // The message id is set through the property accessor under the given MAPI property tag.
        mail.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x1035001E", messageId);
        mail.Send();
        // The received time is set after Send.
        mail.ReceivedTime = receivedTime;
        // SentOn is set through reflection to the same time as the received time.
        typeof(MailItem).GetProperty(nameof(MailItem.SentOn)).SetValue(mail, receivedTime);
        // A Redemption message with the same EntryID holds the mail's recipient, added to a new
        // Redemption session.
        var rdo = new RDOMail { EntryID = mail.EntryID };
        rdo.Recipients.Add(new RDORecipient { Name = "Bob", SMTPAddress = "bob@y", Type = 1 });
        new RDOSession().AddMessage(rdo);
        return app;
    }

    /// <summary>The ingestion settings that the add-in reads from the signed-in session's policy.</summary>
    private IngestionSettings V1Settings() => IngestionSettingsFactory.Create(_f.Container.Resolve<IPolicyProvider>());

    /// <summary>
    /// Builds a path under the user's application data, in the "obrabex" folder and its "6"
    /// subfolder.
    /// </summary>
    private static string AppData(string name) => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "obrabex", "6", name);

    private static string[] History(IngestionSettings settings)
    {
        try
        {
            // FileShare.ReadWrite lets the file be read while a runner still has it open for
            // writing. Entries are separated by ';', and empty pieces are dropped.
            using (var reader = new StreamReader(new FileStream(AppData(settings.IngestionHistoryFilename()), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return reader.ReadToEnd().Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        }
        catch (IOException)
        {
            // A missing or locked file counts as no entries, so the waits in the tests keep
            // polling instead of failing.
            return new string[0];
        }
    }

    /// <summary>
    /// Returns the state entry whose date is today, in UTC, moved by the given number of days.
    /// Single throws when there is no such entry or more than one.
    /// </summary>
    private static IngestionProcess Day(IngestionSettings settings, int daysFromToday) =>
        JsonConvert.DeserializeObject<ProcessingState>(File.ReadAllText(AppData(settings.IngestionFilename())))
            .IngestionProcesses.Single(p => p.Date.Date == DateTime.UtcNow.Date.AddDays(daysFromToday));

    private static void Delete(IngestionSettings settings)
    {
        // Both the state file and the history file are removed.
        File.Delete(AppData(settings.IngestionFilename()));
        File.Delete(AppData(settings.IngestionHistoryFilename()));
    }

    /// <summary>The opinion and V2 tests' container: the classes their jobs go through, on the test's session.</summary>
    private IContainer Build(Action<ContainerBuilder> more = null)
    {
        var b = new ContainerBuilder();
        // Every trace factory request gets a trace source from NullTraceSource.
        b.RegisterInstance<ITraceFactory>(new Traces());
        b.RegisterGeneric(typeof(NullTraceSource<>)).As(typeof(ITraceSource<>));
        // The in-file session answers the session, policy, account and ticket requirements.
        b.RegisterInstance(_session).As<IEsiSession>().As<IRequireThreatProtectionPolicy>().As<IRequireUserAccountInfo>().As<IRequireTicket>();
        new Obrabex.Libraries.ServiceConnections.Bootstrapper().Register(b);
        b.AddIngestion();
        // The RBP client factory is the fixture's Loopback, pointed at the fixture's server. Here
        // it is not a single instance, but each Loopback returns itself as its client.
        b.Register(c => (IRbpClientFactory)new SignedInRbp.Loopback(_server.Address, c.ResolveNamed<IRbpTokenCache>("StandardTokenCache"), c.Resolve<IRequireTicket>())).Named<IRbpClientFactory>("StandardFactory");
        b.RegisterType<PolicyProvider>().As<IPolicyProvider>();
        b.RegisterType<ClassificationResolver>().As<IClassificationResolver>();
        b.RegisterType<MailClassificationFactory>().As<IMailClassificationFactory>();
        b.RegisterType<MailFinder>().As<IMailFinder>();
        b.RegisterType<RbpServerProviderV2>().As<IRbpServer>();
        // The rate accessor always allows ingestion, so nothing here is throttled.
        b.RegisterInstance<IIngestionRateAccessor>(new FullSpeed());
        // Extra registrations come last, so they replace earlier defaults.
        more?.Invoke(b);
        return b.Build();
    }

    private sealed class StateHandler : IIngestionStateHandler
    {
        public int Updated;

        public Task<StateInformation> LockIngestionAsync(string version) =>
            Task.FromResult(new StateInformation { Configuration = { CurrentStart = DateTime.UtcNow.AddDays(-1) } });

        public Task<StateInformation> UpdateStateAsync(StateInformation state, string version)
        {
            // Interlocked, because the runner's thread calls this.
            Interlocked.Increment(ref Updated);
            return Task.FromResult(state);
        }
    }

    private sealed class FullSpeed : IIngestionRateAccessor { public bool AllowIngest => true; }

    private sealed class Traces : ITraceFactory
    {
        public ITraceSource<T> Create<T>(string name) where T : struct => new NullTraceSource<T>();
        public ITraceSource<T> CreateAnalytics<T>(string name, SourceLevels levels) where T : struct => new NullTraceSource<T>();
    }

    /// <summary>A signed-in session whose policies turn on subjects in ingestion.</summary>
    private sealed class Session : IEsiSession, IPolicies, ISessionStatus, IRequireThreatProtectionPolicy, IRequireUserAccountInfo, IRequireTicket
    {
        /// <summary>
        /// By default the policy turns subjects on in the audit options.
        /// </summary>
        private readonly ThreatProtection _tp = new ThreatProtection { Parameters = { new NameValue { Name = "AuditOptions", Value = "Subject" } } };
        public Session() { }
        /// <summary>
        /// The ConfirmSend test passes its own policy here, including null.
        /// </summary>
        public Session(ThreatProtection policy) => _tp = policy;
        public UserAccountInfo UserAccountInfo { get; } = new UserRegistrationInfo { UserId = Guid.NewGuid(), UserPrincipalName = "ann@x" };
        public ThreatProtection ProvideThreatProtection() => _tp;
        public ThreatProtection GetThreatProtectionPolicy() => _tp;
        public ClassificationPolicy GetClassificationPolicy() => new ClassificationPolicy { DefaultEmailLabelId = "L1" };
        public IPolicies Policies() => this;
        public ISessionStatus SessionStatus() => this;
        public bool IsSignedIn => true;
        /// <summary>
        /// The ticket is simply the UTF-8 bytes of the service name.
        /// </summary>
        public byte[] GetTicket(string nonce, string serviceName, string returnUrl = null) => Encoding.UTF8.GetBytes(serviceName);
        public Task<byte[]> GetTicketAsync(string nonce, string serviceName, string returnUrl, CancellationToken cancellationToken) => Task.FromResult(GetTicket(nonce, serviceName));
        public bool IsConnected => true;
        public bool IsConnecting => false;
        public bool IsSuspendMode => false;
        /// <summary>
        /// The members below that no test uses throw NotSupportedException, so any path that calls
        /// them fails at once.
        /// </summary>
        public IPerformable Perform() => throw new NotSupportedException();
        public IQueryableSession Query() => throw new NotSupportedException();
        public ISessionWorker Workers() => throw new NotSupportedException();
        public IServiceConnection Services() => throw new NotSupportedException();
        public ITasks Tasks() => throw new NotSupportedException();
        public INetworkStatus Network() => throw new NotSupportedException();
        public Action InformAction { get; set; }
        public Action SessionStatusChange { get; set; }
        public RegisterRequirements ApplicationRequirements => throw new NotSupportedException();
        public void EndSession() => throw new NotSupportedException();
        public void Synchronise() => throw new NotSupportedException();
        public EventFormatStringsPolicy GetEventFormatStringsPolicy() => throw new NotSupportedException();
        public DEMPolicy GetDemPolicy() => throw new NotSupportedException();
        public UserAccountInfo GetUserAccountInfo() => UserAccountInfo;
        public IEnumerable<TaskInformation> TaskInformation => throw new NotSupportedException();
        public EmailArchiveInfo GetEmailArchiveInfo() => throw new NotSupportedException();
        public SettingsPolicy GetSettingsPolicy() => throw new NotSupportedException();
    }
}
