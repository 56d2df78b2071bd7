using System;
using System.IO;
using System.Threading;

/// <summary>
/// A lock across the test processes that dotnet test runs side by side, for what they share on this machine: a
/// byte-range lock on a file in the temp folder, which the system lets go when its process ends, however it ends.
/// </summary>
internal class CrossProcessLock : IDisposable
{
    private readonly FileStream _file;

    public CrossProcessLock(string name)
    {
        _file = new FileStream(Path.Combine(Path.GetTempPath(), name + ".lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete);
        for (var waited = 0; ; waited += 50)
        {
            try
            {
                _file.Lock(0, 1);
                return;
            }
            catch (IOException) when (waited < 600000)
            {
                Thread.Sleep(50);
            }
        }
    }

    public void Dispose()
    {
        _file.Unlock(0, 1);
        _file.Dispose();
    }
}

/// <summary>Mono keeps HKCU in one file store per user, which several test projects write.</summary>
internal sealed class HkcuLock : CrossProcessLock
{
    public HkcuLock() : base("obrabex-hkcu")
    {
    }
}
