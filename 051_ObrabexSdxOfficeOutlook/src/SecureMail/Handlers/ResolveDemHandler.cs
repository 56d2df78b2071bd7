/*
 * Two handlers receive the outcome of resolving active DEM information. The background handler
 * forwards the result as a completion message keyed by its correlation id. The interactive handler
 * first passes any tags to the persistent-tags callback. It then runs a user interaction on the UI
 * dispatcher, possibly followed by a security-label interaction, and stores the last result in
 * InteractionResult. ConfigureDemParameters has to be called before OnSuccess, or the interaction
 * receives no selection parameters.
 */
using Obrabex.Libraries.DemProcessor.Handlers;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Office.Outlook.SecureMail.Interactions;
using System;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Handlers
{
    internal class BackgroundResolveDemHandler : IResolveDemHandler
    { 
        private readonly Mediator.Emitters.ProviderEmitters.IDataProviderMessageEmitter _dataProviderMessageEmitter;
        private readonly Guid _correlationId;
        private DEMSelectionParameters _demSelectionParameters;
        
        public BackgroundResolveDemHandler(
            Mediator.Emitters.ProviderEmitters.IDataProviderMessageEmitter dataProviderMessageEmitter,
            Guid correlationId)
        {
            _dataProviderMessageEmitter = dataProviderMessageEmitter;
            _correlationId = correlationId;
        }
        
        public void OnSuccess(ActiveDEMInfo activeDemInfo)
        {
            Console.WriteLine("Alex QQ");

            // Emits the DEM info with a null second argument, tied to the correlation id given at
            // construction.
            _dataProviderMessageEmitter.DlpCompletionEmitter()
                .Emit(_correlationId,
                    new DataContracts.DemInfo(activeDemInfo, null));
        }

        public void OnException(Exception ex)
        {
        }

        public void ConfigureDemParameters(DEMSelectionParameters demSelectionParameters)
        {
            _demSelectionParameters = demSelectionParameters;
        }
    }
    
    internal sealed class ResolveDemHandler : IResolveDemHandler, IHandleInteraction
    {
        
        private DEMSelectionParameters _demSelectionParameters;
        private readonly IPersistentTagsCallback _persistentTagsCallback;
        private readonly IRequireUserInteractionFactory _requireUserInteractionFactory;
        private readonly Guid _correlationId;
        public InteractionResult InteractionResult { get; private set; }

        public ResolveDemHandler(
            IPersistentTagsCallback persistentTagsCallback,
            IRequireUserInteractionFactory requireUserInteractionFactory,
            Guid correlationId)
        {
            _persistentTagsCallback = persistentTagsCallback;
            _requireUserInteractionFactory = requireUserInteractionFactory;
            _correlationId = correlationId;
        }

        public void ConfigureDemParameters(DEMSelectionParameters demSelectionParameters)
        {
            _demSelectionParameters = demSelectionParameters;
        }
        
        public void OnSuccess(ActiveDEMInfo activeDemInfo)
        {

            // Tags are resolved before and outside the dispatcher call, so they are applied even
            // if the interaction later throws.
            if (activeDemInfo.Tags != null)
            {
                _persistentTagsCallback.Resolve(activeDemInfo.Tags);
            }
            try
            {
                // Invoke is synchronous, so InteractionResult is already set when OnSuccess
                // returns, and the dialogs run on the UI thread.
                GalaSoft.MvvmLight.Threading.DispatcherHelper.UIDispatcher.Invoke(() =>
                { 
                    InteractionResult = _requireUserInteractionFactory.Create(activeDemInfo)
                        .PerformInteraction(_demSelectionParameters, activeDemInfo, _correlationId);

                    // When the first interaction asks for a security-level alternative, a
                    // security-label interaction runs next and its result replaces the first one.
                    if (InteractionResult.RequiresAlternativeInteraction ==
                        InteractionResult.AlternativeInteraction.SecurityLevel)
                    {
                        InteractionResult = _requireUserInteractionFactory.CreateSecurityUserInteraction()
                            .PerformInteraction(_demSelectionParameters, activeDemInfo, _correlationId);
                    }
                });
           

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                // The exception is written out and then rethrown, so the caller still sees the
                // failure.
                throw;
            }
        }
        public void OnException(Exception ex)
        {
        }
    }
}
