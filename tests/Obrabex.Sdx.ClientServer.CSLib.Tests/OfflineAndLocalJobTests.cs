/*
 * These tests cover offline media access, the policy cache, part-wise hashing for upload, group
 * expansion with a stale cache, and answer normalization. offlineData builds offline information
 * for the shared media id s_mid, with a restriction "NoPrint=1" and an optional expiry, and
 * serializes it with the given key. The offline tests then rebuild it from that id and data and
 * open it with AccessOffline.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Obrabex.Common.Crypto;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.ClientServer.CSLib.Extensions;
using Obrabex.Sdx.ClientServer.CommonData.Search;
using Obrabex.Sdx.ClientServer.CSLib.Rbp;
using Obrabex.Sdx.Rbp.Client.Models;
using Xunit;

namespace Obrabex.Sdx.ClientServer.CSLib.Tests
{
    public class OfflineAndLocalJobTests
    {
        private static readonly MediaId s_mid = new MediaId { MediaGuid = Guid.NewGuid(), ServerName = "switch.example" };

        /// <summary>
        /// notAfter null gives media without an expiry; a past time makes AccessOffline refuse it
        /// as expired.
        /// </summary>
        private static byte[] offlineData(Secret key, DateTime? notAfter)
        {
            var info = new MediaOfflineInformation(new UserAccountInfo { UserPrincipalName = "alice@example.com" }, new DEMOffline(), s_mid, key,
                new MediaProperties { Description = "d", NotAfterUtc = notAfter, RestrictionList = new[] { new Restriction("NoPrint=1") } });
            return info.GetOfflineData().ToArray(key);
        }

        [Fact]
        public void AccessOffline_WithTheKey_ReturnsKeyAndProperties()
        {
            using (var key = Secret.FromByteArray(new byte[] { 7, 9, 9, 9 }))
            {
                var offline = new MediaOfflineInformation(s_mid, offlineData(key, null));
                var info = offline.AccessOffline(key, null);
                Assert.False(offline.IsEmpty);
                // The key comes back as the same bytes that were used to seal the data.
                Assert.Equal(new byte[] { 7, 9, 9, 9 }, info.Key.Copy().Unprotect().ToArray());
                Assert.Equal(s_mid, info.Id);
                Assert.Equal("alice@example.com", offline.CreatorInfo.UserPrincipalName);
                // The text "NoPrint=1" is split at '=' into the Id "NoPrint" and the Value "1".
                Assert.Equal("NoPrint", info.RestrictionList.Single().Id);
                Assert.Equal("1", info.RestrictionList.Single().Value);
            }
        }

        [Fact]
        public void AccessOffline_Refusals_CarryTheReason()
        {
            using (var key = Secret.FromByteArray(new byte[] { 7, 1 }))
            {
                var expired = new MediaOfflineInformation(s_mid, offlineData(key, DateTime.UtcNow.AddDays(-1)));
                Assert.Equal(AccessDenialReason.MediumExpired, Assert.Throws<AccessDeniedException>(() => expired.AccessOffline(key, null)).Reason);
                // The wrong key is reported as an unknown user name or password, even on data that
                // is also expired.
                var wrong = Assert.Throws<AccessDeniedException>(() => expired.AccessOffline(Secret.FromString("guess"), null));
                Assert.True(wrong.IsSubCode(CPFaultSubCode.UnknownUsernameOrPassword));
                // Data built for s_mid, read back under a different media id, yields empty
                // information.
                Assert.True(new MediaOfflineInformation(new MediaId { MediaGuid = Guid.NewGuid() }, offlineData(key, null)).IsEmpty);
            }
        }

        [Fact]
        public void PolicyCache_UpdateThenFindAndDecode()
        {
            var cache = new PolicyCache();
            var policy = new EncodedPolicy { Id = "p1", PolicyType = "DEMPolicy", Data = new DEMPolicy { ClientType = "Full" }.Serialize() };
            // One new policy in the update makes Update report a change and makes its id active.
            var changed = cache.Update(new SynchronisationUpdate { NewPolicies = new[] { policy }, Version = new SynchronisationVersion() });
            Assert.True(changed);
            Assert.Equal(new[] { "p1" }, cache.GetActiveIds());
            Assert.Equal("Full", cache.FindAndDecode<DEMPolicy>().ClientType);
        }

        [Fact]
        public void CalculateHashesAndUploadParts_SplitsIntoMd5Parts()
        {
            var data = Enumerable.Range(0, 10).Select(i => (byte)i).ToArray();
            var contents = new MediaContents();
            // Ten bytes in parts of 4 give parts at offsets 0, 4 and 8 with sizes 4, 4 and 2. Each
            // part carries the MD5 of its own bytes, and the whole stream gets one hash per
            // requested algorithm, two here.
            var parts = contents.CalculateHashesAndUploadParts(new MemoryStream(data), DEMHashAlgorithms.Md5 | DEMHashAlgorithms.SHA256, 4, null);
            Assert.Equal(new long[] { 0, 4, 8 }, parts.Select(p => p.Offset));
            Assert.Equal(new long[] { 4, 4, 2 }, parts.Select(p => p.Size));
            using (var md5 = MD5.Create())
            {
                Assert.Equal(md5.ComputeHash(data, 8, 2), parts[2].Md5Value);
                Assert.Equal(md5.ComputeHash(data), contents.HashInfo.Single(h => h.Algorithm == DEMHashAlgorithms.Md5).Value);
            }
            Assert.Equal(4, contents.UploadPartSize);
            Assert.Equal(2, contents.HashInfo.Length);
        }

        [Fact]
        public void ExpansionContext_UnansweredGroupFallsBackToItsStaleCopy()
        {
            var policy = new DEMPolicy();
            policy.Rules.Add(new DEMRule { Rule = new Expression(Operator.And, new StringWildcardMatchClause(DEMRule.FieldRecipientAny, "{team}")), Action = DEMRuleAction.SetTag, SetTagText = "t" });
            IExpansionCache cache = new ExpansionCache();
            // The cached group entry is dated ten minutes in the past; the test expects its
            // members to still be used for "{team}".
            cache.Set("g:team", DateTime.UtcNow.AddMinutes(-10), new Recipient { Display = "team", Members = new[] { new Recipient { Email = "x@corp.example" } } });
            var sp = new DEMSelectionParameters();

            // The null argument leaves nothing else to supply the group's members, so only the
            // cached copy can answer.
            new ExpansionContext(new[] { new Recipient { Email = "x@corp.example" } }, policy, "me@corp.example", null, cache).Apply(sp);

            Assert.Equal(new[] { "x@corp.example" }, sp.GroupMembers["team"]);
        }

        [Theory]
        [InlineData("Ab c-1", AnswerNormalizations.IgnoreCase | AnswerNormalizations.IgnoreNonAlpha, "ABC1")]
        [InlineData(" a b ", AnswerNormalizations.IgnoreWhitespace, "ab")]
        [InlineData("a b", AnswerNormalizations.None, "a b")]
        public void NormalizeAnswer_AppliesTheNoteRules(string input, AnswerNormalizations rules, string expected)
        {
            // For example, "Ab c-1" with IgnoreCase and IgnoreNonAlpha gives "ABC1": the result is
            // upper-cased and the space and hyphen are removed, but the digit is kept.
            Assert.Equal(expected, input.NormalizeAnswer(rules));
        }
    }
}
