/*
 * Collects Autofac registrations through chained calls that each add to one shared
 * ContainerBuilder and return the same instance. Build then turns them into an
 * IBootStrappedContainer. Registrations come from view types found by reflection, from
 * caller-supplied delegates, and from IObrabexDiscoverable types in assemblies matched by file
 * pattern.
 */
using System;
using System.Linq;
using System.Reflection;
using Autofac;
using Obrabex.Libraries.Bootstrapper.Contracts;

namespace Obrabex.Libraries.Bootstrapper;

public class BootRegister
{
    private readonly ContainerBuilder _builder;

    private BootRegister(ContainerBuilder builder)
    {
        _builder = builder;
    }

    public static BootRegister Create()
    {
        return new BootRegister(new ContainerBuilder());
    }

    /// <summary>
    /// Picks types that implement IView and whose name ends in "View", keyed by the simple type
    /// name, so class MainView is later found by ViewByName("MainView").
    /// </summary>
    public BootRegister RegisterViews(Assembly forAssembly)
    {
        foreach (var type in forAssembly.GetTypes())
            if (type.GetInterfaces().Contains(typeof(IView))
                && type.Name.EndsWith("View", StringComparison.Ordinal))
                _builder.RegisterType(type).Named<IView>(type.Name);

        return this;
    }

    public BootRegister RegisterServices(IRegisterServices serviceRegister)
    {
        serviceRegister.Register(_builder);
        return this;
    }

    public BootRegister RegisterBootstrappedControls()
    {
        DependencyLoader.ScanAssemblies(_builder, "Obrabex.ControlLibraries.*.dll");
        return this;
    }
    public BootRegister RegisterBootstrappedLibraries()
    {
        DependencyLoader.ScanAssemblies(_builder, "Obrabex.Libraries.*.dll");
        return this;
    }

    public BootRegister RegisterBootstrappedSpecific(string assemblyName)
    {
        DependencyLoader.ScanAssemblies(_builder, assemblyName);
        return this;
    }

    public BootRegister RegisterViewModels(IRegisterViewModels serviceRegister)
    {
        serviceRegister.Register(_builder);
        return this;
    }

    /// <summary>
    /// Autofac allows a ContainerBuilder to be built only once, so call this after every Register
    /// step.
    /// </summary>
    public IBootStrappedContainer Build()
    {
        return new BootStrappedContainer(_builder.Build());
    }
}
