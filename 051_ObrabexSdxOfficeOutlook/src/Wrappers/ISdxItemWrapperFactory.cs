/*
 * GetWrapperFor maps an arbitrary object item to an ISdxWrapper.
 */
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;

namespace Obrabex.Sdx.Office.Outlook.Wrappers
{
    internal interface ISdxItemWrapperFactory
    {
        ISdxWrapper GetWrapperFor(object item);
    }
}
