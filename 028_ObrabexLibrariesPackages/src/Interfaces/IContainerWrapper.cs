/*
 * Supplies an IContainer instance through its single Create method.
 */
using Obrabex.Sdx.Container;

namespace Obrabex.Libraries.Packages.Interfaces
{
    public interface IContainerWrapper
    {
        IContainer Create();
    }
}
