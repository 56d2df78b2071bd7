/*
 * Wraps an Outlook item in a mail wrapper only when its MessageClass property, read by late-bound
 * reflection, is "IPM.Note". The injected services are held for the factory's lifetime and passed
 * to each new wrapper, along with a fresh lifetime context per call.
 */
using System;
using System.Reflection;
using Obrabex.Sdx.Office.Outlook.Internal.Interfaces;
using Obrabex.Sdx.Office.Outlook.Pipeline.Context;
using Obrabex.Sdx.Office.Outlook.SecureMail.Interfaces;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;
using Obrabex.Libraries.SessionManagement;

namespace Obrabex.Sdx.Office.Outlook.Wrappers
{
    internal sealed class SdxItemWrapperFactory : ISdxItemWrapperFactory
    {
        private readonly IMediaInfoProvider _mediaInfoProvider;
        private readonly IPolicyProvider _policyProvider;
        private readonly IEsiSession _session;
        private readonly IMailLifetime _mailLifetime;

        public SdxItemWrapperFactory(IMediaInfoProvider mediaInfoProvider, IPolicyProvider policyProvider, IEsiSession session, IMailLifetime mailLifetime)
        {
            _mediaInfoProvider = mediaInfoProvider;
            _policyProvider = policyProvider;
            _session = session;
            _mailLifetime = mailLifetime;
        }

        public ISdxWrapper GetWrapperFor(object item)
        {
            // The match is exact and case-sensitive, so "IPM.Note.SMIME" or a non-string value
            // returns null. This reflection call sits outside the try, so its exceptions reach the
            // caller.
            if(item.GetType().InvokeMember("MessageClass", BindingFlags.GetProperty, null, item, null) as string == "IPM.Note")
            {
                try
                {
                    // Any exception from construction, WithItem or CreateOutlookContext is
                    // swallowed, and the method falls through to return null.
                    return new SdxMailItemWrapper(_mediaInfoProvider, _session, _policyProvider).WithItem(item).WithLifetimeContext(_mailLifetime.CreateOutlookContext());
                }
                catch (Exception)
                {
                }
            }

            return null;
        }
        
    }
}
