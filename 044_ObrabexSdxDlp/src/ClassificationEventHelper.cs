/*
 * Builds classification artifacts from a single IClassificationConfig. The constructor captures
 * the classification and DEM policies and the classifier setup id. CreateEngine, CreateStamp and
 * CreateBannerStyles then draw on those captured values. CreateStamp combines issuer details from
 * the config, the label, the tags and a content reference from ToContentReference into a read-only
 * stamp, and links it to an earlier stamp only when that stamp shares the setup id.
 * CreateBannerStyles takes the per-label DEM text and expands its header, footer and watermark
 * templates. MinHashingResultWithStamp carries a hashing result together with a serialized stamp
 * string.
 */
using System;
using Obrabex.Sdx.ClassificationCore;
using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.DocumentFormat;
using Obrabex.Sdx.DocumentFormat.Hashing;

namespace Obrabex.Sdx.Dlp
{
    public class ClassificationEventHelper
    {
        private readonly ClassificationPolicy _classificationPolicy;
        private readonly string _classificationPolicyId;
        private readonly DEMPolicy _demPolicy;
        private readonly Guid _setupId;
        private readonly IClassificationConfig _config;

        public ClassificationEventHelper(IClassificationConfig classificationConfig)
        {
            _config = classificationConfig;

            _classificationPolicy = classificationConfig.ClassificationPolicy;
            _demPolicy = classificationConfig.DemPolicy;
            _classificationPolicyId = classificationConfig.ClassificationPolicyId;

            // Both policies are required, so a config lacking either one fails construction with
            // ApplicationException. Because of this check, the other members can use
            // _classificationPolicy and _demPolicy without null checks.
            if (_classificationPolicy == null || _demPolicy == null)
            {
                throw new ApplicationException("No Classification policy found");
            }

            // The policy is known to be non-null here. A missing Classifier or SetupId gives
            // Guid.Empty, and that value becomes the SetupId of every stamp this instance creates.
            _setupId = _classificationPolicy?.Classifier?.SetupId ?? Guid.Empty;
        }
        public DEMPolicy DemPolicy => _demPolicy;

        public ClassificationPolicy ClassificationPolicy => _classificationPolicy;

        /// <summary>
        /// The clock is read from the config on each access rather than captured, so it follows
        /// whatever Now the config reports.
        /// </summary>
        public DateTime UtcNow => _config.Now.ToUniversalTime();
        /// <summary>
        /// Create engine using provided or default hashing configuration
        /// </summary>
        /// <param name="configuration"></param>
        /// <returns></returns>
        public DocumentFormatExtractor CreateEngine(MinHasherConfiguration configuration = null)
        {
            // An explicit configuration always wins. Otherwise a configuration is built from the
            // policy classifier's hashing configuration, and a null argument is passed when the
            // policy has no classifier.
            var hashingConfiguration = configuration ?? new MinHasherConfiguration(_classificationPolicy.Classifier?.HashingConfiguration);
            return new DocumentFormatExtractor(hashingConfiguration);
        }

        /// <summary>
        /// Create a new classification/content stamp (normally associated with the channel prior to transmission)
        /// </summary>
        /// <param name="label"></param>
        /// <param name="tags"></param>
        /// <param name="previousStamp"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public IClassificationStamp CreateStamp(SecurityLabel label, string[] tags = null, MinHashingResult content = null, IClassificationStamp previousStamp = null)
        {
            // PreviousId chains only to a stamp from the same setup. For example, a previous stamp
            // whose SetupId differs from _setupId gives PreviousId null and starts a new chain. A
            // null label yields empty details, and null tags become an empty array.
            var stamp = new ClassificationStamp
            {
                Issuer = new ClassificationStampIssuer
                {
                    OrgId = _config.OrganizationId,
                    PolicyId = _classificationPolicyId,
                    User = _config.UserPrincipalName,
                    UserAgent = _config.UserAgent
                },
                PreviousId = previousStamp != null && previousStamp.SetupId == _setupId ? previousStamp.Id : (Guid?)null,
                SetupId = _setupId,
                TimeUtc = _config.Now.ToUniversalTime(),
                Content = ToContentReference(content),
                Details = label != null ? new ClassificationDetails
                {
                    ClassificationId = label.Id,
                    ClassificationName = label.Name,
                    Sensitivity = label.Sensitivity,
                    Tags = tags ?? new string[0]
                }
                : ClassificationDetails.CreateEmpty()
            };
            return stamp.ToReadonly();
        }

        /// <summary>
        /// Create a set of appropriate styles for a selected label
        /// </summary>
        /// <param name="label"></param>
        /// <param name="expander">Template expander for templates</param>
        /// <returns></returns>
        public ClassificationBanners CreateBannerStyles(SecurityLabel label, TemplateExpander expander)
        {
            // The client-extraction text is looked up by label id, and a null label passes a null
            // id. The expander must be non-null, because it is called for all three templates.
            var text = _demPolicy.GetDEMText(DEMType.ClientExtraction, null, label?.Id);
            return new ClassificationBanners(text.DcStyle, text.DcHeaderStyle, text.DcFooterStyle, text.DcWatermarkStyle)
            {
                HeaderText = expander.Expand(text.DcHeaderTemplate),
                FooterText = expander.Expand(text.DcFooterTemplate),
                WatermarkText = expander.Expand(text.DcWatermarkTemplate)
            };
        }

        /// <summary>
        /// Convert minhashing result to json serializeable form
        /// </summary>
        /// <param name="hashingResult"></param>
        /// <returns></returns>
        public static ContentReference ToContentReference(MinHashingResult hashingResult)
        {
            // Null content gives a null reference, so a stamp created without hashing data has a
            // null Content.
            if (hashingResult == null)
            {
                return null;
            }
            return new ContentReference
            {
                ContentHash = hashingResult.ContentHash,
                ContentLength = hashingResult.ContentLength,
                MinHashVersion = hashingResult.MinHashVersion,
                MinHash = MinHasher.ToByteArray(hashingResult.MinHash)
            };
        }
    }
    /// <summary>
    /// GetHashingResult fills Stamp with the document's serialized stamp, or with an empty string
    /// when there is none.
    /// </summary>
    public class MinHashingResultWithStamp : MinHashingResult
    {
        public string Stamp;
    }
}
