/*
 * Registers the library's implementations with Autofac so consumers resolve them by interface. The
 * info provider, file service and directory service are shared single instances. File interactions
 * keeps Autofac's default lifetime.
 */
using Autofac;
using Obrabex.Libraries.FileOperations.Contracts;
using Obrabex.Libraries.FileOperations.Provider;
using Obrabex.Libraries.FileOperations.Services;

namespace Obrabex.Libraries.FileOperations.Extensions.DependencyInjection
{
    public static class ContainerBuilderExtensions
    {
        public static ContainerBuilder AddFileOperations(this ContainerBuilder builder)
        {
            builder.RegisterType<FileOpFileInfoProvider>()
                .As<IFileOpFileInfoProvider>()
                .SingleInstance();
            
            builder.RegisterType<FileService>()
                .As<IFileService>()
                .SingleInstance();
            
            // With no lifetime set, each resolve builds a new instance around the shared file
            // service.
            builder.RegisterType<FileInteractions>()
                .As<IFileInteractions>();

            builder.RegisterType<DirectoryService>()
                .As<IDirectoryService>()
                .SingleInstance();
            
            return builder;
        }
    }
}
