using Autofac;

namespace Obrabex.libraries.OutlookDeveloperFramework.Extensions.DependencyInjection
{
    public static class ContainerBuilderExtensions
    {
        /// <summary>Registers this library's services; it has none yet (IActiveWindowNotify is registered by its implementer).</summary>
        public static ContainerBuilder AddOutlookDeveloperFramework(this ContainerBuilder builder)
        {
            return builder;
        }
    }
}
