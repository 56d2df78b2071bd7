using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using System;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Builders
{
    /// <summary>
    /// Builds a <see cref="LftErrorMessage"/>
    /// </summary>
    public sealed class LftErrorMessageBuilder : IRequireCommonMessageBuilder<LftErrorMessageBuilder>
    {
        /// <summary>
        /// Assigned through WithCommonBuilder, which must run before Build.
        /// </summary>
        private DialogCommonMessageBuilder _builder;
        private readonly LftErrorMessage _message = new LftErrorMessage();

        private LftErrorMessageBuilder()
        {
        }

        /// <summary>
        /// Assigns the <see cref="DialogCommonMessageBuilder"/> to use
        /// </summary>
        /// <param name="messageBuilder">The builder</param>
        /// <returns>The <see cref="LftErrorMessageBuilder"/></returns>
        public LftErrorMessageBuilder WithCommonBuilder(DialogCommonMessageBuilder messageBuilder)
        {
            _builder = messageBuilder ?? DialogCommonMessageBuilder.Create();
            return this;
        }

        /// <summary>
        /// Factory method to create the builder
        /// </summary>
        /// <returns>An instance of the <see cref="LftErrorMessageBuilder"/></returns>
        public static IRequireCommonMessageBuilder<LftErrorMessageBuilder> Create()
        {
            // The interface return type means WithCommonBuilder is always the first call in the
            // chain.
            return new LftErrorMessageBuilder();
        }

        /// <summary>
        /// Assigns the version
        /// </summary>
        /// <param name="version">The version</param>
        /// <returns>The <see cref="LftErrorMessageBuilder"/></returns>
        public LftErrorMessageBuilder WithVersion(string version)
        {
            // A null version becomes an empty string.
            _message.Version = version ?? "";
            return this;
        }

        /// <summary>
        /// Attaches exception to the error message
        /// </summary>
        /// <param name="exception">The exception raised</param>
        /// <returns>The <see cref="LftErrorMessageBuilder"/></returns>
        public LftErrorMessageBuilder WithException(Exception exception)
        {
            // A null exception is replaced with a plain Exception, so the dialog always has an
            // exception object to read.
            _message.Exception = exception ?? new Exception();
            return this;
        }

        /// <summary>
        /// Builds the <see cref="LftErrorMessage"/>
        /// </summary>
        /// <returns>The <see cref="LftErrorMessage"/></returns>
        public LftErrorMessage Build()
        {
            // Writes the shared fields onto the same message and returns it. Repeated calls return
            // that same object.
            _builder.Build(_message);
            return _message;
        }
    }
}
