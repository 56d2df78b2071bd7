using Autofac;

namespace Obrabex.Libraries.Bootstrapper
{
    /// <summary>
    /// Implementations add their own registrations to a shared Autofac builder.
    /// </summary>
    public interface IObrabexDiscoverable
    {
        /// <summary>
        /// Register with the specified builder.
        /// </summary>
        /// <param name="builder">Builder.</param>
        void Register(ContainerBuilder builder);
    }
}
