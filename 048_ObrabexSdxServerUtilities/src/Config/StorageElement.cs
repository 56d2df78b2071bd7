/*
 * Declares a configuration element that holds the settings for a pluggable key-value storage
 * backend. It covers general options such as prefix, sub-directory levels, expiration and
 * timeouts, plus setting groups for a file directory, S3, a separate S3 cache bucket, Azure,
 * Couchbase and MongoDB. Each property reads and writes the base ConfigurationElement indexer
 * under its XML attribute name, so System.Configuration supplies parsing, type conversion and
 * defaults when the element is deserialized. GetMode resolves the Auto mode from which backend
 * fields are filled in, using a fixed priority, and IsEmpty builds on that result. A few short
 * attribute names are accepted as aliases through the unrecognized-attribute hook, which forwards
 * them to the matching properties.
 */
using System;
using System.ComponentModel;
using System.Configuration;

namespace Obrabex.Sdx.Server.Utilities.Config
{
    [Description(
    @"Storage provides an abstract mechanism to store and retrieve key-value data in pluggable backends.

Every element of storage has:

- **name** (case insensitive, lowercased when put to the provider)
- **type** (same as above)
- **value** (can be arbitrary large)

If file system is used as a backend, storing value *Alice* in name *User* with type *name* would 
produce a file *user.name* containing *Alice*.

Depending on the type, values may be:

- automatically encrypted or compressed when placed into Storage
- classified as 'permanent' or 'volatile' data (with different expiration periods)
       
")]
    [SettingsGroupDescription("Storage configuration.")]
    public class StorageElement : ConfigurationElement
    {

        /// <summary>
        /// Automatically deduces the storage mode based on other properties, if it is set to <see cref="StorageMode.Auto"/>
        /// </summary>
        public StorageMode? GetMode()
        {
            // Work on a copy so that resolving Auto never writes back to the configured Mode. An
            // explicit mode is returned unchanged, even when the fields that mode needs are empty.
            var wasMode = Mode;
            // Only Auto is inferred. Null and empty strings both count as unset, because every
            // test uses String.IsNullOrEmpty.
            if (wasMode == StorageMode.Auto)
            {
                // The checks run in priority order. Combined modes that pair S3Bucket with a
                // second backend come first, then single backends in the order Mongo, S3,
                // Directory, Couchbase and Azure. For example, directory='d' with s3bucket='b'
                // resolves to S3Directory, even if mongoUrl is also set.
                if (!String.IsNullOrEmpty(Directory) && !String.IsNullOrEmpty(S3Bucket))
                {
                    wasMode = StorageMode.S3Directory;
                }
                else
                if (!String.IsNullOrEmpty(S3CacheBucket) && !String.IsNullOrEmpty(S3Bucket))
                {
                    wasMode = StorageMode.S3Cache;
                }
                else
                if (!String.IsNullOrEmpty(CouchBucket) && !String.IsNullOrEmpty(S3Bucket))
                {
                    wasMode = StorageMode.S3Couchbase;
                }
                else
                if (!String.IsNullOrEmpty(MongoUrl) && !String.IsNullOrEmpty(S3Bucket))
                {
                    wasMode = StorageMode.S3Mongo;
                }
                else
                if (!String.IsNullOrEmpty(MongoUrl))
                {
                    wasMode = StorageMode.Mongo;
                }
                else
                if (!String.IsNullOrEmpty(S3Bucket))
                {
                    wasMode = StorageMode.S3;
                }
                else
                if (!String.IsNullOrEmpty(Directory))
                {
                    wasMode = StorageMode.Directory;
                }
                else
                if (!String.IsNullOrEmpty(CouchBucket))
                {
                    wasMode = StorageMode.Couchbase;
                }
                else
                if (!String.IsNullOrEmpty(AzureAccountName))
                {
                    wasMode = StorageMode.Azure;
                }
                else
                    return null;
            }
            // Null is reached only when Mode is Auto and none of the checked fields are filled in.
            // Callers must therefore handle a null mode.
            return wasMode;
        }

        /// <summary>
        /// Returns true if neither <see cref="Name"/> nor any storage mode is specified
        /// </summary>
        public bool IsEmpty => (String.IsNullOrEmpty(this.Name) && GetMode() == null);

        [ConfigurationProperty("id", IsKey = true)]
        [SettingsDescription("Unique ID of this element, when used in a collection")]
        public string Id
        {
            get { return (string)this["id"]; }
            set { this["id"] = (value); }
        }

        /// <summary>
        /// Name also counts toward IsEmpty. An element that only refers to another storage
        /// definition is not considered empty, even though GetMode returns null for it. The
        /// sectionName alias sets this same property.
        /// </summary>
        [Description(
"Storage elements may be configured per-machine in siteinfo.xml, for example:\r\n\r\n" +
"    ...\r\n" +
"    <storage>\r\n" +
"        <storage id='s1' directory='r:\\storage' />\r\n" +
"        <storage id='mongo' mongoUrl = 'mongodb://mymongo:27017/?replicaSet=elastic&amp;maxPoolSize=500' />\r\n" +
"    <storage>\r\n" +
"    ...\r\n\r\n" +
"Then, can refer to this storage via `<storage name='@mongo'>`.")]
        [SettingsDescription("Reference to the storage element defined elsewhere")]
        [ConfigurationProperty("name")]
        public string Name
        {
            get { return (string)this["name"]; }
            set { this["name"] = (value); }
        }

        /// <summary>
        /// The default, Auto, makes GetMode infer the backend. Any other value bypasses inference
        /// entirely.
        /// </summary>
        [ConfigurationProperty("mode", DefaultValue = StorageMode.Auto, IsRequired = false)]
        [SettingsDescription("Storage mode")]
        public StorageMode Mode
        {
            get { return (StorageMode)this["mode"]; }
            set { this["mode"] = (value); }
        }
        /// <summary>
        /// This is the general level count. The backend-specific nullable levels settings below
        /// exist so that one backend can differ from this value.
        /// </summary>
        [ConfigurationProperty("levels", DefaultValue = 2, IsRequired = false)]
        [SettingsDescription("Number if sub-directory levels generated from the filename.")]
        [Description(
@"Many disk filesystems, as well as UIs for MongoDB GridFS and Amazon S3, struggle when a single directory
(or virtual directory) contains millions of objects/files.

When this setting is not 0, additional subdirectories are created. For example, 
if `levels='2'`, file test.dat will be stored as */t/e/test.dat*.")]
        public int Levels
        {
            get { return (int)this["levels"]; }
            set { this["levels"] = (value); }
        }

        /// <summary>
        /// Null by default, so no prefix is added unless one is configured.
        /// </summary>
        [ConfigurationProperty("prefix", DefaultValue = null, IsRequired = false)]
        [SettingsDescription("Optional prefix, that is automatically added to the filename")]
        [Description(
@"This is useful when the same storage is used for different types of data, potentially by multiple servers.

For example, if `prefix='data'` and `levels='2'`, file test.dat will be stored as *data/t/e/test.dat*")]
        public string Prefix
        {
            get { return (string)this["prefix"]; }
            set { this["prefix"] = (value); }
        }

        /// <summary>
        /// Only names a key tag. Whether encryption happens depends on the object type, as the
        /// description says, and is not decided here.
        /// </summary>
        [ConfigurationProperty("keyTag", DefaultValue = "Storage", IsRequired = false)]
        [SettingsDescription("Use key with this tag for encryption, if required by object type")]
        public string KeyTag
        {
            get { return (string)this["keyTag"]; }
            set { this["keyTag"] = value; }
        }
        /// <summary>
        /// Nullable with a null default, so an unset value means no expiration rather than a zero
        /// period.
        /// </summary>
        [ConfigurationProperty("expiration", DefaultValue = null, IsRequired = false)]
        [SettingsDescription("Objects expire after this period. Empty value means no expiration.")]
        public TimeSpan? Expiration
        {
            get { return (TimeSpan?)this["expiration"]; }
            set { this["expiration"] = value; }
        }

        /// <summary>
        /// Unlike Expiration, this has a non-null default. The string default is parsed in the
        /// d.hh:mm:ss TimeSpan format, giving three days. To turn volatile expiration off, it has
        /// to be cleared explicitly.
        /// </summary>
        [ConfigurationProperty("volatileExpiration", DefaultValue = "3.00:00:00", IsRequired = false)]
        [SettingsDescription("Objects that are 'volatile' by type are considered expired after this period. Empty value means no expiration.")]
        public TimeSpan? VolatileExpiration
        {
            get { return (TimeSpan?)this["volatileExpiration"]; }
            set { this["volatileExpiration"] = value; }
        }


        /// <summary>
        /// The default is ten minutes. Because S3 needs the whole operation to fit in it, large
        /// uploads may need a bigger value.
        /// </summary>
        [ConfigurationProperty("timeout", DefaultValue = "00:10:00", IsRequired = false)]
        [SettingsDescription("Timeout. For S3 the timeout must cover entire operation.")]
        public TimeSpan Timeout
        {
            get { return (TimeSpan)this["timeout"]; }
            set { this["timeout"] = (value); }
        }
        /// <summary>
        /// A non-empty value selects Directory under Auto, or S3Directory when s3bucket is also
        /// set.
        /// </summary>
        [ConfigurationProperty("directory", IsRequired = false)]
        [SettingsDescription("mode:Directory. Directory where the data is stored.")]
        public string Directory
        {
            get { return (string)this["directory"]; }
            set { this["directory"] = (value); }
        }
        /// <summary>
        /// Nullable with a null default, so an explicit 0 (no sub-directories) can be told apart
        /// from not overriding Levels at all.
        /// </summary>
        [ConfigurationProperty("directoryLevels", DefaultValue = null, IsRequired = false)]
        [SettingsDescription("mode:Directory. Can override the number of levels.")]
        public int? DirectoryLevels
        {
            get { return (int?)this["directoryLevels"]; }
            set { this["directoryLevels"] = (value); }
        }
        /// <summary>
        /// The default retry delay after a sharing violation is ten seconds.
        /// </summary>
        [ConfigurationProperty("sharingTimeout", DefaultValue = "00:00:10", IsRequired = false)]
        [SettingsDescription("mode:Directory. If there is a sharing violation when accessing a file in storage, \r\n" +
            "for example when multiple processes attempt to read and write the same file, the operation is to be retried \r\n" +
            "after this timeout.")]
        public TimeSpan SharingTimeout
        {
            get { return (TimeSpan)this["sharingTimeout"]; }
            set { this["sharingTimeout"] = (value); }
        }

        /// <summary>
        /// Nullable with a null default and no attribute description, so an unset value stays
        /// distinguishable from a zero period.
        /// </summary>
        [ConfigurationProperty("consistency", DefaultValue = null)]
        public TimeSpan? Consistency
        {
            get { return (TimeSpan?)this["consistency"]; }
            set { this["consistency"] = (value); }
        }

        /// <summary>
        /// Lets short, unprefixed attribute names set the S3 properties and Name. An element can
        /// therefore be written with bucket, accessKey, secretKey, urlBase or secure instead of the
        /// s3-prefixed names.
        /// </summary>
        protected override bool OnDeserializeUnrecognizedAttribute(string name, string value)
        {
            switch (name)
            {
                // Each handled alias returns true, which tells the configuration system the
                // attribute was consumed. Without that, loading the element would fail on an
                // unknown attribute.
                case "urlBase": S3UrlBase = value;
                    return true;
                // bool.Parse accepts only true or false, case-insensitively. A value such as 'yes'
                // or '1' throws a FormatException while the configuration loads.
                case "secure": S3UseSsl = bool.Parse(value);
                    return true;
                case "bucket": S3Bucket = value;
                    return true;
                case "accessKey": S3AccessKey = value;
                    return true;
                case "secretKey": S3SecretKey = value;
                    return true;
                // sectionName is another spelling of the name reference.
                case "sectionName": Name = value;
                    return true;
            }
            // Any attribute not listed falls through to the base implementation, which reports it
            // as unrecognized.
            return base.OnDeserializeUnrecognizedAttribute(name, value);
        }

        [ConfigurationProperty("s3compatibility", DefaultValue = 0, IsRequired = false)]
        [SettingsDescription("")]
        public int S3Compatibility
        {
            get { return (int)this["s3compatibility"]; }
            set { this["s3compatibility"] = (value); }
        }


        [ConfigurationProperty("s3accessKey", IsRequired = false)]
        [SettingsDescription("mode:S3. Amazon S3 access key (username)")]
        public string S3AccessKey
        {
            get { return (string)this["s3accessKey"]; }
            set { this["s3accessKey"] = (value); }
        }

        [ConfigurationProperty("s3secretKey", IsRequired = false)]
        [SettingsDescription("mode:S3. Amazon S3 secret key (password). If not specified, keychain will be searched for S3:s3AccessKey tag")]
        public string S3SecretKey
        {
            get { return (string)this["s3secretKey"]; }
            set { this["s3secretKey"] = (value); }
        }

        /// <summary>
        /// This is the most heavily used field in GetMode. It takes part in five of the checks:
        /// S3Directory, S3Cache, S3Couchbase, S3Mongo and plain S3.
        /// </summary>
        [ConfigurationProperty("s3bucket", IsRequired = false)]
        [SettingsDescription("mode:S3. Amazon S3 bucket name. Bucket must exist.")]
        public string S3Bucket
        {
            get { return (string)this["s3bucket"]; }
            set { this["s3bucket"] = (value); }
        }

        /// <summary>
        /// The secure alias in OnDeserializeUnrecognizedAttribute writes this same property.
        /// </summary>
        [ConfigurationProperty("s3secure", IsRequired = false, DefaultValue = true)]
        [SettingsDescription("mode:S3. True for access over TLS.")]
        public bool S3UseSsl
        {
            get { return (bool)this["s3secure"]; }
            set { this["s3secure"] = (value); }
        }

        /// <summary>
        /// The value is a host with an optional port and path, without a scheme. Whether TLS is
        /// used comes from S3UseSsl, not from this string. The urlBase alias writes here too.
        /// </summary>
        [ConfigurationProperty("s3url", IsRequired = false, DefaultValue = "s3.amazonaws.com")]
        [SettingsDescription("mode:S3. Host, port and URL of the service (i.e. normal URL without schema).")]
        public string S3UrlBase
        {
            get { return (string)this["s3url"]; }
            set { this["s3url"] = (value); }
        }

        /// <summary>
        /// Nullable with a null default, so that S3 can use a different depth than Levels without
        /// changing it for other backends.
        /// </summary>
        [ConfigurationProperty("s3levels", DefaultValue = null, IsRequired = false)]
        [SettingsDescription("mode:S3. Number of levels, if different from the default value.")]
        public int? S3Levels
        {
            get { return (int?)this["s3levels"]; }
            set { this["s3levels"] = (value); }
        }

        /// <summary>
        /// The default threshold is 104857600 bytes (100 MiB). That is ten times the default chunk
        /// size below, so a file just over the threshold is split into more than ten chunks.
        /// </summary>
        [ConfigurationProperty("s3multipartSize", DefaultValue = 104857600, IsRequired = false)]
        [SettingsDescription("mode:S3. Files larger than this will be broken into chunks for upload.")]
        public int S3MultipartMinSize
        {
            get { return (int)this["s3multipartSize"]; }
            set { this["s3multipartSize"] = (value); }
        }

        /// <summary>
        /// The default chunk is 10485760 bytes (10 MiB). Both sizes are int, so they cannot exceed
        /// about 2 GiB.
        /// </summary>
        [ConfigurationProperty("s3multipartChunk", DefaultValue = 10485760, IsRequired = false)]
        [SettingsDescription("mode:S3. Chunk size in bytes, for multipart upload.")]
        public int S3MultipartChunk
        {
            get { return (int)this["s3multipartChunk"]; }
            set { this["s3multipartChunk"] = (value); }
        }

        [ConfigurationProperty("s3keepAlive", DefaultValue = true, IsRequired = false)]
        [SettingsDescription("mode:S3. KeepAlive")]
        public bool S3KeepAlive
        {
            get { return (bool)this["s3keepAlive"]; }
            set { this["s3keepAlive"] = (value); }
        }

        /// <summary>
        /// Stored as a plain int. The value -1 is the documented way to leave the pool size
        /// untouched, so do not reuse it for another meaning.
        /// </summary>
        [ConfigurationProperty("s3poolSize", DefaultValue = 50, IsRequired = false)]
        [SettingsDescription("mode:S3. Size of connection pool to be used. Set to -1 to not modify.")]
        public int S3PoolSize
        {
            get { return (int)this["s3poolSize"]; }
            set { this["s3poolSize"] = (value); }
        }


        /// <summary>
        /// Setting this alone is enough for Auto to choose Azure, but only if no directory, S3,
        /// Couchbase or Mongo field is filled in.
        /// </summary>
        [ConfigurationProperty("azureAccountName", IsRequired = false)]
        [SettingsDescription("mode:Azure. Azure account name (username)")]
        public string AzureAccountName
        {
            get { return (string)this["azureAccountName"]; }
            set { this["azureAccountName"] = (value); }
        }

        [ConfigurationProperty("azureAccountKey", IsRequired = false)]
        [SettingsDescription("mode:Azure. Azure account key (password). If not specified, keychain will be searched for Azure:azureAccountName tag")]
        public string AzureAccountKey
        {
            get { return (string)this["azureAccountKey"]; }
            set { this["azureAccountKey"] = (value); }
        }

        [ConfigurationProperty("azureContainer", IsRequired = false)]
        [SettingsDescription("mode:Azure. Azure container name. Will be created if does not exist.")]
        public string AzureContainer
        {
            get { return (string)this["azureContainer"]; }
            set { this["azureContainer"] = (value); }
        }

        /// <summary>
        /// Defaults to true, matching S3UseSsl. Both must be switched off separately.
        /// </summary>
        [ConfigurationProperty("azureSecure", IsRequired = false, DefaultValue = true)]
        [SettingsDescription("mode:Azure. True for access over TLS.")]
        public bool AzureUseSsl
        {
            get { return (bool)this["azureSecure"]; }
            set { this["azureSecure"] = (value); }
        }

        [ConfigurationProperty("azureUrl", IsRequired = false, DefaultValue = "core.windows.net")]
        [SettingsDescription("mode:Azure. Host, port and URL of the service (i.e. normal URL without schema).")]
        public string AzureUrlBase
        {
            get { return (string)this["azureUrl"]; }
            set { this["azureUrl"] = (value); }
        }


        [ConfigurationProperty("azureLevels", DefaultValue = null, IsRequired = false)]
        [SettingsDescription("mode:Azure. Number of levels, if different from the default value.")]
        public int? AzureLevels
        {
            get { return (int?)this["azureLevels"]; }
            set { this["azureLevels"] = (value); }
        }
        /// <summary>
        /// The default chunk is 134217728 bytes (128 MiB), far larger than the S3 chunk default.
        /// </summary>
        [ConfigurationProperty("azureChunk", DefaultValue = 134217728, IsRequired = false)]
        [SettingsDescription("mode:Azure. Chunk size in bytes, for multipart upload.")]
        public int AzureChunk
        {
            get { return (int)this["azureChunk"]; }
            set { this["azureChunk"] = (value); }
        }

        /// <summary>
        /// The s3cache group repeats the S3 settings under s3cache-prefixed attribute names. The
        /// short aliases handled in OnDeserializeUnrecognizedAttribute set only the main S3
        /// properties, never these.
        /// </summary>
        [ConfigurationProperty("s3cacheAccessKey", IsRequired = false)]
        [SettingsDescription("")]
        public string S3CacheAccessKey
        {
            get { return (string)this["s3cacheAccessKey"]; }
            set { this["s3cacheAccessKey"] = (value); }
        }

        [ConfigurationProperty("s3cacheSecretKey", IsRequired = false)]
        [SettingsDescription("")]
        public string S3CacheSecretKey
        {
            get { return (string)this["s3cacheSecretKey"]; }
            set { this["s3cacheSecretKey"] = (value); }
        }

        /// <summary>
        /// GetMode reads this only when S3Bucket is also set, giving S3Cache. That pair is checked
        /// after S3Directory, so a filled directory wins.
        /// </summary>
        [ConfigurationProperty("s3cacheBucket", IsRequired = false)]
        [SettingsDescription("")]
        public string S3CacheBucket
        {
            get { return (string)this["s3cacheBucket"]; }
            set { this["s3cacheBucket"] = (value); }
        }

        [ConfigurationProperty("s3cacheSecure", IsRequired = false, DefaultValue = true)]
        [SettingsDescription("")]
        public bool S3CacheUseSsl
        {
            get { return (bool)this["s3cacheSecure"]; }
            set { this["s3cacheSecure"] = (value); }
        }

        [ConfigurationProperty("s3cacheUrl", IsRequired = false, DefaultValue = "s3.amazonaws.com")]
        [SettingsDescription("")]
        public string S3CacheUrlBase
        {
            get { return (string)this["s3cacheUrl"]; }
            set { this["s3cacheUrl"] = (value); }
        }

        [ConfigurationProperty("s3cacheCompatibility", DefaultValue = 0, IsRequired = false)]
        [SettingsDescription("")]
        public int S3CacheCompatibility
        {
            get { return (int)this["s3cacheCompatibility"]; }
            set { this["s3cacheCompatibility"] = (value); }
        }

        [ConfigurationProperty("s3cacheLevels", DefaultValue = null, IsRequired = false)]
        [SettingsDescription("")]
        public int? S3CacheLevels
        {
            get { return (int?)this["s3cacheLevels"]; }
            set { this["s3cacheLevels"] = (value); }
        }

        /// <summary>
        /// Same defaults as the main S3 multipart settings: 100 MiB threshold and 10 MiB chunks.
        /// </summary>
        [ConfigurationProperty("s3cacheMultipartSize", DefaultValue = 104857600, IsRequired = false)]
        [SettingsDescription("")]
        public int S3CacheMultipartMinSize
        {
            get { return (int)this["s3cacheMultipartSize"]; }
            set { this["s3cacheMultipartSize"] = (value); }
        }

        [ConfigurationProperty("s3cacheMultipartChunk", DefaultValue = 10485760, IsRequired = false)]
        [SettingsDescription("")]
        public int S3CacheMultipartChunk
        {
            get { return (int)this["s3cacheMultipartChunk"]; }
            set { this["s3cacheMultipartChunk"] = (value); }
        }

        /// <summary>
        /// Nullable with a null default, in the same way as the other per-backend levels settings.
        /// </summary>
        [ConfigurationProperty("couchLevels", DefaultValue = null, IsRequired = false)]
        [SettingsDescription("")]
        public int? CouchLevels
        {
            get { return (int?)this["couchLevels"]; }
            set { this["couchLevels"] = (value); }
        }

        [ConfigurationProperty("couchUrls", IsRequired = false)]
        [SettingsDescription("")]
        public string CouchUrls
        {
            get { return (string)this["couchUrls"]; }
            set { this["couchUrls"] = (value); }
        }

        [ConfigurationProperty("couchSection", DefaultValue = null, IsRequired = false)]
        [SettingsDescription("")]
        public string CouchSection
        {
            get { return (string)this["couchSection"]; }
            set { this["couchSection"] = (value); }
        }

        /// <summary>
        /// Together with S3Bucket this selects S3Couchbase. On its own it selects Couchbase, but
        /// only when no Mongo URL, S3 bucket or directory is set.
        /// </summary>
        [ConfigurationProperty("couchBucket", IsRequired = false)]
        [SettingsDescription("")]
        public string CouchBucket
        {
            get { return (string)this["couchBucket"]; }
            set { this["couchBucket"] = (value); }
        }

        [ConfigurationProperty("couchBucketPassword", IsRequired = false)]
        [SettingsDescription("")]
        public string CouchBucketPassword
        {
            get { return (string)this["couchBucketPassword"]; }
            set { this["couchBucketPassword"] = (value); }
        }

        /// <summary>
        /// The XML attribute is couchFirstChunkSize, while the property is named
        /// CouchFirstBlockSize. Configuration files must use the attribute name. The default is
        /// 262144 bytes (256 KiB).
        /// </summary>
        [ConfigurationProperty("couchFirstChunkSize", DefaultValue = 262144, IsRequired = false)]
        [SettingsDescription("")]
        public int CouchFirstBlockSize
        {
            get { return (int)this["couchFirstChunkSize"]; }
            set { this["couchFirstChunkSize"] = (value); }
        }

        /// <summary>
        /// The default of 524288 bytes (512 KiB) is twice the default first chunk size.
        /// </summary>
        [ConfigurationProperty("couchAttachmentSize", DefaultValue = 524288, IsRequired = false)]
        [SettingsDescription("")]
        public int CouchAttachmentSize
        {
            get { return (int)this["couchAttachmentSize"]; }
            set { this["couchAttachmentSize"] = (value); }
        }

        [ConfigurationProperty("mongoLevels", DefaultValue = null, IsRequired = false)]
        [SettingsDescription("mode=Mongo. Number of levels, if different from 'levels'")]
        public int? MongoLevels
        {
            get { return (int?)this["mongoLevels"]; }
            set { this["mongoLevels"] = (value); }
        }

        /// <summary>
        /// Filling this selects Mongo under Auto, or S3Mongo when s3bucket is also set. Either
        /// takes precedence over a plain directory or Couchbase setting.
        /// </summary>
        [ConfigurationProperty("mongoUrl", IsRequired = false)]
        [SpecialSetting(SpecialSetting.WebServiceUrl)]
        [SettingsDescription("mode=Mongo. MongoDB connection string. See https://docs.mongodb.com/manual/reference/connection-string/ ")]
        public string MongoUrl
        {
            get { return (string)this["mongoUrl"]; }
            set { this["mongoUrl"] = (value); }
        }

        /// <summary>
        /// The default of 262144 bytes (256 KiB) matches the Couchbase first-chunk default.
        /// </summary>
        [ConfigurationProperty("mongoChunkSize", DefaultValue = 262144, IsRequired = false)]
        [SettingsDescription("mode=Mongo. GridFS chunk size")]
        public int MongoChunkSize
        {
            get { return (int)this["mongoChunkSize"]; }
            set { this["mongoChunkSize"] = (value); }
        }
        [ConfigurationProperty("mongoDatabase", DefaultValue = "storage", IsRequired = false)]
        [SettingsDescription("mode=Mongo. Database name")]
        public string MongoDatabase
        {
            get { return (string)this["mongoDatabase"]; }
            set { this["mongoDatabase"] = (value); }
        }
        /// <summary>
        /// The window and MongoGovernorOps act as a pair. With the defaults of five seconds and 500
        /// operations, the cap averages 100 operations per second. Shortening the window while
        /// keeping the count tightens the throttle.
        /// </summary>
        [ConfigurationProperty("mongoGovernorWindow", DefaultValue = "00:00:05", IsRequired = false)]
        [SettingsDescription("mode=Mongo. Throttling. Prevent MongoDB overload by limiting the number of operations with this period")]
        public TimeSpan MongoGovernorWindow
        {
            get { return (TimeSpan)this["mongoGovernorWindow"]; }
            set { this["mongoGovernorWindow"] = (value); }
        }
        /// <summary>
        /// Counted within MongoGovernorWindow. Raising either value loosens the throttle.
        /// </summary>
        [ConfigurationProperty("mongoGovernorOps", DefaultValue = 500, IsRequired = false)]
        [SettingsDescription("mode=Mongo. Throttling. Do not allow executing more than this number of operations within a time window.")]
        public int MongoGovernorOps
        {
            get { return (int)this["mongoGovernorOps"]; }
            set { this["mongoGovernorOps"] = (value); }
        }
    }
}
