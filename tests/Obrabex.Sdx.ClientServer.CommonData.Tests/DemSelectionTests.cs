/*
 * Exercises DEMPolicy.GetActive, which runs a policy's rules over the selection parameters of one
 * outgoing message. It returns the mechanism list with per-mechanism Enabled flags and the
 * selected item, plus the tags, messages, recipients and captures that the matching rules
 * produced. Policy() builds the shared fixture; most tests then clear its Rules and add their own.
 * Post rules run separately through ExecutePostRules after GetActive and read the tags it set. A
 * score calculator created from the same policy supplies the score, category and captured-name
 * values that rule clauses can test.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CommonData.Search;
using Xunit;

namespace Obrabex.Sdx.ClientServer.CommonData.Tests
{
    public class DemSelectionTests
    {
        /// <summary>
        /// The fixture has three mechanisms in a fixed order: att, plain and cd. It has one rule
        /// that disables only the plain-text mechanism when the subject contains "secret" and the
        /// recipient clause holds. It also has one post rule that labels anything tagged
        /// class=high.
        /// </summary>
        internal static DEMPolicy Policy()
        {
            var p = new DEMPolicy();
            p.Mechanisms.Add(new DataExchangeMechanism { Id = "att", Name = "Attachment", Type = DEMType.EmailAttachment });
            p.Mechanisms.Add(new DataExchangeMechanism { Id = "plain", Name = "Plain", Type = DEMType.EmailPlainText });
            p.Mechanisms.Add(new DataExchangeMechanism { Id = "cd", Name = "CD", Type = DEMType.EncryptedCD });
            p.Rules.Add(new DEMRule
            {
                Id = "secret",
                Rule = new Expression(Operator.And,
                    new StringWildcardMatchClause("Subject", "*secret*"),
                    new StringWildcardMatchClause(DEMRule.FieldRecipientAnyOut + ":ext", "*@corp.example")),
                Action = DEMRuleAction.Disable | DEMRuleAction.SetTag | DEMRuleAction.SetMessage | DEMRuleAction.AddRecipients,
                TypeMatch = DEMType.EmailPlainText,
                SetTagText = "class=[[level]]",
                MessageText = "Outside: <<ext>>",
                Categories = "ext",
                RecipientAddresses = "audit@corp.example; audit@corp.example",
            });
            // GetActive does not apply post rules; the label appears only after ExecutePostRules
            // runs on its result.
            p.PostRules.Add(new DEMRule { Rule = new Expression(Operator.And, new StringMatchClause("TagAny", "class=high")), Action = DEMRuleAction.SetLabel, SecurityLabelId = "L-HIGH" });
            return p;
        }

        [Fact]
        public void GetActive_AppliesRulesAndSelectsMostSecureEnabledMechanism()
        {
            var policy = Policy();
            // TemplateExpander entries fill [[...]] placeholders, so SetTagText class=[[level]]
            // becomes class=high.
            var te = new TemplateExpander { ["level"] = "high" };
            var info = policy.GetActive(new DEMSelectionParameters
            {
                Subject = "Top SECRET plan",
                From = "me@corp.example",
                Recipients = new[] { "a@corp.example", "b@other.example" },
                TemplateExpander = te,
            });

            Assert.Equal(new[] { true, false, false }, info.Select(x => x.Enabled));   // CD needs AllOptical
            // Plain is disabled by the rule and cd lacks AllOptical, so att, the only enabled
            // mechanism, is selected.
            Assert.Equal("att", info.SelectedItem.Mechanism.Id);
            Assert.Equal(new[] { "class=high" }, info.Tags);
            Assert.Equal(new[] { "audit@corp.example" }, info.AddRecipients);
            Assert.Equal("b@other.example", info.CapturedMatches.Single().Matches["ext"].Single());
            Assert.Null(info.StopRuleId);
            Assert.Equal(DEMType.EmailPlainText, policy.Mechanisms[1].Type);   // the policy itself is untouched

            policy.ExecutePostRules(info);
            Assert.Equal("L-HIGH", info.SecurityLabelId);
        }

        [Fact]
        public void GetActive_RuleWithoutTypeFilterAppliesToEveryMechanism()
        {
            var policy = Policy();
            policy.Rules.Clear();
            // IdPattern is matched against mechanism Ids: "^p" hides plain, leaving att and cd in
            // the result list.
            policy.Rules.Add(new DEMRule { Action = DEMRuleAction.Hide, IdPattern = "^p" });
            // Stop ends rule processing here, so the next Disable rule never runs, although it has
            // no type or id filter and would reach every mechanism. Since this rule has no Id,
            // StopRuleId names it "#2", its 1-based position.
            policy.Rules.Add(new DEMRule { Action = DEMRuleAction.Select | DEMRuleAction.SkipWizard | DEMRuleAction.Stop, IdPattern = "att" });
            policy.Rules.Add(new DEMRule { Action = DEMRuleAction.Disable });

            // AllOptical keeps the cd mechanism enabled, unlike in the first test.
            var info = policy.GetActive(new DEMSelectionParameters { EnvironmentFlags = EnvironmentFlags.AllOptical });

            Assert.Equal(new[] { "att", "cd" }, info.Select(x => x.Mechanism.Id));
            Assert.True(info.SkipWizard);
            Assert.Equal("#2", info.StopRuleId);
            Assert.True(info.All(x => x.Enabled));
        }

        [Theory]
        [InlineData(new[] { "x@corp.example", "y@corp.example" }, true)]
        [InlineData(new[] { "x@corp.example", "y@other.example" }, false)]
        [InlineData(new string[0], false)]
        public void RecipientAll_NeedsEveryRecipientToMatch(string[] recipients, bool expected)
        {
            var policy = Policy();
            policy.Rules.Clear();
            // FieldRecipientAll holds only when every recipient fits the pattern. The
            // empty-recipients case expects false, so an empty list does not count as all
            // matching.
            policy.Rules.Add(new DEMRule { Rule = new Expression(Operator.And, new StringWildcardMatchClause(DEMRule.FieldRecipientAll, "*@corp.example")), Action = DEMRuleAction.SetTag, SetTagText = "internal" });

            var info = policy.GetActive(new DEMSelectionParameters { Recipients = recipients });

            Assert.Equal(expected, info.Tags.Contains("internal"));
        }

        [Fact]
        public void RecipientClauses_ExpandGroupsAndCaptureNamesAndKeepMatches()
        {
            var policy = Policy();
            policy.Rules.Clear();
            // These score rules record body matches under categories a and b, which the third DEM
            // rule below refers to as <<a>> and <<b>>.
            policy.ScoreRules.Add(new ScoreRule { Engine = "regex", Value = @"\w+@corp\.example", Category = "a" });
            policy.ScoreRules.Add(new ScoreRule { Engine = "regex", Value = @"\w+@other\.example", Category = "b" });
            // With GroupMembers given, "{team}" stands for the members of group team. Both
            // recipients are members, so every recipient matches, and both are captured under
            // team.
            policy.Rules.Add(new DEMRule { Rule = new Expression(Operator.And, new StringMatchClause(DEMRule.FieldRecipientAll + ":team", "{team}")), Action = DEMRuleAction.SetTag | DEMRuleAction.SetMessage, SetTagText = "team", MessageText = "Team: <<team>>", Categories = "team" });
            // The file score comes from the ScoreCalculator passed below, and the 0..100 range is
            // expected to match, giving the "scored" tag.
            policy.Rules.Add(new DEMRule { Rule = new Expression(Operator.And, new IntRangeClause(DEMRule.FieldFileScoreMax, 0, 100)), Action = DEMRuleAction.SetTag, SetTagText = "scored" });
            policy.Rules.Add(new DEMRule { Rule = new Expression(Operator.And, new StringWildcardMatchClause(DEMRule.FieldRecipientAll, "<<a>>;<<b>>")), Action = DEMRuleAction.SetTag, SetTagText = "named" });

            var info = policy.GetActive(new DEMSelectionParameters
            {
                EmailBody = "write to x@corp.example or y@other.example",
                Recipients = new[] { "x@corp.example", "y@other.example" },
                GroupMembers = new Dictionary<string, string[]> { ["team"] = new[] { "x@corp.example", "y@other.example" } },
                ScoreCalculator = policy.CreateScoreCalculator(new ScoringTests.TextExtraction()),
            });

            // Tags come out in rule order.
            Assert.Equal(new[] { "team", "scored", "named" }, info.Tags);
            // Only the rule with Categories set yields a CapturedMatches entry. The test sorts the
            // captured values, so their order is not relied on.
            Assert.Equal(new[] { "x@corp.example", "y@other.example" }, info.CapturedMatches.Single().Matches["team"].OrderBy(x => x));
        }

        [Fact]
        public void RequestTag_ParsesTextAndLuceneConditionSeesTags()
        {
            var policy = Policy();
            policy.Rules.Clear();
            // A rule with no condition always applies. "@Proj A" yields two tags: the space
            // becomes an underscore, giving "@Proj_A", and a copy without the leading @ is added.
            policy.Rules.Add(new DEMRule { Action = DEMRuleAction.SetTag, SetTagText = "@Proj A" });
            // The Lucene clause runs over the tags already set, and the lower-case "tag:proj_a"
            // finds Proj_A once. RequestTagText splits on | and a newline: "Reason=none" gives the
            // tag name and default answer, followed by the title "Why?", the question "Explain"
            // and the hint "a hint". The last field is not asserted.
            policy.Rules.Add(new DEMRule
            {
                Rule = new Expression(Operator.And, new IntMatchClause(DEMRule.FieldLuceneIPrefix + "tag:proj_a", 1)),
                Action = DEMRuleAction.RequestTag | DEMRuleAction.Stop,
                RequestTagText = "Reason=none|Why?\nExplain|a hint|^\\w+$",
            });

            var info = policy.GetActive(new DEMSelectionParameters());

            Assert.Equal(new[] { "@Proj_A", "Proj_A" }, info.Tags);
            Assert.Equal("Reason", info.RequestTag.TagName);
            Assert.Equal("none", info.RequestTag.DefaultAnswer);
            Assert.Equal("Why?", info.RequestTag.Title);
            Assert.Equal("Explain", info.RequestTag.Question);
            Assert.Equal("a hint", info.RequestTag.Hint);
        }
    }
}
