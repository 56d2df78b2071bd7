/*
 * Tests ServiceConnection against a local SoapServer stub that answers each call with a set result
 * or fault and records the operations and raw requests it got. Tests cover a plain call, decoding
 * of a media key, the mapping of server faults and local errors to client exceptions, and the
 * web-reply flow. That flow either uses the reply details already held or asks the server for
 * fresh ones.
 */
using System;
using System.Security.Authentication;
using System.Text;
using Obrabex.Common.Crypto;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Xunit;

namespace Obrabex.Sdx.ClientServer.CSLib.Tests
{
    public class ServiceConnectionTests
    {
        /// <summary>
        /// Every test connects with the same user name and password; the Ping test checks that the
        /// user name appears in the raw request.
        /// </summary>
        private static ServiceConnection connect(SoapServer server) =>
            new ServiceConnection(server.Url, "alice@example.com", Secret.FromString("pw")) { ExtraProtection = false };

        [Fact]
        public void Ping_ReturnsTheServerAnswer()
        {
            using (var server = new SoapServer((op, req) => SoapServer.Result(op, "pong")))
            using (var sc = connect(server))
            {
                Assert.Equal("pong", sc.Ping());
                Assert.Equal(new[] { "Ping" }, server.Operations);
                Assert.Contains("alice@example.com", server.Requests[0]);
                Assert.NotNull(sc.GetLastCallInformation());
            }
        }

        [Fact]
        public void AccessMedia_ReturnsKeyAndDropsEmptyCreator()
        {
            // Four bytes sent as Base64 must come back unchanged after passing through the
            // protected key.
            var key = Convert.ToBase64String(new byte[] { 7, 1, 2, 3 });
            using (var server = new SoapServer((op, req) => SoapServer.Result(op,
                "<Id><MediaGuid>" + Guid.Empty + "</MediaGuid></Id><Key>" + key + "</Key><Status>Active</Status><CreatorInfo><UserPrincipalName/></CreatorInfo>")))
            using (var sc = connect(server))
            {
                var info = sc.AccessMedia(new MediaId { MediaGuid = Guid.NewGuid() });
                Assert.Equal(new byte[] { 7, 1, 2, 3 }, info.Key.Copy().Unprotect().ToArray());
                Assert.Equal(MediaStatus.Active, info.Status);
                // The server sent a creator whose principal name is empty, and the client turns it
                // into null.
                Assert.Null(info.CreatorInfo);
            }
        }

        [Fact]
        public void AccessMedia_PolicyNoteFault_BecomesAccessDeniedWithRequiredNotes()
        {
            var detail = "<RequiredPolicyNotes><string xmlns=\"http://schemas.microsoft.com/2003/10/Serialization/Arrays\">n1</string></RequiredPolicyNotes>";
            // The fault carries the required notes as a serialized string array. The client maps
            // the AccessDenied code with this subcode to PolicyDenied and copies the notes out.
            using (var server = new SoapServer((op, req) => SoapServer.Fault("AccessDenied", "PolicyNoteMustBeAccepted", detail)))
            using (var sc = connect(server))
            {
                var ex = Assert.Throws<AccessDeniedException>(() => sc.AccessMedia(new MediaId { MediaGuid = Guid.NewGuid() }));
                Assert.Equal(AccessDenialReason.PolicyDenied, ex.Reason);
                Assert.Equal(new[] { "n1" }, ex.RequiredPolicyNotes);
            }
        }

        [Theory]
        [InlineData("Authentication", "UnknownUsernameOrPassword", typeof(InvalidCredentialException))]
        [InlineData("Authentication", "AccountDisabled", typeof(AuthenticationException))]
        [InlineData("InternalError", "GeneralFailure", typeof(ConnectionPointException))]
        public void Faults_AreTranslated(string code, string subCode, Type expected)
        {
            using (var server = new SoapServer((op, req) => SoapServer.Fault(code, subCode)))
            using (var sc = connect(server))
            {
                // IsType demands the exact type, not a derived one: an unknown password gives
                // InvalidCredentialException, while a disabled account gives its base,
                // AuthenticationException.
                Assert.IsType(expected, Record.Exception(() => sc.Ping()));
            }
        }

        [Fact]
        public void LocalFriendlyError_BecomesRetryableFault()
        {
            // The UIFriendly entry in Data marks the message as fit to show; the translated fault
            // keeps that message and suggests Retry.
            var ex = new InvalidOperationException("Cannot reply to this message.") { Data = { { "UIFriendly", true } } };
            var translated = Assert.IsType<ConnectionPointException>(ServiceConnection.TranslateException(ex));
            Assert.Equal(SuggestedActions.Retry, translated.SuggestedActions);
            Assert.Contains("Cannot reply to this message.", translated.Message);
            // Without that marker, the original message does not appear in the translated one.
            Assert.DoesNotContain("secret detail", ServiceConnection.TranslateException(new InvalidOperationException("secret detail")).Message);
        }

        [Fact]
        public void GetWebReplyUrl_UsesValidReplyInfoAndStripsRecipients()
        {
            string replyUrl = null;
            // The main stub answers with replyUrl, which is only filled in after both stubs start.
            // This works because the lambda reads the variable when a request arrives.
            using (var reply = new SoapServer((op, req) => SoapServer.Result(op, "https://reply.example/r?1", "http://webreply.vendor.example/namespace/webreply/1")))
            using (var server = new SoapServer((op, req) => SoapServer.Result(op, "<WebAccessServiceUrl>" + replyUrl + "</WebAccessServiceUrl><ReplyToken>t</ReplyToken>")))
            using (var sc = connect(server))
            {
                replyUrl = reply.Url + "reply.asmx";
                var info = new MediaAccessInfo
                {
                    Id = new MediaId { MediaGuid = Guid.NewGuid() },
                    UserInfo = new UserAccountInfo { UserPrincipalName = "bob@example.com" },
                    ReplyInfo = new MediaReplyInfo { WebAccessServiceUrl = replyUrl, ReplyToken = "t", ExpirationUtc = DateTime.UtcNow.AddHours(1) }
                };
                // A raw message whose To and Cc headers must not reach the reply service.
                var body = Encoding.ASCII.GetBytes("To: a@x\r\nSubject: s\r\nCc: c@x\r\n\r\nhello");

                Assert.Equal("https://reply.example/r?1", sc.GetWebReplyUrl("label", info, body, false));

                // The reply info held in the access info is still valid, so the main server is
                // never asked.
                Assert.Empty(server.Operations);
                var sent = reply.Requests[0];
                // 13 is the length of the MessageBody opening tag, so start points to the first
                // character of the Base64 text.
                var start = sent.IndexOf("<MessageBody>") + 13;
                var text = Encoding.ASCII.GetString(Convert.FromBase64String(sent.Substring(start, sent.IndexOf("</MessageBody>") - start)));
                // Only the To and Cc lines are removed; Subject, the blank line and the body
                // remain.
                Assert.Equal("Subject: s\r\n\r\nhello", text);

                // Once the stored reply info has expired, the client gets fresh info from the
                // server through GetWebReplyInfo.
                info.ReplyInfo.ExpirationUtc = DateTime.UtcNow.AddHours(-1);
                sc.GetWebReplyUrl("label", info, body, true);
                Assert.Equal(new[] { "GetWebReplyInfo" }, server.Operations);
            }
        }
    }
}
