using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Builders
{
    /// <summary>
    /// Builds a <see cref="RbpConnectionWarningMessage"/>
    /// </summary>
    public sealed class RbpConnectionWarningMessageBuilder : IRequireCommonMessageBuilder<RbpConnectionWarningMessageBuilder>
    {
        /// <summary>
        /// Assigned through WithCommonBuilder. Build depends on it.
        /// </summary>
        private DialogCommonMessageBuilder _builder;
        private readonly RbpConnectionWarningMessage _message = new RbpConnectionWarningMessage();

        private RbpConnectionWarningMessageBuilder()
        {
        }

        /// <summary>
        /// Assigns the <see cref="DialogCommonMessageBuilder"/> to use
        /// </summary>
        /// <param name="messageBuilder">The builder</param>
        /// <returns>The <see cref="RbpConnectionWarningMessageBuilder"/></returns>
        public RbpConnectionWarningMessageBuilder WithCommonBuilder(DialogCommonMessageBuilder messageBuilder)
        {
            _builder = messageBuilder ?? DialogCommonMessageBuilder.Create();
            return this;
        }

        /// <summary>
        /// Factory method to create the builder
        /// </summary>
        /// <returns>An instance of the <see cref="RbpConnectionWarningMessageBuilder"/></returns>
        public static IRequireCommonMessageBuilder<RbpConnectionWarningMessageBuilder> Create()
        {
            // Returned as the interface, so the common builder is set first.
            return new RbpConnectionWarningMessageBuilder();
        }

        /// <summary>
        /// Assigns a checkbox which allows the message to be suppressed
        /// </summary>
        /// <returns>The <see cref="RbpConnectionWarningMessageBuilder"/></returns>
        public RbpConnectionWarningMessageBuilder WithSuppressCheckbox()
        {
            // The checkbox is opt-in and is shown only when this is called. There is no way to
            // turn it back off.
            _message.ShowSuppressCheckbox = true;
            return this;
        }

        /// <summary>
        /// Builds and returns the <see cref="RbpConnectionWarningMessage"/>
        /// </summary>
        /// <returns>The <see cref="RbpConnectionWarningMessage"/></returns>
        public RbpConnectionWarningMessage Build()
        {
            // Writes the shared fields onto the same message and returns it.
            _builder.Build(_message);
            return _message;
        }
    }
}
