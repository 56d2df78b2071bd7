/*
 * Adds Autofac activation middleware that wraps a new instance in a Castle interface proxy when
 * its class carries [Intercept] attributes. One shared ProxyGenerator is used, so generated proxy
 * types are reused.
 */
using System.Linq;
using System.Reflection;
using Autofac;
using Autofac.Builder;
using Autofac.Core;
using Autofac.Core.Resolving.Pipeline;
using Autofac.Extras.DynamicProxy;
using Castle.DynamicProxy;

namespace Obrabex.Libraries.ServiceConnections.Extensions
{
    internal static class RegistrationBuilderExtensions
    {
        private static readonly ProxyGenerator Generator = new ProxyGenerator();

        /// <summary>Wraps each activated instance in an interface proxy running the interceptors named by its [Intercept] attributes.</summary>
        public static IRegistrationBuilder<TLimit, TActivatorData, TStyle> EnableInterfaceInterceptors2<TLimit, TActivatorData, TStyle>(
            this IRegistrationBuilder<TLimit, TActivatorData, TStyle> registration)
        {
            registration.ConfigurePipeline(p => p.Use(PipelinePhase.Activation, MiddlewareInsertionMode.StartOfPhase, (ctxt, next) =>
            {
                // Everything after this runs once activation is done, so the real instance exists
                // before it is wrapped.
                next(ctxt);
                var interfaces = ctxt.Registration.Services.OfType<IServiceWithType>().Select(s => s.ServiceType).Where(t => t.IsInterface).Distinct().ToArray();
                var interceptors = ctxt.Instance.GetType().GetCustomAttributes<InterceptAttribute>(true)
                    .Select(a => ctxt.ResolveNamed<IInterceptor>(a.InterceptorServiceName)).ToArray();
                // With no interface service or no interceptor, the instance is left unwrapped.
                if (interfaces.Length > 0 && interceptors.Length > 0)
                {
                    // The first interface is the proxy's main type and the rest are added to it,
                    // so the proxy answers to every interface the registration exposes.
                    ctxt.Instance = Generator.CreateInterfaceProxyWithTarget(interfaces[0], interfaces.Skip(1).ToArray(), ctxt.Instance, interceptors);
                }
            }));
            return registration;
        }
    }
}
