/*
 * Adds the preview engine and view-model configurator to an Autofac builder and returns the same
 * builder for chaining.
 */
using Autofac;
using Obrabex.ControlLibraries.PreviewPane.Interfaces;
using Obrabex.ControlLibraries.PreviewPane.PackageProcessor;

namespace Obrabex.ControlLibraries.PreviewPane.Extensions.DependencyInjection
{
    public static class ContainerBuilderExtensions
    {
        /// <summary>Registers the preview engine; the host provides the package services and session requirements.</summary>
        public static ContainerBuilder AddPreviewPane(this ContainerBuilder builder)
        {
            // SingleInstance: every resolve shares one engine.
            builder.RegisterType<ProcessEngine>().As<IProcessEngine>().SingleInstance();
            // Autofac's default lifetime gives each resolve a new configurator.
            builder.RegisterType<PreviewViewModelConfigurator>().As<IPreviewViewModelConfigurator>();
            return builder;
        }
    }
}
