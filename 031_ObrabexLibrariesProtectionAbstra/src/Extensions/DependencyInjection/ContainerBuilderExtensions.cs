/*
 * Registers ContainerCreator as IContainerCreator and FileSystemInfoProvider as IInfoProvider with
 * Autofac, one shared instance each, and returns the builder so calls can chain.
 */
using Autofac;
using Obrabex.Libraries.ProtectionAbstraction.Containers;
using Obrabex.Sdx.Container;
using Obrabex.Sdx.PackageProcessor;

namespace Obrabex.Libraries.ProtectionAbstraction.Extensions.DependencyInjection
{
    public static class ContainerBuilderExtensions
    {
        public static ContainerBuilder AddProtectionAbstraction(this ContainerBuilder builder)
        {
            builder.RegisterType<ContainerCreator>()
                .As<IContainerCreator>()
                .SingleInstance();

            // ContainerCreator's constructor takes an IInfoProvider, which this registration
            // supplies.
            builder.RegisterType<FileSystemInfoProvider>()
                .As<IInfoProvider>()
                .SingleInstance();

            return builder;
        }
    }
}
