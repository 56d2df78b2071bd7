/*
 * Defines XML-mapped policy rules. GeneratedByServerPolicies carries a template flag and
 * condition, generator, filter, role and feature expressions, and its ToString lists each
 * non-empty one on its own line prefixed with '; '. ScoreRule adds file, score-range and
 * size-range conditions, an engine with its hint, category and text value, and actions for match,
 * no match and error. Its ToString renders these as readable pseudo-code and leaves out the
 * inherited expressions.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Text;
using System.Xml.XPath;
using Obrabex.Common.Util;
using Obrabex.Sdx.ClientServer.CommonData.Eval;
using Obrabex.ObrabexCore;
using Obrabex.Common.Configuration;

namespace Obrabex.Sdx.ClientServer.CommonData.ClientPolicies
{
    [Serializable]
    public class GeneratedByServerPolicies
    {
        public override string ToString()
        {
            StringBuilder result = new StringBuilder();

            if (!string.IsNullOrEmpty(ConditionExpr))
            {
                result.AppendLine("; conditionExpr=" + ConditionExpr);
            }
            if (!string.IsNullOrEmpty(GeneratorExpr))
            {
                result.AppendLine("; generatorExpr=" + GeneratorExpr);
            }
            if (!string.IsNullOrEmpty(FilterExpr))
            {
                result.AppendLine("; filterExpr=" + FilterExpr);
            }
            if (!string.IsNullOrEmpty(RoleConditions))
            {
                result.AppendLine("; roleConditions=" + RoleConditions);
            }
            if (!string.IsNullOrEmpty(FeatureConditions))
            {
                result.AppendLine("; featureConditions=" + FeatureConditions);
            }

            return result.ToString();
        }

        [XmlAttribute("template")]
        public bool Template;

        /// <summary>
        /// The template attribute is written only when it is true.
        /// </summary>
        public bool ShouldSerializeTemplate() { return Template; }

        [XmlAttribute("featureConditions")]
        public string FeatureConditions
        {
            get; set;
        }

        [XmlAttribute("roleConditions")]
        public string RoleConditions
        {
            get; set;
        }

        [XmlAttribute("conditionExpr")]
        public string ConditionExpr
        {
            get; set;
        }

        [XmlAttribute("generatorExpr")]
        public string GeneratorExpr;

        [XmlAttribute("filterExpr")]
        public string FilterExpr;
    }

    [Serializable]
    [XmlType(Namespace = "http://sdx.obrabex.example/namespace/clientpolicies/1")]
    public class ScoreRule : GeneratedByServerPolicies
    {
        [XmlAttribute("file")]
        public string FileRegexp;

        [XmlAttribute("scoreRange")]
        public string ScoreRange;

        [XmlAttribute("sizeRange")]
        public string SizeRange;

        [XmlAttribute("engine")]
        public string Engine;

        [XmlAttribute("hint")]
        public string Hint;

        public bool ShouldSerializeHint() { return !string.IsNullOrEmpty(Hint); }

        [XmlAttribute("onMatch")]
        public string OnMatch;

        [XmlAttribute("onNotMatch")]
        public string OnNotMatch;

        [XmlAttribute("onError")]
        public string OnError;

        [XmlAttribute("category")]
        public string Category;

        [XmlText]
        public string Value;

        public override bool Equals(object obj)
        {
            var b = obj as ScoreRule;
            if (b == null)
            {
                return false;
            }

            // Value, Template and the inherited expressions are left out, so rules that differ
            // only in those compare equal.
            return (FileRegexp == b.FileRegexp) && (ScoreRange == b.ScoreRange) && (SizeRange == b.SizeRange) &&
                (Engine == b.Engine) && (Hint == b.Hint) && (OnMatch == b.OnMatch) && (OnNotMatch == b.OnNotMatch) &&
                (OnError == b.OnError) && (Category == b.Category);
        }

        /// <summary>
        /// XORs three fields that Equals also compares, hashing null as empty, so equal rules hash
        /// alike.
        /// </summary>
        public override int GetHashCode() => (FileRegexp ?? string.Empty).GetHashCode() ^ (Engine ?? string.Empty).GetHashCode() ^ (Hint ?? string.Empty).GetHashCode();

        public override string ToString()
        {
            var result = new StringBuilder();

            // first becomes true once any condition is written, so later conditions are joined
            // with ' && ' and the closing ' ) ' line is emitted. For example, FileRegexp a and
            // SizeRange 1-10 give "If ( file ~ 'a' && sizeRange=1-10 ) ".
            bool first = false;
            if (!string.IsNullOrEmpty(FileRegexp))
            {
                result.Append("If ( ");
                result.Append("file ~ '" + FileRegexp + "'");
                first = true;
            }
            if (!string.IsNullOrEmpty(ScoreRange))
            {
                result.Append(first ? " && " : "If (");
                result.Append("scoreRange=" + ScoreRange);
                first = true;
            }
            if (!string.IsNullOrEmpty(SizeRange))
            {
                result.Append(first ? " && " : "If (");
                result.Append("sizeRange=" + SizeRange);
                first = true;
            }
            if (first) result.AppendLine(" ) ");

            // Without an engine only OnMatch is shown, as a do: line; OnNotMatch and OnError are
            // not printed.
            if (string.IsNullOrEmpty(Engine))
            {
                if (!string.IsNullOrEmpty(OnMatch))
                {
                    result.AppendLine("    do: " + OnMatch);
                }
            }
            else
            {
                string extra = string.IsNullOrEmpty(Category) ? "" : " ,category='" + Category + "'";

                // The engine is rendered as a call with Value and Hint quoted and the optional
                // category, followed by one line for each non-empty action.
                result.AppendLine("  " + Engine + "('" + Value + "', hint='" + Hint + "'" +extra+ ") => ");
                if (!string.IsNullOrEmpty(OnMatch))
                {
                    result.AppendLine("    onMatch   : " + OnMatch);
                }
                if (!string.IsNullOrEmpty(OnNotMatch))
                {
                    result.AppendLine("    onNotMatch: " + OnNotMatch);
                }
                if (!string.IsNullOrEmpty(OnError))
                {
                    result.AppendLine("    onError   : " + OnError);
                }
            }

            return result.ToString();
        }
    }
}
