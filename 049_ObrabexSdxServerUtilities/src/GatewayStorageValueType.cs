/*
 * Defines the fixed set of storage value types the gateway uses. Each one pairs a file extension
 * with option flags that StorageKey turns into its IsEncrypted, IsCompressed, IsVolatile,
 * IsCacheOnly, IsCacheable and CanExpire answers. Every type is a public static field. A private
 * static array collects them all by reflection when the class is first initialized, and
 * GetKnownTypes hands that array out. The array relies on static initializers running in
 * declaration order, so the collecting field must stay below every type field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Obrabex.Sdx.Server.Utilities
{
    /// <summary>
    /// Every public field of this class must be a StorageValueType, because s_types casts each
    /// public field's value to that type. A public field of any other type would make the type
    /// initializer throw.
    /// </summary>
    public class GatewayStorageValueType
    {
        /// <summary>
        /// Returns the same array instance on each call, filled once at type initialization, so all
        /// callers share it and treat it as read-only.
        /// </summary>
        public static StorageValueType[] GetKnownTypes()
        {
            return s_types;
        }

        // Storage types / file extensions

        public static readonly StorageValueType Unknown = new StorageValueType(".unknown", StorageValueTypeOptions.Encrypted);

        // User files
        public static readonly StorageValueType Data = new StorageValueType(".dat", StorageValueTypeOptions.AllowSeek | StorageValueTypeOptions.NoExpiration);

        // (distributed) Locking
        public static readonly StorageValueType Lock = new StorageValueType(".lock", StorageValueTypeOptions.Volatile);


        // Internal container data - s3 switching
        public static readonly StorageValueType SwitchContainer = new StorageValueType(".switch", StorageValueTypeOptions.UseExternalCache);

        // GW-specific cached data - gw policy cache
        // cache only, very volatile
        public static readonly StorageValueType GwPolicyCache = new StorageValueType(".gwpolicy", StorageValueTypeOptions.Encrypted | StorageValueTypeOptions.Volatile | StorageValueTypeOptions.CacheOnly);

        // GW-specific container data - raw email content
        public static readonly StorageValueType Email = new StorageValueType(".eml", StorageValueTypeOptions.None);

        // GW-specific container data - backup of content
        public static readonly StorageValueType Backup = new StorageValueType(".bak", StorageValueTypeOptions.AllowSeek);

        // GW-specific container data - approval-waiting email content
        public static readonly StorageValueType ApprovalRequiredEmail = new StorageValueType(".appeml", StorageValueTypeOptions.Encrypted | StorageValueTypeOptions.Compressed);

        // GW-specific container data - previous email context for replies
        public static readonly StorageValueType PreviousContext = new StorageValueType(".previous", StorageValueTypeOptions.Encrypted);

        // GW-specific container data - scan status data
        public static readonly StorageValueType ScanStatus = new StorageValueType(".scanstat", StorageValueTypeOptions.Encrypted);

        // GW-specific feeder claim lease
        public static readonly StorageValueType GwFeederLease = new StorageValueType(".flease", StorageValueTypeOptions.Volatile);

        // GW-specific cached data - sender policy
        // cache only, very volatile
        public static readonly StorageValueType PolicyCache = new StorageValueType(".policy", StorageValueTypeOptions.Encrypted | StorageValueTypeOptions.Volatile | StorageValueTypeOptions.CacheOnly);

        // avDocService-specific cached data
        // cache only, very volatile
        public static readonly StorageValueType ReplyOriginal = new StorageValueType(".replyOriginal", StorageValueTypeOptions.Encrypted | StorageValueTypeOptions.Volatile | StorageValueTypeOptions.CacheOnly);
        /// <summary>
        /// Same flags as ReplyOriginal, so its keys report IsEncrypted, IsVolatile and IsCacheOnly
        /// true and IsRaw false; only the extension, stored as attachment, tells the two types
        /// apart.
        /// </summary>
        public static readonly StorageValueType Attachment = new StorageValueType(".attachment", StorageValueTypeOptions.Encrypted | StorageValueTypeOptions.Volatile | StorageValueTypeOptions.CacheOnly);

        // avAsyncService draft storage
        public static readonly StorageValueType Draft = new StorageValueType(".draft", StorageValueTypeOptions.Encrypted | StorageValueTypeOptions.Compressed | StorageValueTypeOptions.NoCache | StorageValueTypeOptions.ExternalKey); 
        /// <summary>
        /// Unlike Draft, carries neither NoCache nor Compressed, so its keys report IsCacheable
        /// true and IsCompressed false while staying encrypted.
        /// </summary>
        public static readonly StorageValueType DraftAttachment = new StorageValueType(".draftatt", StorageValueTypeOptions.Encrypted | StorageValueTypeOptions.ExternalKey);

        public static readonly StorageValueType RemoteLocation = new StorageValueType(".remote", StorageValueTypeOptions.Encrypted | StorageValueTypeOptions.Volatile | StorageValueTypeOptions.CacheOnly | StorageValueTypeOptions.ExternalKey);

        /// <summary>
        /// NoCache makes StorageKey.IsCacheable false, and with neither Volatile nor NoExpiration
        /// its keys report IsVolatile false and CanExpire true.
        /// </summary>
        public static readonly StorageValueType MessageStore = new StorageValueType(".mstore", StorageValueTypeOptions.Encrypted | StorageValueTypeOptions.Compressed | StorageValueTypeOptions.NoCache);

        // Web-based viewer cached content
        public static readonly StorageValueType AvOriginal = new StorageValueType(".avOriginal", StorageValueTypeOptions.Encrypted | StorageValueTypeOptions.Volatile | StorageValueTypeOptions.CacheOnly);
        /// <summary>
        /// The constructor lowercases and trims extensions, so .avOriginalInfo is stored as
        /// avoriginalinfo and a key named x prints as x.avoriginalinfo.
        /// </summary>
        public static readonly StorageValueType AvOriginalInfo = new StorageValueType(".avOriginalInfo", StorageValueTypeOptions.Encrypted | StorageValueTypeOptions.Volatile | StorageValueTypeOptions.CacheOnly);
        public static readonly StorageValueType AvSwfPage = new StorageValueType(".avSwf", StorageValueTypeOptions.Encrypted | StorageValueTypeOptions.Volatile | StorageValueTypeOptions.CacheOnly);
        public static readonly StorageValueType AvPdfPage = new StorageValueType(".avPdf", StorageValueTypeOptions.Encrypted | StorageValueTypeOptions.Volatile | StorageValueTypeOptions.CacheOnly);
        /// <summary>
        /// The only viewer type without Encrypted, and it has no Compressed flag either, so its
        /// keys report IsRaw true; it also adds AllowSeek and UseExternalCache.
        /// </summary>
        public static readonly StorageValueType AvXod = new StorageValueType(".avxodpart", StorageValueTypeOptions.Volatile | StorageValueTypeOptions.CacheOnly | StorageValueTypeOptions.UseExternalCache | StorageValueTypeOptions.AllowSeek);

        // Archive
        public static readonly StorageValueType ArchivedEmail = new StorageValueType(".arceml", StorageValueTypeOptions.Encrypted | StorageValueTypeOptions.Compressed);
        public static readonly StorageValueType ArchivedEvent = new StorageValueType(".arcevt", StorageValueTypeOptions.Encrypted | StorageValueTypeOptions.Compressed);
        public static readonly StorageValueType ArchivedSnapshot = new StorageValueType(".arcsnapshot", StorageValueTypeOptions.Encrypted | StorageValueTypeOptions.Compressed);
        /// <summary>
        /// MultipartPst and MultipartPstPart have identical flags, so StorageValueType.Equals tells
        /// them apart only by extension.
        /// </summary>
        public static readonly StorageValueType MultipartPst = new StorageValueType(".arcpst", StorageValueTypeOptions.Encrypted | StorageValueTypeOptions.UseExternalCache | StorageValueTypeOptions.Compressed); // index
        public static readonly StorageValueType MultipartPstPart = new StorageValueType(".arcpstpart", StorageValueTypeOptions.Encrypted | StorageValueTypeOptions.UseExternalCache | StorageValueTypeOptions.Compressed); // blocks of the above
        public static readonly StorageValueType Report = new StorageValueType(".arcreport", StorageValueTypeOptions.Encrypted | StorageValueTypeOptions.Compressed);

        /// <summary>
        /// Export and PdfEmbodiment carry only AllowSeek, so their keys are raw, cacheable and
        /// expirable; PdfEmbodiment's extension is redact.
        /// </summary>
        public static readonly StorageValueType Export = new StorageValueType(".export", StorageValueTypeOptions.AllowSeek);
        public static readonly StorageValueType PdfEmbodiment = new StorageValueType(".redact", StorageValueTypeOptions.AllowSeek);


        /// <summary>
        /// Same flags as MultipartPst plus Volatile, so these keys report IsVolatile true.
        /// </summary>
        public static readonly StorageValueType MultipartUpload = new StorageValueType(".arcupl", StorageValueTypeOptions.Encrypted | StorageValueTypeOptions.Volatile | StorageValueTypeOptions.UseExternalCache | StorageValueTypeOptions.Compressed);
        public static readonly StorageValueType MultipartUploadPart = new StorageValueType(".arcuplpart", StorageValueTypeOptions.Encrypted | StorageValueTypeOptions.Volatile | StorageValueTypeOptions.UseExternalCache | StorageValueTypeOptions.Compressed);

        // Static list of types
        private static readonly StorageValueType[] s_types = new Func<StorageValueType[]>(() =>
        {
            // Runs during class initialization. Static initializers run in textual order, so every
            // public field above already holds its value here. A field declared below this one
            // would still read as default(StorageValueType), whose Extension is null.
            var all = new List<StorageValueType>();
            // GetFields() with no arguments returns only public fields, so the private s_types
            // itself is skipped, and GetValue(null) works because each field is static.
            foreach (var fi in typeof(GatewayStorageValueType).GetFields())
                all.Add((StorageValueType)fi.GetValue(null));
            return all.ToArray();
        })();
    }
}
