/*
 * Wraps a supplied ExpansionCache in an ExpansionCacheWrapper and rejects null.
 * ExpansionCacheReader uses it, so the rest of the code works through the wrapper interface.
 */
using Obrabex.Sdx.ClientServer.CSLib.Rbp;
using System;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.DLExpansion.Internals
{
    internal sealed class ExpansionCacheFactory : IExpansionCacheFactory
    {
        public IExpansionCacheWrapper Create(ExpansionCache expansionCache)
        {
            if (expansionCache == null)
            {
                throw new ArgumentNullException("expansionCache");
            }
            return new ExpansionCacheWrapper(expansionCache);
        }
    }
}
