/*
 * Holds client policy data for threat protection and for upload targets, and turns upload
 * templates into file names and download URLs. ThreatProtection keeps its settings as a flat list
 * of name/value pairs, and each typed property looks up one name, parses it and gives a default or
 * null when it is missing. UploadLocation pairs a server and an optional proxy ServerLocation with
 * filename and URL templates. UploadTemplateExpander fills those templates from one media and user
 * context, and CombineUrl joins the results. DeepCopy methods rebuild nested locations and
 * credentials, and CompleteCredentials fills missing credentials on such a copy before use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.ClientServer.CommonData.Search;
using Obrabex.Sdx.ClientServer.CommonData.Eval;

namespace Obrabex.Sdx.ClientServer.CommonData.ClientPolicies
{
    /// <summary>
    /// Every typed property is computed from Parameters on each read and nothing is cached, so a
    /// changed pair takes effect on the next read.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "ThreatProtection", Namespace = Namespaces.ClientPolV1)]
    [PolicyType("ThreatProtection")]
    public class ThreatProtection : Policy, IExpandableTemplate
    {
        public ThreatProtection() : base()
        {
            // Starting with an empty list lets DeepCopy add to a freshly built instance without a
            // null check.
            this.Parameters = new List<NameValue>();
        }

        /// <summary>
        /// The setter can replace the list with null, which is why lookups, copying and expansion
        /// all check for null first.
        /// </summary>
        public List<NameValue> Parameters { get; set; }
        
        private string findParam(string name)
        {
            if (this.Parameters != null)
            {
                // Names are matched case-sensitively with ordinal equality, pairs with a null Name
                // are skipped, and the first match wins, so a later pair with the same name is
                // ignored.
                var param = this.Parameters.Find(x => (x.Name != null && x.Name.Equals(name)));
                if (param != null)
                    return param.Value;
            }
            return null;
        }

        /// <summary>
        /// Maps negative values to null, so -1 and an unset value read as "not set"; 0, which
        /// means unlimited, gives int.MaxValue, so a cut to that length keeps the whole text.
        /// </summary>
        private int? aboveZeroOnly(int value)
        {
            if (value > 0)
                return value;
            if (value == 0)
                return int.MaxValue;
            return null;
        }

        public static Uri NormalizeServiceLocation(string serviceUri)
        {
            if (!String.IsNullOrEmpty(serviceUri))
            {
                return serviceUri.StartsWith("https://", StringComparison.OrdinalIgnoreCase) ?
                    new Uri(serviceUri, UriKind.Absolute) : new Uri("https://" + serviceUri, UriKind.Absolute);
            }
            return null;
        }

        /// <summary>
        /// Each member's name is the exact parameter key passed to findParam, so renaming a member
        /// changes which stored setting is read.
        /// </summary>
        private enum Names
        {
            RbpServiceLocation,
            RbpServiceName,
            ConfirmSend,
            MsgConfirmSend,
            WhiteDomainList,
            IngestEmails,
            Timeout,
            AuditOptions,
            IngestionStatus,
            SubjectNormalization,
            IngestionInterval,
            IngestionOnSend,
            SuppressErrorsOn,
            SuppressErrorsCount,
            IngestionBodyLength,
            OpinionBodyLength,
            IngestionBodyPattern,
            OpinionBodyPattern,
            ExpansionRefresh,
            ExpansionStale,
            ExpansionError,
        }

        private string findParam(Names p)
        {
            return findParam(p.ToString());
        }

        public Uri RbpServiceLocation
        {
            get
            {
                var uri = findParam(Names.RbpServiceLocation);
                if (String.IsNullOrEmpty(uri))
                    return null;
                return NormalizeServiceLocation(uri);
            }
        }
        
        public string RbpServiceName
        {
            get
            {
                var name = findParam(Names.RbpServiceName);
                if (!String.IsNullOrEmpty(name))
                    return name;
                return RbpServiceLocation?.Host;
            }
        }
        
        /// <summary>
        /// Audit with RBP service location, if not configured the extra audit properties go to normal RBP service location.
        /// </summary>
        public Uri RbpAuditServiceLocation
        {
            get
            {
                // Adding a string to the enum value concatenates the member name, so the key read
                // here is "RbpServiceLocation.Audit".
                var uri = findParam(Names.RbpServiceLocation + ".Audit");
                if (String.IsNullOrEmpty(uri))
                    return RbpServiceLocation;
                return NormalizeServiceLocation(uri);
            }
        }

        /// <summary>
        /// Audit with RBP service location, if not configured the extra audit properties go to normal RBP service location.
        /// </summary>
        public string RbpAuditServiceName
        {
            get
            {
                var name = findParam(Names.RbpServiceName + ".Audit");
                if (!String.IsNullOrEmpty(name))
                    return name;
                // This does not fall back to RbpServiceName. With no audit name it uses the host
                // of RbpAuditServiceLocation, which is the main location when no audit location is
                // set.
                return RbpAuditServiceLocation?.Host;
            }
        }


        public bool ConfirmSend => XmlConversionHelper.Convert( findParam(Names.ConfirmSend), false, false);

        /// <summary>
        /// These settings return the raw parameter text, or null when the name is absent; no
        /// parsing or checking is done here.
        /// </summary>
        public string MsgConfirmSend => findParam(Names.MsgConfirmSend);

        public string SendDomainWhiteList => findParam(Names.WhiteDomainList);

        public string IngestionStatus => findParam(Names.IngestionStatus);

        public string SubjectNormalizationPattern => findParam(Names.SubjectNormalization);

        private static TimeSpan? parseTimespan(string value)
        {
            TimeSpan timeValue;
            // Negative spans are rejected along with missing or unparsable text, so each expansion
            // period below is either null or zero and above.
            if (ParseHelper.TryParseTimeSpan(value, out timeValue) && (timeValue >= TimeSpan.Zero))
                return timeValue;
            return null;
        }

        /// <summary>
        /// Each period is read afresh from its own named parameter; null means unset, unparsable or
        /// negative.
        /// </summary>
        public TimeSpan? ExpansionErrorPeriod   => parseTimespan(findParam(Names.ExpansionError));
        public TimeSpan? ExpansionStalePeriod   => parseTimespan(findParam(Names.ExpansionStale));
        public TimeSpan? ExpansionRefreshPeriod => parseTimespan(findParam(Names.ExpansionRefresh));


        public RbpAuditOptions AuditOptions
        {
            get
            {
                string options = findParam(Names.AuditOptions);
                RbpAuditOptions value;
                // Names are matched ignoring case. If that fails, integer text is cast to the enum
                // as a raw value, and anything else, including a missing setting, gives None.
                if (!Enum.TryParse(options, true, out value))
                {
                    int x;
                    if (!int.TryParse(options, out x))
                        return RbpAuditOptions.None;
                    return (RbpAuditOptions) x;
                }
                return value;
            }
        }

        /// <summary>
        /// Allows to set allowed number of email to send to the Reverse Bridge
        /// </summary>
        public int UserIngest  => XmlConversionHelper.Convert<int>(findParam(Names.IngestEmails), false, 0);


        /// <summary>
        /// Gets the service HTTP timeout.
        /// </summary>
        public TimeSpan Timeout => XmlConversionHelper.Convert<TimeSpan>(findParam(Names.Timeout), false, TimeSpan.FromSeconds(40));

        /// <summary>
        /// Gets the period at which the reverse bridge will collect and send intelligence records
        /// </summary>
        public TimeSpan IngestionInterval => XmlConversionHelper.Convert<TimeSpan>(findParam(Names.IngestionInterval), false, TimeSpan.FromMinutes(2));

        /// <summary>
        /// Controls whether to wait for intelligence records to be sent before sending.
        ///  > 0 = number of seconds to wait for submission.
        ///  = 0 = never wait.
        ///  &lt; 0 = always wait
        /// </summary>
        public int IngestionOnSend => XmlConversionHelper.Convert<int>(findParam(Names.IngestionOnSend), false, 0);

        /// <summary>
        /// Maximum length of email body to include in reverse bridge email payload.
        /// Not set or &lt; 0 == use default
        /// 0 == body lengths are unlimited
        /// </summary>
        public int? IngestionBodyLength => aboveZeroOnly(XmlConversionHelper.Convert<int>(findParam(Names.IngestionBodyLength), false, -1));

        /// <summary>
        /// Maximum length of email body to return in opinions.
        /// Not set or &lt; 0 == use default
        /// 0 == body lengths are unlimited
        /// </summary>
        public int? OpinionBodyLength => aboveZeroOnly(XmlConversionHelper.Convert<int>(findParam(Names.OpinionBodyLength), false, -1));

        /// <summary>
        /// Regular expression used to filter email body content for the ingestion payload.
        /// See reference https://msdn.microsoft.com/en-us/library/hs600312.aspx for more info.
        /// </summary>
        public string IngestionBodyPattern => findParam(Names.IngestionBodyPattern);

        /// <summary>
        /// Regular expression used to filter email body content for the prevention opinion response.
        /// See reference https://msdn.microsoft.com/en-us/library/hs600312.aspx for more info.
        /// </summary>
        public string OpinionBodyPattern => findParam(Names.OpinionBodyPattern);

        /// <summary>
        /// [True] when suppress errors behaviour is enabled.
        /// </summary>
        public bool SuppressErrorsOn => XmlConversionHelper.Convert<bool>(findParam(Names.SuppressErrorsOn), false, false);

        /// <summary>
        /// Set the number of non-suppressed errors to receive.
        /// </summary>
        public int SuppressErrorsCount => XmlConversionHelper.Convert<int>(findParam(Names.SuppressErrorsCount), false, 2);
        
        public void Validate()
        {
        }

        /// <summary>
        /// The copy holds new NameValue objects with the same names and values, so later edits or
        /// template expansion on either instance leave the other untouched. Only the Parameters
        /// list is copied across.
        /// </summary>
        public object DeepCopy()
        {
            var newVal = new ThreatProtection();
            if (this.Parameters != null)
            {
                foreach (var v in this.Parameters)
                {
                    var newV = new NameValue();
                    newV.Name = v.Name;
                    newV.Value = v.Value;
                    newVal.Parameters.Add(newV);
                }
            }
            return newVal;
        }

        /// <summary>
        /// Only values are expanded and names are kept. The expanded text overwrites the values in
        /// place, so the template text is lost from this instance unless it was copied first.
        /// </summary>
        public void ExpandTemplate(IExpandVisitor visitor)
        {
            if (this.Parameters != null)
            {
                for (int i = 0; i < this.Parameters.Count; i++)
                {
                    var newParam = new NameValue();
                    newParam.Name = this.Parameters[i].Name;
                    newParam.Value = visitor.ExpandTemplate(this.Parameters[i].Value);
                    // Each pair is replaced by a new NameValue rather than edited, so NameValue
                    // objects held elsewhere keep their unexpanded values.
                    this.Parameters[i] = newParam;
                }
            }
        }

    }


    /// <summary>
    /// Uri itself is not serialised; the XML carries it as the escaped string of UriString, and
    /// reading that element sets Uri again.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = Namespaces.ClientPolV1)]
    public class ServerLocation
    {
        [XmlIgnore]
        public Uri Uri { get; set; }

        [XmlElement("Uri")]
        public string UriString
        {
            // GetComponents with UriEscaped gives the full absolute URI in escaped form, which the
            // setter can read back.
            get { return Uri == null ? null : Uri.GetComponents(UriComponents.AbsoluteUri, UriFormat.UriEscaped); }
            // A null or relative string makes the Uri constructor throw, whether during
            // deserialisation or direct assignment.
            set { this.Uri = new Uri(value); }
        }

        [XmlElement("AuthType")]
        public SdxAuthenticationType AuthenticationType { get; set; }

        [XmlElement("Credentials")]
        public SdxNetworkCredential Credentials { get; set; }

        public ServerLocation DeepCopy()
        {
            return new ServerLocation()
            {
                AuthenticationType = this.AuthenticationType,
                Uri = this.Uri == null ? null : new Uri(this.Uri.GetComponents(UriComponents.AbsoluteUri, UriFormat.UriEscaped)),
                Credentials = this.Credentials == null ? null : this.Credentials.DeepCopy(),
            };
        }

        public override string ToString()
        {
            return $"ServerLocation(Uri={(Uri == null ? "<null>" : Uri.GetComponents(UriComponents.AbsoluteUri, UriFormat.UriEscaped))}, AuthType={AuthenticationType}, Cred={(this.Credentials == null ? "<null>" : this.Credentials.ToString())}";
        }

        /// <summary>
        /// All three FTP variants share port 21. Multipart, Unknown and any other value give -1,
        /// which callers must treat as no default port.
        /// </summary>
        public static int GetDefaultPortFromProtocol(UploadProtocol protocol)
        {
            switch (protocol)
            {
                case UploadProtocol.Ftp:
                case UploadProtocol.Ftps:
                case UploadProtocol.Ftpes:
                    return 21;
                case UploadProtocol.Sftp:
                    return 22;
                case UploadProtocol.Http:
                    return 80;
                case UploadProtocol.Https:
                    return 443;
                default:
                    return -1;
            }
        }

    }

    /// <summary>
    /// One instance stands for one media item and user. Set the four properties before expanding,
    /// since the token handler reads them when each template is expanded.
    /// </summary>
    public class UploadTemplateExpander
    {
        public string SwitchId { get; set; }
        public string MediaLabel { get; set; }
        public Guid MediaId { get; set; }
        public Guid UserId { get; set; }

        /// <summary>
        /// Both clocks are captured once, when the expander is built, so every time and date token
        /// from one instance shows the same instant across all its templates. A fresh time needs a
        /// new expander.
        /// </summary>
        private DateTime _now = DateTime.Now;
        private DateTime _utcnow = DateTime.UtcNow;

        /// <summary>
        /// Every character that is not a letter, a digit or one of _ . - @ # becomes an underscore,
        /// so "Q3 report!" becomes "Q3_report_". The argument must not be null, since ToCharArray
        /// is called on it.
        /// </summary>
        private static string normalize(string r)
        {
            var chars = r.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (!Char.IsLetterOrDigit(chars[i]) && "_.-@#".IndexOf(chars[i]) == -1)
                    chars[i] = '_';
            }
            return new String(chars).Trim();
        }

        public static string CombineUrl(string uri, string filename)
        {
            if (!String.IsNullOrEmpty(filename))
            {
                bool isHttp = uri.StartsWith("http://", StringComparison.OrdinalIgnoreCase);
                bool isHttps = uri.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
                if (isHttp || isHttps)
                {
                    if (!(uri.Substring(isHttps ? 8 : 7).Contains("/")))
                    {
                        // This URI only has a hostname - put a "/", but make sure we UriEscape if necessary
                        uri = uri + "/" + System.Uri.EscapeUriString(filename);
                    }
                    else
                    {
                        if (uri.EndsWith("=", StringComparison.Ordinal) || uri.EndsWith("/", StringComparison.Ordinal) || uri.EndsWith("?", StringComparison.Ordinal) || uri.EndsWith("&", StringComparison.Ordinal))
                        {
                            uri += System.Uri.EscapeDataString(filename);
                        }
                    }
                }
                else
                {
                    // Non-HTTP targets such as FTP or share paths get a forward slash unless / or
                    // \ already ends the text, and then the filename escaped as a URI string.
                    if (!uri.EndsWith("/", StringComparison.Ordinal) && !uri.EndsWith(@"\", StringComparison.Ordinal))
                        uri += '/';
                    uri += System.Uri.EscapeUriString(filename);
                }
            }
            return uri;
        }

        public string GetDownloadUrl(UploadLocation location)
        {
            string uri;
            if (!String.IsNullOrEmpty(location.DownloadUrlTemplate))
                uri = ExpandTemplate(location.DownloadUrlTemplate, false);
            else
                uri = location.Server.UriString;
            // The base is the expanded DownloadUrlTemplate, left unnormalised so URL punctuation
            // survives, or else the server URI. That means Server must be set when there is no
            // download template. The package filename is expanded with normalisation before the
            // two are joined.
            return CombineUrl(uri, this.ExpandTemplate(location.PackageFilenameTemplate, true));
        }

        public string ExpandTemplate(string template, bool normalizeFilename)
        {
            // A null template is treated as empty. The handler below matches each variable name
            // ignoring case.
            var filename =
                TemplateExpander.Expand(template ?? String.Empty,
                    delegate(string v)
                    {
                        var vLower = v.ToLowerInvariant();
                        switch (vLower)
                        {
                            case "switchid":
                                return normalize(this.SwitchId);
                            case "label":
                                var t = this.MediaLabel ?? String.Empty;
                                // The label is cut to its first 32 characters before normalising,
                                // and a null label gives an empty string.
                                return normalize((t.Length > 32) ? t.Substring(0, 32) : t);
                            case "mediaid":
                            case "guid":
                                // The "N" format gives 32 hex digits with no hyphens; "sguid" and
                                // "suserid" keep only the last 16 of them.
                                return this.MediaId.ToString("N");
                            case "sguid":
                                var sguid = this.MediaId.ToString("N");
                                return sguid.Substring(sguid.Length - 16);
                            case "userid":
                                return this.UserId.ToString("N");
                            case "suserid":
                                var suserid = this.UserId.ToString("N");
                                return suserid.Substring(suserid.Length - 16);
                            case "utctime":
                                return _utcnow.ToString("yyyyMMddHHmmss");
                            case "time":
                                return _now.ToString("yyyyMMddHHmmss");
                            case "utcdate":
                                return _utcnow.ToString("yyyyMMdd");
                            case "date":
                                return _now.ToString("yyyyMMdd");
                            default:
                                int randomLength;
                                // "rN" yields N random hex characters. N is rounded down to even
                                // and clamped to 0..32.
                                if ((vLower.StartsWith("r")) && (vLower.Length > 1) && int.TryParse(vLower.Substring(1), out randomLength))
                                {
                                    for (; ; )
                                    {
                                        var guid = Guid.NewGuid().ToString("n");
                                        // Clearing the low bit rounds down: r7 gives 6 characters,
                                        // r40 is clamped to 32, and r-3 becomes -4 and then 0,
                                        // which gives an empty string.
                                        randomLength &= ~1;
                                        if (randomLength < 0)
                                            randomLength = 0;
                                        if (randomLength > 32)
                                            randomLength = 32;
                                        guid = guid.Substring(0, randomLength);
                                        return guid;
                                    }
                                }
                                // Variables that match no case come back as their own name text.
                                return v;
                        }
                    });
            // Normalising runs over the whole expanded result, so literal template text outside
            // the variables is also reduced to the allowed characters.
            if (normalizeFilename)
                return normalize(filename);
            return filename;
        }
    }

    /// <summary>
    /// Each new instance gets a fresh Id from the constructor. DeepCopy keeps the Id, while
    /// CompleteCredentials builds through the constructor and so returns a location with a new Id.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = Namespaces.ClientPolV1)]
    public sealed class UploadLocation
    {
        public Guid Id { get; set; }

        public ServerLocation Server { get; set; }

        public ServerLocation Proxy { get; set; }

        public string HttpMethod { get; set; }
        
        public bool IsPassiveFtp { get; set; }

        public bool SkipSSLValidation { get; set; }

        public bool CanChooseUploadDirectory { get; set; }

        public string PackageFilenameTemplate { get; set; }

        public string DownloadUrlTemplate { get; set; }

        public string TempFilenameTemplate { get; set; }

        /// <summary>
        /// Use this to mark the upload as an upload to a local shared storage.
        /// This assists traffic classification of the direct connection to the remote server.
        /// </summary>
        public bool IsLocalServer { get; set; }
        
        public UploadLocation()
        {
            this.Id = Guid.NewGuid();
        }

        /// <summary>
        /// Reads the scheme of Server.Uri, so Server must not be null; a null Uri gives Unknown.
        /// </summary>
        public UploadProtocol Protocol { get { return GetProtocol(this.Server.Uri); } }

        public static UploadProtocol GetProtocol(Uri uri)
        {
            if (uri != null)
            {
                // The scheme is compared lower-cased, and any scheme not listed gives Unknown.
                switch (uri.Scheme.ToLowerInvariant())
                {
                    case "http":
                        return UploadProtocol.Http;
                    case "https":
                        return UploadProtocol.Https;
                    case "ftp":
                        return UploadProtocol.Ftp;
                    case "ftpes":
                        return UploadProtocol.Ftpes;
                    case "ftps":
                        return UploadProtocol.Ftpes;
                    case "sftp":
                        return UploadProtocol.Sftp;
                    case "multipart":
                        return UploadProtocol.Multipart;
                }
            }
            return UploadProtocol.Unknown;
        }

        /// <summary>
        /// Unknown and any unlisted value give null, so callers must check before building a URI
        /// from the result.
        /// </summary>
        public static string GetScheme(UploadProtocol protocol)
        {
            switch (protocol)
            {
                case UploadProtocol.Http:
                    return "http";
                case UploadProtocol.Https:
                    return "https";
                case UploadProtocol.Ftp:
                    return "ftp";
                case UploadProtocol.Ftpes:
                    return "ftpes";
                case UploadProtocol.Ftps:
                    return "ftps";
                case UploadProtocol.Sftp:
                    return "sftp";
                case UploadProtocol.Multipart:
                    return "multipart";
                default:
                    return null;
            }
        }

        public UploadLocation CompleteCredentials(ISdxNetworkCredentials defaultCredentials, SdxCredentialsUsages usage)
        {
            // Server and Proxy are deep-copied so that filling in credentials never changes this
            // location's own ServerLocation objects.
            var newLoc = new UploadLocation()
            {
                IsPassiveFtp = this.IsPassiveFtp,
                Proxy = this.Proxy == null ? null : this.Proxy.DeepCopy(),
                Server = this.Server == null ? null : this.Server.DeepCopy(),
                PackageFilenameTemplate = this.PackageFilenameTemplate,
                TempFilenameTemplate = this.TempFilenameTemplate,
                DownloadUrlTemplate = this.DownloadUrlTemplate,
                CanChooseUploadDirectory = this.CanChooseUploadDirectory,
                IsLocalServer = this.IsLocalServer,
                HttpMethod = this.HttpMethod,
                SkipSSLValidation = this.SkipSSLValidation,
            };
            // Credentials are looked up only where none are set and the authentication type is not
            // None. The proxy always asks for proxy usage, while the server uses the caller's
            // usage. defaultCredentials must be non-null whenever either lookup runs.
            if ((newLoc.Proxy != null) && (newLoc.Proxy.Credentials == null) && (newLoc.Proxy.AuthenticationType != SdxAuthenticationType.None))
            {
                newLoc.Proxy.Credentials = defaultCredentials.GetSdxCredential(newLoc.Proxy.Uri, newLoc.Proxy.AuthenticationType, SdxCredentialsUsages.Proxy);
            }
            if ((newLoc.Server != null) && (newLoc.Server.Credentials == null) && (newLoc.Server.AuthenticationType != SdxAuthenticationType.None))
            {
                newLoc.Server.Credentials = defaultCredentials.GetSdxCredential(newLoc.Server.Uri, newLoc.Server.AuthenticationType, usage);
            }
            return newLoc;
        }

        public UploadLocation DeepCopy()
        {
            // MemberwiseClone keeps the Id and all value and string members; only the two
            // ServerLocation objects are replaced with copies.
            var copy = (UploadLocation) this.MemberwiseClone();
            if (copy.Server != null) copy.Server = copy.Server.DeepCopy();
            if (copy.Proxy != null) copy.Proxy = copy.Proxy.DeepCopy();
            return copy;
        }
    }

    [Serializable]
    [XmlType(Namespace = Namespaces.ClientPolV1)]
    public class ServerUploadLocal_DEMConfiguration : DEMConfiguration
    {
        public bool EncryptCompleteMessage { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = Namespaces.ClientPolV1)]
    public sealed class ServerUpload_DEMConfiguration : DEMConfiguration
    {
        public bool ConfirmUploadLocation { get; set; }

        public UploadLocation UploadLocation { get; set; }

        public long? UploadPartSize { get; set; }

        public bool EncryptCompleteMessage { get; set; }

        public ServerUpload_DEMConfiguration DeepCopy()
        {
            // Only UploadLocation is copied deeply; any other reference-typed members of this
            // class and its base stay shared with the original.
            var copy = (ServerUpload_DEMConfiguration)this.MemberwiseClone();
            if (copy.UploadLocation != null) copy.UploadLocation = copy.UploadLocation.DeepCopy();
            return copy;
        }
    }
}
