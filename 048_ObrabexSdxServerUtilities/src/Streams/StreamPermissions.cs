/*
 * A flag set of stream permissions; All combines Read, Write and Seek into 7.
 */
using System;

namespace Obrabex.Sdx.Server.Utilities.Streams
{
    [Flags]
    public enum StreamPermissions
    {
        None = 0,
        Read = 1,
        Write = 2,
        Seek = 4,
        All = Read | Write | Seek,
    }
}
