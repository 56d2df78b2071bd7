using Obrabex.Common.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using System.Collections.Generic;
using System.IO;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Dem
{
    internal sealed class DemEngineLoader : IDemEngineLoader
    {
        private readonly ITraceSource<AddinEventIds> _tracer;
        private readonly IEngineLoader _loader;
        /// <summary>
        /// Not synchronized; concurrent calls could load the same extension twice.
        /// </summary>
        private readonly IList<string> _previouslyRunExtensions = new List<string>();


        public DemEngineLoader(ITraceSource<AddinEventIds> tracer, IEngineLoader loader)
        {
            _tracer = tracer;
            _loader = loader;
        }

        public void LoadEngineForAttachment(string attachmentFilename)
        {
            if (string.IsNullOrEmpty(attachmentFilename))
            {
                _tracer.Trace(AddinEventIds.EngineLoadFailed);
                return;
            }

            // Each extension is loaded at most once for the life of this loader, whatever the file
            // name.
            if (FileTypeNotPreviouslyLoaded(attachmentFilename))
            {
                _tracer.Trace(AddinEventIds.InitialiseEngine, attachmentFilename);
                _loader.Load(attachmentFilename);
            }
        }

        /// <summary>
        /// Determines whether or not a warm-up has already been queued for a given file extension.
        /// </summary>
        /// <param name="filename">The full filename.</param>
        /// <returns>True if the file type hasn't been warmed-up yet, false otherwise.</returns>
        private bool FileTypeNotPreviouslyLoaded(string filename)
        {
            // Files with no extension share the empty key, so only the first of them triggers a
            // load.
            string extension = Path.GetExtension(filename);

            if (_previouslyRunExtensions.Contains(extension))
            {
                return false;
            }

            _previouslyRunExtensions.Add(extension);

            return true;
        }
    }
}
