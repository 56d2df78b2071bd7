/*
 * Tests for package registration and for the key cache. PackageRegistrationTests builds a
 * CacheStorage under a host name unique to the test instance, so each instance's cache sits in its
 * own directory, which Dispose deletes. Register calls PackageRegistration against a local
 * SoapServer, and the tests check which operations and request bodies arrived and whether the key
 * in the in-memory KeyConfig survives. KeyCollectionTests check which keys survive XML
 * serialization, and how the collection handles replacement, expiry and its Changed event.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Obrabex.Common.Crypto;
using Obrabex.Common.Diagnostics;
using Obrabex.ControlLibraries.Authentication.Services.Token;
using Obrabex.Libraries.MachineEnvironments;
using Obrabex.Libraries.MachineEnvironments.Cache;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.ClientServer.CSLib.Tests;
using Xunit;
using CacheTraceCodes = Obrabex.Libraries.MachineEnvironments.ErrorCodes.TraceCodes;

namespace Obrabex.Libraries.SessionTasks.Tests
{
    public sealed class PackageRegistrationTests : IDisposable
    {
        private const string Upn = "alice@example.com";
        /// <summary>
        /// Used both as the server host in Config and as a directory name in Dispose, so each test
        /// instance cleans up only its own cache.
        /// </summary>
        private readonly string _host = "sessiontasks-" + Guid.NewGuid().ToString("N");
        private readonly Guid _media = Guid.NewGuid();
        private readonly KeyConfig _keyConfig = new KeyConfig();
        private readonly ICacheStorage _keys;

        public PackageRegistrationTests()
        {
            // SourceLevels.Off keeps the cache's tracing silent.
            _keys = new CacheStorage(new ClientConfiguration(), new TraceSourceEx<CacheTraceCodes>(new TraceSourceEx("test", SourceLevels.Off)), new CacheStreamFactory(), Config(_host));
        }

        public void Dispose()
        {
            // The same host string passed to Config here names the directory to delete.
            var root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "obrabex", "6", _host);
            if (Directory.Exists(root)) Directory.Delete(root, true);
        }

        private static EsiServerConfiguration Config(string host) => new EsiServerConfiguration(host, null, null, false, null, null, 0, false);

        /// <summary>
        /// The token string embeds the current UTC time and the time one hour later as hexadecimal
        /// file times, so it is built fresh on each call.
        /// </summary>
        private static UserToken Alice() => new UserToken(new PersistentRefreshToken(Secret.FromString(
            $"$token:{Upn}:{DateTime.UtcNow.AddHours(1).ToFileTimeUtc():X}:Session/esi.test:127.0.0.1:{DateTime.UtcNow.ToFileTimeUtc():X}:x")));

        /// <summary>
        /// A new PackageRegistration is made on each call, but all of them share _keyConfig and
        /// _keys, so keys written or added by a test are the ones Register sees.
        /// </summary>
        private void Register(SoapServer server, DEMType type, string description = "d")
        {
            // The policy holds one mechanism of the requested type.
            var policy = new DEMPolicy();
            policy.Mechanisms.Add(new DataExchangeMechanism { Type = type });
            new PackageRegistration(_keyConfig, _keys, new ServiceConnectionFactory(Config(server.Url))).RegisterPackage(
                new MediaInfo { Id = new MediaId { MediaGuid = _media }, DEMType = type, Properties = new MediaProperties { Description = description } },
                policy, Alice(), Secret.FromString("session"));
        }

        /// <summary>
        /// Answers every operation with the same result, whose Id carries an empty MediaGuid, and
        /// records operations and request bodies.
        /// </summary>
        private static SoapServer Server() => new SoapServer((op, req) => SoapServer.Result(op, "<Id><MediaGuid>" + Guid.Empty + "</MediaGuid></Id>"));

        [Fact]
        public void RegisterPackage_SendsWithTheKeyTheSessionStoredAndDropsIt()
        {
            var id = new KeyIdentifier(_media);
            // Stored with a one-hour restriction and the persistent flag set, then written under
            // the user and "keycache" so Register can find the key in the cache.
            var stored = new KeyCollection();
            stored.Add(id, Secret.FromRandomBytes(32), null);
            stored.SetRestrictions(id, new KeyRestrictions(TimeSpan.FromHours(1)), true);
            // as 034 EsiSession.KeyStoreWrite writes it
            Assert.True(_keys.Write(new CacheItem<KeyCollection>(Upn, "keycache", stored), SecretProtection.CurrentUser));

            using (var server = Server())
            {
                // The 250-character description is checked below to arrive as exactly 200
                // characters between tags, so it is cut to 200.
                Register(server, DEMType.EmailAttachment, new string('x', 250));
                Assert.Equal(new[] { "Register" }, server.Operations);
                Assert.Contains(">" + new string('x', 200) + "<", server.Requests[0]);
                Assert.Contains(_media.ToString(), server.Requests[0]);
            }
            // After a successful register, the key is no longer in the in-memory collection.
            Assert.Null(_keyConfig.KeyCollection.GetKey(id));
        }

        [Fact]
        public void RegisterPackage_NeedsACachedKeyUnlessPlaintext()
        {
            using (var server = Server())
            {
                // An encrypted type with no cached key fails before any request is sent, so the
                // server records no operations.
                var ex = Assert.Throws<InvalidOperationException>(() => Register(server, DEMType.EmailAttachment));
                Assert.Equal("Failed to get key from the cache", ex.Message);
                Assert.Empty(server.Operations);

                // The plaintext type registers without any key in the cache.
                Register(server, DEMType.EmailPlainText);
                Assert.Equal(new[] { "Register" }, server.Operations);
            }
        }

        [Fact]
        public void RegisterPackage_KeepsTheKeyWhenTheServerRefuses()
        {
            var id = new KeyIdentifier(_media);
            // The key is put straight into KeyConfig; because the server answers with a fault,
            // Register throws and the key must still be there.
            _keyConfig.KeyCollection.Add(id, Secret.FromRandomBytes(32), null);
            using (var server = new SoapServer((op, req) => SoapServer.Fault("InternalError", "GeneralFailure")))
                Assert.ThrowsAny<Exception>(() => Register(server, DEMType.EmailAttachment));
            Assert.NotNull(_keyConfig.KeyCollection.GetKey(id));
        }
    }

    public class KeyCollectionTests
    {
        private static Secret Bytes(params byte[] b) => Secret.FromByteArray(b);

        [Fact]
        public void KeyCache_WritesPersistentKeysAndReadsBackTheValidOnes()
        {
            // Three keys: one persistent with media info, one never made persistent, and one
            // persistent whose expiry is a minute in the past.
            Guid kept = Guid.NewGuid(), memoryOnly = Guid.NewGuid(), expired = Guid.NewGuid();
            var keys = new KeyCollection();
            keys.Add(new KeyIdentifier(kept), Bytes(1, 2, 3), new MediaAccessInfo
            {
                Id = new MediaId { MediaGuid = kept }, Description = "doc", Sensitivity = 3, UserInfo = new UserAccountInfo { UserPrincipalName = "bob@x" }
            });
            keys.SetRestrictions(new KeyIdentifier(kept), null, true);
            keys.Add(new KeyIdentifier(memoryOnly), Bytes(4), null);
            keys.Add(new KeyIdentifier(expired), Bytes(5), null);
            keys.SetRestrictions(new KeyIdentifier(expired), new KeyRestrictions(DateTime.UtcNow.AddMinutes(-1)), true);

            var serializer = new XmlSerializer(typeof(KeyCollection));
            var xml = new StringWriter();
            serializer.Serialize(xml, keys);
            // Two CachedKey elements means both persistent keys are written, including the expired
            // one, and the memory-only key is left out.
            Assert.Equal(2, Regex.Matches(xml.ToString(), "<CachedKey").Count);

            // Only one key survives deserialization, so the expired entry is dropped when it is
            // read back.
            var key = Assert.Single((KeyCollection)serializer.Deserialize(new StringReader(xml.ToString())));
            Assert.True(key.IsPersistent);
            var info = key.ToMediaAccessInfo();
            Assert.Equal(kept, info.Id.MediaGuid);
            Assert.Equal(new object[] { "doc", 3, "bob@x" }, new object[] { info.Description, info.Sensitivity, info.UserInfo.UserPrincipalName });
            Assert.Equal(new byte[] { 1, 2, 3 }, info.Key.Copy().Unprotect().ToArray());
        }

        [Fact]
        public void Add_ReplacesTheSameId_GetKeyPurgesExpired_AddRangeRaisesOneChange()
        {
            var keys = new KeyCollection();
            var changes = 0;
            keys.Changed += (s, e) => changes++;
            var id = KeyIdentifier.Create();
            // Adding two keys with AddRange raises Changed once, not once per key.
            keys.AddRange(new[] { new CachedKey(id, Bytes(1)), new CachedKey(KeyIdentifier.Create(), Bytes(2)) });
            Assert.Equal(1, changes);

            // A new KeyIdentifier built from the same ObjectId replaces the entry: the count stays
            // 2 and the key bytes become 3.
            keys.Add(new KeyIdentifier(id.ObjectId), Bytes(3), null);
            Assert.Equal(2, keys.Count);
            Assert.Equal(new byte[] { 3 }, keys.GetKey(id).Key.Copy().Unprotect().ToArray());

            // A restriction of minus one minute makes the key already expired; GetKey returns null
            // and removes it, which leaves one entry.
            keys.SetRestrictions(id, new KeyRestrictions(TimeSpan.FromMinutes(-1)), null);
            Assert.Null(keys.GetKey(id));
            Assert.Single(keys);
        }
    }
}
