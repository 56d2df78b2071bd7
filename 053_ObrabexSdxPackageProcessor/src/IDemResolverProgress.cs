/*
 * Defines the resolution stages and a callback, optionally per file, that can request
 * cancellation.
 */
using Obrabex.Sdx.Container;

namespace Obrabex.Sdx.PackageProcessor
{
    public enum DemResolverState
    {
        None,
        ScanningFiles,
        ResolvingDem
    }

    public interface IDemResolverProgress
    {
        //  True if should cancel
        bool ShouldCancel(DemResolverState state, IFileNode node);
    }
}
