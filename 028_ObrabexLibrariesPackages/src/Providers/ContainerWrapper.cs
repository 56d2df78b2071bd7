/*
 * Creates containers through the static ContainerFactory behind IContainerWrapper, so consumers
 * depend only on the interface.
 */
using Obrabex.Libraries.Packages.Interfaces;
using Obrabex.Sdx.Container;
namespace Obrabex.Libraries.Packages.Providers
{
    public class ContainerWrapper : IContainerWrapper
    {
        public IContainer Create()
        {
            return ContainerFactory.Create();
        }
    }
}
