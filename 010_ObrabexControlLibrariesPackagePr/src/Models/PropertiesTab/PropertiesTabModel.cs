/*
 * Editable state of the Properties tab. It holds package text fields, two optional dates each
 * paired with an enabled flag, and the status and classification choices with their current
 * selections. The constructors build an empty model, a model from raw values that derives the
 * flags, a full model, and a copy. Equality compares field by field, but ignores the date behind a
 * disabled flag, and GetHashCode follows the same rule, so equal models hash alike.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Obrabex.ControlLibraries.PackageProperties.Models.PropertiesTab
{
    public sealed class PropertiesTabModel : IEquatable<PropertiesTabModel>
    {
        /// <summary>
        /// All references stay null, both dates are default(DateTime), and both flags are false.
        /// </summary>
        public PropertiesTabModel()
        {
        }

        public PropertiesTabModel(
            string packageLabel,
            string registeredAt,
            string subject,
            string tags,
            DateTime? validFrom,
            DateTime? validUntil
            )
        {
            PackageLabel = packageLabel;
            RegisteredAt = registeredAt;
            Subject = subject;
            Tags = tags;
            // Each flag records whether a date was supplied. A missing date is replaced with the
            // current local time so the property still holds a value. Its flag stays false, so
            // UpdateMediaPropertiesModel sends null for it.
            ValidFromEnabled = validFrom.HasValue;
            ValidUntilEnabled = validUntil.HasValue;
            ValidFrom = validFrom ?? DateTime.Now;
            ValidUntil = validUntil ?? DateTime.Now;
        }

        /// <summary>
        /// Runs the six-value constructor first, then sets the lists and selections. The selections
        /// are not checked against the lists.
        /// </summary>
        public PropertiesTabModel(
            string packageLabel,
            string registeredAt,
            string subject,
            string tags,
            DateTime? validFrom,
            DateTime? validUntil,
            ClassificationModel selectedClassification,
            Selection selectedStatus,
            IEnumerable<ClassificationModel> classificationModels,
            IEnumerable<Selection> statusSelections)
            : this(
                packageLabel,
                registeredAt,
                subject,
                tags,
                validFrom,
                validUntil
            )
        {
            SelectedClassification = selectedClassification;
            SelectedStatus = selectedStatus;
            Classification = classificationModels;
            Status = statusSelections;
        }

        [SuppressMessage("ReSharper", "ConvertToAutoPropertyWhenPossible", Justification = "Clone")]
        public PropertiesTabModel(PropertiesTabModel originalModel)
        {
            PackageLabel = originalModel.PackageLabel;
            RegisteredAt = originalModel.RegisteredAt;
            Subject = originalModel.Subject;
            Tags = originalModel.Tags;
            ValidFrom = originalModel.ValidFrom;
            ValidUntil = originalModel.ValidUntil;
            ValidFromEnabled = originalModel.ValidFromEnabled;
            ValidUntilEnabled = originalModel.ValidUntilEnabled;
            Status = originalModel.Status;
            Classification = originalModel.Classification;
            SelectedStatus = originalModel.SelectedStatus;
            SelectedClassification = originalModel.SelectedClassification;
        }

        public string PackageLabel { get; set; }

        public string RegisteredAt { get; set; }

        public string Subject { get; set; }

        public string Tags { get; set; }

        /// <summary>
        /// Status choices. Entries are matched by Key, the enum name.
        /// </summary>
        public IEnumerable<Selection> Status { get; set; }

        public IEnumerable<ClassificationModel> Classification { get; set; }

        /// <summary>
        /// Meaningful only while ValidFromEnabled is true.
        /// </summary>
        public DateTime ValidFrom { get; set; }

        public bool ValidFromEnabled { get; set; }

        public bool ValidUntilEnabled { get; set; }

        /// <summary>
        /// Meaningful only while ValidUntilEnabled is true.
        /// </summary>
        public DateTime ValidUntil { get; set; }

        public ClassificationModel SelectedClassification { get; set; }

        public Selection SelectedStatus { get; set; }
        
        /// <summary>
        /// Strings compare by ordinal value. ClassificationModel and Selection do not override
        /// Equals, so the two selections compare by reference.
        /// </summary>
        public bool Equals(PropertiesTabModel other)
        {
            if (other == null)
            {
                return false;
            }
            
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Status and Classification compare by reference, so only a shared or copied list
            // counts as equal. The enabled flags must match, and an enabled date must match too.
            return PackageLabel == other.PackageLabel && RegisteredAt == other.RegisteredAt && Subject == other.Subject && Tags == other.Tags && Equals(Status, other.Status) && Equals(Classification, other.Classification) && ValidFromEnabled == other.ValidFromEnabled && (!ValidFromEnabled || ValidFrom.Equals(other.ValidFrom)) && ValidUntilEnabled == other.ValidUntilEnabled && (!ValidUntilEnabled || ValidUntil.Equals(other.ValidUntil)) && Equals(SelectedClassification, other.SelectedClassification) && Equals(SelectedStatus, other.SelectedStatus);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Any other type, or null, is not equal.
            return obj is PropertiesTabModel model && Equals(model);
        }

#pragma warning disable CA1307
        /// <summary>
        /// Each field's hash is folded in by multiplying by 397 and XOR-ing. Overflow wraps in the
        /// default unchecked context. A disabled date adds 0, matching Equals, which ignores it. A
        /// model with every reference null and both flags false hashes to 0.
        /// </summary>
        public override int GetHashCode()
        {
            return (((((((((((PackageLabel != null ? PackageLabel.GetHashCode() : 0) * 397 ^ (RegisteredAt != null ? RegisteredAt.GetHashCode() : 0)) * 397 ^ (Subject != null ? Subject.GetHashCode() : 0)) * 397 ^ (Tags != null ? Tags.GetHashCode() : 0)) * 397 ^ (Status != null ? Status.GetHashCode() : 0)) * 397 ^ (Classification != null ? Classification.GetHashCode() : 0)) * 397 ^ (ValidFromEnabled ? ValidFrom.GetHashCode() : 0)) * 397 ^ ValidFromEnabled.GetHashCode()) * 397 ^ ValidUntilEnabled.GetHashCode()) * 397 ^ (ValidUntilEnabled ? ValidUntil.GetHashCode() : 0)) * 397 ^ (SelectedClassification != null ? SelectedClassification.GetHashCode() : 0)) * 397 ^ (SelectedStatus != null ? SelectedStatus.GetHashCode() : 0);
        }
#pragma warning restore
    }
}
