/*
 * OriginalMessageInfo describes the message a web reply answers and sits in the webreply XML
 * namespace, not the cp/1 one. The two event-argument classes carry the result of an async proxy
 * call. Each keeps the raw result array, and reading Result first throws any stored error or
 * cancellation. Their constructors are internal, so only code in this assembly creates them.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.Sdx.ClientServer.CSLib.reply
{
    /// <summary>The message a web reply answers.</summary>
    [Serializable, XmlType(Namespace = "http://webreply.vendor.example/namespace/webreply/1")]
    public class OriginalMessageInfo
    {
        public MediaId MediaId { get; set; }
        public string MediaLabel { get; set; }
        public Guid ToUserId { get; set; }
        public string Description { get; set; }
        public int Sensitivity { get; set; }
        public string ClassificationDisplayName { get; set; }
        public string CreatorUpn { get; set; }
        public string CreatorEmail { get; set; }
        public string CreatorDisplayName { get; set; }
        /// <summary>
        /// The original message body goes on the wire as base64.
        /// </summary>
        [XmlElement(DataType = "base64Binary")]
        public byte[] MessageBody { get; set; }
    }

    public class GetComposeNewUrlCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] _results;

        internal GetComposeNewUrlCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            _results = results;
        }

        public string Result
        {
            get
            {
                // AsyncCompletedEventArgs throws a TargetInvocationException wrapping Error when
                // the call failed, and an InvalidOperationException when it was cancelled.
                RaiseExceptionIfNecessary();
                // The string result is the first element of the array the proxy passed in.
                return (string)_results[0];
            }
        }
    }

    public class GetWebReplyUrlCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] _results;

        internal GetWebReplyUrlCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            _results = results;
        }

        public string Result
        {
            get
            {
                RaiseExceptionIfNecessary();
                return (string)_results[0];
            }
        }
    }
}
