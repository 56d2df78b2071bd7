/*
 * Turns a media record and a classification policy into the editable package properties model
 * shown by the viewer. A caller creates the builder, supplies both inputs through the fluent With
 * methods and then calls Build. Build creates the model from the media fields and afterwards fills
 * its classification and status choices. Both inputs must be set first, because Build reads them
 * without null checks. Each call replaces the model held in the shared field.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Obrabex.Applications.SdxViewer.Models;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.Applications.SdxViewer.Builder
{
    internal sealed class PropertiesModelBuilder
    {
        /// <summary>
        /// Holds the model under construction; it is created by Build and then filled by
        /// SetClassifications and SetStatus.
        /// </summary>
        private PackagePropertiesModel _packagePropertiesModel;
        private MediaInfo _mediaInfo;
        private ClassificationPolicy _classificationPolicy;

        /// <summary>
        /// Private, so instances come only from Create.
        /// </summary>
        private PropertiesModelBuilder()
        {
        }

        public static PropertiesModelBuilder Create()
        {
            return new PropertiesModelBuilder();
        }

        public PropertiesModelBuilder WithMediaInfo(MediaInfo mediaInfo)
        {
            _mediaInfo = mediaInfo;

            return this;
        }

        public PropertiesModelBuilder WithClassificationPolicy(ClassificationPolicy classificationPolicy)
        {
            _classificationPolicy = classificationPolicy;

            return this;
        }

        /// <summary>
        /// Fills Status with the choices offered for the current media status and selects the
        /// current one. Pending and Active can switch to each other, while any other status is
        /// offered alone.
        /// </summary>
        private void SetStatus()
        {
            _packagePropertiesModel.Status = new List<Selection>();

            switch (_mediaInfo.Status)
            {
                // The current status is listed first, then the other one. For example, Pending
                // yields [Pending, Active] with Pending selected.
                case MediaStatus.Pending:
                    _packagePropertiesModel.Status.Add(new Selection(MediaStatus.Pending.ToString(), Utilities.MediaStatusToDisplay(MediaStatus.Pending)));
                    _packagePropertiesModel.Status.Add(new Selection(MediaStatus.Active.ToString(), Utilities.MediaStatusToDisplay(MediaStatus.Active)));
                    // Single finds exactly one match, because the keys are the two distinct enum
                    // names just added.
                    _packagePropertiesModel.SelectedStatus = _packagePropertiesModel.Status.Single(x => x.Key == _mediaInfo.Status.ToString());
                    break;

                case MediaStatus.Active:
                    _packagePropertiesModel.Status.Add(new Selection(MediaStatus.Active.ToString(), Utilities.MediaStatusToDisplay(MediaStatus.Active)));
                    _packagePropertiesModel.Status.Add(new Selection(MediaStatus.Pending.ToString(), Utilities.MediaStatusToDisplay(MediaStatus.Pending)));
                    _packagePropertiesModel.SelectedStatus = _packagePropertiesModel.Status.Single(x => x.Key == _mediaInfo.Status.ToString());
                    break;

                // Any other status is the only entry, so the selection cannot be moved to Pending
                // or Active from here.
                default:
                    _packagePropertiesModel.Status.Add(new Selection(_mediaInfo.Status.ToString(), Utilities.MediaStatusToDisplay(_mediaInfo.Status)));
                    _packagePropertiesModel.SelectedStatus = _packagePropertiesModel.Status.Single(x => x.Key == _mediaInfo.Status.ToString());
                    break;
            }
        }

        /// <summary>
        /// Builds the classification list from the policy's non-root labels. It keeps the labels
        /// marked for display plus the label already on the media, and selects that label.
        /// </summary>
        private void SetClassifications(ClassificationPolicy classificationPolicy)
        {
            List<ClassificationModel> classifications = new List<ClassificationModel>();

            foreach (var label in classificationPolicy.Labels.Where(x => !Utilities.IsRootLabel(x)))
            {
                // A null SecurityLabelId means the media has no label, so no entry gets selected.
                bool isSelectedClassification = _mediaInfo.Properties.SecurityLabelId != null && _mediaInfo.Properties.SecurityLabelId.Equals(label.Id);

                // A hidden label is still added when it is the media's current one, so a selected
                // classification is always present in the list.
                if (label.ShowInProperties || isSelectedClassification)
                {
                    // Writes the formatted name back onto the policy's label object, so the policy
                    // passed in is changed as well.
                    label.Name = Utilities.GetFormattedLabel(label.Name);

                    classifications.Add(new ClassificationModel(label.Name, label.Description, label.Id));

                    if (isSelectedClassification)
                    {
                        // Single expects one entry with this Id; a policy listing the same Id
                        // twice makes it throw.
                        _packagePropertiesModel.SelectedClassification = classifications.Single(x => x.Id == label.Id);
                    }
                }
            }

            _packagePropertiesModel.Classification = classifications;
        }

        /// <summary>
        /// Must be called after WithMediaInfo and WithClassificationPolicy.
        /// </summary>
        public PackagePropertiesModel Build()
        {
            // Registration time is converted to local time and written with the invariant culture.
            // Tags are joined with "; ", so [a, b] becomes "a; b". A missing validity window
            // defaults to now through one month from now.
            _packagePropertiesModel = new PackagePropertiesModel(
                _mediaInfo.Contents.MediaLabel,
                _mediaInfo.RegistrationUtc.ToLocalTime().ToString(CultureInfo.InvariantCulture),
                Utilities.FormatContentsSummary(_mediaInfo.Contents),
                _mediaInfo.Properties.Description,
                string.Join("; ", _mediaInfo.Properties.TagList),
				_mediaInfo.Properties.NotBeforeUtc ?? System.DateTime.Now,
                _mediaInfo.Properties.NotAfterUtc ?? System.DateTime.Now.AddMonths(1));

            // Both steps write into the model just created, so they must run after it.
            SetClassifications(_classificationPolicy);
            SetStatus();

            return _packagePropertiesModel;
        }
    }
}
