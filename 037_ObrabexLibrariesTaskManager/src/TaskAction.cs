/*
 * Bit flags that can be combined, e.g. Retry | Raise is 0x5.
 */
using System;

namespace Obrabex.Libraries.TaskManager
{
    [Flags]
    public enum TaskAction
    {
        None    = 0x0,
        Retry   = 0x1,
        Signout = 0x2,
        Raise   = 0x4,
        RetryImmediately = 0x8,
        RequestReauthentication = 0x10
    }
}
