/*
 * Exercises DLP scoring and classification against in-memory text. A DEMPolicy's score rules and
 * length cap drive a ScoreCalculator built over a DocumentFormatExtractor. A
 * ClassificationEventHelper, built from an IClassificationConfig, creates the hashing engine,
 * stamps and banner styles. Each test builds its own policy objects, so no state is shared between
 * tests.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using Obrabex.Sdx.ClassificationCore;
using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CommonData.Eval;
using Obrabex.Sdx.DocumentFormat.Hashing;
using Xunit;

namespace Obrabex.Sdx.Dlp.Tests
{
    public class DlpTests
    {
        /// <summary>
        /// A settable IClassificationConfig, so each test supplies exactly the user, policies and
        /// clock it needs.
        /// </summary>
        private class Config : IClassificationConfig
        {
            public string UserPrincipalName { get; set; }
            public Guid? OrganizationId { get; set; }
            public ClassificationPolicy ClassificationPolicy { get; set; }
            public string ClassificationPolicyId { get; set; }
            public DEMPolicy DemPolicy { get; set; }
            public string UserAgent { get; set; }
            public DateTime Now { get; set; }
        }

        /// <summary>
        /// Returns a factory instead of a stream, so every consumer opens a fresh stream positioned
        /// at the start of the same UTF-8 bytes.
        /// </summary>
        private static Func<Stream> data(string text) => () => new MemoryStream(Encoding.UTF8.GetBytes(text));

        [Theory]
        [InlineData(0, 11)]  // no cap from the policy: the whole text is scored
        [InlineData(20, 1)]  // the cap stops extraction silently: the head is scored, no timeout
        public void PlainTextIsExtractedAndScoredThroughDemPolicy(long maxLength, int expected)
        {
            var classification = new ClassificationPolicy { Classifier = new ClassifierConfiguration() };
            var policy = new DEMPolicy();
            // The text has 46 characters and "classified" starts at index 36. With a cap of 20,
            // only "top secret report, t" reaches the rules, so "secret" scores 1. With 0, both
            // rules match and 1 + 10 gives 11.
            policy.ScoreOptions.MaxLength = maxLength;
            policy.ScoreRules.Add(new ScoreRule { Engine = "keywords", Value = "secret", OnMatch = "+1" });
            policy.ScoreRules.Add(new ScoreRule { Engine = "keywords", Value = "classified", OnMatch = "+10" });
            var extractor = new DocumentFormatExtractor(new MinHasherConfiguration(classification.Classifier?.HashingConfiguration));
            // The cast throws InvalidCastException if the policy hands back another
            // implementation, so the test also pins the concrete type.
            var calc = (ScoreCalculator)policy.CreateScoreCalculator(extractor);
            var text = "top secret report, then much later: classified";

            // The length passed is the character count, 46, which equals the UTF-8 byte count
            // because the text is ASCII.
            var r = calc.GetScore(1, "memo.txt", null, text.Length, data(text), ScoreCalculationOptions.NoOverride, CancellationToken.None);

            Assert.Equal(expected, r.Score);
            // Hitting the cap must not be reported as a timeout in either case, so the timeout
            // keyword must be absent.
            Assert.DoesNotContain(DEMEvaluationContext.TimeoutKeyword, r.Keywords);
        }

        [Fact]
        public void EngineFromPolicyMinHashesPlainText()
        {
            // L=16 in the hashing configuration matches the 16 MinHash values asserted below.
            var helper = new ClassificationEventHelper(new Config
            {
                ClassificationPolicy = new ClassificationPolicy { Classifier = new ClassifierConfiguration { HashingConfiguration = "S=3;L=16" } },
                DemPolicy = new DEMPolicy()
            });

            var r = helper.CreateEngine().GetHashingResult("a.txt", data("line one\nline two\n"), CancellationToken.None);

            // ContentLength counts the input characters, "line one\nline two\n" being 8 + 1 + 8 +
            // 1 = 18, newlines included.
            Assert.Equal(18, r.ContentLength);
            Assert.Equal(16, r.MinHash.Length);
            // Plain text carries no stamp, and the result reports that as an empty string rather
            // than null.
            Assert.Equal(string.Empty, r.Stamp);
            // Without a hashing configuration the extractor yields no result at all, so callers
            // must handle null.
            Assert.Null(new DocumentFormatExtractor(null).GetHashingResult("a.txt", data("x"), CancellationToken.None));
        }

        [Fact]
        public void StampsChainWithinOneSetupAndBannersComeFromPolicyText()
        {
            var dem = new DEMPolicy();
            // The TextId ends in the label Id L1, which makes this the entry the banner for the
            // label below is expected to come from. The [[name]] placeholders are filled from the
            // TemplateExpander.
            dem.Texts.Add(new DEMText { TextId = "@ClientExtraction/L1", DcHeaderStyle = "color:#f00", DcHeaderTemplate = "[[label]] by [[user]]" });
            var config = new Config
            {
                ClassificationPolicy = new ClassificationPolicy { Classifier = new ClassifierConfiguration { SetupId = Guid.NewGuid() } },
                DemPolicy = dem,
                UserPrincipalName = "u@example.org",
                Now = new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc)
            };
            var helper = new ClassificationEventHelper(config);
            var label = new SecurityLabel { Id = "L1", Name = "Secret", Sensitivity = 3 };

            var first = helper.CreateStamp(label, new[] { "t" });
            // Passing the earlier stamp links the new one to it: the new stamp's PreviousId is the
            // earlier stamp's Id.
            var second = helper.CreateStamp(label, previousStamp: first);
            // This policy sets no Classifier and so no SetupId. A stamp from it therefore does not
            // chain: it yields a null PreviousId below.
            var foreign = new ClassificationEventHelper(new Config { ClassificationPolicy = new ClassificationPolicy(), DemPolicy = dem }).CreateStamp(label);
            var banners = helper.CreateBannerStyles(label, new TemplateExpander { ["label"] = "SECRET", ["user"] = "Bob" });

            Assert.Equal(first.Id, second.PreviousId);
            Assert.Null(helper.CreateStamp(label, previousStamp: foreign).PreviousId);
            Assert.Equal("Secret", first.Details.ClassificationName);
            // The stamp time comes from the config's Now rather than the wall clock, which keeps
            // this equality exact.
            Assert.Equal(config.Now, first.TimeUtc);
            Assert.Equal("SECRET by Bob", banners.HeaderText);
            // The style text "color:#f00" is parsed into a Color property that holds only the
            // value.
            Assert.Equal("#f00", banners.HeaderStyle.Color);
            // A config without a ClassificationPolicy is rejected in the constructor, before any
            // stamp can be made.
            Assert.Throws<ApplicationException>(() => new ClassificationEventHelper(new Config { DemPolicy = dem }));
        }
    }
}
