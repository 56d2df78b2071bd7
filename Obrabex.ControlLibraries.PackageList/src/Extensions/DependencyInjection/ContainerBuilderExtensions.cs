using Autofac;
using Obrabex.ControlLibraries.PackageList.Services;

namespace Obrabex.ControlLibraries.PackageList.Extensions.DependencyInjection
{
    public static class ContainerBuilderExtensions
    {
        public static ContainerBuilder AddPackageList(this ContainerBuilder builder)
        {
            // One PackageService is shared by every resolve from this container.
            builder.RegisterType<PackageService>().As<IPackageService>().SingleInstance();
            return builder;
        }
    }
}
