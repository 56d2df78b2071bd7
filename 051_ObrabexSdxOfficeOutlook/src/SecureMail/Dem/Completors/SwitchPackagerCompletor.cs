/*
 * Completes a DEM send by running the Outlook packager on the wrapped item, writing the gateway
 * header, and then turning the packager's result into control flow. Continue returns normally,
 * while Discard and Cancel both end in an OperationCanceledException. The packager, item wrapper,
 * DEM info, account and policy all come from the CompletionPackagerProperties given to the
 * constructor.
 */
using DemInfo = Obrabex.Sdx.Office.Outlook.DataContracts.DemInfo;
using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Common.Diagnostics;
using System;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Dem.Completors
{
    /// <summary>
    /// Handles the Completion of an Outlook Scenario.
    /// </summary>
    internal sealed class SwitchPackagerCompletor : DemCompletor
    {
        private readonly CompletionPackagerProperties _completionProperties;
        public Action Cleanup;

        /// <summary>
        /// Creates an instance of <see cref="SwitchPackagerCompletor"/>
        /// </summary>
        /// <param name="completionProperties">
        /// The required properties for completion.
        /// </param>
        public SwitchPackagerCompletor(CompletionPackagerProperties completionProperties, bool cancelled)
            : base(completionProperties, cancelled)
        {
            _completionProperties = completionProperties;
        }

        /// <summary>
        /// Completes an Outlook Scenario by invoking Obrabex's packager and mutating current outlook properties.
        /// </summary>
        public override void Complete()
        {
            // The using block disposes the packager held by the properties on exit, including when
            // either cancellation exception below is thrown.
            using (var outlookPackager = _completionProperties.OutlookPackager)
            {
                // Passes the calling thread's dispatcher, or null if that thread has none.
                outlookPackager.Create(_completionProperties.ItemWrapper, System.Windows.Threading.Dispatcher.FromThread(System.Threading.Thread.CurrentThread), null);

                // The ForceOn header and the mechanism id are written before the result is
                // checked, so the header is set even on Discard or Cancel.
                HeaderWriter.SetSwitchHeader(Obrabex.Sdx.Office.Outlook.Send.Abstractions.SdxItemWrapperAbstraction.CreateForWrapper(_completionProperties.ItemWrapper), Dem.GatewayMode.ForceOn, _completionProperties.DemInfo.Mechanism?.Id, _completionProperties.DemInfo.ActiveDemInfo.Tags, _completionProperties.RequireUserAccountInfo.UserAccountInfo.UserPrincipalName, _completionProperties.RequireClassificationPolicy.ProvideClassificationPolicy());

                if (outlookPackager.Result == OutlookPackagerResult.Discard)
                {
                    // Only Discard runs PostCompletion before throwing, and Cancel skips it.
                    PostCompletion?.Invoke();

                    throw new OperationCanceledException("OutlookPackager Result Discard");
                }

                if (outlookPackager.Result == OutlookPackagerResult.Cancel)
                {
                    throw new OperationCanceledException("OutlookPackager Result Cancel");
                }
            }
        }
    }
}
