using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Builders
{
    /// <summary>
    /// Builds a <see cref="RbpConnectionWarningResponse"/>
    /// </summary>
    public sealed class RbpConnectionWarningResponseBuilder : IRequireCommonResponseBuilder<RbpConnectionWarningResponseBuilder>
    {
        /// <summary>
        /// A response builder, so it holds the response-side common builder rather than the
        /// message-side one.
        /// </summary>
        private DialogCommonResponseBuilder _builder;
        private readonly RbpConnectionWarningResponse _message = new RbpConnectionWarningResponse();

        private RbpConnectionWarningResponseBuilder()
        {
        }

        /// <summary>
        /// Assigns the <see cref="DialogCommonResponseBuilder"/> to use
        /// </summary>
        /// <param name="messageBuilder">The builder</param>
        /// <returns>The <see cref="RbpConnectionWarningResponseBuilder"/></returns>
        public RbpConnectionWarningResponseBuilder WithCommonBuilder(DialogCommonResponseBuilder messageBuilder)
        {
            // A null argument falls back to a new common response builder, so Build has one once
            // this has run.
            _builder = messageBuilder ?? DialogCommonResponseBuilder.Create();
            return this;
        }

        /// <summary>
        /// Factory method to create the builder
        /// </summary>
        /// <returns>An instance of the <see cref="RbpConnectionWarningResponseBuilder"/></returns>
        public static IRequireCommonResponseBuilder<RbpConnectionWarningResponseBuilder> Create()
        {
            // Returns the response interface, so the common builder is set before suppression or
            // the source message.
            return new RbpConnectionWarningResponseBuilder();
        }

        /// <summary>
        /// Assigns whether to suppress the rbp setting or not
        /// </summary>
        /// <param name="suppress">Suppress the warning</param>
        /// <returns>The <see cref="RbpConnectionWarningResponseBuilder"/></returns>
        public RbpConnectionWarningResponseBuilder WithRbpSuppression(bool suppress)
        {
            // Records whether the user chose to suppress the warning. It stays false unless this
            // is called.
            _message.ShouldSuppressRbp = suppress;
            return this;
        }

        /// <summary>
        /// Assigns the original RBP message bassed
        /// </summary>
        /// <param name="sourceMessage">The message which was used to invoke the dialog</param>
        /// <returns>The <see cref="RbpConnectionWarningResponseBuilder"/></returns>
        public RbpConnectionWarningResponseBuilder WithSourceMessage(RbpConnectionWarningMessage sourceMessage)
        {
            // Links the response to the warning message that opened the dialog. Null is stored as
            // given.
            _message.SourceMessage = sourceMessage;
            return this;
        }

        /// <summary>
        /// Builds the <see cref="RbpConnectionWarningResponse"/>
        /// </summary>
        /// <returns>The <see cref="RbpConnectionWarningResponse"/></returns>
        public RbpConnectionWarningResponse Build()
        {
            // Fills in the common response fields on this instance and returns it.
            // WithCommonBuilder must have been called.
            _builder.Build(_message);
            return _message;
        }
    }
}
