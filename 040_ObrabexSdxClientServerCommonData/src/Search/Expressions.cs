/*
 * Defines a search query as a tree that XmlSerializer can read and write. Expression nodes apply
 * an Operator to a list of Subexpressions, and Clause subclasses are the leaves that test one
 * named value against a string, wildcard, regex, range, bitmask or Guid. Query is the XML root and
 * turns the tree into UTF-8 bytes. ToString on each node renders a readable form such as "([a] ==
 * 'x' || [n] in [1..5])". Template clauses can rewrite their text through an IExpandVisitor before
 * use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;

namespace Obrabex.Sdx.ClientServer.CommonData.Search
{
    public static class ExpressionSerializationFormat
    {
        public const string NewNmspace = Namespaces.QueryV1;
        /// <summary>True: clause values are written as attributes; false: as elements.</summary>
        public static bool IsNew = true;
    }

    public enum Operator
    {
        And = 0,
        Or = 1,
        Not = 2,
    }

    [Serializable]
    [XmlType(Namespace = Namespaces.QueryV1)]
    [XmlInclude(typeof(Expression)), XmlInclude(typeof(StringMatchClause)), XmlInclude(typeof(StringRangeClause)),
     XmlInclude(typeof(StringWildcardMatchClause)), XmlInclude(typeof(StringRegexpMatchClause)), XmlInclude(typeof(IntMatchClause)),
     XmlInclude(typeof(IntRangeClause)), XmlInclude(typeof(LongMatchClause)), XmlInclude(typeof(LongRangeClause)),
     XmlInclude(typeof(IntBitmaskClause)), XmlInclude(typeof(LongBitmaskClause)), XmlInclude(typeof(GuidMatchClause)),
     XmlInclude(typeof(ContentSearchClause))]
    public abstract class Subexpression
    {
    }

    [Serializable]
    [XmlType(Namespace = Namespaces.QueryV1)]
    public class Expression : Subexpression
    {
        [XmlAttribute("operator")]
        public Operator Operator;

        /// <summary>
        /// Each element name maps to one runtime type, so a child's element name tells the
        /// deserializer which class to create. Children keep their list order.
        /// </summary>
        [XmlElement("Expression", typeof(Expression))]
        [XmlElement("StringMatch", typeof(StringMatchClause))]
        [XmlElement("StringRange", typeof(StringRangeClause))]
        [XmlElement("StringWildcardMatch", typeof(StringWildcardMatchClause))]
        [XmlElement("StringRegexpMatch", typeof(StringRegexpMatchClause))]
        [XmlElement("IntMatch", typeof(IntMatchClause))]
        [XmlElement("IntRange", typeof(IntRangeClause))]
        [XmlElement("LongMatch", typeof(LongMatchClause))]
        [XmlElement("LongRange", typeof(LongRangeClause))]
        [XmlElement("IntBitmaskMatch", typeof(IntBitmaskClause))]
        [XmlElement("LongBitmaskMatch", typeof(LongBitmaskClause))]
        [XmlElement("GuidMatch", typeof(GuidMatchClause))]
        [XmlElement("ContentSearch", typeof(ContentSearchClause))]
        public List<Subexpression> Data = new List<Subexpression>();

        public Expression() { }

        public Expression(Operator op, params Subexpression[] data)
        {
            Operator = op;
            // A null params array gives an empty list, while null items inside the array are kept.
            Data.AddRange(data ?? Array.Empty<Subexpression>());
        }

        public override string ToString()
        {
            // An Or node over [a] == 'x' and [n] in [1..5] prints "([a] == 'x' || [n] in [1..5])".
            // A Not node with two children prints "!(A && B)", and null children print as empty
            // text.
            var inner = string.Join(Operator == Operator.Or ? " || " : " && ", Data.Select(x => x?.ToString()));
            return (Operator == Operator.Not ? "!(" : "(") + inner + ")";
        }
    }

    [Serializable]
    [XmlType(Namespace = Namespaces.QueryV1)]
    public abstract class Clause : Subexpression
    {
        [XmlAttribute("name")]
        public string Name;

        /// <summary>Marks a clause whose text holds [[template]] variables.</summary>
        [XmlAttribute("template"), System.ComponentModel.DefaultValue(false)]
        public bool Template;

        protected Clause() { }
        protected Clause(string name) { Name = name; }

        /// <summary>
        /// The base only expands Name. StringMatchClause also expands its Value; the other clause
        /// types here leave their values as written.
        /// </summary>
        public virtual void ExpandTemplate(IExpandVisitor visitor)
        {
            if (Template)
                Name = visitor.ExpandTemplate(Name);
        }

        /// <summary>
        /// Single quotes are doubled, so "it's" prints as 'it''s', and null prints as ''.
        /// </summary>
        protected static string Quote(string s) => "'" + (s ?? string.Empty).Replace("'", "''") + "'";
    }

    [Serializable]
    [XmlType(Namespace = Namespaces.QueryV1)]
    public class StringMatchClause : Clause
    {
        [XmlAttribute("value")]
        public string Value;
        public StringMatchClause() { }
        public StringMatchClause(string name, string value) : base(name) { Value = value; }
        public override string ToString() => string.Format("[{0}] == {1}", Name, Quote(Value));
        public override void ExpandTemplate(IExpandVisitor visitor)
        {
            base.ExpandTemplate(visitor);
            if (Template) Value = visitor.ExpandTemplate(Value);
        }
    }

    [Serializable]
    [XmlType(Namespace = Namespaces.QueryV1)]
    public class StringWildcardMatchClause : Clause
    {
        [XmlAttribute("value")]
        public string Value;
        public StringWildcardMatchClause() { }
        public StringWildcardMatchClause(string name, string value) : base(name) { Value = value; }
        public override string ToString() => string.Format("[{0}] like {1}", Name, Quote(Value));

        /// <summary>
        /// True when the text holds '*' or '?'. Null is false.
        /// </summary>
        public static bool IsWildcard(string s) => s != null && s.IndexOfAny(new[] { '*', '?' }) >= 0;

        /// <summary>'*' matches any run of characters and '?' one character; the whole input must match.</summary>
        public static string WildcardToRegex(string wildcard)
        {
            // Regex.Escape turns '*' and '?' into "\*" and "\?", and those are then swapped for
            // ".*" and ".". "a*.txt" becomes "^a.*\.txt$".
            return "^" + Regex.Escape(wildcard ?? string.Empty).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
        }
    }

    [Serializable]
    [XmlType(Namespace = Namespaces.QueryV1)]
    public class StringRegexpMatchClause : Clause
    {
        [XmlAttribute("value")]
        public string Value;
        public StringRegexpMatchClause() { }
        public StringRegexpMatchClause(string name, string value) : base(name) { Value = value; }
        public override string ToString() => string.Format("[{0}] ~ {1}", Name, Quote(Value));
    }

    [Serializable]
    [XmlType(Namespace = Namespaces.QueryV1)]
    public class StringRangeClause : Clause
    {
        [XmlAttribute("notBefore")]
        public string NotBefore;
        [XmlAttribute("notAfter")]
        public string NotAfter;
        public StringRangeClause() { }
        public StringRangeClause(string name, string notBefore, string notAfter) : base(name) { NotBefore = notBefore; NotAfter = notAfter; }
        public override string ToString() => string.Format("[{0}] in [{1}..{2}]", Name, Quote(NotBefore), Quote(NotAfter));
    }

    [Serializable]
    [XmlType(Namespace = Namespaces.QueryV1)]
    public class IntMatchClause : Clause
    {
        [XmlAttribute("value")]
        public int Value;
        public IntMatchClause() { }
        public IntMatchClause(string name, int value) : base(name) { Value = value; }
        public override string ToString() => string.Format("[{0}] == {1}", Name, Value);
    }

    [Serializable]
    [XmlType(Namespace = Namespaces.QueryV1)]
    public class IntRangeClause : Clause
    {
        /// <summary>
        /// Open bounds by default, so an attribute missing from the XML leaves that side unbounded
        /// after deserializing.
        /// </summary>
        [XmlAttribute("notBefore")]
        public int NotBefore = int.MinValue;
        [XmlAttribute("notAfter")]
        public int NotAfter = int.MaxValue;
        public IntRangeClause() { }
        public IntRangeClause(string name, int notBefore, int notAfter) : base(name) { NotBefore = notBefore; NotAfter = notAfter; }
        public override string ToString() => string.Format("[{0}] in [{1}..{2}]", Name, NotBefore, NotAfter);
    }

    [Serializable]
    [XmlType(Namespace = Namespaces.QueryV1)]
    public class LongMatchClause : Clause
    {
        [XmlAttribute("value")]
        public long Value;
        public LongMatchClause() { }
        public LongMatchClause(string name, long value) : base(name) { Value = value; }
        public override string ToString() => string.Format("[{0}] == {1}", Name, Value);
    }

    [Serializable]
    [XmlType(Namespace = Namespaces.QueryV1)]
    public class LongRangeClause : Clause
    {
        /// <summary>
        /// Same open defaults as IntRangeClause, using the long limits.
        /// </summary>
        [XmlAttribute("notBefore")]
        public long NotBefore = long.MinValue;
        [XmlAttribute("notAfter")]
        public long NotAfter = long.MaxValue;
        public LongRangeClause() { }
        public LongRangeClause(string name, long notBefore, long notAfter) : base(name) { NotBefore = notBefore; NotAfter = notAfter; }
        public override string ToString() => string.Format("[{0}] in [{1}..{2}]", Name, NotBefore, NotAfter);
    }

    [Serializable]
    [XmlType(Namespace = Namespaces.QueryV1)]
    public class IntBitmaskClause : Clause
    {
        [XmlAttribute("mask")]
        public int Mask;
        [XmlAttribute("value")]
        public int Value;
        public IntBitmaskClause() { }
        public IntBitmaskClause(string name, int mask, int value) : base(name) { Mask = mask; Value = value; }
        /// <summary>
        /// Mask 6 and value 2 on "flags" print "([flags] &amp; 6) == 2".
        /// </summary>
        public override string ToString() => string.Format("([{0}] & {1}) == {2}", Name, Mask, Value);
    }

    [Serializable]
    [XmlType(Namespace = Namespaces.QueryV1)]
    public class LongBitmaskClause : Clause
    {
        [XmlAttribute("mask")]
        public long Mask;
        [XmlAttribute("value")]
        public long Value;
        public LongBitmaskClause() { }
        public LongBitmaskClause(string name, long mask, long value) : base(name) { Mask = mask; Value = value; }
        public override string ToString() => string.Format("([{0}] & {1}) == {2}", Name, Mask, Value);
    }

    [Serializable]
    [XmlType(Namespace = Namespaces.QueryV1)]
    public class GuidMatchClause : Clause
    {
        [XmlAttribute("value")]
        public Guid Value;
        public GuidMatchClause() { }
        public GuidMatchClause(string name, Guid value) : base(name) { Value = value; }
        /// <summary>
        /// The doubled braces print literal braces around the Guid: "[id] == {…}".
        /// </summary>
        public override string ToString() => string.Format("[{0}] == {{{1}}}", Name, Value);
    }

    /// <summary>A search query sent to the server.</summary>
    [Serializable]
    [XmlRoot("Query", Namespace = Namespaces.QueryV1)]
    [XmlType(Namespace = Namespaces.QueryV1)]
    public class Query
    {
        public Expression Expression;

        public Query() { }
        public Query(Expression expression) { Expression = expression; }

        /// <summary>
        /// The writer is disposed before ToArray so its buffered output reaches the stream.
        /// UTF8Encoding(false) writes no byte-order mark, and a new XmlSerializer is built on each
        /// call.
        /// </summary>
        public byte[] Serialize()
        {
            using (var ms = new MemoryStream())
            {
                using (var w = XmlWriter.Create(ms, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                    new XmlSerializer(typeof(Query)).Serialize(w, this);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// A query without an expression prints as empty text.
        /// </summary>
        public override string ToString() => Expression?.ToString() ?? string.Empty;
    }
}
