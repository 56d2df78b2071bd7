/*
 * Wraps an offline media record held by MediaOfflineInformationBase and translates between the
 * online client-server types (MediaId, UserAccountInfo, MediaProperties, CreatorInfo, PolicyNote,
 * Restriction) and their offline counterparts. The constructors convert their arguments to offline
 * types before handing them to the base class, and the public accessors convert base results back
 * to online types. AccessOffline calls the base access check and maps its result to a
 * MediaAccessInfo. When the base throws OfflineMediaException, it is rethrown as an
 * AccessDeniedException that wraps a SOAP 1.2 fault and carries CP fault details.
 */
using System.Xml;
using System.Xml.Serialization;
using Obrabex.Common.Crypto;
using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using System.Web.Services.Protocols;

namespace Obrabex.Sdx.ClientServer.CSLib
{
    /// <summary>
    /// Represents the access information for a piece of media that is stored locally.
    /// </summary>
    public class MediaOfflineInformation : MediaOfflineInformationBase
    {
        /// <summary>
        /// SOAP 1.2 envelope namespace, used to qualify both the fault code and the AccessDenied
        /// subcode built in AccessOffline.
        /// </summary>
        private const string Soap12EnvelopeNamespace = "http://www.w3.org/2003/05/soap-envelope";

        public MediaOfflineInformation() {
        }

        public MediaOfflineInformation(MediaId mid, byte[] data) : base(translateToOffline(mid), data) {}

        public MediaOfflineInformation(UserAccountInfo creatorInfo, DEMOffline offline, MediaId mid,
            Secret mediaKey,
            MediaProperties mediaProperties) : base(translateToOffline(creatorInfo), offline, translateToOffline(mid), mediaKey, translateToOffline(mediaProperties))
        {
        }

        /// <summary>
        /// Copies the description and the NotBefore/NotAfter window. Each restriction is stored as
        /// its ToString text, which AccessOffline and translateFromOffline(string[]) turn back into
        /// objects with the Restriction(string) constructor. A null RestrictionList leaves
        /// Restrictions unset.
        /// </summary>
        private static OfflineMediaProperties translateToOffline(MediaProperties mediaProperties) {
            var omp = new OfflineMediaProperties {
                Description = mediaProperties.Description,
                NotAfterUtc = mediaProperties.NotAfterUtc,
                NotBeforeUtc = mediaProperties.NotBeforeUtc
            };
            if (mediaProperties.RestrictionList != null) {
                // The output array has the same length as the input, and element i comes from
                // restriction i. For example, three restrictions give three strings.
                omp.Restrictions = new string[mediaProperties.RestrictionList.Length];
                for (var i = 0; i < omp.Restrictions.Length; i++) {
                    omp.Restrictions[i] = mediaProperties.RestrictionList[i].ToString();
                }
            }
            return omp;
        }

        /// <summary>
        /// Builds a new CreatorInfo on every get from the base's offline user info. It is null when
        /// the base has none.
        /// </summary>
        public CreatorInfo CreatorInfo {
            get { return translateFromOffline(base.CreatorInfo); }
        }

        /// <summary>
        /// Hides the base method and converts each offline note by index. A null array from the
        /// base is passed on as null, and any null entry stays null.
        /// </summary>
        public PolicyNote[] GetPolicyNotes(string[] ids)
        {
            var notes = base.GetPolicyNotes(ids);
            if (notes == null) {
                return null;
            }

            var r = new PolicyNote[notes.Length];
            for (var i = 0; i < notes.Length; i++) {
                r[i] = translateFromOffline(notes[i]);
            }
            return r;
        }

        public MediaAccessInfo AccessOffline(Secret password, string[] acceptedPolicyIds)
        {
            // The fault details are built before the try so the catch can fill in and throw them.
            // The creator is copied whether or not access succeeds, but fd is only used on
            // failure.
            var fd = new CPFaultDetails();
            var offlineCreatorInfo = base.CreatorInfo;
            if (offlineCreatorInfo != null) {
                fd.CreatorInfo = new CreatorInfoData {
                    DisplayName = offlineCreatorInfo.DisplayName,
                    EmailAddress = offlineCreatorInfo.EmailAddress,
                    OrganizationCode = offlineCreatorInfo.OrganizationCode,
                    OrganizationName = offlineCreatorInfo.OrganizationName,
                    OrganizationNameVerified = offlineCreatorInfo.OrganizationNameVerified,
                    TelephoneNumber = offlineCreatorInfo.TelephoneNumber,
                    UserPrincipalName = offlineCreatorInfo.UserPrincipalName
                };
            }
            fd.SuggestedActions = SuggestedActions.None;
            try {
                var offlineMediaAccessInfo = base.AccessOffline(password, acceptedPolicyIds);
                // On success Status is always Active. CreatorInfo is translated again through the
                // property rather than taken from the access result.
                var mac = new MediaAccessInfo {
                    ClassificationDisplayName = offlineMediaAccessInfo.ClassificationDisplayName,
                    CreatorInfo = CreatorInfo,
                    Description = offlineMediaAccessInfo.Description,
                    Id = translateFromOffline(offlineMediaAccessInfo.Id),
                    Key = offlineMediaAccessInfo.Key,
                    RestrictionList = translateFromOffline(offlineMediaAccessInfo.Restrictions),
                    Sensitivity = offlineMediaAccessInfo.Sensitivity,
                    Status = MediaStatus.Active
                };
                return mac;
            } catch (OfflineMediaException oex) {
                // The policy note ids and restrictions reported by the offline check go into the
                // fault details. Each restriction string is parsed and then flattened into a
                // RestrictionCommon with Id, IsOptional and Value.
                fd.RequiredPolicyNotes = oex.PolicyNoteIds;
                if (oex.Restrictions != null) {
                    fd.RestrictionList = new RestrictionCommon[oex.Restrictions.Length];
                    for (var i = 0; i < oex.Restrictions.Length; i++) {
                        var r = new Restriction(oex.Restrictions[i]);
                        fd.RestrictionList[i] = new RestrictionCommon {
                            Id = r.Id,
                            IsOptional = r.IsOptional,
                            Value = r.Value
                        };
                    }
                }
                // The fault is a Receiver code with an AccessDenied subcode in the SOAP 1.2
                // namespace. The subcode holds a further subcode taken from the offline exception,
                // and that name has no namespace. Only the message, note ids, restrictions and
                // subcode of the OfflineMediaException are passed on, not the exception itself.
                var code = new XmlQualifiedName("Receiver", Soap12EnvelopeNamespace);
                var subcode = new XmlQualifiedName(CPFaultCode.AccessDenied.Code, Soap12EnvelopeNamespace);
                throw new AccessDeniedException(new SoapException(oex.Message, code, new SoapFaultSubCode(subcode, new SoapFaultSubCode(new XmlQualifiedName(oex.FaultSubCode.SubCode)))), fd);
            }
        }

        /// <summary>
        /// Copies the GUID, organization id and server name field for field. The reverse mapping at
        /// translateFromOffline(OfflineMediaId) copies the same three fields back.
        /// </summary>
        private static OfflineMediaId translateToOffline(MediaId mid)
        {
            return new OfflineMediaId
            {
                MediaGuid = mid.MediaGuid,
                OrganizationId = mid.OrganizationId,
                ServerName = mid.ServerName
            };
        }

        /// <summary>
        /// A null offline user gives null, which is why the CreatorInfo property can be null.
        /// </summary>
        private CreatorInfo translateFromOffline(OfflineUserInfo offlineUserInfo) {
            if (offlineUserInfo == null) { return null; }
            return new CreatorInfo {
                DisplayName = offlineUserInfo.DisplayName,
                EmailAddress = offlineUserInfo.EmailAddress,
                OrganizationCode = offlineUserInfo.OrganizationCode,
                OrganizationName = offlineUserInfo.OrganizationName,
                OrganizationNameVerified = offlineUserInfo.OrganizationNameVerified,
                TelephoneNumber = offlineUserInfo.TelephoneNumber,
                UserPrincipalName = offlineUserInfo.UserPrincipalName
            };
        }

        /// <summary>
        /// Null-safe, so media created without a creator account passes null through to the base
        /// constructor.
        /// </summary>
        private static OfflineUserInfo translateToOffline(UserAccountInfo info) {
            if (info == null) { return null; }
            return new OfflineUserInfo {
                DisplayName = info.DisplayName,
                EmailAddress = info.EmailAddress,
                OrganizationCode = info.OrganizationCode,
                OrganizationName = info.OrganizationName,
                OrganizationNameVerified = info.OrganizationNameVerified,
                TelephoneNumber = info.TelephoneNumber,
                UserPrincipalName = info.UserPrincipalName
            };
        }

        /// <summary>
        /// Null-safe. Each stored string is parsed with the Restriction(string) constructor,
        /// keeping the order.
        /// </summary>
        private Restriction[] translateFromOffline(string[] r)
        {
            if (r == null) {return null; }
            var r2 = new Restriction[r.Length];
            for (var i = 0; i < r2.Length; i++) {
                r2[i] = new Restriction(r[i]);
            }
            return r2;
        }

        private MediaId translateFromOffline(OfflineMediaId mid)
        {
            return new MediaId
            {
                MediaGuid = mid.MediaGuid,
                OrganizationId = mid.OrganizationId,
                ServerName = mid.ServerName
            };
        }

        /// <summary>
        /// Null-safe, so GetPolicyNotes keeps null entries as null.
        /// </summary>
        private PolicyNote translateFromOffline(OfflinePolicyNote offlinePolicyNote) {
            if (offlinePolicyNote == null) { return null; }
            return new PolicyNote {
                AcceptText = offlinePolicyNote.AcceptText,
                BodyHtml = offlinePolicyNote.BodyHtml,
                DenyText = offlinePolicyNote.DenyText,
                Id = offlinePolicyNote.Id,
                IsAcceptCacheable = offlinePolicyNote.IsAcceptCacheable,
                IsLegacy = offlinePolicyNote.IsLegacy,
                Title = offlinePolicyNote.Title
            };
        }

    }
}
