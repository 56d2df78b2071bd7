/*
 * Holds an immutable set of ingestion configuration values that are fixed at construction and only
 * read afterwards. Two instances are equal exactly when all nine values match. Equals(object)
 * handles null, same-reference and type checks before handing off to the typed Equals. GetHashCode
 * folds the same nine values with the same string comparer, so equal instances hash alike.
 */
namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion
{
    using System;

    internal sealed class IngestionSettings : IEquatable<IngestionSettings>
    {
        /// <summary>The policy's UserIngest values that ShouldIngest carries (0 = no ingestion).</summary>
        public static class IngestionOption
        {
            /// <summary>
            /// ShouldIngest is an int rather than a bool so it can carry these option numbers.
            /// Equals and GetHashCode treat it as a plain integer.
            /// </summary>
            public const int V1 = 1;
            public const int V2 = 2;
        }

        /// <summary>
        /// Arguments are stored as given, with no validation. Null strings are accepted, and both
        /// Equals and GetHashCode tolerate them.
        /// </summary>
        public IngestionSettings(
            string riskBasedProtectionServer,
            bool shouldPutDlpLog,
            bool shouldPutSubject,
            bool shouldPutSubjectHash,
            int shouldIngest,
            bool shouldIngestOnSend,
            TimeSpan ingestionInterval,
            string ingestionFileSuffix,
            string subjectNormalizationPattern)
        {
            RiskBasedProtectionServer = riskBasedProtectionServer;
            ShouldPutDlpLog = shouldPutDlpLog;
            ShouldPutSubject = shouldPutSubject;
            ShouldPutSubjectHash = shouldPutSubjectHash;
            ShouldIngest = shouldIngest;
            ShouldIngestOnSend = shouldIngestOnSend;
            IngestionInterval = ingestionInterval;
            IngestionFileSuffix = ingestionFileSuffix;
            SubjectNormalizationPattern = subjectNormalizationPattern;
        }

        public string RiskBasedProtectionServer { get; }

        public bool ShouldPutDlpLog { get; }

        public bool ShouldPutSubject { get; }

        public bool ShouldPutSubjectHash { get; }

        public int ShouldIngest { get; }

        public bool ShouldIngestOnSend { get; }

        public TimeSpan IngestionInterval { get; }

        public string IngestionFileSuffix { get; }

        public string SubjectNormalizationPattern { get; }

        public bool Equals(IngestionSettings other)
        {
            if (other == null)
            {
                return false;
            }

            // This is only a shortcut. The field comparison below would also return true for the
            // same instance.
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Strings are compared under the invariant culture, so two nulls count as equal and
            // null versus non-null counts as unequal. The TimeSpan compares by its tick count.
            return string.Equals(RiskBasedProtectionServer, other.RiskBasedProtectionServer, StringComparison.InvariantCulture)
                && ShouldPutDlpLog == other.ShouldPutDlpLog
                && ShouldPutSubject == other.ShouldPutSubject
                && ShouldPutSubjectHash == other.ShouldPutSubjectHash
                && ShouldIngest == other.ShouldIngest
                && ShouldIngestOnSend == other.ShouldIngestOnSend
                && IngestionInterval.Equals(other.IngestionInterval)
                && string.Equals(IngestionFileSuffix, other.IngestionFileSuffix, StringComparison.InvariantCulture)
                && string.Equals(SubjectNormalizationPattern, other.SubjectNormalizationPattern, StringComparison.InvariantCulture);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The exact runtime type must match. Because the class is sealed, this rejects any
            // other type before the cast.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((IngestionSettings)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Null strings hash to 0, matching Equals treating two nulls as equal. The
                // invariant-culture comparer keeps the hash consistent with the invariant-culture
                // string comparison in Equals.
                var hashCode = (RiskBasedProtectionServer != null ? StringComparer.InvariantCulture.GetHashCode(RiskBasedProtectionServer) : 0);
                // Each step multiplies by 397 and XORs in the next field, and unchecked lets the
                // product wrap on overflow. For example, 1 * 397 = 397, and XOR with true's hash 1
                // gives 396.
                hashCode = (hashCode * 397) ^ ShouldPutDlpLog.GetHashCode();
                hashCode = (hashCode * 397) ^ ShouldPutSubject.GetHashCode();
                hashCode = (hashCode * 397) ^ ShouldPutSubjectHash.GetHashCode();
                // The int is mixed in directly as its own hash.
                hashCode = (hashCode * 397) ^ ShouldIngest;
                hashCode = (hashCode * 397) ^ ShouldIngestOnSend.GetHashCode();
                hashCode = (hashCode * 397) ^ IngestionInterval.GetHashCode();
                hashCode = (hashCode * 397) ^ (IngestionFileSuffix != null ? StringComparer.InvariantCulture.GetHashCode(IngestionFileSuffix) : 0);
                hashCode = (hashCode * 397) ^ (SubjectNormalizationPattern != null ? StringComparer.InvariantCulture.GetHashCode(SubjectNormalizationPattern) : 0);
                return hashCode;
            }
        }
    }
}
