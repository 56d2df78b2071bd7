namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.LftEmitters
{
    /// <summary>
    /// Provides instances of all complete LFT messages that can be emitted into the EventMediator framework
    /// </summary>
    internal interface ILftEmitterProvider
    {
        /// <summary>
        /// Gets the progress emitter
        /// </summary>
        /// <returns>Emitter</returns>
        ILftProgressEmitter Progress();

        /// <summary>
        /// Gets the complete emitter
        /// </summary>
        /// <returns>Emitter</returns>
        ILftCompletionEmitter Complete();

        /// <summary>
        /// Gets the start emitter
        /// </summary>
        /// <returns>Emitter</returns>
        ILftShowDialogEmitter Start();

        /// <summary>
        /// Gets the error emitter
        /// </summary>
        /// <returns>Emitter</returns>
        ILftErrorEmitter Error();
    }
}
