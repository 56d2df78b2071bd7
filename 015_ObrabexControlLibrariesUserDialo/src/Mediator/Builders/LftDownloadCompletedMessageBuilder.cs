using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Builders
{
    /// <summary>
    /// Builds a <see cref="LftDownloadCompletedMessage"/>
    /// </summary>
    public sealed class LftDownloadCompletedMessageBuilder : IRequireCommonMessageBuilder<LftDownloadCompletedMessageBuilder>
    {
        /// <summary>
        /// Set by WithCommonBuilder. Build depends on it being assigned.
        /// </summary>
        private DialogCommonMessageBuilder _builder;
        private readonly LftDownloadCompletedMessage _message = new LftDownloadCompletedMessage();

        private LftDownloadCompletedMessageBuilder()
        {
        }

        /// <summary>
        /// Assigns the <see cref="DialogCommonMessageBuilder"/> to use
        /// </summary>
        /// <param name="messageBuilder">The builder</param>
        /// <returns>The <see cref="LftDownloadCompletedMessageBuilder"/></returns>
        public LftDownloadCompletedMessageBuilder WithCommonBuilder(DialogCommonMessageBuilder messageBuilder)
        {
            _builder = messageBuilder ?? DialogCommonMessageBuilder.Create();
            return this;
        }

        /// <summary>
        /// Factory method to create the builder
        /// </summary>
        /// <returns>An instance of the <see cref="LftDownloadCompletedMessageBuilder"/></returns>
        public static IRequireCommonMessageBuilder<LftDownloadCompletedMessageBuilder> Create()
        {
            // The interface return type makes WithCommonBuilder the first call in the chain.
            return new LftDownloadCompletedMessageBuilder();
        }

        /// <summary>
        /// Assigns the file path of the downloaded file
        /// </summary>
        /// <param name="filepath">The path to the download</param>
        /// <returns>The <see cref="LftDownloadCompletedMessageBuilder"/></returns>
        public LftDownloadCompletedMessageBuilder WithFilePath(string filepath)
        {
            // A null path becomes an empty string, so the dialog always receives a non-null path.
            _message.FilePath = filepath ?? "";
            return this;
        }

        /// <summary>
        /// Builds the <see cref="LftDownloadCompletedMessage"/>
        /// </summary>
        /// <returns>The <see cref="LftDownloadCompletedMessage"/></returns>
        public LftDownloadCompletedMessage Build()
        {
            // Shared fields are applied to the same message instance, which is then returned.
            // Repeated calls return that same object.
            _builder.Build(_message);
            return _message;
        }
    }
}
