/*
 * Returns the expansion cache already present, or creates and initialises a new one.
 */
namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.DLExpansion
{
    public interface IExpansionCacheInitialiser
    {
        IExpansionCacheWrapper GetExistingOrInitialiseNew();
    }
}
