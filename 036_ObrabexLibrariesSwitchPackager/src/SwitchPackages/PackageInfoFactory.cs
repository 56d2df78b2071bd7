/*
 * Turns a creation plan into package info. It validates the plan, then drives PackageInfoBuilder
 * with the plan's container, the injected user account info, and media properties made from the
 * label named by DlpResponse plus the user's chosen media settings. The builder also gets the
 * selected mechanism and tags from DlpResponse, the user's recipients, a fresh media id from the
 * packager services, and the Email application. The container file is placed in a per-package temp
 * directory that the path generator creates.
 */
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Libraries.SwitchPackager.Exception;
using Obrabex.Libraries.SwitchPackager.SecurityLabels;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.PackageProcessor;
using System;
using System.IO;

namespace Obrabex.Libraries.SwitchPackager.SwitchPackages
{
    internal class PackageInfoFactory : IPackageInfoFactory
    {
        private readonly IRequireClassificationPolicy _classificationPolicy;
        private readonly IRequireUserAccountInfo _userAccountInfo;
        private readonly IPackagerServices _packagerServices;
        private readonly ITempPathGenerator _tempPathGenerator;

        public PackageInfoFactory(IRequireClassificationPolicy classificationPolicy, IRequireUserAccountInfo userAccountInfo, IPackagerServices packagerServices, ITempPathGenerator tempPathGenerator)
        {
            _classificationPolicy = classificationPolicy;
            _userAccountInfo = userAccountInfo;
            _packagerServices = packagerServices;
            _tempPathGenerator = tempPathGenerator;
        }

        public IPackageInfo Create(Guid newPackageId, IPackageInfoCreationPlan creationPlan)
        {
            // Validation runs first, so a null plan or a missing part raises a described exception
            // before any builder call dereferences it.
            ValidateSuppliedCreationPlan(creationPlan);
            // Example: a container whose MediaLabel is Report gives a file named Report.switch in
            // the directory returned by ForPackage(newPackageId). That call creates the directory,
            // and GetMediaId is called once per Create.
            return PackageInfoBuilder.Create()
                .WithContainer(creationPlan.Container)
                .WithUserAccountInfo(_userAccountInfo)
                .WithMediaProperties(MediaPropertiesBuilder.Create()
                                                           .WithLabel(SecurityLabelBuilder
                                                                                    .Create(_classificationPolicy)
                                                                                    .WithLabel(creationPlan.DlpResponse.SecurityLabelId)
                                                                                    .Build())
                                                           .WithProperties(creationPlan.UserChosenMailProperties.MediaProperties)
                                                           .Build())

                .WithMechanism(creationPlan.DlpResponse.SelectedMechanism)
                .WithContainerFile(Path.Combine(_tempPathGenerator.ForPackage(newPackageId), $"{creationPlan.Container.MediaLabel}.switch"))
                .WithRecipients(creationPlan.UserChosenMailProperties.Recipients)
                .WithMediaId(_packagerServices.GetMediaId())
                .WithApplication(DEMApplication.Email)
                .WithTags(creationPlan.DlpResponse.Tags).Build();
        }

        /// <summary>
        /// Checks run in this order: plan, Container, DlpResponse, SelectedMechanism,
        /// UserChosenMailProperties. A missing mechanism raises SwitchPackageCreatorException, and
        /// every other missing part raises PackageInfoException.
        /// </summary>
        private void ValidateSuppliedCreationPlan(IPackageInfoCreationPlan creationPlan)
        {
            if(creationPlan == null) {
                // The inner ArgumentException gets the parameter name as its message.
                throw new PackageInfoException("Unable to create package info due to invalid plan being provided", new ArgumentException(nameof(creationPlan)));
            }

            if (creationPlan.Container == null)
            {
                throw new PackageInfoException("Unable to create package info due to invalid container being provided");       
            }

            if(creationPlan.DlpResponse == null)
            {
                throw new PackageInfoException("Unable to create package info due to invalid dlp response being provided");
            }

            if(creationPlan.DlpResponse.SelectedMechanism == null)
            {
                throw new SwitchPackageCreatorException("Unable to create package due to invalid selected mechanism");
            }

            if(creationPlan.UserChosenMailProperties == null)
            {
                throw new PackageInfoException("Unable to create package info due to invalid User Chosen Mail Properties being provided");
            }
        }
    }
}
