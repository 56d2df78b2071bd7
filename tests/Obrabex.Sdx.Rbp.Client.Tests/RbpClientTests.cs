/*
 * Runs RbpClient against a local RbpServer and checks both the results the client returns and the
 * requests the server recorded. Each test starts a new server, adds route handlers that return a
 * status and JSON pair, runs one or more client calls, then reads back what was sent with
 * server.Where(route). The ticket callback used by the client helper returns the UTF-8 bytes of
 * "service|user|nonce", so a test can decode the ticket the server got and match it to the nonce
 * posted with it. The server hands out tok1, tok2 and so on, one per authentication, which lets a
 * test tell the first token from a renewed one.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Obrabex.Common.RestClient;
using Obrabex.Sdx.Rbp.Client;
using Obrabex.Sdx.Rbp.Client.Models;
using Xunit;

public class RbpClientTests
{
    private static RbpClient Client(RbpServer server, RbpTokenSimpleCache cache = null)
    {
        var client = new RbpClient(server.Address, "rbp.test", (nonce, user, service) => Encoding.UTF8.GetBytes($"{service}|{user}|{nonce}"), cache ?? new RbpTokenSimpleCache());
        client.SetUserAgent(RbpSoftwareType.Outlook, new Version(1, 2, 3, 4));
        return client;
    }

    /// <summary>
    /// The recipient carries an ExpandId, so IsExpansionRequired is true and GetOpinion also calls
    /// opinion/expand.
    /// </summary>
    private static GetOpinionRequest ExpandingRequest() =>
        new GetOpinionRequest { Context = new[] { "send" }, Recipients = new[] { new Recipient { Email = "team@x", ExpandId = "g1" } } };

    /// <summary>
    /// Each row pairs the server's expiryInSeconds with the lifetime the cached token should have.
    /// The client shortens long lifetimes: 3600 becomes 3300 and 600 becomes 450. It keeps 200 as
    /// it is and turns 0 into 1. InRange allows up to 30 seconds less than expected, to cover the
    /// time the test takes.
    /// </summary>
    [Theory]
    [InlineData(3600, 3300)]
    [InlineData(600, 450)]
    [InlineData(200, 200)]
    [InlineData(0, 1)]
    public async Task Authenticate_ExchangesTicketForCachedToken_WithExpiryMargin(int serverExpiry, int expected)
    {
        using (var server = new RbpServer { TokenExpiry = serverExpiry })
        {
            var cache = new RbpTokenSimpleCache();
            var client = Client(server, cache);
            await client.EnsureAuthenticationAsAsync("ann", CancellationToken.None);
            // The second call must reuse the cached token, because the Single() below fails if the
            // client authenticated twice.
            await client.EnsureAuthenticationAsAsync("ann", CancellationToken.None);

            var auth = server.Where("POST authentication/apitoken/from-esi-ticket").Single();
            var body = JObject.Parse(auth.Body);
            // The ticket is base64 of the callback's bytes. A match here shows that the client
            // passes the nonce it posts to the callback.
            Assert.Equal($"rbp.test|ann|{body["nonce"]}", Encoding.UTF8.GetString(Convert.FromBase64String((string)body["esiTicket"])));
            Assert.Equal("Outlook/1.2.3.4", auth.UserAgent);
            // The lookup uses "ANN" while the user was "ann", so it succeeds only if the cache
            // finds the token regardless of case.
            Assert.True(cache.TryGetToken("ANN", out var token));
            Assert.InRange((token.ExpiryUtc - DateTime.UtcNow).TotalSeconds, expected - 30, expected);
        }
    }

    [Fact]
    public async Task GetOpinion_SendsOpinionAndExpandSideBySide_Authenticated()
    {
        using (var server = new RbpServer())
        {
            server.Routes["POST opinion"] = c => (200, "{\"opinionId\":\"op1\",\"riskLevel\":\"High\"}");
            server.Routes["POST opinion/expand"] = c => (200, "{\"expanded\":[{\"email\":\"a@x\",\"type\":\"To\"}]}");

            // This is the first authentication on a new server, so the token is tok1. That
            // explains the Basic header expected below.
            var result = await Client(server).ExecuteAsAsync("ann", f => f.GetOpinion(ExpandingRequest()));

            Assert.Equal("op1", result.OpinionId);
            Assert.Equal(OpinionRiskLevel.High, result.RiskLevel);
            Assert.False(result.IsExpandFailed);
            Assert.Equal(RecipientType.To, result.Expanded.Single().Type);
            var opinion = server.Where("POST opinion").Single();
            Assert.Equal("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("data:tok1")), opinion.Authorization);
            // The expand call carries each recipient's ExpandId.
            Assert.Equal("g1", (string)JObject.Parse(server.Where("POST opinion/expand").Single().Body)["expand"][0]["expandId"]);
        }
    }

    [Fact]
    public async Task GetOpinion_WhenServerLacksExpand_FallsBackAndStopsAsking()
    {
        using (var server = new RbpServer())
        {
            // No expand route is added here, so that call gets a 404 with no body.
            server.Routes["POST opinion"] = c => (200, "{\"opinionId\":\"op1\"}");
            var client = Client(server);

            var first = await client.ExecuteAsAsync("ann", f => f.GetOpinion(ExpandingRequest()));
            var second = await client.ExecuteAsAsync("ann", f => f.GetOpinion(ExpandingRequest()));

            Assert.Equal("op1", first.OpinionId);
            Assert.True(first.IsExpandFailed);
            Assert.Equal("op1", second.OpinionId);
            // Only the first GetOpinion tries expand. The second one goes straight to opinion, yet
            // each call still returns the opinion.
            Assert.Single(server.Where("POST opinion/expand"));
            Assert.Equal(2, server.Where("POST opinion").Count());
        }
    }

    [Fact]
    public async Task Request_On401_RenewsTokenOnce()
    {
        using (var server = new RbpServer())
        {
            // Any request carrying tok1 gets a 401, and a renewed token (tok2) gets 200. The
            // client succeeds only if it authenticates again and repeats the PUT.
            server.Routes["PUT messages"] = c => c.Authorization.EndsWith(Convert.ToBase64String(Encoding.UTF8.GetBytes("data:tok1"))) ? (401, null) : (200, "{\"insertedCount\":1}");
            var cache = new RbpTokenSimpleCache();
            var client = Client(server, cache);
            await client.EnsureAuthenticationAsync(CancellationToken.None);

            var result = await client.ExecuteAsync(f => f.PutMessage(new[] { new PutMessageInformation { MessageId = "m1" } }));

            Assert.Equal(1, result.InsertedCount);
            // There are two authentications: the explicit one, and a single renewal after the 401.
            Assert.Equal(2, server.Where("POST authentication/apitoken/from-esi-ticket").Count());
        }
    }

    [Fact]
    public async Task Request_OnServerError_ThrowsRbpExceptionWithServerMessage()
    {
        using (var server = new RbpServer())
        {
            server.Routes["POST events"] = c => (503, "{\"errorCode\":17,\"errorMsg\":\"busy\"}");

            var ex = await Assert.ThrowsAsync<RbpException>(() => Client(server).ExecuteAsync(f => f.UploadEvents(new MemoryStream())));

            Assert.Equal(HttpStatusCode.ServiceUnavailable, ex.StatusCode);
            Assert.Equal(17, ex.RbpCode);
            // The message joins the numeric status, the status name, and the server's errorCode
            // and errorMsg.
            Assert.Equal("RBP call failed. HTTP error (503) ServiceUnavailable. Message: (17) busy", ex.Message);
        }
    }

    [Fact]
    public async Task PutMessage_DropsFieldsTheServerRejects_AndRetries()
    {
        using (var server = new RbpServer())
        {
            // The 422 answer names the rejected property in its message text. Once tags is gone
            // from the body, the server accepts it.
            server.Routes["PUT messages"] = c => c.Body.Contains("\"tags\"")
                ? (422, "{\"validationErrors\":{\"errors\":[{\"code\":\"OBJECT_ADDITIONAL_PROPERTIES\",\"message\":\"property tags is not allowed\"}]}}")
                : (200, "{\"insertedCount\":1}");
            var message = new PutMessageInformation { MessageId = "m1", Tags = new[] { "t" }, SentBy = "s@x" };

            var result = await Client(server).ExecuteAsync(f => f.PutMessage(new[] { message }));

            Assert.Equal(1, result.InsertedCount);
            // The last PUT is the retry. It has lost only the rejected field and keeps sentBy.
            var sent = JArray.Parse(server.Where("PUT messages").Last().Body).Single();
            Assert.Null(sent["tags"]);
            Assert.Equal("s@x", (string)sent["sentBy"]);
        }
    }

    [Fact]
    public async Task PutMessage_RetriesNoMoreWhenTheServerRejectsAFieldAlreadyDropped()
    {
        using (var server = new RbpServer())
        {
            // The server keeps naming tags; it accepts only from its fifth call, so an unbounded client still ends.
            server.Routes["PUT messages"] = c => server.Where("PUT messages").Count() < 5
                ? (422, "{\"validationErrors\":{\"errors\":[{\"code\":\"OBJECT_ADDITIONAL_PROPERTIES\",\"message\":\"property tags is not allowed\"}]}}")
                : (200, "{\"insertedCount\":1}");
            var message = new PutMessageInformation { MessageId = "m1", Tags = new[] { "t" } };

            await Assert.ThrowsAsync<RbpException>(() => Client(server).ExecuteAsync(f => f.PutMessage(new[] { message })));

            // Exactly two PUTs go out: the first, and one retry without tags. When the second
            // rejection names tags again, the client throws instead of retrying.
            Assert.Equal(2, server.Where("PUT messages").Count());
        }
    }

    [Fact]
    public async Task DeleteMessage_SendsTheSingleMessage()
    {
        using (var server = new RbpServer())
        {
            server.Routes["DELETE messages"] = c => (200, "{\"insertedCount\":0}");

            await Client(server).ExecuteAsync(f => f.DeleteMessage(new PutMessageInformation { MessageId = "m1" }));

            // The body is a single JSON object, not an array as with PutMessage.
            Assert.Equal("m1", (string)JObject.Parse(server.Where("DELETE messages").Single().Body)["messageId"]);
        }
    }

    [Fact]
    public async Task UploadEvents_PostsTheStream()
    {
        using (var server = new RbpServer())
        {
            // The answer counts the lines in the body. "{\"e\":1}\n{\"e\":2}" splits into 2, so
            // EventsReceived shows the stream was posted as it is.
            server.Routes["POST events"] = c => (200, "{\"eventsReceived\":" + c.Body.Split('\n').Length + "}");

            var result = await Client(server).ExecuteAsync(f => f.UploadEvents(new MemoryStream(Encoding.UTF8.GetBytes("{\"e\":1}\n{\"e\":2}"))));

            Assert.Equal(2, result.EventsReceived);
        }
    }

    [Fact]
    public async Task IngestState_AcquireThenUpdate()
    {
        using (var server = new RbpServer())
        {
            server.Routes["POST ingest/state/acquire"] = c => (200, "{\"leaseToken\":\"L1\",\"state\":{\"metadata\":{\"Folder\":\"Inbox\"}},\"job\":{\"sendBody\":true}}");
            server.Routes["POST ingest/state/update"] = c => (200, "{\"leaseToken\":\"L2\"}");
            var client = Client(server);

            var acquired = await client.ExecuteAsync(f => f.AcquireIngestState("ann@x", new AcquireIngestStateRequest { LeaseSeconds = 60 }));
            // Metadata set on the acquired state must appear in the update body, which the
            // assertion at the end checks.
            acquired.State.SetMetadata("Cursor", "7");
            var updated = await client.ExecuteAsync(f => f.UpdateIngestState("ann@x", new UpdateIngestStateRequest { LeaseToken = acquired.LeaseToken, State = acquired.State }));

            Assert.Equal("Inbox", acquired.State.GetMetadata("Folder"));
            // The acquire answer has no sentOnly, so this holds only if SentOnly is true by
            // default.
            Assert.True(acquired.Job.SendBody && acquired.Job.SentOnly);
            Assert.Equal("L2", updated.LeaseToken);
            var update = server.Where("POST ingest/state/update").Single();
            // The mailbox goes in the query string, URL-encoded, so '@' becomes %40.
            Assert.Equal("?mailbox=ann%40x", update.Query);
            Assert.Equal("7", (string)JObject.Parse(update.Body)["state"]["metadata"]["Cursor"]);
        }
    }

    [Fact]
    public async Task ThrottledRequests_AreSpacedOut()
    {
        using (var server = new RbpServer())
        {
            server.Routes["POST events"] = c => (200, "{\"eventsReceived\":0}");
            var client = Client(server);
            // The client authenticates first so that the timed part covers only the four uploads.
            await client.EnsureAuthenticationAsync(CancellationToken.None);

            var watch = Stopwatch.StartNew();
            await Task.WhenAll(Enumerable.Range(0, 4).Select(_ => client.ExecuteAsync(f => f.UploadEvents(new MemoryStream()))));

            // The four uploads are started together, yet they must take at least 280 ms in all, so
            // the client does not send them at once.
            Assert.True(watch.ElapsedMilliseconds >= 280, watch.ElapsedMilliseconds.ToString());
        }
    }
}
