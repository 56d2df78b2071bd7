/*
 * Holds a free-text query for a named search clause and writes it in one of two XML shapes.
 * ToString doubles single quotes inside the quoted query.
 */
using System.Xml.Serialization;
using System.ComponentModel;

namespace Obrabex.Sdx.ClientServer.CommonData.Search
{
    [System.Serializable]
    [XmlRoot("ContentSearch", Namespace = ExpressionSerializationFormat.NewNmspace)]
    public class ContentSearchClause : Clause
    {
		[XmlIgnore]
		public string Query;
		public ContentSearchClause() { }
		public ContentSearchClause(string name, string query) : base(name)
		{
			Query = query;
		}
		public override string ToString()
		{
			return string.Format("[{0}] contentSearch '{1}'", Name, (Query ?? string.Empty).Replace("'", "''"));
		}

		/// <summary>
		/// In the new format the getter writes the query attribute; otherwise the Query element is
		/// written. The unused form returns null, so DefaultValue(null) leaves it out. Either form
		/// sets Query when read.
		/// </summary>
		[XmlAttribute("query"), DefaultValue((string)null)]
		public string xml_QueryAttr
		{
			get { return ExpressionSerializationFormat.IsNew ? Query : null; }
			set { Query = value; }
		}
		[XmlElement("Query"), DefaultValue((string)null)]
		public string xml_QueryElem
		{
			get { return ExpressionSerializationFormat.IsNew ? null : Query; }
			set { Query = value; }
		}

		/// <summary>
		/// Only template clauses change: the base expands its own parts first, then the visitor
		/// expands the query.
		/// </summary>
		public override void ExpandTemplate(IExpandVisitor visitor)
		{
			if (!Template)
				return;
			base.ExpandTemplate(visitor);
			Query = visitor.ExpandTemplate(Query);
		}
	}
}
