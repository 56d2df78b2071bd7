/*
 * Contract for the built container: raw Autofac access, message subscription, named view lookup
 * and typed resolution.
 */
using Autofac;
using GalaSoft.MvvmLight.Messaging;

namespace Obrabex.Libraries.Bootstrapper.Contracts;

public interface IBootStrappedContainer
{
    IContainer Container { get; }

    BootStrappedContainer RegisterMessage<T>(object recipient, IMessageHandler<T> handler)
        where T : MessageBase;

    IView ViewByName(string nameOfView);

    T Resolve<T>();
}
