/*
 * Records project files as pairs of project path and source file, and builds from them on demand a
 * container tree whose file nodes carry an encoded SourceFileInfo in Extra. OpenFile decodes that
 * value and opens the cached copy if one is set, otherwise the source. The built container is
 * cached and dropped on every AddFile. It is also not serialized, so a deserialized project
 * rebuilds it on its first RootNode read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Obrabex.Sdx.Container;

namespace Obrabex.Sdx.Project
{
    /// <summary>The files of a project, by project path; sent by value to the burn service.</summary>
    [Serializable]
    public class SDXProject : IFileAccess
    {
        /// <summary>
        /// Insertion order is kept, so files enter the tree in the order AddFile was called.
        /// </summary>
        private readonly List<KeyValuePair<string, string>> _files = new List<KeyValuePair<string, string>>();
        [NonSerialized]
        private IContainer _container;

        public SDXProject(string projectLabel)
        {
            ProjectLabel = projectLabel;
        }

        public string ProjectLabel { get; }

        /// <summary>Adds a source file at a project path such as @"docs\a.txt"; folders are made as needed.</summary>
        public void AddFile(string projectPath, string sourceFile)
        {
            _files.Add(new KeyValuePair<string, string>(projectPath, sourceFile));
            // Invalidates the cached tree so the next RootNode read includes this file.
            _container = null;
        }

        public IDirectoryNode RootNode
        {
            get
            {
                if (_container == null)
                {
                    IContainer container = ContainerFactory.Create();
                    foreach (var file in _files)
                    {
                        // Both separators are accepted and empty segments dropped, so "docs\a.txt"
                        // and "docs//a.txt" both give ["docs", "a.txt"]; every segment but the
                        // last is a folder.
                        string[] parts = file.Key.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
                        IDirectoryNode dir = container.Root;
                        for (int i = 0; i < parts.Length - 1; i++)
                            dir = (dir.FindChild(parts[i]) ?? dir.CreateSubdirectory(parts[i], null)).ToDirectory();
                        dir.CreateFile(parts[parts.Length - 1], true).Extra = new SourceFileInfo { SourceLocation = file.Value }.ToArray();
                    }
                    _container = container;
                }
                return _container.Root;
            }
        }

        public Stream OpenFile(IFileNode file)
        {
            SourceFileInfo fi = SourceFileInfo.Load(file.Extra);
            return File.OpenRead(string.IsNullOrEmpty(fi.CachedFileLocation) ? fi.SourceLocation : fi.CachedFileLocation);
        }
    }
}
