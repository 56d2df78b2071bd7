using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using System;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Builders
{
    /// <summary>
    /// Builds a <see cref="MessageRestrictionsMessage"/>
    /// </summary>
    public sealed class MessageRestrictionsMessageBuilder : IRequireCommonMessageBuilder<MessageRestrictionsMessageBuilder>
    {
        /// <summary>
        /// Assigned through WithCommonBuilder, which must run before Build.
        /// </summary>
        private DialogCommonMessageBuilder _builder;
        private readonly MessageRestrictionsMessage _message = new MessageRestrictionsMessage();

        private MessageRestrictionsMessageBuilder()
        {
        }

        /// <summary>
        /// Assigns the <see cref="DialogCommonMessageBuilder"/> to use
        /// </summary>
        /// <param name="messageBuilder">The builder</param>
        /// <returns>The <see cref="MessageRestrictionsMessageBuilder"/></returns>
        public MessageRestrictionsMessageBuilder WithCommonBuilder(DialogCommonMessageBuilder messageBuilder)
        {
            _builder = messageBuilder ?? DialogCommonMessageBuilder.Create();
            return this;
        }

        /// <summary>
        /// Factory method to create the builder
        /// </summary>
        /// <returns>An instance of the <see cref="MessageRestrictionsMessageBuilder"/></returns>
        public static IRequireCommonMessageBuilder<MessageRestrictionsMessageBuilder> Create()
        {
            // The interface return type makes WithCommonBuilder the first call in the chain.
            return new MessageRestrictionsMessageBuilder();
        }

        /// <summary>
        /// Assigns the before date restriction
        /// </summary>
        /// <param name="notBefore">Can't start date before this date</param>
        /// <returns>The <see cref="MessageRestrictionsMessageBuilder"/></returns>
        public MessageRestrictionsMessageBuilder WithNotBefore(DateTime? notBefore)
        {
            // Stored as given, and null means no start limit. The value is not converted, so the
            // caller must already pass UTC to match NotBeforeUtc.
            _message.NotBeforeUtc = notBefore;
            return this;
        }

        /// <summary>
        /// Assigns the end date restriction
        /// </summary>
        /// <param name="notAfterUtc">Can't end date before this date</param>
        /// <returns>The <see cref="MessageRestrictionsMessageBuilder"/></returns>
        public MessageRestrictionsMessageBuilder WithNotAfterUtc(DateTime? notAfterUtc)
        {
            // Null means no end limit. No ordering against NotBeforeUtc is checked here.
            _message.NotAfterUtc = notAfterUtc;
            return this;
        }
        /// <summary>
        /// Builds and returns the <see cref="MessageRestrictionsMessage"/>
        /// </summary>
        /// <returns>The <see cref="MessageRestrictionsMessage"/></returns>
        public MessageRestrictionsMessage Build()
        {
            // Applies the common fields in place and returns the same instance.
            _builder.Build(_message);
            return _message;
        }
    }
}
