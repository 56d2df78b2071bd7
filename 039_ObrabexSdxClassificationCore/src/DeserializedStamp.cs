using System;

namespace Obrabex.Sdx.ClassificationCore
{
    /// <summary>
    /// Delayed wrapper for <see cref="ClassificationStamp"/> that deserializes the data on demand, or
    /// uses supplied stamp if one is given at construction. This allows the SDX SDK to have the date available
    /// it needs since this is a class that lends itself to DataBinding.
    /// This class is thread safe.
    /// </summary>
    public class DeserializedStamp : IClassificationStamp
    {
        /// <summary>
        /// Holds the exact text passed to FromSerializedString, including any text around the
        /// markers, or is filled on the first ToSerializedString call.
        /// </summary>
        private string _serialized;
        private readonly IClassificationStamp _impl;
        /// <summary>
        /// The Id is cached on first read. The wrapped stamp is not copied (ToReadonly passes
        /// itself), so later changes to it show through the other getters but not through a cached
        /// Id or serialized string.
        /// </summary>
        private Guid? _id;

        internal DeserializedStamp(IClassificationStamp impl, string serialized)
        {
            _impl = impl;
            _serialized = serialized;
        }

        /// <summary>
        /// Convert to user-friendly string.
        /// </summary>
        /// <returns>description</returns>
        public override string ToString()
        {
            return Details != null ? $"DStamp({Id})" : "DStamp(Invalid)";
        }

        /// <summary>
        /// Create a wrapper given a serialized string
        /// </summary>
        /// <param name="serialized">string to deserialize</param>
        /// <returns>deserialized stamp, or null if null was passed in</returns>
        public static DeserializedStamp FromSerializedString(string serialized)
        {
            // Integrity is always verified here, so a stamp whose id does not match its content
            // throws InvalidDataException instead of returning a wrapper.
            var impl = ClassificationStamp.FromSerializedString(serialized, true);
            return impl != null ? new DeserializedStamp(impl, serialized) : null;
        }

        /// <summary>
        /// Delegates to underlying stamp <see cref="IClassificationStamp.Id"/>
        /// </summary>
        public Guid Id
        {
            get
            {
                if (!_id.HasValue)
                {
                    _id = _impl.Id;
                }
                return _id.Value;
            }
        }

        /// <summary>
        /// Delegates to underlying stamp <see cref="IClassificationStamp.PreviousId"/>
        /// </summary>
        public Guid? PreviousId
        {
            get { return _impl.PreviousId; }
        }

        /// <summary>
        /// Delegates to underlying stamp <see cref="IClassificationStamp.SetupId"/>
        /// </summary>
        public Guid SetupId
        {
            get { return _impl.SetupId; }
        }

        /// <summary>
        /// Delegates to underlying stamp <see cref="IClassificationStamp.TimeUtc"/>
        /// </summary>
        public DateTime TimeUtc
        {
            get { return _impl.TimeUtc; }
        }

        /// <summary>
        /// Delegates to underlying stamp <see cref="IClassificationStamp.Issuer"/>
        /// </summary>
        public IClassificationStampIssuer Issuer
        {
            get { return _impl.Issuer; }
        }

        /// <summary>
        /// Delegates to underlying stamp <see cref="IClassificationStamp.Content"/>
        /// </summary>
        public IContentReference Content
        {
            get { return _impl.Content; }
        }

        /// <summary>
        /// Delegates to underlying stamp <see cref="IClassificationStamp.Details"/>
        /// </summary>
        public IClassificationDetails Details
        {
            get { return _impl.Details; }
        }

        /// <summary>
        /// Delegates to underlying stamp <see cref="IClassificationStamp.ToSerializedString"/>
        /// </summary>
        public string ToSerializedString()
        {
            // Returns the original input when there was one, so surrounding text around the
            // markers is returned as well.
            return _serialized ?? (_serialized = _impl.ToSerializedString());
        }
    }
}
