/*
 * Mutable holder for a server upload: identifiers for the upload and its container, the policy
 * configuration, a temporary path and the message body path.
 */
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using System;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Context
{
    internal class ServerUploadContext
    {
        public Guid Id { get; set; }
        public Guid ContainerId { get; set; }
        public ServerUpload_DEMConfiguration Configuration { get; set; }
        public string TempPath { get; set; }
        public string MessageBodyPath { get; set; }
    }
}
