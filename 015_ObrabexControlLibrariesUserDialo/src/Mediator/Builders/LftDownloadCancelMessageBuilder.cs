using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Builders
{
    /// <summary>
    /// Builds a <see cref="LftDownloadCancelMessage"/>
    /// </summary>
    public sealed class LftDownloadCancelMessageBuilder : IRequireCommonMessageBuilder<LftDownloadCancelMessageBuilder>
    {
        /// <summary>
        /// The common builder is assigned through WithCommonBuilder, which Create forces callers to
        /// reach first.
        /// </summary>
        private DialogCommonMessageBuilder _builder;
        private readonly LftDownloadCancelMessage _message = new LftDownloadCancelMessage();

        private LftDownloadCancelMessageBuilder()
        {
        }

        /// <summary>
        /// Assigns the <see cref="DialogCommonMessageBuilder"/> to use
        /// </summary>
        /// <param name="messageBuilder">The builder</param>
        /// <returns>The <see cref="LftDownloadCancelMessageBuilder"/></returns>
        public LftDownloadCancelMessageBuilder WithCommonBuilder(DialogCommonMessageBuilder messageBuilder)
        {
            _builder = messageBuilder ?? DialogCommonMessageBuilder.Create();
            return this;
        }

        /// <summary>
        /// Factory method to create the builder
        /// </summary>
        /// <returns>An instance of the <see cref="LftDownloadCancelMessageBuilder"/></returns>
        public static IRequireCommonMessageBuilder<LftDownloadCancelMessageBuilder> Create()
        {
            // Returned as the interface, so callers must chain WithCommonBuilder before they can
            // reach Build.
            return new LftDownloadCancelMessageBuilder();
        }


        /// <summary>
        /// Builds and returns the <see cref="LftDownloadCancelMessage"/>
        /// </summary>
        /// <returns>The <see cref="LftDownloadCancelMessage"/></returns>
        public LftDownloadCancelMessage Build()
        {
            // This message carries only the common fields. Build returns the same instance on
            // every call.
            _builder.Build(_message);
            return _message;
        }
    }
}
