using System;

namespace Obrabex.Sdx.Burn
{
    #region Types
    [Serializable]
    public enum RecorderStatus
    {
        None,
        Erasing,
        EraseFailed,
        EraseComplete,
        Writing,
        WriteFailed,
        WriteComplete,
        Verifying,
        VerifyFailed,
        VerifyComplete,
        AwaitingDisc,
        FileLocked
    }
    /// <summary>
    /// Values are cast straight from the integer that MCDBControl.State() returns, so each number
    /// must keep matching it. AbortOperation waits while the state equals Aborting (6).
    /// </summary>
    [Serializable]
    public enum DeviceState
    {
        Idle = 0,
        Writing = 1,
        Erasing = 2,
        Background_Format = 3,
        Closing_Track = 4,
        Preparing = 5,
        Aborting = 6,
        Importing_Session = 7,
        BurnError_Aborting = 8,
        Verifying = 9,
        Closing_Disc = 10,
        Gen_Smart_References = 11
    }

    /// <summary>
    /// Disc structure for the disc being written or erased.
    /// </summary>
    [Serializable]
    public enum DiscType
    {
        /// <summary>
        /// No disc
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Values are cast from DiscIs() and also index DiscInRecorder.DiscTypes. Each number must
        /// line up with its name there, so a new value needs a new entry in that array too.
        /// </summary>
        CDROM = 1,
        CDR = 2,
        CDRW = 3,
        DVDROM = 4,
        DVDR = 5,
        DVDRAM = 6,
        DVDRW = 7,
        DVDRWRO = 8,
        DVDRWSR = 9,
        DVDPLUSRW = 10,
        DVDPLUSR = 11,
        DVDPLUSRDL = 12,
        DVDPLUSRWDL = 13,
        DVDRDL = 14,
        BDROM = 15,
        BDRSR = 16,
        BDRRR = 17,
        BDRE = 18,
        HDDVDROM = 19,
        HDDVDR = 20,
        HDDVDRAM = 21,
        DDCDROM = 22,
        DDCDR = 23,
        DDCDRW = 24
    }

    [Serializable]
    public enum DiscFormatType { ISO9660, ISO9660Joilet, UDF, UDFJoilet }
    #endregion Types

    /// <summary>
    /// Snapshot passed to IBurnProgress.StatusUpdate on each 500 ms timer tick. It is Serializable
    /// because it crosses the remoting boundary by value.
    /// </summary>
    [Serializable]
    public struct BurnStatus
    {
        public RecorderStatus Status;
        public DeviceState DeviceState;
        public int ImageSize;   //Gets the total size in bytes of the entire disc image.
        public int BlocksWritten;
        public int VerifyDataSize; //Returns the total size in bytes of the data to be verified.
        public int VerifyProgress;
    }
}
