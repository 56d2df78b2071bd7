/*
 * Base wrapper contract: a Guid identity plus the underlying item object; disposable.
 */
using System;

namespace Obrabex.Sdx.Office.Outlook.Wrappers
{
    internal interface ISdxWrapper : IDisposable
    {
        Guid Id { get; }

        object Item { get; }
    }
}
