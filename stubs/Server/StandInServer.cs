// Stand-in for the product's own SOAP server (the cp/1 services that 041's proxies call); not the product's code.
// It listens on 127.0.0.1 (SOAP 1.2, document/literal wrapped, the operation taken from the action) and does the
// real work of the operations that 041's callers use, and no more: IPing/Ping; IAccount/GetToken, GetUserDetails,
// Synchronize, GetTicket, Logout, GetService, GetLoginUri, ChangePassword; IMedia/Register, SearchMediaHistory;
// IMediaAccess/AccessMedia, AccessMediaEx, GetPolicyNotes, SendAccessRequest; IGateway/GetEnvelopeInfo.
// Every reply is computed from the request and from what the server stored or was given at start:
// - the users file: one user a line, "<user principal name> <password> [<display name>] [<sign-in mode>]"; blank
//   lines and lines starting with '#' are skipped. The password signs in (ChangePassword replaces it in memory);
//   GetToken gives a token ("$token:<user>:…") signed by this server, which later calls may send as the password to
//   act as that user, until the user's Logout. The sign-in mode, a word with "://" (as 040's ClientSsoConfiguration
//   reads it, e.g. "wsfed://idp.example/adfs/ls"), is what GetLoginUri gives; empty (password sign-in) without it.
// - the Sender service location (optional): what GetService gives for ServiceType.Sender.
// - the policy folder: policy XML files (*.xml) as 040's Policy.Serialize writes them, read at each Synchronize and
//   served as EncodedPolicy entries (PolicyType: the root element's name; Id: the file name without .xml).
// - the envelopes file (optional): the envelopes a gateway made, one a line, "<envelope data, base64> <envelope
//   key, base64> [<EnvelopeStatus>]" (Success when left out), read at each GetEnvelopeInfo.
// Packages registered through IMedia/Register (key, properties, recipients, policy notes), who opened each (AccessMedia,
// as SearchMediaHistory gives it) and the access requests made for each (SendAccessRequest) live in memory.
// Secrets that 041 wraps with its per-call context key (CSLib.ExtraProtection) are unwrapped here with the same key:
// SHA-256 of the RequestId cookie's bytes and the ClientInfo cookie.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Serialization;
using Obrabex.Common.Crypto;
using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.ClientServer.CSLib;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace ServerStandIn
{
    public sealed partial class StandInServer : IDisposable
    {
        private const string Soap12 = "http://www.w3.org/2003/05/soap-envelope";
        private const string CpNs = "http://sdx.obrabex.com/namespace/cp/1";
        private const string ClientInfoNs = "http://sdx.obrabex.com/namespace/clientinfo/1";
        private const string Wsse = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";

        private static readonly Dictionary<string, MethodInfo> s_methods = new Dictionary<string, MethodInfo>();
        private static readonly Dictionary<string, Operation> s_operations = new Dictionary<string, Operation>();
        private static readonly XmlSerializer s_details = new XmlSerializer(typeof(CPFaultDetails));

        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, Account> _accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
        private readonly string _policyFolder;
        private readonly string _envelopesFile;
        private readonly string _senderUrl;
        private readonly byte[] _tokenKey = new byte[32];
        private Thread _thread;

        static StandInServer()
        {
            foreach (var proxy in new[] { typeof(CustomBinding_IPing), typeof(CustomBinding_IAccount), typeof(CustomBinding_IMedia), typeof(CustomBinding_IMediaAccess), typeof(CustomBinding_IGateway) })
                foreach (var method in proxy.GetMethods())
                {
                    var soap = method.GetCustomAttribute<SoapDocumentMethodAttribute>();
                    if (soap != null)
                        s_methods[soap.Action] = method;
                }
        }

        /// <param name="port">Port on 127.0.0.1.</param>
        /// <param name="usersFile">Users and passwords, "&lt;upn&gt; &lt;password&gt; [&lt;display name&gt;]" a line.</param>
        /// <param name="policyFolder">Folder of policy XML files.</param>
        /// <param name="envelopesFile">Gateway envelopes, "&lt;data base64&gt; &lt;key base64&gt; [&lt;status&gt;]" a line; may be null.</param>
        /// <param name="senderUrl">The Sender service's location, which GetService gives; may be null.</param>
        public StandInServer(int port, string usersFile, string policyFolder, string envelopesFile = null, string senderUrl = null)
        {
            if (!Directory.Exists(policyFolder))
                throw new DirectoryNotFoundException("No policy folder " + policyFolder);
            foreach (var line in File.ReadAllLines(usersFile))
            {
                if (line.Trim().Length == 0 || line.Trim().StartsWith("#"))
                    continue;
                var m = Regex.Match(line.Trim(), @"^(\S+)\s+(\S+)(?:\s+(.+?))??(?:\s+(\S+://\S*))?$");
                if (!m.Success)
                    throw new FormatException("Users file: \"<user> <password> [<display name>] [<sign-in mode>]\" expected, not: " + line);
                _accounts[m.Groups[1].Value] = new Account(m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Success ? m.Groups[3].Value : m.Groups[1].Value)
                {
                    LoginUri = m.Groups[4].Success ? m.Groups[4].Value : null
                };
            }
            Port = port;
            _policyFolder = policyFolder;
            _envelopesFile = envelopesFile;
            _senderUrl = senderUrl;
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(_tokenKey);
            _listener.Prefixes.Add(Url);
        }

        public int Port { get; }

        /// <summary>The server to give 041 (its proxies add "cp/").</summary>
        public string Url => "http://127.0.0.1:" + Port + "/";

        public void Start()
        {
            _listener.Start();
            _thread = new Thread(Loop) { IsBackground = true, Name = "StandInServer" };
            _thread.Start();
        }

        public void Dispose()
        {
            if (_listener.IsListening)
                _listener.Stop();
            _listener.Close();
            _thread?.Join(2000);
        }

        private void Loop()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            byte[] reply;
            try
            {
                var doc = new XmlDocument { XmlResolver = null };
                doc.Load(context.Request.InputStream);
                var names = new XmlNamespaceManager(doc.NameTable);
                names.AddNamespace("s", Soap12);
                var header = doc.SelectSingleNode("/s:Envelope/s:Header", names) as XmlElement;
                var body = doc.SelectSingleNode("/s:Envelope/s:Body/*", names) as XmlElement;
                var action = Regex.Match(context.Request.ContentType ?? "", "action=\"?([^\";]+)").Groups[1].Value;
                var operation = GetOperation(action);
                if (operation == null || body == null)
                    throw new Fault(CPFaultCode.InvalidParameter, CPFaultSubCode.GeneralFailure, "The stand-in server does not serve " + action);
                var caller = Authenticate(context.Request, header);
                var args = (object[])operation.Request.Deserialize(new XmlNodeReader(body));
                var result = Dispatch(operation.Name, caller, args);
                reply = Envelope(w => operation.Response.Serialize(w, operation.Returns ? new[] { result } : new object[0]));
                context.Response.StatusCode = 200;
            }
            catch (Exception ex)
            {
                var fault = ex as Fault ?? new Fault(CPFaultCode.InternalError, CPFaultSubCode.GeneralFailure, ex.Message, receiver: true);
                reply = Envelope(fault.Write);
                context.Response.StatusCode = 500;
            }
            try
            {
                context.Response.ContentType = "application/soap+xml; charset=utf-8";
                context.Response.ContentLength64 = reply.Length;
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // the client has gone
            }
        }

        /// <summary>The request and reply serializers of an operation, made from the 041 proxy method that sends it.</summary>
        private static Operation GetOperation(string action)
        {
            lock (s_operations)
            {
                Operation operation;
                MethodInfo method;
                if (s_operations.TryGetValue(action, out operation) || !s_methods.TryGetValue(action, out method))
                    return operation;
                var soap = method.GetCustomAttribute<SoapDocumentMethodAttribute>();
                var importer = new XmlReflectionImporter(CpNs);
                var input = importer.ImportMembersMapping(method.Name, soap.RequestNamespace, method.GetParameters()
                    .Select(p => new XmlReflectionMember { MemberName = p.Name, MemberType = p.ParameterType, XmlAttributes = new XmlAttributes(p) })
                    .ToArray(), true);
                var returns = method.ReturnType != typeof(void);
                var output = importer.ImportMembersMapping(method.Name + "Response", soap.ResponseNamespace, returns
                    ? new[] { new XmlReflectionMember { MemberName = method.Name + "Result", MemberType = method.ReturnType, XmlAttributes = new XmlAttributes(method.ReturnTypeCustomAttributes) } }
                    : new XmlReflectionMember[0], true);
                var serializers = XmlSerializer.FromMappings(new XmlMapping[] { input, output });
                operation = new Operation { Name = action.Substring(CpNs.Length + 1), Request = serializers[0], Response = serializers[1], Returns = returns };
                s_operations[action] = operation;
                return operation;
            }
        }

        /// <summary>Who calls: anonymous (null user), a user of the users file, or the user a token of this server names.</summary>
        private Caller Authenticate(HttpListenerRequest request, XmlElement header)
        {
            var caller = new Caller { Address = (request.RemoteEndPoint?.Address.ToString() ?? "127.0.0.1").Replace(':', '.') };
            var requestId = Regex.Match(request.Headers["Cookie"] ?? "", @"RequestId=01/([0-9a-fA-F-]{36})");
            if (requestId.Success)
            {
                var cookie = header?.GetElementsByTagName("Info", ClientInfoNs).Cast<XmlElement>().FirstOrDefault()?.GetAttribute("cookie");
                using (var sha = SHA256.Create())
                    caller.ContextKey = sha.ComputeHash(Guid.Parse(requestId.Groups[1].Value).ToByteArray().Concat(Encoding.UTF8.GetBytes(cookie ?? "")).ToArray());
            }
            var token = header?.GetElementsByTagName("UsernameToken", Wsse).Cast<XmlElement>().FirstOrDefault();
            var user = token?.GetElementsByTagName("Username", Wsse).Cast<XmlElement>().FirstOrDefault()?.InnerText;
            var password = token?.GetElementsByTagName("Password", Wsse).Cast<XmlElement>().FirstOrDefault()?.InnerText;
            if (string.IsNullOrEmpty(user) || user == "anonymous@user")
                return caller;
            if (password != null && caller.ContextKey != null)
            {
                using (var plain = Secret.FromByteArray(caller.Unwrap(Convert.FromBase64String(password))))
                    password = plain.ToUnprotectedString();
            }
            Account account = null;
            if (password != null && password.StartsWith("$token:"))
                account = FromToken(password);
            else if (password != null && _accounts.TryGetValue(user, out account) && account.Password != password)
                account = null;
            if (account == null || !string.Equals(account.Upn, user, StringComparison.OrdinalIgnoreCase))
                throw new Fault(CPFaultCode.Authentication, CPFaultSubCode.UnknownUsernameOrPassword, "Unknown username or password");
            caller.User = account;
            return caller;
        }

        private string Sign(string payload)
        {
            using (var hmac = new HMACSHA256(_tokenKey))
                return BitConverter.ToString(hmac.ComputeHash(Encoding.UTF8.GetBytes(payload))).Replace("-", "");
        }

        private Account FromToken(string token)
        {
            var cut = token.LastIndexOf(':');
            TokenDetails details;
            Account account;
            if (cut < 0 || token.Substring(cut + 1) != Sign(token.Substring(0, cut)) || !TokenDetails.TryParse(token, out details) ||
                details.ExpirationUtc < DateTime.UtcNow || !_accounts.TryGetValue(details.Username, out account) || details.IssueUtc <= account.SignedOutUtc)
                return null;
            return account;
        }

        private static byte[] Envelope(Action<XmlWriter> body)
        {
            var stream = new MemoryStream();
            using (var w = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            {
                w.WriteStartElement("s", "Envelope", Soap12);
                w.WriteStartElement("s", "Header", Soap12);
                w.WriteStartElement("ServerInfo", CpNs);
                w.WriteElementString("ServerTimeUtc", CpNs, XmlConvert.ToString(DateTime.UtcNow, XmlDateTimeSerializationMode.Utc));
                w.WriteEndElement();
                w.WriteEndElement();
                w.WriteStartElement("s", "Body", Soap12);
                body(w);
                w.WriteEndElement();
                w.WriteEndElement();
            }
            return stream.ToArray();
        }

        private sealed class Operation
        {
            public string Name;
            public XmlSerializer Request;
            public XmlSerializer Response;
            public bool Returns;
        }

        private sealed class Caller
        {
            public Account User;
            public string Address;
            public byte[] ContextKey;

            /// <summary>A secret as 041 sent it: wrapped with the call's context key when it has one.</summary>
            public byte[] Unwrap(byte[] data)
            {
                if (ContextKey == null || data == null || data.Length == 0)
                    return data;
                try
                {
                    using (var key = Secret.FromByteArray(ContextKey))
                    using (var secret = Secret.FromByteArray(data, SecretProtection.aesEncrypt))
                        return secret.Unprotect(key).ToArray();
                }
                catch (CryptographicException)
                {
                    throw new Fault(CPFaultCode.InvalidParameter, CPFaultSubCode.GeneralFailure, "A secret of the call does not open with the call's key (SHA-256 of the RequestId and the client cookie)");
                }
            }
        }

        /// <summary>A SOAP 1.2 fault as 041 reads it: code, CPFaultCode subcode, CPFaultSubCode under it, CPFaultDetails.</summary>
        private sealed class Fault : Exception
        {
            private readonly CPFaultCode _code;
            private readonly CPFaultSubCode _subCode;
            private readonly CPFaultDetails _details;
            private readonly bool _receiver;

            public Fault(CPFaultCode code, CPFaultSubCode subCode, string message, CPFaultDetails details = null, bool receiver = false)
                : base(message)
            {
                _code = code;
                _subCode = subCode;
                _details = details ?? new CPFaultDetails();
                _receiver = receiver;
            }

            public void Write(XmlWriter w)
            {
                w.WriteStartElement("s", "Fault", Soap12);
                w.WriteStartElement("s", "Code", Soap12);
                w.WriteElementString("s", "Value", Soap12, _receiver ? "s:Receiver" : "s:Sender");
                w.WriteStartElement("s", "Subcode", Soap12);
                w.WriteElementString("s", "Value", Soap12, _code.Code);
                w.WriteStartElement("s", "Subcode", Soap12);
                w.WriteElementString("s", "Value", Soap12, _subCode.SubCode);
                w.WriteEndElement();
                w.WriteEndElement();
                w.WriteEndElement();
                w.WriteStartElement("s", "Reason", Soap12);
                w.WriteStartElement("s", "Text", Soap12);
                w.WriteAttributeString("xml", "lang", null, "en");
                w.WriteString(Message);
                w.WriteEndElement();
                w.WriteEndElement();
                w.WriteStartElement("s", "Detail", Soap12);
                s_details.Serialize(w, _details);
                w.WriteEndElement();
                w.WriteEndElement();
            }
        }
    }
}
