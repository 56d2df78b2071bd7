/*
 * Exposes optical-disc burning as a remoting service. A client builds a RecorderControlJob, calls
 * Start, and then receives progress and completion callbacks through IBurnProgress. BurnServices
 * creates one RecorderControl per job, queues its work on the thread pool, and keeps it in a
 * Guid-keyed collection until ClearJob disposes and removes it. RecorderControl drives one
 * MCDBControl: it sets file-system options, builds the disc tree from the project's nodes, then
 * burns, builds an image or erases, while a 500 ms timer pushes BurnStatus snapshots. Done events
 * set State and forward to the callback, and a write may chain into a verify pass before ejecting.
 * BurnClientServices registers IPC channels once per process and relays callbacks to its own
 * Progress, while DiscInRecorder and OpticalDevice each open a short-lived MCDBControl to query a
 * drive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting;
using Obrabex.Sdx.Common.Interfaces;
using BinaryMagic;
using System.Globalization;
using System.Diagnostics;
using System.Threading;
using System.Collections.ObjectModel;
using System.Runtime.Remoting.Contexts;
using System.Security.Principal;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Channels;
using System.Runtime.Serialization.Formatters;

namespace Obrabex.Sdx.Burn
{
    /// <summary>
    /// Controls all the logic of burning media
    /// </summary>
    #region InterfaceDefinitions
    public interface IBurnServices
    {
        /// <summary>
        /// Returns the job Guid at once; the work runs on a thread-pool thread, so the outcome is
        /// known only through the callback.
        /// </summary>
        Guid Start(RecorderControlJob job, IBurnProgress callback);
        void AbortOperation(Guid guid);
        bool Ping();
        void ClearJob(Guid guid);
        DiscInRecorder GetDiscInRecorder(int deviceId);
        List<OpticalDevice> GetRecorders();
        OpticalDevice GetRecorder(int deviceId);
        bool HasBurner();
    }
    #endregion

    public class BurnServicesModule : ServiceModuleBase<BurnServices>
    {
        public BurnServicesModule()
            : base("ObrabexBurnServices", "BurnServices.rem", false, System.Runtime.Remoting.WellKnownObjectMode.Singleton)
        {
        }
    }

    /// <summary>
    /// Keys each RecorderControl by its Guid field, so lookups by job id go through the
    /// collection's dictionary, and adding the same Guid twice throws ArgumentException.
    /// </summary>
    class Burns : KeyedCollection<Guid, RecorderControl>
    {
        protected override Guid GetKeyForItem(RecorderControl item) { return item.Guid; }
    }

    public class BurnServices : MarshalByRefObject, IBurnServices
    {
        /// <summary>
        /// Holds every started job; entries are not removed when a job finishes, only by ClearJob.
        /// </summary>
        readonly Burns _activeRecorders = new Burns();
        /// <summary>
        /// Guards the additions in Start and the removals in ClearJob on _activeRecorders.
        /// </summary>
        readonly object m_lock = new object();

        #region Implementation of IBurnServices

        /// <summary>
        /// The recorder is built with the caller's callback, its work is queued, and it is then
        /// stored under its Guid; that same Guid is what the recorder passes to WriteComplete,
        /// EraseComplete and VerifyComplete, so a client can match callbacks to jobs.
        /// </summary>
        public Guid Start(RecorderControlJob job, IBurnProgress callback)
        {
            RecorderControl recorder = new RecorderControl(callback);
            ThreadPool.QueueUserWorkItem(delegate { recorder.Start(job); });
            lock (m_lock)
                _activeRecorders.Add(recorder);
            return recorder.Guid;
        }

        /// <summary>
        /// Unknown Guids are ignored, so aborting a job that was already cleared does nothing; the
        /// recorder's abort blocks until the device leaves the Aborting state.
        /// </summary>
        public void AbortOperation(Guid guid)
        {
            if (_activeRecorders.Contains(guid))
                _activeRecorders[guid].AbortOperation();
        }

        public DiscInRecorder GetDiscInRecorder(int deviceId)
        {
            return DiscInRecorder.GetDiscInRecorder(deviceId);
        }

        /// <summary>
        /// Only devices that report DeviceIsBurner are returned, and each one is queried with its
        /// own MCDBControl.
        /// </summary>
        public List<OpticalDevice> GetRecorders()
        {
            return OpticalDevice.GetRecorders();
        }

        public OpticalDevice GetRecorder(int deviceId)
        {
            return OpticalDevice.GetDevice(deviceId);
        }

        public bool HasBurner()
        {
            return OpticalDevice.HasBurner();
        }

        /// <summary>
        /// Returns silently for unknown Guids; Dispose stops the recorder's timer and detaches its
        /// done handlers before the entry is dropped, and a running job is not aborted by this
        /// call.
        /// </summary>
        public void ClearJob(Guid guid)
        {
            if (!_activeRecorders.Contains(guid))
                return;
            lock (m_lock)
            {
                _activeRecorders[guid].Dispose(); // Make sure Dispose is called
                _activeRecorders.Remove(guid);
            }
        }

        /// <summary>
        /// Gives clients a cheap round trip; a remoting failure shows up on the client side, where
        /// BurnClientServices.Ping turns it into false.
        /// </summary>
        public bool Ping()
        {
            return true;
        }

        #endregion
    }

    public delegate void OperationCompleteHandler(Guid guid);
    public delegate int LockedFileHandler(Guid guid, string file);

    #region Interface Definitions

    public interface IRecorderControl
    {
        IBurnProgress Progress { get; set; }
        event BinaryMagic.EncryptBufferEvent OnEncryptBuffer;
        void AbortOperation();
        void Start(RecorderControlJob job);
    }

    #endregion Interface Definitions

    /// <summary>
    /// Runs one job on one device control; State holds the latest RecorderStatus, first set from
    /// the return value of the start call and then overwritten by the matching done event.
    /// </summary>
    public class RecorderControl : IDisposable, IRecorderControl
    {
        #region IRecorderControl Members

        /// <summary>
        /// Only consulted for switch-disc builds, where the device's encrypt-buffer callback is
        /// routed here; with no subscriber that callback gets false.
        /// </summary>
        public event BinaryMagic.EncryptBufferEvent OnEncryptBuffer;
        private readonly MCDBControl _burnControl = new MCDBControl();
        /// <summary>
        /// -1 means no device is chosen yet, and device ids start at 0, so the first SelectDevice
        /// always reaches the device control.
        /// </summary>
        private int _selectedDevice = -1;
        /// <summary>
        /// Fires every 500 ms while enabled, and Elapsed runs Update_Progress on a thread-pool
        /// thread rather than the job thread.
        /// </summary>
        private readonly System.Timers.Timer _updateTimer = new System.Timers.Timer(500);
        private RecorderControlJob _recorderJob;
        /// <summary>
        /// Created once per recorder; BurnServices keys its collection on it and every completion
        /// callback carries it.
        /// </summary>
        public readonly Guid Guid = Guid.NewGuid();
        public RecorderStatus State;
        public IBurnProgress Progress { get; set; }

        /// <summary>
        /// VolumeID starts as "Untitled" and keeps that value for erase jobs; the encrypt-buffer
        /// handler is not attached here, because Start adds it only for BuildSwitchDisc.
        /// </summary>
        public unsafe RecorderControl(IBurnProgress callback)
        {
            _burnControl.VolumeID = "Untitled";
            Progress = callback;
            _burnControl.AuthorizationName = "Sample Licensee Ltd";
            _burnControl.AuthorizationKey = "YOUR-AUTHORIZATION-KEY";
            // These done events carry the job forward after the start call returns: they set
            // State, report to the callback, run the optional verify pass and eject, and stop the
            // timer.
            _burnControl.OnWriteDone += BurnControl_OnWriteDone;
            _burnControl.OnEraseDone += BurnControl_OnEraseDone;
            _burnControl.OnVerifyDone += BurnControl_OnVerifyDone;
            _burnControl.OnLockedFile += BurnControl_LockedFile;
            _updateTimer.Elapsed += Update_Progress;
        }
        
        /// <summary>
        /// Options are set before the tree is cleared, filled and prepared, and only then is Burn
        /// or BuildISOImage called; Erase skips options and tree building entirely, and any other
        /// Action value does nothing.
        /// </summary>
        public unsafe void Start(RecorderControlJob job)
        {
            _recorderJob = job;

            switch (_recorderJob.Action)
            {
                case RecorderAction.Burn:
                    SetOptions(job);
                    Generate(_recorderJob.Project);
                    Burn(_recorderJob.Device);
                    break;
                case RecorderAction.BuildSwitchDisc:
                    SetOptions(job);
                    GenerateSwitchDisc(_recorderJob.Project);
                    // Attached just before the image build, so only switch-disc builds route
                    // buffers to OnEncryptBuffer.
                    _burnControl.OnEncryptBuffer += BurnControl_EncryptBuffer;
                    // The output goes to the job's File path rather than to a device, so the job's
                    // Device value plays no part here.
                    BuildISO(_recorderJob.File);
                    break;          
                case RecorderAction.Erase:
                    EraseDisc(_recorderJob.Device, _recorderJob.Quick);
                    break;   
            }
        }
        /// <summary>
        /// Progress reports stop first; then the abort is requested and State() is polled every 100
        /// ms, so the call returns only once the device no longer reports Aborting.
        /// </summary>
        public void AbortOperation()
        {
            _updateTimer.Stop();
            _burnControl.AbortOperation();
            while (_burnControl.State() == (int)DeviceState.Aborting)
                Thread.Sleep(100);
        }

        #endregion

        /// <summary>
        /// Combines State with the device's live counters and pushes the result to the callback;
        /// DeviceState is a plain cast of the raw State() integer, so a value outside 0 to 11
        /// appears as an unnamed enum value.
        /// </summary>
        private void Update_Progress(object sender, System.Timers.ElapsedEventArgs e)
        {
            var status = new BurnStatus
                {
                    Status = State,
                    DeviceState = (DeviceState) _burnControl.State(),
                    ImageSize = _burnControl.ImageSize(),
                    BlocksWritten = _burnControl.BlocksWritten(),
                    VerifyDataSize = _burnControl.VerifyDataSize(),
                    VerifyProgress = _burnControl.VerifyProgress()
                };
            if (Progress != null)
                Progress.StatusUpdate(status);
        }

        /// <summary>
        /// Skips the device call when deviceId matches the cached id.
        /// </summary>
        private void SelectDevice(int deviceId)
        {
            if (_selectedDevice == deviceId)
                return;
            _burnControl.SelectDevice(deviceId);
            _selectedDevice = deviceId;
        }

        /// <summary>
        /// Clears any earlier tree, labels the volume from the project, adds the root's contents at
        /// the disc root "\" and then calls Prepare.
        /// </summary>
        private void Generate(Project.IFileAccess files)
        {
            _burnControl.ClearAll();
            _burnControl.VolumeID = files.ProjectLabel;
            AddFilesAndFolders(files.RootNode, @"\");
            _burnControl.Prepare();
        }

        /// <summary>
        /// Works like Generate, but the disc root gets two directories, "private" and "public", and
        /// all project content goes under "\public\", so "private" is created empty.
        /// </summary>
        private void GenerateSwitchDisc(Project.IFileAccess files)
        {
            _burnControl.ClearAll();
            _burnControl.VolumeID = files.ProjectLabel;
            CreateDir(@"\", "private");
            CreateDir(@"\", "public");
            AddFilesAndFolders(files.RootNode, @"\public\");
            _burnControl.Prepare();
        }

        /// <summary>
        /// Walks the tree depth first, creating each directory before filling it; the child path
        /// comes from Path.Combine, so path "\public\" and node "docs" give "\public\docs", with no
        /// trailing backslash at deeper levels.
        /// </summary>
        private void AddFilesAndFolders(Container.IDirectoryNode root, string path)
        {
            foreach (Container.INode node in root.Entries)
            {
                if (node is Container.IFileNode)
                {
                    Project.SourceFileInfo fi = Project.SourceFileInfo.Load(node.Extra);
                    // Prefers the cached copy when CachedFileLocation is non-empty and otherwise
                    // reads from SourceLocation; the node's own name becomes the name on disc.
                    AddFile(path, string.IsNullOrEmpty(fi.CachedFileLocation) ? fi.SourceLocation : fi.CachedFileLocation, node.Name);
                }
                else
                {
                    CreateDir(path, node.Name);
                    AddFilesAndFolders(node.ToDirectory(), System.IO.Path.Combine(path, node.Name));
                }
            }
        }

        /// <summary>
        /// The same node name is passed for both name arguments of InsertFileWithName, and file is
        /// the source location chosen by the caller.
        /// </summary>
        private void AddFile(string path, string file, string fileName)
        {
            _burnControl.InsertFileWithName(path, file, fileName, fileName);
        }

        private void CreateDir(string path, string dirName, long fileTime)
        {
            _burnControl.CreateDir(path, dirName, fileTime);
        }

        /// <summary>
        /// Stamps new directories with the current time as a UTC FILETIME value, counted in 100-ns
        /// ticks since 1601.
        /// </summary>
        private void CreateDir(string path, string dirName)
        {
            CreateDir(path, dirName, DateTime.Now.ToFileTimeUtc());
        }

        /// <summary>
        /// Copies the burn-proof and finalize flags, then maps DiscFormat onto two flags: ISO9660
        /// sets neither, ISO9660Joilet sets only JolietFS, UDF sets only UDFBridge, and UDFJoilet
        /// sets both.
        /// </summary>
        private void SetOptions(RecorderControlJob job)
        {
            _burnControl.BurnProof = job.BurnProof;
            _burnControl.FinalizeDisc = job.Finalize;
            switch (job.DiscFormat)
            {
                case DiscFormatType.ISO9660:
                    _burnControl.JolietFS = false;
                    _burnControl.UDFBridge = false;
                    break;
                case DiscFormatType.ISO9660Joilet:
                    _burnControl.UDFBridge = false;
                    _burnControl.JolietFS = true;
                    break;
                case DiscFormatType.UDF:
                    _burnControl.JolietFS = false;
                    _burnControl.UDFBridge = true;
                    break;
                case DiscFormatType.UDFJoilet:
                    _burnControl.JolietFS = true;
                    _burnControl.UDFBridge = true;
                    break;
            }
        }

        /// <summary>
        /// State becomes Erasing if the erase started and EraseFailed if not, and the result
        /// arrives in OnEraseDone; the timer is not enabled here, so an erase produces
        /// EraseComplete but no StatusUpdate calls.
        /// </summary>
        private void EraseDisc(int deviceId, bool quick)
        {
            SelectDevice(deviceId);
            State = _burnControl.EraseDisc(quick) ? RecorderStatus.Erasing : RecorderStatus.EraseFailed;
        }

        /// <summary>
        /// The timer is enabled before Burn so that snapshots start with the write; State shows
        /// only whether Burn started (Writing) or was refused (WriteFailed), and the outcome comes
        /// through OnWriteDone.
        /// </summary>
        private void Burn(int deviceId)
        {
            SelectDevice(deviceId);
            _updateTimer.Enabled = true;
            State = _burnControl.Burn() ? RecorderStatus.Writing : RecorderStatus.WriteFailed;
        }

        /// <summary>
        /// Called from OnWriteDone when the job has Verify set; the timer is kept on so that
        /// VerifyDataSize and VerifyProgress keep reaching the client until OnVerifyDone.
        /// </summary>
        private void VerifyDisc(bool stopOnMisMatch, bool fireVerifyEventOnAllFiles)
        {
            State = _burnControl.VerifyDisc(stopOnMisMatch, fireVerifyEventOnAllFiles) ? RecorderStatus.Verifying : RecorderStatus.VerifyFailed;
            _updateTimer.Enabled = true;
        }

        /// <summary>
        /// An image build reuses the Writing and WriteFailed states and enables the timer before
        /// the call, as Burn does.
        /// </summary>
        private void BuildISO(String fileName)
        {
            Trace.WriteLine("[RecorderControl] Building ISO image");
            _updateTimer.Enabled = true;
            State = _burnControl.BuildISOImage(fileName) ? RecorderStatus.Writing : RecorderStatus.WriteFailed;
        }

        /// <summary>
        /// Records the result and reports it, then either chains into verification, leaving the
        /// timer running and eject to OnVerifyDone, or ejects if asked and stops the timer. A
        /// RemotingException clears Progress so later calls skip the callback, but the steps after
        /// it still run, because the outer check was made while a callback was set.
        /// </summary>
        private void BurnControl_OnWriteDone(int deviceID, bool failed)
        {
            State = failed ? RecorderStatus.WriteFailed : RecorderStatus.WriteComplete;
            if (Progress != null)
            {
                try
                {
                    Progress.WriteComplete(Guid, failed);
                }
                catch (RemotingException e)
                {
                    Trace.WriteLine(e.Message);
                    Progress = null;
                }

                if (_recorderJob.Verify)
                {
                    VerifyDisc(true, false);
                    return;
                }

                if (_recorderJob.EjectOnCompletion)
                    _burnControl.EjectMedium();

                _updateTimer.Enabled = false;
            }
        }
        
        /// <summary>
        /// Follows the write pattern for erases: sets State, reports with this recorder's Guid,
        /// drops the callback on a RemotingException, and stops the timer.
        /// </summary>
        private void BurnControl_OnEraseDone(int deviceID, bool failed)
        {
            State = failed ? RecorderStatus.EraseFailed : RecorderStatus.EraseComplete;
            if (Progress != null)
            {
                try
                {
                    Progress.EraseComplete(Guid, failed);
                }
                catch (RemotingException e)
                {
                    Trace.WriteLine(e.Message);
                    Progress = null;
                }
                _updateTimer.Enabled = false;
            }
        }
        /// <summary>
        /// fileID is ignored, so any verify-done event marks the whole job VerifyComplete or
        /// VerifyFailed before the optional eject and the timer stop.
        /// </summary>
        private void BurnControl_OnVerifyDone(int deviceID, int fileID, bool failed)
        {
            State = failed ? RecorderStatus.VerifyFailed : RecorderStatus.VerifyComplete;
            if (Progress != null)
            {
                try
                {
                    Progress.VerifyComplete(Guid, failed);
                }
                catch (RemotingException e)
                {
                    Trace.WriteLine(e.Message);
                    Progress = null;
                }

                if (_recorderJob.EjectOnCompletion)
                    _burnControl.EjectMedium();

                _updateTimer.Enabled = false;
            }
        }
        /// <summary>
        /// Converts the native null-terminated name to a string and returns the client's answer to
        /// the device control; with no callback, or if the remote call throws RemotingException, it
        /// returns 1, and errorCode is not forwarded.
        /// </summary>
        private unsafe int BurnControl_LockedFile(char* fileName, int errorCode)
        {
            try
            {
                return (Progress != null) ? Progress.OnLockedFile(Guid, new string(fileName)) : 1;
            }
            catch (RemotingException e)
            {
                Trace.WriteLine(e.Message);
                Progress = null;
                return 1;
            }
        }
        /// <summary>
        /// Returns false when nothing subscribes; otherwise the subscriber's result goes back to
        /// the device control.
        /// </summary>
        private unsafe bool BurnControl_EncryptBuffer(byte* buffer, uint size)
        {
            return OnEncryptBuffer != null && OnEncryptBuffer(buffer, size);
        }
        #region IDisposable Members
        /// <summary>
        /// Makes repeated Dispose calls no-ops once set.
        /// </summary>
        bool disposed;
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// The timer is disposed first so it stops scheduling snapshots before the device control
        /// is disposed; the locked-file handler is not detached here.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Dispose managed resources.
                    _updateTimer.Dispose();
                    _burnControl.OnWriteDone -= BurnControl_OnWriteDone;
                    _burnControl.OnVerifyDone -= BurnControl_OnVerifyDone;
                    _burnControl.OnEraseDone -= BurnControl_OnEraseDone;
                    if (_burnControl != null)
                        _burnControl.Dispose();
                }
                disposed = true;
            }
        }
        #endregion IDisposable Members
    }

    #region InterfaceDefinitions
    /// <summary>
    /// Implemented by the client; each completion call carries the Guid that Start returned, and
    /// the int from OnLockedFile is passed back to the device control unchanged.
    /// </summary>
    public interface IBurnProgress
    {
        int OnLockedFile(Guid guid, string file);
        void WriteComplete(Guid guid, bool failed);
        void EraseComplete(Guid guid, bool failed);
        void VerifyComplete(Guid guid, bool failed);
        void StatusUpdate(BurnStatus status);
    }
    #endregion
   
    /// <summary>
    /// Serializable rather than marshalled by reference, so the service receives a copy, and
    /// changes made by the client after Start do not reach the running recorder.
    /// </summary>
    [Serializable]
    public class RecorderControlJob
    {
        public int Device;
        public bool TestWrite;
        public bool BurnProof;
        public bool Verify;
        public bool Finalize;
        public int ReadSpeed;
        public int WriteSpeed;
        public Project.SDXProject Project;
        public bool Quick;
        public DiscFormatType DiscFormat;
        public DevicesWriteSpeeds DeviceWriteSpeeds;
        public RecorderAction Action;
        public bool EjectOnCompletion;
        /// <summary>
        /// Path of the image file, read only by the BuildSwitchDisc action.
        /// </summary>
        public String File;
    }

    [Serializable]
    public enum RecorderAction
    {
        Burn, Erase, BuildSwitchDisc
    }

    /// <summary>
    /// A snapshot of the medium in one drive, copied to the client by value.
    /// </summary>
    [Serializable]
    public class DiscInRecorder
    {
        public int DeviceId = -1;
        public bool Eraseable;
        public bool Writeable;
        public DiscType DiscType;
        public string Type;
        public long FreeBlocksOnDisc;
        public long TotalBlocksOnDisc;
        public int SessionsOnDisc;
        /// <summary>
        /// Index-aligned with DiscType: entry n names enum value n, so the 25 entries must follow
        /// the enum's order.
        /// </summary>
        public static string[] DiscTypes = {
                                               "None",
                                               "CD-ROM",
                                               "CD-R",
                                               "CD-RW",
                                               "DVD-ROM",
                                               "DVD-R",
                                               "DVD-RAM",
                                               "DVD-RW",
                                               "DVD-RW RO",
                                               "DVD-RW SR",
                                               "DVD+RW",
                                               "DVD+R",
                                               "DVD+R Dual Layer",
                                               "DVD+RW Dual Layer",
                                               "DVD-R DL",
                                               "BDROM",
                                               "BDRSR",
                                               "BDRRR",
                                               "BDRE",
                                               "HD-DVD ROM",
                                               "HD-DVD R",
                                               "HD-DVDRAM",
                                               "Double Density CD-ROM",
                                               "Double Density CD-R",
                                               "Double Density CD-RW"
                                           };

        /// <summary>
        /// Opens its own device control, selects the drive, reads each property and disposes the
        /// control. For example, DiscIs() returning 11 gives DVDPLUSR and the text "DVD+R"; a value
        /// below 0 or above 24 throws IndexOutOfRangeException when indexing DiscTypes.
        /// </summary>
        public static DiscInRecorder GetDiscInRecorder(int deviceId)
        {
            DiscInRecorder di = new DiscInRecorder { DeviceId = deviceId };
            using (MCDBControl mcdbControl = new MCDBControl())
            {
                mcdbControl.SelectDevice(deviceId);
                di.Eraseable = mcdbControl.Erasable();
                di.Writeable = mcdbControl.Writable();
                di.DiscType = (DiscType)mcdbControl.DiscIs();
                di.FreeBlocksOnDisc = mcdbControl.FreeBlocksOnDisc();
                di.TotalBlocksOnDisc = mcdbControl.TotalBlocksOnDisc();
                di.SessionsOnDisc = mcdbControl.SessionsOnDisc();
                di.Type = DiscTypes[(int)di.DiscType];
            }
            return di;
        }

        /// <summary>
        /// Counts 2048 bytes per block in long arithmetic, so 359,844 blocks give 736,960,512
        /// bytes.
        /// </summary>
        public long Size
        {
            get { return TotalBlocksOnDisc * 2048; }
        }

        /// <summary>
        /// CD-R, DVD+R and DVD+R DL count as blank only with zero sessions; every other type counts
        /// as blank when free blocks are at least the total, so 0 free of 0 total also reads as
        /// blank.
        /// </summary>
        public bool Blank
        {
            get
            {
                switch (this.DiscType)
                {
                    case DiscType.CDR:
                    case DiscType.DVDPLUSR:
                    case DiscType.DVDPLUSRDL:
                        return (SessionsOnDisc == 0);
                    default:
                        return TotalBlocksOnDisc <= FreeBlocksOnDisc;
                }
            }
        }

        public override string ToString()
        {
            return String.Format(CultureInfo.InvariantCulture, "deviceId={0} Type={1} Freeblocks={2} Totalblocks={3} Writable={4} Eraseable={5} SessionsOnDisc={6} Blank={7}",
                                  DeviceId, DiscType, FreeBlocksOnDisc, TotalBlocksOnDisc, Writeable, Eraseable, SessionsOnDisc, Blank);
        }
    }

    /// <summary>
    /// A description of one drive, built by value and copied to clients.
    /// </summary>
    [Serializable]
    public class OpticalDevice
    {
        public int Id = -1;
        public bool Ready;
        public bool IsBurner;
        public string Vendor;
        public string ProductId;
        public string Revision;
        public char DriveLetter;
        public string DisplayName;
        public byte PortNumber;
        public byte TargetId;
        public byte Lun;
        public int BufferSize;
        public int MaxWriteSpeed;

        /// <summary>
        /// Vendor and product are trimmed and joined with one space, so "ABC  " and "DRIVE 1  "
        /// give "ABC DRIVE 1", while Revision is kept as read; the device is selected before
        /// MaxWriteSpeed, DeviceIsBurner and TestUnitReady, which take no id.
        /// </summary>
        public static OpticalDevice GetDevice(int deviceId)
        {
            OpticalDevice device;
            using (MCDBControl mcdbControl = new MCDBControl())
            {
                mcdbControl.SelectDevice(deviceId);
                DeviceData deviceData = mcdbControl.GetDeviceData(deviceId);
                device = new OpticalDevice
                {
                    Id = deviceId,
                    DriveLetter = (char) deviceData.DriveLetter,
                    DisplayName = deviceData.Vendor.Trim() + " " + deviceData.ProductId.Trim(),
                    Lun = deviceData.Lun,
                    PortNumber = deviceData.PortNumber,
                    ProductId = deviceData.ProductId.Trim(),
                    Revision = deviceData.Revision,
                    TargetId = deviceData.TargetId,
                    Vendor = deviceData.Vendor.Trim(), 
                    BufferSize = deviceData.BufferSize,
                    MaxWriteSpeed = mcdbControl.MaxWriteSpeed(),
                    IsBurner = mcdbControl.DeviceIsBurner(),
                    Ready = mcdbControl.TestUnitReady()
                };
            }
            return device;
        }

        /// <summary>
        /// Walks ids 0 to DeviceCount()-1 and re-reads the count on each pass; each GetDevice opens
        /// its own device control, so the outer one serves only for the count.
        /// </summary>
        public static List<OpticalDevice> GetDevices()
        {
            using (MCDBControl mcdbControl = new MCDBControl())
            {
                List<OpticalDevice> list = new List<OpticalDevice>();
                for (int i = 0; i < mcdbControl.DeviceCount(); ++i)
                    list.Add(GetDevice(i));
                return list;
            }
        }
        /// <summary>
        /// Keeps only the entries whose IsBurner is true, in device-id order.
        /// </summary>
        public static List<OpticalDevice> GetRecorders()
        {
            var list = new List<OpticalDevice>();
            foreach (var device in GetDevices())
            {
                if (device.IsBurner)
                    list.Add(device);
            }
            return list;
        }

        /// <summary>
        /// Scans all devices to see if a recordable device is present. If the media type for the recordable device cannot be ascertained
        /// RecorderControl.IsReady() should be checked.
        /// </summary>
        public static bool HasBurner()
        {
            // Uses one control for the whole scan, stops at the first drive that reports
            // DeviceIsBurner, and returns false when DeviceCount() is 0.
            using (MCDBControl mcdbControl = new MCDBControl())
            {
                for (int i = 0; i < mcdbControl.DeviceCount(); ++i)
                {
                    mcdbControl.SelectDevice(i);
                    if (mcdbControl.DeviceIsBurner())
                        return true;
                }
            }
            return false;
        }

        public override string ToString()
        {
            return String.Format(CultureInfo.InvariantCulture, "Id={0}, Ready={1}, IsBuner={2}, DisplayName={3}, Letter={4}", 
                                  Id, Ready, IsBurner, DisplayName, DriveLetter);
        }
    }

    /// <summary>
    /// Registers a client channel for calls to the service and a server channel through which the
    /// service calls back into this object, which is passed as the IBurnProgress for every job it
    /// starts.
    /// </summary>
    public class BurnClientServices : MarshalByRefObject, IBurnProgress
    {
        /// <summary>
        /// These static flags are per process, so repeated Create calls register each channel only
        /// once.
        /// </summary>
        private static bool _channelRegistered;
        private static bool _serverChannelRegistered;
        private IBurnServices _service;

        /// <summary>
        /// Sets up the channels before constructing the object, so the constructor's proxy and the
        /// callback path both have a channel to use.
        /// </summary>
        public static BurnClientServices Create()
        {
            InitClientChannel();
            InitServerChannel();
            return new BurnClientServices();
        }

        /// <summary>
        /// Does no channel setup itself, so used directly it depends on channels that are already
        /// registered.
        /// </summary>
        public BurnClientServices()
        {
            CreateServiceInstance();
        }

        /// <summary>
        /// Listens on a random GUID port name, so several clients on one machine do not collide,
        /// and the service reaches this object through the URL carried in the marshalled reference;
        /// the authorized group is the world SID translated to its local account name, so it
        /// matches the system language.
        /// </summary>
        public static void InitServerChannel()
        {
            if (_serverChannelRegistered)
                return;

            BinaryServerFormatterSinkProvider sinkProvider = new BinaryServerFormatterSinkProvider();
            Hashtable properties = new Hashtable();
            SecurityIdentifier allOwner = new SecurityIdentifier(WellKnownSidType.WorldSid, null);

            properties["portName"] = Guid.NewGuid().ToString();
            properties["name"] = "BurnClientServices";
            properties["exclusiveAddressUse"] = false.ToString();
            properties["tokenImpersonationLevel"] = TokenImpersonationLevel.None;
            properties["authorizedGroup"] = allOwner.Translate(typeof(NTAccount)).Value;

            IpcServerChannel ch = new IpcServerChannel(properties, sinkProvider);
            ChannelServices.RegisterChannel(ch,false);
            _serverChannelRegistered = true;
        }

        /// <summary>
        /// Registers with a full type filter, impersonation and secure set, and a GUID suffix keeps
        /// the channel name distinct from other channels in the process.
        /// </summary>
        public static void InitClientChannel()
        {
            if (_channelRegistered)
                return;

            var clientProvider = new BinaryClientFormatterSinkProvider();

            var clientProperties = new Hashtable();
            clientProperties["typeFilterLevel"] = TypeFilterLevel.Full;
            clientProperties["tokenImpersonationLevel"] = TokenImpersonationLevel.Impersonation;
            clientProperties["name"] = "BurnClientChannel" + Guid.NewGuid();
            clientProperties["secure"] = (true).ToString();

            var ch = new IpcClientChannel(clientProperties, clientProvider);
            ChannelServices.RegisterChannel(ch, false);

            _channelRegistered = true;
        }

        /// <summary>
        /// GetObject only builds a proxy, so an absent service usually surfaces on the first call
        /// rather than here; on an exception _service stays null and Start or Service retries.
        /// </summary>
        private void CreateServiceInstance()
        {
            try
            {
                _service = (IBurnServices)Activator.GetObject(typeof(IBurnServices), "ipc://ObrabexBurnServices/BurnServices.rem");
            }
            catch (Exception e)
            {
                Trace.WriteLine(e);
                _service = null;
            }
        }

        /// <summary>
        /// Does not recreate the proxy; if _service is null, the NullReferenceException falls into
        /// the general catch and yields false with a trace line.
        /// </summary>
        public bool Ping()
        {
            try
            {
                _service.Ping();
                return true;
            }
            catch (RemotingException)
            {
                return false;
            }
            catch (Exception e)
            {
                Trace.WriteLine("[BurnClientServices::Ping] " + e.Message.Trim());
                return false;
            }
        }

        /// <summary>
        /// Recreates the proxy if an earlier attempt failed, then passes this object as the
        /// callback; the returned Guid is the id for AbortOperation and ClearJob on the service.
        /// </summary>
        public Guid Start(RecorderControlJob job)
        {
            if (_service == null)
                CreateServiceInstance();
            return _service.Start(job, this);
        }

        /// <summary>
        /// Uses an "as" cast, so if the proxy cannot be cast to BurnServices the result is null
        /// rather than an exception.
        /// </summary>
        public BurnServices Service
        {
            get
            {
                if (_service == null)
                    CreateServiceInstance();
                return _service as BurnServices;
            }
        }

        #region IBurnProgress Members

        /// <summary>
        /// Receives the relayed callbacks; while null, OnLockedFile answers 1 and the other
        /// callbacks only write to the console.
        /// </summary>
        public IBurnProgress Progress { get; set; }

        public void StatusUpdate(BurnStatus status)
        {
            if (Progress != null)
                Progress.StatusUpdate(status);
        }

        public int OnLockedFile(Guid guid, string file)
        {
            Console.WriteLine("Locked File.....");
            return Progress == null ? 1 : Progress.OnLockedFile(guid, file);
        }

        public void WriteComplete(Guid guid, bool failed)
        {
            Console.WriteLine("Write Complete");
            if(Progress != null)
                Progress.WriteComplete(guid, failed);
        }
        public void EraseComplete(Guid guid, bool failed)
        {
            Console.WriteLine("Erase Complete");
            if (Progress != null)
                Progress.EraseComplete(guid, failed);
        }
        public void VerifyComplete(Guid guid, bool failed)
        {
            Console.WriteLine("Verify Complete");
            if (Progress != null)
                Progress.VerifyComplete(guid, failed);
        }
        #endregion
        /// <summary>
        /// Returning null gives this object an infinite remoting lease, so the service's callbacks
        /// keep reaching it however long a job runs.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }


    /// <summary>
    /// One write-speed choice for a device; ToString joins the label and the raw speed, so "8x"
    /// with 1411 gives "8x (1411Kb/s)".
    /// </summary>
    [Serializable]
    public class WriteSpeed
    {
        public string DisplaySpeedX;
        public int ActualSpeed;
        public int SetWriteSpeed;
        public int DeviceID;

        public WriteSpeed() { }
        public WriteSpeed(int deviceID, int actualSpeed, int setWriteSpeed, string displaySpeedX)
        {
            DeviceID = deviceID;
            ActualSpeed = actualSpeed;
            SetWriteSpeed = setWriteSpeed;
            DisplaySpeedX = displaySpeedX;
        }

        public override string ToString()
        {
            return DisplaySpeedX + " (" + ActualSpeed + "Kb/s)";
        }
    }


    /// <summary>
    /// Keyed by DeviceID, so the collection holds at most one WriteSpeed per device, and adding a
    /// second one for the same id throws ArgumentException.
    /// </summary>
    [Serializable]
    public class DevicesWriteSpeeds : KeyedCollection<int, WriteSpeed>
    {
        public void Add(int deviceID, int actualSpeed, int setWriteSpeed, string displaySpeedX)
        {
            WriteSpeed ws = new WriteSpeed(deviceID, actualSpeed, setWriteSpeed, displaySpeedX);
            Add(ws);
        }

        protected override int GetKeyForItem(WriteSpeed item) { return item.DeviceID; }
    }
}
