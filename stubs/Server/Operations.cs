// Stand-in for the product's own SOAP server (see StandInServer.cs): the operations it serves, and what it stores.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace ServerStandIn
{
    public sealed partial class StandInServer
    {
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
                case "IMedia/Register":
                    return Register(SignedIn(caller), (DEMType)args[0], (MediaId)args[2], (MediaProperties)args[3], caller.Unwrap((byte[])args[4]), (MediaContents)args[5]);
                case "IMediaAccess/AccessMedia":
                    return AccessMedia(caller.User, new MediaAccessRequest { MediaId = (MediaId)args[0] });
                case "IMediaAccess/AccessMediaEx":
                    return AccessMedia(caller.User, (MediaAccessRequest)args[0]);
                case "IMediaAccess/GetPolicyNotes":
                    var notes = Find(SignedIn(caller), (MediaId)args[0]).Notes;
                    var ids = (string[])args[1];
                    return ids == null ? notes : notes.Where(n => ids.Contains(n.Id)).ToArray();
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

        private Media Find(Account user, MediaId mid)
        {
            Media media;
            lock (_media)
                _media.TryGetValue(mid?.MediaGuid ?? Guid.Empty, out media);
            if (media == null)
                throw new Fault(CPFaultCode.InvalidParameter, CPFaultSubCode.UnknownMedia, "Unknown package " + mid?.MediaGuid);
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
            public string Password { get; }
            public string DisplayName { get; }

            public UserAccountInfo Info => new UserAccountInfo { UserId = UserId, UserPrincipalName = Upn, DisplayName = DisplayName, EmailAddress = Upn };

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
