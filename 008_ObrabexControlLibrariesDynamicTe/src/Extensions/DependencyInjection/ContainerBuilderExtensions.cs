/*
 * Registers the folder finder, file loader and file reader as single shared instances. It also
 * registers a FileReaderCache as IStartable, so Autofac calls its Start when the container is
 * built. That resolves the reader, loads the language files and publishes the reader into
 * FileReaderCache's static property.
 */
using Autofac;
using Autofac.Core;
using Obrabex.ControlLibraries.DynamicTextControl.Contract;

namespace Obrabex.ControlLibraries.DynamicTextControl.Extensions.DependencyInjection
{
    public static class ContainerBuilderExtensions
    {
        public static ContainerBuilder AddDynamicTextControl(this ContainerBuilder builder)
        {
            builder.RegisterType<FolderFinderFactory>()
                .As<IFolderFinderFactory>()
                .SingleInstance();

            builder.RegisterType<ObrabexFileLoader>()
                .As<IFileLoader>()
                .SingleInstance();
            builder.RegisterType<ObrabexFileReader>()
                .As<IObrabexFileReader>()
                .SingleInstance();
            
            builder.Register(c => new FileReaderCache(c.Resolve<IObrabexFileReader>()))
                .As<IStartable>()
                .SingleInstance();

            return builder;
        }
    }
}
