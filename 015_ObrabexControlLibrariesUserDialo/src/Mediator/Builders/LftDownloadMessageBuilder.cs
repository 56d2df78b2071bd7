using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Builders
{
    /// <summary>
    /// Builds a <see cref="LftDownloadMessage"/>
    /// </summary>
    public sealed class LftDownloadMessageBuilder : IRequireCommonMessageBuilder<LftDownloadMessageBuilder>
    {
        /// <summary>
        /// Assigned in WithCommonBuilder. Build uses it without any other fallback.
        /// </summary>
        private DialogCommonMessageBuilder _builder;
        private readonly LftDownloadMessage _message = new LftDownloadMessage();

        private LftDownloadMessageBuilder()
        {
        }

        /// <summary>
        /// Assigns the <see cref="DialogCommonMessageBuilder"/> to use
        /// </summary>
        /// <param name="messageBuilder">The builder</param>
        /// <returns>The <see cref="LftDownloadMessageBuilder"/></returns>
        public LftDownloadMessageBuilder WithCommonBuilder(DialogCommonMessageBuilder messageBuilder)
        {
            _builder = messageBuilder ?? DialogCommonMessageBuilder.Create();
            return this;
        }

        /// <summary>
        /// Specifies whether the message file should be updated or not
        /// </summary>
        /// <param name="update">Update</param>
        /// <returns>The <see cref="LftDownloadMessageBuilder"/></returns>
        public LftDownloadMessageBuilder WithUpdate(bool update)
        {
            // When true, the listener updates the dialog that is already open instead of opening a
            // new download dialog.
            _message.Update = update;
            return this;
        }

        /// <summary>
        /// Specifies the download path of the message
        /// </summary>
        /// <param name="path">The path</param>
        /// <returns>The <see cref="LftDownloadMessageBuilder"/></returns>
        public LftDownloadMessageBuilder WithFilePath(string path)
        {
            // Null becomes an empty string, so the path is never null on the message.
            _message.FilePath = path ?? "";
            return this;
        }

        /// <summary>
        /// Assigns a <see cref="LftDownloadCancelMessage"/>
        /// </summary>
        /// <param name="cancelMessage">The cancel message to assign to the dialog</param>
        /// <returns>The <see cref="LftDownloadMessageBuilder"/></returns>
        public LftDownloadMessageBuilder WithCancelMessage(LftDownloadCancelMessage cancelMessage)
        {
            // Stored as given, null included. The cancel message is built separately and is not
            // passed through this builder's common builder.
            _message.CancelMessage = cancelMessage;
            return this;
        }

        /// <summary>
        /// Factory method to create the builder
        /// </summary>
        /// <returns>An instance of the <see cref="LftDownloadMessageBuilder"/></returns>
        public static IRequireCommonMessageBuilder<LftDownloadMessageBuilder> Create()
        {
            // Returned as the interface, so the common builder is always chosen before the
            // download-specific options.
            return new LftDownloadMessageBuilder();
        }


        /// <summary>
        /// Builds and returns the <see cref="LftDownloadMessage"/>
        /// </summary>
        /// <returns>The <see cref="LftDownloadMessage"/></returns>
        public LftDownloadMessage Build()
        {
            // Applies the common fields in place and returns the single instance this builder
            // owns.
            _builder.Build(_message);
            return _message;
        }
    }
}
