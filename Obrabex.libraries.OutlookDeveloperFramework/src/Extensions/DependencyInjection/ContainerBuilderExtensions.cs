/*
 * Adds this library's Autofac registrations to a caller's container builder and returns the same
 * builder so calls can chain.
 */
using Autofac;

namespace Obrabex.libraries.OutlookDeveloperFramework.Extensions.DependencyInjection
{
    public static class ContainerBuilderExtensions
    {
        /// <summary>Registers this library's services (IActiveWindowNotify is registered by its implementer).</summary>
        public static ContainerBuilder AddOutlookDeveloperFramework(this ContainerBuilder builder)
        {
            // SingleInstance: one shared reader serves every resolve of IMailProperties.
            builder.RegisterType<OutlookExtenders.MailPropertiesReader>().As<OutlookExtenders.IMailProperties>().SingleInstance();
            return builder;
        }
    }
}
