/*
 * Tests for HtmlSanitizer and for turning a PolicyNote into an SdxPolicyNote. The inline cases pin
 * the exact sanitizer output for script schemes in links, event attributes, comments, script
 * elements, forms, image sources and CSS expressions under different options. The MIME test checks
 * how cid images are inlined and how plain text is wrapped. The policy-note test checks body
 * sanitizing, pattern validation and the salted hash in the accept string.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Obrabex.Libraries.Packages.HtmlSanitizer;
using Obrabex.Libraries.Packages.Internal;
using Obrabex.Libraries.Packages.Models;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Xunit;

namespace Obrabex.Libraries.Packages.Tests
{
    public class HtmlAndPolicyNoteTests
    {
        /// <summary>
        /// In order: the scheme word is removed and target _blank is added by default; a tab entity
        /// inside the scheme yields "#", and TargetTop sets _top; the event attribute, comment and
        /// script are dropped while align stays; a form becomes a div; http image sources are
        /// blanked while https ones stay unless RemoveRemoteImages is set; the style element is
        /// dropped; and "expression" is removed even when split by a CSS comment.
        /// </summary>
        [Theory]
        [InlineData("<a href=\"javascript:alert(1)\">x</a>", HtmlSanitizerOptions.None, "<a href=\":alert(1)\" target=\"_blank\">x</a>")]
        [InlineData("<a href=\"jav&#x09;ascript:x\">x</a>", HtmlSanitizerOptions.TargetTop, "<a href=\"#\" target=\"_top\">x</a>")]
        [InlineData("<p onclick=\"x()\" align=\"left\">a<!-- c --><script>b</script></p>", HtmlSanitizerOptions.None, "<p align=\"left\">a</p>")]
        [InlineData("<form action=\"x\"><b>f</b></form>", HtmlSanitizerOptions.None, "<div><b>f</b></div>")]
        [InlineData("<img src=\"http://example.com/t.png?u=1\"><img src=\"https://example.com/a.png\">", HtmlSanitizerOptions.None, "<img src=\"\"><img src=\"https://example.com/a.png\">")]
        [InlineData("<img src=\"https://example.com/a.png\">", HtmlSanitizerOptions.RemoveRemoteImages, "<img src=\"\">")]
        [InlineData("<style>p{}</style><div style=\"width:expression(alert(1))\">d</div>", HtmlSanitizerOptions.ScopedStyles, "<div style=\"width:(alert(1))\">d</div>")]
        [InlineData("<div style=\"width:ex/*a1*/pression(alert(1))\">d</div>", HtmlSanitizerOptions.None, "<div style=\"width:(alert(1))\">d</div>")]
        public void Sanitize_KeepsOnlyWhiteListedSafeMarkup(string html, HtmlSanitizerOptions options, string expected)
        {
            Assert.Equal(expected, new HtmlSanitizer.HtmlSanitizer().Sanitize(html, null, options));
        }

        [Fact]
        public void Sanitize_MimeStream_InlinesCidImagesAsDataUrls_AndPlainTextBecomesPre()
        {
            // The HTML part refers to cid:pic1, and the PNG part declares Content-ID <pic1> with a
            // base64 body.
            var mime = "MIME-Version: 1.0\r\nContent-Type: multipart/related; boundary=R\r\n\r\n--R\r\nContent-Type: text/html\r\n\r\n<p><img src=\"cid:pic1\"></p>\r\n" +
                       "--R\r\nContent-Type: image/png\r\nContent-ID: <pic1>\r\nContent-Transfer-Encoding: base64\r\n\r\nAQID\r\n--R--\r\n";
            var sanitizer = new HtmlSanitizer.HtmlSanitizer();

            // With both prefixes set to "data:", the referenced part becomes a data URL built from
            // its content type and base64 body.
            var html = sanitizer.Sanitize(new MemoryStream(Encoding.ASCII.GetBytes(mime)), "data:", "data:", HtmlSanitizerOptions.None, out _);
            Assert.Equal("<p><img src=\"data:image/png;base64,AQID\"></p>", html);

            // Input that is not MIME is treated as plain text, HTML-escaped and wrapped in a pre
            // element with class plaintext.
            var plain = sanitizer.Sanitize(new MemoryStream(Encoding.ASCII.GetBytes("a < b")), "data:", "data:", HtmlSanitizerOptions.None, out _);
            Assert.Contains("<pre class='plaintext'>a &lt; b", plain);
        }

        [Fact]
        public void PolicyNote_AnswerIsCheckedNormalizedAndSentAsSaltedHash()
        {
            // The body is a header block followed by HTML. The normalizations ignore case and drop
            // non-letters.
            var note = new PolicyNote { Id = "q1?", Question = "Code?", BodyHtml = "Content-Type: text/html\n\n<p>Agree</p><script>x()</script>", Normalizations = AnswerNormalizations.IgnoreCase | AnswerNormalizations.IgnoreNonAlpha }
                .ConvertToSdxPolicyNote();
            // The pattern accepts the answer "a-b c".
            note.ValidationPattern = @"^\w-\w \w$";
            note.Answer = "a-b c";

            Assert.Contains("Agree", note.BodyHtml);
            Assert.DoesNotContain("script", note.BodyHtml);
            Assert.True(note.IsAnswerAcceptable());
            // A note whose answer does not match its pattern is rejected.
            Assert.False(new SdxPolicyNote { ValidationPattern = @"^\d+$", Answer = "x" }.IsAnswerAcceptable());
            // With no answer set, the accept string is just the Id.
            Assert.Equal("plain", new SdxPolicyNote { Id = "plain" }.GetAcceptString());

            // The format is "id:base64salt|base64hash". Substring(4) skips the four characters of
            // "q1?:" to recover the salt.
            var accept = note.GetAcceptString();
            var salt = Convert.FromBase64String(accept.Substring(4, accept.IndexOf('|') - 4));
            using (var sha = SHA256.Create())
            {
                // The hash covers the UTF-8 id, then the salt, then the normalized answer.
                // Dropping non-letters from "a-b c" and uppercasing gives "ABC".
                var expected = sha.ComputeHash(Concat(Encoding.UTF8.GetBytes("q1?"), salt, Encoding.UTF8.GetBytes("ABC")));
                Assert.Equal("q1?:" + Convert.ToBase64String(salt) + "|" + Convert.ToBase64String(expected), accept);
            }
        }

        /// <summary>
        /// Joins the byte arrays in the order given.
        /// </summary>
        private static byte[] Concat(params byte[][] parts)
        {
            var ms = new MemoryStream();
            foreach (var p in parts) ms.Write(p, 0, p.Length);
            return ms.ToArray();
        }
    }
}
