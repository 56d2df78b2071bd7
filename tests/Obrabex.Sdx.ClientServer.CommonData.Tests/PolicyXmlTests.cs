/*
 * Round-trips client policy classes through Policy.Serialize and Policy.Deserialize and checks
 * what the XML keeps. The cases are DEM rules, mechanisms and their typed configuration, DEM type
 * aliases written under their wire names, reference documents without namespaces, event format
 * strings, threat-protection body lengths, classification labels and typed settings lookups. Most
 * assertions compare values after the round trip; where the wire form matters, they read element
 * names and text from the serialized XML. The assembly attribute makes every test class in the
 * assembly run one at a time.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CommonData.Search;
using Xunit;

// Mono 6.8 crashed (SIGSEGV) now and then when these classes started side by side: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Obrabex.Sdx.ClientServer.CommonData.Tests
{
    public class PolicyXmlTests
    {
        [Fact]
        public void DemPolicy_SerializeDeserialize_KeepsRulesMechanismsAndConfiguration()
        {
            var policy = DemSelectionTests.Policy();
            // The copy holds the added mechanism at index 3, and it must keep both its
            // configuration subclass and its flag.
            policy.Mechanisms.Add(new DataExchangeMechanism { Id = "up", Type = DEMType.ServerUpload, Configuration = new ServerUpload_DEMConfiguration { ConfirmUploadLocation = true } });

            var copy = Policy.Deserialize<DEMPolicy>(policy.Serialize());

            // For this class the wire type name is the class name itself.
            Assert.Equal("DEMPolicy", Policy.GetPolicyTypeFromType(typeof(DEMPolicy)));
            Assert.True(((ServerUpload_DEMConfiguration)copy.Mechanisms[3].Configuration).ConfirmUploadLocation);
            var rule = copy.Rules.Single();
            Assert.Equal(policy.Rules[0].Action, rule.Action);
            Assert.Equal(DEMType.EmailPlainText, rule.TypeMatch);
            // Comparing ToString output checks the whole clause tree and rule without comparing
            // object references.
            Assert.Equal(policy.Rules[0].Rule.ToString(), rule.Rule.ToString());
            Assert.Equal(policy.Rules[0].ToString(), rule.ToString());
        }

        [Fact]
        public void DemType_AnAliasIsItsMechanismsValue_WrittenAndReadUnderTheWireName()
        {
            var policy = DemSelectionTests.Policy();
            policy.Mechanisms.Clear();
            // Aliases and real types are mixed; each alias is written under the value of the
            // mechanism it stands for.
            foreach (var type in new[] { DEMType.AttachmentOverEmail, DEMType.PlainTextEmailPackage, DEMType.LftPlainText, DEMType.Lft, DEMType.WebUploadCompress, DEMType.SwitchPrivate, DEMType.FilesCompress, DEMType.FilesNoCompress })
                policy.Mechanisms.Add(new DataExchangeMechanism { Id = type.ToString(), Type = type });
            // LargeFileTransfer is written as ServerUpload and reads back as ServerUpload.
            policy.Rules[0].TypeMatchNot = DEMType.LargeFileTransfer;
            // The text id uses the wire name, yet a lookup by the alias AttachmentOverEmail must
            // still find it.
            policy.Texts.Add(new DEMText { TextId = "@EmailAttachment", Text = "attached" });

            var xml = Encoding.UTF8.GetString(policy.Serialize());
            var copy = Policy.Deserialize<DEMPolicy>(policy.Serialize());

            // The first eight names are the mechanisms in order, for example AttachmentOverEmail
            // as EmailAttachment and SwitchPrivate as EmailBody. Then come the rule's TypeMatch,
            // EmailPlainText, and TypeMatchNot, ServerUpload.
            Assert.Equal(new[] { "EmailAttachment", "EmailPlainText", "EmailPlainText", "ServerUpload", "ServerUpload", "EmailBody", "FileContainer", "FilesNoCompress", "EmailPlainText", "ServerUpload" },
                XDocument.Parse(xml).Descendants().Where(e => e.Name.LocalName.StartsWith("Type")).Select(e => e.Value));

            Assert.Equal(DEMType.ServerUpload, copy.Rules.Single().TypeMatchNot);
            Assert.True(new[] { DEMType.EmailAttachment, DEMType.EmailPlainText, DEMType.EmailPlainText, DEMType.ServerUpload, DEMType.ServerUpload, DEMType.EmailBody, DEMType.FileContainer, DEMType.FilesNoCompress }
                .SequenceEqual(copy.Mechanisms.Select(m => m.Type)));
            Assert.Equal(DEMType.EmailPlainText, copy.Rules.Single().TypeMatch);
            Assert.Equal("attached", copy.GetDEMText(DEMType.AttachmentOverEmail, null, null).Text);
            // DeepCopy keeps the wire value, so the mechanism at index 5, added as SwitchPrivate,
            // stays EmailBody.
            Assert.Equal(DEMType.EmailBody, copy.Mechanisms[5].DeepCopy().Type);
        }

        [Fact]
        public void ReferenceDoc_ReadsRulesWrittenWithoutNamespaces()
        {
            // Nothing here has a namespace; Action holds two flag names separated by a space,
            // which read back as SetTag | Stop.
            var doc = XDocument.Parse(@"<Policy><Parameters><level>high</level></Parameters>
                <Rules><DEMRule id='r1'><Rule operator='And'><StringMatch name='Subject' value='x' /></Rule>
                  <Action>SetTag Stop</Action><SetTagText>t</SetTagText></DEMRule></Rules>
                <ScoreRules><ScoreRule engine='regex' onMatch='+1'>abc</ScoreRule></ScoreRules></Policy>");

            var r = new ReferenceDoc(doc, false);

            Assert.Equal("high", r.Parameters["level"]);
            var rule = r.Rules.Single();
            Assert.Equal(DEMRuleAction.SetTag | DEMRuleAction.Stop, rule.Action);
            Assert.Equal("t", rule.SetTagText);
            Assert.Equal("x", ((StringMatchClause)rule.Rule.Data.Single()).Value);
            Assert.Equal("abc", r.ScoreRules.Single().Value);
        }

        [Fact]
        public void EventFormatStrings_FormatKnownCode_NullForUnknown_ThrowsOnMissingInsert()
        {
            // Event code 7 has a format with two inserts.
            var p = new EventFormatStringsPolicy { Strings = new[] { new EventFormatString { EventCode = 7, FormatSpec = "{0} sent {1}" } } };
            var copy = Policy.Deserialize<EventFormatStringsPolicy>(p.Serialize());

            Assert.Equal("bob sent mail", copy.Format(7, new[] { "bob", "mail" }));
            // An unknown code gives null; a single insert for the two-slot format throws
            // FormatException.
            Assert.Null(copy.Format(8, new string[0]));
            Assert.Throws<FormatException>(() => copy.Format(7, new[] { "bob" }));
        }
        [Fact]
        public void ThreatProtection_BodyLengthZeroIsUnlimited_AndUnsetIsTheDefault()
        {
            // A zero OpinionBodyLength reads back as int.MaxValue, meaning no limit, while
            // IngestionBodyLength, never set, stays null.
            var tp = Policy.Deserialize<ThreatProtection>(new ThreatProtection { Parameters = { new NameValue { Name = "OpinionBodyLength", Value = "0" } } }.Serialize());
            Assert.Equal(int.MaxValue, tp.OpinionBodyLength);
            Assert.Null(tp.IngestionBodyLength);
        }

            [Fact]
        public void ClassificationAndSettingsPolicies_RoundTrip_WithLabelsAndTypedSettings()
        {
            var cp = new ClassificationPolicy
            {
                DefaultEmailLabelId = "int", ShowRestrictions = true,
                Classifier = new ClassifierConfiguration { SetupId = Guid.NewGuid(), HashingConfiguration = "k=64" },
                Labels = { new SecurityLabel { Id = "pub", Name = "Public" }, new SecurityLabel { Id = "int", Name = "Internal\\HR", Sensitivity = 2, Icon32 = new byte[] { 1, 2 }, ShowInEmailClient = true } }
            };
            // 5000000000 is too large for an int, so GetInt gives null while GetLong returns it;
            // the non-numeric Mode also gives null from GetInt.
            var sp = new SettingsPolicy { Parameters = { new NameValue { Name = "MinimumSizeKB", Value = "5000000000" }, new NameValue { Name = "Mode", Value = "x" } } };

            var xml = XDocument.Parse(Encoding.UTF8.GetString(cp.Serialize()));
            var c = Policy.Deserialize<ClassificationPolicy>(cp.Serialize());
            var s = Policy.Deserialize<SettingsPolicy>(sp.Serialize());

            // The root element is qualified with the client-policies namespace.
            Assert.Equal("{http://sdx.obrabex.example/namespace/clientpolicies/1}ClassificationPolicy", xml.Root.Name.ToString());
            Assert.Equal("ClassificationPolicy", Policy.GetPolicyTypeFromType(typeof(ClassificationPolicy)));
            // The default email label is found by id and must keep its backslash name,
            // sensitivity, flag and icon bytes.
            var label = c.Labels.Find(x => x.Id == c.DefaultEmailLabelId);
            Assert.Equal(new object[] { "Internal\\HR", 2, true }, new object[] { label.Name, label.Sensitivity, label.ShowInEmailClient });
            Assert.Equal(new byte[] { 1, 2 }, label.Icon32);
            Assert.True(c.ShowRestrictions);
            Assert.Equal(cp.Classifier.SetupId, c.Classifier.SetupId);
            Assert.Equal("k=64", c.Classifier.HashingConfiguration);
            // The lowercase key still finds MinimumSizeKB, so lookups ignore case.
            Assert.Equal(5000000000L, s.GetLong("minimumsizekb"));
            Assert.Null(s.GetInt("MinimumSizeKB"));
            Assert.Null(s.GetInt("Mode"));
            Assert.Equal("x", s.GetString("Mode"));
            // A name that is not present gives null instead of throwing.
            Assert.Null(s.GetString("Missing"));
        }
    }
}
