/*
 * Editable package properties that PackagePropertiesService.UpdatePackageProperties sends back to
 * the server. On that path Tags is split on semicolons, and the Id of the selected classification
 * picks the security label.
 */
using System;
using System.Collections.Generic;

namespace Obrabex.Applications.SdxViewer.Models
{
    public class PackagePropertiesModel
    {
        public PackagePropertiesModel(string packageLabel, string registeredAt, string contents, string subject, string tags, DateTime validFrom, DateTime validUntil)
        {
            PackageLabel = packageLabel;
            RegisteredAt = registeredAt;
            Contents = contents;
            Subject = subject;
            Tags = tags;
            ValidFrom = validFrom;
            ValidUntil = validUntil;
        }

        /// <summary>
        /// Leaves every property null; neither constructor fills Status, Classification or the two
        /// selections.
        /// </summary>
        public PackagePropertiesModel()
        {
            // This is an intentional blank
        }

        public string PackageLabel { get; set; }

        public string RegisteredAt { get; set; }

        public string Contents { get; set; }

        public string Subject { get; set; }

        public string Tags { get; set; }

        public List<Selection> Status { get; set; }

        public IEnumerable<ClassificationModel> Classification { get; set; }

        public DateTime? ValidFrom { get; set; }

        public DateTime? ValidUntil { get; set; }

        /// <summary>
        /// The setter is internal, so only code in this assembly can change the selection.
        /// </summary>
        public ClassificationModel SelectedClassification { get; internal set; }

        public Selection SelectedStatus { get; internal set; }
    }
}
