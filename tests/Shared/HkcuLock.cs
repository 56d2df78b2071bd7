using System;
using System.IO;
using System.Threading;

/// <summary>
/// Mono keeps HKCU in one file store per user, which the test projects of 021 and 032 both write while
/// dotnet test runs them side by side: each holds this cross-process lock (an exclusively created file).
/// </summary>
internal sealed class HkcuLock : IDisposable
{
    private static readonly string LockFile = Path.Combine(Path.GetTempPath(), "obrabex-hkcu.lock");

    public HkcuLock()
    {
        for (var waited = 0; ; waited += 50)
        {
            try
            {
                new FileStream(LockFile, FileMode.CreateNew, FileAccess.Write).Dispose();
                return;
            }
            catch (IOException) when (waited < 60000)
            {
                Thread.Sleep(50);
            }
            catch (IOException)
            {
                File.Delete(LockFile); // left behind by a killed run
                waited = 0;
            }
        }
    }

    public void Dispose() => File.Delete(LockFile);
}
