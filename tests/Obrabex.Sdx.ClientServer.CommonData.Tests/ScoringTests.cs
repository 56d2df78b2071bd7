/*
 * Drives ScoreCalculator, which DEMPolicy.CreateScoreCalculator builds from the policy's
 * ScoreRules. It runs those rules in order over the extracted text and sums their OnMatch,
 * OnNotMatch and OnError actions into a score, keywords and per-category captures. The score
 * helper scores a string as a one-file stream. The first test instead hands the calculator to
 * GetActive, so that DEM rules can read the score, categories and keywords. A rule can change what
 * later rules see: a redactr rule rewrites the text, and a proximity rule narrows the rule right
 * after it to windows around a term.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CommonData.Search;
using Xunit;

namespace Obrabex.Sdx.ClientServer.CommonData.Tests
{
    public class ScoringTests
    {
        /// <summary>Test stand-in for the document extractor: the stream read as UTF-8 text.</summary>
        internal class TextExtraction : ITextExtraction
        {
            /// <summary>
            /// Reads the whole stream as UTF-8 text and also reports one Title metadata entry
            /// containing a card-like number.
            /// </summary>
            public ITextExtractionResult ExtractText(string filename, Func<Stream> dataProvider, ExtractTextOptions options, CancellationToken cancel)
            {
                using (var r = new StreamReader(dataProvider()))
                    return new Result { Text = r.ReadToEnd(), Metadata = new[] { new KeyValuePair<string, string>("Title", "card 4111 1111 1111 1111") } };
            }
            public bool IsSupported(string filename) => true;
            private class Result : ITextExtractionResult
            {
                public string Text { get; set; }
                public KeyValuePair<string, string>[] Metadata { get; set; }
            }
        }

        /// <summary>
        /// Scores the text as file 1 named a.txt, with the text length as its size and a fresh
        /// stream on each call of the factory.
        /// </summary>
        private static ScoreResult score(DEMPolicy p, string text) =>
            ((ScoreCalculator)p.CreateScoreCalculator(new TextExtraction())).GetScore(1, "a.txt", null, text.Length, () => new MemoryStream(Encoding.UTF8.GetBytes(text)), ScoreCalculationOptions.NoOverride, CancellationToken.None);

        [Fact]
        public void MessageBodyIsScoredAndRulesSeeScoreCategoriesAndKeywords()
        {
            var policy = DemSelectionTests.Policy();
            policy.Rules.Clear();
            // In action strings, +50 adds to the score and +pci records the keyword pci.
            // check=Luhn drops matches that fail the Luhn test.
            policy.ScoreRules.Add(new ScoreRule { Engine = "regex", Value = @"\b\d{4}( ?\d{4}){3}\b", Hint = "check=Luhn", Category = "pan", OnMatch = "+50;+pci" });
            // "Secret" in the body matches the keyword list, adding 10 to the 50 the card rule
            // gave, for a score of 60.
            policy.ScoreRules.Add(new ScoreRule { Engine = "keywords", Value = "confidential, secret", OnMatch = "+10", ScoreRange = "50..", OnNotMatch = "-pci" });
            policy.Rules.Add(new DEMRule { Rule = new Expression(Operator.And, new IntRangeClause(DEMRule.FieldFileScoreMax, 60, 100)), Action = DEMRuleAction.SetTag, SetTagText = "dlp" });
            // The category expression "pan&!other" holds because pan was hit and other was not.
            // This rule only sets a message, so it adds no tag.
            policy.Rules.Add(new DEMRule { Rule = new Expression(Operator.And, new IntMatchClause(DEMRule.FieldFileAnyCategoriesPrefix + "pan&!other", 1)), Action = DEMRuleAction.SetMessage, MessageText = "cards: <<pan>>", Categories = "pan" });
            policy.Rules.Add(new DEMRule { Rule = new Expression(Operator.And, new StringMatchClause(DEMRule.FieldKeywordAny, "pci")), Action = DEMRuleAction.SetTag, SetTagText = "kw" });

            var info = policy.GetActive(new DEMSelectionParameters
            {
                EmailBody = "Secret: cards 4111 1111 1111 1111 and 1234 5678 9012 3456",
                ScoreCalculator = policy.CreateScoreCalculator(new TextExtraction()),
            });

            // Trace: 4111 1111 1111 1111 passes Luhn and 1234 5678 9012 3456 fails, giving +50
            // once; the keyword adds +10, so 60 lies in 60..100 and gives dlp. The pci keyword
            // then gives kw.
            Assert.Equal(new[] { "dlp", "kw" }, info.Tags);
            Assert.Equal("4111 1111 1111 1111", info.CapturedMatches.Single().Matches["pan"].Single());
        }

        [Fact]
        public void RedactionAndProximityChangeWhatLaterRulesSee()
        {
            var policy = new DEMPolicy();
            // The redactr rule runs first, so "Project Apollo" becomes "[x]". The Apollo rule
            // below then finds nothing and applies its OnNotMatch of +100.
            policy.ScoreRules.Add(new ScoreRule { Engine = "redactr", Value = "Project \\w+", Hint = "replace=[x]" });
            policy.ScoreRules.Add(new ScoreRule { Engine = "regex", Value = "Apollo", OnMatch = "+1", OnNotMatch = "+100" });
            // The window starts 6 characters before "salary" begins and ends 6 before it ends. In
            // "[x] budget 10, the 2000 salary of Bob" that covers indexes 18 to 24, " 2000 ", and
            // the next rule sees only that window.
            policy.ScoreRules.Add(new ScoreRule { Engine = "proximity", Value = "salary", Hint = "start=-6&end=-6" });
            policy.ScoreRules.Add(new ScoreRule { Engine = "regex", Value = "\\d+", Category = "near", OnMatch = "+5" });

            var r = score(policy, "Project Apollo budget 10, the 2000 salary of Bob");

            // 100 comes from the missed Apollo and 5 from the one number in the window; the 10
            // lies outside it.
            Assert.Equal(105, r.Score);
            Assert.Equal(new[] { "2000" }, r.Captures["near"]);
        }

        [Fact]
        public void ProximityRegionPastTheTextEndIsEmpty()
        {
            var policy = new DEMPolicy();
            // Each window runs from 1 after "salary" starts to 9 after it ends, so the first
            // covers "alary is 2000 ". The second starts inside the 21-character text but would
            // end past it. The expected score of 1 shows that the second window counts as empty
            // and does not trigger OnError.
            policy.ScoreRules.Add(new ScoreRule { Engine = "proximity", Value = "salary", Hint = "start=1&end=9" });
            policy.ScoreRules.Add(new ScoreRule { Engine = "regex", Value = "\\d+", Category = "near", OnMatch = "+1", OnError = "+100" });

            var r = score(policy, "salary is 2000 salary");
            Assert.Equal(1, r.Score);
            Assert.Equal(new[] { "2000" }, r.Captures["near"]);
        }

        [Fact]
        public void OverlappingProximityRegionsAreAllRedacted()
        {
            var policy = new DEMPolicy();
            // The windows reach 8 characters on each side of both "salary" matches and overlap.
            // Their union runs from the first "2" through the "9", so the redactr rule replaces
            // every number inside it. The "left" regex is not right after the proximity rule, so
            // it sees the whole text: it finds the "1" at each end and the "0", and lists "1"
            // once.
            policy.ScoreRules.Add(new ScoreRule { Engine = "proximity", Value = "salary", Hint = "start=-8&end=8" });
            policy.ScoreRules.Add(new ScoreRule { Engine = "redactr", Value = "\\d+", Hint = "replace=#", OnError = "+100" });
            policy.ScoreRules.Add(new ScoreRule { Engine = "regex", Value = "\\d+", Category = "left" });

            var r = score(policy, "1 2 3 44 salary 55 66 salary 77 88 9 0 1");
            // Neither the redaction nor the capturing regex adds score, and OnError did not fire.
            Assert.Equal(0, r.Score);
            Assert.Equal(new[] { "1", "0" }, r.Captures["left"]);
        }

        [Fact]
        public void RegexCheckRejectsInvalidMatchesWithoutCapture()
        {
            var policy = new DEMPolicy();
            policy.ScoreRules.Add(new ScoreRule { Engine = "regex", Value = @"\b\d{4}( ?\d{4}){3}\b", Hint = "check=Luhn", OnMatch = "+50" });

            Assert.Equal(0, score(policy, "card 1234 5678 9012 3456").Score);
            Assert.Equal(50, score(policy, "card 4111 1111 1111 1111").Score);
        }

        [Fact]
        public void EngineErrorsRunOnError_AndCriticalReferenceFailureThrows()
        {
            var policy = new DEMPolicy();
            // An unknown engine, an invalid regex and an unreachable include each fail and run
            // their own OnError: 7 + 1 + 2 = 10, and "err" is recorded as a keyword.
            policy.ScoreRules.Add(new ScoreRule { Engine = "nosuch", OnError = "+7;err" });
            policy.ScoreRules.Add(new ScoreRule { Engine = "regex", Value = "(", OnError = "+1" });
            policy.ScoreRules.Add(new ScoreRule { Engine = "include", Value = "ftp://127.0.0.1/x.xml", OnError = "+2" });

            var r = score(policy, "text");
            Assert.Equal(10, r.Score);
            Assert.Contains("err", r.Keywords);

            var calc = (ScoreCalculator)policy.CreateScoreCalculator(new TextExtraction());
            // With ReferenceDownloadCritical, the include failure throws
            // ReferenceDownloadFailedException instead of going to OnError.
            Assert.Throws<ReferenceDownloadFailedException>(() => calc.GetScore(2, "b.txt", null, 1, () => new MemoryStream(new byte[1]), ScoreCalculationOptions.ReferenceDownloadCritical, CancellationToken.None));
        }

        [Theory]
        [InlineData("4111111111111111", true)]
        [InlineData("4111111111111112", false)]
        public void LuhnCheck(string number, bool ok) => Assert.Equal(ok, Obrabex.Sdx.ClientServer.CommonData.Engines.TextCondition.LuhnCheck(number));
    }
}
