/*
 * Saves an expansion cache wrapper to its stored form.
 */
using Obrabex.Sdx.ClientServer.CSLib.Rbp;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.DLExpansion
{
    public interface IExpansionCacheWriter
    {
        void Write(IExpansionCacheWrapper expansionCache);
    }
}
