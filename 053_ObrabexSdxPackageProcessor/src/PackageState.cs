/*
 * Stages reported through IPackagerProgress; UploadPackager reports Finalizing after
 * BasePackager's Complete.
 */
namespace Obrabex.Sdx.PackageProcessor
{
    public enum PackageState
    {
        Unknown,
        Waiting,
        Initializing,
        ErasingMedia,
        Writing,
        WritingMedia,
        Hashing,
        Finalizing,
        Complete
    }
}
