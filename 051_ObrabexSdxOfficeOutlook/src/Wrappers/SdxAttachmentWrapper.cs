/*
 * Wraps one Outlook attachment behind ISdxAttachmentWrapper and answers questions about its name,
 * size, kind and visibility. It also saves the attachment's content to disk or memory. Display
 * name and inline status go through a per-wrapper MapiCache that is filled on a miss. An
 * attachment whose name ends in ".switchTransfer" is a backing file: its content is a path to the
 * real file, and Size, Exists and GetOriginalFileLocation follow that path instead of the
 * attachment. Dispose releases the COM attachment and cancels the token exposed by
 * CancellationToken.
 */
namespace Obrabex.Sdx.Office.Outlook.Wrappers
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Threading;

    using Obrabex.Libraries.Core.Functional;
    using Obrabex.Libraries.SwitchPackager.Pipelines.Context;
    using Obrabex.libraries.OutlookDeveloperFramework.Com;
    using Obrabex.libraries.OutlookDeveloperFramework.OutlookExtenders;
    using Obrabex.Sdx.Office.Outlook.Diagnostics;
    using Obrabex.Sdx.Office.Outlook.Internal;
    using Obrabex.Sdx.Office.Outlook.Internal.Mapi;
    using Obrabex.Sdx.Office.Outlook.Mapi;
    using Obrabex.Sdx.Office.Outlook.SecureMail;
    using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;

    using Microsoft.Office.Interop.Outlook;

    using Redemption;

    using Attachment = Microsoft.Office.Interop.Outlook.Attachment;
    using Exception = System.Exception;

    internal sealed class SdxAttachmentWrapper : ISdxAttachmentWrapper
    {
        /// <summary>
        /// Each wrapper gets a fresh Guid, so two wrappers around the same attachment have
        /// different ids.
        /// </summary>
        public Guid Id { get; } = Guid.NewGuid();

        public object Item => _attachment;

        public const string LftBackingFileExtension = ".switchTransfer";

        /// <summary>
        /// Set to null on disposal. After that, members that dereference it fail, except
        /// IsBackingFile, which returns false.
        /// </summary>
        private Microsoft.Office.Interop.Outlook.Attachment _attachment = null;

        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Holds the path read from a backing file's content. GetOriginalFileLocation fills it on
        /// first use and nothing clears it.
        /// </summary>
        private string _orignalFileLocation;

        private readonly MapiCache _mapiCache = new MapiCache();

        public SdxAttachmentWrapper(Microsoft.Office.Interop.Outlook.Attachment attachment, IMailProperties mailProperties)
        {
            _attachment = attachment;
            MailProperties = mailProperties;
        }

        public ISdxWrapper WithLifetimeContext(IMailComposeContext mailComposeContext)
        {
            throw new NotImplementedException();
        }

        public IMailProperties MailProperties { get; }

        public long Size
        {
            get
            {
                // For a backing file, the size is that of the real file it points to. If the path
                // can't be resolved or the file is gone, the size is 0 instead of an exception.
                if (IsBackingFile())
                {
                    try
                    {
                        FileInfo actualFile = new FileInfo(GetOriginalFileLocation());
                        return actualFile.Length;
                    }
                    catch
                    {
                        return 0;
                    }
                }

                return _attachment.Size;
            }
        }

        public string DisplayName
        {
            get
            {
                var displayName = string.Empty;
                // On a cache miss, the name is computed by ReadDisplayName and stored, so later
                // reads skip the Outlook calls.
                _mapiCache.ReadDisplayName()
                    .Match(result => displayName = result, notExists =>
                        {
                            displayName = ReadDisplayName();
                            _mapiCache.WriteDisplayName(displayName);
                        });
                return displayName;
            }
        }

        private string ReadDisplayName()
        {
            //you will often get an empty attachment if its cid name (or a remote attachment)
            var displayName = _attachment.DisplayName;
            displayName = Utilities.SanitizeFilename(displayName);
            // Falls back to FileName when the sanitized display name is empty, when the attachment
            // is special, or when the name has no extension. FileName is "" for OLE objects.
            if (displayName.IsNullOrEmpty())
            {
                return FileName;
            }

            if (IsSpecialAttachment())
            {
                return FileName;
            }

            if (string.IsNullOrEmpty(Path.GetExtension(displayName)))
            {
                return this.FileName;
            }

            // Strips the backing suffix without regard to case, so "report.pdf.switchTransfer"
            // becomes "report.pdf". Its extension ".switchTransfer" is not empty, so the check
            // above lets it through.
            if (displayName.EndsWith(LftBackingFileExtension, StringComparison.InvariantCultureIgnoreCase))
            {
                displayName = displayName.Substring(0, displayName.Length - LftBackingFileExtension.Length);
            }

            return displayName;
        }

        public bool Hidden
        {
            get
            {
                // Hide sets Position to 0 and Restore sets it back to 1. Only an attachment that
                // would otherwise be shown and is not a backing file counts as hidden.
                return _attachment.Position == 0 && ShowInUserInterface && !IsBackingFile();
            }
        }

        public string FileName
        {
            get
            {
                return ReadFilename();
            }
        }

        private string ReadFilename()
        {
            // An OLE object yields an empty string instead of Outlook's FileName.
            if (_attachment.Type == OlAttachmentType.olOLE)
            {
                return "";
            }

            return _attachment.FileName;
        }

        public void Restore()
        {
            _attachment.Position = 1;
        }

        public void Hide()
        {
            _attachment.Position = 0;
        }

        /// <summary>
        /// COM item cannot be disposed because other logic requires that task.
        /// </summary>
        public void Remove()
        {
            // Delegates to the static overload. The COM object is not released here.
            Remove(_attachment);
        }

        public static void Remove(Attachment attachment)
        {
            // With maxattempts 2, the loop runs i = 0, 1, 2, so Delete is tried three times. Each
            // failure is traced, and only the third is rethrown.
            var maxattempts = 2;
            for (int i = 0; i <= maxattempts; i++)
            {
                try
                {
                    attachment.Delete();
                    break;
                }
                catch (Exception e)
                {
                    Globals.SwitchAddin.Trace(AddinEventIds.GenericVerbose1, $"Failed to remove attachment attempt:{i} error:{e.Message}");
                    if (i == maxattempts)
                    {
                        throw;
                    }
                }
            }
        }

        public bool IsSwitchAttachment()
        {
            // A case-insensitive check of the file name alone; the display name is not consulted.
            return _attachment.FileName.EndsWith(".switch", StringComparison.InvariantCultureIgnoreCase);
        }

        public bool IsInlineAttachment()
        {
            var isInlineAttachment = false;
            // Uses the same cache pattern as DisplayName: on a miss, the value comes from the
            // IsInlineAttachment extension and is stored.
            _mapiCache.ReadIsInlineAttachment()
                .Match(result => isInlineAttachment = result, notExists =>
                    {
                        isInlineAttachment = _attachment.IsInlineAttachment();
                        _mapiCache.WriteIsInlineAttachment(isInlineAttachment);
                    });

            return isInlineAttachment;
        }

        public bool IsBackingFile()
        {
            try
            {
                // Tests DisplayName when it is not empty, otherwise FileName, for the backing
                // suffix; this test is case-sensitive. A null attachment or any COM error gives
                // false.
                return (!_attachment?.DisplayName.IsNullOrEmpty() == true ? _attachment?.DisplayName : _attachment?.FileName)?.EndsWith(LftBackingFileExtension) == true;
            }
            catch
            {
                return false;
            }
        }

        public bool IsSafeForSending()
        {
            // Judged by DisplayName, so the backing suffix is already stripped and the real file's
            // name decides.
            return UnsafeAttachments.IsSafeForSending(DisplayName);
        }

        /// <summary>
        /// An attachment is special if it is an OLE object, an attached .msg message or a remote
        /// file. Its name then comes from FileName, and ShowInUserInterface excludes it.
        /// </summary>
        public bool IsSpecialAttachment() =>
            _attachment.Type == OlAttachmentType.olOLE ||
            FileName.EmptyIfNull().EndsWith(".msg", StringComparison.InvariantCultureIgnoreCase) ||
            IsRemoteFile();

        /// <summary>
        /// Static counterpart of IsSpecialAttachment, for raw Outlook attachments that have no
        /// wrapper.
        /// </summary>
        public static bool IsSpecialOutlookAttachment(Attachment attachment) =>
            attachment.Type == OlAttachmentType.olOLE ||
            attachment.FileName.EmptyIfNull().EndsWith(".msg", StringComparison.InvariantCultureIgnoreCase) ||
            MailItemExtensions.IsRemoteFile(attachment);

        public bool IsRemoteFile()
        {
            return MailItemExtensions.IsRemoteFile(_attachment);
        }

        public bool Exists
        {
            get
            {
                // An ordinary attachment always counts as existing; only a backing file depends on
                // its real file being on disk.
                if (!IsBackingFile())
                {
                    return true;
                }

                return File.Exists(GetOriginalFileLocation());
            }
        }

        public string GetOriginalFileLocation()
        {
            if (!IsBackingFile())
            {
                return null;
            }

            // On the first call, saves the attachment to a temp file, reads its whole text as the
            // path, then deletes the temp file. Save errors propagate to the caller. A non-backing
            // attachment returns null.
            if (_orignalFileLocation.IsNullOrEmpty())
            {
                var backingFile = Path.GetTempFileName();
                this.SaveAsFile(backingFile, false);

                _orignalFileLocation = File.ReadAllText(backingFile);
                File.Delete(backingFile);
            }

            return _orignalFileLocation;
        }

        public string GetMapiProperty(string mapiTag)
        {
            // Returns the property value's ToString form; any further parsing is left to the
            // caller.
            return _attachment.PropertyAccessor.GetProperty(mapiTag).ToString();
        }

        #region IDisposable Support

        private bool _disposed;

        /// <summary>
        /// Dispose(false) from the finalizer also sets this flag, without releasing anything.
        /// </summary>
        public bool IsDisposed()
        {
            return _disposed;
        }

        public CancellationToken CancellationToken => _cancellationTokenSource.Token;

        public void Cancel()
        {
            _cancellationTokenSource.Cancel();
        }

        public int Position => _attachment.Position;

        public void SaveAsFile(string file, bool suppress = false)
        {
            // Up to three tries (i = 0..2). With suppress, the first failure ends the loop
            // silently and nothing reaches the caller. Otherwise each failure is traced and the
            // last one is rethrown. The stopwatch starts before the loop, so the traced time
            // includes earlier failed attempts.
            const int maxAttempts = 2;
            var watch = System.Diagnostics.Stopwatch.StartNew();
            for (int i = 0; i <= maxAttempts; i++)
            {
                try
                {
                    Globals.SwitchAddin.Trace(AddinEventIds.SavingFileToCache2, file, i);
                    try
                    {
                        _attachment.SaveAsFile(file);
                    }
                    catch (BadImageFormatException)
                    {
                        // If Outlook's own save throws BadImageFormatException, the bytes are
                        // copied from GetDataStream into a newly created file in 4096-byte chunks.
                        using (var stream = GetDataStream())
                        using (var fileStream = File.Create(file))
                        {
                            var buffer = new byte[4096];
                            var nRead = 0;
                            while ((nRead = stream.Read(buffer, 0, buffer.Length)) != 0)
                            {
                                fileStream.Write(buffer, 0, nRead);
                            }
                        }
                    }
                    Globals.SwitchAddin.Trace(AddinEventIds.SavedFileToCache2, file, watch.Elapsed);
                    break;
                }
                catch (Exception e)
                {
                    if (suppress)
                    {
                        break;
                    }

                    Globals.SwitchAddin.Trace(AddinEventIds.SaveFileToCacheFailed, file, i, e);
                    if (i == maxAttempts)
                        throw;
                }
            }
        }

        private Stream GetDataStream()
        {
            //https://www.add-in-express.com/creating-addins-blog/2009/04/09/outlook-attachments-embedded-msg/
            //alternative way is to check attachment.Type == 5 or attachment.IsOle() and save as MSG first
            using (var cleaner = Internal.RedemptionLoader.new_RDOSession().WithComCleanup())
            {
                // Opens a Redemption session on the add-in's MAPI object so that the Outlook
                // attachment can be looked up as an RDOAttachment.
                cleaner.Resource.MAPIOBJECT = Globals.SwitchAddin.GetMapiObject();
                var att = cleaner.Resource.GetRDOObjectFromOutlookObject(_attachment) as RDOAttachment;
                // An embedded message is written as MSG into a MemoryStream that is rewound to 0.
                // Any other attachment is returned as a wrapper over its IStream.
                if (att.EmbeddedMsg != null)
                {
                    var io = att.EmbeddedMsg as IImportExport;
                    var stream1 = new MemoryStream();
                    io.SaveAs(new ManagedIStream(stream1), rdoSaveAsType.olMSG);
                    stream1.Seek(0, SeekOrigin.Begin);
                    return stream1;
                }

                return new WrappedStream(att.AsStream as IStream);
            }
        }

        /// <summary>
        /// NB: only use for small files.
        /// </summary>
        /// <returns></returns>
        public byte[] SaveAsBytes()
        {
            // Reads the attachment's binary data property in one call, so the whole content lands
            // in memory. Any failure returns an empty array, which looks the same as an empty
            // attachment.
            string PR_ATTACH_DATA_BIN = "http://schemas.microsoft.com/mapi/proptag/0x37010102";
            try
            {
                return (byte[])_attachment.PropertyAccessor.GetProperty(PR_ATTACH_DATA_BIN);
            }
            catch
            {
                return Array.Empty<byte>();
            }
        }

        // This code added to correctly implement the disposable pattern.
        void Dispose(bool disposing)
        {
            // Only the explicit Dispose path releases the COM object and cancels the token. A
            // second call does nothing because _disposed is already set.
            if (disposing && !_disposed)
            {
                // ReleaseComObject returns the remaining reference count, which is traced.
                var references = Marshal.IsComObject(_attachment) ? Marshal.ReleaseComObject(_attachment) : 0;
                Globals.SwitchAddin.Trace(AddinEventIds.ComItemReleasing2, "SdxAttachment", references);
                _attachment = null; //set to null cos its been disposed, so we dont want to use it ever again.
                Cancel();
            }
            _disposed = true;
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~SdxAttachmentWrapper()
        {
            Dispose(false);
        }

        #endregion

        /// <summary>
        /// Special, remote and inline attachments are kept out of the UI; the confirm-send dialog
        /// excludes only inline ones.
        /// </summary>
        public bool ShowInUserInterface => !IsSpecialAttachment() && !IsRemoteFile() && !IsInlineAttachment();
        public bool ShowInConfirmSendDialog => !IsInlineAttachment();
    }
}
