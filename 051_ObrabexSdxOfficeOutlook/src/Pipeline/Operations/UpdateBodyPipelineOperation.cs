/*
 * Adds the policy's header and footer text to the item body as one pipeline step. Process resolves
 * the package info from the pipeline context and asks DemText for the inner texts, using the
 * policy and the user account info. It then edits either the wrapper's HTML body or its plain
 * body, depending on the body format. WrapHtml puts the HTML header just after the opening body
 * tag and the footer just before the last closing body tag. Any exception goes to the context's
 * Finisher, which also marks the operation complete, instead of being rethrown.
 */
using System;
using Microsoft.Office.Interop.Outlook;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Libraries.SwitchPackager.Completors.States;
using Obrabex.Libraries.SwitchPackager.Exception;
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.Extensions;
using Obrabex.Sdx.PackageProcessor;
using Exception = System.Exception;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations
{
    /// <summary>
    /// Adds the policy's inner DEM header and footer for the package's mechanism and label to the
    /// item's own body (HTML inside the body element, plain text around the text).
    /// </summary>
    internal sealed class UpdateBodyPipelineOperation : PipelineOperation
    {
        private readonly IRequireUserAccountInfo _accountInfo;
        private readonly IRequirePolicyInformation _demPolicy;

        public UpdateBodyPipelineOperation(IRequireUserAccountInfo accountInfo, IRequirePolicyInformation demPolicy)
        {
            _accountInfo = accountInfo;
            _demPolicy = demPolicy;
        }

        public override void Process(IPipelineContext pipelineContext)
        {
            var wrapper = pipelineContext.WrapperFromContext(Name);
            try
            {
                var inner = DemText.GetInnerDemTextParameters((PackageInfo)pipelineContext.Resolve<IPackageInfo>(), _demPolicy.DemPolicy, _accountInfo.UserAccountInfo);
                if (wrapper.BodyFormat == (int)OlBodyFormat.olFormatHTML)
                {
                    // A null HTML body counts as empty; with no tags to find, the result is just
                    // the header followed by the footer.
                    wrapper.HtmlBody = WrapHtml(wrapper.HtmlBody ?? string.Empty, inner.HeaderHtml, inner.FooterHtml);
                }
                else if (!string.IsNullOrEmpty(inner.Header) || !string.IsNullOrEmpty(inner.Footer))
                {
                    // String concatenation treats a null header or footer as empty, so only the
                    // text that is present is added.
                    wrapper.Body = inner.Header + wrapper.Body + inner.Footer;
                }
            }
            catch (Exception e)
            {
                pipelineContext.Finisher.Exception(Name,
                    new PipelineOperationException(Name, "Unable to update the email body", e)).OperationComplete();
            }
        }

        public override string Name => "UpdateBodyPipelineOperation";

        private static string WrapHtml(string html, string header, string footer)
        {
            // With nothing to add, the HTML is returned as it came in.
            if (string.IsNullOrEmpty(header) && string.IsNullOrEmpty(footer))
            {
                return html;
            }

            var bodyStart = html.IndexOf("<body", StringComparison.OrdinalIgnoreCase);
            // With no body tag, the header goes at the very start. For '<body
            // class="x">Hi</body>', bodyStart is 0 and '>' is at 15, so the header is inserted at
            // 16, just before 'Hi'.
            var insertAt = bodyStart < 0 ? 0 : html.IndexOf('>', bodyStart) + 1;
            html = html.Insert(insertAt, header ?? string.Empty);
            // The search runs on the string that already holds the header, so this index allows
            // for it; the last match is the one used.
            var bodyEnd = html.LastIndexOf("</body>", StringComparison.OrdinalIgnoreCase);
            // With no closing tag, the footer is appended at the end.
            return bodyEnd < 0 ? html + footer : html.Insert(bodyEnd, footer ?? string.Empty);
        }
    }
}
