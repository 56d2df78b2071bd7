/*
 * Describes one upload or download for progress reporting: its states, its direction, and a
 * serializable snapshot whose identity, sizes, state and remaining time are fixed at construction,
 * while the retry and error fields stay settable.
 */
using System;

namespace Obrabex.Sdx.Common
{
    public enum TransferState
    {
        None,
        Pending,
        Started,
        ConnectingToServer,
        Processing,
        Paused,
        Complete,
        Canceled,
        Error,
        RetryPending,
        Removed,
        Interrupted
    }

    public enum TransferType
    {
        Unknown,
        Upload,
        Download
    }

    [Serializable]
    public class TransferProgressInfo
    {
        public Guid Id { get; private set; }

        public string PackageName { get; private set; }

        public string Url { get; private set; }

        public long FileSize { get; private set; }

        public long BytesDone { get; private set; }
        
        public TransferState State { get; private set; }

        public TransferType Type { get; private set; }

        public bool SupportResume { get; set; }

        public string ErrorMessage { get; set; }

        /// <summary>
        /// A fraction, not a percentage: 512 of 2048 bytes gives 0.25. With FileSize 0 the float
        /// division gives NaN when BytesDone is also 0, and infinity otherwise.
        /// </summary>
        public float PercentDone { get { return (float) BytesDone/(float) FileSize; } }

        public TimeSpan RemainingTime { get; private set; }

        public int Attempts { get; set; }

        public TimeSpan NextAttemptIn { get; set; }
        
        /// <summary>
        /// SupportResume, ErrorMessage, Attempts and NextAttemptIn are not set here and keep their
        /// defaults until assigned.
        /// </summary>
        public TransferProgressInfo(Guid id, string packageName, string url, TransferState state, TransferType type, long fileSize, long bytesDone, TimeSpan remaining)
        {
            Id = id;
            PackageName = packageName;
            Url = url;
            State = state;
            Type = type;
            FileSize = fileSize;
            BytesDone = bytesDone;
            RemainingTime = remaining;
        }

        public override string ToString()
        {
            return String.Format("id={0} State={1} Url={2}", Id, State, Url);
        }
    }
}
