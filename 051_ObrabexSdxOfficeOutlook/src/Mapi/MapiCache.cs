/*
 * Caches an attachment's inline flag and display name in a dictionary under fixed keys. A write
 * overwrites any earlier value. A read returns Some with the value, or None carrying an exception
 * that names the missing key, and the typed readers re-wrap that result into their own Option
 * type.
 */
using System;
using System.Collections.Generic;
using Optional;

namespace Obrabex.Sdx.Office.Outlook.Mapi
{
    internal sealed class MapiCache
    {
        private const string IsInlineAttachmentCacheName = "IsInlineAttachment";
        private const string DisplayNameCacheName = "DisplayName";

        public Option<bool, Exception> ReadIsInlineAttachment()
        {
            Option<bool, Exception> result = default;
            Read<bool>(IsInlineAttachmentCacheName)
                .Match(
                    success => result = success.Some<bool, Exception>(),
                    error => result = Option.None<bool, Exception>(error)
                );
            return result;
        }

        public Option<string, Exception> ReadDisplayName()
        {
            Option<string, Exception> result = default;
            Read<string>(DisplayNameCacheName)
                .Match(
                    success => result = success.Some<string, Exception>(),
                    error => result = Option.None<string, Exception>(error)
                );
            return result;
        }

        public void WriteIsInlineAttachment(bool value)
        {
            _data[IsInlineAttachmentCacheName] = value;
        }

        public void WriteDisplayName(string value)
        {
            _data[DisplayNameCacheName] = value;
        }

        /// <summary>
        /// The cast cannot fail for the two public readers, because each key is written only by its
        /// matching typed writer. A missing key becomes None rather than an exception.
        /// </summary>
        private Option<T, Exception> Read<T>(string keyName)
        {
            if (!_data.ContainsKey(keyName))
                return Option.None<T,Exception>(new Exception($"{keyName} not in cache"));
            return Option.Some<T,Exception>((T)_data[keyName]);
        }

        private readonly Dictionary<string, object> _data = new Dictionary<string, object>();
    }
}
