using System;

namespace Obrabex.Libraries.SessionTasks
{
    /// <summary>
    /// Delcription of the restrictions that can be attached to keys
    /// </summary>
    [Serializable]
    public class KeyRestrictions
    {
        /// <summary>
        /// UTC date and time at which the key should expire
        /// </summary>
        [System.Xml.Serialization.XmlElement("expiry")]
        public DateTime? UtcExpiryDate;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public KeyRestrictions()
        {
            UtcExpiryDate = null;
        }

        /// <summary>
        /// Construct with the given expiry date.
        /// </summary>
        /// <param name="expiryDate">The expiry dat</param>
        public KeyRestrictions(DateTime? expiryDate)
        {
            UtcExpiryDate = expiryDate;
        }

        /// <summary>
        /// Construct with a given time span relative to now.
        /// </summary>
        /// <param name="span">The span of time</param>
        public KeyRestrictions(TimeSpan span)
            : this((DateTime?)(DateTime.UtcNow + span))
        {
        }

        /// <summary>
        /// Test whether the key is expired
        /// </summary>
        public bool IsExpired
        {
            get {
                DateTime now = DateTime.UtcNow;
                // Null expiry means the key never expires; the instant equal to the expiry already
                // counts as expired.
                return UtcExpiryDate.HasValue && now >= UtcExpiryDate;
            }
        }
        
        public override string ToString()
        {
            return string.Format("Expiry={0}", UtcExpiryDate);
        }
    }
}
