using System;
using Obrabex.Sdx.Mail.Headers;
using Obrabex.Sdx.Mail.Streams;
using System.IO;
using System.Runtime.ExceptionServices;

namespace Obrabex.Sdx.Mail.Parts
{

    /// <summary>
    /// Represents a attachment mime message/rfc822 part that contains a complete message itself
    /// </summary>
    public class MimeMessageAttachmentPart : MimeAttachmentPart
    {        

        private MimeMessage _message;
        private ExceptionDispatchInfo _exception;

        public MimeMessageAttachmentPart(MimeHeaders partHeader)
            : base(partHeader)
        {

        }

        /// <summary>
        /// Writes the part data in format suitable for sending on wire as an unencoded stream.
        /// </summary>
        public override void Write(System.IO.Stream writer, Predicate<MimeHeader> headerFilter)
        {
            base.Write(writer, headerFilter);
        }

        public override void SetContent(System.IO.Stream contentStream, bool isRawDataStream)
        {
            // Any message parsed from earlier content is disposed before the new content replaces
            // it.
            if (_message != null) _message.Dispose();

            _exception = null;
            _message = null;

            base.SetContent(contentStream, isRawDataStream);

            try
            {
                // The first try reads the content as its declared transfer encoding.
                _message = new MimeMessage(CreateContentStreamReader(), throwParsingError: true, throwDataError: false);
            }
            catch (MimeParseException)
            {
                //
                // Sometimes there are some weird attachments that claim to be 7bit but it's not
                // Try to read a mail as a data stream again
                //
                base.SetContent(contentStream, true);
                // Retry with the content taken as raw data; on success the encoding is set to 7bit
                // to match the data as it was read.
                try
                {
                    _message = new MimeMessage(CreateContentStreamReader(), throwParsingError: true, throwDataError: false);
                    this.TransferEncoding = ContentTransferEncoding.SevenBit;
                }
                catch (MimeParseException ex)
                {
                    // A second parse failure is stored, not thrown, so setting content succeeds
                    // and the error resurfaces with its original stack when Message is read.
                    _exception = ExceptionDispatchInfo.Capture(ex);
                }
            }
        }

        /// <summary>
        /// Rethrows the stored parse failure on every read; otherwise returns the parsed message.
        /// </summary>
        public MimeMessage Message { get { if (_exception != null) _exception.Throw(); return _message; } }
        
    }

}
