using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.Transfers.Logging;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;

namespace Obrabex.Libraries.Transfers
{
    /// <summary>
    /// Uploads to an ftp location, passive where the location says so; ftps and ftpes locations run
    /// over TLS (explicit, on the ftp scheme that FtpWebRequest knows).
    /// </summary>
    internal sealed class FtpConnection : Connection
    {
        private readonly ITraceSource<TraceEventIds> _trace;

        public FtpConnection(UploadLocation location, ITransferRequestCreate requests, ITraceSource<TraceEventIds> trace) : base(location, requests)
        {
            _trace = trace;
        }

        protected override string UploadMethod => WebRequestMethods.Ftp.UploadFile;

        protected override Uri Target(string name)
        {
            var uri = base.Target(name);
            return uri.Scheme == Uri.UriSchemeFtp ? uri : new UriBuilder(uri) { Scheme = Uri.UriSchemeFtp }.Uri;
        }

        protected override WebRequest Request(Uri uri, string method)
        {
            var request = base.Request(uri, method);
            if (request is FtpWebRequest ftp)
            {
                ftp.UsePassive = Location.IsPassiveFtp;
                ftp.UseBinary = true;
                ftp.EnableSsl = Location.Protocol != UploadProtocol.Ftp;
            }
            return request;
        }

        public override string[] GetDirectories(string path)
        {
            try
            {
                var names = new List<string>();
                using (var response = Request(Target(path), WebRequestMethods.Ftp.ListDirectory).GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    for (var line = reader.ReadLine(); line != null; line = reader.ReadLine())
                    {
                        names.Add(line);
                    }
                }
                return names.ToArray();
            }
            catch (WebException e)
            {
                _trace.Trace(TraceEventIds.FtpConnectionDoGetDirectoriesFailed, e.Message);
                return new string[0];
            }
        }

        public override void Delete(string filename)
        {
            using (Request(Target(filename), WebRequestMethods.Ftp.DeleteFile).GetResponse())
            {
            }
        }
    }
}
