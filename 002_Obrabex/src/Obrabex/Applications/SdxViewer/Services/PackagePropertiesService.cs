/*
 * Loads and saves package properties through the session requirements. PackageProperties fetches
 * media info and builds a PackagePropertiesModel with the classification policy.
 * UpdatePackageProperties converts an edited model into MediaProperties and submits it.
 */
using System;
using Obrabex.Applications.SdxViewer.Builder;
using Obrabex.Applications.SdxViewer.Models;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Libraries.SessionRequirements;
using System.Linq;

namespace Obrabex.Applications.SdxViewer.Services
{
    public class PackagePropertiesService : IPackagePropertiesService
    {
        private readonly IRequireMediaInformation _requireMediaInformation;
        private readonly IRequireUpdateProperties _requireUpdateProperties;

        /// <summary>
        /// A new instance is created for each update, so values from an earlier update do not carry over.
        /// </summary>
        private MediaProperties _properties = new MediaProperties();

        public PackagePropertiesService(IRequireMediaInformation requireMediaInformation, IRequireUpdateProperties requireUpdateProperties)
        {
            _requireMediaInformation = requireMediaInformation;
            _requireUpdateProperties = requireUpdateProperties;
        }

        public PackagePropertiesModel PackageProperties(MediaId packageId, ClassificationPolicy classificationPolicy)
        {
			// Uses the same component set as AccessService; a null media info yields a null model
			// rather than an exception.
			var mediaInfoComponents = MediaInfoComponents.MEDIA_INFO_CORE |
		                              MediaInfoComponents.MEDIA_INFO_RECIPIENTS |
		                              MediaInfoComponents.MEDIA_INFO_RECEIPTS |
		                              MediaInfoComponents.MEDIA_INFO_CLASSIFICATION_POLICY;

			var mediaInfo = _requireMediaInformation.ProvideMediaInfo(packageId, mediaInfoComponents);

			if (mediaInfo != null)
            {
                return PropertiesModelBuilder.Create().WithMediaInfo(mediaInfo).WithClassificationPolicy(classificationPolicy).Build();
            }

            return null;
        }

        public void UpdatePackageProperties(MediaId mediaId, ClassificationPolicy classificationPolicy, PackagePropertiesModel packagePropertiesModel)
        {
            _properties = new MediaProperties();
            _properties.Description = packagePropertiesModel.Subject;
            // Tags are split on ';', trimmed, and empty pieces are dropped: " a; b;;c " becomes
            // ["a","b","c"]. Null Tags leaves TagList null.
            _properties.TagList = packagePropertiesModel.Tags?.Split(';').Select(s => s.Trim()).Where(x => x.Length > 0).ToArray();
            // ToUniversalTime treats Local and Unspecified values as local time and leaves Utc
            // values unchanged; null dates stay null.
            _properties.NotBeforeUtc = packagePropertiesModel.ValidFrom?.ToUniversalTime();
            _properties.NotAfterUtc = packagePropertiesModel.ValidUntil?.ToUniversalTime();

            // A null policy, or no label with the selected classification's Id, leaves the label
            // fields unset; Find returns the first match.
            var securityLabel = classificationPolicy?.Labels.Find(x => x.Id.Equals(packagePropertiesModel.SelectedClassification.Id));
            if (securityLabel != null)
            {
                _properties.SecurityLabelId = securityLabel.Id; 
                _properties.SecurityLabelName = securityLabel.Name;
            }

            // Only the fields set above are filled in, and null is passed as the third argument.
            _requireUpdateProperties.UpdateProperties(mediaId, _properties, null);
        }
    }
}
