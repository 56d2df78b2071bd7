/*
 * Checks DEMTextDetection.IsDemTextOnly, which decides from a message's plain text or HTML whether
 * the body holds only the mechanism's wrapper text or a reply or forward quoting it. It also
 * checks the helpers that pull the first package link out of text or HTML and that turn HTML into
 * plain text.
 */
using System.Collections.Generic;
using Xunit;

namespace Obrabex.Sdx.ClientServer.CommonData.Tests
{
    public class DemTextDetectionTests
    {
        /// <summary>
        /// The attachment name and subject are fixed; only Plain and Html vary per case.
        /// </summary>
        private sealed class Message : IDEMTextDetectionMessageInfo
        {
            public string Plain, Html;
            public IEnumerable<string> GetAttachmentFilenames() => new[] { "a.switch" };
            public string GetSubject() => "Secure message";
            public string GetPlainText() => Plain;
            public string GetHtml() => Html;
        }

        /// <summary>
        /// Wrapper text alone gives true, and the same text under a From/Sent/To header block gives
        /// false. In HTML, the style block and a comment holding "Sent:" are ignored, so the result
        /// is true. An "-----Original Message-----" separator gives false.
        /// </summary>
        [Theory]
        [InlineData("Open the package with Switch.", null, true)]
        [InlineData("FYI\r\n\r\nFrom: Ann <ann@x.example>\r\nSent: Monday\r\nTo: Bob\r\n\r\nOpen the package with Switch.", null, false)]
        [InlineData("", "<html><head><style>p{}</style></head><body><p>Open the package</p><!-- Sent: x --></body></html>", true)]
        [InlineData("", "<body><p>see below</p>-----Original Message-----<br>Open the package</body>", false)]
        public void IsDemTextOnly_FalseOnceAReplyOrForwardQuotesTheWrapper(string plain, string html, bool expected)
        {
            Assert.Equal(expected, DEMTextDetection.IsDemTextOnly(new Message { Plain = plain, Html = html }));
        }

        [Fact]
        public void FindCloudLink_FirstPackageLinkOfTheHtml()
        {
            var html = "<a href=\"https://x.example/help\">Help</a> <a href='https://x.example/lft/p1.switch'>Open</a> https://x.example/p2.switch";
            // With the HTML flag, the first anchor whose target is a .switch package wins,
            // skipping the help link and the later bare URL. Without the flag, a bare URL in text
            // is found. Text with no package link gives null.
            Assert.Equal("https://x.example/lft/p1.switch", WebAccessLinkHelper.FindCloudLink(html, true).AbsoluteUri);
            Assert.Equal("https://x.example/p2.switch", WebAccessLinkHelper.FindCloudLink("Open https://x.example/p2.switch", false).AbsoluteUri);
            Assert.Null(WebAccessLinkHelper.FindCloudLink("<a href=\"https://x.example/help\">Help</a>", true));
            // The head and its title are dropped and tags are stripped. The paragraph end becomes
            // CRLF, and &amp; is decoded.
            Assert.Equal("Open the package\r\nnow & then", DEMTextDetection.ConvertToPlainText("<head><title>t</title></head><p>Open the <b>package</b></p>now &amp; then"));
        }
    }
}
