/*
 * Carries out the file operations that packages need directly on the real file system. It also
 * marks a file as downloaded from the internet by writing an alternate data stream. FileAccess
 * asks the injected factory for a writer to do the marking, and the writer reports success as a
 * bool instead of throwing.
 */
using System.Diagnostics;
using Obrabex.Sdx.Container;

namespace Obrabex.Libraries.Packages.Common;

/// <summary>
/// The real file system behind IFileAccess.
/// </summary>
public sealed class FileAccess : IFileAccess
{
    private readonly IAlternativeDataFileFactory _alternativeDataFileFactory;

    public FileAccess(IAlternativeDataFileFactory alternativeDataFileFactory)
    {
        _alternativeDataFileFactory = alternativeDataFileFactory;
    }

    public bool Exists(string filename) => File.Exists(filename);

    public string CreateFilename(string directory, string name) => Path.Combine(directory, name);

    public Stream Create(string filename) => File.Create(filename);

    public void Launch(string filename, string args) => Process.Start(filename, args);

    /// <summary>
    /// A new writer is created for every call, so no writer state carries over from one file to the
    /// next.
    /// </summary>
    public bool CreateInternetZoneIdentifier(string filename) => _alternativeDataFileFactory.Create().CreateInternetZone(filename);
}

public sealed class AlternativeDataFileFactory : IAlternativeDataFileFactory
{
    public IAlternativeDataFileWriter Create() => new AlternativeDataFileWriter();
}

/// <summary>
/// Writes the NTFS Zone.Identifier stream ("[ZoneTransfer] ZoneId=3"); false where the file system has no such streams.
/// </summary>
public sealed class AlternativeDataFileWriter : IAlternativeDataFileWriter
{
    public bool CreateInternetZone(string filename)
    {
        // Any platform other than Win32NT returns false before the file is touched.
        if (Environment.OSVersion.Platform != PlatformID.Win32NT)
        {
            return false;
        }

        try
        {
            AlternativeDataStreams.CreateInternetZone(filename);
            return true;
        }
        catch (Exception)
        {
            // Every exception from the stream write, whatever its cause, ends as false instead of
            // propagating to the caller.
            return false;
        }
    }
}
