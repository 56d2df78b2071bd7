using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

/// <summary>
/// A lock across the test processes that dotnet test runs side by side, for what they share on this machine:
/// an exclusively created file in the temp folder holding the owner's process id. A file left by a process
/// that has gone is taken over.
/// </summary>
internal class CrossProcessLock : IDisposable
{
    private readonly string _file;

    public CrossProcessLock(string name)
    {
        _file = Path.Combine(Path.GetTempPath(), name + ".lock");
        for (var waited = 0; ; waited += 50)
        {
            try
            {
                using (var writer = new StreamWriter(new FileStream(_file, FileMode.CreateNew, FileAccess.Write)))
                    writer.Write(Process.GetCurrentProcess().Id);
                return;
            }
            catch (IOException) when (waited < 600000)
            {
                if (OwnerIsGone()) File.Delete(_file);
                else Thread.Sleep(50);
            }
        }
    }

    private bool OwnerIsGone()
    {
        try
        {
            Process.GetProcessById(int.Parse(File.ReadAllText(_file))).Dispose();
            return false;
        }
        catch (ArgumentException)
        {
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public void Dispose() => File.Delete(_file);
}

/// <summary>Mono keeps HKCU in one file store per user, which several test projects write.</summary>
internal sealed class HkcuLock : CrossProcessLock
{
    public HkcuLock() : base("obrabex-hkcu")
    {
    }
}
