/*
 * Base class for the user interactions that the factory chooses. It holds the two message emitters
 * and the classification policy, which each subclass receives through this constructor, and it
 * leaves PerformInteraction to the subclass. An interaction takes the DEM selection parameters,
 * the resolved DEM info and a correlation id, and returns an InteractionResult.
 */
using Obrabex.ControlLibraries.Dialogs;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.DialogEmitters;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.ProviderEmitters;
using System;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Interactions
{
    internal abstract class RequireUserInteraction : IRequireUserInteraction
    {
        protected readonly IDataProviderMessageEmitter DataProviderMessageEmitter;
        protected readonly IDialogMessageEmitter DialogMessageEmitter;
        protected readonly IRequireClassificationPolicy RequireClassificationPolicy;

        public abstract InteractionResult PerformInteraction(
            DEMSelectionParameters demSelectionParameters,
            ActiveDEMInfo activeDemInfo,
            Guid correlationId);

        /// <summary>
        /// The constructor is protected, so only subclasses construct it, and the factory passes
        /// the same three dependencies to every kind.
        /// </summary>
        protected RequireUserInteraction(
            IDialogMessageEmitter dialogMessageEmitter,
            IDataProviderMessageEmitter dataProviderMessageEmitter,
            IRequireClassificationPolicy requireClassificationPolicy)
        {
            DataProviderMessageEmitter = dataProviderMessageEmitter;
            DialogMessageEmitter = dialogMessageEmitter;
            RequireClassificationPolicy = requireClassificationPolicy;
        }
    }
}
