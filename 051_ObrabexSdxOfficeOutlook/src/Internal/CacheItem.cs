using System;

namespace Obrabex.Sdx.Office.Outlook.Internal
{
    /// <summary>
    /// Contains Cache item utility methods.
    /// </summary>
    /// <typeparam name="T"><see cref="T"/> type.</typeparam>
    public class CacheItem<T>
    {
        public CacheItem()
        {
        }

        public CacheItem(DateTime expiryUtc, T data)
        {
            ExpiryUtc = expiryUtc;
            Data = data;
        }

        /// <summary>
        /// Gets or sets the expiry UTC.
        /// </summary>
        /// <value>The expiry of the UTC.</value>
        public DateTime ExpiryUtc { get; set; }

        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>The data.</value>
        public T Data { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is active.
        /// </summary>
        /// <value><c>true</c> if this instance is active; otherwise, <c>false</c>.</value>
        public bool IsActive => ExpiryUtc >= DateTime.UtcNow;
    }
}
