/*
 * Hands out dialog emitters, creating a fresh instance on each call and wiring it with only the
 * injected dependencies it needs. Callers pick the emitter for the dialog kind they want and then
 * call Emit on it; no emitter is cached or reused here. All the created emitters share the same
 * mediator instance. Every one except the question emitter also gets the same text reader, so
 * their dialogs go through one MediatR pipeline and one localization source.
 */
using Obrabex.ControlLibraries.DynamicTextControl.Contract;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.Office.Outlook.Dialogs;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Factories;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.DialogEmitters
{
    internal sealed class DialogMessageEmitter : IDialogMessageEmitter
    {
        private readonly IMediator _mediator;
        private readonly IRequireClassificationPolicy _requireClassificationPolicy;
        private readonly ISuppressionState _suppressionState;
        private readonly IInformationControlDataBuilder _informationControlDataBuilder;
        private readonly IObrabexFileReader _obrabexFileReader;

        private readonly IDlpQuestionMessageFactory _dlpQuestionMessageFactory;

        public DialogMessageEmitter(
            IMediator mediator,
            IRequireClassificationPolicy requireClassificationPolicy,
            ISuppressionState suppressionState,
            IInformationControlDataBuilder informationControlDataBuilder,
            IObrabexFileReader obrabexFileReader, IDlpQuestionMessageFactory dlpQuestionMessageFactory)
        {
            _mediator = mediator;
            _requireClassificationPolicy = requireClassificationPolicy;
            _suppressionState = suppressionState;
            _informationControlDataBuilder = informationControlDataBuilder;
            _obrabexFileReader = obrabexFileReader;
            _dlpQuestionMessageFactory = dlpQuestionMessageFactory;
        }

        public IEmitter ContentEmitter()
        {
            return new ContentMessageEmitter(_mediator, _informationControlDataBuilder, _obrabexFileReader);
        }

        public IEmitter TagRequestEmitter()
        {
            return new TagRequestMessageEmitter(_mediator, _informationControlDataBuilder, _obrabexFileReader);
        }

        public IEmitter SecurityRequestEmitter()
        {
            // Only the security request emitter receives the classification policy. It queries
            // that policy on each Emit to build its label drop-down.
            return new SecurityRequestMessageEmitter(_mediator, _informationControlDataBuilder, _obrabexFileReader, _requireClassificationPolicy);
        }

        public IEmitter MechanismMessageEmitter()
        {
            return new MechanismMessageEmitter(_mediator, _informationControlDataBuilder, _obrabexFileReader);
        }

        public IEmitter QuestionEmitter()
        {
            // The question emitter gets neither the text reader nor the information builder,
            // because all of its message building is delegated to the question factory.
            return new QuestionMessageEmitter(_mediator, _dlpQuestionMessageFactory);
        }

        public IEmitter ErrorEmitter()
        {
            return new DlpErrorMessageEmitter(_mediator, _obrabexFileReader);
        }

        public IEmitter PreventFailedEmitter()
        {
            // The suppression state is passed to no other emitter created here.
            return new PreventFailedMessageEmitter(_mediator, _informationControlDataBuilder, _suppressionState, _obrabexFileReader);
        }
    }
}
