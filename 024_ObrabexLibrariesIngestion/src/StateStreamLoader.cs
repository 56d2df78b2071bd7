/*
 * Manages the state file on disk. It builds the path, creates the folder and an empty state when
 * the file is missing, and provides read streams, whole-file JSON writes and deletion.
 */
namespace Obrabex.Libraries.Ingestion
{
    using System.IO;
    using Contract;
    using Models;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;

    public sealed class StateStreamLoader : IStateStreamLoader
    {
        private readonly string _path;

        /// <summary>
        /// The file sits under the roaming application data folder, in obrabex\6. The constructor
        /// creates it at once if it is missing.
        /// </summary>
        public StateStreamLoader(string fileName = "ingestionstate.log")
        {
            _path = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "obrabex",
                "6",
                $"{fileName}");

            InitilizeFile();

        }
        public Stream ProvideStateStream()
        {
            if (File.Exists(_path))
            {
                // The caller owns the returned stream and must dispose it, as StateFileProcessor
                // does through its reader.
                return new FileStream(_path, FileMode.Open);
            }

            // If the file is missing, an empty stream is returned. Reading it yields an empty
            // string, which StateFileProcessor treats as a deserialisation fault and recovers from
            // by recreating the file.
            return new MemoryStream();
       }

        public void WriteToFile(ProcessingState state)
        {
            string serialisedObject = JsonConvert.SerializeObject(state);

            // Each save replaces the whole file with the serialised state.
            File.WriteAllText(_path, serialisedObject);
        }

        public void DeleteStream()
        {
            File.Delete(_path);
        }

        public void InitilizeFile()
        {
            string directory = Path.GetDirectoryName(_path);
            // The emptiness check keeps CreateDirectory from being called when the path has no
            // folder part.
            if (!Directory.Exists(directory) && !string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // An existing file is left as it is even if its contents are invalid, which is why
            // recreation deletes it first.
            if (!File.Exists(_path))
            {
                WriteToFile(new ProcessingState
                {
                    Emails = new List<IngestedEmail>(),
                    IngestionProcesses = new List<IngestionProcess>()
                });
            }
        }
    }
}
