/*
 * Puts a CSLib ExpansionContext behind IExpansionContextWrapper. Each member passes its argument
 * straight to the wrapped context and returns its result unchanged, and the wrapper holds no state
 * of its own besides that context.
 */
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib.Rbp;
using Obrabex.Sdx.Rbp.Client.Models;
using System;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.DLExpansion.Internals
{
    internal sealed class ExpansionContextWrapper : IExpansionContextWrapper
    {
        private readonly ExpansionContext _expansionContext;

        private ExpansionContextWrapper(ExpansionContext expansionContext)
        {
            _expansionContext = expansionContext;
        }

        /// <summary>
        /// Instances come only through this factory, which ExpansionCacheWrapper.CreateContext
        /// calls. Because the constructor is private, the null check here covers every instance.
        /// </summary>
        internal static IExpansionContextWrapper Create(ExpansionContext expansionContext)
        {
            if (expansionContext == null)
            {
                throw new ArgumentNullException("expansionContext");
            }
            return new ExpansionContextWrapper(expansionContext);
        }

        public ExpansionResults Apply(DEMSelectionParameters demSelectionParameters)
        {
            return _expansionContext.Apply(demSelectionParameters);
        }

        public void ProcessOpinion(GetOpinionResponse getOpinionResponse)
        {
            _expansionContext.ProcessOpinion(getOpinionResponse);
        }

        public void SetCaptures(CapturesAndKeywords capturesAndKeywords)
        {
            _expansionContext.SetCaptures(capturesAndKeywords);
        }

        public void UpdateRequest(GetOpinionRequest getOpinionRequest)
        {
            _expansionContext.UpdateRequest(getOpinionRequest);
        }
    }
}
