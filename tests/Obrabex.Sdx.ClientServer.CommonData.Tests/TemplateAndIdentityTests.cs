/*
 * Covers formatting and parsing helpers: TemplateExpander placeholder syntax and its HTML variant,
 * and a package download URL built from upload templates. It also covers client SSO configuration
 * URIs written and read back, and identity helpers for token strings, role sets, S3 error bodies,
 * XML durations and the client cookie.
 */
using System;
using System.Linq;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Xunit;

namespace Obrabex.Sdx.ClientServer.CommonData.Tests
{
    public class TemplateAndIdentityTests
    {
        [Fact]
        public void TemplateExpander_ExpandsDefaultsChoicesBlocksAndHtml()
        {
            var te = new TemplateExpander { ["name"] = "A&B", ["kind"] = "b" };

            // Keys are case-insensitive, and [[missing:x]] falls back to x. [[kind?a:1|b:2|0]]
            // picks by value: kind is b, so the result is 2.
            Assert.Equal("A&B, x, 2", te.Expand("[[NAME]], [[missing:x]], [[kind?a:1|b:2|0]]"));
            // A {{...}} block whose placeholder falls back to a #drop default is removed entirely,
            // while text outside the block is kept.
            Assert.Equal("kept", te.Expand("kept{{[[missing:#drop]]}}"));
            Assert.Equal("kept, A&B", te.Expand("kept{{[[missing:#drop]]}}, [[name]]"));
            // ExpandHtml encodes the value, turning & into &amp; and the newline into <br />.
            Assert.Equal("A&amp;B<br />", new TemplateExpander { ["v"] = "A&B\n" }.ExpandHtml("[[v]]"));
        }

        [Fact]
        public void UploadLocation_DownloadUrlFromTemplates()
        {
            var ex = new UploadTemplateExpander { SwitchId = "me@corp.example", MediaLabel = "Q3 report/v2", MediaId = Guid.Empty };
            var loc = new UploadLocation { DownloadUrlTemplate = "https://files.example/[[switchid]]/", PackageFilenameTemplate = "[[label]]-[[sguid]]-[[r8]].switch" };

            var url = ex.GetDownloadUrl(loc);

            // The label's space and slash become underscores, the empty Guid gives 16 zeros for
            // sguid, and r8 gives 8 hex digits. The switchid value goes in unchanged.
            Assert.Matches(@"^https://files\.example/me@corp\.example/Q3_report_v2-0000000000000000-[0-9a-f]{8}\.switch$", url);
            Assert.Equal(UploadProtocol.Ftpes, UploadLocation.GetProtocol(new Uri("ftps://h/")));
        }

        [Fact]
        public void SsoConfiguration_UriRoundTripAndNewModeNames()
        {
            var c = new ClientSsoConfiguration { Mode = ClientSsoMode.WsFed, LoginUri = new Uri("https://idp.example/ls?x=1"), AcsUri = new Uri("https://sp.example/acs"), UsePost = true, DisplayName = "A B" };

            var back = ClientSsoConfiguration.Parse(c.ToUri().AbsoluteUri);

            // A configuration written with mode WsFed reads back as WsFederation.
            Assert.Equal(ClientSsoMode.WsFederation, back.Mode);
            Assert.Equal(c.LoginUri, back.LoginUri);
            Assert.Equal(c.AcsUri, back.AcsUri);
            Assert.True(back.UsePost);
            Assert.Equal("A B", back.DisplayName);
            // A bare host name parses as ADFS, a Disabled configuration yields no URI, and an ftp
            // scheme is rejected.
            Assert.Equal(ClientSsoMode.ADFS, ClientSsoConfiguration.Parse("adfs.corp.example").Mode);
            Assert.Null(new ClientSsoConfiguration { Mode = ClientSsoMode.Disabled, LoginUri = c.LoginUri }.ToUri());
            Assert.Throws<NotSupportedException>(() => ClientSsoConfiguration.Parse("ftp://x/"));
        }

        [Fact]
        public void Identity_TokenRolesAddressesAndS3Errors()
        {
            // Only the user name, the issuing server and the compose right are checked from this
            // token.
            var t = TokenDetails.Parse("$token:me@corp.example:1D000000000000:Full/srv1:10.0.0.1:1C000000000000:d");
            Assert.Equal("me@corp.example", t.Username);
            Assert.Equal("srv1", t.IssuingServer);
            Assert.True(t.CanCompose);
            // A token string with too few fields throws.
            Assert.Throws<ArgumentOutOfRangeException>(() => TokenDetails.Parse("$token:x"));

            // Expand lists a role together with the roles it includes. Optimize drops roles that
            // another role in the set already includes.
            Assert.Equal(new[] { Role.Creator, Role.User }, Role.Expand(Role.Creator));
            Assert.Equal(new[] { Role.Admin }, Role.Optimize(new[] { Role.Admin, Role.PowerUser, Role.User }));


            // TryParse reads Code and Message from an S3 <Error> body and gives null for any other
            // root element.
            var err = S3Exception.TryParse(System.Text.Encoding.UTF8.GetBytes("<Error><Code>NoSuchKey</Code><Message>gone</Message></Error>"));
            Assert.Equal("NoSuchKey", err.S3Error.Code);
            Assert.Equal("gone", err.Message);
            Assert.Null(S3Exception.TryParse(System.Text.Encoding.UTF8.GetBytes("<Other/>")));
            // "PT5M" is an ISO 8601 duration of five minutes.
            Assert.Equal(TimeSpan.FromMinutes(5), XmlTimeSpan.Parse("PT5M"));

            var ci = ClientInfo.CreateCurrent();
            Assert.False(string.IsNullOrEmpty(ci.Cookie));
            // The cookie is the same across calls.
            Assert.Equal(ci.Cookie, ClientInfo.CreateCurrent().Cookie);
        }
    }
}
