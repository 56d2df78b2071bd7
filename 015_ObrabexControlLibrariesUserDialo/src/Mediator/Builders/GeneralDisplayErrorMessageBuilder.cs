using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using System;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Builders
{
    /// <summary>
    /// Builds a <see cref="GeneralDisplayErrorMessage"/>
    /// </summary>
    public sealed class GeneralDisplayErrorMessageBuilder : IRequireCommonMessageBuilder<GeneralDisplayErrorMessageBuilder>
    {
        /// <summary>
        /// Assigned through WithCommonBuilder. Build relies on it.
        /// </summary>
        private DialogCommonMessageBuilder _builder;
        private readonly GeneralDisplayErrorMessage _message = new GeneralDisplayErrorMessage();

        private GeneralDisplayErrorMessageBuilder()
        {
        }

        /// <summary>
        /// Assigns the <see cref="DialogCommonMessageBuilder"/> to use
        /// </summary>
        /// <param name="messageBuilder">The builder</param>
        /// <returns>The <see cref="GeneralDisplayErrorMessageBuilder"/></returns>
        public GeneralDisplayErrorMessageBuilder WithCommonBuilder(DialogCommonMessageBuilder messageBuilder)
        {
            _builder = messageBuilder ?? DialogCommonMessageBuilder.Create();
            return this;
        }

        /// <summary>
        /// Factory method to create the builder
        /// </summary>
        /// <returns>An instance of the <see cref="GeneralDisplayErrorMessageBuilder"/></returns>
        public static IRequireCommonMessageBuilder<GeneralDisplayErrorMessageBuilder> Create()
        {
            // The interface return type means WithCommonBuilder is called before WithVersion or
            // WithException.
            return new GeneralDisplayErrorMessageBuilder();
        }


        /// <summary>
        /// Assigns the version
        /// </summary>
        /// <param name="version">The version</param>
        /// <returns>The <see cref="GeneralDisplayErrorMessageBuilder"/></returns>
        public GeneralDisplayErrorMessageBuilder WithVersion(string version)
        {
            // A null version becomes an empty string.
            _message.Version = version ?? "";
            return this;
        }

        /// <summary>
        /// Attaches exception to the error message
        /// </summary>
        /// <param name="exception">The exception raised</param>
        /// <returns>The <see cref="GeneralDisplayErrorMessageBuilder"/></returns>
        public GeneralDisplayErrorMessageBuilder WithException(Exception exception)
        {
            // A null exception becomes a plain Exception, so the error dialog always has one.
            _message.Exception = exception ?? new Exception();
            return this;
        }

        /// <summary>
        /// Builds and returns the <see cref="GeneralDisplayErrorMessage"/>
        /// </summary>
        /// <returns>The <see cref="GeneralDisplayErrorMessage"/></returns>
        public GeneralDisplayErrorMessage Build()
        {
            // Writes the shared fields onto the single message and returns it.
            _builder.Build(_message);
            return _message;
        }
    }
}
