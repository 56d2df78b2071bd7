/*
 * Defines transfer stages and a progress callback that returns whether a transfer should be
 * cancelled.
 */
namespace Obrabex.Libraries.Transfers
{
    public enum State
    {
        Started,
        Processing,
        Complete
    }

    public interface ITransferProgress
    {
        bool ShouldCancel(State currentState, long totalSize, long done, long startOffset, int partIndex);
    }
}
