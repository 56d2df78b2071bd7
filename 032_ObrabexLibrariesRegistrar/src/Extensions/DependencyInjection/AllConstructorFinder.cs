/*
 * Plugs into Autofac's reflection activator so that types whose constructors are all non-public
 * can still be built. The constructors of each type are looked up once and kept in a process-wide
 * cache.
 */
using System;
using System.Collections.Concurrent;
using System.Reflection;
using Autofac.Core.Activators.Reflection;

namespace Obrabex.Libraries.Registrar.Extensions.DependencyInjection
{
    /// <summary>
    /// Offers Autofac every instance constructor, public or not.
    /// </summary>
    internal sealed class AllConstructorFinder : IConstructorFinder
    {
        private static readonly ConcurrentDictionary<Type, ConstructorInfo[]> Cache = new ConcurrentDictionary<Type, ConstructorInfo[]>();

        public ConstructorInfo[] FindConstructors(Type targetType) =>
            Cache.GetOrAdd(targetType, t => t.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic));
    }
}
