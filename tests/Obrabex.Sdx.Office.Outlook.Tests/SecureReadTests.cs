/*
 * Tests the view model of a decrypted secure mail, which ReadMailTests' Preview builds from a
 * package holding HtmlBody. One test subscribes to the forward and reply events and checks what
 * they carry. The other checks the body the view model displays.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Obrabex.Sdx.Office.Outlook.SecureMail.ViewModels;
using Xunit;

// Secure reply, forward and display, on ReadMailTests' packages: the decrypted mail's files and inline images
// go to the new mail, and its body reaches the browser with no remote image.
public sealed partial class ReadMailTests
{
    /// <summary>
    /// The bytes the chart part must yield; the tests compare the extracted inline file and the
    /// displayed data URI with them.
    /// </summary>
    private static readonly byte[] Chart = { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 };

    /// <summary>An HTML body showing an inline chart and a remote image, with one more part it doesn't show.</summary>
    private const string HtmlBody = "From: Alice <alice@example.org>\r\nSubject: Q3\r\nMIME-Version: 1.0\r\n" +
        "Content-Type: multipart/related; boundary=\"b1\"\r\n\r\n" +
        "--b1\r\nContent-Type: text/html; charset=utf-8\r\n\r\n" +
        "<html><head></head><body><p>Q3</p><img src=\"cid:chart@q3\"><img src=\"http://127.0.0.1/q3/track.png\"></body></html>\r\n" +
        "--b1\r\nContent-Type: image/png; name=\"chart.png\"\r\nContent-Transfer-Encoding: base64\r\nContent-ID: <chart@q3>\r\n" +
        "Content-Disposition: inline; filename=\"chart.png\"\r\n\r\niVBORwECAw==\r\n" +
        "--b1\r\nContent-Type: image/png; name=\"unused.png\"\r\nContent-Transfer-Encoding: base64\r\nContent-ID: <unused@q3>\r\n\r\niVBORwECAw==\r\n" +
        "--b1--\r\n";

    [Fact]
    public async Task SecureForward_CarriesThePackagesFilesAndInlineImages_AndReplyItsInlineImages()
    {
        using (var viewModel = await Preview(SwitchMail("Confidential", "42", HtmlBody)))
        {
            OnForwardEventArgs forward = null;
            OnReplyEventArgs reply = null;
            // Each handler only stores its args, so the checks below need Forward and Reply to
            // raise their events before they return.
            viewModel.OnForward += args => forward = args;
            viewModel.OnReply += args => reply = args;
            viewModel.Forward();
            viewModel.Reply(true);

            var file = Assert.Single(forward.Attachments);
            Assert.Equal(("report.txt", "secret 42"), (Path.GetFileName(file), File.ReadAllText(file)));
            foreach (var args in new BaseReplyForwardEventargs[] { forward, reply })
            {
                // HtmlBody has two image parts, so Single shows that the part the HTML never
                // references is left out.
                var image = Assert.Single(args.InlineAttachments);
                Assert.Equal(("chart.png", "chart@q3"), (image.Name, image.ContentId));
                Assert.Equal(Chart, File.ReadAllBytes(image.File));
                // The new body keeps the cid reference, which matches the content id of the image
                // it carries.
                Assert.Contains("src=\"cid:chart@q3\"", args.Message);
            }
        }
    }

    [Fact]
    public async Task DecryptedMail_ReachesTheBrowserWithoutItsRemoteImage_AndWithItsInlineOne()
    {
        using (var viewModel = await Preview(SwitchMail("Confidential", "42", HtmlBody)))
        {
            // No part of the remote image's address is left in the displayed body.
            Assert.DoesNotContain("127.0.0.1", viewModel.Message.MessageBody);
            // The inline chart is embedded as a data URI made from Chart's bytes in base64.
            Assert.Contains("src=\"data:image/png;base64," + Convert.ToBase64String(Chart) + "\"", viewModel.Message.MessageBody);
        }
    }
}
