/*
 * Converts the session's user account info into a diagnostics UserAccount model, turning the user
 * id, the account type and the organization id into strings.
 */
using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.HealthCentre.Diagnostics;
using Models = Obrabex.Libraries.HealthCentre.Diagnostics.Models;
using Obrabex.Libraries.SessionRequirements;
using System;

namespace Obrabex.Sdx.Office.Outlook.Diagnostics
{
    internal sealed class UserAccountProvider : IUserAccountProvider
    {
        private readonly IRequireUserAccountInfo _requireUserAccountInfo;

        public UserAccountProvider(IRequireUserAccountInfo requireUserAccountInfo) => _requireUserAccountInfo = requireUserAccountInfo;

        public Maybe<Models.UserAccount> GetUserAccount()
        {
            var userAccountInfo = _requireUserAccountInfo.UserAccountInfo;
            // No account is reported when the info is missing or the user id is the empty GUID;
            // the other fields are not checked.
            if (userAccountInfo == null || userAccountInfo.UserId == Guid.Empty)
            {
                return Maybe<Models.UserAccount>.None();
            }

            var userId = userAccountInfo.UserId.ToString();
            var type = userAccountInfo.Type.ToString();
            // A nullable expiration maps to Maybe: a value becomes Some and null becomes None.
            var accountExpiration = userAccountInfo.AccountExpirationUtc.HasValue ? Maybe<DateTime>.Some(userAccountInfo.AccountExpirationUtc.Value) : Maybe<DateTime>.None();
            var country = userAccountInfo.Country;
            // The organization id stays null when absent rather than becoming an empty string.
            var organizationId = userAccountInfo.OrganizationId?.ToString();
            var organizationCode = userAccountInfo.OrganizationCode;
            var organizationName = userAccountInfo.OrganizationName;

            return new Models.UserAccount(userId, type, accountExpiration, country, organizationId, organizationCode, organizationName);
        }
    }
}
