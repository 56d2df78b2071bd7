/*
 * Builds the model behind the Properties tab from a package's media info and the classification
 * policy. Build first creates the model with its text and date fields and stores it in
 * _packagePropertiesModel. SetClassifications and SetStatus then fill the list and selection
 * fields on that same instance, so they only work after Build has assigned it. Create returns a
 * new builder, and each call to Build replaces the stored model.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Obrabex.ControlLibraries.PackageProperties.Extensions;
using Obrabex.ControlLibraries.PackageProperties.Models.PropertiesTab;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;

namespace Obrabex.ControlLibraries.PackageProperties.Builders
{
    internal sealed class PropertiesModelBuilder
    {
        /// <summary>
        /// Model being filled. Build assigns it, and both Set methods read and write it.
        /// </summary>
        private PropertiesTabModel _packagePropertiesModel;

        private void SetStatus(MediaInfo mediaInfo)
        {
            // Submitted and Completed are always offered, in that order.
            var items =
                new List<Selection>
                {
                    new Selection(MediaStatus.Submitted),
                    new Selection(MediaStatus.Completed)
                };

            // The package's own status is appended only when it is neither of the two. This keeps
            // exactly one entry per key, so the Single lookup below finds one match. For example,
            // any other status gives three entries with the current one last.
            if (items.All(x => x.Key != mediaInfo.Status.ToString()))
            {
                items.Add(new Selection(mediaInfo.Status));
            }

            _packagePropertiesModel.Status = items;
            _packagePropertiesModel.SelectedStatus = _packagePropertiesModel.Status.Single(x => x.Key == mediaInfo.Status.ToString());
        }

        private void SetClassifications(ClassificationPolicy classificationPolicy, MediaInfo mediaInfo)
        {
            var classifications = new List<ClassificationModel>();

            // Root labels are those whose name is empty or has nothing after its first backslash.
            // They are never listed.
            var shownItems = classificationPolicy.Labels.Where(x => !x.IsRootLabel());

            foreach (var label in shownItems)
            {
                var isSelected = mediaInfo.Properties.SecurityLabelId != null && mediaInfo.Properties.SecurityLabelId.Equals(label.Id);
                // A label marked hidden from properties is still listed when it is the package's
                // current label, so the current classification always appears.
                if (!label.ShowInProperties && !isSelected)
                {
                    continue;
                }

                // The formatted name is written back onto the policy's label object itself, and
                // the model gets that same text.
                label.Name = label.Name.GetFormattedLabel();
                classifications.Add(new ClassificationModel(label.Name, label.Description, label.Id));

                if (isSelected)
                {
                    // If no listed label matches the package's label id, SelectedClassification
                    // stays null.
                    _packagePropertiesModel.SelectedClassification = classifications.Single(x => x.Id == label.Id);
                }
            }

            _packagePropertiesModel.Classification = classifications;
        }
        
        public PropertiesTabModel Build(MediaInfo mediaInfo, ClassificationPolicy classificationPolicy)
        {
            // A missing input gives a model with null fields and lists, and both date flags false.
            if (mediaInfo == null || classificationPolicy == null)
            {
                return new PropertiesTabModel(null, null, null, null, null, null);
            }

            // Registration time is converted to local time and formatted with the invariant
            // culture. Tags are joined with "; ", so ["a","b"] becomes "a; b".
            // UpdateMediaPropertiesModel splits that text on ';' and trims it back into a list.
            _packagePropertiesModel =
                new PropertiesTabModel
                (
                    packageLabel: mediaInfo.Contents.MediaLabel,
                    registeredAt: mediaInfo.RegistrationUtc.ToLocalTime()
                        .ToString(CultureInfo.InvariantCulture),
                    subject: mediaInfo.Properties.Description,
                    tags: string.Join("; ", mediaInfo.Properties.TagList),
                    validFrom: mediaInfo.Properties.NotBeforeUtc,
                    validUntil: mediaInfo.Properties.NotAfterUtc
                );

            // Both helpers need the model created above. They fill separate fields, so their
            // relative order does not matter.
            SetClassifications(classificationPolicy, mediaInfo);
            SetStatus(mediaInfo);

            return _packagePropertiesModel;
        }

        public static PropertiesModelBuilder Create()
        {
            return new PropertiesModelBuilder();
        }
    }
}
