using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.HealthCentre.Diagnostics.Models;

namespace Obrabex.Libraries.HealthCentre.Diagnostics
{
    /// <summary>
    ///     Provides a user account
    /// </summary>
    public interface IUserAccountProvider
    {
        /// <summary>
        ///     Gets the user account to sign into.
        /// </summary>
        Maybe<UserAccount> GetUserAccount();
    }
}
