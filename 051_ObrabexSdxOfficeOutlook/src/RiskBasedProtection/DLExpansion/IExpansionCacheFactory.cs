/*
 * Wraps a library ExpansionCache in an IExpansionCacheWrapper, the type the rest of this code
 * uses.
 */
using Obrabex.Sdx.ClientServer.CSLib.Rbp;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.DLExpansion
{
    public interface IExpansionCacheFactory
    {
        IExpansionCacheWrapper Create(ExpansionCache expansionCache);
    }
}
