/*
 * Defines the serializable data types for client policy rules and for what the client shows or
 * asks when they apply. DEMRule stores enum values as strings for XML and exposes typed properties
 * that convert them in both directions. Its ToString calls TryParseInclude, then prints the
 * condition, a where-clause with its actions, and the remaining action lines as readable
 * script-like text. CapturedMatch.Merge combines two arrays of captured matches by node id and
 * file name, joining their match values key by key.
 */
using Obrabex.Sdx.ClientServer.CommonData.Protocol;
using Obrabex.Sdx.ClientServer.CommonData.Search;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
namespace Obrabex.Sdx.ClientServer.CommonData.ClientPolicies
{
	[Serializable]
	[System.Xml.Serialization.XmlType(Namespace = Namespaces.ClientPolV1)]
	public sealed class DEMRule : GeneratedByServerPolicies
	{
		/// <summary>
		/// Field names for rule conditions. Many are built by concatenation from RecipientPrefix,
		/// ExpandedPrefix and FromPrefix, so changing one prefix changes every name derived from
		/// it. Because these are const, other assemblies keep the old values until they are
		/// rebuilt.
		/// </summary>
		public const string FieldApplication = "Application";
		public const string FieldProduct = "Product";
		public const string FieldEngineVersion = "EngineVersion";
		public const string FieldEnvironmentFlags = "EnvironmentFlags";
		public const string FieldSubject = "Subject";
		public const string FieldFrom = "From";
		public const string FieldSender = "Sender";
		public const string FieldBody = "Body";
		public const string FieldLastBody = "LastBody";
		public const string FieldContentsSizeKb = "ContentsSizeKb";
		/// <summary>
		/// FromPrefix and SenderPrefix have the same text as FieldFrom and FieldSender, so a plain
		/// field name and a composite name can begin with the same word.
		/// </summary>
		internal const string ExpandedPrefix = "Expanded";
		internal const string RecipientPrefix = "Recipient";
		internal const string FromPrefix = "From";
		internal const string SenderPrefix = "Sender";
		public const string FieldRecipientAny = RecipientPrefix + "Any";
		public const string FieldRecipientAll = RecipientPrefix + "All";
		public const string FieldRecipientCount = RecipientPrefix + "Count";
		public const string FieldRecipientSubset = RecipientPrefix + "Subset";
		public const string FieldRecipientAnyIn = RecipientPrefix + "AnyIn";
		public const string FieldRecipientAnyOut = RecipientPrefix + "AnyOut";
		public const string FieldRecipientOverlap = RecipientPrefix + "Overlap";
		public const string FieldRecipientSuperset = RecipientPrefix + "Superset";
		public const string FieldRecipientDomainAnyIn = RecipientPrefix + "DomainAnyIn";
		public const string FieldRecipientDomainAnyOut = RecipientPrefix + "DomainAnyOut";
		public const string FieldRecipientDomainSubset = RecipientPrefix + "DomainSubset";
		public const string FieldRecipientDomainOverlap = RecipientPrefix + "DomainOverlap";
		public const string FieldRecipientDomainSuperset = RecipientPrefix + "DomainSuperset";
		/// <summary>
		/// Names ending in a colon are prefixes: a value is appended after the colon to form the
		/// full field name.
		/// </summary>
		public const string FieldRecipientOverlapPrefix = FieldRecipientOverlap + ":";
		public const string FieldRecipientDomainOverlapPrefix = FieldRecipientDomainOverlap + ":";
		public const string FieldRecipientInPrefix = RecipientPrefix + "In:";
		public const string FieldRecipientDomainInPrefix = RecipientPrefix + "DomainIn:";
		public const string FieldRecipientOutPrefix = RecipientPrefix + "Out:";
		public const string FieldRecipientDomainOutPrefix = RecipientPrefix + "DomainOut:";
		public const string FieldExpandedAny = ExpandedPrefix + "Any";
		public const string FieldExpandedAll = ExpandedPrefix + "All";
		public const string FieldExpandedCount = ExpandedPrefix + "Count";
		public const string FieldExpandedSubset = ExpandedPrefix + "Subset";
		public const string FieldExpandedAnyIn = ExpandedPrefix + "AnyIn";
		public const string FieldExpandedAnyOut = ExpandedPrefix + "AnyOut";
		public const string FieldExpandedOverlap = ExpandedPrefix + "Overlap";
		public const string FieldExpandedSuperset = ExpandedPrefix + "Superset";
		public const string FieldExpandedDomainAnyIn = ExpandedPrefix + "DomainAnyIn";
		public const string FieldExpandedDomainAnyOut = ExpandedPrefix + "DomainAnyOut";
		public const string FieldExpandedDomainSubset = ExpandedPrefix + "DomainSubset";
		public const string FieldExpandedDomainOverlap = ExpandedPrefix + "DomainOverlap";
		public const string FieldExpandedDomainSuperset = ExpandedPrefix + "DomainSuperset";
		public const string FieldExpandedOverlapPrefix = FieldExpandedOverlap + ":";
		public const string FieldExpandedDomainOverlapPrefix = FieldExpandedDomainOverlap + ":";
		public const string FieldExpandedInPrefix = ExpandedPrefix + "In:";
		public const string FieldExpandedDomainInPrefix = ExpandedPrefix + "DomainIn:";
		public const string FieldExpandedOutPrefix = ExpandedPrefix + "Out:";
		public const string FieldExpandedDomainOutPrefix = ExpandedPrefix + "DomainOut:";
		public const string FieldFromAny = FromPrefix + "Any";
		public const string FieldFromAll = FromPrefix + "All";
		public const string FieldFromCount = FromPrefix + "Count";
		public const string FieldFromSubset = FromPrefix + "Subset";
		public const string FieldFromAnyIn = FromPrefix + "AnyIn";
		public const string FieldFromAnyOut = FromPrefix + "AnyOut";
		public const string FieldFromOverlap = FromPrefix + "Overlap";
		public const string FieldFromSuperset = FromPrefix + "Superset";
		public const string FieldFromDomainAnyIn = FromPrefix + "DomainAnyIn";
		public const string FieldFromDomainAnyOut = FromPrefix + "DomainAnyOut";
		public const string FieldFromDomainSubset = FromPrefix + "DomainSubset";
		public const string FieldFromDomainOverlap = FromPrefix + "DomainOverlap";
		public const string FieldFromDomainSuperset = FromPrefix + "DomainSuperset";
		public const string FieldFromOverlapPrefix = FieldFromOverlap + ":";
		public const string FieldFromDomainOverlapPrefix = FieldFromDomainOverlap + ":";
		public const string FieldFromInPrefix = FromPrefix + "In:";
		public const string FieldFromDomainInPrefix = FromPrefix + "DomainIn:";
		public const string FieldFromOutPrefix = FromPrefix + "Out:";
		public const string FieldFromDomainOutPrefix = FromPrefix + "DomainOut:";
		public const string FieldIsFromMemberOfPrefix = "IsFromMemberOf:";
		public const string FieldIsSenderMemberOfPrefix = "IsSenderMemberOf:";
		public const string FieldIsGroupPrefix = "IsGroup:";
		public const string FieldHasRestrictions = "HasRestrictions";
		public const string FieldSecurityLabelId = "SecurityLabelId";
		public const string FieldMessageText = "MessageText";
		public const string FieldMimeHeaders = "MimeHeaders";
		public const string FieldFileAny = "FileAny";
		public const string FieldOriginAny = "OriginAny";
		public const string FieldFileAll = "FileAll";
		public const string FieldOriginAll = "OriginAll";
		public const string FieldSelectedDEMId = "SelectedId";
		public const string FieldSelectedDEMType = "SelectedType";
		public const string FieldFileScoreMax = "FileScoreMax";
		public const string FieldFileScoreMin = "FileScoreMin";
		public const string FieldFileCount = "FileCount";
		public const string FieldFileAllScorePrefix = "FileAllScore:";
		public const string FieldFileAnyScorePrefix = "FileAnyScore:";
		public const string FieldFileCountScorePrefix = "FileCountScore:";
		public const string FieldFileAllCategoriesPrefix = "FileAllCategories:";
		public const string FieldFileAnyCategoriesPrefix = "FileAnyCategories:";
		public const string FieldFileCountCategoriesPrefix = "FileCountCategories:";
		public const string FieldFileAllKeywordsPrefix = "FileAllKeywords:";
		public const string FieldFileAnyKeywordsPrefix = "FileAnyKeywords:";
		public const string FieldFileCountKeywordsPrefix = "FileCountKeywords:";
		public const string FieldTagAny = "TagAny";
		public const string FieldKeywordAny = "KeywordAny";
		public const string FieldLucenePrefix = "Lucene:";
		public const string FieldLuceneIPrefix = "LuceneI:";
		public const string FieldIsVisibleTypePrefix = "IsVisibleType:";
		public const string FieldIsEnabledTypePrefix = "IsEnabledType:";
		public const string FieldIsVisibleIdPrefix = "IsVisibleId:";
		public const string FieldIsEnabledIdPrefix = "IsEnabledId:";
		public const string FieldIsTemplatePrefix = "IsTemplate:";
		public const string FieldTemplatePrefix = "Template:";
		/// <summary>
		/// ToString prints this condition only when it is non-null and its Data holds at least one
		/// entry.
		/// </summary>
		public Expression Rule = null;
		/// <summary>
		/// DefaultValue(null) lets XmlSerializer omit the element while the string is null. The
		/// typed Action property below is XmlIgnore'd, so only this string is written, under the
		/// element name "Action".
		/// </summary>
		[System.ComponentModel.DefaultValue((string)null)]
		[System.Xml.Serialization.XmlElement("Action")]
		public string Str_Action = null;
		[System.ComponentModel.DefaultValue((string)null)]
		[System.Xml.Serialization.XmlElement("TypeMatch")]
		public string Str_TypeMatch = null;
		[System.ComponentModel.DefaultValue((string)null)]
		[System.Xml.Serialization.XmlElement("TypeMatchNot")]
		public string Str_TypeMatchNot = null;
		public string IdPattern = null;
		public string IdPatternNot = null;
		public string TooltipText = null;
		public string DescriptionText = null;
		public string SecurityLabelId = null;
		public string MessageText = null;
		public string DeleteTagWildcard = null;
		public string SetTagText = null;
		public string RequestTagText = null;
		public RequestTagOption[] RequestTagOptions;
		public string RequestLabelText = null;
		public string RecipientAddresses = null;
		public string Categories = null; 
		[System.Xml.Serialization.XmlElement("CategoryName")]
		public CategoryName[] CategoryNames = null;
		/// <summary>
		/// Typed view of Str_Action. Reads and writes go through XmlConversionHelper with
		/// DEMRuleAction.Ignore as the fallback argument, so the stored string is the only state.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public DEMRuleAction Action
		{
			get
			{
				// The second argument is false and the third is Ignore. ToString treats Ignore as
				// "no profile action".
				return XmlConversionHelper.Convert<DEMRuleAction>(Str_Action, false, DEMRuleAction.Ignore);
			}
			set
			{
				Str_Action = XmlConversionHelper.ToString(value);
			}
		}

		[System.Xml.Serialization.XmlIgnore]
		public DEMType TypeMatch
		{
			get
			{
				return XmlConversionHelper.Convert<DEMType>(Str_TypeMatch, false, DEMType.Unknown);
			}
			set
			{
				Str_TypeMatch = XmlConversionHelper.ToString(value);
			}
		}
		[System.Xml.Serialization.XmlIgnore]
		public DEMType TypeMatchNot
		{
			get
			{
				return XmlConversionHelper.Convert<DEMType>(Str_TypeMatchNot, false, DEMType.Unknown);
			}
			set
			{
				Str_TypeMatchNot = XmlConversionHelper.ToString(value);
			}
		}


		/// <summary>
		/// Id, RuleDescription, Include and Hint are written as XML attributes rather than
		/// elements. TryParseInclude reads Include, Hint and RuleDescription.
		/// </summary>
		[System.Xml.Serialization.XmlAttribute("id")]
		public string Id = null;
		[System.Xml.Serialization.XmlAttribute("ruleDescription")]
		public string RuleDescription = null;
		[System.Xml.Serialization.XmlAttribute("include")]
		public string Include = null;
		[System.Xml.Serialization.XmlAttribute("hint")]
		public string Hint = null;
		/// <summary>
		/// XmlSerializer calls ShouldSerialize plus the member name, so TypeMatch is left out of
		/// the XML when it reads as DEMType.Unknown.
		/// </summary>
		public bool ShouldSerializeStr_TypeMatch()
		{
			return TypeMatch != DEMType.Unknown;
		}

		public bool ShouldSerializeStr_TypeMatchNot()
		{
			return TypeMatchNot != DEMType.Unknown;
		}

		/// <summary>
		/// Returns null or empty input unchanged, so callers may pass RequestTagText without a null
		/// check.
		/// </summary>
		public static string MForMarkdown(string input)
		{
			if (String.IsNullOrEmpty(input)) { return input; }
			return input.Replace("\u200B", "Ⓜ"); // Substitute the invisible zero-width space with a high contrast M
		}

		/// <summary>
		/// The Include attribute takes precedence. If Include is non-empty but not an absolute URI,
		/// the method returns false without looking at RuleDescription. Otherwise, a
		/// RuleDescription such as "include:" followed by an absolute URI, a "|" and hint text
		/// yields that URI and that hint.
		/// </summary>
		public bool TryParseInclude(out string uri, out string hint)
		{
			string thisRule;
			Uri temp;
			const string ruleDescriptionPrefix = "include:";
			// The assignment inside the condition copies Include into thisRule, so the URI check
			// below tests the Include value.
			if (!String.IsNullOrEmpty(thisRule = Include))
			{
				if (Uri.TryCreate(thisRule, UriKind.Absolute, out temp))
				{
					uri = thisRule;
					hint = Hint;
					return true;
				}
			}
			else if((RuleDescription?.StartsWith(ruleDescriptionPrefix, StringComparison.OrdinalIgnoreCase)).GetValueOrDefault())
			{
				// A split count of 2 cuts only at the first '|', so the hint may itself contain
				// '|'. With no '|', the hint comes back null.
				var temp2 = RuleDescription.Split(new[] { '|' }, 2);
				// The prefix was matched case-insensitively, and its length is fixed, so cutting
				// by ruleDescriptionPrefix.Length removes it whatever its case.
				thisRule = temp2[0].Substring(ruleDescriptionPrefix.Length);
				if (Uri.TryCreate(thisRule, UriKind.Absolute, out temp))
				{
					uri = thisRule;
					hint = temp2.Length > 1 ? temp2[1] : null;
					return true;
				}
			}
			// Both out values are set to null on every failing path, as out parameters require.
			uri = null;
			hint = null;
			return false;
		}

		/// <summary>
		/// The text starts with base.ToString() and adds one line per part that applies.
		/// Single-quoted values have ' doubled, and the description and tooltip have " doubled, so
		/// embedded quotes stay inside their literals.
		/// </summary>
		public override string ToString()
		{
			var sb = new StringBuilder(base.ToString());
			DEMRule thisRule = this;
			// The include line comes first, before the condition and the actions.
			if (thisRule.TryParseInclude(out string uri, out string hint))
			{
				sb.AppendLine("If !Include(\"" + uri + "\")");
			}
			if ((thisRule.Rule != null) && (thisRule.Rule.Data.Count > 0))
			{
				sb.AppendLine("If " + thisRule.Rule?.ToString());
			}
			// Bits in mask 0x500 are cleared before deciding whether a where-block is printed. The
			// SetLabel, SetMessage and later checks test the unmasked Action, so those bits still
			// produce their own lines.
			var fullAction = thisRule.Action & ~(DEMRuleAction)0x500;
			if (fullAction != DEMRuleAction.Ignore)
			{
				// Clearing the bits in 0xC0 leaves profileAction without the two text-setting
				// flags. If only description or tooltip is set, the profile lines are skipped.
				var profileAction = fullAction & ~(DEMRuleAction)0xC0;
				var sbAction = new StringBuilder();
				if ((fullAction & DEMRuleAction.SetDescription) == DEMRuleAction.SetDescription)
					sbAction.AppendLine("\t\tdem.Description=\"" + (thisRule.DescriptionText ?? string.Empty).Replace("\"", "\"\"") + "\"");
				if ((fullAction & DEMRuleAction.SetTooltip) == DEMRuleAction.SetTooltip)
					sbAction.AppendLine("\t\tdem.ToolTip=\"" + (thisRule.TooltipText ?? string.Empty).Replace("\"", "\"\"") + "\"");
				// Each flag is tested on its own, so Enable and Disable can both print lines if
				// both bits are set.
				if (profileAction != DEMRuleAction.Ignore)
				{
					if ((profileAction & DEMRuleAction.Enable) == DEMRuleAction.Enable)
						sbAction.AppendLine("\t\tdem.Enable=true");
					if ((profileAction & DEMRuleAction.Disable) == DEMRuleAction.Disable)
						sbAction.AppendLine("\t\tdem.Enable=false");
					if ((profileAction & DEMRuleAction.Recommend) == DEMRuleAction.Recommend)
						sbAction.AppendLine("\t\tdem.Recommended=true");
					if ((profileAction & DEMRuleAction.ClearRecommend) == DEMRuleAction.ClearRecommend)
						sbAction.AppendLine("\t\tdem.Recommended=false");
					if ((profileAction & DEMRuleAction.Select) == DEMRuleAction.Select)
						sbAction.AppendLine("\t\tSelect(dem)");
					if ((profileAction & DEMRuleAction.SkipWizard) == DEMRuleAction.SkipWizard)
						sbAction.AppendLine("\t\tdem.SkipWizard=true");
					if ((profileAction & DEMRuleAction.Hide) == DEMRuleAction.Hide)
						sbAction.AppendLine("\t\tdem.Visible=false");
				}
				// Conditions are joined with " && ". For example, TypeMatch X with IdPattern "a'b"
				// gives "dem.Type == X &&  dem.Id ~ 'a''b'", with the double space coming from the
				// pattern's leading blank.
				var sbWhere = new StringBuilder();
				if (thisRule.TypeMatch != DEMType.Unknown)
					sbWhere.Append("dem.Type == " + thisRule.TypeMatch.ToString());
				if (thisRule.TypeMatchNot != DEMType.Unknown)
				{
					if (sbWhere.Length > 0) { sbWhere.Append(" && "); }
					sbWhere.Append("dem.Type != " + thisRule.TypeMatchNot.ToString());
				}
				if (thisRule.IdPattern != null)
				{
					if (sbWhere.Length > 0) { sbWhere.Append(" && "); }
					sbWhere.Append(" dem.Id ~ '" + thisRule.IdPattern.Replace("'", "''") + "'");
				}
				if (thisRule.IdPatternNot != null)
				{
					if (sbWhere.Length > 0) { sbWhere.Append(" && "); }
					sbWhere.Append("!( dem.Id ~ '" + thisRule.IdPatternNot.Replace("'", "''") + "')");
				}
				// With conditions, the where line is printed even when no action line was built.
				// Without conditions but with actions, the where line reads "( true )". With
				// neither, no where-block is printed.
				if (sbWhere.Length > 0)
				{
					sb.AppendLine("\tWhere ( " + sbWhere.ToString() + " )");
					sb.Append(sbAction.ToString());
				}
				else if (sbAction.Length > 0)
				{
					sb.AppendLine("\tWhere ( true )");
					sb.Append(sbAction);
				}
			}
			// The lines below are tested against the full Action, and each line is printed
			// independently of the where-block.
			if ((thisRule.Action & DEMRuleAction.SetLabel) == DEMRuleAction.SetLabel)
				sb.AppendLine("\tSecurityLabelId='" + (thisRule.SecurityLabelId ?? string.Empty).Replace("'", "''") + "'");
			if ((thisRule.Action & DEMRuleAction.SetMessage) == DEMRuleAction.SetMessage)
				sb.AppendLine("\tMessageText='" + MForMarkdown(thisRule.MessageText ?? string.Empty).Replace("'", "''") + "'");
			if ((thisRule.Action & DEMRuleAction.DeleteTag) == DEMRuleAction.DeleteTag)
			{
				sb.AppendFormat("\tDeleteTag('{0}')", (DeleteTagWildcard ?? string.Empty).Replace("'", "''"));
				sb.AppendLine();
			}

			if ((thisRule.Action & DEMRuleAction.SetTag) == DEMRuleAction.SetTag)
			{
				sb.AppendFormat("\tSetTag('{0}')", (SetTagText ?? string.Empty).Replace("'", "''"));
				sb.AppendLine();
			}

			if ((thisRule.Action & DEMRuleAction.RequestTag) == DEMRuleAction.RequestTag)
			{
				// Carriage returns are dropped and each line feed becomes a literal backslash-n,
				// so a multi-line question prints on one line.
				sb.AppendFormat("\tRequestTag('{0}')", (MForMarkdown(RequestTagText) ?? string.Empty).Replace("'", "''").Replace("\r", "").Replace("\n", "\\n"));
				sb.AppendLine();
			}
			if ((thisRule.Action & DEMRuleAction.RequestLabel) == DEMRuleAction.RequestLabel)
			{
				sb.AppendFormat("\tRequestLabel('{0}')", MForMarkdown(RequestLabelText ?? string.Empty).Replace("'", "''"));
				sb.AppendLine();
			}
			if ((thisRule.Action & DEMRuleAction.AddRecipients) == DEMRuleAction.AddRecipients)
			{
				sb.AppendFormat("\tAddRecipients('{0}')", (RecipientAddresses ?? string.Empty));
				sb.AppendLine();
			}
			// Categories is printed only with SetMessage, RequestLabel or RequestTag, and only
			// when it is non-empty.
			if (((thisRule.Action & DEMRuleAction.SetMessage) == DEMRuleAction.SetMessage) ||
				((thisRule.Action & DEMRuleAction.RequestLabel) == DEMRuleAction.RequestLabel) ||
				((thisRule.Action & DEMRuleAction.RequestTag) == DEMRuleAction.RequestTag))
			{
				if (!String.IsNullOrEmpty(Categories))
				{
					sb.AppendFormat("\tCategories('{0}')", (Categories ?? string.Empty));
					sb.AppendLine();
				}
			}
			// Every CategoryName entry is printed regardless of the action flags, as category =>
			// value.
			if (CategoryNames != null)
			{
				foreach (var cn in CategoryNames)
				{
					sb.AppendFormat("\tCategoryName('{0}'=>'{1}')", cn.Category, cn.Value);
					sb.AppendLine();
				}
			}
			// Stop is tested last, so its line always ends the output.
			if ((thisRule.Action & DEMRuleAction.Stop) == DEMRuleAction.Stop)
				sb.AppendLine("\tStop processing other rules");
			return sb.ToString();
		}
	}

	[Serializable]
	public class ActiveDEMElement
	{
		public DataExchangeMechanism Mechanism = null;
		public bool Selected = false;
		public bool Enabled = false;
		public bool Recommended = false;
	}

	[Serializable]
	public class RequestTagDetails
	{
		public string TagName;
		public string Title;
		public string Question;
		public string ValidationPattern;
		public string DefaultAnswer;
		public string Hint;
		public RequestTagOption[] Options;
		/// <summary>
		/// True only with exactly one option, a non-empty TagName and a Question that is not blank.
		/// Null Options makes the lifted comparison false.
		/// </summary>
		public bool IsConfirmation
		{
			get
			{
				return (Options?.Length == 1)
					&& !(String.IsNullOrEmpty(TagName))
					&& !(String.IsNullOrWhiteSpace(Question));
			}
		}
	}

	[Serializable]
	public class RequestSecurityLabelDetails
	{
		public string Title;
		public string Subtitle;
		public string[] SecurityLabelIds;
		public int SelectedIndex;
	}
    [Serializable]
    public class CapturedMatch
    {
        /// <summary>
        /// If exactly one input is null, the other array itself is returned, not a merged copy. If
        /// both are null, the result is null.
        /// </summary>
        public static CapturedMatch[] Merge(CapturedMatch[] m1, CapturedMatch[] m2)
        {
            if (m1 == null) { return m2; }
            if (m2 == null) { return m1; }

            // Entries are keyed by the tuple (NodeId, Filename), whose equality compares Filename
            // case-sensitively. Entries from the same input array with equal keys merge too.
            var chart = new Dictionary<Tuple<uint, string>, Dictionary<string, HashSet<string>>>();
            foreach (var cms in new[] { m1, m2})
            {
                foreach (var cm in cms)
                {
                    // For example, (1, "a.txt", K: [x]) in m1 and (1, "a.txt", k: [x, y]) in m2
                    // give one entry whose key keeps the first casing seen, K, with values x and
                    // y.
                    var p = Tuple.Create(cm.NodeId, cm.Filename);
                    Dictionary<string, HashSet<string>> chP;
                    if (!chart.TryGetValue(p, out chP))
                    {
                        chart[p] = chP = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
                    }
                    foreach (var t in cm.Matches)
                    {
                        HashSet<string> chT;
                        // The inner dictionary is case-insensitive, so keys differing only in
                        // case merge here, and the result ToDictionary is case-insensitive too.
                        if (!chP.TryGetValue(t.Key, out chT))
                        {
                            chP[t.Key] = chT = new HashSet<string>();
                        }
                        // A null value array still keeps its key, which then maps to an empty
                        // array unless another entry adds values. The HashSet compares values
                        // case-sensitively and drops exact duplicates.
                        if (t.Value != null)
                        {
                            chT.UnionWith(t.Value);
                        }
                    }
                }
            }
            // The output order follows Dictionary enumeration, so callers should not rely on it
            // matching the input order.
            return chart.Select(x => new CapturedMatch
            {
                NodeId = x.Key.Item1,
                Filename = x.Key.Item2,
                Matches = x.Value.ToDictionary(v => v.Key, v => v.Value.ToArray(), StringComparer.OrdinalIgnoreCase)
            }).ToArray();
        }
        /// <summary>
        /// NodeId and Filename together identify an entry; Merge uses both as its grouping key.
        /// </summary>
        public uint NodeId;
        public string Filename;
        /// <summary>
        /// Case-insensitive keys apply to a newly built instance and to Merge results;
        /// XmlSerializer results may hold a dictionary with a different comparer.
        /// </summary>
        public Dictionary<string, string[]> Matches = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
    }
}
