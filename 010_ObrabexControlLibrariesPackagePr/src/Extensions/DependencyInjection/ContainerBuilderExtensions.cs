/*
 * Autofac extension that registers PackagePropertiesService as the one shared
 * IPackagePropertiesService for the container. It returns the builder for chaining, and the
 * service's three constructor dependencies must be registered elsewhere.
 */
using Autofac;
using Obrabex.ControlLibraries.PackageProperties.Services;

namespace Obrabex.ControlLibraries.PackageProperties.Extensions.DependencyInjection
{
    public static class ContainerBuilderExtensions
    {
        public static ContainerBuilder AddPackageProperties(this ContainerBuilder builder)
        {
            builder.RegisterType<PackagePropertiesService>().As<IPackagePropertiesService>().SingleInstance();
            return builder;
        }
    }
}
