using System;
using System.Xml.Serialization;

namespace Obrabex.Sdx.Common
{
  [Serializable]
  public class KeyRestrictions
  {
    /// <summary>
    /// The expiry date for keys (aka time restrictions). UTC time can be checked using <see cref="IsExpired"/>
    /// </summary>
    [XmlElement("expiry")]
    public DateTime? UtcExpiryDate;

    #region Constructors

    public KeyRestrictions()
    {
      UtcExpiryDate = null;
    }

    public KeyRestrictions(DateTime? expiryDate)
    {
      // The comparison in IsExpired ignores DateTimeKind, so the value passed here must already be
      // UTC.
      UtcExpiryDate = expiryDate;
    }

    /// <summary>
    /// Measured from UTC now. A one-hour span built at 10:00 UTC expires at 11:00 UTC.
    /// </summary>
    public KeyRestrictions(TimeSpan span)
      :
          this(DateTime.UtcNow + span)
    {
    }

    #endregion

    /// <summary>
    /// Gets whether the keys have expired or not
    /// </summary>
    public bool IsExpired
    {
      get
      {
        // No expiry date means never expired. At the exact expiry instant the keys already count
        // as expired.
        if (UtcExpiryDate != null)
        {
          var now = DateTime.UtcNow;
          return now >= UtcExpiryDate.GetValueOrDefault();
        }
        return false;
      }
    }

    public override string ToString()
    {
      return String.Format("Expiry={0}", UtcExpiryDate);
    }
  }
}
