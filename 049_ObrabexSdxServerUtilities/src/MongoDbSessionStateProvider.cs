/*
 * Stores ASP.NET session state in a MongoDB "Sessions" collection, one document per session keyed
 * by the session id joined with the application name. Initialize reads the provider settings and
 * the site's sessionState timeout, builds the Mongo client and ensures a TTL index on Expires; it
 * must run first, because every other method reaches the collection through that client. Both read
 * entry points share one routine that can take a lock by atomically setting Locked, stamping
 * LockDate and incrementing LockId. Saves, releases and removals then match on that LockId.
 * Session items are kept as a binary-serialized byte array, with a hash of those bytes stored
 * beside them.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using System.Web.Configuration;
using Obrabex.Common.Diagnostics;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Builders;

namespace Obrabex.Sdx.Server.Utilities
{
    public sealed class MongoDbSessionStateProvider : SessionStateStoreProviderBase
    {
        /// <summary>
        /// The trace source is static, so it is shared by every provider instance; the per-instance
        /// settings below are filled in by Initialize.
        /// </summary>
        private static TraceSourceEx s_trace = TraceSourceEx.Create("Utilities.MongoSessionStore", typeof(SquareTraceConvertor));

        private string _applicationName;
        private MongoClient _mongoClient;
        private string _databaseName = "SessionState";
        /// <summary>
        /// When false, reads never take or honour locks and saves ignore the lock id; release and
        /// removal still filter on any non-null lock id they are given.
        /// </summary>
        private bool _useLocks = true;
        /// <summary>
        /// A lock older than this counts as abandoned: an exclusive read may take it over, and any
        /// read stops reporting the session as locked.
        /// </summary>
        private TimeSpan _maxLockAge = TimeSpan.FromSeconds(300); //Lock age of 5 minutes.
        /// <summary>
        /// Read from the site's sessionState section rather than from the provider's own config
        /// entries.
        /// </summary>
        private TimeSpan _sessionTimeout;

        public string ApplicationName
        {
            get { return _applicationName; }
        }

        private MongoCollection<BsonDocument> getSessionCollection()
        {
            // A fresh server, database and collection handle is fetched on every call from the
            // shared client.
            return _mongoClient.GetServer().GetDatabase(_databaseName).GetCollection("Sessions");
        }

        public override void Initialize(string name, NameValueCollection config)
        {
            if (config == null)
                throw new ArgumentNullException("config");

            try
            {
                // An empty provider name falls back to the class name.
                if (name.Length == 0)
                    name = GetType().Name;

                // Remove comes before Add because NameValueCollection.Add appends to an existing
                // key, which would leave an empty value alongside the default description.
                if (string.IsNullOrEmpty(config["description"]))
                {
                    config.Remove("description");
                    config.Add("description", "MongoDB Session State Store provider");
                }

                //Initialize the base class.
                base.Initialize(name, config);

                //Initialize the ApplicationName property.
                _applicationName = HostingEnvironment.ApplicationVirtualPath;

                // The application name becomes part of every document id, so applications sharing
                // one database keep separate sessions unless they configure the same "application"
                // value.
                if (!config["application"].IsNullOrEmpty())
                    _applicationName = config["application"];

                if (!config["database"].IsNullOrEmpty())
                    _databaseName = config["database"];

                // bool.Parse accepts only true or false; any other text throws, and the catch
                // below logs and rethrows it.
                if (!config["useLocks"].IsNullOrEmpty())
                    _useLocks = bool.Parse(config["useLocks"].ToLower());

                // Uses TimeSpan.Parse format, for example "00:10:00" gives a ten-minute lock age.
                if (!config["maxLockAge"].IsNullOrEmpty())
                    _maxLockAge = TimeSpan.Parse(config["maxLockAge"]);

                //Load session config
                System.Configuration.Configuration cfg = WebConfigurationManager.OpenWebConfiguration(HostingEnvironment.ApplicationVirtualPath);
                // The cast assumes the section is present and of this type; the value read is the
                // site-wide session timeout.
                SessionStateSection c = (SessionStateSection)cfg.GetSection("system.web/sessionState");
                // This timeout, not the per-record Timeout, is used on release and
                // uninitialized items.
                _sessionTimeout = c.Timeout;

                //Initialize mongo
                string url = config["url"];
                // Only a missing "url" entry falls back to a local journaled server; an empty
                // string is passed on unchanged.
                if (url == null)
                    url = "mongodb://localhost?journal=true";

                SiteInfo s = SiteInfo.Load(false);
                // When site info exists and has a keychain, it is handed to the URL builder;
                // otherwise null is passed.
                MongoClientSettings settings = MongoClientSettings.FromUrl(StorageMongo.GetMongoUrl(url, (s == null || !s.KeychainExists) ? null : s.Keychain));
                // Writes are forced to be acknowledged and journaled when the URL leaves the write
                // concern unset or unacknowledged.
                if (settings.WriteConcern == null || !settings.WriteConcern.IsAcknowledged)
                    settings.WriteConcern = new WriteConcern() { Journal = true };

                _mongoClient = new MongoClient(settings);
                var c1 = getSessionCollection();
                // With a zero TTL, MongoDB's background monitor deletes a document once its
                // Expires time passes, but not instantly, so reads still check Expires themselves.
                c1.CreateIndex(IndexKeys.Ascending("Expires"), IndexOptions.SetTimeToLive(TimeSpan.Zero)); //Delete data straight away when time is over.
                
                s_trace.Trace(MongoSessionEvents.MongoStart4, "Initialization", _useLocks, _maxLockAge, _sessionTimeout);
            }
            catch (Exception e)
            {
                s_trace.Trace(MongoSessionEvents.MongoError2, "Initialization", e);
                // A bare throw keeps the original stack trace after the failure is logged.
                throw;
            }
        }

        //To create a new storeData instance
        public override SessionStateStoreData CreateNewStoreData(HttpContext context, int timeout)
        {
            // A fresh empty item collection is paired with the application's static session
            // objects and the given timeout in minutes.
            return new SessionStateStoreData(new SessionStateItemCollection(), SessionStateUtility.GetSessionStaticObjects(context), timeout);
        }

        /// <summary>
        /// Returning false tells the runtime that this provider raises no expiry callbacks.
        /// </summary>
        public override bool SetItemExpireCallback(SessionStateItemExpireCallback expireCallback)
        {
            //We do not support or allow any expire callbacks as we use an external tid for controlling time outs etc.
            return false;
        }

        //Serialize consolidated object
        private byte[] serialize(SessionStateItemCollection items)
        {
            using MemoryStream ms = new MemoryStream();
            using BinaryWriter writer = new BinaryWriter(ms);
            // A null collection yields an empty array, which deserialize turns back into an empty
            // collection.
            if (items != null)
                items.Serialize(writer);
            // Closing the writer flushes it before the bytes are copied; ToArray still works on a
            // closed MemoryStream.
            writer.Close();
            return ms.ToArray();
        }

        public override void SetAndReleaseItemExclusive(HttpContext context, string id, SessionStateStoreData item, object lockId, bool newItem)
        {
            // The key count is logged as -1 when there is no item or no item collection.
            if (s_trace.IsVerbose)
                s_trace.Trace(MongoSessionEvents.MongoDebug3, "SetAndRelease", id, $"keys={((item == null || item.Items == null) ? -1 : item.Items.Count)},new={newItem}, lockId={lockId}");

            //Serialize the data
            byte[] sessionItems = serialize((SessionStateItemCollection)item.Items);
            Guid hash = sessionItems.HashAsGuid();

            //Store current time.
            DateTime dtNow = DateTime.UtcNow;
            // For example, a 20-minute timeout gives an expiry 20 minutes after now, in UTC.
            DateTime dtExpires = dtNow.AddMinutes(item.Timeout);

            //Save session store data
            MongoCollection<BsonDocument> collection = getSessionCollection();
            try
            {
                // An upsert also overwrites a record made by CreateUninitializedItem: Created
                // survives, the lock fields are reset and Flags goes back to 0.
                if (newItem)
                {
                    //If the session is a new record then we should insert it.
                    var update = Update.SetOnInsert("Created", dtNow)
                                       .Set("Expires", dtExpires) //This is to make sure we support old mongo databases.
                                       .Set("LockDate", dtNow)
                                       .Set("LockId", 0)
                                       .Set("Timeout", item.Timeout)
                                       .Set("Locked", false)
                                       .Set("SessionItems", sessionItems)
                                       .Set("Machine", Environment.MachineName)
                                       .Set("Hash", hash)
                                       .Set("Flags", 0);

                    var query = Query.And(Query.EQ("_id", getMongoId(id)));
                    collection.Update(query, update, new MongoUpdateOptions() { Flags = UpdateFlags.Upsert });
                }
                else
                {
                    //Only update the value from id and if the lockId matches.
                    IMongoQuery query;
                    // If another exclusive read has since taken over a stale lock, LockId has been
                    // incremented, this query matches nothing and the save has no effect.
                    if ((lockId != null) && (_useLocks))
                        query = Query.And(Query.EQ("_id", getMongoId(id)), Query.EQ("LockId", (int)lockId));
                    else
                        query = Query.And(Query.EQ("_id", getMongoId(id)));
                    
                    // The later Set calls modify this same builder, so every field is written in
                    // one update; Flags 0 clears any InitializeItem marker.
                    var update = Update.Set("Expires", dtExpires);
                    update.Set("Hash", hash);
                    update.Set("SessionItems", sessionItems);
                    update.Set("Flags", 0);
                    update.Set("Locked", false);
                    update.Set("Machine", Environment.MachineName);
                    collection.Update(query, update);
                }
                return;
            }
            catch (Exception e)
            {
                s_trace.Trace(MongoSessionEvents.MongoError2, "SetAndReleaseItemExclusive", e);
                throw;
            }
        }

        /// <summary>
        /// For example, id "abc" with application "/shop" gives the document id "abc|/shop".
        /// </summary>
        private string getMongoId(string id)
        {
            return id + "|" + ApplicationName;
        }

        public override SessionStateStoreData GetItem(HttpContext context, string id, out bool locked, out TimeSpan lockAge, out object lockId, out SessionStateActions actionFlags)
        {
            // This is a non-exclusive read: it never takes the lock but still reports a fresh lock
            // held by another request.
            SessionStateStoreData data = getSessionStoreItem(false, context, id, out locked, out lockAge, out lockId, out actionFlags);
            if (s_trace.IsVerbose)
                s_trace.Trace(MongoSessionEvents.MongoDebug3, "GetItem", id, $"keys={((data == null || data.Items == null) ? -1 : data.Items.Count)}, locked={locked}, lockId={lockId}, lockAge={lockAge}");
            return data;
        }

        public override SessionStateStoreData GetItemExclusive(HttpContext context, string id, out bool locked, out TimeSpan lockAge, out object lockId, out SessionStateActions actionFlags)
        {
            // This is an exclusive read: it tries to take the lock before reading.
            SessionStateStoreData data = getSessionStoreItem(true, context, id, out locked, out lockAge, out lockId, out actionFlags);
            if (s_trace.IsVerbose)
                s_trace.Trace(MongoSessionEvents.MongoDebug3, "GetItemExclusive", id, $"keys={((data == null || data.Items == null) ? -1 : data.Items.Count)}, locked={locked}, lockId={lockId}, lockAge={lockAge}");
            return data;
        }

        private SessionStateStoreData getSessionStoreItem(bool lockRecord, HttpContext context, string id, out bool locked, out TimeSpan lockAge, out object lockId, out SessionStateActions actionFlags)
        {
            //Locks are not in use by default.
            lockAge = TimeSpan.Zero;
            lockId = null;
            locked = false;
            // These values are what the caller gets when the session is missing or has expired.
            actionFlags = SessionStateActions.None;

            DateTime dtNow = DateTime.UtcNow;

            MongoCollection<BsonDocument> collection = getSessionCollection();
            try
            {
                bool isLocked = false;
                // The lock is taken only for exclusive reads with locking enabled.
                if ((lockRecord) && (_useLocks))
                {
                    // This matches only an unexpired record that is unlocked or whose lock is
                    // older than the maximum lock age.
                    IMongoQuery queryLocked = Query.And(Query.EQ("_id", getMongoId(id))
                                                       ,Query.Or(Query.EQ("Locked", false), Query.LT("LockDate", dtNow - _maxLockAge))
                                                       ,Query.GT("Expires", dtNow)
                                                        );

                    var update = Update.Set("Locked", true)  //Yes we are going to lock this.
                                       .Set("LockDate", dtNow) //Store locked date.
                                       .Inc("LockId", 1);
                    // A match means this call now owns the lock, and the incremented LockId
                    // becomes its lock id.
                    isLocked = collection.Update(queryLocked, update).DocumentsAffected != 0;
                }

                IMongoQuery query = Query.EQ("_id", getMongoId(id));
                // The document is read in a separate step after the lock attempt, whether or not
                // the lock was taken.
                var data = collection.FindOneAs<BsonDocument>(query);

                if (data == null)
                {
                    locked = false;
                    return null;
                }

                // This catches records past expiry that the TTL monitor has not removed yet; a
                // record with no Expires defaults to now and is removed as expired.
                if (data.GetValue("Expires", dtNow).ToUniversalTime() <= dtNow)
                {
                    query = Query.EQ("_id", getMongoId(id));
                    collection.Remove(query);
                    locked = false;
                    return null;
                }

                byte[] serializedItems = data.GetValue("SessionItems", new byte[0]).AsByteArray;
                lockId = data.GetValue("LockId", 0).AsInt32;
                // For example, a LockDate 120 seconds ago gives a lock age of two minutes.
                lockAge = dtNow.Subtract(data.GetValue("LockDate", dtNow).ToUniversalTime());

                actionFlags = (SessionStateActions)data.GetValue("Flags", 0).AsInt32;

                //Locked then we cannot continue with the process.
                if ((!isLocked) && (data.GetValue("Locked", 0).AsBoolean) && (_useLocks))
                {
                    if (lockAge < _maxLockAge)
                    {
                        locked = true;
                        return null;
                    }
                }

                int timeout = data.GetValue("Timeout", 0).AsInt32;
                // Locked reports whether this call took the lock.
                locked = isLocked;

                // A record marked by CreateUninitializedItem gets an empty store built with the
                // configured timeout, and its stored bytes are ignored.
                if (actionFlags == SessionStateActions.InitializeItem)
                    return CreateNewStoreData(context, (int)_sessionTimeout.TotalMinutes);

                return deserialize(context, serializedItems, timeout);
            }
            catch (Exception e)
            {
                s_trace.Trace(MongoSessionEvents.MongoError2, (lockRecord) ? "GetItemExclusive" : "GetItem", e);
                throw;
            }
        }

        private SessionStateStoreData deserialize(HttpContext context, byte[] serializedItems, int timeout)
        {
            using MemoryStream ms = new MemoryStream(serializedItems);
            SessionStateItemCollection sessionItems = new SessionStateItemCollection();

            // An empty byte array, as written for a null collection, gives an empty collection and
            // skips the reader.
            if (ms.Length > 0)
            {
                using (BinaryReader reader = new BinaryReader(ms))
                    sessionItems = SessionStateItemCollection.Deserialize(reader);
            }
            return new SessionStateStoreData(sessionItems, SessionStateUtility.GetSessionStaticObjects(context), timeout);
        }

        public override void CreateUninitializedItem(HttpContext context, string id, int timeout)
        {
            if (s_trace.IsVerbose)
                s_trace.Trace(MongoSessionEvents.MongoDebug3, "CreateUninitializedItem", id, null);

            //Store current time.
            DateTime dtNow = DateTime.UtcNow;

            MongoCollection<BsonDocument> collection = getSessionCollection();
            try
            {
                // SessionItems is removed and Flags is set to InitializeItem, so the next read
                // returns an empty store for this id.
                var update = Update.SetOnInsert("Created", dtNow)
                                   .Set("Expires", dtNow.AddMinutes(timeout))
                                   .Set("LockDate", dtNow)
                                   .Set("LockId", 0)
                                   .Set("Timeout", timeout)
                                   .Set("Locked", false)
                                   .Set("Machine", Environment.MachineName)
                                   .Unset("SessionItems")
                                   .Set("Flags", (int)SessionStateActions.InitializeItem);

                var query = Query.And(Query.EQ("_id", getMongoId(id)));

                //Upsert = Insert item if not already found.
                collection.Update(query, update, new MongoUpdateOptions() { Flags = UpdateFlags.Upsert });
            }
            catch (Exception e)
            {
                s_trace.Trace(MongoSessionEvents.MongoError2, "CreateUninitializedItem", e);
                throw;
            }
        }

        /// <summary>
        /// The Mongo client is kept for the provider's lifetime, so there is nothing to release
        /// here or per request.
        /// </summary>
        public override void Dispose()
        {
        }

        public override void EndRequest(HttpContext context)
        {
        }

        public override void InitializeRequest(HttpContext context)
        {
        }

        public override void ReleaseItemExclusive(HttpContext context, string id, object lockId)
        {
            // Without a lock id, nothing is released.
            if (lockId == null)
                return;

            if (s_trace.IsVerbose)
                s_trace.Trace(MongoSessionEvents.MongoDebug3, "ReleaseItemExclusive", id, $"lockId={lockId}");

            MongoCollection<BsonDocument> collection = getSessionCollection();
            IMongoQuery query;
            // Only the holder of the current LockId can unlock; if the lock was taken over,
            // nothing is updated.
            if (lockId != null)
                query = Query.And(Query.EQ("_id", getMongoId(id)), Query.EQ("LockId", (int)lockId));
            else
                query = Query.EQ("_id", getMongoId(id));

            var update = Update.Set("Locked", false);
            // Expiry is also pushed forward by the site-wide timeout, for example twenty minutes
            // from now for a 20-minute setting.
            update.Set("Expires", DateTime.UtcNow.AddMinutes(_sessionTimeout.TotalMinutes));
      
            try
            {
                collection.Update(query, update);
            }
            catch (Exception e)
            {
                s_trace.Trace(MongoSessionEvents.MongoError2, "ReleaseItemExclusive", e);
                throw;
            }
        }

        public override void RemoveItem(HttpContext context, string id, object lockId, SessionStateStoreData item)
        {
            MongoCollection<BsonDocument> collection = getSessionCollection();

            if (s_trace.IsVerbose)
                s_trace.Trace(MongoSessionEvents.MongoDebug3, "RemoveItem", id, $"lockId={lockId}");

            IMongoQuery query;
            // With a lock id, a caller whose lock was taken over removes nothing; with none, the
            // record is removed unconditionally.
            if (lockId != null)
                query = Query.And(Query.EQ("_id", getMongoId(id)), Query.EQ("LockId", (int)lockId));
            else
                query = Query.EQ("_id", getMongoId(id));

            try
            {
                collection.Remove(query);
            }
            catch (Exception e)
            {
                s_trace.Trace(MongoSessionEvents.MongoError2, "RemoveItem", e);
                throw;
            }
        }

        public override void ResetItemTimeout(HttpContext context, string id)
        {
            if (s_trace.IsVerbose)
                s_trace.Trace(MongoSessionEvents.MongoDebug3, "ResetItemTimeout", id, null);

            MongoCollection<BsonDocument> collection = getSessionCollection();
            IMongoQuery query = Query.EQ("_id", getMongoId(id));
            // Sliding expiry uses the record's own Timeout, or the configured timeout when none is stored.
            var record = collection.FindOneAs<BsonDocument>(query);
            // If the record is missing, the update below matches nothing, so the fallback timeout
            // is never written.
            int timeout = (record == null) ? (int)_sessionTimeout.TotalMinutes : record.GetValue("Timeout", (int)_sessionTimeout.TotalMinutes).AsInt32;
            var update = Update.Set("Expires", DateTime.UtcNow.AddMinutes(timeout));

            try
            {
                // Only Expires changes; the lock fields and items are left as they are.
                collection.Update(query, update);
            }
            catch (Exception e)
            {
                s_trace.Trace(MongoSessionEvents.MongoError2, "ResetItemTimeout", e);
                throw;
            }
        }
    }
}
