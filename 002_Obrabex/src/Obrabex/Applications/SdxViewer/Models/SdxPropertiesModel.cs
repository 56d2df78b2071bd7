/*
 * Immutable pair of a media id and its classification policy, the same two values that
 * PackagePropertiesService takes to load or update properties.
 */
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using GalaSoft.MvvmLight.Ioc;

namespace Obrabex.Applications.SdxViewer.Models
{
    internal sealed class SdxPropertiesModel
    {
        public MediaId MediaId { get; }

        public ClassificationPolicy ClassificationPolicy { get; }

        public SdxPropertiesModel(MediaId mediaId, ClassificationPolicy classificationPolicy)
        {
            MediaId = mediaId;
            ClassificationPolicy = classificationPolicy;
        }
    }
}
