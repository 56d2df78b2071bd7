/*
 * Registers a package with the injected creator, using the creation plan, the package info and the
 * mail composition container id. The header preparer it passes is built from the item wrapper, the
 * mechanism configuration and the expanded recipient list cached in the context. After
 * registration it marks the item's analytics session as encrypted. Failures inside the try go to
 * the finisher; the context lookups before it are outside that handling.
 */
using System;
using System.Collections.Generic;
using Obrabex.Libraries.SwitchPackager;
using Obrabex.Libraries.SwitchPackager.Completors.States;
using Obrabex.Libraries.SwitchPackager.Creators;
using Obrabex.Libraries.SwitchPackager.Diagnostics;
using Obrabex.Libraries.SwitchPackager.Exception;
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Office.Outlook.Analytic.Context;
using Obrabex.Sdx.Office.Outlook.DataContracts;
using Obrabex.Sdx.Office.Outlook.Package.Preparers;
using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.Extensions;
using Obrabex.Sdx.Office.Outlook.Send.Abstractions;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;
using Obrabex.Sdx.PackageProcessor;

// ReSharper disable InconsistentNaming

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations.PostDlp
{
    internal class CreatePackagePipelineOperation : PipelineOperation
    {
        private readonly ISwitchPackageCreator _packageCreator;

        public CreatePackagePipelineOperation(ISwitchPackageCreator packageCreator)
        {
            _packageCreator = packageCreator;
        }

        public override void Process(IPipelineContext pipelineContext)
        {
            var demInfo = pipelineContext.Resolve<DemInfo>();
            var packageInfo = pipelineContext.Resolve<IPackageInfo>();
            var packageInfoCreationPlan = pipelineContext.Resolve<IPackageInfoCreationPlan>();
            var recipientExpandedCache = pipelineContext.Resolve<IList<Recipient>>();
            var mcid = pipelineContext.MailCompositionContainer.ContainerId;
            var sdxItemWrapper = pipelineContext.WrapperFromContext(Name);

            try
            {
                pipelineContext.TraceSource.Trace(SwitchPackagerTraceCodes.CreatePackagePipelineOperation_Info,
                    demInfo.Mechanism.Type);

                // If the mechanism configuration is not an EmailBody_DEMConfiguration, the as-cast
                // hands the preparer null instead of throwing.
                _packageCreator.RegisterPackage(packageInfoCreationPlan,
                    new EmailTypeHeaderPreparer(sdxItemWrapper,
                        demInfo.Mechanism.Configuration as EmailBody_DEMConfiguration, recipientExpandedCache), packageInfo, mcid);

                // The analytics session is looked up from the underlying item, and the
                // null-conditional skips marking when none exists. Marking happens only after
                // RegisterPackage returns without an exception.
                var session = AnalyticsContext.SessionEntry(sdxItemWrapper.UnderlyingWrapper.Item);
                session?.Encrypted();
            }
            catch (Exception e)
            {
                pipelineContext.Finisher.Exception(Name, new PipelineOperationException(Name, "Unable to create package", e))
                    .OperationComplete();
            }
        }

        public override string Name => "CreatePackagePipelineOperation";
    }
}
