/*
 * MvvmLight message asking for the properties of the package identified by MediaId, together with
 * the ClassificationPolicy to use; both values are fixed at construction.
 */
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using GalaSoft.MvvmLight.Messaging;

namespace Obrabex.Applications.SdxViewer.Messages
{
	internal class ShowPropertiesMessage : MessageBase
	{
		public MediaId MediaId { get; }
		
		public ClassificationPolicy ClassificationPolicy { get; }

		public ShowPropertiesMessage(MediaId mediaId, ClassificationPolicy classificationPolicy)
		{
			MediaId = mediaId;
			ClassificationPolicy = classificationPolicy;
		}
	}
}
