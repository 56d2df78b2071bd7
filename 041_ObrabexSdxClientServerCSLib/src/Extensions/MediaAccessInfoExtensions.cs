/*
 * Turns a MediaAccessInfo into the arguments of the static DEMPolicy.GetDecryptedHeader and
 * returns the header string that call builds. The two overloads differ only in whether the
 * received date is a DateTime or a DateTimeOffset.
 */
using System;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.Sdx.ClientServer.CSLib.Extensions
{
    public static class MediaAccessInfoExtensions
    {
        public static string GetDecryptedHeader(
            this MediaAccessInfo @this,
            DEMPolicy policy,
            DateTime receivedDate,
            string mediaLabel,
            GetDecryptedHeaderOptions options)
        {
            // A missing CreatorInfo is passed as an empty user principal name rather than null,
            // and the media Id goes in as its ToString text.
            return DEMPolicy.GetDecryptedHeader(policy, receivedDate, mediaLabel,
                @this.ClassificationDisplayName, @this.CreatorInfo != null ? @this.CreatorInfo.UserPrincipalName : string.Empty, @this.Id.ToString(),
                @this.Sensitivity, options);
        }

        public static string GetDecryptedHeader(
            this MediaAccessInfo @this,
            DEMPolicy policy,
            DateTimeOffset receivedDate,
            string mediaLabel,
            GetDecryptedHeaderOptions options)
        {
            return DEMPolicy.GetDecryptedHeader(policy, receivedDate, mediaLabel,
                @this.ClassificationDisplayName, @this.CreatorInfo != null ? @this.CreatorInfo.UserPrincipalName : string.Empty, @this.Id.ToString(),
                @this.Sensitivity, options);
        }
    }
}
