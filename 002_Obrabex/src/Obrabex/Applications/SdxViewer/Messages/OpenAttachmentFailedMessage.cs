using Obrabex.Libraries.Packages.Interfaces;
using GalaSoft.MvvmLight.Messaging;

namespace Obrabex.Applications.SdxViewer.Messages
{
    /// <summary>
    /// class for the message of open attachment failed, which will include result
    /// </summary>
    internal sealed class OpenAttachmentFailedMessage : MessageBase
    {
        /// <summary>
        /// What happened
        /// </summary>
        public IResultType Result { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="result">result</param>
        public OpenAttachmentFailedMessage(IResultType result)
        {
            // The result describes why opening the attachment failed.
            Result = result;
        }
    }
}
