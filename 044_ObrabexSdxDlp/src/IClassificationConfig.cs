/*
 * Supplies the user, organization, policies, user agent and clock that ClassificationEventHelper
 * reads when building stamps and banners.
 */
using System;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;

namespace Obrabex.Sdx.Dlp
{
    public interface IClassificationConfig
    {
        string UserPrincipalName { get; }
        Guid? OrganizationId { get; }
        ClassificationPolicy ClassificationPolicy { get; }
        string ClassificationPolicyId { get; }
        DEMPolicy DemPolicy { get; }
        string UserAgent { get; }
        DateTime Now { get; }
    }
}
