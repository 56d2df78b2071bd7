/*
 * Holds a delegate that BootRegister.RegisterViewModels invokes with its builder.
 */
using System;
using Autofac;

namespace Obrabex.Libraries.Bootstrapper.Contracts;

public interface IRegisterViewModels
{
    Action<ContainerBuilder> Register { get; set; }
}
