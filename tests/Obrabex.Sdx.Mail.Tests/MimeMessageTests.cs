/*
 * Tests the MIME layer end to end. A nested multipart sample is parsed into views, attachments and
 * an embedded message, written out and reparsed, and builder output is checked the same way. Other
 * tests cover strict versus lenient parsing, header edits, sender unwrapping, structured header
 * fields, and address parsing, comparison and encoding.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Obrabex.Sdx.Mail;
using Obrabex.Sdx.Mail.Extensions;
using Obrabex.Sdx.Mail.Headers;
using Obrabex.Sdx.Mail.Parts;
using Xunit;

public class MimeMessageTests
{
    /// <summary>
    /// Mixed holds a related part, then a PDF attachment, then an embedded message. The related
    /// part holds an alternative with text and HTML, then an inline PNG with a Content-ID. The
    /// Subject joins an encoded word to plain text, and the DKIM-Signature header is removed later.
    /// </summary>
    const string Sample =
        "From: \"Doe, John\" <john@example.com>\r\nTo: a@example.com, B <b@example.com>\r\nCc: c@example.com\r\n" +
        "Subject: =?utf-8?B?SMOpbGxv?= world\r\nDate: Tue, 1 Jul 2003 10:52:37 +0200\r\nDKIM-Signature: v=1; a=rsa-sha256\r\n" +
        "MIME-Version: 1.0\r\nContent-Type: multipart/mixed; boundary=\"outer\"\r\n\r\npreamble\r\n" +
        "--outer\r\nContent-Type: multipart/related; boundary=rel\r\n\r\n" +
        "--rel\r\nContent-Type: multipart/alternative; boundary=alt\r\n\r\n" +
        "--alt\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Transfer-Encoding: quoted-printable\r\n\r\nH=C3=A9llo =\r\nplain\r\n" +
        "--alt\r\nContent-Type: text/html; charset=utf-8\r\nContent-Transfer-Encoding: base64\r\n\r\nPGI+aHRtbDwvYj4=\r\n--alt--\r\n" +
        "--rel\r\nContent-Type: image/png\r\nContent-ID: <img1@x>\r\nContent-Transfer-Encoding: base64\r\n\r\nAQID\r\n--rel--\r\n" +
        "--outer\r\nContent-Type: application/pdf; name=doc.pdf\r\nContent-Disposition: attachment; filename=\"doc.pdf\"\r\nContent-Transfer-Encoding: base64\r\n\r\nBAUG\r\n" +
        "--outer\r\nContent-Type: message/rfc822\r\n\r\nSubject: inner\r\nContent-Type: text/plain\r\n\r\ninner body\r\n" +
        "--outer--\r\n";

    /// <summary>
    /// The text is encoded as UTF-8, so non-ASCII characters in a sample reach the parser as UTF-8
    /// bytes.
    /// </summary>
    static MimeMessage Parse(string text) => new MimeMessage(new MemoryStream(Encoding.UTF8.GetBytes(text)), true, true);

    static byte[] Bytes(MimeMessage m)
    {
        var ms = new MemoryStream();
        m.Write(ms);
        return ms.ToArray();
    }

    /// <summary>
    /// Reads an attachment's content once its transfer encoding is undone, as the byte assertions
    /// below expect.
    /// </summary>
    static byte[] Data(MimeAttachmentPart a) => StreamHelper.ReadAllBytes(a.CreateContentStreamReader());

    [Fact]
    public void ParsesViewsAttachmentsAndNestedMessage_AndWritesItBack()
    {
        using (var m = Parse(Sample))
        {
            // A quoted-printable line ending in = is a soft break, so the two body lines join into
            // one.
            Assert.Equal("Héllo plain", m.PlainTextView.Content);
            Assert.Equal("<b>html</b>", m.HtmlView.Content);
            // The encoded word is decoded, and the plain " world" after it is kept together with
            // its space.
            Assert.Equal("Héllo world", m.Subject);
            Assert.Equal("Doe, John", m.From.DisplayName);
            Assert.Equal(new[] { "a@example.com", "b@example.com" }, m.To.Select(x => x.Address));
            Assert.Equal(new DateTimeOffset(2003, 7, 1, 10, 52, 37, TimeSpan.FromHours(2)), m.Header.DateTimeOffset);
            // The three attachments are the inline image, the PDF and the embedded message; the
            // text and HTML views are not counted.
            Assert.Equal(3, m.Attachments.Length);
            var inline = Assert.Single(m.GetInlineAttachments());
            Assert.Equal(new byte[] { 1, 2, 3 }, Data(inline));
            var pdf = m.Attachments.Single(a => a.Name == "doc.pdf");
            Assert.Equal(new byte[] { 4, 5, 6 }, Data(pdf));
            var inner = Assert.IsType<MimeMessageAttachmentPart>(m.Attachments.Last());
            Assert.Equal("inner", inner.Message.Subject);
            Assert.Equal("inner body", inner.Message.PlainTextView.Content);

            // The second write is compared with the first rather than with Sample, so only output
            // that has already been written once must be byte-stable.
            var written = Bytes(m);
            using (var again = new MimeMessage(new MemoryStream(written), true, true))
            {
                Assert.Equal(written, Bytes(again));
                Assert.Equal("<b>html</b>", again.HtmlView.Content);
                Assert.Equal(new byte[] { 4, 5, 6 }, Data(again.Attachments.Single(a => a.Name == "doc.pdf")));
            }
        }
    }

    [Fact]
    public void BuilderOutputParsesBackWithInlineAndNormalAttachments()
    {
        var b = new MimeContentBuilder();
        // The HTML refers to cid:i1, and the image with ContentId i1 goes into InlineAttachments,
        // so it must come back as inline.
        b.Views.Add(MimePart.CreateView(MimeViewType.Html, "<img src=\"cid:i1\">ü"));
        var img = MimePart.CreateAttachment(new ContentTypeHeader("image/png"), new ContentDispositionHeader(ContentDispositionType.Attachment) { FileName = "i.png" }, new MemoryStream(new byte[] { 9 }));
        img.ContentId = "i1";
        b.InlineAttachments.Add(img);
        b.Attachments.Add(MimePart.CreateAttachment(new ContentTypeHeader("application/zip"), new ContentDispositionHeader(ContentDispositionType.Attachment) { FileName = "a b.zip" }, new MemoryStream(new byte[] { 7, 8 })));
        // The built message is written, decoded as UTF-8 and parsed again. The ü and the space in
        // "a b.zip" must survive both header and body encoding.
        var m = Parse(Encoding.UTF8.GetString(Bytes(new MimeMessage(b.Create()))));
        Assert.Equal("<img src=\"cid:i1\">ü", m.HtmlView.Content);
        Assert.Equal("i.png", Assert.Single(m.GetInlineAttachments()).Name);
        Assert.Equal("a b.zip", Assert.Single(m.GetExternalAttachments()).Name);
    }

    [Fact]
    public void StrictParseRejectsTextWithoutHeader_LenientParseKeepsItAsBody()
    {
        var text = Encoding.UTF8.GetBytes("<html>no header</html>\r\n");
        // Strict parsing rejects text that has no header block.
        Assert.Throws<MimeParseException>(() => new MimeMessage(new MemoryStream(text), throwParsingError: true, throwDataError: false));
        // Lenient parsing keeps everything: there are no headers, and the whole input becomes the
        // plain-text view, trailing CRLF included.
        var m = new MimeMessage(new MemoryStream(text), true);
        Assert.Equal(0, m.Header.Count);
        Assert.Equal("<html>no header</html>\r\n", m.PlainTextView.Content);
    }

    [Fact]
    public void HeaderEdits()
    {
        var m = Parse(Sample);
        // RemoveRecipients returns what it removed. Only b goes, leaving a from To and c from Cc.
        var removed = m.RemoveRecipients(a => a.Address == "b@example.com");
        Assert.Equal("b@example.com", Assert.Single(removed).Address);
        Assert.Equal(new[] { "a@example.com", "c@example.com" }, m.Header.GetRecipients().Select(a => a.Address).OrderBy(x => x));
        // the second pass works on X-Receiver
        m.RemoveRecipients(a => a.Address == "a@example.com");
        Assert.Equal("c@example.com", Assert.Single(m.Header.GetRecipients()).Address);

        // The DKIM-Signature header must be gone after the recipient edits.
        m.RemoveDkimSignature();
        Assert.False(m.Header.Contains("DKIM-Signature"));

        // The clone carries the edited headers, and it must write the same bytes as the message it
        // came from.
        var clone = m.CloneInMemory();
        Assert.Equal("c@example.com", Assert.Single(clone.Header.GetRecipients()).Address);
        Assert.Equal(Bytes(m), Bytes(clone));

        // no Message-ID: a pseudo id from a hash of Date/Subject and sender, the same for the clone
        var id = m.GetSafeMessageId();
        // The id is "unknown@", then 32 lowercase hex digits, then ".gateway".
        Assert.Matches("^unknown@[0-9a-f]{32}\\.gateway$", id);
        Assert.Equal(id, clone.GetSafeMessageId());
        // Once a Message-ID is set it is returned as is, and it is written in angle brackets.
        m.Header.MessageId = "abc@x";
        Assert.Equal("abc@x", m.GetSafeMessageId());
        Assert.Contains("Message-ID: <abc@x>", Encoding.ASCII.GetString(Bytes(m)));
    }

    /// <summary>
    /// SRS0 yields the local part and domain carried inside it, and prvs= tags are stripped. An
    /// address matching the VERP pattern falls back to the From address. Anything else is returned
    /// unchanged.
    /// </summary>
    [Theory]
    [InlineData("SRS0=HHH=TT=example.org=user@srs.example.com", "user@example.org")]
    [InlineData("prvs=1234abcd=user@example.com", "user@example.com")]
    [InlineData("bounce-42@example.com", "john@example.com")]
    [InlineData("plain@other.com", "plain@other.com")]
    public void GetXSenderUnwrapsSrsPrvsAndVerp(string xSender, string expected)
    {
        var m = Parse("X-Sender: " + xSender + "\r\nFrom: John <john@example.com>\r\n\r\nbody\r\n");
        // The regex passed in is what marks an address as VERP; here it is any address starting
        // with bounce-.
        Assert.Equal(expected, m.GetXSender(new Regex("^bounce-")).Address);
    }

    [Fact]
    public void StructuredHeaderFieldsRoundTrip()
    {
        var h = new StructuredHeader(string.Empty);
        h.SetField("labelID", "L1");
        h.SetField("software", "outlook plugin/1.0");
        h.SetField("notbefore", new DateTime(2024, 1, 1, 10, 0, 0, DateTimeKind.Utc));
        // Values with spaces or slashes are quoted, a bare token stays unquoted, and dates use the
        // RFC 1123 form in GMT.
        Assert.Equal("labelID=L1; software=\"outlook plugin/1.0\"; notbefore=\"Mon, 01 Jan 2024 10:00:00 GMT\"", h.HeaderString());
        var content = h.ToString();
        // The first two characters and the last one of ToString's output are dropped, and the rest
        // is parsed back as the field list.
        var back = new StructuredHeader(string.Empty, content.Substring(2, content.Length - 3));
        // Field lookup ignores case, so SOFTWARE finds software.
        Assert.Equal("outlook plugin/1.0", back.GetField("SOFTWARE"));
        Assert.Equal(new DateTime(2024, 1, 1, 10, 0, 0, DateTimeKind.Utc), back.GetFieldAsDate("notbefore"));
        Assert.Null(back.GetField("missing"));
        back.SetField("sensitivity", (long?)3);
        // A nullable long stored with SetField reads back as a long, and a missing field reads as
        // null.
        Assert.Equal(3L, back.GetFieldAsLong("SENSITIVITY"));
        Assert.Null(back.GetFieldAsLong("missing"));
        // The encoding header tolerates a leading space and mixed case.
        Assert.Equal(ContentTransferEncoding.QuotedPrintable, new ContentTransferEncodingHeader(" Quoted-Printable").Encoding);
    }

    /// <summary>
    /// Each case passes only because of its option: with None, a parenthesised name and a null
    /// address are rejected, as the next test shows.
    /// </summary>
    [Theory]
    [InlineData("\"Doe, John\" <john@example.com>", MimeAddressParsingOptions.None, "john@example.com", "Doe, John")]
    [InlineData("jane@example.com (Jane Doe)", MimeAddressParsingOptions.PermitParentheses, "jane@example.com", "Jane Doe")]
    [InlineData("=?utf-8?Q?J=C3=B6rg?= <j@example.com>", MimeAddressParsingOptions.DecodeEncodedWords, "j@example.com", "Jörg")]
    [InlineData("<>", MimeAddressParsingOptions.AllowNullAddresses, null, null)]
    public void ParsesAddresses(string text, MimeAddressParsingOptions options, string address, string display)
    {
        var a = MimeAddress.Parse(text, options);
        Assert.Equal(address, a.Address);
        Assert.Equal(display, a.DisplayName);
    }

    /// <summary>
    /// With default options, the parser rejects a missing @, a parenthesised name, a list of two
    /// addresses, a null address and an unclosed angle bracket.
    /// </summary>
    [Theory]
    [InlineData("no address")]
    [InlineData("jane@example.com (Jane Doe)")]
    [InlineData("a@example.com, b@example.com")]
    [InlineData("<>")]
    [InlineData("Name <a@example.com")]
    public void RejectsInvalidAddresses(string text)
    {
        Assert.Throws<MimeParseException>(() => MimeAddress.Parse(text));
    }

    [Fact]
    public void ComparesAddresses()
    {
        var a = MimeAddress.Parse("A <User@Example.com>");
        var b = new MimeAddress("user@example.com");
        // Default equality tells the two apart, while the OrdinalIgnoreCase comparer accepts them
        // despite the display name and letter case.
        Assert.NotEqual(a, b);
        Assert.True(MimeAddressComparer.OrdinalIgnoreCase.Equals(a, b));
        // ToString quotes a display name containing a comma and leaves the ö as is. Encode turns a
        // non-ASCII name into a UTF-8 B encoded word.
        Assert.Equal("\"Jörg, X\" <j@example.com>", new MimeAddress("j@example.com", "Jörg, X").ToString());
        Assert.Equal("=?utf-8?B?SsO2cmc=?= <j@example.com>", new MimeAddress("j@example.com", "Jörg").Encode());
    }
}
