/*
 * A view result carrying a user name that is set once at construction.
 */
namespace Obrabex.ControlLibraries.Authentication.ViewsResults
{
    public sealed class BackViewResult : ViewResult
    {
        public BackViewResult(string userName)
        {
            UserName = userName;
        }

        public string UserName { get; }
    }
}
