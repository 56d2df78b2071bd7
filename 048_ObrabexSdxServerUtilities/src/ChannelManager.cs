/*
 * Builds WCF ChannelFactory instances for a contract type from the application's
 * system.serviceModel configuration and hands out channels through ChannelPool wrappers. GetPool
 * parses a pool name. Then, under a lock on s_pools, it either returns the cached pool for that
 * key or creates a factory with CreateChannelFactory, applies an optional tweak and caches a new
 * pool. The CreateNotPooledChannel overloads take the same factory path but never touch the cache.
 * CreateChannelFactory searches client endpoints by contract and name; when it does not hand an
 * endpoint name to WCF, it builds the binding, identity (loadIdentity) and behaviors
 * (createBehavior) itself. CloseAll disposes every cached pool and empties the cache.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.Configuration;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel.Channels;
using System.Reflection;
using Obrabex.Sdx;
using System.ServiceModel.Web;

namespace Obrabex.Sdx.Server.Utilities
{
    /// <summary>
    /// Channel manager which manages the channel pools
    /// </summary>
    public static class ChannelManager
    {
        /// <summary>
        /// Cache of pools keyed by the resolved nameKey from GetPool, holding ChannelPool&lt;T&gt;
        /// of differing T as object; every read and write happens under a lock on this instance. A
        /// given name is not combined with the contract type in its key, so one name must always be
        /// used with the same contract, or the cast on return fails.
        /// </summary>
        private static Dictionary<string, object> s_pools = new Dictionary<string, object>();

        public static ChannelPool<IChannel> GetPool<IChannel>()
         where IChannel : class
        {
            return GetPool<IChannel>(null, (Uri)null, null);
        }

        public static ChannelPool<IChannel> GetPool<IChannel>(string name)
            where IChannel : class
        {
            return GetPool<IChannel>(name, (Uri)null, null);
        }

        public static ChannelPool<IChannel> GetPool<IChannel>(string name, Action<ChannelFactory<IChannel>> factoryTweak)
            where IChannel : class
        {
            return GetPool<IChannel>(name, (Uri)null, factoryTweak);
        }

        /// <summary>
        /// Resolves two keys from name: nameKey picks the cache entry, and poolKey is the endpoint
        /// name handed to CreateChannelFactory. With contract Ns.IFoo, "Orders" gives "Orders" for
        /// both keys. "Orders/fast" gives nameKey "Orders/fast" and poolKey "Orders", so several
        /// cached pools can share one configured endpoint. "/fast" gives nameKey "Ns.IFoo/fast" and
        /// poolKey null, so the endpoint is found by contract search. "a/b/c" throws.
        /// </summary>
        public static ChannelPool<IChannel> GetPool<IChannel>(string name, Uri addressOverride, Action<ChannelFactory<IChannel>> factoryTweak)
            where IChannel : class
        {
            object pool;

            string nameKey, poolKey;

            if (name.IsNullOrEmpty())
            {
                nameKey = typeof(IChannel).FullName;
                poolKey = null;
            }
            else
            {
                nameKey = name;
                string[] split = name.Split('/');

                if (split.Length == 2)
                {
                    poolKey = split[0];
                    // An empty part before the slash means the contract's own endpoint, so the
                    // type name is put in front to keep the key distinct per contract.
                    if (string.IsNullOrEmpty(poolKey))
                        nameKey = typeof(IChannel).FullName + "/" + split[1];
                }
                else if (split.Length == 1)
                {
                    poolKey = name;
                }
                else
                {
                    throw new ArgumentOutOfRangeException("name", "Pool name may only have one / character");
                }
            }

            // Turns the empty poolKey from a "/suffix" name into null; CreateChannelFactory runs
            // its contract search for both null and empty names.
            if (poolKey.IsNullOrEmpty())
                poolKey = null;

            lock (s_pools)
            {
                // Only the first call for a nameKey creates the factory, so an addressOverride or
                // factoryTweak passed by a later call with the same key is ignored and the cached
                // pool is returned as is. Configuration reading and the tweak run inside the lock,
                // so they hold up other GetPool and CloseAll callers.
                if (!s_pools.TryGetValue(nameKey, out pool))
                {
                    ChannelFactory<IChannel> factory = CreateChannelFactory<IChannel>(poolKey, addressOverride, false);
                    if (factoryTweak != null)
                        factoryTweak(factory);
                    // Stored pools are the ones CloseAll later disposes.
                    pool = new ChannelPool<IChannel>(factory, false);
                    s_pools.Add(nameKey, pool);
                }

                return (ChannelPool<IChannel>)pool;
            }
        }

        /// <summary>
        /// Create an instance of a service
        /// </summary>
        /// <param name="name">Name specified in the channel configuration - this should match the "name" parameter of the endpoint</param>
        /// <returns></returns>
        public static PooledChannel<IChannel> CreateChannel<IChannel>(string name)
            where IChannel : class
        {
            // The name goes through GetPool's slash parsing, so "endpoint/suffix" forms work here
            // and share the cached pool for that key.
            return GetPool<IChannel>(name).Create();
        }

        /// <summary>
        /// Creates a channel using the service's configuration (if available)
        /// </summary>
        /// <returns></returns>
        public static PooledChannel<IChannel> CreateChannel<IChannel>()
            where IChannel : class
        {
            return GetPool<IChannel>(null).Create();
        }

        /// <summary>
        /// These overloads all end in the four- or five-argument forms below. Unlike CreateChannel,
        /// they pass name straight to CreateChannelFactory without slash parsing, and they default
        /// forceWildcardSearch to false.
        /// </summary>
        public static PooledChannel<IChannel> CreateNotPooledChannel<IChannel>()
            where IChannel : class
        {
            return CreateNotPooledChannel<IChannel>(null, null);
        }

        public static PooledChannel<IChannel> CreateNotPooledChannel<IChannel>(Action<ChannelFactory<IChannel>> factoryTweak)
            where IChannel : class
        {
            return CreateNotPooledChannel<IChannel>(null, factoryTweak);
        }

        public static PooledChannel<IChannel> CreateNotPooledChannel<IChannel>(string name)
            where IChannel : class
        {
            return CreateNotPooledChannel<IChannel>(name, null);
        }

        public static PooledChannel<IChannel> CreateNotPooledChannel<IChannel>(string name, Action<ChannelFactory<IChannel>> factoryTweak)
            where IChannel : class
        {
            return CreateNotPooledChannel<IChannel>(name, (Uri)null, false, factoryTweak);
        }

        public static PooledChannel<IChannel> CreateNotPooledChannel<IChannel>(string name, Action<ChannelFactory<IChannel>> factoryTweak,
                                                                               PooledChannel<IChannel>.BeforeRequestDelegate beforeRequest)
            where IChannel : class
        {
            return CreateNotPooledChannel<IChannel>(name, (Uri)null, false, factoryTweak, beforeRequest);
        }

        public static PooledChannel<IChannel> CreateNotPooledChannel<IChannel>(string name, Uri addressOverride, Action<ChannelFactory<IChannel>> factoryTweak)
            where IChannel : class
        {
            return CreateNotPooledChannel<IChannel>(name, addressOverride, false, factoryTweak);
        }

        public static PooledChannel<IChannel> CreateNotPooledChannel<IChannel>(string name, Uri addressOverride, Action<ChannelFactory<IChannel>> factoryTweak,
                                                                               PooledChannel<IChannel>.BeforeRequestDelegate beforeRequest)
            where IChannel : class
        {
            return CreateNotPooledChannel<IChannel>(name, addressOverride, false, factoryTweak, beforeRequest);
        }

        public static PooledChannel<IChannel> CreateNotPooledChannel<IChannel>(string name, Uri addressOverride, bool forceWildcardSearch, Action<ChannelFactory<IChannel>> factoryTweak)
            where IChannel : class
        {
            // Builds a fresh factory and a pool of its own on every call, and never stores it in
            // s_pools, so CloseAll does not reach it. With forceWildcardSearch set, a given name
            // is still matched by contract first, falling back to a plain lookup by that name.
            ChannelFactory<IChannel> factory = CreateChannelFactory<IChannel>(name, addressOverride, forceWildcardSearch);
            if (factoryTweak != null)
                factoryTweak(factory);

            return new ChannelPool<IChannel>(factory, true)
                .Create();
        }

        public static PooledChannel<IChannel> CreateNotPooledChannel<IChannel>(string name, Uri addressOverride, bool forceWildcardSearch, Action<ChannelFactory<IChannel>> factoryTweak,
                                                                               PooledChannel<IChannel>.BeforeRequestDelegate beforeRequest)
            where IChannel : class
        {
            // Same as the overload above, except that the channel is created with the
            // beforeRequest callback.
            ChannelFactory<IChannel> factory = CreateChannelFactory<IChannel>(name, addressOverride, forceWildcardSearch);
            if (factoryTweak != null)
                factoryTweak(factory);

            return new ChannelPool<IChannel>(factory, true)
                .Create(beforeRequest);
        }

        /// <summary>
        /// Search order when name is empty or forceWildcardSearch is set: (1) the first named
        /// endpoint whose contract equals T's full name and whose name equals any name given, by name;
        /// (2) an endpoint with that exact contract built from its binding element; (3) one whose
        /// contract matches as a wildcard pattern. If none match, it falls through to WCF's own
        /// lookup by name.
        /// </summary>
        public static ChannelFactory<IChannel> CreateChannelFactory<IChannel>(string name = null, Uri addressOverride = null, bool forceWildcardSearch = false)
        {
            // With a name and no forced search, this whole block is skipped, and the endpoint is
            // resolved by name in the constructor call at the end of the method.
            if (string.IsNullOrEmpty(name) || forceWildcardSearch)
            {
                // A missing client section skips the search entirely; a missing behaviors section
                // only matters once a matched endpoint names a behavior configuration.
                ClientSection clientSection = ConfigurationManager.GetSection("system.serviceModel/client") as ClientSection;
                BehaviorsSection behaviorsSection = ConfigurationManager.GetSection("system.serviceModel/behaviors") as BehaviorsSection;
                if (clientSection != null)
                {
                    // The first pass lets WCF load the endpoint by its configured name, so its
                    // binding, behaviors and identity come from configuration. With
                    // addressOverride, only the address changes, and the identity is read again
                    // through loadIdentity.
                    string contract = typeof(IChannel).FullName;
                    // When a name is given, this pass only takes the exact-contract endpoint with
                    // that name.
                    foreach (ChannelEndpointElement ee in clientSection.Endpoints)
                        if (contract == ee.Contract && !ee.Name.IsNullOrEmpty() && (string.IsNullOrEmpty(name) || name == ee.Name))
                            return addressOverride == null ?
                                       new ChannelFactory<IChannel>(ee.Name) :
                                       new ChannelFactory<IChannel>(ee.Name, new EndpointAddress(addressOverride, loadIdentity(ee.Identity)));

                    // The second pass runs twice: looseMatch 0 needs an exact contract and
                    // looseMatch 1 accepts a wildcard pattern, so an exact match anywhere in the
                    // list wins over any pattern match. Unlike the first pass, unnamed endpoints
                    // qualify when no name is given.
                    for (int looseMatch = 0; looseMatch < 2; looseMatch++)
                    {
                        foreach (ChannelEndpointElement ee in clientSection.Endpoints)
                        {
                            if (string.IsNullOrEmpty(name) || name == ee.Name)
                            {
                                if (((looseMatch == 0) && (contract == ee.Contract)) ||
                                    ((looseMatch == 1) && Wildcard.IsMatch(contract, ee.Contract)))
                                {
                                    Binding binding = null;
                                    // The binding is built from its element name and the named
                                    // bindingConfiguration. An endpoint whose binding is not in
                                    // this list leaves binding null and is skipped, and the search
                                    // goes on with the next endpoint.
                                    switch (ee.Binding)
                                    {
                                        case "customBinding":
                                            binding = new CustomBinding(ee.BindingConfiguration);
                                            break;

                                        case "basicHttpBinding":
                                            binding = new BasicHttpBinding(ee.BindingConfiguration);
                                            break;

                                        case "wsHttpBinding":
                                            binding = new WSHttpBinding(ee.BindingConfiguration);
                                            break;

                                        case "ws2007HttpBinding":
                                            binding = new WS2007HttpBinding(ee.BindingConfiguration);
                                            break;

                                        case "wsDualHttpBinding":
                                            binding = new WSDualHttpBinding(ee.BindingConfiguration);
                                            break;

                                        case "wsFederationHttpBinding":
                                            binding = new WSFederationHttpBinding(ee.BindingConfiguration);
                                            break;

                                        case "ws2007FederationHttpBinding":
                                            binding = new WS2007FederationHttpBinding(ee.BindingConfiguration);
                                            break;

                                        case "netTcpBinding":
                                            binding = new NetTcpBinding(ee.BindingConfiguration);
                                            break;

                                        case "netNamedPipeBinding":
                                            binding = new NetNamedPipeBinding(ee.BindingConfiguration);
                                            break;

                                        case "netMsmqBinding":
                                            binding = new NetMsmqBinding(ee.BindingConfiguration);
                                            break;

                                        case "msmqIntegrationBinding":
                                            binding = new System.ServiceModel.MsmqIntegration.MsmqIntegrationBinding(ee.BindingConfiguration);
                                            break;

                                        case "webHttpBinding":
                                            binding = new WebHttpBinding(ee.BindingConfiguration);
                                            break;
                                    }

                                    if (binding != null)
                                    {
                                        // The configured address is used unless addressOverride is
                                        // given; the identity always comes from the endpoint's
                                        // configuration.
                                        ChannelFactory<IChannel> factory = new ChannelFactory<IChannel>(binding,
                                                                                                        new EndpointAddress(addressOverride == null ? ee.Address : addressOverride,
                                                                                                                            loadIdentity(ee.Identity)));
                                        // A factory built from a binding and an address gets no
                                        // configured behaviors from WCF, so each element of the
                                        // named endpoint behavior is instantiated through
                                        // createBehavior and added here.
                                        if (!string.IsNullOrEmpty(ee.BehaviorConfiguration))
                                        {
                                            if (behaviorsSection == null)
                                                throw new InvalidOperationException("Behaviour configuration " + ee.BehaviorConfiguration + " not found");

                                            foreach (BehaviorExtensionElement element in behaviorsSection.EndpointBehaviors[ee.BehaviorConfiguration])
                                                factory.Endpoint.Behaviors.Add((IEndpointBehavior)createBehavior(element));
                                        }

                                        return factory;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // This is the fallback when no endpoint matched or no search ran. Here addressOverride
            // gets an address with no identity, unlike on the search paths.
            return addressOverride == null ?
                       new ChannelFactory<IChannel>(name) :
                       new ChannelFactory<IChannel>(name, new EndpointAddress(addressOverride));
        }

        /// <summary>
        /// Returns the first identity kind that is set, checked in the order DNS, RSA, UPN, SPN,
        /// encoded certificate, certificate reference. When none is set it returns null, and the
        /// EndpointAddress then carries no explicit identity.
        /// </summary>
        private static EndpointIdentity loadIdentity(IdentityElement element)
        {
            if (!string.IsNullOrEmpty(element.Dns.Value))
                return EndpointIdentity.CreateDnsIdentity(element.Dns.Value);
            if (!string.IsNullOrEmpty(element.Rsa.Value))
                return EndpointIdentity.CreateRsaIdentity(element.Rsa.Value);
            if (!string.IsNullOrEmpty(element.UserPrincipalName.Value))
                return EndpointIdentity.CreateUpnIdentity(element.UserPrincipalName.Value);
            if (!string.IsNullOrEmpty(element.ServicePrincipalName.Value))
                return EndpointIdentity.CreateSpnIdentity(element.ServicePrincipalName.Value);
            if (!string.IsNullOrEmpty(element.Certificate.EncodedValue))
            {
                var certs = new X509Certificate2Collection();
                // The encoded value is Base64. The first certificate decoded becomes the identity
                // and the rest are passed as supporting certificates, so three decoded
                // certificates give one identity certificate plus two supporting ones.
                certs.Import(System.Convert.FromBase64String(element.Certificate.EncodedValue));
                if (certs.Count == 0)
                    throw new InvalidOperationException("Cannot load certificate identity");
                X509Certificate2 cert = certs[0];
                certs.RemoveAt(0);
                return EndpointIdentity.CreateX509CertificateIdentity(cert, certs);
            }
            if (!string.IsNullOrEmpty(element.CertificateReference.FindValue))
            {
                var store = new X509Store(element.CertificateReference.StoreName, element.CertificateReference.StoreLocation);
                X509Certificate2Collection certificates = null;
                try
                {
                    store.Open(OpenFlags.ReadOnly);
                    // The search runs on a copy of the store's collection with validOnly false, so
                    // certificates that would fail validation are still found; only the first
                    // match is used.
                    certificates = new X509Certificate2Collection(store.Certificates).Find(element.CertificateReference.X509FindType, element.CertificateReference.FindValue, false);
                    if (certificates.Count == 0)
                        throw new InvalidOperationException("Failed to load certificate reference");
                    // A separate certificate object is made here because the finally block resets
                    // every certificate in the search results before the method returns.
                    X509Certificate2 cert = new X509Certificate2(certificates[0]);
                    if (element.CertificateReference.IsChainIncluded)
                    {
                        using (var chain = new X509Chain())
                        {
                            // Revocation is not checked while building the chain. Chain element 0
                            // is the certificate itself, so supporting certificates start at index
                            // 1; if the chain cannot be built, the certificate is returned alone.
                            chain.ChainPolicy = new X509ChainPolicy { RevocationMode = X509RevocationMode.NoCheck };
                            if (chain.Build(cert))
                            {
                                var certs = new X509Certificate2Collection();
                                for (int i = 1; i < chain.ChainElements.Count; i++)
                                    certs.Add(chain.ChainElements[i].Certificate);
                                return EndpointIdentity.CreateX509CertificateIdentity(cert, certs);
                            }
                        }
                    }
                    return EndpointIdentity.CreateX509CertificateIdentity(cert);
                }
                finally
                {
                    // Runs on both return and throw; certificates is still null if Open or Find
                    // threw, and only then is the reset loop skipped.
                    if (certificates != null)
                    {
                        var enumerator = certificates.GetEnumerator();
                        while (enumerator.MoveNext()) { enumerator.Current.Reset(); }
                    }
                    store.Close();
                }
            }
            return null;
        }

        private static object createBehavior(this BehaviorExtensionElement element)
        {
            // CreateBehavior is not public on BehaviorExtensionElement, so it is looked up by
            // reflection on the element's runtime type and invoked with no arguments; the caller
            // casts the result to IEndpointBehavior.
            MethodInfo createMethod = element.GetType().GetMethod("CreateBehavior", BindingFlags.Instance | BindingFlags.NonPublic);
            return createMethod.Invoke(element, new object[0]);
        }

        #region Disposal

        /// <summary>
        /// Close all pools
        /// </summary>
        public static void CloseAll()
        {
            // Disposes each cached pool and empties the cache under the same lock GetPool uses, so
            // a later GetPool call builds a fresh factory and pool for every key.
            lock (s_pools)
            {
                foreach (object pool in s_pools.Values)
                    ((IDisposable)pool).Dispose();
                s_pools.Clear();
            }
        }

        #endregion
    }
}
