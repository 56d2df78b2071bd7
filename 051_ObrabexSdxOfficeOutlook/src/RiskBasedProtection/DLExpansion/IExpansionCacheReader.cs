/*
 * Reads an expansion cache wrapper back from its stored form.
 */
namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.DLExpansion
{
    public interface IExpansionCacheReader
    {
        IExpansionCacheWrapper Read();
    }
}
