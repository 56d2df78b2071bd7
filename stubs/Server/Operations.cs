// Stand-in for the product's own SOAP server (see StandInServer.cs): the operations it serves, and what it stores.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CommonData.Search;
using Obrabex.Sdx.ClientServer.CSLib;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace ServerStandIn
{
    public sealed partial class StandInServer
    {
        private static readonly XmlSerializer s_query = new XmlSerializer(typeof(Query));
        private readonly Dictionary<Guid, Media> _media = new Dictionary<Guid, Media>();

        private object Dispatch(string operation, Caller caller, object[] args)
        {
            switch (operation)
            {
                case "IPing/Ping":
                    return XmlConvert.ToString(DateTime.UtcNow, XmlDateTimeSerializationMode.Utc);
                case "IAccount/GetToken":
                    return GetToken(caller, (TokenRequest)args[0]);
                case "IAccount/GetUserDetails":
                    SignedIn(caller);
                    return new UserBriefDetails();
                case "IAccount/Synchronize":
                    return Synchronize(SignedIn(caller), (SynchronisationVersion)args[0], (string[])args[1]);
                case "IAccount/GetTicket":
                    return GetTicket(SignedIn(caller), (string)args[0], (string)args[1]);
                case "IAccount/Logout":
                    // The stand-in tells no devices apart: the user's tokens issued until now stop being accepted.
                    SignedIn(caller).SignedOutUtc = DateTime.UtcNow;
                    return null;
                case "IAccount/GetService":
                    SignedIn(caller);
                    if ((ServiceType)args[0] != ServiceType.Sender || _senderUrl == null)
                        throw new Fault(CPFaultCode.InvalidParameter, CPFaultSubCode.GeneralFailure, "The stand-in server was given no location for the " + args[0] + " service");
                    return new ServiceInfo { ServiceLocation = _senderUrl, UserId = caller.User.Info.UserId };
                case "IAccount/GetLoginUri":
                    Account known;
                    if ((string)args[0] == null || !_accounts.TryGetValue((string)args[0], out known))
                        throw new Fault(CPFaultCode.Authentication, CPFaultSubCode.UnknownUsernameOrPassword, "Unknown user " + args[0]);
                    return known.LoginUri ?? "";
                case "IAccount/ChangePassword":
                    if (SignedIn(caller).Password != (string)args[0])
                        throw new Fault(CPFaultCode.Authentication, CPFaultSubCode.UnknownUsernameOrPassword, "The old password is not right");
                    caller.User.Password = (string)args[1];
                    return null;
                case "IMedia/Register":
                    return Register(SignedIn(caller), (DEMType)args[0], (MediaId)args[2], (MediaProperties)args[3], caller.Unwrap((byte[])args[4]), (MediaContents)args[5]);
                case "IMedia/SearchMediaHistory":
                    return SearchMediaHistory(SignedIn(caller), (MediaId)args[0], (byte[])args[1], (MediaSearchFlags)args[2]);
                case "IMediaAccess/AccessMedia":
                    return AccessMedia(caller.User, new MediaAccessRequest { MediaId = (MediaId)args[0] });
                case "IMediaAccess/AccessMediaEx":
                    return AccessMedia(caller.User, (MediaAccessRequest)args[0]);
                case "IMediaAccess/GetPolicyNotes":
                    var notes = Find(SignedIn(caller), (MediaId)args[0]).Notes;
                    var ids = (string[])args[1];
                    return ids == null ? notes : notes.Where(n => ids.Contains(n.Id)).ToArray();
                case "IMediaAccess/SendAccessRequest":
                    var request = new AccessRequest { Id = Guid.NewGuid(), User = SignedIn(caller), Message = (string)args[1], NotifyOnDecision = (bool)args[2], Utc = DateTime.UtcNow };
                    var asked = Find((MediaId)args[0]);
                    lock (asked.Requests)
                        asked.Requests.Add(request);
                    return request.Id;
                case "IGateway/GetEnvelopeInfo":
                    SignedIn(caller);
                    return GetEnvelopeInfo((byte[])args[0]);
                default:
                    throw new Fault(CPFaultCode.InvalidParameter, CPFaultSubCode.GeneralFailure, "The stand-in server does not serve " + operation);
            }
        }

        private static Account SignedIn(Caller caller)
        {
            if (caller.User == null)
                throw new Fault(CPFaultCode.Authentication, CPFaultSubCode.AuthenticationRequired, "Sign in first");
            return caller.User;
        }

        /// <summary>A token naming the user ("$token:user:expiry:type/authority:ip:issued:signature"), as 040's TokenDetails reads it.</summary>
        private string GetToken(Caller caller, TokenRequest request)
        {
            var user = SignedIn(caller);
            var type = string.IsNullOrEmpty(request?.TokenType) ? "Full" : request.TokenType;
            var issued = DateTime.UtcNow;
            var expires = issued + (type == "Refresh" ? TimeSpan.FromDays(30) : TimeSpan.FromHours(8));
            var payload = string.Format("$token:{0}:{1:X}:{2}/stand-in:{3}:{4:X}", user.Upn, expires.ToFileTimeUtc(), type, caller.Address, issued.ToFileTimeUtc());
            return payload + ":" + Sign(payload);
        }

        /// <summary>A ticket for the user, the service and the nonce ("$ticket:user:service:nonce:issued:signature", UTF-8), signed as the tokens are.</summary>
        private byte[] GetTicket(Account user, string nonce, string serviceName)
        {
            var payload = string.Format("$ticket:{0}:{1}:{2}:{3:X}", user.Upn, serviceName, nonce, DateTime.UtcNow.ToFileTimeUtc());
            return Encoding.UTF8.GetBytes(payload + ":" + Sign(payload));
        }

        /// <summary>The account, and the folder's policies the client does not hold at the folder's present version.</summary>
        private SynchronisationUpdate Synchronize(Account user, SynchronisationVersion previous, string[] activePolicyIds)
        {
            var policies = Directory.GetFiles(_policyFolder, "*.xml").OrderBy(f => f, StringComparer.Ordinal).Select(ReadPolicy).ToArray();
            var version = Hash(policies.SelectMany(p => Encoding.UTF8.GetBytes(p.Id).Concat(p.Data)));
            var active = activePolicyIds ?? new string[0];
            var now = DateTime.UtcNow;
            return new SynchronisationUpdate
            {
                Version = new SynchronisationVersion { AccountVersion = Hash(Encoding.UTF8.GetBytes(user.Upn + "\n" + user.DisplayName)), PoliciesVersion = version },
                TimeStampUtc = now,
                RefreshAfterUtc = now.AddHours(1),
                RetryPeriodSec = 300,
                AccountInformation = user.Info,
                NewPolicies = policies.Where(p => previous?.PoliciesVersion != version || !active.Contains(p.Id)).ToArray(),
                RemovePolicyIds = active.Where(id => policies.All(p => p.Id != id)).ToArray()
            };
        }

        private static EncodedPolicy ReadPolicy(string file)
        {
            var data = File.ReadAllBytes(file);
            using (var reader = XmlReader.Create(new MemoryStream(data), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit }))
            {
                reader.MoveToContent();
                return new EncodedPolicy { PolicyType = reader.LocalName, Id = Path.GetFileNameWithoutExtension(file), Data = data };
            }
        }

        private static string Hash(IEnumerable<byte> data)
        {
            using (var sha = SHA256.Create())
                return BitConverter.ToString(sha.ComputeHash(data.ToArray())).Replace("-", "").Substring(0, 16);
        }

        /// <summary>Stores the package's key, properties, recipients and policy notes (from its offline data) by MediaId.</summary>
        private MediaInfo Register(Account user, DEMType type, MediaId mid, MediaProperties properties, byte[] key, MediaContents contents)
        {
            if (mid == null || mid.MediaGuid == Guid.Empty)
                throw new Fault(CPFaultCode.InvalidParameter, CPFaultSubCode.GeneralFailure, "A package needs a media id");
            var media = new Media
            {
                Id = mid,
                Creator = user,
                Key = key,
                Properties = properties ?? new MediaProperties(),
                RegistrationUtc = DateTime.UtcNow,
                Notes = (contents?.OfflineData == null ? null : new MediaOfflineInformation(mid, contents.OfflineData).GetPolicyNotes(null)) ?? new PolicyNote[0]
            };
            lock (_media)
            {
                Media known;
                if (_media.TryGetValue(mid.MediaGuid, out known) && known.Creator != user)
                    throw Denied(known, CPFaultSubCode.MediaCannotBeModified, "The package was registered by another user");
                _media[mid.MediaGuid] = media;
            }
            return new MediaInfo { Id = mid, Status = MediaStatus.Active, DEMType = type, DEMId = contents?.DEMId, RegistrationUtc = media.RegistrationUtc, Properties = media.Properties };
        }

        /// <summary>The stored key, to a user the package names, within its dates, once its policy notes are accepted.</summary>
        private MediaAccessInfo AccessMedia(Account user, MediaAccessRequest request)
        {
            if (user == null)
                throw new Fault(CPFaultCode.AccessDenied, CPFaultSubCode.AuthenticationRequired, "Sign in to open this package");
            var media = Find(user, request.MediaId);
            var properties = media.Properties;
            var now = DateTime.UtcNow;
            if (properties.NotBeforeUtc.HasValue && Utc(properties.NotBeforeUtc.Value) > now)
                throw Denied(media, CPFaultSubCode.NotYetValid, "The package is not yet valid");
            if (properties.NotAfterUtc.HasValue && Utc(properties.NotAfterUtc.Value) < now)
                throw Denied(media, CPFaultSubCode.Expired, "The package has expired");
            var required = media.Notes.Select(n => n.Id).Except(request.AcceptedPolicyIds ?? new string[0]).ToArray();
            if (required.Length > 0)
                throw Denied(media, CPFaultSubCode.PolicyNoteMustBeAccepted, "Policy notes must be accepted", required);
            lock (media.Accesses)
                media.Accesses.Add(new KeyValuePair<Account, DateTime>(user, now));
            return new MediaAccessInfo
            {
                Id = media.Id,
                Key = media.Key == null ? null : Obrabex.Common.Crypto.Secret.FromByteArray(media.Key),
                Status = MediaStatus.Active,
                CreatorInfo = media.Creator.Creator,
                UserInfo = user.Info,
                Description = properties.Description,
                RestrictionList = properties.RestrictionList,
                RegistrationUtc = media.RegistrationUtc
            };
        }

        private Media Find(MediaId mid)
        {
            Media media;
            lock (_media)
                _media.TryGetValue(mid?.MediaGuid ?? Guid.Empty, out media);
            if (media == null)
                throw new Fault(CPFaultCode.InvalidParameter, CPFaultSubCode.UnknownMedia, "Unknown package " + mid?.MediaGuid);
            return media;
        }

        private Media Find(Account user, MediaId mid)
        {
            var media = Find(mid);
            var named = media.Creator == user || (media.Properties.RecipientList ?? new RecipientInfo[0])
                .Any(r => string.Equals(r.Filter, user.Upn, StringComparison.OrdinalIgnoreCase));
            if (!named)
                throw Denied(media, CPFaultSubCode.RecipientNotAllowed, user.Upn + " is not a recipient of this package");
            return media;
        }

        private static Fault Denied(Media media, CPFaultSubCode reason, string message, string[] requiredNotes = null)
        {
            var creator = media.Creator.Creator;
            return new Fault(CPFaultCode.AccessDenied, reason, message, new CPFaultDetails
            {
                RequiredPolicyNotes = requiredNotes,
                CreatorInfo = new CreatorInfoData { UserPrincipalName = creator.UserPrincipalName, EmailAddress = creator.EmailAddress, DisplayName = creator.DisplayName }
            });
        }

        /// <summary>To the package's sender: who opened it, first and last time, the receipts the filter's clauses match
        /// (fields userPrincipalName, displayName, firstAccessUtc, lastAccessUtc; times as ISO 8601 "o" text).</summary>
        private MediaSearchHistoryResult SearchMediaHistory(Account user, MediaId mid, byte[] filter, MediaSearchFlags flags)
        {
            var media = Find(mid);
            if (media.Creator != user)
                throw Denied(media, CPFaultSubCode.InsufficientPrivileges, "Only the package's sender sees who opened it");
            var query = filter == null ? null : (Query)s_query.Deserialize(new MemoryStream(filter));
            MediaReceipt[] receipts;
            lock (media.Accesses)
                receipts = media.Accesses.GroupBy(a => a.Key).Select(g => new MediaReceipt { UserInfo = g.Key.Info, FirstAccessUtc = g.Min(a => a.Value), LastAccessUtc = g.Max(a => a.Value) })
                    .Where(r => query?.Expression == null || Matches(query.Expression, r)).ToArray();
            return new MediaSearchHistoryResult
            {
                Status = receipts.Length == 0 ? MediaSearchResultStatus.NotFound : MediaSearchResultStatus.ResultFound,
                Data = (flags & MediaSearchFlags.NoResults) != 0 ? null : new[]
                {
                    new MediaInfo { Id = media.Id, Status = MediaStatus.Active, RegistrationUtc = media.RegistrationUtc, Properties = media.Properties, Receipts = receipts }
                }
            };
        }

        private static bool Matches(Subexpression e, MediaReceipt receipt)
        {
            var expression = e as Expression;
            if (expression != null)
                return expression.Operator == Operator.Or ? expression.Data.Any(d => Matches(d, receipt))
                    : expression.Data.All(d => Matches(d, receipt)) == (expression.Operator == Operator.And);
            string value;
            switch ((((Clause)e).Name ?? "").ToLowerInvariant())
            {
                case "userprincipalname": value = receipt.UserInfo.UserPrincipalName; break;
                case "displayname": value = receipt.UserInfo.DisplayName; break;
                case "firstaccessutc": value = receipt.FirstAccessUtc?.ToString("o"); break;
                case "lastaccessutc": value = receipt.LastAccessUtc?.ToString("o"); break;
                default: value = null; break;
            }
            var match = e as StringMatchClause;
            var wildcard = e as StringWildcardMatchClause;
            var regex = e as StringRegexpMatchClause;
            var range = e as StringRangeClause;
            if (match == null && wildcard == null && regex == null && range == null)
                throw new Fault(CPFaultCode.InvalidParameter, CPFaultSubCode.GeneralFailure, "The stand-in server does not filter history by " + e.GetType().Name);
            return value != null && (match != null ? string.Equals(value, match.Value, StringComparison.OrdinalIgnoreCase)
                : wildcard != null ? Regex.IsMatch(value, StringWildcardMatchClause.WildcardToRegex(wildcard.Value), RegexOptions.IgnoreCase)
                : regex != null ? Regex.IsMatch(value, regex.Value)
                : (range.NotBefore == null || string.CompareOrdinal(value, range.NotBefore) >= 0) && (range.NotAfter == null || string.CompareOrdinal(value, range.NotAfter) <= 0));
        }

        private static DateTime Utc(DateTime value) => value.Kind == DateTimeKind.Local ? value.ToUniversalTime() : value;

        /// <summary>The stored status of an envelope (UnknownEnvelope when the envelopes file, if any, does not hold it); its key once Success.</summary>
        private EnvelopeInfo GetEnvelopeInfo(byte[] envelopeData)
        {
            var now = DateTime.UtcNow;
            var info = new EnvelopeInfo { Status = EnvelopeStatus.UnknownEnvelope, TimestampUtc = now };
            var wanted = envelopeData == null ? null : Convert.ToBase64String(envelopeData);
            var line = _envelopesFile == null || !File.Exists(_envelopesFile) ? null : File.ReadAllLines(_envelopesFile)
                .Select(l => l.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                .FirstOrDefault(f => f.Length >= 2 && f[0] == wanted);
            if (line != null)
            {
                info.Status = line.Length > 2 ? (EnvelopeStatus)Enum.Parse(typeof(EnvelopeStatus), line[2], true) : EnvelopeStatus.Success;
                info.StatusUpdateUtc = File.GetLastWriteTimeUtc(_envelopesFile);
                if (info.Status == EnvelopeStatus.ScanPending)
                    info.RetryAfterUtc = now.AddSeconds(2);
                if (info.Status == EnvelopeStatus.Success)
                    info.EnvelopeKey = Convert.FromBase64String(line[1]);
            }
            return info;
        }

        private sealed class Media
        {
            public MediaId Id;
            public Account Creator;
            public byte[] Key;
            public MediaProperties Properties;
            public DateTime RegistrationUtc;
            public PolicyNote[] Notes;
            public readonly List<KeyValuePair<Account, DateTime>> Accesses = new List<KeyValuePair<Account, DateTime>>();
            public readonly List<AccessRequest> Requests = new List<AccessRequest>();
        }

        private sealed class AccessRequest
        {
            public Guid Id;
            public Account User;
            public string Message;
            public bool NotifyOnDecision;
            public DateTime Utc;
        }

        private sealed class Account
        {
            public Account(string upn, string password, string displayName)
            {
                Upn = upn;
                Password = password;
                DisplayName = displayName;
            }

            public string Upn { get; }
            public string Password { get; set; }
            public string DisplayName { get; }
            /// <summary>The sign-in mode that GetLoginUri gives; null for password sign-in.</summary>
            public string LoginUri { get; set; }
            /// <summary>Tokens issued until then are no longer accepted (Logout).</summary>
            public DateTime SignedOutUtc { get; set; }

            /// <summary>The account as the server sends it: the client's callers read it as a UserRegistrationInfo.</summary>
            public UserAccountInfo Info => new UserRegistrationInfo { UserId = UserId, UserPrincipalName = Upn, DisplayName = DisplayName, EmailAddress = Upn };

            public CreatorInfo Creator => new CreatorInfo { UserPrincipalName = Upn, DisplayName = DisplayName, EmailAddress = Upn };

            private Guid UserId
            {
                get
                {
                    using (var md5 = MD5.Create())
                        return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(Upn.ToLowerInvariant())));
                }
            }
        }
    }
}
