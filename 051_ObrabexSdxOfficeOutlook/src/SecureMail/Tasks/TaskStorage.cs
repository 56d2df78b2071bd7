/*
 * Persists and removes background tasks through an ICacheStorage, choosing the folder and file
 * name from the task's concrete type. Upload-email and register-package tasks go to TargetFolder
 * and large-file tasks go to AlternativeFolder, each as "{Id}.task" and tagged with the user name
 * held in _upn. Username should be set before Write, GetTasks or Delete so that items carry that
 * name; until then _upn is empty. GetTasks reads all three kinds back, and TaskCorrupted removes
 * every file that a task id might have left in either folder.
 */
namespace Obrabex.Sdx.Office.Outlook.SecureMail.Tasks
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using Obrabex.Libraries.MachineEnvironments.Cache;
    using Obrabex.Libraries.SessionManagement;
    using Obrabex.Libraries.TaskManager;
    using Obrabex.Libraries.TaskManager.Interfaces;
    using Obrabex.Libraries.TaskManager.TaskMonitor;

    /// <summary>
    /// Provides services for storing dialog tasks to disk.
    /// </summary>
    public class TaskStorage : IExtendTask, ITaskStorage
    {
        /// <summary>
        /// The storage service.
        /// </summary>
        private readonly ICacheStorage _storage;

        /// <summary>
        /// Set only through the write-only Username property, and passed as the first argument of
        /// every CacheItem this class builds.
        /// </summary>
        private string _upn = string.Empty;

        /// <summary>
        /// Initialises a new instance of the TaskStorage class.
        /// </summary>
        /// <param name="storage">Access to storage.</param>
        public TaskStorage(ICacheStorage storage)
        {
            _storage = storage;
        }

        /// <summary>
        /// Write the task indicated to disk.
        /// </summary>
        /// <param name="task">The task to write to disk.</param>
        public void Write(UploadEmailTask task)
        {
            // Forwards to the BaseTask overload, which matches the upload type and stores the task
            // under TargetFolder.
            Write((BaseTask)task);
        }

        /// <summary>
        /// Write the task indicated to disk.
        /// </summary>
        /// <param name="task">The task to write to disk.</param>
        public void Write(BaseTask task)
        {
            // The type tests run in this order and each branch returns, so a task is written by
            // one branch at most; a task of any other type is neither written nor reported.
            if (task is UploadEmailTask upload)
            {
                var cacheItem = new CacheItem<UploadEmailTask>(_upn, $@"{_storage.TargetFolder}\{upload.Id}.task", upload);
                _storage.Write(cacheItem);
                return;
            }

            if (task is OutlookLargeFileTask storage)
            {
                // Large-file tasks use AlternativeFolder, which keeps them apart from the upload
                // and register tasks in TargetFolder.
                var cacheItem = new CacheItem<OutlookLargeFileTask>(_upn, $@"{_storage.AlternativeFolder}\{storage.Id}.task", storage);
                _storage.Write<OutlookLargeFileTask>(cacheItem);
                return;
            }

            if (task is RegisterPackageTask register)
            {
                var cacheItem = new CacheItem<RegisterPackageTask>(_upn, $@"{_storage.TargetFolder}\{register.Id}.task", register);
                _storage.Write<RegisterPackageTask>(cacheItem);
            }
        }

        /// <summary>
        /// Retrieve the tasks which have been saved to disk.
        /// </summary>
        /// <returns>The stored tasks.</returns>
        public BaseTask[] GetTasks()
        {
            // These items carry only a folder and no file name, so ListFiles receives a location
            // and a task type to enumerate.
            var emailCache = new CacheItem<UploadEmailTask>(_upn, _storage.TargetFolder);
            var packageCache = new CacheItem<RegisterPackageTask>(_upn, _storage.TargetFolder);
            var largeFileCache = new CacheItem<OutlookLargeFileTask>(_upn, _storage.AlternativeFolder);
            // The result lists upload tasks first, then register-package tasks, then large-file
            // tasks.
            var emailTasks = _storage.ListFiles(emailCache).Cast<BaseTask>().ToList();
            emailTasks.AddRange(_storage.ListFiles(packageCache).Cast<BaseTask>().ToList());
            emailTasks.AddRange(_storage.ListFiles(largeFileCache).Cast<BaseTask>().ToList());
            return emailTasks.ToArray();
        }

        /// <summary>
        /// Delete the task from disk.
        /// </summary>
        /// <param name="task">The task to delete.</param>
        public void Delete(BaseTask task)
        {
            // Rebuilds the same path that Write used for this type and id, so Delete only reaches
            // a file that Write produced for that task; tasks of other types are ignored.
            if (task is UploadEmailTask upload)
            {
                var cacheItem = new CacheItem<UploadEmailTask>(_upn, $@"{_storage.TargetFolder}\{upload.Id}.task", upload);
                _storage.Delete(cacheItem);
                return;
            }

            if (task is OutlookLargeFileTask storage)
            {
                var cacheItem = new CacheItem<OutlookLargeFileTask>(_upn, $@"{_storage.AlternativeFolder}\{storage.Id}.task", storage);
                _storage.Delete<OutlookLargeFileTask>(cacheItem);
                return;
            }

            if (task is RegisterPackageTask register)
            {
                var cacheItem = new CacheItem<RegisterPackageTask>(_upn, $@"{_storage.TargetFolder}\{register.Id}.task", register);
                _storage.Delete<RegisterPackageTask>(cacheItem);
            }
        }

        public string Username
        {
            set
            {
                _upn = value;
            }
        }

        /// <summary>
        /// Deletes by id without knowing the task type, so it tries both folders with both the
        /// ".task" and ".task.temp" endings, which gives four paths for one Guid.
        /// </summary>
        public void TaskCorrupted(Guid id)
        {
            var taskPath = new List<string>
            {
                Path.Combine(_storage.TargetFolder, id.ToString()) + ".task",
                Path.Combine(_storage.AlternativeFolder, id.ToString()) + ".task",
                Path.Combine(_storage.TargetFolder, id.ToString()) + ".task.temp",
                Path.Combine(_storage.AlternativeFolder, id.ToString()) + ".task.temp"
            };

            foreach (var path in taskPath)
            {
                var cacheItem = new CacheItem<BaseTask>(_upn, path);
                _storage.Delete<BaseTask>(cacheItem);
            }
        }
    }
}
