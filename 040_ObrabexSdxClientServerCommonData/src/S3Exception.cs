using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;

namespace Obrabex.Sdx.ClientServer.CommonData
{
    /// <summary>
    /// Exception class that matches XML response from a S3 or SDX error.
    /// </summary>
    [Serializable]
    public class S3Exception : Exception
    {
        #region Public Properties and Constructors

        /// <summary>
        /// The default instance keeps the S3Error property non-null for the message-only
        /// constructors.
        /// </summary>
        private S3Error _error = new S3Error();

        public S3Exception() { }
        public S3Exception(string message) : base(message) { }

        public S3Exception(S3Error error)
            : base(error.Message)
        {
            _error = error;
        }

        public S3Exception(string message, Exception inner) : base(message, inner) { }
        protected S3Exception(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
            // Must use the same "_error" key that GetObjectData writes.
            _error = (S3Error)info.GetValue("_error", typeof(S3Error));
        }

        #endregion

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_error", _error);
            base.GetObjectData(info, context);
        }

        public S3Error S3Error
        {
            get { return _error; }
        }

        /// <summary>
        /// Tries to parse S3 exception out of the server reply data.
        /// </summary>
        /// <param name="reply">the server reply</param>
        /// <returns>the exception instance or null if server reply is not an S3Error</returns>
        public static S3Exception TryParse(byte[] reply)
        {
            try
            {
                // See if it's an error?
                var xmlSerializer = new XmlSerializer(typeof(S3Error));
                using (var xreader = XmlReader.Create(new MemoryStream(reply)))
                {
                    // CanDeserialize checks the root element name, so a success reply is rejected
                    // without a full parse.
                    if (!xmlSerializer.CanDeserialize(xreader))
                        return null;

                    return new S3Exception((S3Error)xmlSerializer.Deserialize(xreader));
                }
            }
            catch (XmlException)
            {
                // This is the most likely exception type if the object doesn't match.
                return null;
            }
        }
    }

    /// <summary>
    /// Class that can represent the XML data in an S3 error message.
    /// </summary>
    [Serializable, XmlRoot("Error")]
    public class S3Error
    {
        public string Code;
        public string UploadId;
        public string ETag;
        public string RequestId;
        public string Message;
        public string HostId;
        public int? PartNumber;
    }

    [Serializable, XmlRoot("CompleteMultipartUploadResult", Namespace = "http://s3.amazonaws.com/doc/2006-03-01/")]
    public class S3CompleteMultipartUploadResult
    {
        public string Location;
        public string Bucket;
        public string Key;
        public string ETag;

        /// <summary>
        /// Parses the multipart upload result out of the server reply data.
        /// </summary>
        /// <param name="reply">the server reply</param>
        /// <returns>the parsed result; an S3Exception is thrown if the server reply is an S3Error</returns>
        public static S3CompleteMultipartUploadResult Parse(byte[] reply)
        {
            // Error replies are checked first because they share the same transport as success
            // replies.
            if (S3Exception.TryParse(reply) is S3Exception exception)
                throw exception;

            var xmlSerializer = new XmlSerializer(typeof(S3CompleteMultipartUploadResult));
            // A reply that is neither an error nor a valid result lets InvalidOperationException
            // from the serializer propagate.
            return (S3CompleteMultipartUploadResult)xmlSerializer.Deserialize(new MemoryStream(reply));
        }
    }

}
