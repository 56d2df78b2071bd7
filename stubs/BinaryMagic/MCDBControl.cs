// Stand-in for the BinaryMagic MCDB burning SDK (native, not served here): three fake drives whose discs live in memory;
// burning only counts the bytes, BuildISOImage writes a plain listing of the image (not ISO 9660). Only members Obrabex.Sdx.Burn calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace BinaryMagic
{
    public unsafe delegate bool EncryptBufferEvent(byte* buffer, uint size);
    public unsafe delegate int LockedFileEvent(char* fileName, int errorCode);
    public delegate void WriteDoneEvent(int deviceID, bool failed);
    public delegate void EraseDoneEvent(int deviceID, bool failed);
    public delegate void VerifyDoneEvent(int deviceID, int fileID, bool failed);

    public class DeviceData
    {
        public byte DriveLetter;
        public string Vendor;
        public string ProductId;
        public string Revision = "1.00";
        public byte PortNumber;
        public byte TargetId;
        public byte Lun;
        public int BufferSize = 2048;
    }

    class FakeDrive
    {
        public string ProductId;
        public bool Burner;
        public int DiscType;       // MCDB disc codes: 2 CD-R, 3 CD-RW, 4 DVD-ROM, 11 DVD+R
        public bool Rewritable;
        public long Total;
        public long Free;
        public int Sessions;
    }

    public class MCDBControl : IDisposable
    {
        static readonly FakeDrive[] Drives =
        {
            new FakeDrive { ProductId = "DVD-ROM READER", DiscType = 4, Total = 2295104, Sessions = 1 },
            new FakeDrive { ProductId = "DVD WRITER", Burner = true, DiscType = 11, Total = 2295104, Free = 2295104 },
            new FakeDrive { ProductId = "CD WRITER", Burner = true, DiscType = 3, Rewritable = true, Total = 359847, Free = 100000, Sessions = 1 },
        };

        readonly List<KeyValuePair<string, string>> _entries = new List<KeyValuePair<string, string>>(); // image path, source file (null: folder)
        int _device = -1;
        volatile int _state;
        volatile bool _abort;
        int _imageSize, _written;

        public string VolumeID { get; set; }
        public string AuthorizationName { get; set; }
        public string AuthorizationKey { get; set; }
        public bool BurnProof { get; set; }
        public bool FinalizeDisc { get; set; }
        public bool JolietFS { get; set; }
        public bool UDFBridge { get; set; }

        public event WriteDoneEvent OnWriteDone;
        public event EraseDoneEvent OnEraseDone;
        public event VerifyDoneEvent OnVerifyDone;
        public event LockedFileEvent OnLockedFile;
        public event EncryptBufferEvent OnEncryptBuffer;

        FakeDrive Drive { get { return _device >= 0 && _device < Drives.Length ? Drives[_device] : null; } }

        public int DeviceCount() { return Drives.Length; }
        public bool SelectDevice(int deviceId) { _device = deviceId; return Drive != null; }
        public DeviceData GetDeviceData(int deviceId)
        {
            return new DeviceData { DriveLetter = (byte)('D' + deviceId), Vendor = "STANDIN ", ProductId = Drives[deviceId].ProductId + " ", TargetId = (byte)deviceId };
        }
        public bool DeviceIsBurner() { return Drive != null && Drive.Burner; }
        public bool TestUnitReady() { return Drive != null; }
        public int MaxWriteSpeed() { return DeviceIsBurner() ? 5540 : 0; }
        public int DiscIs() { return Drive == null ? 0 : Drive.DiscType; }
        public bool Writable() { lock (Drives) return DeviceIsBurner() && Drive.Free > 0; }
        public bool Erasable() { return DeviceIsBurner() && Drive.Rewritable; }
        public long FreeBlocksOnDisc() { lock (Drives) return Drive == null ? 0 : Drive.Free; }
        public long TotalBlocksOnDisc() { return Drive == null ? 0 : Drive.Total; }
        public int SessionsOnDisc() { lock (Drives) return Drive == null ? 0 : Drive.Sessions; }

        public int State() { return _abort && _state != 0 ? 6 : _state; }
        public int ImageSize() { return _imageSize; }
        public int BlocksWritten() { return _written / 2048; }
        public int VerifyDataSize() { return _imageSize; }
        public int VerifyProgress() { return _state == 9 ? 0 : _imageSize; }

        public void ClearAll() { _entries.Clear(); _imageSize = 0; }
        public bool CreateDir(string path, string dirName, long fileTime) { _entries.Add(new KeyValuePair<string, string>(Join(path, dirName), null)); return true; }
        public bool InsertFileWithName(string path, string file, string fileName, string longFileName)
        {
            _entries.Add(new KeyValuePair<string, string>(Join(path, longFileName), file));
            return true;
        }
        public bool Prepare()
        {
            _imageSize = 0;
            foreach (var e in _entries)
                if (e.Value != null && File.Exists(e.Value))
                    _imageSize += (int)new FileInfo(e.Value).Length;
            return true;
        }

        public bool Burn()
        {
            if (!Writable())
                return false;
            Run(1, () =>
            {
                bool ok = WriteImage(null);
                lock (Drives)
                {
                    Drive.Free = FinalizeDisc ? 0 : Math.Max(0, Drive.Free - 1 - _written / 2048);
                    Drive.Sessions++;
                }
                OnWriteDone?.Invoke(_device, !ok);
            });
            return true;
        }

        public bool BuildISOImage(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return false;
            Run(1, () =>
            {
                bool ok;
                using (var output = File.Create(fileName))
                    ok = WriteImage(output);
                OnWriteDone?.Invoke(_device, !ok);
            });
            return true;
        }

        public bool EraseDisc(bool quick)
        {
            if (!Erasable())
                return false;
            Run(2, () =>
            {
                lock (Drives)
                {
                    Drive.Free = Drive.Total;
                    Drive.Sessions = 0;
                }
                OnEraseDone?.Invoke(_device, _abort);
            });
            return true;
        }

        public bool VerifyDisc(bool stopOnMismatch, bool fireVerifyEventOnAllFiles)
        {
            if (Drive == null)
                return false;
            Run(9, () => OnVerifyDone?.Invoke(_device, 0, _abort));
            return true;
        }

        public void EjectMedium() { }
        public void AbortOperation() { _abort = true; }
        public void Dispose() { }

        void Run(int state, ThreadStart operation)
        {
            _abort = false;
            _state = state;
            new Thread(() =>
            {
                try { operation(); }
                finally { _state = 0; }
            }) { IsBackground = true }.Start();
        }

        unsafe bool WriteImage(Stream output)
        {
            _written = 0;
            var text = new StreamWriter(output ?? Stream.Null, new UTF8Encoding(false));
            text.WriteLine("STAND-IN IMAGE " + VolumeID);
            foreach (var e in _entries)
            {
                if (_abort)
                    return false;
                if (e.Value == null)
                {
                    text.WriteLine("D " + e.Key);
                    continue;
                }
                byte[] data;
                try { data = File.ReadAllBytes(e.Value); }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    // The real SDK asks what to do; the stand-in skips the file whatever the answer.
                    fixed (char* name = e.Value)
                        OnLockedFile?.Invoke(name, 32);
                    continue;
                }
                if (data.Length > 0 && OnEncryptBuffer != null)
                    fixed (byte* buffer = data)
                        OnEncryptBuffer(buffer, (uint)data.Length);
                text.WriteLine("F " + e.Key + " " + data.Length);
                text.Flush();
                (output ?? Stream.Null).Write(data, 0, data.Length);
                text.WriteLine();
                _written += data.Length;
            }
            text.Flush();
            return true;
        }

        static string Join(string path, string name)
        {
            return "\\" + string.Join("\\", (path + "\\" + name).Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries));
        }
    }
}
