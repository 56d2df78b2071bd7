/*
 * Fluent builder for a ServerUploadContext: each With method sets one property and returns the
 * builder. Because Build is private, the finished context is obtained only through the implicit
 * conversion.
 */
using System;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Office.Outlook.Pipeline.Context;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Builders
{
    internal class ServerUploadContextBuilder
    {
        private readonly ServerUploadContext _result;
        private ServerUploadContextBuilder()
        {
            _result = new ServerUploadContext();
        }

        public static ServerUploadContextBuilder Create()
        {
            return new ServerUploadContextBuilder();
        }

        public ServerUploadContextBuilder WithConfiguration(ServerUpload_DEMConfiguration configuration)
        {
            _result.Configuration = configuration;
            return this;
        }

        public ServerUploadContextBuilder WithId(Guid id)
        {
            _result.Id = id;
            return this;
        }

        /// <summary>
        /// ContainerId is a separate value from the Id set by WithId.
        /// </summary>
        public ServerUploadContextBuilder WithContainerId(Guid id)
        {
            _result.ContainerId = id;
            return this;
        }

        public ServerUploadContextBuilder WithTempPath(string path)
        {
            _result.TempPath = path;
            return this;
        }

        /// <summary>
        /// The name differs from the target: this fills MessageBodyPath.
        /// </summary>
        public ServerUploadContextBuilder WithBodyPath(string path)
        {
            _result.MessageBodyPath = path;
            return this;
        }

        private ServerUploadContext Build()
        {
            return _result;
        }

        /// <summary>
        /// Returns the builder's single context instance, so converting twice yields the same
        /// object; a null builder throws NullReferenceException.
        /// </summary>
        public static implicit operator ServerUploadContext (ServerUploadContextBuilder builder)
        {
            return builder.Build();
        }
    }
}
