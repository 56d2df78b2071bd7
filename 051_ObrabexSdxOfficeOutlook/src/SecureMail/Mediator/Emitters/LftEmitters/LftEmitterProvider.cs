/*
 * Creates the four download dialog emitters on demand. Each call returns a new instance that
 * shares the injected mediator and text reader. Callers take the emitter for the current stage
 * (start, progress, completion or error) and call Emit on it. The dialog lifetime controller goes
 * only to the start emitter; none of the other emitters receive it.
 */
using Obrabex.ControlLibraries.DynamicTextControl.Contract;
using Obrabex.ControlLibraries.UserDialogs.Factories;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.LftEmitters
{
    internal class LftEmitterProvider : ILftEmitterProvider
    {
        private readonly IMediator _mediator;
        private readonly IObrabexFileReader _obrabexFileReader;
        private readonly IDialogLifetimeController _dialogLifetimeController;

        public LftEmitterProvider(
            IMediator mediator,
            IObrabexFileReader obrabexFileReader,
            IDialogLifetimeController dialogLifetimeController)
        {
            _mediator = mediator;
            _obrabexFileReader = obrabexFileReader;
            _dialogLifetimeController = dialogLifetimeController;
        }

        public ILftProgressEmitter Progress()
        {
            return new LftProgressEmitter(_mediator, _obrabexFileReader);
        }

        public ILftCompletionEmitter Complete()
        {
            return new LftCompletionEmitter(_mediator, _obrabexFileReader);
        }

        public ILftShowDialogEmitter Start()
        {
            return new LftShowDialogEmitter(_mediator, _obrabexFileReader, _dialogLifetimeController);
        }

        public ILftErrorEmitter Error()
        {
            return new LftErrorEmitter(_mediator, _obrabexFileReader);
        }
    }
}
