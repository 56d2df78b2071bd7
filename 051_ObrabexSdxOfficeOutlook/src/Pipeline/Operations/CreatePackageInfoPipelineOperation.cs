/*
 * Pipeline step that turns DLP output, the composition container and the chosen recipients into
 * package info and stores it in the context. Process reads the DEM info, recipients, container and
 * wrapper, and builds a creation plan. It then has the package factory create package info under
 * the container id and adds the plan, id and package info to the context for later steps. Failures
 * inside the try are reported to the finisher as an operation exception instead of being thrown.
 */
using System;
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.SwitchPackager;
using Obrabex.Libraries.SwitchPackager.Completors.States;
using Obrabex.Libraries.SwitchPackager.Diagnostics;
using Obrabex.Libraries.SwitchPackager.Exception;
using Obrabex.Libraries.SwitchPackager.Models;
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Libraries.SwitchPackager.SwitchPackages;
using Obrabex.Sdx.Office.Outlook.Analytic.Journey;
using Obrabex.Sdx.Office.Outlook.DataContracts;
using Obrabex.Sdx.Office.Outlook.DemExtensions;
using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Sdx.Office.Outlook.OperationalModes;
using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.Extensions;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;
using Obrabex.Sdx.PackageProcessor;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations
{
    using System.Collections.Generic;
    using Send.Abstractions;

    internal class CreatePackageInfoPipelineOperation : PipelineOperation
    {
        private readonly IPackageInfoFactory _packageFactory;
        private readonly ITraceSource<SwitchPackagerTraceCodes> _tracer;

        public CreatePackageInfoPipelineOperation(IPackageInfoFactory packageFactory, ITraceSource<SwitchPackagerTraceCodes> tracer)
        {
            _packageFactory = packageFactory;
            _tracer = tracer;
        }

        public override void Process(IPipelineContext pipelineContext)
        {
            // These resolves sit outside the try, so a failure here escapes Process instead of
            // reaching the finisher.
            var demInfo = pipelineContext.Resolve<DemInfo>();
            var container = pipelineContext.MailCompositionContainer.Container;
            var recipients = pipelineContext.Resolve<IList<Recipient>>();
            var containerId = pipelineContext.MailCompositionContainer.ContainerId;
            var wrapper = pipelineContext.WrapperFromContext(Name);

            try
            {
                pipelineContext.TraceSource.Trace(SwitchPackagerTraceCodes.DlpResponseType, demInfo.Mechanism.Type);

                // Media restriction properties take the current UTC time together with the
                // wrapper's not-before and not-after times and its subject.
                var packageInfoCreationPlan = new PackageInfoCreationPlan(
                    new DlpResponse(demInfo.ActiveDemInfo, demInfo.Mechanism),
                    container,
                    new UserChosenMailProperties(recipients.ToRecipientInfo(),
                        new MediaRestrictionProperties(DateTime.UtcNow, wrapper.NotBeforeUtc, wrapper.NotAfterUtc,
                            wrapper.Subject)));

                var packageInfo = Create(packageInfoCreationPlan, containerId);

                // These are added only after Create succeeds, so a failed creation leaves none of
                // the three in the context.
                pipelineContext.Add(packageInfoCreationPlan);
                pipelineContext.Add(containerId);
                pipelineContext.Add(packageInfo);
            }
            catch (Exception ex)
            {
                Completion.OperationComplete(pipelineContext.Finisher.Exception(this.Name, new PipelineOperationException(this.Name, "Unable to create package", ex)));
            }

        }

        /// <summary>
        /// Factory failures are wrapped in a SwitchPackageCreatorException, which the catch in
        /// Process wraps again in a PipelineOperationException.
        /// </summary>
        private IPackageInfo Create(IPackageInfoCreationPlan packageInfoCreationPlan, Guid newPackageId)
        {
            _tracer.Trace(SwitchPackagerTraceCodes.CreatingPackage, newPackageId);

            try
            {
                return _packageFactory.Create(newPackageId, packageInfoCreationPlan);
            }
            catch (Exception ex)
            {
                throw new SwitchPackageCreatorException("unexpected error creating package", ex);
            }
        }

        /// <summary>
        /// Name is passed to the wrapper lookup, and to the finisher and the exception on failure.
        /// </summary>
        public override string Name => nameof(CreatePackageInfoPipelineOperation);
    }
}
