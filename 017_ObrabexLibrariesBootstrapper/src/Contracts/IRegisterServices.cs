/*
 * Holds a delegate that BootRegister.RegisterServices invokes with its builder.
 */
using System;
using Autofac;

namespace Obrabex.Libraries.Bootstrapper.Contracts;

public interface IRegisterServices
{
    Action<ContainerBuilder> Register { get; set; }
}
