/*
 * Bundles the inputs an expansion cache needs to create an expansion context. The constructor is
 * private, so instances are built and checked only through Create, and
 * ExpansionCacheWrapper.CreateContext unpacks these properties in the same order.
 */
using Obrabex.Common.Diagnostics;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using Obrabex.Sdx.Rbp.Client.Models;
using System;
using System.Collections.Generic;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.DLExpansion
{
    public sealed class CreateExpansionContextParameters
    {
        public IEnumerable<Recipient> Recipients { get; }

        public DEMPolicy DemPolicy { get; }

        public string FromAddress { get; }

        public string SenderAddress { get; }

        private CreateExpansionContextParameters(IEnumerable<Recipient> recipients, DEMPolicy demPolicy, string fromAddress, string senderAddress)
        {
            Recipients = recipients;
            DemPolicy = demPolicy;
            FromAddress = fromAddress;
            SenderAddress = senderAddress;
        }

        /// <summary>
        /// The checks run in order, so the first bad argument decides the exception: null
        /// recipients, a null policy, a null or empty from address, then a null trace source. A
        /// missing sender address is not rejected. It is only traced as SenderAddressMissing and
        /// stored as given, which may be null or empty.
        /// </summary>
        public static CreateExpansionContextParameters Create(IEnumerable<Recipient> recipients, DEMPolicy demPolicy, string fromAddress, string senderAddress, ITraceSource<AddinEventIds> traceSource)
        {
            if (recipients == null)
            {
                throw new ArgumentNullException("recipients");
            }
            if (demPolicy == null)
            {
                throw new ArgumentNullException("demPolicy");
            }
            if (string.IsNullOrEmpty(fromAddress))
            {
                throw new ArgumentException("'fromAddress' cannot be null or empty.", "fromAddress");
            }
            if (traceSource == null)
            {
                throw new ArgumentNullException("traceSource");
            }
            if (string.IsNullOrEmpty(senderAddress))
            {
                traceSource.Trace(AddinEventIds.SenderAddressMissing);
            }
            return new CreateExpansionContextParameters(recipients, demPolicy, fromAddress, senderAddress);
        }
    }
}
