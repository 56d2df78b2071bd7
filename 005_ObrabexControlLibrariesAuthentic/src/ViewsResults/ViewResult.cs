/*
 * Abstract base for view results; only subclasses can construct it.
 */
namespace Obrabex.ControlLibraries.Authentication.ViewsResults
{
    public abstract class ViewResult
    {
        protected ViewResult()
        {
        }
    }
}
