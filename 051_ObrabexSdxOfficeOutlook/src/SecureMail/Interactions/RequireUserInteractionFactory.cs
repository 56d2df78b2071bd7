/*
 * Chooses which user interaction to run for a resolved DEM result and builds it with the shared
 * policy and emitters. Create checks the DEM info in a fixed order. CreateSecurityUserInteraction
 * gives the security-label interaction directly, for the follow-up step that ResolveDemHandler
 * runs.
 */
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.DialogEmitters;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.ProviderEmitters;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Office.Outlook.SecureMail.Interfaces;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Interactions
{
    internal sealed class RequireUserInteractionFactory : IRequireUserInteractionFactory
    {
        private readonly IRequireClassificationPolicy _requireClassificationPolicy;
        private readonly IDialogMessageEmitter _dialogMessageEmitter;
        private readonly IDataProviderMessageEmitter _dataProviderMessageEmitter;

        public RequireUserInteractionFactory(
            IRequireClassificationPolicy requireClassificationPolicy, 
            IDialogMessageEmitter dialogMessageEmitter, 
            IDataProviderMessageEmitter dataProviderMessageEmitter)
        {
            _requireClassificationPolicy = requireClassificationPolicy;
            _dialogMessageEmitter = dialogMessageEmitter;
            _dataProviderMessageEmitter = dataProviderMessageEmitter;
        }

        /// <summary>
        /// A new interaction object is built on each call, and the factory keeps no per-call state.
        /// </summary>
        public IRequireUserInteraction Create(ActiveDEMInfo activeDemInfo)
        {
            // The security label takes priority: if both RequestSecurityLabel and RequestTag are
            // set, only the security-label interaction is returned.
            if (activeDemInfo.RequestSecurityLabel != null)
            { 
                
                return new RequireSecurityLabelUserInteraction(
                    _dialogMessageEmitter,
                    _dataProviderMessageEmitter,
                    _requireClassificationPolicy);
            }

            if (activeDemInfo.RequestTag != null)
            {

                return new RequireDlpMatchesUserInteraction(
                    _dialogMessageEmitter,
                    _dataProviderMessageEmitter,
                    _requireClassificationPolicy);
            }
            
            // When neither request is set, the DEM selection mechanism is returned as the
            // fallback.
            return new RequireDemSelectionMechanism(
                _dialogMessageEmitter,
                _dataProviderMessageEmitter,
                _requireClassificationPolicy);
        }

        /// <summary>
        /// Takes no DEM info and always returns the security-label interaction.
        /// </summary>
        public IRequireUserInteraction CreateSecurityUserInteraction()
        {
            return new RequireSecurityLabelUserInteraction(
                _dialogMessageEmitter,
                _dataProviderMessageEmitter,
                _requireClassificationPolicy);
        }
    }
}
