/*
 * Registers the package library's implementations with an Autofac container builder, each one as a
 * single shared instance.
 */
using Autofac;
using Obrabex.Libraries.Packages.Attachments;
using Obrabex.Libraries.Packages.Common;
using Obrabex.Libraries.Packages.ExceptionWrappers;
using Obrabex.Libraries.Packages.Interfaces;
using Obrabex.Libraries.Packages.Providers;
using Obrabex.Libraries.Packages.Services;

namespace Obrabex.Libraries.Packages.Extensions.DependencyInjection;

public static class ContainerBuilderExtensions
{
    /// <summary>Registers the package services; the caller provides IRequireMediaAccessInformation and IEsiRegistry.</summary>
    public static ContainerBuilder AddPackages(this ContainerBuilder builder)
    {
        // With SingleInstance, one object per container serves every resolve, so any state these
        // types keep is shared by all their consumers.
        builder.RegisterType<PackageDecrypter>().As<IPackageDecrypter>().SingleInstance();
        builder.RegisterType<PackageExtractor>().As<IPackageExtractor>().SingleInstance();
        builder.RegisterType<ContainerReaderFactory>().As<IContainerReaderFactory>().SingleInstance();
        builder.RegisterType<DocumentViewerConfiguration>().As<IDocumentViewerConfiguration>().SingleInstance();
        builder.RegisterType<RegistryProviderFactory>().As<IRegistryProviderFactory>().SingleInstance();
        builder.RegisterType<PackageStreamReaderFactory>().As<IPackageStreamReaderFactory>().SingleInstance();
        builder.RegisterType<StreamFactory>().As<IStreamFactory>().SingleInstance();
        builder.RegisterType<ContainerWrapper>().As<IContainerWrapper>().SingleInstance();
        // Written as Common.FileAccess because System.IO, which this project uses without a using
        // directive, has its own FileAccess type.
        builder.RegisterType<Common.FileAccess>().As<IFileAccess>().SingleInstance();
        // FileAccess takes IAlternativeDataFileFactory in its constructor, so FileAccess can only
        // resolve while this registration is present.
        builder.RegisterType<AlternativeDataFileFactory>().As<IAlternativeDataFileFactory>().SingleInstance();
        builder.RegisterType<ExceptionWrapperFactory>().As<IExceptionWrapperFactory>().SingleInstance();
        // Returns the same builder so further registrations can be chained.
        return builder;
    }
}
