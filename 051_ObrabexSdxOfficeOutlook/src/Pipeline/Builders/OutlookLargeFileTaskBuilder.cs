/*
 * Fluent builder for an OutlookLargeFileTask. Create makes one empty task, and each With method
 * sets one property on it and returns the same builder for chaining. Build or the implicit
 * conversion hands over that task, and properties left unset keep the task type's defaults.
 */
using System;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.Office.Outlook.DataContracts;
using Obrabex.Sdx.Office.Outlook.SecureMail.Tasks;
using Microsoft.Office.Interop.Outlook;
using Recipient = Obrabex.Sdx.Office.Outlook.DataContracts.Recipient;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Builders
{
    internal class OutlookLargeFileTaskBuilder
    {
        private readonly OutlookLargeFileTask _result;
        /// <summary>
        /// Private, so instances come only from Create; the single task object is made here and
        /// shared by every later call.
        /// </summary>
        private OutlookLargeFileTaskBuilder()
        {
            _result = new OutlookLargeFileTask();
        }

        public static OutlookLargeFileTaskBuilder Create()
        {
            return new OutlookLargeFileTaskBuilder();
        }

        public OutlookLargeFileTaskBuilder WithId(Guid id)
        {
            _result.Id = id;
            return this;
        }

        public OutlookLargeFileTaskBuilder WithOpinionContextId(Guid opinionContextId)
        {
            _result.OpinionContextId = opinionContextId;
            return this;
        }

        public OutlookLargeFileTaskBuilder WithMediaInfo(MediaInfo info)
        {
            _result.MediaInfo = info;
            return this;
        }

        public OutlookLargeFileTaskBuilder WithTemporaryDirectory(string path)
        {
            _result.TemporaryDirectory = path;
            return this;
        }

        /// <summary>
        /// Sets SenderSmtpAccountAddress, which is separate from the SenderAddress set by
        /// WithSenderAddress.
        /// </summary>
        public OutlookLargeFileTaskBuilder WithSenderSmtpAccountAddress(string address)
        {
            _result.SenderSmtpAccountAddress = address;
            return this;
        }

        public OutlookLargeFileTaskBuilder WithSenderAddress(string address)
        {
            _result.SenderAddress = address;
            return this;
        }

        /// <summary>
        /// Stores the array reference as given, so later changes to the caller's array show up in
        /// the task.
        /// </summary>
        public OutlookLargeFileTaskBuilder WithRecipients(Recipient[] recipients)
        {
            _result.Recipients = recipients;
            return this;
        }

        public OutlookLargeFileTaskBuilder WithReadReceiptRequested(bool requested)
        {
            _result.ReadReceiptRequested = requested;
            return this;
        }

        public OutlookLargeFileTaskBuilder WithImportance(OlImportance importance)
        {
            _result.Importance = importance;
            return this;
        }

        public OutlookLargeFileTaskBuilder WithRemoveOnComplete(bool remove)
        {
            _result.RemoveOnComplete = remove;
            return this;
        }

        /// <summary>
        /// Returns the same instance each time, not a copy, so With calls made after Build still
        /// change the task already handed out.
        /// </summary>
        public OutlookLargeFileTask Build()
        {
            return _result;
        }

        /// <summary>
        /// Lets a builder chain be assigned straight to an OutlookLargeFileTask variable; a null
        /// builder throws NullReferenceException here.
        /// </summary>
        public static implicit operator OutlookLargeFileTask (OutlookLargeFileTaskBuilder builder)
        {
            return builder.Build();
        }
    }
}
