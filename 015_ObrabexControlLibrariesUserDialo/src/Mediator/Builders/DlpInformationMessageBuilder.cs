/*
 * Builds a DlpInformationMessage, which adds nothing to the shared fields. Callers use Create,
 * then WithCommonBuilder (which substitutes a fresh common builder for null), then Build.
 */
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Builders
{
    public sealed class DlpInformationMessageBuilder : IRequireCommonMessageBuilder<DlpInformationMessageBuilder>
    {
        private DialogCommonMessageBuilder _builder;
        private readonly DlpInformationMessage _message = new DlpInformationMessage();

        private DlpInformationMessageBuilder()
        {
        }

        public DlpInformationMessageBuilder WithCommonBuilder(DialogCommonMessageBuilder messageBuilder)
        {
            _builder = messageBuilder ?? DialogCommonMessageBuilder.Create();
            return this;
        }

        public static IRequireCommonMessageBuilder<DlpInformationMessageBuilder> Create()
        {
            return new DlpInformationMessageBuilder();
        }

        /// <summary>
        /// Needs WithCommonBuilder beforehand, as _builder starts null. Repeated calls rewrite and
        /// return the same single message.
        /// </summary>
        public DlpInformationMessage Build()
        {
            _builder.Build(_message);
            return _message;
        }
    }
}
