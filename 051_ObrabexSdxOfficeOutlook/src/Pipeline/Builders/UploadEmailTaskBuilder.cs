/*
 * Fluent builder for an UploadEmailTask: each With method sets one property and returns the
 * builder. Because Build is private, the task is obtained only by implicit conversion.
 */
using System;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.Office.Outlook.SecureMail.Tasks;
using Obrabex.Sdx.PackageProcessor;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Builders
{
    internal class UploadEmailTaskBuilder
    {
        private readonly UploadEmailTask _result;
        private UploadEmailTaskBuilder()
        {
            _result = new UploadEmailTask();
        }

        public static UploadEmailTaskBuilder Create()
        {
            return new UploadEmailTaskBuilder();
        }

        public UploadEmailTaskBuilder WithMediaInfo(MediaInfo info)
        {
            _result.MediaInfo = info;
            return this;
        }

        /// <summary>
        /// Stores the array reference as given, so later changes to the caller's array show up in
        /// the task.
        /// </summary>
        public UploadEmailTaskBuilder WithSourceFiles(SourceFile[] files)
        {
            _result.SourceFiles = files;
            return this;
        }

        /// <summary>
        /// The name differs from the target: this fills MessageBodyFilename.
        /// </summary>
        public UploadEmailTaskBuilder WithFilename(string name)
        {
            _result.MessageBodyFilename = name;
            return this;
        }

        public UploadEmailTaskBuilder WithAdditionalFilesPath(string path)
        {
            _result.AdditionalFilesPath = path;
            return this;
        }

        public UploadEmailTaskBuilder WithId(Guid id)
        {
            _result.Id = id;
            return this;
        }

        private UploadEmailTask Build()
        {
            return _result;
        }

        /// <summary>
        /// Returns the builder's single task instance, so converting twice gives the same object; a
        /// null builder throws NullReferenceException.
        /// </summary>
        public static implicit operator UploadEmailTask (UploadEmailTaskBuilder builder)
        {
            return builder.Build();
        }
    }
}
