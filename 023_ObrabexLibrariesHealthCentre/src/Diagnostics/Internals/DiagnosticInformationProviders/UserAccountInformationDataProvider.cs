/*
 * Maps the user account, when there is one, into user account diagnostic data. The expiry time is
 * formatted as text, and organisation details are added only when an organisation id is present.
 */
using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.HealthCentre.Diagnostics.Models;
using Obrabex.Libraries.HealthCentre.Extensions.Temporal;

namespace Obrabex.Libraries.HealthCentre.Diagnostics.Internals.DiagnosticInformationProviders;

internal sealed class UserAccountInformationDataProvider
    : IDiagnosticInformationProvider<Maybe<UserAccountInformationData>>
{
    private readonly IUserAccountProvider _userAccountProvider;

    public UserAccountInformationDataProvider(
        IUserAccountProvider userAccountProvider)
    {
        _userAccountProvider = userAccountProvider;
    }

    /// <summary>
    /// No account gives a successful result holding None rather than a failure. An account with no
    /// expiration gets a null expiry string; otherwise the expiry is the ISO 8601 text from the
    /// extension method.
    /// </summary>
    public Result<Maybe<UserAccountInformationData>> GetData()
    {
        return _userAccountProvider
            .GetUserAccount()
            .Map(
                userAccount => new UserAccountInformationData(
                    id: userAccount.UserId,
                    type: userAccount.Type,
                    accountExpirationUtc: userAccount
                        .AccountExpirationUtc
                        .Map(
                            x => x.ToIso8601DateTimeString(),
                            () => null),
                    country: userAccount.Country,
                    organisation: GetOrganisationInformationData(userAccount))
                .ToMaybe(),
                () => Maybe<UserAccountInformationData>.None());
    }

    /// <summary>
    /// Returns null when OrganisationId is null or empty, so the code and name are dropped even if
    /// they are set; for example, an empty id with a code of "X" still yields a null organisation.
    /// </summary>
    private OrganisationInformationData GetOrganisationInformationData(UserAccount userAccount)
    {
        if (!string.IsNullOrEmpty(userAccount.OrganisationId))
        {
            return new OrganisationInformationData(
                id: userAccount.OrganisationId,
                code: userAccount.OrganisationCode,
                name: userAccount.OrganisationName);
        }

        return null;
    }
}
