/*
 * Registers the authentication services, cookie handling and trace source with an Autofac
 * ContainerBuilder and returns the same builder. Registrations marked SingleInstance share one
 * object per container, while the rest get a new instance on each resolve. Because
 * RegisterDeviceCookie is registered as IStartable, Autofac calls its Start when the container is
 * built, so the cookie and device-id services are resolved at that moment.
 */
using Autofac;
using Obrabex.Common.Diagnostics;
using Obrabex.ControlLibraries.Authentication.ErrorCodes;
using Obrabex.ControlLibraries.Authentication.Services;
using Obrabex.ControlLibraries.Authentication.Services.Providers;
using Obrabex.ControlLibraries.Authentication.Cookies;
using Obrabex.ControlLibraries.Authentication.Contracts;
using Obrabex.libraries.OutlookDeveloperFramework.Contracts;
using Obrabex.Libraries.MachineEnvironments;
using Obrabex.Libraries.Diagnostics;
using Obrabex.Libraries.Diagnostics.Logging;
using Obrabex.ControlLibraries.Authentication.Services.Token;
using Obrabex.ControlLibraries.Authentication.DataContracts;
using Obrabex.Libraries.Registrar.Contract;

namespace Obrabex.ControlLibraries.Authentication.Extensions.DependencyInjection
{
    public static class ContainerBuilderExtensions
    {
        /// <summary>
        /// Registers dependency inject container
        /// </summary>
        public static ContainerBuilder AddAuthentication(this ContainerBuilder builder)
        {
            // Registrations and Resolve instances
            builder.RegisterType<SsoFactory>().As<ISsoFactory>().SingleInstance();
            builder.RegisterType<AuthenticationService>().As<IAuthenticationService>().SingleInstance();
            builder.RegisterType<PersistentRefreshTokenFactory>().As<IPersistentRefreshTokenFactory>().SingleInstance();
            builder.RegisterType<ActiveWindowNotify>().As<IActiveWindowNotify>().SingleInstance();
            builder.RegisterType<TokenStore>().As<ITokenStore>().SingleInstance();
            builder.RegisterType<ProcessAdapter>().As<IProcessAdapter>().SingleInstance();
            // A lambda resolves each of the seven constructor arguments explicitly, and since the
            // result is a singleton it keeps whichever IConfigurationResult instance, here a
            // per-resolve AutoLoginConfiguration, exists at its first creation.
            builder.Register(b =>
            {
                return new LoginEntry(b.Resolve<IServiceConnectionFactory>(), b.Resolve<IEsiServerConfiguration>(),
                    b.Resolve<ISsoFactory>(), b.Resolve<IPersistentRefreshTokenFactory>(), b.Resolve<ITraceSource<TraceCodes>>(),
                    b.Resolve<IActiveWindowNotify>(), b.Resolve<IConfigurationResult>());
            }).As<ILoginEntry>().SingleInstance();
            // No lifetime is given, so these three default to a new instance per resolve.
            builder.RegisterType<TokenManagement>().As<ITokenManagement>();
            builder.RegisterType<AutoLoginConfiguration>().As<IConfigurationResult>();
            builder.RegisterType<PostLoginEntry>().As<IPostLoginEntry>();

            // Cookie handling
            builder.RegisterType<CookieRegistrar>().As<ICookieRegistrar>();
            builder.RegisterType<CookieFileWriter>().As<ICookieFileWriter>();
            builder.RegisterType<CookieServerProfile>().As<ICookieServerProfile>();
            builder.RegisterType<DeviceIdProvider>().As<IDeviceIdProvider>();
            builder.RegisterType<AutoLoginEntry>().As<IAutoLoginEntry>();

            // The lambda ignores its parameter list p and resolves the four cookie services
            // itself.
            builder.Register((c, p) => new RegisterDeviceCookie(c.Resolve<ICookieFileWriter>(), c.Resolve<ICookieRegistrar>(),
                c.Resolve<ICookieServerProfile>(), c.Resolve<IDeviceIdProvider>())).As<IStartable>().SingleInstance();

            // One trace source per container, created by ITraceFactory under the same source name
            // AuthenticationLogger reports.
            builder.Register(b =>
            {
                var traceFactory = b.Resolve<ITraceFactory>();
                return traceFactory.Create<TraceCodes>("Obrabex.ControlLibraries.Authentication");
            }).As<ITraceSource<TraceCodes>>().SingleInstance();

            // Returning the builder lets further registration calls chain on it.
            return builder;
        }
    }
}
