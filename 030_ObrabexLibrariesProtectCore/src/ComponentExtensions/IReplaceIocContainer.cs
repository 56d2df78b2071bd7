/*
 * Lets an extension found by ExtensionLoader add registrations to an Autofac ContainerBuilder.
 */
using Autofac;

namespace Obrabex.Libraries.ProtectCore.ComponentExtensions
{
    public interface IReplaceIocContainer
    {
        void Build(ContainerBuilder builder);
    }
}
