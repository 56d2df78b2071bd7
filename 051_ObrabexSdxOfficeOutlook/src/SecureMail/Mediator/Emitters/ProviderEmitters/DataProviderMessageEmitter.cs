using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.ProviderEmitters
{
    /// <summary>
    ///     Factory class responsible for creating <see cref="IActiveDemInfoEmitter" /> and <see cref="ICompletionEmitter" />
    ///     instances.
    /// </summary>
    /// <seealso cref="IDataProviderMessageEmitter" />
    internal sealed class DataProviderMessageEmitter : IDataProviderMessageEmitter
    {
        /// <summary>
        /// Every emitter this factory creates shares this one mediator instance.
        /// </summary>
        private readonly IMediator _mediator;

        /// <summary>
        ///     Initializes a new instance of the <see cref="DataProviderMessageEmitter" /> class.
        /// </summary>
        /// <param name="mediator">The mediator instance responsible for routing messages to respective handler.</param>
        public DataProviderMessageEmitter(IMediator mediator) => _mediator = mediator;

        /// <summary>
        ///     Responsible for creating <see cref="DlpCompletionMessageEmitter" /> instance.
        /// </summary>
        /// <returns>Returns an instance of <see cref="DlpCompletionMessageEmitter" /> class.</returns>
        /// <seealso cref="IDataProviderMessageEmitter.DlpCompletionEmitter" />
        public ICompletionEmitter DlpCompletionEmitter() => new DlpCompletionMessageEmitter(_mediator);

        /// <summary>
        ///     Responsible for creating <see cref="DlpTagRequestMessageEmitter" /> instance.
        /// </summary>
        /// <returns>Returns an instance of <see cref="DlpTagRequestMessageEmitter" /> class.</returns>
        /// <seealso cref="IDataProviderMessageEmitter.DlpTagRequestEmitter" />
        public IActiveDemInfoEmitter DlpTagRequestEmitter() => new DlpTagRequestMessageEmitter(_mediator);

        /// <summary>
        ///     Responsible for creating <see cref="DlpMechanismMessageEmitter" /> instance.
        /// </summary>
        /// <returns>Returns an instance of <see cref="DlpMechanismMessageEmitter" /> class.</returns>
        /// <seealso cref="IDataProviderMessageEmitter.DlpMechanismEmitter" />
        public IActiveDemInfoEmitter DlpMechanismEmitter() => new DlpMechanismMessageEmitter(_mediator);

        /// <summary>
        ///     Responsible for creating <see cref="DlpQuestionMessageEmitter" /> instance.
        /// </summary>
        /// <returns>Returns an instance of <see cref="DlpQuestionMessageEmitter" /> class.</returns>
        /// <seealso cref="IDataProviderMessageEmitter.DlpQuestionMessageEmitter" />
        public IActiveDemInfoEmitter DlpQuestionMessageEmitter() => new DlpQuestionMessageEmitter(_mediator);

        /// <summary>
        ///     Responsible for creating <see cref="DlpSecurityMessageEmitter" /> instance.
        /// </summary>
        /// <returns>Returns an instance of <see cref="DlpSecurityMessageEmitter" /> class.</returns>
        /// <seealso cref="IDataProviderMessageEmitter.DlpSecurityMessageEmitter" />
        public IActiveDemInfoEmitter DlpSecurityMessageEmitter() => new DlpSecurityMessageEmitter(_mediator);

        /// <summary>
        ///     Responsible for creating <see cref="DlpPreventFailedMessageEmitter" /> instance.
        /// </summary>
        /// <returns>Returns an instance of <see cref="DlpPreventFailedMessageEmitter" /> class.</returns>
        /// <seealso cref="IDataProviderMessageEmitter.DlpPreventFailedMessageEmitter" />
        public IActiveDemInfoEmitter DlpPreventFailedMessageEmitter() => new DlpPreventFailedMessageEmitter(_mediator);
    }
}
