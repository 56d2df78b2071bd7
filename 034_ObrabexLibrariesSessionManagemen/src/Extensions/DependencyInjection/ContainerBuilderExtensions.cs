/*
 * Registers session-management analytics, the invoked-checks provider and a requirement assertion
 * typed on session-management error and trace codes with Autofac. Each is registered under every
 * interface it implements, with one instance shared per lifetime scope.
 */
using Autofac;
using Obrabex.Libraries.SessionManagement.Analytics;
using Obrabex.Libraries.SessionManagement.ErrorCodes;
using Obrabex.Libraries.SessionManagement.Requires;

namespace Obrabex.Libraries.SessionManagement.Extensions.DependencyInjection
{
    /// <summary>
    /// Session management ContainerBuilder extension methods
    /// </summary>
    public static class ContainerBuilderExtensions
    {
        /// <summary>
        /// Register session management dependencies with the container builder
        /// </summary>
        /// <param name="builder"></param>
        public static void AddSessionManagement(this ContainerBuilder builder)
        {
            builder.RegisterType<SessionManagementAnalytic>()
                .AsImplementedInterfaces()
                .InstancePerLifetimeScope();

            builder.RegisterType<SessionManagementInvokedChecksProvider>()
                .AsImplementedInterfaces()
                .InstancePerLifetimeScope();

            builder.RegisterType<RequirementAssertion<SessionManagementErrorCodes, SessionManagementTraceCodes>>()
                .AsImplementedInterfaces()
                .InstancePerLifetimeScope();
        }
    }
}
