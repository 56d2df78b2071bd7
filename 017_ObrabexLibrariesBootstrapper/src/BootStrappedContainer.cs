/*
 * Wraps a built Autofac container to resolve services by type and views by name, and to subscribe
 * message handlers through the container's IMessenger.
 */
using Autofac;
using Obrabex.Libraries.Bootstrapper.Contracts;
using GalaSoft.MvvmLight.Messaging;

namespace Obrabex.Libraries.Bootstrapper;

public class BootStrappedContainer : IBootStrappedContainer
{
    internal BootStrappedContainer(IContainer container)
    {
        Container = container;
    }

    public IContainer Container { get; private set; }

    public BootStrappedContainer RegisterMessage<T>(object recipient, IMessageHandler<T> handler)
        where T : MessageBase
    {
        // Needs an IMessenger registered beforehand; returning this lets several subscriptions
        // chain.
        Container.Resolve<IMessenger>().Register<T>(recipient, handler.OnMessageRecieved, false);
        return this;
    }

    public IView ViewByName(string nameOfView)
    {
        return Container.ResolveNamed<IView>(nameOfView);
    }

    public T Resolve<T>()
    {
        return Container.Resolve<T>();
    }
}
