/*
 * A view result that carries a UserToken, fixed when it is constructed.
 */
using Obrabex.ControlLibraries.Authentication.Services.Token;

namespace Obrabex.ControlLibraries.Authentication.ViewsResults
{
    public sealed class CompleteViewResult : ViewResult
    {
        public CompleteViewResult(UserToken userToken)
        {
            UserToken = userToken;
        }

        public UserToken UserToken { get; }
    }
}
