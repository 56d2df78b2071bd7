using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Models;
using System.Collections.Generic;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Builders
{
    /// <summary>
    /// Builds a <see cref="SendValidationMessage"/>
    /// </summary>
    public sealed class SendValidationMessageBuilder : IRequireCommonMessageBuilder<SendValidationMessageBuilder>
    {
        /// <summary>
        /// Assigned through WithCommonBuilder. Create's interface makes that call come first.
        /// </summary>
        private DialogCommonMessageBuilder _builder;
        private readonly SendValidationMessage _message = new SendValidationMessage();

        private SendValidationMessageBuilder()
        {
        }

        /// <summary>
        /// Assigns the <see cref="DialogCommonMessageBuilder"/> to use
        /// </summary>
        /// <param name="messageBuilder">The builder</param>
        /// <returns>The <see cref="SendValidationMessageBuilder"/></returns>
        public SendValidationMessageBuilder WithCommonBuilder(DialogCommonMessageBuilder messageBuilder)
        {
            _builder = messageBuilder ?? DialogCommonMessageBuilder.Create();
            return this;
        }

        /// <summary>
        /// Factory method to create the builder
        /// </summary>
        /// <returns>An instance of the <see cref="SendValidationMessageBuilder"/></returns>
        public static IRequireCommonMessageBuilder<SendValidationMessageBuilder> Create()
        {
            // Returned as the interface so the common builder precedes WithConfirmationItems.
            return new SendValidationMessageBuilder();
        }

        /// <summary>
        /// Assigns the confirmations
        /// </summary>
        /// <param name="confirmationItems">List of confirm models</param>
        /// <returns>The <see cref="SendValidationMessageBuilder"/></returns>
        public SendValidationMessageBuilder WithConfirmationItems(IEnumerable<Confirm> confirmationItems)
        {
            // Stored as given, with no fallback. A null value stays null, unlike the collections
            // in the other builders.
            _message.ConfirmationItems = confirmationItems;
            return this;
        }


        /// <summary>
        /// Builds and returns the <see cref="SendValidationMessage"/>
        /// </summary>
        /// <returns>The <see cref="SendValidationMessage"/></returns>
        public SendValidationMessage Build()
        {
            // Applies the shared fields to the same message instance and returns it. Repeated
            // calls return that same object.
            _builder.Build(_message);
            return _message;
        }
    }
}
