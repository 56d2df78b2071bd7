// The SdxViewer imports this namespace and takes no type from it; this placeholder lets the using line resolve.
namespace Obrabex.ControlLibraries.PreviewPane.Contracts
{
    internal static class PreviewPaneContracts { }
}
