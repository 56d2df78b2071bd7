/*
 * Checks RbpHelper's pure functions on fixed inputs. These cover which errors end retrying, when
 * an opinion request needs expansion, how subjects are normalized, the form of each hash, how
 * recipient trees are flattened, and how bodies are redacted.
 */
using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Obrabex.Sdx.Rbp.Client;
using Obrabex.Sdx.Rbp.Client.Models;
using Xunit;

public class RbpHelperTests
{
    /// <summary>
    /// A 400 is fatal only when firstRetry is set. A 403, 426 or 422 is fatal even without it, and
    /// a 503 is not fatal even with it.
    /// </summary>
    [Theory]
    [InlineData(400, true, true)]
    [InlineData(400, false, false)]
    [InlineData(403, false, true)]
    [InlineData(426, false, true)]
    [InlineData(422, false, true)]
    [InlineData(503, true, false)]
    public void IsRbpFatal_DependsOnStatus(int status, bool firstRetry, bool fatal)
    {
        Assert.Equal(fatal, new RbpException((HttpStatusCode)status, "r").IsRbpFatal(firstRetry));
        // A TimeoutException counts as fatal even when firstRetry is false.
        Assert.True(new TimeoutException().IsRbpFatal(false));
    }

    [Fact]
    public void IsExpansionRequired_OnlyForMemberOfExpandOrExpandIds()
    {
        // The call is an extension method, so it runs on a null request and returns false.
        Assert.False(((GetOpinionRequest)null).IsExpansionRequired());
        Assert.False(new GetOpinionRequest { Recipients = new[] { new Recipient { Email = "a@x" } } }.IsExpansionRequired());
        Assert.True(new GetOpinionRequest { Recipients = new[] { new Recipient { ExpandId = "g" } } }.IsExpansionRequired());
        Assert.True(new GetOpinionRequest { MemberOf = new[] { new MemberOfRequest() } }.IsExpansionRequired());
    }

    /// <summary>
    /// With no pattern, the subject is only trimmed and lowercased. A plain pattern strips its
    /// matches: "RE: FW: Hello" gives "hello". A pattern with a "value" group gives the captured
    /// values joined together: "[T1] x [T2]" gives "t1t2".
    /// </summary>
    [Theory]
    [InlineData("  RE: Hello ", null, "re: hello")]
    [InlineData("RE: FW: Hello", @"^((re|fw):\s*)+", "hello")]
    [InlineData("[T1] x [T2]", @"\[(?<value>\w+)\]", "t1t2")]
    public void NormalizeSubject_AppliesPattern(string subject, string pattern, string expected) =>
        Assert.Equal(expected, RbpHelper.NormalizeSubject(subject, pattern));

    /// <summary>
    /// SHA-256 gives 32 bytes. Skipping 16 leaves the last 16, written as 32 lowercase hex
    /// characters.
    /// </summary>
    private static string Sha256Tail(string key)
    {
        using (var sha = SHA256.Create())
            return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(key)).Skip(16).Select(b => b.ToString("x2")));
    }

    [Fact]
    public void Hashes_AreTheTailOfSha256OverTheKey()
    {
        var info = new PutMessageInformation { From = "A@X", Sender = "B@X", Date = new DateTime(2024, 1, 1, 12, 0, 0) };
        // The hashed key is From and Sender lowercased, the date as yyyyMMddHHmmss, and the text,
        // joined by '|'.
        Assert.Equal(Sha256Tail("a@x|b@x|20240101120000|hello"), RbpHelper.CalculateMessageHash(info, "hello"));
        Assert.Equal(Sha256Tail("SUBJECT[[hello]]"), RbpHelper.CalculateSubjectHash("hello"));
    }

    [Fact]
    public void MatchToHash_IgnoresCaseAndSpace_KeepsValueForNotifyOnly()
    {
        // The hash of "Foo " with type "pii" equals the hash of "foo" with a null type. So the
        // value is trimmed and case-folded, and the type is not part of the hash.
        var hash = RbpHelper.MatchToHash("pii", "Foo ");
        Assert.Equal(hash, RbpHelper.MatchToHash(null, "foo"));
        Assert.Matches("^#[0-9a-f]{8}$", hash);
        // A "#@" type appends '@' and the original value, untrimmed, after the hash.
        Assert.Equal(hash + "@Foo ", RbpHelper.MatchToHash("#@pii", "Foo "));
        // A value that is only whitespace gives an empty string instead of a hash.
        Assert.Equal("", RbpHelper.MatchToHash("pii", " "));
    }

    [Fact]
    public void Flatten_ListsParentsBeforeMembers_WithoutMembers()
    {
        // The tree is g, with members a and c, where a has member b. A depth-first walk that lists
        // each parent before its members gives g, a, b, c.
        var group = new Recipient { Email = "g@x", Members = new[] { new Recipient { Email = "a@x", Members = new[] { new Recipient { Email = "b@x" } } }, new Recipient { Email = "c@x" } } };
        var flat = RbpHelper.Flatten(new[] { group }).ToList();
        Assert.Equal(new[] { "g@x", "a@x", "b@x", "c@x" }, flat.Select(r => r.Email));
        // Every flattened recipient has Members set to the shared MembersUnknown instance, so no
        // nested lists remain.
        Assert.All(flat, r => Assert.Same(Recipient.MembersUnknown, r.Members));
    }

    [Fact]
    public void RedactBody_RedactsACopy()
    {
        var pmi = new PutMessageInformation { Body = "hello", MessageId = "m" };
        var req = new GetOpinionRequest { Body = "hello", Subject = "s" };
        var redactedPmi = RbpHelper.RedactBody(pmi);
        var redactedReq = RbpHelper.RedactBody(req);
        // A 5-character body becomes "-#- (5 characters)" in the copy. Other fields are copied,
        // and the originals keep their bodies.
        Assert.Equal("-#- (5 characters)", redactedPmi.Body);
        Assert.Equal("m", redactedPmi.MessageId);
        Assert.Equal("-#- (5 characters)", redactedReq.Body);
        Assert.Equal("s", redactedReq.Subject);
        Assert.Equal("hello", pmi.Body);
        Assert.Equal("hello", req.Body);
    }
}
