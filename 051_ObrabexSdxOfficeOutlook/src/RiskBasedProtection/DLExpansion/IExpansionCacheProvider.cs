/*
 * Hands out the expansion cache wrapper for callers to use.
 */
namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.DLExpansion
{
    public interface IExpansionCacheProvider
    {
        IExpansionCacheWrapper GetExpansionCache();
    }
}
