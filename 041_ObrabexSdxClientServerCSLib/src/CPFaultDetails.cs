/*
 * Extracts the service's fault detail from a SoapException's Detail XML into typed fields. The
 * constructor finds the CPFaultDetails element, either Detail itself or one of its direct
 * children. It writes that element to a memory stream, deserializes it with a shared XmlSerializer
 * and copies every field onto the new instance.
 */
using System.IO;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Serialization;

namespace Obrabex.Sdx.ClientServer.CSLib
{
	[XmlRoot(Namespace = "http://sdx.obrabex.com/namespace/data/1")]
	public class CPFaultDetails
	{

		public string Details;
		public SuggestedActions SuggestedActions;
		public cp.v1.CreatorInfoData CreatorInfo;
		[XmlArray(Namespace = "http://sdx.obrabex.com/namespace/data/1")]
		[XmlArrayItem(Namespace = "http://schemas.microsoft.com/2003/10/Serialization/Arrays")]
		public string[] RequiredPolicyNotes;
		public cp.v1.RestrictionCommon[] RestrictionList;
		public cp.v1.AsRecipientInfo AsRecipientInfo;
		public cp.v1.ResolutionOption[] ResolutionOptions;

		public CPFaultDetails()
		{
		}

		/// <summary>
		/// Any failure during lookup or deserialization is swallowed, so the instance is still
		/// built, with every field left null.
		/// </summary>
		public CPFaultDetails(SoapException e)
			: this()
		{
			try
			{
				XmlNode a = e.Detail;
				if (e.Detail != null)
				{
					XmlNode cpa = null;
					if (a.LocalName == "CPFaultDetails")
					{
						cpa = a;
					}
					else
					{
						// The loop does not stop at a match, so with several CPFaultDetails
						// children the last one is used.
						foreach (XmlNode node in a.ChildNodes)
						{
							if (node.LocalName == "CPFaultDetails")
							{
								cpa = node;
							}
						}
					}
					if (cpa != null)
					{
						using (MemoryStream ms = new MemoryStream())
						{
							using (XmlWriter w = XmlWriter.Create(ms))
							{
								cpa.WriteTo(w);
							}
							// Rewinds only after the writer has been disposed and flushed, so
							// Deserialize reads the whole element from the start.
							ms.Position = 0;
							CPFaultDetails d = (CPFaultDetails)s_serializer.Deserialize(ms);
							Details = d.Details;
							SuggestedActions = d.SuggestedActions;
							CreatorInfo = d.CreatorInfo;
							RequiredPolicyNotes = d.RequiredPolicyNotes;
							RestrictionList = d.RestrictionList;
							AsRecipientInfo = d.AsRecipientInfo;
							ResolutionOptions = d.ResolutionOptions;
						}
					}
				}
			}
			catch { } //details may come back null
		}

		/// <summary>
		/// Shared by every instance and built once for the CPFaultDetails type.
		/// </summary>
		private static readonly XmlSerializer s_serializer = new XmlSerializer(typeof(CPFaultDetails));

	}

}
