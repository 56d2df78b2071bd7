/*
 * A contact holds names and a list of address entries, one of which serves as primary. AddAddress
 * demotes any existing primary to Secondary before adding a new primary. The obsolete Email and
 * DisplayAs properties go through the primary entry and create it if absent. Equality, hash code
 * and ordering use only the Guid assigned at construction.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Obrabex.Sdx.Common
{
  [Serializable]
  [XmlRoot("Contact")]
  [XmlInclude(typeof(OutlookContact))]
  public class SdxContact : IComparable<SdxContact>, IEquatable<SdxContact>
  {
    List<SdxAddressEntry> _addresses = new List<SdxAddressEntry>();

    public string Title { get; set; }
    public string FirstName { get; set; }
    public string MiddleName { get; set; }
    public string LastName { get; set; }
    public string Suffix { get; set; }
    public string Company { get; set; }

    public SdxAddressEntry PrimaryAddress
    {
      // Returns the first entry typed Primary, or null. Entries added straight to the list can
      // bypass AddAddress, so more than one may exist.
      get { return _addresses.Find(m => m.Type == AddressType.Primary); }
    }
    [XmlArrayItem("AddressEntry")]
    public List<SdxAddressEntry> Adresses
    {
      // Returns and replaces the live list, not a copy, and AddressList exposes the same list.
      get { return _addresses; }
      set { _addresses = value; }
    }

    [Obsolete("Need to use PrimaryAddress.EmailAddress")]
    public string Email
    {
      get { return PrimaryAddress == null ? string.Empty : PrimaryAddress.EmailAddress; }
      // With no primary entry, a new Primary entry holding only this email is added through
      // AddAddress.
      set
      {
        if (PrimaryAddress != null)
        {
          PrimaryAddress.EmailAddress = value;
        }
        else
        {
          var newAddress = new SdxAddressEntry { Type = AddressType.Primary, EmailAddress = value };
          AddAddress(newAddress);
        }
      }
    }

    [Obsolete("Need to use PrimaryAddress.DisplayAs")]
    public string DisplayAs
    {
      get { return PrimaryAddress == null ? string.Empty : PrimaryAddress.DisplayAs; }
      set
      {
        if (PrimaryAddress != null)
        {
          PrimaryAddress.DisplayAs = value;
        }
        else
        {
          var newAddress = new SdxAddressEntry { Type = AddressType.Primary, DisplayAs = value };
          AddAddress(newAddress);
        }
      }
    }

    public DateTime? LastUpdateUtc { get; set; }

    public Guid Guid { get; set; }

    [XmlIgnore]
    public bool NewContact { get; set; }

    /// <summary>
    /// XmlSerializer also calls this, so deserialized contacts get NewContact true and a fresh Guid
    /// unless the XML supplies one.
    /// </summary>
    public SdxContact()
    {
      //generate GUID
      Guid = Guid.NewGuid();
      NewContact = true;
    }

    public void AddAddress(SdxAddressEntry entry)
    {
      if (entry.Type == AddressType.Primary)
      {
        // Demoting the old primary first leaves the new entry as the only Primary one added this
        // way.
        if (PrimaryAddress != null)
        {
          PrimaryAddress.Type = AddressType.Secondary;
        }
        _addresses.Add(entry);
      }
      else
      {
        _addresses.Add(entry);
      }
    }

    public void RemoveAddress(SdxAddressEntry entry)
    {
      _addresses.Remove(entry);
    }

    public ICollection<SdxAddressEntry> AddressList
    {
      get { return _addresses; }
    }

    public bool ContainsEmail(string emailAddress)
    {
      var s = _addresses.Find(o => string.Equals(o.EmailAddress, emailAddress, StringComparison.InvariantCultureIgnoreCase));
      return (s != null);
    }



    /// <summary>
    /// Uses the primary DisplayAs trimmed, then first, middle and last names and suffix joined by
    /// spaces, then the quoted primary email. For example, FirstName Ann and LastName Lee give "Ann
    /// Lee".
    /// </summary>
    public override string ToString()
    {
      if (this.PrimaryAddress != null && this.PrimaryAddress.DisplayAs != null)
      {
        if (!string.IsNullOrEmpty(this.PrimaryAddress.DisplayAs))
        {
          return this.PrimaryAddress.DisplayAs.TrimEnd();
        }
      }

      string retval = string.Empty;
      if (!string.IsNullOrEmpty(FirstName)) { retval += FirstName + " "; }
      if (!string.IsNullOrEmpty(MiddleName)) { retval += MiddleName + " "; }
      if (!string.IsNullOrEmpty(LastName)) { retval += LastName + " "; }
      if (!string.IsNullOrEmpty(Suffix)) { retval += Suffix; }
      retval = retval.TrimEnd();


      if (string.IsNullOrEmpty(retval) && this.PrimaryAddress != null)
      {
        retval = "'" + this.PrimaryAddress.EmailAddress + "'";
      }

      return retval;
    }

    #region IComparable/IEquatable


    public override int GetHashCode()
    {
      return Guid.GetHashCode();
    }

    #region IComparable<SdxContact> Members

    /// <summary>
    /// Orders by Guid only, so the order is unrelated to the names.
    /// </summary>
    public int CompareTo(SdxContact other)
    {
      return this.Guid.CompareTo(other.Guid);
    }

    #endregion

    #region IEquatable<SdxContact> Members

    public bool Equals(SdxContact other)
    {
      if (other != null)
      {
        return Guid.Equals(other.Guid);
      }
      return false;
    }

    #endregion

    #endregion
  }
}
