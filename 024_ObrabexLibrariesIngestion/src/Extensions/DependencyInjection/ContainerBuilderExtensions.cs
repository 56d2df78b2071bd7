namespace Obrabex.Libraries.Ingestion.Extensions.DependencyInjection
{
    using Autofac;
    using Common.Diagnostics;
    using Diagnostics.Logging;
    using Logging;

    public static class ContainerBuilderExtensions
    {
        /// <summary>
        /// Registers the ingestion trace source. The V2 IIngestionStateHandler is not registered
        /// here: its implementation needs the service connections library.
        /// </summary>
        public static ContainerBuilder AddIngestion(this ContainerBuilder builder)
        {
            builder.Register(b => b.Resolve<ITraceFactory>().Create<IngestEventIds>("Obrabex.Libraries.Ingestion"))
                .As<ITraceSource<IngestEventIds>>()
                .SingleInstance();

            return builder;
        }
    }
}
