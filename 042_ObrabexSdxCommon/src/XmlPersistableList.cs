/*
 * Keeps an observable list mirrored in a folder, with one XML file per item. Load reads every
 * matching file into the list. After that, OnItemChanged writes or deletes an item's file as the
 * list changes, and ItemPropertyChanged rewrites the file when an item changes, if
 * SupportPropertyChanged is on. When IsSecure, each file begins with a 16-byte storage id, and the
 * key is derived from the current entropy and that id. Subclasses name the files, set the
 * extension and pick the id. EnsureLoaded loads on first use.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Obrabex.Common.Crypto;

namespace Obrabex.Sdx.Common
{
    public abstract class XmlPersistableList<T> : ObservableList<T> where T : class, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Built once for each closed type T and shared by every list of that T.
        /// </summary>
        private static readonly XmlSerializer _serializer = new XmlSerializer(typeof(T));

        private readonly string _folder;
        private readonly object _lock = new object();
        private bool _loaded;
        /// <summary>
        /// Root from which each file's key is derived. ChangeEntropy replaces it.
        /// </summary>
        protected Secret _entropy;

        protected XmlPersistableList(string folder, SecretProtection protection, Secret entropy)
        {
            _folder = folder;
            _entropy = entropy;

            CheckFolderExists();
        }

        /// <summary>
        /// Loads first so that every existing file is in the list, then rewrites each item under
        /// keys derived from the new entropy, so the files stay readable after the switch.
        /// </summary>
        public void ChangeEntropy(Secret entropy)
        {
            EnsureLoaded();
            _entropy = entropy;

            foreach (T item in this)
            {
                Write(item);
            }
        }

        public void Load()
        {
            StartBulkUpdate();

            if (Directory.Exists(_folder))
            {
                // Extension "xml" gives the mask "*.xml". An empty extension matches every file in
                // the folder.
                string mask = !string.IsNullOrEmpty(Extension) ? string.Format("*.{0}", Extension) : "*.*";
                foreach (string file in Directory.GetFiles(_folder, mask))
                {
                    T item = Read(file);
                    // Read returns null for a file it could not read, and it has already deleted
                    // that file, so the item is dropped.
                    if (item != null)
                    {
                        if (SupportPropertyChanged)
                        {
                            item.PropertyChanged += ItemPropertyChanged;
                        }

                        Add(item);
                    }
                }
            }

            // Set even when the folder is missing, so EnsureLoaded does not try again.
            _loaded = true;
            EndBulkUpdate();
        }

        private string GetFileName(T item)
        {
            // An item name of "abc" with Extension "xml" gives "abc.xml". Without an extension the
            // name is used as it is.
            return !string.IsNullOrEmpty(Extension) ? string.Format("{0}.{1}", GetFileNameForItem(item), Extension) : GetFileNameForItem(item);
        }

        protected abstract string GetFileNameForItem(T item);

        protected virtual bool IsSecure { get { return true; } }

        protected virtual string Extension { get { return string.Empty; } }

        /// <summary>
        /// By default every item gets the same storage id, so all files share one derived key.
        /// </summary>
        protected virtual Guid GetStorageId(T item)
        {
            return Guid.Empty;
        }

        private void CheckFolderExists()
        {
            if (!Directory.Exists(_folder))
            {
                Directory.CreateDirectory(_folder);
            }
        }

        protected void EnsureLoaded()
        {
            // Double-checked under _lock so that concurrent callers load only once.
            if (!_loaded)
            {
                lock (_lock)
                {
                    if (!_loaded)
                    {
                        Load();
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors each list change to disk before the base class raises it: adds and updates write
        /// the item's file, and removals delete it.
        /// </summary>
        protected override void OnItemChanged(ListChangeEventArgs<T> args)
        {
            switch (args.Type)
            {
                case ChangeType.Add:
                case ChangeType.Update:
                    if (SupportPropertyChanged)
                        args.Item.PropertyChanged += ItemPropertyChanged;

                    Write(args.Item);
                    break;

                case ChangeType.Remove:
                    if (SupportPropertyChanged)
                        args.Item.PropertyChanged -= ItemPropertyChanged;

                    Delete(args.Item);
                    break;
            }

            base.OnItemChanged(args);
        }

        private void ItemPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The whole item is serialized again on every property change.
            Write(sender as T);
        }

        protected override void OnCleared(EventArgs args)
        {
            // Removes the folder and every item file in it. Write recreates the folder on its next
            // call.
            DeleteCache();
            base.OnCleared(args);
        }

        private void DeleteCache()
        {
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }

        protected void Write(T item)
        {
            // Needed because clearing the list deletes the folder.
            CheckFolderExists();

            var filename = Path.Combine(_folder, GetFileName(item));
            var id = GetStorageId(item);

            try
            {
                if (IsSecure)
                {
                    using (var entropy = GetStorageEntropy(id))
                    using (var fs = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        // This id header is not encrypted, so Read can derive the same key before
                        // it decrypts.
                        var bytes = id.ToByteArray();
                        fs.Write(bytes, 0, bytes.Length);

                        using (var ss = new SecretStream(fs, SecretStreamMode.Write, SecretProtection.AES256, entropy))
                        {
                            _serializer.Serialize(ss, item);
                        }
                    }
                }
                else
                {
                    using (var fs = File.Create(filename))
                    {
                        _serializer.Serialize(fs, item);
                    }
                }
            }
            catch (IOException ex)
            {
                // For this one HRESULT the exception is swallowed and the method returns. Any
                // other IO error is rethrown.
                if (Marshal.GetHRForException(ex) == -2147024864)
                    return;

                throw;
            }
            catch (Exception ex)
            {
                // Logs the path and the exception, then rethrows.
                Trace.WriteLine("Failed to write cache item: " + filename);
                Trace.WriteLine(ex.ToString());
                throw;
            }
        }

        protected virtual bool SupportPropertyChanged { get { return false; } }

        private T Read(string file)
        {
            try
            {
                using (var fs = File.OpenRead(file))
                {
                    if (IsSecure)
                    {
                        var idBuf = new byte[16];
                        // Reads back the header that Write wrote. These bytes form the Guid used
                        // to derive the key.
                        fs.Read(idBuf, 0, 16);

                        var id = new Guid(idBuf);
                        using (var entropy = GetStorageEntropy(id))
                        using (var ss = new SecretStream(fs, SecretStreamMode.Read, SecretProtection.AES256, entropy))
                        {
                            return (T) _serializer.Deserialize(ss);
                        }
                    }
                    else
                    {
                        return (T) _serializer.Deserialize(fs);
                    }
                }

            }
            catch (Exception ex)
            {
                Trace.WriteLine("[XmlPerstatableList::Read] Failed to load item " + ex.Message);
                // Any failure, such as a wrong key or corrupt content, deletes the file, so later
                // loads do not try it again.
                File.Delete(file);
                return null;
            }
        }

        private void Delete(T item)
        {
            string path = Path.Combine(_folder, GetFileName(item));
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        private Secret GetStorageEntropy(Guid id)
        {
            // With no entropy set, null is passed on to SecretStream as it is.
            if (_entropy == null)
                return null;

            // Otherwise derives a 32-byte key from the entropy and the item's storage id.
            return _entropy.DeriveKey(id, 32);
        }
    }
}
