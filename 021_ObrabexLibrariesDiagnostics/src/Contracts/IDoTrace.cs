/*
 * Contract the assembly scanner instantiates reflectively, invoking Register with OfType as type
 * argument.
 */
namespace Obrabex.Libraries.Diagnostics.Contracts;

using Autofac;

public interface IDoTrace
{
    // ReSharper disable once UnusedMemberInSuper.Global
    void Register<T>(ContainerBuilder containerBuilder) where T : struct;

    Type OfType { get; }

    string SourceName { get; }
}
