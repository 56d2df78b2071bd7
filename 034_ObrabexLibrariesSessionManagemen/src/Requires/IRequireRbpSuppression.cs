/*
 * Declares two read-only settings: a failed threshold count and whether suppression is allowed.
 */
namespace Obrabex.Libraries.SessionRequirements
{
    public interface IRequireRbpSuppression
    {
        int FailedThreshold { get; }
        bool AllowSuppression { get; }
    }
}
