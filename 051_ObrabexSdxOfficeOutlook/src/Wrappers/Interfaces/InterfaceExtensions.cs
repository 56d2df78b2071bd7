/*
 * Casts a wrapper or a wrapper abstraction to T with the as operator, returning null when the
 * object is null or is not a T.
 */
using Obrabex.Sdx.Office.Outlook.Send.Abstractions;

namespace Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces
{
    static class InterfaceExtensions
    {
        public static T As<T>(this ISdxWrapper wrapper) where T : class
        {
            return wrapper as T;
        }

        public static T As<T>(this ISdxItemWrapperAbstraction wrapper)
            where T : class
        {
            return wrapper as T;
        }
    }
}
