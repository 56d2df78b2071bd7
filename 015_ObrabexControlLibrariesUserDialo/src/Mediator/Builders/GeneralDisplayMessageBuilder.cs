using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Builders
{
    /// <summary>
    /// Builds a <see cref="GeneralDisplayMessage"/>
    /// </summary>
    public sealed class GeneralDisplayMessageBuilder : IRequireCommonMessageBuilder<GeneralDisplayMessageBuilder>
    {
        /// <summary>
        /// This builder adds nothing beyond the common fields.
        /// </summary>
        private DialogCommonMessageBuilder _builder;
        private readonly GeneralDisplayMessage _message = new GeneralDisplayMessage();

        private GeneralDisplayMessageBuilder()
        {
        }

        /// <summary>
        /// Assigns the <see cref="DialogCommonMessageBuilder"/> to use
        /// </summary>
        /// <param name="messageBuilder">The builder</param>
        /// <returns>The <see cref="GeneralDisplayMessageBuilder"/></returns>
        public GeneralDisplayMessageBuilder WithCommonBuilder(DialogCommonMessageBuilder messageBuilder)
        {
            // A null argument falls back to a new common builder.
            _builder = messageBuilder ?? DialogCommonMessageBuilder.Create();
            return this;
        }


        /// <summary>
        /// Factory method to create the builder
        /// </summary>
        /// <returns>An instance of the <see cref="GeneralDisplayMessageBuilder"/></returns>
        public static IRequireCommonMessageBuilder<GeneralDisplayMessageBuilder> Create()
        {
            // Returned as the interface, so the common builder must be set before Build can be
            // reached.
            return new GeneralDisplayMessageBuilder();
        }

        /// <summary>
        /// Builds and returns the <see cref="GeneralDisplayMessage"/>
        /// </summary>
        /// <returns>The <see cref="GeneralDisplayMessage"/></returns>
        public GeneralDisplayMessage Build()
        {
            // The message holds only the common fields once these have been applied.
            _builder.Build(_message);
            return _message;
        }
    }
}
