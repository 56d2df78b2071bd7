/*
 * Turns the policy's text templates for a package's data exchange mechanism and security label
 * into a subject, plain and HTML bodies, a BCC address and header and footer texts. Both entry
 * points ask the policy for the DEMText, build a template expander from the package properties,
 * current time, media id, media label and user, and expand the templates with it. GetDemText can
 * also fill a SHA1GUID placeholder from a SHA-1 hash, either stored or computed from the container
 * file.
 */
using System;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib.Extensions;
using Obrabex.Sdx.ClientServer.CommonData;
using System.IO;

namespace Obrabex.Sdx.PackageProcessor
{
    public class DemTextParameters
    {
        public string Subject { get; set; }
        public string HtmlMessage { get; set; }
        public string PlainTextMessage { get; set; }
        public string Bcc { get; set; }
    }

    public static class DemText
    {
        public static DemTextParameters GetDemText(IPackageInfo packageInfo, DEMPolicy policy, UserAccountInfo userAccountInfo)
        {
            return GetDemText(packageInfo.MediaId, packageInfo, policy, userAccountInfo);
        }

        public static DemTextParameters GetDemText(
            MediaId id,
            IPackageInfo packageInfo,
            DEMPolicy policy,
            UserAccountInfo userAccountInfo)
        {
            DEMText demText = policy.GetDEMText(packageInfo.DataExchangeMechanism, packageInfo.Properties.SecurityLabelId);
            TemplateExpander te = packageInfo.Properties.CreateTemplateExpander(DateTime.Now, id, packageInfo.Contents.MediaLabel, userAccountInfo);

            // The SHA-1 value comes from the package's stored hash list, unless none is found or
            // the BCC-in-customer-domain option is set. In that case it is computed by reading the
            // container file, if that file exists, and with neither source SHA1GUID stays unset.
            if (demText.ContainsSHA1Guid)
            {
                HashInfo hashInfo = null;
                if (packageInfo.Contents.HashInfo != null && !demText.IsAddBccInCustomerDomain)
                {
                    hashInfo = Array.Find(packageInfo.Contents.HashInfo, (HashInfo h) => h.Algorithm == DEMHashAlgorithms.SHA1);
                }

                if (hashInfo == null && File.Exists(packageInfo.ContainerFile))
                {
                    MediaContents mc = new MediaContents();
                    using (FileStream fs = File.OpenRead(packageInfo.ContainerFile))
                    {
                        mc.CalculateHashes(demText.AddBcc, fs, DEMHashAlgorithms.SHA1, null);
                    }

                    // Takes the first computed hash entry as the SHA-1 result.
                    hashInfo = mc.HashInfo[0];
                }

                if (hashInfo != null)
                    te["SHA1GUID"] = DEMText.ToSHA1Guid(hashInfo.Value);
            }

            string bcc = null;
            // An empty AddBcc gives a null Bcc rather than an empty string.
            if (!String.IsNullOrEmpty(demText.AddBcc))
            {
                bcc = demText.AddBcc;
            }

            string expandedSubject = te.Expand(demText.SubjectTemplate);
            string expandedTextMessage = te.Expand(demText.Text);
            // The HTML body goes through ExpandHtml, while the subject and plain text use Expand.
            string expandedHTMLMessage = te.ExpandHtml(demText.TextHtml);

            return new DemTextParameters()
            {
                Subject = expandedSubject,
                HtmlMessage = expandedHTMLMessage,
                PlainTextMessage = expandedTextMessage,
                Bcc = bcc
            };
        }

        public static InnerDemTextParameters GetInnerDemTextParameters(
            PackageInfo packageInfo,
            DEMPolicy policy,
            UserAccountInfo userAccountInfo)
        {
            DEMText demText = policy.GetDEMText(packageInfo.DataExchangeMechanism, packageInfo.Properties.SecurityLabelId);

            // The package description is the subject unless the policy has a subject template,
            // which then replaces it after expansion.
            string subject = packageInfo.Properties.Description;
            if (!String.IsNullOrEmpty(demText.SubjectTemplate)) {
                subject = packageInfo.Properties.CreateTemplateExpander(DateTime.Now, packageInfo.MediaId, packageInfo.Contents.MediaLabel, userAccountInfo)
                    .Expand(demText.SubjectTemplate);
            }

            return new InnerDemTextParameters()
            {
                Header = demText.Header,
                HeaderHtml = demText.HeaderHtml,
                Footer = demText.Footer,
                FooterHtml = demText.FooterHtml,
                Subject = subject
            };
        }
    }

    public class InnerDemTextParameters
    {
        public string Header { get; set; }
        public string HeaderHtml { get; set; }
        public string Footer { get; set; }
        public string FooterHtml { get; set; }
        public string Subject { get; set; }
    }

}
