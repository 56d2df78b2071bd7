/*
 * Common base for every parsed value, which lets mixed items share one list.
 */
namespace Obrabex.Applications.DocumentViewer.Internal
{
    internal abstract class PdxObject
    {
    }
}
