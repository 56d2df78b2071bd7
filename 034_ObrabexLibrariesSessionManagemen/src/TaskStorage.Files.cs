using System;
using System.IO;
using Obrabex.Common.Crypto;
using Obrabex.Libraries.MachineEnvironments.Cache;
using Obrabex.Libraries.TaskManager;

namespace Obrabex.Libraries.SessionManagement
{
    public partial class TaskStorage
    {
        /// <summary>Writes the task per user at "{TargetFolder}\{id}.task", serialized as its own type.</summary>
        public void Write(BaseTask task)
        {
            Call(nameof(ICacheStorage.Write), task, SecretProtection.ScopeUser);
        }

        public void Delete(BaseTask task)
        {
            Call(nameof(ICacheStorage.Delete), task);
        }

        /// <summary>A corrupt file can't be read to learn its type, so both the .task and .task.temp files go by path.</summary>
        public void TaskCorrupted(Guid guid)
        {
            var path = Path.Combine(_storage.TargetFolder, guid.ToString()) + ".task";
            _storage.Delete(new CacheItem<BaseTask>(_upn, path));
            _storage.Delete(new CacheItem<BaseTask>(_upn, path + ".temp"));
        }

        private void Call(string method, BaseTask task, params object[] extra)
        {
            var type = task.GetType();
            var item = Activator.CreateInstance(typeof(CacheItem<>).MakeGenericType(type), _upn, Path.Combine(_storage.TargetFolder, task.Id + ".task"), task);
            var args = new object[extra.Length + 1];
            args[0] = item;
            extra.CopyTo(args, 1);
            typeof(ICacheStorage).GetMethod(method).MakeGenericMethod(type).Invoke(_storage, args);
        }
    }
}
