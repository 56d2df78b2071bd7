/*
 * Registers the health centre services with an Autofac container: diagnostic report and zip
 * generation, log providers, registry access and resiliency key checks. AddHealthCentre is the one
 * public entry point and calls the three private groups in turn; each returns the same builder so
 * the calls chain. No lifetime is set anywhere, so Autofac's default of a new instance per resolve
 * applies.
 */
using System.Reflection;
using Autofac;
using Obrabex.Libraries.HealthCentre.Diagnostics;
using Obrabex.Libraries.HealthCentre.Diagnostics.Internals;
using Obrabex.Libraries.HealthCentre.Diagnostics.Internals.DiagnosticInformationProviders;
using Obrabex.Libraries.HealthCentre.Diagnostics.Internals.LogProviders;
using Obrabex.Libraries.HealthCentre.Diagnostics.Internals.ReportGenerators;
using Obrabex.Libraries.HealthCentre.Registry;
using Obrabex.Libraries.HealthCentre.Registry.Internals;
using Obrabex.Libraries.HealthCentre.ResiliencyKeys;
using Obrabex.Libraries.HealthCentre.ResiliencyKeys.Internals;

namespace Obrabex.Libraries.HealthCentre.Extensions.DependencyInjection
{
    public static class ContainerBuilderExtensions
    {
        public static ContainerBuilder AddHealthCentre(this ContainerBuilder builder) =>
            builder
                .AddDiagnostics()
                .AddRegistry()
                .AddResiliencyKeys();

        private static ContainerBuilder AddDiagnostics(this ContainerBuilder builder)
        {
            builder.RegisterType<DiagnosticReportGenerator>()

                .As<IDiagnosticReportGenerator>();

            builder.RegisterType<DiagnosticReportDataProvider>()

                .As<IDiagnosticReportProvider>();

            builder.RegisterType<JsonDiagnosticReportWriter>()

                .As<IDiagnosticReportWriter>();

            // Scans this assembly and registers each class that implements a closed form of
            // IDiagnosticInformationProvider<T> under that closed interface, so a new provider
            // class is picked up without editing this method.
            builder
                .RegisterAssemblyTypes(typeof(ContainerBuilderExtensions).Assembly)
                .AsClosedTypesOf(typeof(IDiagnosticInformationProvider<>));

            // All section writers share one service type, so they can be resolved together as a
            // collection; resolving a single IJsonDiagnosticSectionWriter would yield only the
            // last one registered.
            builder
                .RegisterAssemblyTypes(typeof(ContainerBuilderExtensions).Assembly)
                .AssignableTo<IJsonDiagnosticSectionWriter>()

                .As<IJsonDiagnosticSectionWriter>();

            builder.RegisterType<DiagnosticZipGenerator>()

                .As<IDiagnosticZipGenerator>();

            builder.RegisterType<DiagnosticZipDataProvider>()

                .As<IDiagnosticZipDataProvider>();

            builder.RegisterType<DiagnosticZipWriter>()

                .As<IDiagnosticZipWriter>();

            builder.RegisterType<DiagnosticLogProvider>()

                .As<IDiagnosticLogProvider>();

            // Same scan as above, for ILogProvider, so every log provider class in this assembly
            // is registered under that interface.
            builder
                .RegisterAssemblyTypes(typeof(ContainerBuilderExtensions).Assembly)
                .AssignableTo<ILogProvider>()

                .As<ILogProvider>();

            return builder;
        }

        private static ContainerBuilder AddRegistry(this ContainerBuilder builder)
        {
            builder.RegisterType<RegKeyProvider>()

                .As<IRegKeyProvider>();

            return builder;
        }

        private static ContainerBuilder AddResiliencyKeys(this ContainerBuilder builder)
        {
            builder.RegisterType<ResiliencyKeyFactory>()

                .As<IResiliencyKeyFactory>();

            builder.RegisterType<ResiliencyKeysProvider>()

                .As<IResiliencyKeysProvider>();

            builder.RegisterType<ResiliencyKeysChecker>()

                .As<IResiliencyKeysChecker>();

            return builder;
        }
    }
}
